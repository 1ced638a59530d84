/*
 * Holds the server's game catalogue and live configuration. It parses a startup XML resource into
 * item, weapon, ammo, bird, elixir, achievement, skill and bonus collections, then keeps shop
 * prices, promotions, tournament, quest, advert and social data current as the auth server pushes
 * changed XML files and price points. Load fetches the resource and OnDataReady calls Init, which
 * dispatches each child node to an Init* method by name and ends by recalculating item bonuses;
 * InitRemoteConfig does the same for remote config nodes and ends by chaining skill bonuses. Every
 * item the Init* methods build goes into one Items registry keyed by ItemId, and the shop listing,
 * buying, reward and equip methods read it through GetItemById. Gold purchases complete at once,
 * while diamond-priced purchases are sent to the auth server and finish in ByItemFoReal when the
 * account change command comes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.Utils.Common;
using UnityEngine;
using Shooter.Transport.Protocol;
using Jalvivio.Client.Utils.Transport;
using Jalvivio.Utils.Sockets;

namespace Assets.Scripts.CommonServerData
{
	/// <summary>
	/// Created with an optional AppConfig and a GameEventManager. The collaborators that the
	/// network handlers and purchase paths need are injected afterwards through SetLogger,
	/// SetServerLobbyManager, SetGameAnalytics and SetTransportManager, and the data collections
	/// stay empty until Init or the XML handlers fill them.
	/// </summary>
	internal class ServerDataCollections
	{
		/// <summary>
		/// Groups the cyclic achievements of one PersonType and tracks the smallest and largest
		/// CycleId seen, with -1 marking a bound that is not yet set. Adding CycleIds 4, 2 and 7 in
		/// that order leaves minId 2 and maxId 7.
		/// </summary>
		private class CyclycAchList
		{
			public void Add(Achievement ach)
			{
				// The list is created on the first Add; InitAchievements calls Add right after
				// creating a group, so every group it stores has a non-null list.
				if (this.achList == null)
				{
					this.achList = new List<Achievement>();
				}
				this.achList.Add(ach);
				// minId and maxId are -1 only before the first Add, so the first CycleId sets both
				// bounds and later ones can only widen them.
				if (this.minId == -1 || this.minId > ach.CycleId)
				{
					this.minId = ach.CycleId;
				}
				if (this.maxId == -1 || this.maxId < ach.CycleId)
				{
					this.maxId = ach.CycleId;
				}
			}

			public List<Assets.Scripts.CommonServerData.Entries.Achievement> achList;

			public int minId = -1;

			public int maxId = -1;
		}

		/// <summary>
		/// Holds, for one price type, the currency pack list of every currency name and alias, plus
		/// the default currency used as fallback. Add stores keys trimmed and lower-cased, while
		/// Get compares the given currency as it is, so callers pass it already normalised, as
		/// GetShopItemsByFilterId does before calling GetGoldPacks or GetDiamondPacks.
		/// </summary>
		public class PriceTypeInfo
		{
			public void Add(string currency, List<CurrencyItem> packList, List<string> aliases)
			{
				// A currency name added twice replaces the earlier mapping, so the last Add for a
				// key wins.
				this.currencyPacks[currency.Trim().ToLower()] = packList;
				if (aliases != null && aliases.Count > 0)
				{
					for (int i = 0; i < aliases.Count; i++)
					{
						// Each alias points at the same list instance as the main currency name,
						// so a lookup by alias returns exactly the same packs.
						this.currencyPacks[aliases[i].Trim().ToLower()] = packList;
					}
				}
			}

			/// <summary>
			/// Null when no default was configured or when the default names a currency for which
			/// no pack list was added.
			/// </summary>
			private List<CurrencyItem> DefaultPriceList
			{
				get
				{
					if (!string.IsNullOrEmpty(this.defaultCurrency) && this.currencyPacks.ContainsKey(this.defaultCurrency))
					{
						return this.currencyPacks[this.defaultCurrency];
					}
					return null;
				}
			}

			/// <summary>
			/// Lookup order: an empty currency yields the default list, a known currency yields its
			/// own list, and an unknown one yields the default only when forse is true, otherwise
			/// null. With default "usd" and no "eur" entry, Get("eur", true) returns the "usd" list
			/// and Get("eur", false) returns null.
			/// </summary>
			internal List<CurrencyItem> Get(string currency, bool forse)
			{
				if (string.IsNullOrEmpty(currency))
				{
					return this.DefaultPriceList;
				}
				if (this.currencyPacks.ContainsKey(currency))
				{
					return this.currencyPacks[currency];
				}
				if (forse)
				{
					return this.DefaultPriceList;
				}
				return null;
			}

			/// <summary>
			/// Set by ParsePointXml to the trimmed, lower-cased default attribute of the Prices
			/// node; DefaultPriceList treats an empty value as no default.
			/// </summary>
			public string defaultCurrency = string.Empty;

			private Dictionary<string, List<CurrencyItem>> currencyPacks = new Dictionary<string, List<CurrencyItem>>();
		}
        /// <summary>
        /// Values of the tutorialAmmo argument of GetRespawnShopFilters: the first swaps in the
        /// class's rank 1 ammo offer, the third swaps the bird offer to the lowest-rank bird with a
        /// diamond price, and both mark those offers as tutorial.
        /// </summary>
        private const int TUTORIAL_FIRST_DEATH = 1;
        private const int TUTORIAL_THIRD_DEATH = 3;
        /// <summary>
        /// Copied from AppConfig.EmeraldHack in the constructor; when true, BuyItem completes
        /// diamond-priced purchases locally through ByItemFoReal_hack instead of sending a request
        /// to the auth server.
        /// </summary>
        private bool bEmeraldHack;

        /// <summary>
        /// A null cfg leaves bEmeraldHack false. gameEventManager may be null; InitGameEvents and
        /// both OnEventComplete overloads check for that.
        /// </summary>
        internal ServerDataCollections(AppConfig cfg, GameEventManager gameEventManager)
        {
            if (cfg != null)
            {
                this.bEmeraldHack = cfg.EmeraldHack;
            }
            this.gameEventManager = gameEventManager;
        }

        /// <summary>
        /// Highest weapon upgrade level. The field is static, so all instances share it, and
        /// InitConstants overwrites it from the MaxWeaponUpgrade attribute when present;
        /// InitWeaponParameters creates MAX_WEAPON_UPGRADE + 1 level slots per class from it,
        /// levels 0 through 6 with the default.
        /// </summary>
        public static int MAX_WEAPON_UPGRADE = 6;

        private GameEventManager gameEventManager;

        /// <summary>
        /// The XML change handlers and InitRemoteShoop call logger.Send from their catch blocks
        /// without a null check, so SetLogger has to run before any of them can hit an error.
        /// </summary>
        private ILogger logger;

        public GameEventManager GetGameEventManager()
        {
            return this.gameEventManager;
        }

        /// <summary>
        /// Used to push changed data and purchase results to game instances and clients. Most uses
        /// check it for null, but TryAddGold and the MiniGameSlot purchase branch call it directly,
        /// so those need it set.
        /// </summary>
        private ServerLobbyManager lobby;

        private GameAnalyticsHelper gameAnalyticsHelper;

        internal void SetLogger(ILogger logger)
        {
            this.logger = logger;
        }

        internal void SetServerLobbyManager(ServerLobbyManager serverLobbyManager)
        {
            this.lobby = serverLobbyManager;
        }

        internal void SetGameAnalytics(GameAnalyticsHelper gaHelper)
        {
            this.gameAnalyticsHelper = gaHelper;
        }

        /// <summary>
        /// Source of the SystemAuthServer used for diamond transactions and for price and XML
        /// pushes; without it TryAddDiamond and the non-local diamond purchase path do nothing.
        /// </summary>
        private TransportManager transport;

        /// <summary>
        /// Rebuilt by OnAdvertXmlChanged; null until an advert.xml arrives and again after one
        /// fails to decode or parse.
        /// </summary>
        public GlobalAdvertInfo advertInfo;

        /// <summary>
        /// Subscribes this object to the auth server system's pushes. All seven XML handlers are
        /// attached to the same OnXmlChangedReceived event, so every pushed file reaches each of
        /// them and each one ignores file names other than its own. Every call adds another set of
        /// subscriptions, as event += does, so calling it twice makes each handler run twice per
        /// push.
        /// </summary>
        internal void SetTransportManager(TransportManager transportManager)
        {
            transport = transportManager;
            if (transport != null)
            {
                TcpConnectionManager tcpManager = transport.TcpManager;
                if (tcpManager != null)
                {
                    // Nothing is subscribed when the transport, its TCP manager or the
                    // SystemAuthServer system is missing; the object then works only from locally
                    // loaded data.
                    SystemAuthServer system = tcpManager.GetSystem<SystemAuthServer>();
                    if (system != null)
                    {
                        system.OnLoginAccountChangeCommandReceived += OnLoginAccount;
                        system.OnPriceInfoReceived += OnPriceInfoReceived;
                        system.OnXmlChangedReceived += OnPromotionsXmlChanged;
                        system.OnXmlChangedReceived += OnTournamentXmlChanged;
                        system.OnXmlChangedReceived += OnRemoteConfigXmlChanged;
                        system.OnXmlChangedReceived += OnAdvertXmlChanged;
                        system.OnXmlChangedReceived += OnShopXmlChanged;
                        system.OnXmlChangedReceived += OnQuestXmlChanged;
                        system.OnXmlChangedReceived += OnSocialPrizesXmlChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the raw price payloads as received, added by price type and id; the parsed form
        /// lives in diamondPacksByPriceType and goldPacksByPriceType.
        /// </summary>
        private PricePointInfos pricePointInfos = new PricePointInfos();

        public PricePointInfos GetPricePointInfos()
        {
            return pricePointInfos;
        }

        /// <summary>
        /// Stores the raw payload, decodes it, replaces the gold and diamond price tables for
        /// priceType through ParsePointXml, then asks the lobby to forward the payment XML to all
        /// instances. It has no try/catch, so a decode or parse error propagates out of the event
        /// handler and the lobby is not notified.
        /// </summary>
        public void OnPriceInfoReceived(string priceType, int priceId, string priceXml)
        {
            pricePointInfos.Add(priceType, priceXml, priceId);
            string unZipBase64DecodeXorString = ZipUtils.GetUnZipBase64DecodeXorString(priceXml, string.Empty);
            ParsePointXml(priceType, unZipBase64DecodeXorString, priceId);
            if (lobby != null)
            {
                lobby.SendPaymentXmlToAllInstances();
            }
        }

        /// <summary>
        /// Resolves the SystemAuthServer through the transport on every call and returns null when
        /// the transport, its TCP manager or the system is missing.
        /// </summary>
        public SystemAuthServer GetSysAuthServer()
        {
            if (transport != null)
            {
                TcpConnectionManager tcpManager = transport.TcpManager;
                if (tcpManager != null)
                {
                    return tcpManager.GetSystem<SystemAuthServer>();
                }
            }
            return null;
        }

        /// <summary>
        /// Acts only on promotions.xml. Decoding and LoadXml come first, so a malformed payload
        /// throws into the catch before sPromotion or the active promotions change. sPromotion
        /// keeps the payload still encoded, and that encoded form is what the fourth argument of
        /// SendXmlToAllInstances forwards.
        /// </summary>
        private void OnPromotionsXmlChanged(string data, string fileName)
        {
            try
            {
                if (!(fileName != "promotions.xml"))
                {
                    string unZipBase64DecodeXorString = ZipUtils.GetUnZipBase64DecodeXorString(data, string.Empty);
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(unZipBase64DecodeXorString);
                    sPromotion = data;
                    ApplyPromotion(xmlDocument);
                    if (lobby != null)
                    {
                        lobby.SendXmlToAllInstances(string.Empty, string.Empty, string.Empty, sPromotion);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Send("Error in ServerDataCollections.OnXmlChanged (promotions.xml):" + ex.Message);
            }
        }


        /// <summary>
        /// Acts only on the pushed file named "sicialprizes.xml". It rebuilds the social tables
        /// through ApplySocialPrizes but neither stores the payload nor forwards it to instances.
        /// </summary>
        private void OnSocialPrizesXmlChanged(string data, string fileName)
        {
            try
            {
                if (!(fileName != "sicialprizes.xml"))
                {
                    string unZipBase64DecodeXorString = ZipUtils.GetUnZipBase64DecodeXorString(data, string.Empty);
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(unZipBase64DecodeXorString);
                    ApplySocialPrizes(xmlDocument);
                }
            }
            catch (Exception ex)
            {
                logger.Send("Error in ServerDataCollections.OnXmlChanged (sicialprizes.xml):" + ex.Message);
            }
        }


        /// <summary>
        /// TournamentInfo.Reset runs before decoding, so a payload that fails to decode or parse
        /// leaves the tournament data reset and only the error logged. After Fill succeeds, the
        /// state from TournamentInfo.GetState is sent back to the auth server when it can be
        /// reached.
        /// </summary>
        private void OnTournamentXmlChanged(string data, string fileName)
        {
            try
            {
                if (!(fileName != "tournament.xml"))
                {
                    TournamentInfo.Reset();
                    string turnamentXml = ZipUtils.GetUnZipBase64DecodeXorString(data, string.Empty);
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(turnamentXml);
                    TournamentInfo.Fill(this, doc);


                    SystemAuthServer sysAuthSrv = GetSysAuthServer();
                    if (sysAuthSrv != null)
                    {
                        sysAuthSrv.SendTournamentStateCommand(TournamentInfo.GetState());
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Send("Error in ServerDataCollections.OnXmlChanged (turnament.xml):" + ex.Message);
            }
        }

        /// <summary>
        /// RemoteXmlConfig is reset first and then initialised from the still-encoded data together
        /// with this object. The decode and LoadXml throw on a malformed payload, which sends
        /// control to the catch before sRemoteXMLConfig is replaced or anything is forwarded; the
        /// reset has already happened by then.
        /// </summary>
        private void OnRemoteConfigXmlChanged(string data, string fileName)
        {
            try
            {
                if (!(fileName != "remoteconfig.xml"))
                {
                    RemoteXmlConfig.Reset();
                    string remoteConfigXml = ZipUtils.GetUnZipBase64DecodeXorString(data, string.Empty);
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(remoteConfigXml);
                    sRemoteXMLConfig = data;
                    RemoteXmlConfig.Init(data, this);
                    if (lobby != null)
                    {
                        lobby.SendXmlToAllInstances(sRemoteXMLConfig, string.Empty, string.Empty, string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Send("Error in ServerDataCollections.OnXmlChanged (remoteconfig.xml):" + ex.Message);
            }
        }

        /// <summary>
        /// Stores the encoded payload in sQuests and reloads quests into the shared QuestBuilder;
        /// unlike shop, promotions and remote config, quests are not forwarded to instances here.
        /// </summary>
        private void OnQuestXmlChanged(string data, string fileName)
        {
            try
            {
                if (!(fileName != "quest.xml"))
                {
                    string unZipBase64DecodeXorString = ZipUtils.GetUnZipBase64DecodeXorString(data, string.Empty);
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(unZipBase64DecodeXorString);
                    sQuests = data;
                    InitQuestConfig(xmlDocument);
                }
            }
            catch (Exception ex)
            {
                logger.Send("Error in ServerDataCollections.OnXmlChanged (quest.xml):" + ex.Message);
            }
        }

        /// <summary>
        /// Applies a caller-supplied encoded promotions payload outside the push path: promotions
        /// are applied, but sPromotion is not updated and nothing is forwarded. Decode and parse
        /// errors are not caught here and reach the caller.
        /// </summary>
        public void InitPromotion(string promotionxml)
        {
            string unZipBase64DecodeXorString = ZipUtils.GetUnZipBase64DecodeXorString(promotionxml, string.Empty);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(unZipBase64DecodeXorString);
            ApplyPromotion(xmlDocument);
        }

        /// <summary>
        /// Same decode-and-parse path as the pushed quest.xml, for a payload supplied by the
        /// caller; sQuests is left unchanged and errors reach the caller.
        /// </summary>
        public void InitQuestConfig(string questxml)
        {
            string unZipBase64DecodeXorString = ZipUtils.GetUnZipBase64DecodeXorString(questxml, string.Empty);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(unZipBase64DecodeXorString);
            InitQuestConfig(xmlDocument);
        }

        /// <summary>
        /// Only children named Quests directly under a Root element are passed to
        /// questBuilder.LoadXML; a document with another root is ignored, and several Quests nodes
        /// are each loaded in document order.
        /// </summary>
        public void InitQuestConfig(XmlDocument doc)
        {
            XmlNode xmlNode = doc["Root"];
            if (xmlNode == null)
            {
                return;
            }
            if (xmlNode != null)
            {
                foreach (object obj in xmlNode.ChildNodes)
                {
                    XmlNode child = (XmlNode)obj;
                    if (child.Name == "Quests")
                    {
                        questBuilder.LoadXML(child);
                    }
                }
            }
        }
        /// <summary>
        /// The QuestBuilder.instance object, read when this object is constructed and shared with
        /// every other user of that instance.
        /// </summary>
        public QuestBuilder questBuilder = QuestBuilder.instance;

        /// <summary>
        /// These strings hold payloads exactly as pushed, before decoding, so they can be forwarded
        /// to game instances unchanged; sRemoteXMLConfig, sShopxml and sPromotion fill the first,
        /// second and fourth arguments of SendXmlToAllInstances respectively.
        /// </summary>
        public string sRemoteXMLConfig = string.Empty;

        public string sShopxml = string.Empty;

        public string sQuests = string.Empty;

        public string sPromotion = string.Empty;

        /// <summary>
        /// advertInfo is cleared before decoding and cleared again in the catch, so a bad
        /// advert.xml leaves no advert info rather than the previous one.
        /// </summary>
        private void OnAdvertXmlChanged(string data, string fileName)
        {
            try
            {
                if (!(fileName != "advert.xml"))
                {
                    advertInfo = null;
                    string unZipBase64DecodeXorString = ZipUtils.GetUnZipBase64DecodeXorString(data, string.Empty);
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(unZipBase64DecodeXorString);
                    advertInfo = new GlobalAdvertInfo(xmlDocument);
                }
            }
            catch (Exception ex)
            {
                advertInfo = null;
                logger.Send("Error in ServerDataCollections.OnXmlChanged (advert.xml):" + ex.Message);
            }
        }

        /// <summary>
        /// Applies prices from shop.xml to items already in the registry, keeps the encoded payload
        /// in sShopxml and forwards it as the second argument of SendXmlToAllInstances. Items must
        /// be loaded first, because InitRemoteShoop only updates existing entries and logs unknown
        /// ids.
        /// </summary>
        private void OnShopXmlChanged(string data, string fileName)
        {
            try
            {
                if (!(fileName != "shop.xml"))
                {
                    string unZipBase64DecodeXorString = ZipUtils.GetUnZipBase64DecodeXorString(data, string.Empty);
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(unZipBase64DecodeXorString);
                    sShopxml = data;
                    InitRemoteShoop(xmlDocument);
                    if (lobby != null)
                    {
                        lobby.SendXmlToAllInstances(string.Empty, sShopxml, string.Empty, string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Send("Error in ServerDataCollections.OnShopXmlChanged (shop.xml):" + ex.Message);
            }
        }

        /// <summary>
        /// Applies a caller-supplied encoded shop payload without storing it in sShopxml or
        /// forwarding it; errors are caught and logged with the same message text as the push
        /// handler.
        /// </summary>
        public void InitRemoteShoop(string data)
        {
            try
            {
                string unZipBase64DecodeXorString = ZipUtils.GetUnZipBase64DecodeXorString(data, string.Empty);
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(unZipBase64DecodeXorString);
                InitRemoteShoop(xmlDocument);
            }
            catch (Exception ex)
            {
                logger.Send("Error in ServerDataCollections.OnShopXmlChanged (shop.xml):" + ex.Message);
            }
        }

        /// <summary>
        /// Reads Item children of the Shop root and calls SetPrice on the matching registry item.
        /// Missing prices default to -1, the value GetShopItemsByFilterId compares against when
        /// deciding whether an item is on sale, and ShopCount defaults to 1. position advances only
        /// for items that exist: with A known, B unknown and C known in that order, A gets position
        /// 0, C gets 1, and B is only logged.
        /// </summary>
        private void InitRemoteShoop(XmlDocument doc)
        {
            XmlNode xmlNode = doc["Shop"];
            if (xmlNode == null)
            {
                return;
            }
            int position = 0;
            foreach (object obj in xmlNode.ChildNodes)
            {
                XmlNode child = (XmlNode)obj;
                if (child.Name == "Item")
                {
                    int itemId = XmlUtils.getInt(child, "Id", -1);
                    int goldPrice = XmlUtils.getInt(child, "GoldPrice", -1);
                    int diamondPrice = XmlUtils.getInt(child, "DiamondPrice", -1);
                    int locationDiamondPrice = XmlUtils.getInt(child, "LocationDiamondPrice", -1);
                    bool bestPrice = XmlUtils.GetBoolean(child, "BestPrice", false);
                    bool mostPopular = XmlUtils.GetBoolean(child, "MostPopular", false);
                    int shopCount = XmlUtils.getInt(child, "ShopCount", 1);
                    Item item;
                    Items.TryGetValue(itemId, out item);
                    if (item != null)
                    {
                        item.SetPrice(shopCount, goldPrice, diamondPrice, locationDiamondPrice, bestPrice, mostPopular, position++);
                    }
                    else
                    {
                        logger.Send("InitRemoteShoop: ItemId " + itemId + " not exist.");
                    }
                }
            }
        }


        /// <summary>
        /// NextShopPromotion and CurrentPaymentPromotion are cleared up front, but
        /// CurrentOfferPromotions is cleared only once the Promotions root is found, so a document
        /// without that root keeps the old offer list. CurrentItemOfferPromotion is not cleared
        /// here and keeps its value when the new document has no ItemOfferPack node.
        /// </summary>
        private void ApplyPromotion(XmlDocument doc)
        {
            NextShopPromotion = null;
            CurrentPaymentPromotion = null;
            XmlNode xmlNode = doc["Promotions"];
            if (xmlNode == null)
            {
                return;
            }
            CurrentOfferPromotions.Clear();
            foreach (object obj in xmlNode)
            {
                XmlNode child = (XmlNode)obj;
                // Each ShopPromotion node first undoes and drops whatever shop promotion is
                // applied, so the last ShopPromotion node decides the current slot: if its
                // CheckDate fails for DateTime.Now, no shop promotion stays applied. A node
                // outside its dates is stored as NextShopPromotion for CheckPromotion to activate
                // later, and a later such node replaces an earlier one.
                if (child.Name == "ShopPromotion")
                {
                    Assets.Scripts.CommonServerData.Entries.ShopPromotion shopPromotion = new Assets.Scripts.CommonServerData.Entries.ShopPromotion(child);
                    if (CurrentShopPromoion != null)
                    {
                        CurrentShopPromoion.Reset(GetItemById);
                        CurrentShopPromoion = null;
                    }
                    if (shopPromotion.CheckDate(DateTime.Now))
                    {
                        CurrentShopPromoion = shopPromotion;
                        CurrentShopPromoion.Apply(GetItemById);
                    }
                    else
                    {
                        NextShopPromotion = shopPromotion;
                    }
                }
                else if (child.Name == "PaymentPromotion")
                {
                    // Every PaymentPromotion is appended to CurrentOfferPromotions and becomes
                    // CurrentPaymentPromotion, so the last one in document order is the current
                    // one.
                    CurrentPaymentPromotion = new OfferPromotion(child);
                    CurrentOfferPromotions.Add(CurrentPaymentPromotion);
                }
                else if (child.Name == "ItemOfferPack")
                {
                    // An ItemOfferPack is also appended to the offer list, and its prize list is
                    // written onto the shared ItemOffer.instance, replacing the previous prizes.
                    CurrentItemOfferPromotion = new OfferPromotion(child);
                    CurrentOfferPromotions.Add(CurrentItemOfferPromotion);
                    ItemOffer.instance.prizes = GamePrize.GetGamePrizeList(child);
                    ItemOffer.instance.DiamondPrice = XmlUtils.getInt(child, "Id", 10);
                }
            }
        }

        /// <summary>
        /// 解析社会化分享信息
        /// </summary>
        public void ApplySocialPrizes(XmlDocument doc)
        {
            // Game mode entries are collected by name first and resolved only after the loop, so a
            // GameMod node may list networks whose SocialNetwork nodes appear later in the file. A
            // document without a SocialNetworks root returns before anything is cleared, so the
            // previous tables stay in use.
            Dictionary<string, List<string>> gameMod_SocialNetworkNamesCache = new Dictionary<string, List<string>>();

            XmlNode node = doc["SocialNetworks"];
            if (node == null)
            {
                return;
            }
            //清空原有的数据
            name_socialNetworkPrizes.Clear();
            devName_socialNetworkPrizes.Clear();
            // RequestUrl and RequestType are read from the root node and replace the previous
            // values; DisplayVideoShowEveryMinutes falls back to 30 when absent.
            requestUrl = XmlUtils.getString(node, "RequestUrl", string.Empty);
            requestType = XmlUtils.getString(node, "RequestType", string.Empty);
            DisplayVideoShowEveryMinutes = XmlUtils.getInt(node, "DisplayVideoShowEveryMinutes", 30);

            //解析节点
            foreach (XmlNode n in node)
            {
                //1.解析社会化节点
                if (n.Name == "SocialNetwork")
                {
                    // Each network is indexed twice, by Name and by DevName; a repeated name or
                    // DevName replaces the earlier entry in that table.
                    SocialNetwork sn = new SocialNetwork(n);
                    //设置数据
                    name_socialNetworkPrizes[sn.Name] = sn;
                    devName_socialNetworkPrizes[sn.DevName] = sn;
                }
                //2.解析游戏模式节点
                if (n.Name == "GameMod")
                {
                    // The names listed here are resolved against DevName, not Name, in the loop
                    // below; a repeated mode value keeps the last list.
                    List<string> socialNetworkNames = XmlUtils.getStringList(n, "SocialNetworks");
                    string modType = XmlUtils.getString(n, "value", string.Empty);
                    gameMod_SocialNetworkNamesCache[modType] = socialNetworkNames;
                }
            }
            // 配置游戏模式对应的社会化推荐 字典。
            gameMod_SocialNetworks.Clear(); //清空数据。
            // Each listed name must be a DevName registered above, because the dictionary indexer
            // throws KeyNotFoundException for an unknown one; the push handler catches and logs
            // that, leaving gameMod_SocialNetworks only partly rebuilt.
            foreach (KeyValuePair<string, List<string>> kvp in gameMod_SocialNetworkNamesCache)
            {
                List<SocialNetwork> networks = new List<SocialNetwork>();
                foreach (string socialNetworkName in kvp.Value)
                {
                    networks.Add(devName_socialNetworkPrizes[socialNetworkName]);
                }
                gameMod_SocialNetworks[kvp.Key] = networks;
            }
        }

        /// <summary>
        /// 得到分享信息
        /// </summary>
        public ClientSocialInfo GetClientSocialInfo(LobbyLogin login,string gameMod)
        {
            // Returns null for a game mode with no configured networks. The returned info refers
            // to the stored list itself, so changes made through info.socialNetworks show up in
            // gameMod_SocialNetworks and in later results.
            if (!gameMod_SocialNetworks.ContainsKey(gameMod))
            {
                return null;
            }

            ClientSocialInfo info = new ClientSocialInfo();
            info.requestType = requestType;
            info.requestUrl = requestUrl;
            info.socialNetworks = gameMod_SocialNetworks[gameMod];
            return info;
        }

        /// <summary>
        /// Called before building shop lists and before buying, so prices follow promotion dates
        /// without a timer. An expired current promotion is undone and dropped, and the method
        /// returns; a waiting NextShopPromotion is checked only on a call where no promotion is
        /// current, so moving from an expired one to the next takes two calls.
        /// </summary>
        public void CheckPromotion(DateTime now)
        {
            if (CurrentShopPromoion != null)
            {
                if (!CurrentShopPromoion.CheckDate(now))
                {
                    CurrentShopPromoion.Reset(GetItemById);
                    CurrentShopPromoion = null;
                    return;
                }
            }
            else if (NextShopPromotion != null && NextShopPromotion.CheckDate(now))
            {
                CurrentShopPromoion = NextShopPromotion;
                CurrentShopPromoion.Apply(GetItemById);
                NextShopPromotion = null;
            }
        }

        /// <summary>
        /// promotionId of the applied shop promotion, or -1 when none; the Sale filter copies it
        /// onto login.actionId.
        /// </summary>
        public int actionId
        {
            get
            {
                if (CurrentShopPromoion != null)
                {
                    return CurrentShopPromoion.promotionId;
                }
                return -1;
            }
        }

        /// <summary>
        /// Promotion state written by ApplyPromotion and CheckPromotion: CurrentShopPromoion is the
        /// one whose Apply has run on the items, NextShopPromotion one loaded outside its date
        /// range, and CurrentOfferPromotions holds every payment and item offer promotion of the
        /// last document with a Promotions root.
        /// </summary>
        public OfferPromotion CurrentPaymentPromotion;
        public OfferPromotion CurrentItemOfferPromotion;
        public Assets.Scripts.CommonServerData.Entries.ShopPromotion NextShopPromotion;
        public Assets.Scripts.CommonServerData.Entries.ShopPromotion CurrentShopPromoion;
        public List<OfferPromotion> CurrentOfferPromotions = new List<OfferPromotion>();

        /// <summary>
        /// Built from the GameWinnerReward remote config node; while null, AddWinnerGameBonus
        /// grants nothing.
        /// </summary>
        private GameWinnerReward gameWinnerReward;

        /// <summary>
        /// Only an XmlResource with a loaded document is processed; otherwise it returns before
        /// recalculating bonuses. Children of ShooterData are handled in document order, which
        /// matters: ItemBonuses look items up through GetItemById and skip unknown ids, so they
        /// only reach items whose sections came earlier, and WeaponParameters sizes its tables from
        /// MAX_WEAPON_UPGRADE, which a Constants node has to set beforehand to take effect.
        /// </summary>
        internal void Init(IResource resource)
        {
            XmlResource xmlResource = resource as XmlResource;
            if (xmlResource == null)
            {
                return;
            }
            XmlDocument xml = xmlResource.Xml;
            if (xml == null)
            {
                return;
            }
            XmlNode xmlNode = xml["ShooterData"];
            if (xmlNode != null)
            {
                foreach (object obj in xmlNode.ChildNodes)
                {
                    XmlNode child = (XmlNode)obj;
                    string name = child.Name;
                    switch (name)
                    {
                        // Classes and Stats nodes are recognised but not loaded here; unknown
                        // element names are skipped the same way by the default branch.
                        case "Classes":
                            continue;
                        case "Stats":
                            continue;
                        case "Items":
                            this.InitItemCollections(child);
                            continue;
                        case "Weapons":
                            this.InitWeaponCollections(child);
                            continue;
                        case "Ammos":
                            this.InitAmmoCollections(child);
                            continue;
                        case "Birds":
                            this.InitBirdsCollection(child);
                            continue;
                        case "ItemElixir":
                            this.InitElixirCollection(child);
                            continue;
                        case "ItemBonuses":
                            this.InitItemBonuses(child);
                            continue;
                        case "WeaponUpgrades":
                            this.InitWeaponUpgrades(child);
                            continue;
                        case "WeaponJumpUpgrades":
                            this.InitJumpUpgrades(child);
                            continue;
                        case "Shop":
                            this.InitShopFilters(child);
                            continue;
                        case "Boosters":
                            this.InitBoostersCollection(child);
                            continue;
                        case "BoosterInfos":
                            this.InitBoosterInfos(child);
                            continue;
                        case "ItemEquips":
                            this.InitItemEquips(child);
                            continue;
                        case "ItemPacks":
                            this.InitItemPack(child);
                            continue;
                        case "Constants":
                            this.InitConstants(child);
                            continue;
                        case "StartBonus":
                            this.InitStartBonus(child);
                            continue;
                        case "GoldPacks":
                            this.InitGoldPacks(child);
                            continue;
                        case "DiamondPacks":
                            this.InitDiamondPacks(child);
                            continue;
                        case "PremiumItems":
                            this.InitPremiumItems(child);
                            continue;
                        case "GameReward":
                            this.InitGameRewards(child);
                            continue;
                        case "Achievements":
                            this.InitAchievements(child);
                            continue;
                        case "GameLevels":
                            this.InitGameLevels(child);
                            continue;
                        case "FriendBonus":
                            this.InitFriendBonuses(child);
                            continue;
                        case "GameBonuses":
                            this.InitGameBonuses(child);
                            continue;
                        case "GameEvents":
                            this.InitGameEvents(child);
                            continue;
                        case "WeaponParameters":
                            this.InitWeaponParameters(child);
                            continue;
                        case "Accessories":
                            this.InitAccessories(child);
                            continue;
                        default:
                            continue;
                    }
                }
            }
            // Runs once after every section is read, so each item's RecalcBonuses sees every
            // ItemBonus entry of the document; it also runs when there is no ShooterData root.
            this.CalculateItemBonuses();
        }

        /// <summary>
        /// Applies remote config nodes in document order. EnterGameBonuses is cleared first because
        /// InitEnterGameBonuses only appends, so a reload would otherwise duplicate them. A Skills
        /// node clears the skill table, so SkillBonuses must come after it in the document to
        /// stick; CalculateSkillBonuses then runs once over the final chain. A null mainNode still
        /// clears the enter-game bonuses and recalculates.
        /// </summary>
        public void InitRemoteConfig(XmlNode mainNode)
        {
            EnterGameBonuses.Clear();
            if (mainNode != null)
            {
                foreach (object obj in mainNode.ChildNodes)
                {
                    XmlNode xmlNode = (XmlNode)obj;
                    string name = xmlNode.Name;
                    switch (name)
                    {
                        case "StartBonus":
                            this.InitStartBonus(xmlNode);
                            continue;
                        case "GameLevels":
                            this.InitGameLevels(xmlNode);
                            continue;
                        case "MiniGame":
                            this.InitMiniGame(xmlNode);
                            continue;
                        case "Skills":
                            this.InitSkillCollection(xmlNode);
                            continue;
                        case "SkillBonuses":
                            this.InitSkillBonuses(xmlNode);
                            continue;
                        case "EnterGameBonus":
                            this.InitEnterGameBonuses(xmlNode);
                            continue;
                        case "DailyBonuses":
                            this.InitDailyBonuses(xmlNode);
                            continue;
                        case "FinishGameRewards":
                            this.InitFinishGameRewards(xmlNode);
                            continue;
                        case "GameWinnerReward":
                            this.InitGameWinnerReward(xmlNode);
                            continue;
                        default:
                            continue;
                    }
                }
            }
            this.CalculateSkillBonuses();
        }

        internal GameWinnerReward GetGameWinnerReward() { return gameWinnerReward; }

        /// <summary>
        /// Each GameWinnerReward node replaces the previous reward object.
        /// </summary>
        private void InitGameWinnerReward(XmlNode node)
        {
            gameWinnerReward = new GameWinnerReward(node);
        }

        /// <summary>
        /// Prize generators for the two finish-game reward groups, rebuilt by InitFinishGameRewards
        /// together with Game1RewardsUniqId and Game2RewardsUniqId.
        /// </summary>
        public List<GamePrize> Game1Rewards = new List<GamePrize>();

        public List<GamePrize> Game2Rewards = new List<GamePrize>();

        /// <summary>
        /// Both lists are cleared before reading, so a FinishGameRewards node without one of the
        /// groups leaves that group empty. UniqId defaults to 100 for Game1Rewards and 101 for
        /// Game2Rewards, and children for which GamePrize.GetGamePrizeGenerator returns null are
        /// skipped.
        /// </summary>
        private void InitFinishGameRewards(XmlNode node)
        {
            Game1Rewards.Clear();
            Game2Rewards.Clear();
            foreach (object obj in node.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "Game1Rewards")
                {
                    Game1RewardsUniqId = XmlUtils.getInt(xmlNode, "UniqId", 100);
                    foreach (object obj2 in xmlNode.ChildNodes)
                    {
                        XmlNode prizeNode = (XmlNode)obj2;
                        GamePrize gamePrizeGenerator = GamePrize.GetGamePrizeGenerator(prizeNode);
                        if (gamePrizeGenerator != null)
                        {
                            Game1Rewards.Add(gamePrizeGenerator);
                        }
                    }
                }
                if (xmlNode.Name == "Game2Rewards")
                {
                    Game2RewardsUniqId = XmlUtils.getInt(xmlNode, "UniqId", 101);
                    foreach (object obj3 in xmlNode.ChildNodes)
                    {
                        XmlNode prizeNode = (XmlNode)obj3;
                        GamePrize gamePrizeGenerator = GamePrize.GetGamePrizeGenerator(prizeNode);
                        if (gamePrizeGenerator != null)
                        {
                            Game2Rewards.Add(gamePrizeGenerator);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bonuses granted on every game entry, appended by InitEnterGameBonuses and cleared at the
        /// start of each InitRemoteConfig.
        /// </summary>
        private List<Bonus> EnterGameBonuses = new List<Bonus>();

        private void InitEnterGameBonuses(XmlNode node)
        {
            foreach (object obj in node.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "Bonus")
                {
                    Bonus item = new Bonus(xmlNode);
                    EnterGameBonuses.Add(item);
                }
            }
        }


        /// <summary>
        /// Grants every enter-game bonus in load order, passing this object so each Bonus can reach
        /// the item and currency methods.
        /// </summary>
        internal void onEnterGame(LobbyLogin login)
        {
            if (EnterGameBonuses == null || EnterGameBonuses.Count == 0)
            {
                return;
            }
            for (int i = 0; i < this.EnterGameBonuses.Count; i++)
            {
                this.EnterGameBonuses[i].AddBonus(login, this);
            }
        }

        /// <summary>
        /// Built from the MiniGame remote config node with a reference back to this object; null
        /// until such a node is loaded.
        /// </summary>
        public MiniGame miniGame;

        /// <summary>
        /// Reads RemoteXmlConfig.gameTypeInfos; the three getters below fall back to fixed values
        /// when the game type has no entry.
        /// </summary>
        private GameTypeInfo GetGameTypeInfo(GameType gameType)
        {
            GameTypeInfo result;
            if (RemoteXmlConfig.gameTypeInfos.TryGetValue(gameType, out result))
            {
                return result;
            }
            return null;
        }


        /// <summary>
        /// Falls back to 300 seconds; GetGameMembersCount falls back to 6 and
        /// GetGameEndPointTimeSec to 120 in the same way.
        /// </summary>
        public int GetGameTimeSec(GameType gameType)
        {
            GameTypeInfo gameTypeInfo = GetGameTypeInfo(gameType);
            if (gameTypeInfo != null)
            {
                return gameTypeInfo.TimeSec;
            }
            return 300;
        }

        public int GetGameMembersCount(GameType gameType)
        {
            GameTypeInfo gameTypeInfo = GetGameTypeInfo(gameType);
            if (gameTypeInfo != null)
            {
                return gameTypeInfo.Members;
            }
            return 6;
        }

        public int GetGameEndPointTimeSec(GameType gameType)
        {
            GameTypeInfo gameTypeInfo = GetGameTypeInfo(gameType);
            if (gameTypeInfo != null)
            {
                return gameTypeInfo.EndPointTimeSec;
            }
            return 120;
        }

        /// <summary>
        /// StartBonus is replaced whole; OnLoginCreate uses whichever object the latest StartBonus
        /// node built, from either the data XML or the remote config.
        /// </summary>
        private void InitStartBonus(XmlNode parent)
        {
            StartBonus = new StartBonus(parent);
        }


        public StartBonus StartBonus;

        /// <summary>
        /// Applies the start bonus to a newly created login; without a StartBonus node nothing is
        /// granted.
        /// </summary>
        public void OnLoginCreate(LobbyLogin login)
        {
            if (this.StartBonus != null)
            {
                this.StartBonus.OnLoginCreate(login, this);
            }
        }

        public int Game1RewardsUniqId;

        public int Game2RewardsUniqId;

        /// <summary>
        /// Item ids used when a login has no HP or energy elixir selected; InitConstants overrides
        /// them, and these defaults stay when its attributes are missing.
        /// </summary>
        public int DefaultHPElixir = 131;

        public int DefaultEnergyElixir = 139;

        /// <summary>
        /// Effect id lists per damage type, replaced by InitConstants and returned by GetFxList.
        /// </summary>
        public List<int> BurnFxList = new List<int>();

        public List<int> PlasmaFxList = new List<int>();

        public List<int> ElectroFxList = new List<int>();

        public List<int> PoisonFxList = new List<int>();

        /// <summary>
        /// ShotBirdAttackCooldown is given in milliseconds and stored in seconds on the static
        /// ServerShotBirdBehaviour, so 2000 becomes 2.0. The elixir ids and MAX_WEAPON_UPGRADE keep
        /// their current values when their attributes are absent, while the four effect lists are
        /// replaced by whatever XmlUtils.getList returns.
        /// </summary>
        private void InitConstants(XmlNode parent)
        {
            ServerShotBirdBehaviour.ShotBirdAttackCooldown = (float)XmlUtils.getInt(parent, "ShotBirdAttackCooldown", 2000) / 1000f;
            this.DefaultHPElixir = XmlUtils.getInt(parent, "DefaultHPElixir", this.DefaultHPElixir);
            this.DefaultEnergyElixir = XmlUtils.getInt(parent, "DefaultEnergyElixir", this.DefaultEnergyElixir);
            this.BurnFxList = XmlUtils.getList(parent, "BurnFxList");
            this.PlasmaFxList = XmlUtils.getList(parent, "PlasmaFxList");
            this.ElectroFxList = XmlUtils.getList(parent, "ElectroFxList");
            this.PoisonFxList = XmlUtils.getList(parent, "PoisonFxList");
            ServerDataCollections.MAX_WEAPON_UPGRADE = XmlUtils.getInt(parent, "MaxWeaponUpgrade", ServerDataCollections.MAX_WEAPON_UPGRADE);
        }

        /// <summary>
        /// Maps the four damage effects to their effect lists; any other effect gets null, so
        /// callers have to handle null.
        /// </summary>
        public List<int> GetFxList(PersonEffects effect)
        {
            switch (effect)
            {
                case PersonEffects.FireDamage:
                    return this.BurnFxList;
                case PersonEffects.PlasmaDamage:
                    return this.PlasmaFxList;
                case PersonEffects.ElectroDamage:
                    return this.ElectroFxList;
                case PersonEffects.PoisonDamage:
                    return this.PoisonFxList;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Skill table keyed by Id. Skills form a chain through NextSkillId starting at
        /// StartskillId, which the XP, level and bonus methods walk.
        /// </summary>
        private Dictionary<int, Skill> Skills = new Dictionary<int, Skill>();

        /// <summary>
        /// Clears the rank list cache together with the skills so GetRankList rebuilds from the new
        /// table. startSkill defaults to 1, and a repeated Id keeps the last skill.
        /// </summary>
        private void InitSkillCollection(XmlNode parent)
        {
            this._rankList = null;
            this.Skills.Clear();
            this.StartskillId = XmlUtils.getInt(parent, "startSkill", 1);
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "Skill")
                {
                    Skill skill = new Skill(xmlNode);
                    this.Skills[skill.Id] = skill;
                }
            }
        }

        public Skill GetSkillById(int id)
        {
            if (this.Skills.ContainsKey(id))
            {
                return this.Skills[id];
            }
            return null;
        }

        private int StartskillId = 1;

        /// <summary>
        /// Built on first call and cached until the next Skills reload; entries follow the
        /// dictionary's enumeration order, not the NextSkillId chain.
        /// </summary>
        public RankList GetRankList()
        {
            if (this._rankList == null)
            {
                this._rankList = new RankList();
                foreach (Skill skill in this.Skills.Values)
                {
                    int id = skill.Id;
                    int rank = skill.Rank;
                    int starsCount = skill.StarsCount;
                    RankInfo item = new RankInfo(id, rank, starsCount);
                    this._rankList.Ranks.Add(item);
                }
            }
            return this._rankList;
        }
        /// <summary>
        /// Sums ExpForNextLevel along the chain from StartskillId up to, not including, skillId,
        /// plus one. With the start skill needing 100 to reach skill 2 and skill 2 needing 200 to
        /// reach skill 3, TotalXPForSkill(3) is 1 + 100 + 200 = 301, TotalXPForSkill(2) is 101, and
        /// the start skill gives 0. If the chain ends before reaching skillId, the sum so far is
        /// returned.
        /// </summary>
        public int TotalXPForSkill(int skillId)
        {
            int totalXp = 0;
            if (skillId == this.StartskillId)
            {
                return totalXp;
            }
            totalXp = 1;
            int currentSkillId = this.StartskillId;
            while (currentSkillId != skillId)
            {
                Skill skillById = this.GetSkillById(currentSkillId);
                if (skillById == null)
                {
                    break;
                }
                totalXp += skillById.ExpForNextLevel;
                currentSkillId = skillById.NextSkillId;
            }
            return totalXp;
        }

        /// <summary>
        /// Walks the chain while the cumulative threshold is below exp, leaving onCurrentLevel as
        /// exp minus the thresholds passed. With thresholds 100 then 200, exp 250 passes the start
        /// skill (250 - 100 = 150) and stops at the second skill because 300 is not below 250,
        /// returning it with 150; exp 100 stays on the start skill with 100. At the chain's last
        /// skill it returns that skill with the remainder past its own threshold, and a missing
        /// start skill gives null with onCurrentLevel equal to exp.
        /// </summary>
        public Skill GetPersonSkill(int exp, out int onCurrentLevel)
        {
            onCurrentLevel = exp;
            Skill skill = this.GetSkillById(this.StartskillId);
            if (skill != null)
            {
                int levelExp = skill.ExpForNextLevel;
                while (levelExp < exp)
                {
                    onCurrentLevel = exp - levelExp;
                    Skill skillById = this.GetSkillById(skill.NextSkillId);
                    if (skillById == null)
                    {
                        return skill;
                    }
                    skill = skillById;
                    levelExp += skill.ExpForNextLevel;
                }
            }
            return skill;
        }

        /// <summary>
        /// Visits consecutive pairs along the chain from the start skill, calling UpdateBonus on
        /// each skill with its predecessor, and stops at the first NextSkillId that is not in the
        /// table. It runs at the end of InitRemoteConfig, after SkillBonuses have been added.
        /// </summary>
        private void CalculateSkillBonuses()
        {
            for (Skill prev = this.GetSkillById(this.StartskillId); prev != null; prev = ((prev != null) ? this.GetSkillById(prev.NextSkillId) : null))
            {
                Skill skill = (prev != null) ? this.GetSkillById(prev.NextSkillId) : null;
                if (skill == null)
                {
                    return;
                }
                skill.UpdateBonus(prev);
            }
        }

        private RankList _rankList;

        /// <summary>
        /// ItemId of the FreeResurrect item, or -1 when none was loaded; ResurrectPrice likewise
        /// gives its DiamondPrice or 0.
        /// </summary>
        public int ResurrectItemId
        {
            get
            {
                if (this.ResurrectItem != null)
                {
                    return this.ResurrectItem.ItemId;
                }
                return -1;
            }
        }

        public int ResurrectPrice
        {
            get
            {
                if (this.ResurrectItem != null)
                {
                    return this.ResurrectItem.DiamondPrice;
                }
                return 0;
            }
        }

        /// <summary>
        /// The last FreeResurrect item seen by InitItemCollections.
        /// </summary>
        private Item ResurrectItem;

        /// <summary>
        /// Items of type MiniGameSlot in load order; the MiniGame shop filter lists all of them
        /// without a price check.
        /// </summary>
        public List<Item> MiniGameTryItems = new List<Item>();

        /// <summary>
        /// Single registry of every item kind, keyed by ItemId. Each Init* method writes with the
        /// indexer, so an id defined twice, even in different sections, keeps the last definition.
        /// </summary>
        private Dictionary<int, Item> Items = new Dictionary<int, Item>();

        /// <summary>
        /// Only nodes GetItem recognises are stored; other element names are skipped.
        /// </summary>
        private void InitItemCollections(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode node = (XmlNode)obj;
                Item itemByType = this.GetItem(node);
                if (itemByType != null)
                {
                    this.Items[itemByType.ItemId] = itemByType;
                    if (itemByType.itemType == ItemType.FreeResurrect)
                    {
                        this.ResurrectItem = itemByType;
                    }
                    if (itemByType.itemType == ItemType.MiniGameSlot)
                    {
                        this.MiniGameTryItems.Add(itemByType);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the Item subclass by element name, and ItemOffer also receives this object; any
        /// other name returns null.
        /// </summary>
        private Item GetItem(XmlNode node)
        {
            string name = node.Name;
            if (name == "Item")
            {
                return new Item(node);
            }
            if (name == "TournamentTicket")
            {
                return new ItemTournamentTicket(node);
            }
            if (name == "CreateGuild")
            {
                return new ItemCreateGuild(node);
            }
            if (name == "PayGuildTax")
            {
                return new ItemPayGuildTax(node);
            }
            if (name == "Offer")
            {
                return new ItemOffer(node, this);
            }
            return null;
        }

        /// <summary>
        /// Returns null for an unknown id. It is also handed to items as the Item.ItemGetById
        /// delegate so they can resolve other items by id.
        /// </summary>
        public Item GetItemById(int id)
        {
            Item result;
            this.Items.TryGetValue(id, out result);
            return result;
        }

        private void CalculateItemBonuses()
        {
            foreach (Item item in this.Items.Values)
            {
                item.RecalcBonuses();
            }
        }

        /// <summary>
        /// Per-class weapon parameter tables, replaced whole by InitWeaponParameters; null until a
        /// WeaponParameters node is loaded.
        /// </summary>
        private WeaponInfoCollection weaponInfoCollection;

        public WeaponInfoCollection weaponUpgradeInfos
        {
            get
            {
                return this.weaponInfoCollection;
            }
        }

        /// <summary>
        /// One weapon per class; a later Weapon node for the same requireClass replaces the earlier
        /// one.
        /// </summary>
        private Dictionary<PersonType, ItemWeapon> WeaponByPersonType = new Dictionary<PersonType, ItemWeapon>();

        private void InitWeaponCollections(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "Weapon")
                {
                    ItemWeapon itemWeapon = new ItemWeapon(xmlNode, new Item.ItemGetById(this.GetItemById));
                    this.Items[itemWeapon.ItemId] = itemWeapon;
                    this.WeaponByPersonType[itemWeapon.requireClass] = itemWeapon;
                }
            }
        }

        /// <summary>
        /// Ammo shortcuts per class by rank: rank 0 is the base ammo, rank 1 is the default offer
        /// used by the shop lists, and rank 3 is kept in FirstEmeraldAmmo. AmmoListByPersonType
        /// holds every rank in load order.
        /// </summary>
        private Dictionary<PersonType, ItemAmmo> BaseAmmoByPersonType = new Dictionary<PersonType, ItemAmmo>();

        private Dictionary<PersonType, ItemAmmo> FirstAmmo = new Dictionary<PersonType, ItemAmmo>();

        private Dictionary<PersonType, ItemAmmo> FirstEmeraldAmmo = new Dictionary<PersonType, ItemAmmo>();

        private Dictionary<PersonType, List<ItemAmmo>> AmmoListByPersonType = new Dictionary<PersonType, List<ItemAmmo>>();

        /// <summary>
        /// Linear search returning the first ammo with the given rank in load order, or null when
        /// the class has none.
        /// </summary>
        public ItemAmmo GetAmmoByPersonTypeAndRank(PersonType personType, int rank)
        {
            if (this.AmmoListByPersonType.ContainsKey(personType))
            {
                List<ItemAmmo> list = this.AmmoListByPersonType[personType];
                if (list != null && list.Count > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i].Rank == rank)
                        {
                            return list[i];
                        }
                    }
                    return null;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Returns the stored list itself, or null when the class has no ammo.
        /// </summary>
        public List<ItemAmmo> GetAmmoListByPersonType(PersonType personType)
        {
            if (this.AmmoListByPersonType.ContainsKey(personType))
            {
                return this.AmmoListByPersonType[personType];
            }
            return null;
        }

        /// <summary>
        /// Every Ammo goes into the registry and its class list; ranks 0, 1 and 3 also update the
        /// shortcut tables, where a later ammo of the same class and rank replaces the earlier one.
        /// </summary>
        private void InitAmmoCollections(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "Ammo")
                {
                    ItemAmmo itemAmmo = new ItemAmmo(xmlNode, new Item.ItemGetById(this.GetItemById));
                    this.Items[itemAmmo.ItemId] = itemAmmo;
                    if (itemAmmo.Rank == 0)
                    {
                        this.BaseAmmoByPersonType[itemAmmo.requireClass] = itemAmmo;
                    }
                    else if (itemAmmo.Rank == 1)
                    {
                        this.FirstAmmo[itemAmmo.requireClass] = itemAmmo;
                    }
                    else if (itemAmmo.Rank == 3)
                    {
                        this.FirstEmeraldAmmo[itemAmmo.requireClass] = itemAmmo;
                    }
                    if (!this.AmmoListByPersonType.ContainsKey(itemAmmo.requireClass))
                    {
                        this.AmmoListByPersonType[itemAmmo.requireClass] = new List<ItemAmmo>();
                    }
                    this.AmmoListByPersonType[itemAmmo.requireClass].Add(itemAmmo);
                }
            }
        }

        /// <summary>
        /// Pack definitions, also indexed by PointId so ParsePointXml can attach store prices to
        /// them through InitCurrencyItemPack.
        /// </summary>
        private List<GoldPack> goldPacks = new List<GoldPack>();

        private Dictionary<int, CurrencyItem> goldPacksByPiontId = new Dictionary<int, CurrencyItem>();

        private List<DiamondPack> diamondPacks = new List<DiamondPack>();

        private Dictionary<int, CurrencyItem> diamondPacksByPiontId = new Dictionary<int, CurrencyItem>();

        /// <summary>
        /// A PointId repeated by a later GoldPack replaces the earlier one in the PointId index,
        /// while goldPacks keeps both.
        /// </summary>
        private void InitGoldPacks(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "GoldPack")
                {
                    GoldPack goldPack = new GoldPack(xmlNode, new Item.ItemGetById(this.GetItemById));
                    this.Items[goldPack.ItemId] = goldPack;
                    this.goldPacks.Add(goldPack);
                    this.goldPacksByPiontId[goldPack.PointId] = goldPack;
                }
            }
        }

        /// <summary>
        /// Same as the gold packs: the PointId index keeps the last pack for a repeated PointId,
        /// diamondPacks keeps all.
        /// </summary>
        private void InitDiamondPacks(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "DiamondPack")
                {
                    DiamondPack diamondPack = new DiamondPack(xmlNode, new Item.ItemGetById(this.GetItemById));
                    this.Items[diamondPack.ItemId] = diamondPack;
                    this.diamondPacks.Add(diamondPack);
                    this.diamondPacksByPiontId[diamondPack.PointId] = diamondPack;
                }
            }
        }

        /// <summary>
        /// Premium items by id and in load order; the Premium shop filter walks the list.
        /// </summary>
        private Dictionary<int, PremiumItem> PremiumItemById = new Dictionary<int, PremiumItem>();

        private List<PremiumItem> PremiumItems = new List<PremiumItem>();

        private void InitPremiumItems(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "PremiumItem")
                {
                    PremiumItem premiumItem = new PremiumItem(xmlNode, new Item.ItemGetById(this.GetItemById));
                    this.Items[premiumItem.ItemId] = premiumItem;
                    this.PremiumItemById[premiumItem.ItemId] = premiumItem;
                    this.PremiumItems.Add(premiumItem);
                }
            }
        }

        /// <summary>
        /// Accessories grouped by AccessoryType; the shop lists only AccessoryType.Head, under the
        /// Head filter.
        /// </summary>
        private Dictionary<AccessoryType, List<ItemAccessory>> Accessories = new Dictionary<AccessoryType, List<ItemAccessory>>();

        private void AddToAccessoryCollection(ItemAccessory accessory)
        {
            if (!this.Accessories.ContainsKey(accessory.AccessoryType))
            {
                this.Accessories[accessory.AccessoryType] = new List<ItemAccessory>();
            }
            this.Accessories[accessory.AccessoryType].Add(accessory);
        }

        private void InitAccessories(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "Accessory")
                {
                    ItemAccessory itemAccessory = new ItemAccessory(xmlNode, new Item.ItemGetById(this.GetItemById));
                    this.Items[itemAccessory.ItemId] = itemAccessory;
                    this.AddToAccessoryCollection(itemAccessory);
                }
            }
        }

        /// <summary>
        /// Rewards by finishing position; a repeated Position keeps the last one, and
        /// GetRewardByPosition returns null for positions without an entry.
        /// </summary>
        private Dictionary<int, GameReward> gameRewardsByPosition = new Dictionary<int, GameReward>();

        public GameReward GetRewardByPosition(int pos)
        {
            if (this.gameRewardsByPosition.ContainsKey(pos))
            {
                return this.gameRewardsByPosition[pos];
            }
            return null;
        }

        private void InitGameRewards(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "RewardForPosition")
                {
                    GameReward gameReward = new GameReward(xmlNode);
                    this.gameRewardsByPosition[gameReward.Position] = gameReward;
                }
            }
        }

        /// <summary>
        /// Cyclic achievements grouped by requireClass together with their CycleId range.
        /// </summary>
        private Dictionary<PersonType, ServerDataCollections.CyclycAchList> CyclicAchievements = new Dictionary<PersonType, ServerDataCollections.CyclycAchList>();

        private Dictionary<int, Achievement> Achievements = new Dictionary<int, Achievement>();

        /// <summary>
        /// Achievements of type None are dropped. The rest go into the id table and
        /// AchievementsList, and cyclic ones also into their class group; a repeated Id replaces
        /// the table entry but appears twice in AchievementsList.
        /// </summary>
        private void InitAchievements(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "Achievement")
                {
                    Achievement achievement = new Achievement(xmlNode);
                    if (achievement.Type != AchievementType.None)
                    {
                        this.Achievements[achievement.Id] = achievement;
                        this.AchievementsList.Add(achievement);
                        if (achievement.bCyclic)
                        {
                            if (!this.CyclicAchievements.ContainsKey(achievement.requireClass))
                            {
                                this.CyclicAchievements[achievement.requireClass] = new CyclycAchList();
                            }
                            this.CyclicAchievements[achievement.requireClass].Add(achievement);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies each loaded achievement's rewards onto the person's achievement entries. Every
        /// AchId in the collection must be a loaded achievement, since GetAchievementById returns
        /// null for others and the next line reads from the result.
        /// </summary>
        public void SetAchievementReward(AchievementCollection aColl)
        {
            foreach (PersonAchievement personAchievement in aColl.personAchievements.Values)
            {
                Achievement achievementById = this.GetAchievementById(personAchievement.AchId);
                personAchievement.rewards = achievementById.rewards;
            }
        }

        public List<Achievement> AchievementsList = new List<Achievement>();

        public Achievement GetAchievementById(int id)
        {
            if (this.Achievements.ContainsKey(id))
            {
                return this.Achievements[id];
            }
            return null;
        }

        /// <summary>
        /// Outputs -1 for both bounds and returns null when the class has no cyclic achievements.
        /// </summary>
        public List<Achievement> GetCyclicAchievements(PersonType type, out int min, out int max)
        {
            min = -1;
            max = -1;
            if (this.CyclicAchievements.ContainsKey(type))
            {
                min = this.CyclicAchievements[type].minId;
                max = this.CyclicAchievements[type].maxId;
                return this.CyclicAchievements[type].achList;
            }
            return null;
        }

        /// <summary>
        /// Outputs the level and game type marked fornoob in GameLevels; NoobGameType and
        /// NoobMapName keep their field defaults until such a level is loaded.
        /// </summary>
        public void getNoobGame(out string noobMapName, out GameType noobGameType)
        {
            noobGameType = this.NoobGameType;
            noobMapName = this.NoobMapName;
        }

        public GameType NoobGameType = GameType.Deathmatch;

        /// <summary>
        /// Level names per game type. A list is created only when a name is added, so any list
        /// present holds at least one name.
        /// </summary>
        private Dictionary<GameType, List<string>> gameLevels = new Dictionary<GameType, List<string>>();

        /// <summary>
        /// One-shot override: the next GetRandomLevel call returns it and clears it, whatever game
        /// type is asked for.
        /// </summary>
        public string cheatLevel;

        /// <summary>
        /// Names already listed for the type are skipped, so a duplicate Level node does not raise
        /// that level's chance in GetRandomLevel.
        /// </summary>
        private void AddGameLevelInfo(GameType gameType, string name)
        {
            if (!this.gameLevels.ContainsKey(gameType))
            {
                this.gameLevels[gameType] = new List<string>();
            }
            if (!this.gameLevels[gameType].Contains(name))
            {
                this.gameLevels[gameType].Add(name);
            }
        }

        /// <summary>
        /// Rebuilds the level table from Level nodes, looking game types up from the lower-cased
        /// GameType attribute. Nodes with no name or an unknown type are skipped, and when several
        /// levels carry fornoob, the last one wins.
        /// </summary>
        private void InitGameLevels(XmlNode parent)
        {
            this.gameLevels.Clear();
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode node = (XmlNode)obj;
                if (node.Name == "Level")
                {
                    string levelName = XmlUtils.getString(node, "Name", string.Empty);
                    GameType type = EntryHelper.GetGameType(XmlUtils.getString(node, "GameType", string.Empty).ToLower());
                    bool forNoob = XmlUtils.GetBoolean(node, "fornoob", false);
                    if (!string.IsNullOrEmpty(levelName) && type != GameType.None)
                    {
                        this.AddGameLevelInfo(type, levelName);
                        if (forNoob)
                        {
                            this.NoobMapName = levelName;
                            this.NoobGameType = type;
                        }
                    }
                }
            }
        }

        public string NoobMapName = "zone01";

        /// <summary>
        /// Order of choice: the cheat level, then preferredName if it is listed for the type, then
        /// a uniform pick through UnityEngine.Random.Range, whose integer upper bound is exclusive.
        /// The game type must have levels loaded, because the dictionary indexer throws
        /// KeyNotFoundException otherwise.
        /// </summary>
        public string GetRandomLevel(GameType gameType, string preferredName)
        {
            if (!string.IsNullOrEmpty(this.cheatLevel))
            {
                string result = this.cheatLevel;
                this.cheatLevel = null;
                return result;
            }
            List<string> list = this.gameLevels[gameType];
            if (!string.IsNullOrEmpty(preferredName) && list.Contains(preferredName))
            {
                return preferredName;
            }
            if (list.Count == 1)
            {
                return list[0];
            }
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>
        /// Picks from a copy so removing the ignored name leaves the stored list untouched. When
        /// the ignored name is the only level, it is kept and picked.
        /// </summary>
        public string GetRandomLevel2(GameType gameType, string ignorName)
        {
            // The indexer throws KeyNotFoundException when no levels are loaded for gameType; with
            // three levels and one ignored, the pick is between the other two.
            List<string> list = new List<string>(this.gameLevels[gameType]);
            if (list.Count > 1)
                list.Remove(ignorName);
            if (list.Count == 1)
            {
                return list[0];
            }
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>
        /// Built by InitFriendBonuses; both GetTodayFriendBonusInfo overloads call into it, so a
        /// FriendBonus node has to be loaded first.
        /// </summary>
        private FriendBonus FriendBonusInfo;

        private void InitFriendBonuses(XmlNode parent)
        {
            this.FriendBonusInfo = new FriendBonus(parent);
        }

        /// <summary>
        /// The event id is discarded; only the two bonus ids are passed out.
        /// </summary>
        internal void GetTodayFriendBonusInfo(out int sendBonusId, out int receiveBonusId)
        {
            int eventId = -1;
            this.FriendBonusInfo.GetTodayFriendBonusInfo(out sendBonusId, out receiveBonusId, out eventId);
        }

        /// <summary>
        /// Resolves today's send and receive bonus ids into item id and count through the game
        /// bonus table, and also passes out the event id.
        /// </summary>
        internal void GetTodayFriendBonusInfo(out int sendItemId, out int sendItemCount, out int receiveItemId, out int receivedItemCount, out int eventId)
        {
            int sendBonusId = -1;
            int receiveBonusId = -1;
            this.FriendBonusInfo.GetTodayFriendBonusInfo(out sendBonusId, out receiveBonusId, out eventId);
            this.getBonusInfo(sendBonusId, out sendItemId, out sendItemCount);
            this.getBonusInfo(receiveBonusId, out receiveItemId, out receivedItemCount);
        }

        /// <summary>
        /// An unknown bonus id yields item -1 and count 0.
        /// </summary>
        private void getBonusInfo(int bonusId, out int itemId, out int itemCount)
        {
            GameBonus gameBonusById = this.getGameBonusById(bonusId);
            if (gameBonusById == null)
            {
                itemId = -1;
                itemCount = 0;
                return;
            }
            gameBonusById.getBonusInfo(out itemId, out itemCount);
        }

        /// <summary>
        /// Game bonuses by bonusId; a repeated id keeps the last definition.
        /// </summary>
        private Dictionary<int, GameBonus> gameBonuses = new Dictionary<int, GameBonus>();

        public GameBonus getGameBonusById(int bonusId)
        {
            if (this.gameBonuses.ContainsKey(bonusId))
            {
                return this.gameBonuses[bonusId];
            }
            return null;
        }

        private void InitGameBonuses(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "GameBonus")
                {
                    GameBonus gameBonus = new GameBonus(xmlNode);
                    this.gameBonuses[gameBonus.bonusId] = gameBonus;
                }
            }
        }

        /// <summary>
        /// Only events with a positive EventId and a type other than None are registered, and
        /// nothing is registered without a GameEventManager.
        /// </summary>
        private void InitGameEvents(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "GameEvent")
                {
                    GameEvent gameEvent = new GameEvent(xmlNode);
                    if (gameEvent.EventId > 0 && gameEvent.gameEventType != GameEventType.None && this.gameEventManager != null)
                    {
                        this.gameEventManager.RegisterEvent(gameEvent);
                    }
                }
            }
        }

        private void InitMiniGame(XmlNode node)
        {
            this.miniGame = new MiniGame(this, node);
        }

        /// <summary>
        /// Builds, for PersonType values 1 through 6, a list of MAX_WEAPON_UPGRADE + 1 empty
        /// WeaponInfo slots, one per upgrade level from 0 up. Each WeaponParameter then spreads its
        /// value list across those slots under its loc key: the first value goes to level 0, the
        /// second to level 1, and so on. With the default maximum of 6 there are 7 slots, so a
        /// value list longer than 7 indexes past the end.
        /// </summary>
        private void InitWeaponParameters(XmlNode parent)
        {
            this.weaponInfoCollection = new WeaponInfoCollection();
            for (int i = 1; i < 7; i++)
            {
                PersonType personType = (PersonType)i;
                this.weaponInfoCollection.data[personType] = new List<WeaponInfo>();
                for (int j = 0; j <= ServerDataCollections.MAX_WEAPON_UPGRADE; j++)
                {
                    this.weaponInfoCollection.data[personType].Add(new WeaponInfo());
                }
            }
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "WeaponParameter")
                {
                    PersonType paramPersonType = EntryHelper.GetPersonType(XmlUtils.getString(xmlNode, "PersonType", string.Empty));
                    string loc = XmlUtils.getString(xmlNode, "loc", string.Empty);
                    string values = XmlUtils.getString(xmlNode, "values", string.Empty);
                    List<float> valueList = XmlUtils.ConvertToFloatList(values);
                    for (int k = 0; k < valueList.Count; k++)
                    {
                        // Slot k is upgrade level k of the class named by the node's PersonType
                        // attribute.
                        this.weaponInfoCollection.data[paramPersonType][k].values.Add(loc, valueList[k]);
                    }
                }
            }
        }


        /// <summary>
        /// Both overloads forward to the GameEventManager and do nothing when none was given.
        /// </summary>
        public void OnEventComplete(LobbyLogin login, GameEventType eventType, int value)
        {
            GameEventManager gameEventManager = this.gameEventManager;
            if (gameEventManager == null)
            {
                return;
            }
            gameEventManager.OnEventComplete(login, eventType, value);
        }

        public void OnEventComplete(LobbyLogin login, GameEventType eventType)
        {
            GameEventManager gameEventManager = this.gameEventManager;
            if (gameEventManager == null)
            {
                return;
            }
            gameEventManager.OnEventComplete(login, eventType);
        }

        /// <summary>
        /// Boosters in load order and by BoosterId; each is also stored in the item registry under
        /// its ItemId.
        /// </summary>
        private List<Booster> boosters = new List<Booster>();

        private Dictionary<int, Booster> BoosterById = new Dictionary<int, Booster>();

        private void InitBoostersCollection(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "Booster")
                {
                    Booster booster = new Booster(xmlNode, new Item.ItemGetById(this.GetItemById));
                    this.boosters.Add(booster);
                    this.BoosterById[booster.BoosterId] = booster;
                    this.Items[booster.ItemId] = booster;
                }
            }
        }

        public Booster GetBoosterById(int boosterId)
        {
            if (this.BoosterById.ContainsKey(boosterId))
            {
                return this.BoosterById[boosterId];
            }
            return null;
        }

        public List<Booster> Boosters
        {
            get
            {
                return this.boosters;
            }
        }

        /// <summary>
        /// Booster infos are held by the static BoosterInfos, not by this object.
        /// </summary>
        private void InitBoosterInfos(XmlNode parent)
        {
            BoosterInfos.Init(parent);
        }

        /// <summary>
        /// The rank 0 ammo of the class, or null.
        /// </summary>
        public ItemAmmo GetBaseAmmoForPerson(PersonType personType)
        {
            if (this.BaseAmmoByPersonType.ContainsKey(personType))
            {
                return this.BaseAmmoByPersonType[personType];
            }
            return null;
        }

        /// <summary>
        /// Item packs and equips by ItemId, listed by the ItemPack and Equip shop filters.
        /// </summary>
        private Dictionary<int, ItemPack> ItemPackById = new Dictionary<int, ItemPack>();

        private Dictionary<int, ItemEquip> ItemEquipsById = new Dictionary<int, ItemEquip>();

        private void InitItemPack(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "ItemPack")
                {
                    ItemPack itemPack = new ItemPack(xmlNode, new Item.ItemGetById(this.GetItemById));
                    this.Items[itemPack.ItemId] = itemPack;
                    this.ItemPackById[itemPack.ItemId] = itemPack;
                }
            }
        }

        private void InitItemEquips(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "Equip")
                {
                    ItemEquip itemEquip = new ItemEquip(xmlNode, new Item.ItemGetById(this.GetItemById));
                    this.Items[itemEquip.ItemId] = itemEquip;
                    this.ItemEquipsById[itemEquip.ItemId] = itemEquip;
                }
            }
        }

        public ItemEquip GetEquipById(int id)
        {
            if (this.ItemEquipsById.ContainsKey(id))
            {
                return this.ItemEquipsById[id];
            }
            return null;
        }

        /// <summary>
        /// Birds per class keyed by Rank; a later bird with the same class and rank replaces the
        /// earlier one.
        /// </summary>
        private Dictionary<PersonType, Dictionary<int, ItemBird>> BirdListByPersonType = new Dictionary<PersonType, Dictionary<int, ItemBird>>();

        /// <summary>
        /// Per class, the lowest-rank bird with a positive DiamondPrice; the third-death tutorial
        /// offer reads it.
        /// </summary>
        private Dictionary<PersonType, ItemBird> BirdDiamondByPersonType = new Dictionary<PersonType, ItemBird>();

        /// <summary>
        /// Example for the diamond shortcut: birds of one class with ranks 2 (DiamondPrice 5), 1
        /// (DiamondPrice 3) and 0 (DiamondPrice 0), in that order, leave rank 1 there, since rank 0
        /// has no positive price and rank 1 is lower than 2.
        /// </summary>
        private void InitBirdsCollection(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "Bird")
                {
                    ItemBird itemBird = new ItemBird(xmlNode, new Item.ItemGetById(this.GetItemById));
                    this.Items[itemBird.ItemId] = itemBird;
                    if (!this.BirdListByPersonType.ContainsKey(itemBird.requireClass))
                    {
                        this.BirdListByPersonType[itemBird.requireClass] = new Dictionary<int, ItemBird>();
                    }
                    this.BirdListByPersonType[itemBird.requireClass][itemBird.Rank] = itemBird;
                    if (itemBird.DiamondPrice > 0)
                    {
                        if (this.BirdDiamondByPersonType.ContainsKey(itemBird.requireClass))
                        {
                            if (itemBird.Rank < this.BirdDiamondByPersonType[itemBird.requireClass].Rank)
                            {
                                this.BirdDiamondByPersonType[itemBird.requireClass] = itemBird;
                            }
                        }
                        else
                        {
                            this.BirdDiamondByPersonType[itemBird.requireClass] = itemBird;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null when either the class or the rank has no bird.
        /// </summary>
        public ItemBird GetBirdInfo(PersonType personType, int birdRank)
        {
            if (!this.BirdListByPersonType.ContainsKey(personType))
            {
                return null;
            }
            if (!this.BirdListByPersonType[personType].ContainsKey(birdRank))
            {
                return null;
            }
            return this.BirdListByPersonType[personType][birdRank];
        }

        /// <summary>
        /// Elixirs grouped by ElixirType, plus every elixir in load order for the Elixir shop
        /// filter.
        /// </summary>
        private Dictionary<ElixirType, List<ItemElixir>> ElixirsByType = new Dictionary<ElixirType, List<ItemElixir>>();

        private List<ItemElixir> ElixirForSale = new List<ItemElixir>();

        private void InitElixirCollection(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "Elixir")
                {
                    ItemElixir itemElixir = new ItemElixir(xmlNode, new Item.ItemGetById(this.GetItemById));
                    this.Items[itemElixir.ItemId] = itemElixir;
                    if (!this.ElixirsByType.ContainsKey(itemElixir.ElixirType))
                    {
                        this.ElixirsByType[itemElixir.ElixirType] = new List<ItemElixir>();
                    }
                    this.ElixirsByType[itemElixir.ElixirType].Add(itemElixir);
                    this.ElixirForSale.Add(itemElixir);
                }
            }
        }

        /// <summary>
        /// Daily bonuses by Id, cleared on each reload.
        /// </summary>
        private Dictionary<int, DailyBonus> DailyBonuses = new Dictionary<int, DailyBonus>();

        private void InitDailyBonuses(XmlNode parent)
        {
            this.DailyBonuses.Clear();
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "DailyBonus")
                {
                    DailyBonus dailyBonus = new DailyBonus(xmlNode);
                    this.DailyBonuses[dailyBonus.Id] = dailyBonus;
                }
            }
            // Counting the dictionary counts distinct ids, so a repeated Id counts once; until a
            // DailyBonuses node is loaded the field keeps its default of 28.
            this.TotalDailyBonusCount = this.DailyBonuses.Count<KeyValuePair<int, DailyBonus>>();
        }

        public DailyBonus GetBonusById(int id)
        {
            DailyBonus result;
            this.DailyBonuses.TryGetValue(id, out result);
            return result;
        }

        public int TotalDailyBonusCount = 28;

        /// <summary>
        /// Adds stat bonuses to skills already in the table; entries whose SkillId is unknown are
        /// skipped.
        /// </summary>
        private void InitSkillBonuses(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "SkillBonus")
                {
                    int skillId = XmlUtils.getInt(xmlNode, "SkillId", -1);
                    Skill skillById = this.GetSkillById(skillId);
                    if (skillById != null)
                    {
                        foreach (KeyValuePair<Stats, int> keyValuePair in EntryHelper.GetBonus(xmlNode))
                        {
                            skillById.AddBonus(keyValuePair.Key, keyValuePair.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds stat bonuses per upgrade level to items already in the registry; entries for
        /// unknown items or without UpgradeLevel are skipped.
        /// </summary>
        private void InitItemBonuses(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "ItemBonus")
                {
                    int itemId = XmlUtils.getInt(xmlNode, "ItemId", -1);
                    Item itemById = this.GetItemById(itemId);
                    int upgradeLevel = XmlUtils.getInt(xmlNode, "UpgradeLevel", -1);
                    if (itemById != null && upgradeLevel != -1)
                    {
                        foreach (KeyValuePair<Stats, int> keyValuePair in EntryHelper.GetBonus(xmlNode))
                        {
                            itemById.AddBonus(upgradeLevel, keyValuePair.Key, keyValuePair.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entries with a non-positive UpgradeLevel or RequiredSkillId are dropped when loaded.
        /// </summary>
        private List<WeaponJumpUpgrade> jumpUpgrades = new List<WeaponJumpUpgrade>();

        private void InitJumpUpgrades(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "WeaponJumpUpgrade")
                {
                    WeaponJumpUpgrade weaponJumpUpgrade = new WeaponJumpUpgrade(xmlNode);
                    if (weaponJumpUpgrade.UpgradeLevel > 0 && weaponJumpUpgrade.RequiredSkillId > 0)
                    {
                        this.jumpUpgrades.Add(weaponJumpUpgrade);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the highest UpgradeLevel among entries whose RequiredSkillId is at most skillId,
        /// comparing ids numerically, or 0 when none applies. With entries (skill 5, level 1) and
        /// (skill 10, level 2), skill 7 gives 1, skill 12 gives 2, and skill 3 gives 0.
        /// </summary>
        public int GetJumpUpgradeLevel(int skillId)
        {
            int level = 0;
            for (int i = 0; i < this.jumpUpgrades.Count; i++)
            {
                if (this.jumpUpgrades[i].RequiredSkillId <= skillId && this.jumpUpgrades[i].UpgradeLevel > level)
                {
                    level = this.jumpUpgrades[i].UpgradeLevel;
                }
            }
            return level;
        }

        /// <summary>
        /// Weapon upgrades per class keyed by Level; a repeated class and level keeps the last one.
        /// </summary>
        private Dictionary<PersonType, Dictionary<int, WeaponUpgrade>> WeaponUpgrades = new Dictionary<PersonType, Dictionary<int, WeaponUpgrade>>();

        private Dictionary<int, WeaponUpgrade> GetWeaponUpgradesForClass(PersonType personType)
        {
            if (this.WeaponUpgrades.ContainsKey(personType))
            {
                return this.WeaponUpgrades[personType];
            }
            return null;
        }

        private void AddWeaponUpgrade(WeaponUpgrade wu)
        {
            if (!this.WeaponUpgrades.ContainsKey(wu.requireClass))
            {
                this.WeaponUpgrades[wu.requireClass] = new Dictionary<int, WeaponUpgrade>();
            }
            this.WeaponUpgrades[wu.requireClass][wu.Level] = wu;
        }

        private void InitWeaponUpgrades(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "WeaponUpgrade")
                {
                    WeaponUpgrade wu = new WeaponUpgrade(xmlNode, new Item.ItemGetById(this.GetItemById));
                    this.Items[wu.ItemId] = wu;
                    this.AddWeaponUpgrade(wu);
                }
            }
        }

        /// <summary>
        /// Shop filters keyed by the ItemId attribute of each ItemShop node, which serves as the
        /// filter id for GetShopItemsByFilterId, GetShopFilterSign and TryResetFilterSign.
        /// </summary>
        private Dictionary<int, FilterInfo> ShopFilters = new Dictionary<int, FilterInfo>();

        private FilterInfos shopFilterInfos = new FilterInfos();

        /// <summary>
        /// Nodes without ItemType or ItemId are skipped. A repeated ItemId replaces the dictionary
        /// entry, while shopFilterInfos.Items receives every accepted node.
        /// </summary>
        private void InitShopFilters(XmlNode parent)
        {
            foreach (object obj in parent.ChildNodes)
            {
                XmlNode xmlNode = (XmlNode)obj;
                if (xmlNode.Name == "ItemShop")
                {
                    int itemId = XmlUtils.getInt(xmlNode, "ItemId", -1);
                    string itemType = XmlUtils.getString(xmlNode, "ItemType", string.Empty);
                    bool hidden = XmlUtils.GetBoolean(xmlNode, "Hidden", false);
                    FilterType filterType = EntryHelper.GetFilterType(XmlUtils.getString(xmlNode, "FilterType", string.Empty).ToLower());
                    if (itemType != string.Empty && itemId != -1)
                    {
                        FilterInfo filterInfo = new FilterInfo(itemId, itemType, hidden, SignType.None, filterType);
                        this.ShopFilters[itemId] = filterInfo;
                        this.shopFilterInfos.Items.Add(filterInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Wrappers kept in fields so the same delegate instances can be unsubscribed from the
        /// resource once it finishes.
        /// </summary>
        private EventHandler OnSuccessLoad;

        private EventHandler OnErrorLoad;

        /// <summary>
        /// Requests the data XML and starts its load. Success and failure both go through handlers
        /// that detach both wrappers, so only the first outcome is handled. With a null resource
        /// manager nothing happens and neither callback runs.
        /// </summary>
        internal void Load(IResourceManager resourceManager, string shooterXmlPath, EventHandler OnServerDataReady, EventHandler OnServerDataError)
        {
            if (resourceManager != null)
            {
                this.OnSuccessLoad = delegate (object sender, EventArgs e)
                {
                    this.OnDataReady(sender, e, OnServerDataReady);
                };
                this.OnErrorLoad = delegate (object sender, EventArgs e)
                {
                    this.OnDataError(sender, e, OnServerDataError);
                };
                IResource xml = resourceManager.GetXML(shooterXmlPath);
                xml.OnReady += this.OnSuccessLoad;
                xml.OnError += this.OnErrorLoad;
                xml.Load();
            }
        }

        /// <summary>
        /// Init runs before the caller's callback, so the collections are filled when
        /// OnServerDataReady fires; a sender that is not an IResource is ignored and no callback
        /// runs.
        /// </summary>
        private void OnDataReady(object sender, EventArgs e, EventHandler OnServerDataReady)
        {
            IResource resource = sender as IResource;
            if (resource != null)
            {
                resource.OnReady -= this.OnSuccessLoad;
                resource.OnError -= this.OnErrorLoad;
                this.Init(resource);
                if (OnServerDataReady != null)
                {
                    OnServerDataReady(sender, e);
                }
            }
        }

        /// <summary>
        /// Detaches both wrappers and passes the error on; no data is loaded.
        /// </summary>
        private void OnDataError(object sender, EventArgs e, EventHandler OnServerDataError)
        {
            IResource resource = sender as IResource;
            if (resource != null)
            {
                resource.OnReady -= this.OnSuccessLoad;
                resource.OnError -= this.OnErrorLoad;
                if (OnServerDataError != null)
                {
                    OnServerDataError(sender, e);
                }
            }
        }

        public ItemWeapon GetWeaponByPersonType(PersonType personType)
        {
            if (this.WeaponByPersonType.ContainsKey(personType))
            {
                return this.WeaponByPersonType[personType];
            }
            return null;
        }

        public FilterInfos GetShopFilters()
        {
            return this.shopFilterInfos;
        }

        /// <summary>
        /// Builds up to four offers for the active class: the selected ammo or, with none selected,
        /// the rank 1 ammo; the selected bird rank or rank 0; the selected HP elixir or
        /// DefaultHPElixir; the selected energy elixir or DefaultEnergyElixir. Ids that do not
        /// resolve to an item of the expected type drop that offer.
        /// </summary>
        public List<ShopItem> GetRewardShopFilters(LobbyLogin login)
        {
            List<ShopItem> list = new List<ShopItem>();
            PersonType type = login.personType;
            LobbyPerson person = login.Person;
            person.CheckFirstItems(login.HavePremium);
            int ammoId = person.selectedAmmoId;
            if (ammoId == -1 && this.FirstAmmo.ContainsKey(type))
            {
                ammoId = this.FirstAmmo[type].ItemId;
            }
            ItemAmmo itemAmmo = this.GetItemById(ammoId) as ItemAmmo;
            int birdRank = person.selectedBirdsRank;
            if (birdRank == -1)
            {
                birdRank = 0;
            }
            ItemBird itemBird = null;
            if (this.BirdListByPersonType.ContainsKey(type))
            {
                Dictionary<int, ItemBird> dictionary = this.BirdListByPersonType[type];
                if (dictionary.ContainsKey(birdRank))
                {
                    itemBird = dictionary[birdRank];
                }
            }
            int hpElixirId = login.selectedHPElixir;
            if (hpElixirId == -1)
            {
                hpElixirId = this.DefaultHPElixir;
            }
            ItemElixir hpElixir = this.GetItemById(hpElixirId) as ItemElixir;
            int energyElixirId = login.selectedEnergyElixir;
            if (energyElixirId == -1)
            {
                energyElixirId = this.DefaultEnergyElixir;
            }
            ItemElixir energyElixir = this.GetItemById(energyElixirId) as ItemElixir;
            // CheckPromotion runs before the shop items are built, so they reflect the current
            // promotion.
            DateTime now = DateTime.Now;
            CheckPromotion(now);
            if (itemAmmo != null)
            {
                list.Add(itemAmmo.GetShopItem(login, this.LimitAmmoComplectForQuestion, now));
            }
            if (itemBird != null)
            {
                list.Add(itemBird.GetShopItem(login, this.LimitBirdComplectForQuestion, now));
            }
            if (hpElixir != null)
            {
                list.Add(hpElixir.GetShopItem(login, this.LimitElixirComplectForQuestion, now));
            }
            if (energyElixir != null)
            {
                list.Add(energyElixir.GetShopItem(login, this.LimitElixirComplectForQuestion, now));
            }
            return list;
        }

        /// <summary>
        /// Offers ammo, bird and HP elixir for the respawn screen. A missing or free selected ammo
        /// is replaced by the class's rank 1 ammo when one is registered. TUTORIAL_FIRST_DEATH also
        /// picks the rank 1 ammo when no replacement happened, which needs a rank 1 ammo for the
        /// class; TUTORIAL_THIRD_DEATH switches the bird to the rank in BirdDiamondByPersonType,
        /// which needs an entry for the class.
        /// </summary>
        public List<ShopItem> GetRespawnShopFilters(LobbyLogin login, int tutorialAmmo)
        {
            DateTime now = DateTime.Now;
            CheckPromotion(now);
            List<ShopItem> list = new List<ShopItem>();
            PersonType type = login.personType;
            LobbyPerson person = login.Person;
            int ammoId = person.selectedAmmoId;
            ItemAmmo itemAmmo = this.GetItemById(ammoId) as ItemAmmo;
            bool replacedByFirstAmmo = false;
            if (itemAmmo == null || itemAmmo.IsFree(login))
            {
                if (this.FirstAmmo.ContainsKey(type))
                {
                    ammoId = this.FirstAmmo[type].ItemId;
                    itemAmmo = (this.GetItemById(ammoId) as ItemAmmo);
                    replacedByFirstAmmo = true;
                }
            }
            // Skipped when the free-ammo replacement already chose the rank 1 ammo.
            if (!replacedByFirstAmmo && tutorialAmmo == TUTORIAL_FIRST_DEATH)
            {
                ammoId = this.GetAmmoByPersonTypeAndRank(type, 1).ItemId;
                itemAmmo = (this.GetItemById(ammoId) as ItemAmmo);
            }
            int birdRank = person.selectedBirdsRank;
            if (birdRank == -1)
            {
                birdRank = 0;
            }
            if (tutorialAmmo == TUTORIAL_THIRD_DEATH)
            {
                birdRank = this.BirdDiamondByPersonType[type].Rank;
            }
            ItemBird itemBird = null;
            if (this.BirdListByPersonType.ContainsKey(type))
            {
                Dictionary<int, ItemBird> dictionary = this.BirdListByPersonType[type];
                if (dictionary.ContainsKey(birdRank))
                {
                    itemBird = dictionary[birdRank];
                }
            }
            if (itemAmmo != null)
            {
                ShopItem ammoShopItem = itemAmmo.GetShopItem(login, this.LimitAmmoComplectForQuestion, now);
                // Both tutorial values mark the ammo and bird offers as tutorial; any other value
                // leaves them unmarked.
                ammoShopItem.IsTutorial = (tutorialAmmo == TUTORIAL_FIRST_DEATH || tutorialAmmo == TUTORIAL_THIRD_DEATH);
                list.Add(ammoShopItem);
            }
            if (itemBird != null)
            {
                ShopItem birdShopItem = itemBird.GetShopItem(login, this.LimitBirdComplectForQuestion, now);
                birdShopItem.IsTutorial = (tutorialAmmo == TUTORIAL_FIRST_DEATH || tutorialAmmo == TUTORIAL_THIRD_DEATH);
                list.Add(birdShopItem);
            }
            // An HP elixir selection that does not resolve falls back to DefaultHPElixir; no
            // energy elixir is offered here.
            ItemElixir itemElixir = this.GetItemById(login.selectedHPElixir) as ItemElixir;
            if (itemElixir == null)
            {
                itemElixir = (this.GetItemById(this.DefaultHPElixir) as ItemElixir);
            }
            if (itemElixir != null)
            {
                ShopItem item = itemElixir.GetShopItem(login, this.LimitElixirComplectForQuestion, now);
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Uses the person of the given class rather than login.Person and has no default
        /// fallbacks: free ammo is left out, and a selection that does not resolve to an item of
        /// the matching type adds nothing. login.persons must contain personType.
        /// </summary>
        public List<ShopItem> getLocationShopItems(LobbyLogin login, PersonType personType)
        {
            DateTime now = DateTime.Now;
            List<ShopItem> list = new List<ShopItem>();
            LobbyPerson lobbyPerson = login.persons[personType];
            int ammoId = lobbyPerson.selectedAmmoId;
            ItemAmmo itemAmmo = this.GetItemById(ammoId) as ItemAmmo;
            if (itemAmmo != null && !itemAmmo.IsFree(login))
            {
                ShopItem ammoShopItem = itemAmmo.GetShopItem(login, this.LimitAmmoComplectForQuestion, now);
                list.Add(ammoShopItem);
            }
            int birdRank = lobbyPerson.selectedBirdsRank;
            ItemBird itemBird = null;
            if (this.BirdListByPersonType.ContainsKey(personType))
            {
                Dictionary<int, ItemBird> dictionary = this.BirdListByPersonType[personType];
                if (dictionary.ContainsKey(birdRank))
                {
                    itemBird = dictionary[birdRank];
                }
            }
            if (itemBird != null)
            {
                ShopItem birdShopItem = itemBird.GetShopItem(login, this.LimitBirdComplectForQuestion, now);
                list.Add(birdShopItem);
            }
            ItemElixir hpElixir = this.GetItemById(login.selectedHPElixir) as ItemElixir;
            if (hpElixir != null)
            {
                ShopItem hpShopItem = hpElixir.GetShopItem(login, this.LimitElixirComplectForQuestion, now);
                list.Add(hpShopItem);
            }
            ItemElixir energyElixir = this.GetItemById(login.selectedEnergyElixir) as ItemElixir;
            if (energyElixir != null)
            {
                ShopItem energyShopItem = energyElixir.GetShopItem(login, this.LimitElixirComplectForQuestion, now);
                list.Add(energyShopItem);
            }
            return list;
        }

        /// <summary>
        /// These limits multiply an item's pack size to set the count below which a filter sign
        /// becomes Question; with the default 1, owning less than one full pack triggers it.
        /// </summary>
        public int LimitAmmoComplectForQuestion = 1;

        /// <summary>
        /// Returns Percent as soon as any item listed by the filter carries a Percent sign, then
        /// checks the selection the filter covers: Exclamation when the owned count is zero or
        /// less, Question when it is below the limit times the pack size, None otherwise. With an
        /// ammo Count of 30 and LimitAmmoComplectForQuestion 1, owning 0 gives Exclamation, 20
        /// gives Question and 30 gives None.
        /// </summary>
        public SignType GetShopFilterSign(FilterInfo filter, LobbyLogin login, LobbyPerson person)
        {
            List<ShopItem> shopItemsByFilterId = this.GetShopItemsByFilterId(filter.Id, string.Empty, string.Empty, login);
            foreach (ShopItem shopItem in shopItemsByFilterId)
            {
                if (shopItem.Sign == SignType.Percent)
                {
                    return SignType.Percent;
                }
            }
            string name = filter.Name;
            switch (name)
            {
                // Weapon upgrades get only the Percent check above.
                case "WeaponUpgrades":
                    break;
                case "Ammo":
                    {
                        int ammoId = person.selectedAmmoId;
                        if (ammoId == -1)
                        {
                            return SignType.None;
                        }
                        ItemAmmo itemAmmo = this.GetItemById(ammoId) as ItemAmmo;
                        int ammoCount = person.GetAmmoCount(ammoId);
                        // Free ammo is never flagged. A selected id that does not resolve to ammo
                        // is checked on its count alone and can only yield Exclamation.
                        if (itemAmmo == null || !itemAmmo.IsFree(login))
                        {
                            if (ammoCount <= 0)
                            {
                                return SignType.Exclamation;
                            }
                            if (itemAmmo != null && ammoCount < this.LimitAmmoComplectForQuestion * itemAmmo.Count)
                            {
                                return SignType.Question;
                            }
                        }
                        break;
                    }
                case "SecondAmmo":
                    {
                        int birdRank = person.selectedBirdsRank;
                        if (birdRank == -1)
                        {
                            return SignType.None;
                        }
                        ItemBird birdInfo = this.GetBirdInfo(person.Type, birdRank);
                        int birdCount = person.GetBirdCount(birdRank);
                        if (birdCount <= 0)
                        {
                            return SignType.Exclamation;
                        }
                        if (birdInfo != null && birdCount < this.LimitBirdComplectForQuestion * birdInfo.Count)
                        {
                            return SignType.Question;
                        }
                        break;
                    }
                case "Elixir":
                    {
                        int selectedHPElixir = login.selectedHPElixir;
                        int selectedEnergyElixir = login.selectedEnergyElixir;
                        ItemElixir hpElixir = this.GetItemById(selectedHPElixir) as ItemElixir;
                        ItemElixir energyElixir = this.GetItemById(selectedEnergyElixir) as ItemElixir;
                        int hpCount = login.elixirCount(selectedHPElixir);
                        int energyCount = login.elixirCount(selectedEnergyElixir);
                        // Either elixir slot can raise the sign; a slot set to -1 is ignored.
                        if ((selectedHPElixir != -1 && hpCount <= 0) || (selectedEnergyElixir != -1 && energyCount <= 0))
                        {
                            return SignType.Exclamation;
                        }
                        if ((selectedHPElixir != -1 && hpElixir != null && hpCount < this.LimitElixirComplectForQuestion * hpElixir.Count) || (selectedEnergyElixir != -1 && energyElixir != null && energyCount < this.LimitElixirComplectForQuestion * energyElixir.Count))
                        {
                            return SignType.Question;
                        }
                        break;
                    }
                case "Equip":
                    {
                        int selectedEquipId = login.selectedEquipId;
                        ItemEquip itemEquip = this.GetItemById(selectedEquipId) as ItemEquip;
                        int equipCount = login.EquipCount(selectedEquipId);
                        if (selectedEquipId != -1 && equipCount <= 0)
                        {
                            return SignType.Exclamation;
                        }
                        // Equip compares against MaxCapacity instead of Count.
                        if (selectedEquipId != -1 && itemEquip != null && equipCount < this.LimitEquipComplectForQuestion * itemEquip.MaxCapacity)
                        {
                            return SignType.Question;
                        }
                        break;
                    }
            }
            return SignType.None;
        }

        public int LimitBirdComplectForQuestion = 1;

        /// <summary>
        /// Signs for WeaponUpgrades, Ammo and SecondAmmo are reset on the active person and those
        /// for Elixir and Equip on the login, the same objects GetShopFilterSign reads their
        /// selections from. Unknown filter ids are ignored.
        /// </summary>
        public void TryResetFilterSign(int id, LobbyLogin login)
        {
            FilterInfo filterInfo;
            LobbyPerson person = login.Person;
            if (this.ShopFilters.TryGetValue(id, out filterInfo))
            {
                string name = filterInfo.Name;
                switch (name)
                {
                    case "WeaponUpgrades":
                    case "Ammo":
                    case "SecondAmmo":
                        person.ResetFilterSign(id);
                        break;
                    case "Elixir":
                    case "Equip":
                        login.ResetFilterSign(id);
                        break;
                }
            }
        }

        public int LimitElixirComplectForQuestion = 1;

        public int LimitEquipComplectForQuestion = 1;

        /// <summary>
        /// Lists all items of the filter, promotional or not, with empty price type and currency.
        /// </summary>
        public List<ShopItem> GetShopItemsByFilterId(int id, string priceType, string currency, LobbyLogin login)
        {
            return this.GetShopItemsByFilterId(id, priceType, currency, login, false);
        }

        /// <summary>
        /// Lists the shop items of one filter for the login's active person; an unknown filter id
        /// yields an empty list. An item is listed when its gold or diamond price differs from -1,
        /// with the exceptions noted per case, and onlyPromotion narrows every case to items with
        /// bPromotion. CheckPromotion and CheckFirstItems run before any price is read.
        /// </summary>
        public List<ShopItem> GetShopItemsByFilterId(int id, string priceType, string currency, LobbyLogin login, bool onlyPromotion)
        {
            FilterInfo filterInfo;
            List<ShopItem> list = new List<ShopItem>();
            LobbyPerson person = login.Person;
            DateTime now = DateTime.Now;
            this.CheckPromotion(now);
            person.CheckFirstItems(login.HavePremium);
            if (this.ShopFilters.TryGetValue(id, out filterInfo))
            {
                string name = filterInfo.Name;
                switch (name)
                {
                    case "WeaponUpgrades":
                        {
                            Dictionary<int, WeaponUpgrade> weaponUpgradesForClass = this.GetWeaponUpgradesForClass(person.Type);
                            if (weaponUpgradesForClass != null)
                            {
                                foreach (WeaponUpgrade weaponUpgrade in weaponUpgradesForClass.Values)
                                {
                                    // Level 0 is listed even without a price. RequiredRank comes
                                    // from the skill named by RequiredSkillId, which must be in
                                    // the skill table.
                                    if (weaponUpgrade.DiamondPrice != -1 || weaponUpgrade.GoldPrice != -1 || weaponUpgrade.Level == 0)
                                    {
                                        ShopItem shopItem = weaponUpgrade.GetShopItem(login, 1, now);
                                        shopItem.RequiredRank = this.GetSkillById(weaponUpgrade.RequiredSkillId).Rank;
                                        if (!onlyPromotion || (onlyPromotion && weaponUpgrade.bPromotion))
                                        {
                                            list.Add(shopItem);
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case "Ammo":
                        {
                            // The indexer requires the class to have ammo loaded. Rank 0 ammo is
                            // always listed, and rank 5 ammo without a price only while the person
                            // owns some.
                            List<ItemAmmo> ammoList = this.AmmoListByPersonType[person.Type];
                            for (int i = 0; i < ammoList.Count; i++)
                            {
                                if (ammoList[i].DiamondPrice != -1 || ammoList[i].GoldPrice != -1 || ammoList[i].Rank == 0 || (ammoList[i].Rank == 5 && person.GetAmmoCount(ammoList[i].ItemId) > 0))
                                {
                                    if (!onlyPromotion || (onlyPromotion && ammoList[i].bPromotion))
                                    {
                                        list.Add(ammoList[i].GetShopItem(login, this.LimitAmmoComplectForQuestion, now));
                                    }
                                }
                            }
                            break;
                        }
                    case "SecondAmmo":
                        {
                            // The class must have birds loaded; a rank 4 bird without a price is
                            // listed only while the person owns some.
                            Dictionary<int, ItemBird> dictionary = this.BirdListByPersonType[person.Type];
                            foreach (ItemBird itemBird in dictionary.Values)
                            {
                                if (itemBird.DiamondPrice != -1 || itemBird.GoldPrice != -1 || (itemBird.Rank == 4 && person.GetBirdCount(4) > 0))
                                {
                                    if (!onlyPromotion || (onlyPromotion && itemBird.bPromotion))
                                    {
                                        list.Add(itemBird.GetShopItem(login, this.LimitBirdComplectForQuestion, now));
                                    }
                                }
                            }
                            break;
                        }
                    case "Elixir":
                        {
                            for (int j = 0; j < this.ElixirForSale.Count; j++)
                            {
                                if (this.ElixirForSale[j].DiamondPrice != -1 || this.ElixirForSale[j].GoldPrice != -1)
                                {
                                    if (!onlyPromotion || (onlyPromotion && this.ElixirForSale[j].bPromotion))
                                    {
                                        list.Add(this.ElixirForSale[j].GetShopItem(login, this.LimitElixirComplectForQuestion, now));
                                    }
                                }
                            }
                            break;
                        }
                    case "Equip":
                        {
                            foreach (ItemEquip itemEquip in this.ItemEquipsById.Values)
                            {
                                if (itemEquip.DiamondPrice != -1 || itemEquip.GoldPrice != -1)
                                {
                                    if (!onlyPromotion || (onlyPromotion && itemEquip.bPromotion))
                                    {
                                        list.Add(itemEquip.GetShopItem(login, this.LimitEquipComplectForQuestion, now));
                                    }
                                }
                            }
                            break;
                        }
                    case "ItemPack":
                        {
                            foreach (ItemPack itemPack in this.ItemPackById.Values)
                            {
                                if (itemPack.DiamondPrice != -1 || itemPack.GoldPrice != -1)
                                {
                                    // Packs restricted to another class are hidden;
                                    // PersonType.None means any class.
                                    if (itemPack.requireClass == PersonType.None || itemPack.requireClass == person.Type)
                                    {
                                        if (!onlyPromotion || (onlyPromotion && itemPack.bPromotion))
                                        {
                                            list.Add(itemPack.GetShopItem(login, 1, now));
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case "GoldPack":
                        {
                            // Pack lists come from the price tables built by ParsePointXml, keyed
                            // by the trimmed, lower-cased price type and currency, and with forse
                            // true an unknown currency falls back to the default one. priceType
                            // and currency must not be null, since Trim is called on them.
                            List<CurrencyItem> goldPackList = this.GetGoldPacks(priceType.Trim().ToLower(), currency.Trim().ToLower(), true);
                            if (goldPackList != null)
                            {
                                for (int k = 0; k < goldPackList.Count; k++)
                                {
                                    GoldPack goldPack = goldPackList[k] as GoldPack;
                                    if (!onlyPromotion || (onlyPromotion && goldPack.bPromotion))
                                    {
                                        ShopItem goldShopItem = goldPack.GetShopItem(login, 1, now);
                                        // Parameters and Position are copied from the shop item of
                                        // the registry entry with the same ItemId, so that id has
                                        // to be in the registry.
                                        goldShopItem.Parameters = this.Items[goldShopItem.ItemId].GetShopItem(login, 1, now).Parameters;
                                        goldShopItem.Position = this.Items[goldShopItem.ItemId].GetShopItem(login, 1, now).Position;
                                        list.Add(goldShopItem);
                                    }
                                }
                            }
                            break;
                        }
                    case "DiamondPack":
                        {
                            List<CurrencyItem> diamondPackList = this.GetDiamondPacks(priceType.Trim().ToLower(), currency.Trim().ToLower(), true);
                            if (diamondPackList != null)
                            {
                                for (int l = 0; l < diamondPackList.Count; l++)
                                {
                                    DiamondPack diamondPack = diamondPackList[l] as DiamondPack;
                                    if (!onlyPromotion || (onlyPromotion && diamondPack.bPromotion))
                                    {
                                        ShopItem diamondShopItem = diamondPack.GetShopItem(login, 1, now);
                                        diamondShopItem.Parameters = this.Items[diamondShopItem.ItemId].GetShopItem(login, 1, now).Parameters;
                                        diamondShopItem.Position = this.Items[diamondShopItem.ItemId].GetShopItem(login, 1, now).Position;
                                        list.Add(diamondShopItem);
                                    }
                                }
                            }
                            break;
                        }
                    case "Premium":
                        {
                            for (int m = 0; m < this.PremiumItems.Count; m++)
                            {
                                PremiumItem storeItem = this.PremiumItems[m];
                                // Unique premium items are hidden from logins that already have
                                // free premium.
                                if ((storeItem.GoldPrice != -1 || storeItem.DiamondPrice != -1) && (!login.HaveFreePremium || !storeItem.IsUniq) && (!onlyPromotion || (onlyPromotion && storeItem.bPromotion)))
                                {
                                    list.Add(storeItem.GetShopItem(login, 1, now));
                                }
                            }
                            break;
                        }
                    // Mini game slots are listed without a price or promotion check.
                    case "MiniGame":
                        {
                            foreach (Item item in this.MiniGameTryItems)
                            {
                                list.Add(item.GetShopItem(login, 1, now));
                            }
                            break;
                        }
                    case "Sale":
                        {
                            // Collects the promotional items of every other filter by recursing
                            // with onlyPromotion true. Sale and MiniGame are excluded, which also
                            // keeps the recursion one level deep.
                            foreach (int key in this.ShopFilters.Keys)
                            {
                                if (this.ShopFilters[key].Name != "Sale" && this.ShopFilters[key].Name != "MiniGame")
                                {
                                    list.AddRange(this.GetShopItemsByFilterId(key, priceType, currency, login, true));
                                }
                            }
                            // The current shop promotion id, or -1, is recorded on the login
                            // together with the Sale listing.
                            login.actionId = actionId;
                            break;
                        }
                    case "Head":
                        {
                            if (this.Accessories.ContainsKey(AccessoryType.Head))
                            {
                                List<ItemAccessory> heads = this.Accessories[AccessoryType.Head];
                                foreach (ItemAccessory itemAccessory in heads)
                                {
                                    if (itemAccessory.requireClass == PersonType.None || itemAccessory.requireClass == person.Type)
                                    {
                                        if (!onlyPromotion || (onlyPromotion && itemAccessory.bPromotion))
                                        {
                                            list.Add(itemAccessory.GetShopItem(login, 1, now));
                                        }
                                    }
                                }
                            }
                            break;
                        }
                }
            }
            return list;
        }

        /// <summary>
        /// Routes a reward by type: gold is added directly, diamonds go through the auth server,
        /// items through AddItems; Empty and unlisted types grant nothing.
        /// </summary>
        public void AddGameBonus(LobbyLogin login, Reward r, GetCurrencySource source)
        {
            if (login == null || r == null)
            {
                return;
            }
            switch (r.Type)
            {
                case RewardType.Gold:
                    this.TryAddGold(login, r.Count, source);
                    break;
                case RewardType.Diamonds:
                    this.TryAddDiamond(login, r.Count, source);
                    break;
                case RewardType.Item:
                    this.AddItems(login, r.ItemId, r.Count);
                    break;
                case RewardType.Empty:
                    break;
            }
        }

        /// <summary>
        /// Grants the remote-config winner reward: gold and emeralds when positive, then the item
        /// chosen for personType. Ammo is counted in magazines, so with MagazineCapacity 30 and
        /// ItemCount 2 the login receives 60; ammo is skipped when the class has no weapon. Other
        /// items receive ItemCount as the count.
        /// </summary>
        public void AddWinnerGameBonus(LobbyLogin login, PersonType personType)
        {
            GameWinnerReward gameWinnerReward = this.GetGameWinnerReward();
            if (gameWinnerReward == null)
            {
                return;
            }
            if (gameWinnerReward.gold > 0)
            {
                TryAddGold(login, gameWinnerReward.gold, GetCurrencySource.WinnerGameReward);
            }
            if (gameWinnerReward.emerald > 0)
            {
                TryAddDiamond(login, gameWinnerReward.emerald, GetCurrencySource.WinnerGameReward);
            }
            int rewardItemId = gameWinnerReward.GetRewardItemId(personType, this);
            if (rewardItemId > 0 && gameWinnerReward.ItemCount > 0)
            {
                Item itemById = GetItemById(rewardItemId);
                if (itemById != null)
                {
                    if (itemById.itemType == ItemType.Ammo)
                    {
                        ItemWeapon weaponByPersonType = GetWeaponByPersonType(personType);
                        if (weaponByPersonType != null)
                        {
                            itemById.TakeItem(login, new Item.ItemGetById(GetItemById), weaponByPersonType.MagazineCapacity * gameWinnerReward.ItemCount);
                        }
                    }
                    else
                    {
                        itemById.TakeItem(login, new Item.ItemGetById(GetItemById), gameWinnerReward.ItemCount);
                    }
                }
            }
        }

        /// <summary>
        /// Adds gold, diamonds and the bonus item; zero or negative amounts are ignored by
        /// TryAddGold and TryAddDiamond.
        /// </summary>
        public void AddGameBonus(LobbyLogin login, GameBonus bonus, GetCurrencySource source)
        {
            if (login == null || bonus == null)
            {
                return;
            }
            this.TryAddGold(login, bonus.Gold, source);
            this.TryAddDiamond(login, bonus.Diamond, source);
            if (bonus.itemInBonus != null)
            {
                this.AddItems(login, bonus.itemInBonus.Id, bonus.itemInBonus.Count);
            }
        }

        /// <summary>
        /// Only positive amounts are added. The lobby hears of the money change only when the
        /// login's player is assigned, and it must be set for that call.
        /// </summary>
        public void TryAddGold(LobbyLogin login, int Gold, GetCurrencySource source)
        {
            if (Gold > 0)
            {
                login.AddGold(Gold, source);
                if (!login.player.isUnassigned)
                {
                    this.lobby.OnMoneyChange(login);
                }
            }
        }

        /// <summary>
        /// Diamonds are not changed locally: the amount goes to the auth server through
        /// SystemAuthServer.AddGameBonus, and nothing happens without a transport, TCP manager or
        /// auth system.
        /// </summary>
        public void TryAddDiamond(LobbyLogin login, int Diamond, GetCurrencySource source)
        {
            if (Diamond > 0 && this.transport != null)
            {
                TcpConnectionManager tcpManager = this.transport.TcpManager;
                if (tcpManager != null)
                {
                    SystemAuthServer system = tcpManager.GetSystem<SystemAuthServer>();
                    if (system != null)
                    {
                        system.AddGameBonus(login, Diamond, source);
                    }
                }
            }
        }

        /// <summary>
        /// Weapon upgrades are granted by running their purchase logic with null args, ignoring
        /// ItemCount; other items get ItemCount through TakeItem. Unknown ids grant nothing.
        /// </summary>
        private void AddItems(LobbyLogin login, int ItemId, int ItemCount)
        {
            Item itemById = this.GetItemById(ItemId);
            if (itemById == null)
            {
                return;
            }
            if (itemById.itemType == ItemType.WeaponUpgrade)
            {
                itemById.OnBuyItem(login, new Item.ItemGetById(this.GetItemById), null);
                return;
            }
            itemById.TakeItem(login, new Item.ItemGetById(this.GetItemById), ItemCount);
        }

        /// <summary>
        /// Resolves each prize of the day to a concrete Reward for the login's active person and
        /// grants it through AddGameBonus.
        /// </summary>
        public void AddDailyBonus(LobbyLogin login, DailyBonus bonus, LobbyLogin.BonusInfo bonusInfo, GetCurrencySource source)
        {
            if (login == null || bonus == null)
            {
                return;
            }
            foreach (GamePrize gamePrize in bonus.prizes)
            {
                Reward reward = gamePrize.GetReward(this, login, login.Person);
                this.AddGameBonus(login, reward, source);
            }
        }

        /// <summary>
        /// Runs the type-specific OnBuyItem once payment is settled, sends analytics, and equips
        /// the item through OnTakeItem when autoTake is set and the purchase succeeded.
        /// FreeResurrect and MiniGameSlot make no OnBuyItem call here, so they return false and are
        /// never auto-taken.
        /// </summary>
        public bool BuyItemContinue(Item item, LobbyLogin login, bool autoTake, CurrencyType currencyType, int currency, string args, BuyItemSource source)
        {
            bool bought = false;
            switch (item.itemType)
            {
                case ItemType.WeaponUpgrade:
                    bought = (item as WeaponUpgrade).OnBuyItem(login, new Item.ItemGetById(this.GetItemById), args);
                    break;
                case ItemType.Ammo:
                    bought = (item as ItemAmmo).OnBuyItem(login, new Item.ItemGetById(this.GetItemById), args);
                    break;
                case ItemType.SecondAmmo:
                    bought = (item as ItemBird).OnBuyItem(login, new Item.ItemGetById(this.GetItemById), args);
                    break;
                case ItemType.Elixir:
                    bought = (item as ItemElixir).OnBuyItem(login, new Item.ItemGetById(this.GetItemById), args);
                    break;
                case ItemType.Equip:
                    bought = (item as ItemEquip).OnBuyItem(login, new Item.ItemGetById(this.GetItemById), args);
                    break;
                case ItemType.ItemPack:
                    bought = (item as ItemPack).OnBuyItem(login, new Item.ItemGetById(this.GetItemById), args);
                    break;
                case ItemType.GoldPack:
                    bought = (item as GoldPack).OnBuyItem(login, new Item.ItemGetById(this.GetItemById), args);
                    break;
                case ItemType.DiamondPack:
                    bought = (item as DiamondPack).OnBuyItem(login, new Item.ItemGetById(this.GetItemById), args);
                    break;
                case ItemType.Premium:
                    bought = (item as PremiumItem).OnBuyItem(login, new Item.ItemGetById(this.GetItemById), args);
                    if (this.lobby != null)
                    {
                        this.lobby.NotifyAboutBuyPremium(login);
                    }
                    if (this.gameAnalyticsHelper != null)
                    {
                        this.gameAnalyticsHelper.SendBuyFeatureTrack(login, ItemType.Premium, item.DevTitle, currency, currencyType, 1, currency <= 0);
                    }
                    break;
                case ItemType.FreeResurrect:
                    if (this.gameAnalyticsHelper != null)
                    {
                        this.gameAnalyticsHelper.SendBuyFeatureTrack(login, ItemType.FreeResurrect, item.DevTitle, currency, currencyType, 1, currency <= 0);
                    }
                    break;
                case ItemType.MiniGameSlot:
                    if (this.gameAnalyticsHelper != null)
                    {
                        this.gameAnalyticsHelper.SendBuyFeatureTrack(login, ItemType.MiniGameSlot, item.DevTitle, currency, currencyType, 1, currency <= 0);
                    }
                    // Buying a mini game slot raises the person's MiniGameMaxTryCount by one and
                    // resends the mini game info, which needs the lobby.
                    ++login.Person.MiniGameMaxTryCount;
                    this.lobby.SendMinigameGetInfo(login, -1);
                    break;
                case ItemType.Accessory:
                    bought = (item as ItemAccessory).OnBuyItem(login, new Item.ItemGetById(this.GetItemById), args);
                    break;
                default:
                    bought = item.OnBuyItem(login, new Item.ItemGetById(this.GetItemById), args);
                    break;
            }
            // The analytics event depends on the item type: the feature track for Premium and
            // FreeResurrect, the guild track for Guild items and the item track for everything
            // else.
            if (this.gameAnalyticsHelper != null)
            {
                if (item.itemType == ItemType.Premium || item.itemType == ItemType.FreeResurrect)
                {
                    this.gameAnalyticsHelper.SendBuyFeatureTrack(login, item.itemType, item.DevTitle, currency, currencyType, 1, currency <= 0);
                }
                else if (item.itemType == ItemType.Guild)
                {
                    this.gameAnalyticsHelper.SendBuyGuildTrack(login, currency, currencyType);
                }
                else
                {
                    this.gameAnalyticsHelper.SendBuyItemTrack(login, item, currency, currencyType, 1, currency <= 0, source);
                }
            }
            // Only a successful purchase is auto-taken.
            if (bought && autoTake)
            {
                this.OnTakeItem(item.ItemId, login);
            }
            return bought;
        }

        /// <summary>
        /// Validates with CanBuyItem, then pays in gold or in diamonds depending on isGold and
        /// which price is positive. Results go to the lobby as OnBuyItem for direct calls, or
        /// OnBuyItemForInst when fromInst is set, with count -1 on failure. Only the gold path
        /// returns the purchase outcome; the diamond paths return false, the remote one finishing
        /// later through OnLoginAccount. Unknown ids and items without a positive price in the
        /// chosen currency return false without notifying anyone.
        /// </summary>
        public bool BuyItem(int id, bool isGold, LobbyLogin login, bool autoTake, bool fromInst, BuyItemSource source, string args)
        {
            Item item = null;
            if (this.Items.TryGetValue(id, out item))
            {
                DateTime now = DateTime.Now;
                this.CheckPromotion(now);
                Errors errors = Errors.Success;
                // CheckPromotion ran first, so CanBuyItem and the price reads below see the
                // current promotion.
                if (!item.CanBuyItem(this, login, args, out errors))
                {
                    if (this.lobby != null)
                    {
                        if (!fromInst)
                        {
                            this.lobby.OnBuyItem(login, errors, id);
                        }
                        else
                        {
                            this.lobby.OnBuyItemForInst(login, id, -1, autoTake, errors);
                        }
                    }
                    return false;
                }
                // A gold price counts only when it is positive and the caller asked for gold;
                // IsEnoughMoney passes out the amount through currency, which BuyItemContinue then
                // receives.
                if (item.GetGoldPrice(login) > 0 && isGold)
                {
                    int currency;
                    if (item.IsEnoughMoney(login, true, out currency))
                    {
                        bool result = this.BuyItemContinue(item, login, autoTake, CurrencyType.Gold, currency, args, source);
                        // Success is reported once the funds check passes; the value returned is
                        // whatever BuyItemContinue reported.
                        if (this.lobby != null)
                        {
                            if (!fromInst)
                            {
                                this.lobby.OnBuyItem(login, Errors.Success, id);
                                this.lobby.OnMoneyChange(login);
                            }
                            else
                            {
                                this.lobby.OnBuyItemForInst(login, id, item.Count, autoTake, Errors.Success);
                            }
                        }
                        return result;
                    }
                    if (this.lobby != null)
                    {
                        if (!fromInst)
                        {
                            this.lobby.OnBuyItem(login, Errors.NotEnoughMoney, id);
                        }
                        else
                        {
                            this.lobby.OnBuyItemForInst(login, id, -1, autoTake, Errors.NotEnoughMoney);
                        }
                    }
                    return false;
                }
                else if (item.DiamondPrice > 0 && !isGold)
                {
                    // With bEmeraldHack set, the purchase is finished at once through
                    // ByItemFoReal_hack without contacting the auth server.
                    if (bEmeraldHack)
                    {
                        this.ByItemFoReal_hack(login.loginId, id, autoTake, fromInst);
                    }
                    else if (this.transport != null)
                    {
                        TcpConnectionManager tcpManager = this.transport.TcpManager;
                        if (tcpManager != null)
                        {
                            SystemAuthServer system = tcpManager.GetSystem<SystemAuthServer>();
                            if (system != null)
                            {
                                // Diamond packs are credited through AddDailyBonusInDiamond with
                                // the pack's Count and reported as success at once. Other items go
                                // out as a BuyItemRequest for the price from GetPriceFor, carrying
                                // autoTake, fromInst, source and args so ByItemFoReal can finish
                                // the purchase when the reply arrives.
                                if (item.itemType == ItemType.DiamondPack)
                                {
                                    system.AddDailyBonusInDiamond(login, item.Count, GetCurrencySource.Purchase);
                                    if (this.lobby != null)
                                    {
                                        this.lobby.OnBuyItem(login, Errors.Success, id);
                                    }
                                }
                                else
                                {
                                    int priceFor = item.GetPriceFor(login, item.DiamondPrice);
                                    system.BuyItemRequest(login.loginId, priceFor, id, autoTake, AccountChangeReason.ItemBuy, fromInst, source, args);
                                }
                            }
                        }
                    }

                }

            }
            return false;
        }

        /// <summary>
        /// Completes or rejects a diamond purchase from an account change report. The purchase
        /// branch runs only for the ItemBuy reason with positive item and login ids, a known item
        /// and a login found by LoginCollections: success continues the purchase with the charged
        /// sum and reports to the lobby, failure reports NotEnoughEmerald. For any reason, a found
        /// login gets Diamonds set to lAfterUpdate and a money change notice.
        /// </summary>
        private void ByItemFoReal(SystemAuthServer.LoginAccountParams data)
        {
            AccountChangeReason reason = (AccountChangeReason)data.reason;
            LobbyLogin loginById = LoginCollections.GetLoginById(data.loginId);
            Item item;
            if (reason == AccountChangeReason.ItemBuy && data.itemId > 0 && data.loginId > 0 && this.Items.TryGetValue(data.itemId, out item) && loginById != null)
            {
                if (data.success)
                {
                    this.BuyItemContinue(item, loginById, data.autoTake, CurrencyType.Emerald, data.summ, data.buyParams, (BuyItemSource)data.source);
                    if (this.lobby != null)
                    {
                        if (!data.fromInst)
                        {
                            this.lobby.OnBuyItem(loginById, Errors.Success, data.itemId);
                        }
                        else
                        {
                            if (loginById != null)
                            {
                                // For instance purchases the balance is updated before
                                // OnBuyItemForInst, so the reply goes out after the login holds
                                // the reported value.
                                loginById.Diamonds = data.lAfterUpdate;
                            }
                            this.lobby.OnBuyItemForInst(loginById, data.itemId, item.Count, data.autoTake, Errors.Success);
                        }
                    }
                }
                else if (this.lobby != null)
                {
                    if (!data.fromInst)
                    {
                        this.lobby.OnBuyItem(loginById, Errors.NotEnoughEmerald, data.itemId);
                    }
                    else
                    {
                        if (loginById != null)
                        {
                            loginById.Diamonds = data.lAfterUpdate;
                        }
                        this.lobby.OnBuyItemForInst(loginById, data.itemId, -1, data.autoTake, Errors.NotEnoughEmerald);
                    }
                }
            }
            // Runs for every account change report, not only purchases, so each one updates the
            // login's balance.
            if (loginById != null)
            {
                loginById.Diamonds = data.lAfterUpdate;
                if (this.lobby != null)
                {
                    this.lobby.OnMoneyChange(loginById);
                }
            }
        }

        /// <summary>
        /// Handler for the auth server's account change command; the parsed parameters go straight
        /// to ByItemFoReal.
        /// </summary>
        public void OnLoginAccount(ISocketCommand command)
        {
            SystemAuthServer.LoginAccountParams loginAccountParams = SystemAuthServer.ParseLoginAccountParams(command);
            this.ByItemFoReal(loginAccountParams);
        }

        /// <summary>
        /// Builds a successful account change report for the purchase with a zero sum and runs it
        /// through ByItemFoReal in the same call, so no request goes to the auth server.
        /// </summary>
        private void ByItemFoReal_hack(int loginId, int itemId, bool autoTake, bool fromInst)
        {
            SystemAuthServer.LoginAccountParams loginAccountParams = new SystemAuthServer.LoginAccountParams();
            loginAccountParams.loginId = loginId;
            loginAccountParams.success = true;
            loginAccountParams.summ = 0;
            loginAccountParams.itemId = itemId;
            loginAccountParams.autoTake = autoTake;
            loginAccountParams.reason = 2;
            loginAccountParams.fromInst = fromInst;
            loginAccountParams.source = 0;
            loginAccountParams.lAfterUpdate = 0;
            this.ByItemFoReal(loginAccountParams);
        }

        /// <summary>
        /// Makes an owned item the active choice: ammo by id, birds by rank, elixirs into the HP or
        /// energy slot by ElixirType, equips by id. Accessories and weapon upgrades go through
        /// their own checks first, and unknown ids and other item types change nothing.
        /// </summary>
        public void OnTakeItem(int id, LobbyLogin login)
        {
            if (login == null)
            {
                return;
            }
            Item item = null;
            if (this.Items.TryGetValue(id, out item))
            {
                switch (item.itemType)
                {
                    case ItemType.Ammo:
                        login.Person.selectedAmmoId = id;
                        return;
                    case ItemType.SecondAmmo:
                        login.Person.selectedBirdsRank = (item as ItemBird).Rank;
                        return;
                    case ItemType.Elixir:
                        if ((item as ItemElixir).ElixirType == ElixirType.HP)
                        {
                            login.selectedHPElixir = id;
                            return;
                        }
                        login.selectedEnergyElixir = id;
                        return;
                    case ItemType.Equip:
                        login.selectedEquipId = id;
                        return;
                    case ItemType.Accessory:
                        {
                            // TryTakeItem's result decides the outcome: two error values show a
                            // message box, Success wears the accessory, and any other value
                            // changes nothing.
                            Errors errors = (item as ItemAccessory).TryTakeItem(login.Person);
                            switch (errors)
                            {
                                case Errors.NoHorseToJump:
                                    if (this.lobby != null)
                                    {
                                        this.lobby.SendShowMessageBox(login, MessageBoxContent.YourGuildIsNotInTop1Days);
                                    }
                                    break;
                                case Errors.RecoveryLogin:
                                    if (this.lobby != null)
                                    {
                                        this.lobby.SendShowMessageBox(login, MessageBoxContent.YourGuildIsNotInTop1Week);
                                    }
                                    break;
                                case Errors.Success:
                                    // An accessory is worn by at most one class of the login: it
                                    // is first removed from every person of types 1 through 6 that
                                    // has it as HeadId, then put on the active person.
                                    for (int i = 1; i <= 6; i++)
                                    {
                                        if (login.persons[(PersonType)i].HeadId == id)
                                        {
                                            login.persons[(PersonType)i].HeadId = -1;
                                        }
                                    }
                                    login.Person.HeadId = id;
                                    if (this.lobby != null)
                                    {
                                        this.lobby.SendTakeAccessory(login, id);
                                    }
                                    break;
                            }
                            return;
                        }
                    case ItemType.WeaponUpgrade:
                        {
                            WeaponUpgrade weaponUpgrade = item as WeaponUpgrade;
                            // The upgrade level is switched only when the person owns that weapon
                            // level.
                            if (weaponUpgrade != null && login.Person.HaveWeapon(weaponUpgrade.Level))
                            {
                                login.Person.WeaponUpgrade = weaponUpgrade.Level;
                                if (this.lobby != null)
                                {
                                    this.lobby.NotifyAboutWeaponUpgradeChange(login, login.Person);
                                }
                            }
                            return;
                        }
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Returns the pack list for one price type and currency through PriceTypeInfo.Get, or null
        /// for a price type ParsePointXml has not loaded; GetGoldPacks works the same way on the
        /// gold table.
        /// </summary>
        private List<CurrencyItem> GetDiamondPacks(string priceType, string currency, bool forse)
        {
            if (this.diamondPacksByPriceType.ContainsKey(priceType))
            {
                return this.diamondPacksByPriceType[priceType].Get(currency, forse);
            }
            return null;
        }

        private List<CurrencyItem> GetGoldPacks(string priceType, string currency, bool forse)
        {
            if (this.goldPacksByPriceType.ContainsKey(priceType))
            {
                return this.goldPacksByPriceType[priceType].Get(currency, forse);
            }
            return null;
        }

        /// <summary>
        /// Builds fresh gold and diamond price tables for one price type and stores them under key
        /// only at the end, so a parse error leaves the previous tables in place. For each
        /// oneCurrencyPrices node with a mask other than -1 and a non-empty name, each PricePoint
        /// is priced through InitCurrencyItemPack: pointItem "emeralds" feeds the diamond list,
        /// "gold" the gold list, and other values are ignored.
        /// </summary>
        public void ParsePointXml(string key, string xml, int priceId)
        {
            if (this.logger != null)
            {
                this.logger.Send("ParsePointXml key = " + key + " pointType = " + priceId + " xml = " + xml);
            }
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            XmlNode xmlNode = xmlDocument["Prices"];
            if (xmlNode == null)
            {
                return;
            }
            // The default attribute becomes the fallback currency of both tables, trimmed and
            // lower-cased like the keys PriceTypeInfo.Add stores.
            string defaultCurrency = XmlUtils.getString(xmlNode, "default", string.Empty);
            ServerDataCollections.PriceTypeInfo diamondPriceInfo = new ServerDataCollections.PriceTypeInfo();
            ServerDataCollections.PriceTypeInfo goldPriceInfo = new ServerDataCollections.PriceTypeInfo();
            diamondPriceInfo.defaultCurrency = defaultCurrency.Trim().ToLower();
            goldPriceInfo.defaultCurrency = defaultCurrency.Trim().ToLower();
            foreach (object obj in xmlNode.ChildNodes)
            {
                XmlNode currencyNode = (XmlNode)obj;
                if (currencyNode.Name == "oneCurrencyPrices")
                {
                    int mask = XmlUtils.getInt(currencyNode, "mask", -1);
                    if (mask != -1)
                    {
                        string currencyName = XmlUtils.getString(currencyNode, "name", string.Empty);
                        if (!string.IsNullOrEmpty(currencyName))
                        {
                            List<string> aliases = XmlUtils.ConvertToListStr(currencyNode, "aliases");
                            List<CurrencyItem> diamondList = new List<CurrencyItem>();
                            List<CurrencyItem> goldList = new List<CurrencyItem>();
                            foreach (object obj2 in currencyNode.ChildNodes)
                            {
                                XmlNode pointNode = (XmlNode)obj2;
                                if (!(pointNode.Name != "PricePoint"))
                                {
                                    int pointId = -1;
                                    // PointId must be present, since .Value is read from the
                                    // attribute without a null check; an id that does not parse as
                                    // an integer skips the point.
                                    if (int.TryParse(pointNode.Attributes["PointId"].Value, out pointId))
                                    {
                                        string pointItem = string.Empty;
                                        if (pointNode.Attributes["pointItem"] != null)
                                        {
                                            pointItem = pointNode.Attributes["pointItem"].Value;
                                        }
                                        if (pointItem != null)
                                        {
                                            // A point without a pointItem attribute keeps
                                            // string.Empty and so lands in neither list.
                                            if (!(pointItem == "emeralds"))
                                            {
                                                if (pointItem == "gold")
                                                {
                                                    goldList.AddRange(this.InitCurrencyItemPack(this.goldPacksByPiontId, pointId, pointNode, priceId, mask, currencyName, pointItem));
                                                }
                                            }
                                            else
                                            {
                                                diamondList.AddRange(this.InitCurrencyItemPack(this.diamondPacksByPiontId, pointId, pointNode, priceId, mask, currencyName, pointItem));
                                            }
                                        }
                                    }
                                }
                            }
                            diamondPriceInfo.Add(currencyName, diamondList, aliases);
                            goldPriceInfo.Add(currencyName, goldList, aliases);
                        }
                    }
                }
            }
            // Both tables for key are replaced together, and every currency and alias of the new
            // document maps to its own list, possibly empty.
            this.diamondPacksByPriceType[key] = diamondPriceInfo;
            this.goldPacksByPriceType[key] = goldPriceInfo;
        }

        /// <summary>
        /// Returns an empty list when no pack with that PointId was loaded from GoldPacks or
        /// DiamondPacks, otherwise one item taken from GetGoldPack or GetDiamondPack and filled
        /// from the PricePoint attributes. Missing numeric attributes stay 0, and so do unparsable
        /// ones, since TryParse writes 0 on failure.
        /// </summary>
        private List<CurrencyItem> InitCurrencyItemPack(Dictionary<int, CurrencyItem> packsByPiD, int id, XmlNode child, int priceId, int mask, string name, string pointType)
        {
            List<CurrencyItem> list = new List<CurrencyItem>();
            if (packsByPiD.ContainsKey(id))
            {
                CurrencyItem currencyItem;
                if (pointType == "gold")
                {
                    currencyItem = packsByPiD[id].GetGoldPack();
                }
                else
                {
                    currencyItem = packsByPiD[id].GetDiamondPack();
                }
                int pointBase = 0;
                int pointSumm = 0;
                int pointPrice = 0;
                float bonusPercent = 0f;
                if (child.Attributes["pointBase"] != null)
                {
                    int.TryParse(child.Attributes["pointBase"].Value, out pointBase);
                }
                if (child.Attributes["pointSumm"] != null)
                {
                    int.TryParse(child.Attributes["pointSumm"].Value, out pointSumm);
                }
                if (child.Attributes["pointPrice"] != null)
                {
                    int.TryParse(child.Attributes["pointPrice"].Value, out pointPrice);
                }
                if (child.Attributes["pointBonus"] != null)
                {
                    currencyItem.PointBonus = child.Attributes["pointBonus"].Value;
                    // pointBonus keeps its raw text, and its number is read after removing "+" and
                    // "%", so "+20%" gives 20.
                    float.TryParse(child.Attributes["pointBonus"].Value.Replace("+", string.Empty).Replace("%", string.Empty).Trim(), out bonusPercent);
                }
                // The price id and mask are OR-ed into PointId above its low byte, priceId shifted
                // by 16 and mask by 8. With PointId 5, priceId 2 and mask 3 the result is 5 |
                // 131072 | 768 = 131845. The OR applies to whatever PointId the item already
                // holds.
                currencyItem.PointId |= priceId << 16;
                currencyItem.PointId |= mask << 8;
                // Count is the total amount and Bonus the extra over the base: pointSumm 120 and
                // pointBase 100 give Count 120 and Bonus 20.
                currencyItem.Count = pointSumm;
                currencyItem.Bonus = pointSumm - pointBase;
                currencyItem.BonusPercent = bonusPercent;
                currencyItem.PointPrice = pointPrice;
                currencyItem.PointCurrency = name;
                currencyItem.PointType = pointType;
                if (child.Attributes["pointClientCurrency"] != null)
                {
                    currencyItem.PointClientCurrency = child.Attributes["pointClientCurrency"].Value;
                }
                if (child.Attributes["externPoint"] != null)
                {
                    currencyItem.ExternPoint = child.Attributes["externPoint"].Value;
                }
                if (child.Attributes["pointMaker"] != null)
                {
                    currencyItem.PointMaker = child.Attributes["pointMaker"].Value;
                }
                if (child.Attributes["pointImage"] != null)
                {
                    currencyItem.PointImage = child.Attributes["pointImage"].Value;
                }
                list.Add(currencyItem);
            }
            return list;
        }

        /// <summary>
        /// Price tables per price type, each replaced whole by ParsePointXml and read through
        /// GetDiamondPacks and GetGoldPacks.
        /// </summary>
        private Dictionary<string, ServerDataCollections.PriceTypeInfo> diamondPacksByPriceType = new Dictionary<string, ServerDataCollections.PriceTypeInfo>();

        private Dictionary<string, ServerDataCollections.PriceTypeInfo> goldPacksByPriceType = new Dictionary<string, ServerDataCollections.PriceTypeInfo>();

        /// <summary>
        /// Social networks by DevName and by Name, rebuilt by ApplySocialPrizes; game mode entries
        /// resolve through the DevName table.
        /// </summary>
        public Dictionary<string, SocialNetwork> devName_socialNetworkPrizes = new Dictionary<string, SocialNetwork>();
        public Dictionary<string, SocialNetwork> name_socialNetworkPrizes = new Dictionary<string, SocialNetwork>();
        
        /// <summary>
        /// 存储game_mod_enum 对应的 社会化 数据。格式为： <"deathmatch", [社会化数据集合]>
        /// </summary>
        public Dictionary<string, List<SocialNetwork>> gameMod_SocialNetworks = new Dictionary<string, List<SocialNetwork>>();

        //请求相关
        public string requestUrl;
        /// <summary>
        /// requestUrl and requestType are copied into each ClientSocialInfo;
        /// DisplayVideoShowEveryMinutes is 30 until a social prizes document sets it.
        /// </summary>
        public string requestType;
        public int DisplayVideoShowEveryMinutes = 30;
    }
}
