/*
 * Client side of the lobby's remote-call channel. Public Send/On...Request methods turn UI actions
 * into uLink RPCs addressed to the server, and [RPC] methods receive the server's answers and
 * republish them as C# events for the lobby forms. Outgoing calls pass through SendRpc or
 * SendRpcAndLog, and both do nothing unless uLink reports a Connected status and a NetworkView is
 * found on this object. Most incoming handlers log through LogCommand and then raise their event
 * only if it has subscribers, so an answer nobody listens to is dropped. Init must supply the
 * logger, config and other collaborators before the handlers that use them run, and
 * OnConnectedToLobby sends the first burst of requests once the lobby link is up. A few handlers
 * also change shared state directly: config settings, player rating data, the hero's accessory and
 * the open form stack.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;

/// <summary>
/// Needs a uLink NetworkView on the same GameObject, because the view used for every send is
/// fetched with GetComponent on this object.
/// </summary>
[Obfuscation(Exclude = true, ApplyToMembers = false)]
[RequireComponent(typeof(uLink.NetworkView))]
class LobbyRpcListener : uLink.MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Set only by Init. LogCommand and SendRpcAndLog skip logging while it is null, so messages
    /// sent or received before Init leave no log line.
    /// </summary>
    private ILogger logger;
    /// <summary>
    /// Cached in Start and looked up again lazily by both send helpers if still null, so a send
    /// made before Start runs still finds the view.
    /// </summary>
    private uLink.NetworkView view;
    /// <summary>
    /// Supplies the first-enter flag, payment point and currency for the connect burst, and
    /// receives the server settings and social info pushed by SettingsGet and
    /// SocialNetworkResponse.
    /// </summary>
    private AppConfig config;
    /// <summary>
    /// Written by UpdateLobbyRating before OnUpdateLobbyRatingReceived is raised, so subscribers of
    /// that event read the new ratings from here.
    /// </summary>
    private PlayerPersistentData playerData;
    /// <summary>
    /// When this is null, UpdateAchievementLobby logs the message and shows nothing.
    /// </summary>
    private IAchievementNotifier achievementNofifier;
    /// <summary>
    /// Only used to look up the achievement title and description text by id.
    /// </summary>
    private LocalizationManager localizationManager;
    /// <summary>
    /// Gives TakeAccessory the hero entity and the persons config that accessory ids are resolved
    /// against.
    /// </summary>
    private EntityManager entityManager;
    /// <summary>
    /// Optional. OnBuyItemRequest reports a purchase attempt only when it is set.
    /// </summary>
    private YandexMetrica metrica;
    /// <summary>
    /// Backing store for SelectedPerson. It holds the last value assigned locally, not a value
    /// confirmed by the server.
    /// </summary>
    PersonType personType;

    #endregion Fields

    #region Properties
    /// <summary>
    /// Setting the person both stores it locally and tells the server. The server's verdict arrives
    /// later through SelectPersonReceived and OnSelectPerson.
    /// </summary>
    public PersonType SelectedPerson
    {
        get
        {
            return personType;
        }
        set
        {
            // The local value changes even when the RPC below is dropped because the client is not
            // connected, so the getter can then disagree with the server.
            personType = value;
            // The enum is sent as its int value, which is the form the server receives.
            SendRpc("SelectPerson", uLink.RPCMode.Server, (int)personType);
        }
    }

    #endregion Properties

    #region Eventns
    /// <summary>
    /// Every event in this region is raised from the matching [RPC] handler or callback below,
    /// always after a null check, so an event with no subscribers is simply skipped.
    /// </summary>
    public event SelectPersonHandler OnSelectPerson;
    public event EnterGameResultHandler OnEnterGame;
    public event LobbyInfoHandler OnLobbyInfo;
    /// <summary>
    /// Declared with the built-in Action type rather than a named delegate.
    /// EnabledGameTypesResponse raises it without logging.
    /// </summary>
    public event System.Action<List<GameTypeInfo>> OnEnabledGameTypesResponse;
    public event PersonRenameHandler OnPersonRename;
    public event GetSettingsHandler OnGetSettings;
    public event GroupInfoHandler OnGroupInfo;

    public event ShopFilterAnswerHandler OnShopFilterAnswer;
    public event ShopItemsAnswerHandler OnShopItemsAnswer;
    public event BuyItemAnswerHandler OnBuyItemAnswer;
    /// <summary>
    /// Raised from the OnMoneyChange RPC with the gold and diamond totals the server sends.
    /// </summary>
    public event OnMoneyChangeHandler MoneyChange;
    public event RewardShopItemAnswerHandler OnRewardShopItemsAnswer;

    public event LobbyBonusInfoHandler OnLobbyBonusInfo;
    public event SignsInfoHandler OnSignsInfo;
    public event RankListHandler OnRankList;
    public event RatingListHandler OnRatingList;
    public event UpgradeWeaponHandler OnUpgradeWeapon;
    public event LoginParamsHandler OnLoginParams;
    public event WeaponInfoHandler OnWeaponInfo;
    public event FriendBonusHandler OnFriendBonus;
    public event OnPremiumTimeChangedHandler OnPremiumTimeChanged;
    public event PartnerEventCompletedHandler PartnerEventCompleted;
    public event DailyQuestInfoReceivedHandler DailyQuestInfoReceived;


    public event FriendsGiftStatusHandler OnFriendsGiftStatus;
    public event FriendsGroupInfoHandler OnFriendGroupInfo;
    public event PongHandler OnPong;
    public event MinigameResponseHandler OnMinigameResponse;
    public event FriendGroupInviteRecieveHandler OnFriendGroupInviteRecieve;
    public event FriendGroupInfoChangeHandler OnFriendGroupInfoChange;
    public event FriendGroupReadyStatusHandler OnFriendGroupReadyStatus;
    public event FriendGroupInviteSuccessHandler OnFriendGroupInviteSuccess;

    public event TournamentMenuInfoHandler OnTournamentMenuInfoAnswer;
    public event TournamentItemsAnswerHandler OnTournamentItemsAnswer;

    public event CheckGuildNameAnswerHandler OnCheckGuildNameAnswer;
    public event CreateGuildInfoAnswerHandler OnCreateGuildInfoAnswer;
    public event CreateGuildAnswerHandler OnCreateGuildAnswer;

    public event FriendsGuildInfoHandler OnFriendGuildInfo;
    public event GuildInfoHandler OnGuildInfo;
    public event FriendGuildStatusChangeHandler OnFriendGuildStatusChange;
    public event GuildRatingListHandler OnGuildRatingList;
    public event LeaveGuildRecievedHandler OnLeaveGuildRecieved;
    public event GuildUpdateInfoRecievedHandler OnGuildUpdateInfoRecieved;
    public event TopRatingGiftsRecievedHandler OnTopRatingGiftsRecieved;

    public event DorrenixFriendsListRecievedHandler OnDorrenixFriendsListRecieved;
    public event SetupTicketResponseHandler OnSetupTicketResponse;
    public event BagItemsIconResponseHandler OnBagItemsIconResponse;
    public event DorrenixFriendsListResponseHandler OnDorrenixFriendsListResponse;
    public event DailyQuestAnswerHandler OnDailyQuestAnswer;
    public event SurvivalInfoAnswerHandler OnSurvivalInfoAnswer;
    public event SurvivalPersonQueueAnswerHandler OnSurvivalPersonQueueAnswer;
    public event SpecialOfferRequestHandler OnSpecialOfferResponse;
    public event SpecialItemOfferRequestHandler OnSpecialItemOfferResponse;
    public event UpdateLobbyRatingHandler OnUpdateLobbyRatingReceived;

    public event GuildGroupResponseHandler OnGuildGroupResponse;
    public event GuildWarGroupsInfoResponseHandler OnGuildWarGroupsInfoResponse;
    public event GuildWarTeamInfoHandler OnGuildWarTeamInfo;
    public event ExitGuildChallengeHandler OnExitGuildChallenge;

    public event CheckGuildModeButtonHandler OnCheckGuildModeButton;
    public event OnGuildInviteRecieveHandler OnOnGuildInviteRecieve;
    public event GuildInviteAcceptedHandler OnGuildInviteAccepted;

    public event FreeAwardsAnswerHandler OnFreeAwardsAnswer;
    public event SocialFriendReferersResponseHandler OnSocialFriendReferersResponse;
    public event SocialNetworkResponseHandler OnSocialNetworkResponse;

    public event GuildMastersResponseHandler OnGuildMastersResponse;
    public event OnGuildInviteRequestRecieveHandler OnOnGuildInviteRequestRecieve;

    public event ShowConfirmResponseHandler OnShowConfirmResponse;
    public event TakeItemResponseHandler OnTakeItemResponse;

    public event FriendLoginNameResponseHandler OnFriendLoginNameResponse;
    public event ProductListResponseHandler OnProductListResponse;

    public event GetTokenResponseHandler OnTokenResponse;
    public event RateAppHandler OnRateApp;

    public event ShowVideoFormResponseHandler OnShowVideoFormResponse;




    #endregion

    /// <summary>
    /// Static and independent of any instance. It registers the uLink codec that reads and writes
    /// ButtonSignsInfo, so it has to run before GetSignsResponse can receive that argument.
    /// </summary>
    public static void RegisterBitStreamCodecs()
    {
        uLink.BitStreamCodec.Add<ButtonSignsInfo>
        (
            ButtonSignsInfo.DeSerialize,
            ButtonSignsInfo.Serialize
        );
    }

    /// <summary>
    /// Caches the view once the component starts. SendRpc and SendRpcAndLog repeat the lookup if
    /// this has not happened yet.
    /// </summary>
    void Start()
    {
        this.view = GetComponent<uLink.NetworkView>();
    }

    /// <summary>
    /// Stores the collaborators used by the handlers. Nothing here sends traffic, but
    /// OnConnectedToLobby reads config, so Init has to come first.
    /// </summary>
    public void Init(ILogger logger, AppConfig config, IAchievementNotifier achievementNofifier, LocalizationManager localizationManager, PlayerPersistentData playerData, YandexMetrica metrica, EntityManager entityManager)
    {
        this.logger = logger;
        this.config = config;
        this.playerData = playerData;
        this.achievementNofifier = achievementNofifier;
        this.localizationManager = localizationManager;
        this.metrica = metrica;
        this.entityManager = entityManager;
    }

    /// <summary>
    /// Its signature matches EventHandler, so it can be attached straight to a connection event. It
    /// fires one request after another without waiting for answers, and each reply comes back later
    /// through its own RPC handler.
    /// </summary>
    public void OnConnectedToLobby(object sender, EventArgs args)
    {
        // The first-enter notice is sent only when config exists and flags a first entry, and it
        // goes out before the other requests of the burst.
        if (config != null && config.IsFirstEnter)
        {
            SendRpc("OnFirstEnter", uLink.RPCMode.Server);
        }
        // Asks for the money, rank list, weapon info, friend bonus, tournament menu, free awards
        // and product list, so that the lobby UI has its data shortly after connecting.
        OnMoneyRequest();
        SendRankListRequest();
        SendWeaponInfoRequest();
        SendFriendBonusRequest();
        OnTournamentMenuInfoRequest();
        // The string is forwarded unchanged as the socialFilterName argument of the free-awards
        // request.
        SendFreeAwardsRequest("getthegun");
        // Uses the configured payment point and currency, so the product list matches the current
        // payment setup.
        SendProductListRequest(config.PaymentPoint, config.PaymentCurrency);
    }
    
    #region Login

    /// <summary>
    /// The server's reply to a SelectedPerson assignment. It forwards only the error code.
    /// </summary>
    [RPC]
    void SelectPersonReceived(int errorCode)
    {
        LogCommand("SelectPersonReceived", errorCode);
        if (OnSelectPerson != null)
        {
            OnSelectPerson(errorCode);
        }
    }

    /// <summary>
    /// Carries the game-server address, the ticket and the level to load once game entry succeeds
    /// or fails.
    /// </summary>
    [RPC]
    void EnterGameResult(int errorCode, string ip, int port, string ticket, string levelName)
    {
        // The ticket is passed to subscribers but left out of the log line.
        LogCommand("EnterGameResult", errorCode, ip, port, levelName);
        if (OnEnterGame != null)
        {
            OnEnterGame(errorCode, ip, port, ticket, levelName);
        }
    }

    public void GetLobbyInfo()
    {
        // Sends config.IsFirstEnter with the request, so the server knows whether this is the
        // first entry when it builds LobbyInfo.
        SendRpcAndLog("GetLobbyInfo", uLink.RPCMode.Server, config.IsFirstEnter);
    }
    [RPC]
    void LobbyInfo(LobbyLoginInfo pi)
    {
        // Logs only the name and the selected person type of the login info, not the whole object.
        LogCommand("LobbyInfo", pi.Name, pi.SelectedPersonType);
        if (OnLobbyInfo != null)
        {
            OnLobbyInfo(pi);
        }
    }
    
    /// <summary>
    /// Unlike most handlers, this one does not log before forwarding the list.
    /// </summary>
    [RPC]
    void EnabledGameTypesResponse(List<GameTypeInfo> list)
    {
        if (OnEnabledGameTypesResponse != null)
        {
            OnEnabledGameTypesResponse(list);
        }
    }
    public void RenamePersonRequest(string name)
    {
        SendRpc("RenamePersonRequest", uLink.RPCMode.Server, name);
    }

    [RPC]
    void RenamePersonAnswer(int errorCode)
    {
        LogCommand("RenamePersonAnswer", errorCode);
        if (OnPersonRename != null)
        {
            OnPersonRename(errorCode);
        }
    }

    public void SettingsSave(string settings)
    {
        SendRpc("SettingsSave", uLink.RPCMode.Server, settings);
    }

    /// <summary>
    /// The server's stored settings string arrives here, usually in answer to earlier traffic such
    /// as SettingsSave.
    /// </summary>
    [RPC]
    void SettingsGet(string settings)
    {
        LogCommand("SettingsGet", settings);
        // The settings are applied to config before OnGetSettings fires, so handlers that read
        // config.Settings already see the new values. With no config, the event is still raised.
        if (this.config != null)
        {
            this.config.Settings.SetSettings(settings);
        }
        if (OnGetSettings != null)
        {
            OnGetSettings();
        }
    }

    #endregion Login

    /// <summary>
    /// Logged through SendRpcAndLog, so the chosen game type shows up in the outgoing log.
    /// </summary>
    public void OnStartSearchGroup(GameType type)
    {
        SendRpcAndLog("OnStartSearchGroup", uLink.RPCMode.Server, type);
    }

    public void OnUnsubscribeGroup()
    {
        SendRpcAndLog("OnUnsubscribeGroup", uLink.RPCMode.Server);
    }

    /// <summary>
    /// Pushes the current group matchmaking state that follows OnStartSearchGroup and
    /// OnUnsubscribeGroup.
    /// </summary>
    [RPC]
    void GroupInfo(SubscribeManager.GroupInfo groupInfo)
    {
        LogCommand("GroupInfo", groupInfo);
        if (OnGroupInfo != null)
        {
            OnGroupInfo(groupInfo);
        }
    }

    #region Shop events

    public void SendShopFilterRequest()
    {
        SendRpc("ShopFilterRequest", uLink.RPCMode.Server);
    }

    /// <summary>
    /// Builds a comma-separated list of filter names just for the log. For example, the names Guns,
    /// Armor and Hats become "Guns, Armor, Hats". Only fi.Items is forwarded.
    /// </summary>
    [RPC]
    void ShopFilterAnswer(FilterInfos fi)
    {
        // The builder is borrowed from ObjectPoolSB and handed back right after use to avoid a new
        // allocation per answer.
        StringBuilder sb = ObjectPoolSB.GetObject();
        for (int i = 0; i < fi.Items.Count; i++)
        {
            // Every item except the last is followed by ", ", so the list has no trailing
            // separator. An empty list logs an empty string.
            if (i < fi.Items.Count - 1)
                sb.AppendFormat("{0}, ", fi.Items[i].Name);
            else
                sb.Append(fi.Items[i].Name);
        }
        LogCommand("ShopFilterAnswer", sb.ToString());
        ObjectPoolSB.Back(sb);

        if (OnShopFilterAnswer != null)
        {
            OnShopFilterAnswer(fi.Items);
        }
    }

    /// <summary>
    /// Besides the filter id, the request carries the payment point and currency, and the answer
    /// arrives in ShopItemsAnswer.
    /// </summary>
    public void OnShopItemsRequest(int id, string pointType, string pointCurrency)
    {
        SendRpcAndLog("ShopItemsRequest", uLink.RPCMode.Server, id, pointType, pointCurrency);
    }

    [RPC]
    void ShopItemsAnswer(ShopItems items)
    {
        LogCommand("ShopItemsAnswer", items);
        if (OnShopItemsAnswer != null)
        {
            // Passes the person and filter ids back with the items, so the shop can tell which
            // request the list answers.
            OnShopItemsAnswer(items.Items, items.PersonId, items.FilterId);
        }
        else
        {
            // With no subscriber, the list is not lost silently: its size is logged, counting 0
            // when the answer or its list is null.
            logger.Send("ShopFilterAnswer OnShopItemsAnswer = null items.count = " + (items == null || items.Items == null ? 0 : items.Items.Count));
        }
    }

    public void OnRewardShopItemsRequest()
    {
        SendRpc("RewardShopItemRequest", uLink.RPCMode.Server);
    }

    [RPC]
    void RewardShopItemAnswer(ShopItems items)
    {
        LogCommand("RewardShopItemAnswer", items);
        if (OnRewardShopItemsAnswer != null)
        {
            OnRewardShopItemsAnswer(items.Items);
        }
        else
        {
            // Same fallback as ShopItemsAnswer: with no listener, only the item count is logged.
            logger.Send("RewardShopItemAnswer = null items.count = " + (items == null || items.Items == null ? 0 : items.Items.Count));
        }
    }

    /// <summary>
    /// Shortcut that never auto-takes the bought item, because it passes autoTake as false.
    /// </summary>
    public void OnBuyItemRequest(int id, bool isGold)
    {
        OnBuyItemRequest(id, isGold, false);
    }

    /// <summary>
    /// The server's verdict arrives later in BuyItemAnswer with an error code and the item id.
    /// </summary>
    public void OnBuyItemRequest(int id, bool isGold, bool autoTake)
    {
        SendRpc("BuyItemRequest", uLink.RPCMode.Server, id, isGold, autoTake);
        // The metrics event is reported even when SendRpc dropped the request because the client
        // was offline.
        if (metrica != null)
        {
            metrica.ReportEvent("Try Buy Item Id = " + id);
        }
    }

    [RPC]
    void BuyItemAnswer(int errorCode, int itemId)
    {
        LogCommand("BuyItemAnswer", errorCode, itemId);
        if (OnBuyItemAnswer != null)
        {
            OnBuyItemAnswer(errorCode, itemId);
        }
    }

    public void OnMoneyRequest()
    {
        SendRpc("OnMoneyRequest", uLink.RPCMode.Server);
    }

    /// <summary>
    /// The server pushes money totals here, both in answer to OnMoneyRequest and on its own. They
    /// are passed straight to MoneyChange without being stored.
    /// </summary>
    [RPC]
    void OnMoneyChange(int gold, int diamonds)
    {
        LogCommand("OnMoneyChange", gold, diamonds);
        if (MoneyChange != null)
            MoneyChange(gold, diamonds);
    }

    /// <summary>
    /// Goes out under the RPC name OnTakeItem, and the server's acknowledgement arrives in
    /// TakeItemResponse.
    /// </summary>
    public void OnItemTakeRequest(int id)
    {
        SendRpc("OnTakeItem", uLink.RPCMode.Server, id);
    }

    [RPC]
    void TakeItemResponse()
    {
        LogCommand("TakeItemResponse");
        if(OnTakeItemResponse != null)
        {
            OnTakeItemResponse();
        }
    }

    /// <summary>
    /// Server-driven change of the hero's accessory. If there is no hero entity, nothing happens.
    /// If the id is unknown to the persons config, it is only logged.
    /// </summary>
    [RPC]
    void TakeAccessory(int AccessoryId)
    {
        LogCommand("TakeAccessory", AccessoryId);
        Entity entity = entityManager.Hero;
        if (entity != null)
        {
            PersonsConfig.AccessoryPart ao = entityManager.Config.GetAccessoryPart(AccessoryId);
            if (ao != null)
            {
                // The id is written into the RPG data before LoadAccessories runs, so the loader
                // builds the new accessory instead of the old one.
                entity.RpgData.AccessoryId = AccessoryId;
                entity.Loader.LoadAccessories();
            }
            else
            {
                // Logs through the static ILogger.Instance, not the injected logger field, so this
                // message is written even before Init.
                ILogger.Instance.Send("Accessory not found: id = " + AccessoryId);
            }
        }
    }

    /// <summary>
    /// Thid method call after user want to change language
    /// </summary>
    /// <param name="id"></param>
    public void OnLanguageChanged(string id)
    {
        // Forwards the chosen language id to the server unchanged.
        SendRpc("OnLanguageChanged", uLink.RPCMode.Server, id);
    }

    #endregion Shop events

    /// <summary>
    /// Tells the server the client has entered the game scene.
    /// </summary>
    public void OnGameEntered()
    {
        SendRpc("OnGameEntered", uLink.RPCMode.Server);
    }
    [RPC]
    void LoginBonusInfo(LobbyLogin.LoginBonusInfo bonusInfo)
    {
        // Only the command name is logged, and the bonus info goes to subscribers unlogged.
        LogCommand("LoginBonusInfo");
        if (OnLobbyBonusInfo != null)
        {
            OnLobbyBonusInfo(bonusInfo);
        }
    }
    /// <summary>
    /// Quiet send path: it writes no log line and silently drops the call unless uLink is
    /// Connected. The param array is passed to view.RPC as the call's argument list.
    /// </summary>
    void SendRpc(string name, uLink.RPCMode mode, params object[] param)
    {
        if (uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            if (view == null)
            {
                // Covers calls that come before Start has cached the view.
                view = GetComponent<uLink.NetworkView>();
            }
            if (view != null)
            {
                try
                {
                    // Only ArgumentOutOfRangeException is caught. It is rethrown after the message
                    // and view id are written to the debug log, so callers still see it.
                    view.RPC(name, mode, param);
                }
                catch (ArgumentOutOfRangeException e)
                {
                    Sos.Debug("EXCEPTION :" + e.Message);
                    Sos.Debug("ViewId = " + view.viewID.id + " View is " + view.viewID.ToString());
                    throw;
                }
            }
        }
    }
    /// <summary>
    /// Same guarded send as SendRpc, but first logs "[&lt;-] name: args" at info level. There is no
    /// exception handling here.
    /// </summary>
    void SendRpcAndLog(string name, uLink.RPCMode mode, params object[] param)
    {
        if (uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            if (view == null)
            {
                view = GetComponent<uLink.NetworkView>();
            }
            if (view != null)
            {
                // Ping and pong traffic is kept out of the log so that frequent latency probes do
                // not flood it.
                if (name != "InstancePing" && name != "Pong")
                {
                    if (logger != null)
                    {
                        // Each argument is turned into text with ToString, so a null argument
                        // throws here and the RPC is not sent. For example, (5, "gold") logs as
                        // "[<-] ShopItemsRequest: 5, gold".
                        if (param.Length > 0)
                        {
                            StringBuilder sb = new StringBuilder();
                            for (int i = 0; i < param.Length; i++)
                            {
                                if (i < param.Length - 1)
                                    sb.AppendFormat("{0}, ", param[i].ToString());
                                else
                                    sb.Append(param[i].ToString());

                            }

                            logger.Send("[<-] " + name + ": " + sb.ToString(), ErrorLevel.info);
                            ObjectPoolSB.Back(sb);
                        }
                        else
                        {
                            logger.Send("[<-] " + name, ErrorLevel.info);
                        }
                    }
                }
                view.RPC(name, mode, param);
            }
        }
    }

    /// <summary>
    /// Logs incoming commands with a "[-&gt;]" prefix, arguments joined by ", " the same way as
    /// outgoing ones. Pong is skipped, and nothing is logged while logger is null.
    /// </summary>
    void LogCommand(string name, params object[] param)
    {
        if (name == "Pong") return;
        if (logger != null)
        {
            if (param.Length > 0)
            {
                // Uses a pooled builder that is returned after the message is sent. Like the
                // outgoing path, any null argument throws at ToString.
                StringBuilder sb = ObjectPoolSB.GetObject();
                for (int i = 0; i < param.Length; i++)
                {
                    if (i < param.Length - 1)
                        sb.AppendFormat("{0}, ", param[i].ToString());
                    else
                        sb.Append(param[i].ToString());
                }

                logger.Send("[->] " + name + ": " + sb.ToString(), ErrorLevel.info);
                ObjectPoolSB.Back(sb);
            }
            else
            {
                logger.Send("[->] " + name, ErrorLevel.info);
            }
        }
    }
    public void GetSigns()
    {
        SendRpc("GetSignsRequest", uLink.RPCMode.Server);
    }

    /// <summary>
    /// Needs the ButtonSignsInfo codec from RegisterBitStreamCodecs to be registered. Only the
    /// Signs dictionary reaches subscribers.
    /// </summary>
    [RPC]
    void GetSignsResponse(ButtonSignsInfo data)
    {
        LogCommand("GetSignsResponse");
        if (OnSignsInfo != null)
        {
            OnSignsInfo(data.Signs);
        }
    }
    /// <summary>
    /// Asks the server to clear the sign on one button, and the enum value goes out as the RPC
    /// argument.
    /// </summary>
    public void SendClearSign(SignedButtonType button)
    {
        SendRpc("ClearSign", uLink.RPCMode.Server, button);
    }

    public void SendRankListRequest()
    {
        SendRpc("RankListRequest", uLink.RPCMode.Server);
    }

    [RPC]
    void RankListResponse(RankList rankList)
    {
        LogCommand("RankListResponse");
        if (OnRankList != null)
        {
            // Subscribers receive only the Ranks list, not the wrapper object.
            OnRankList(rankList.Ranks);
        }
    }

    /// <summary>
    /// Unlike other requests, no RPC is sent here: a new RatingDataReceiver component is added to
    /// this GameObject on every call, and its result is routed back into OnRatingReceived.
    /// </summary>
    public void SendRatingRequest(PersonType personType, int ratingId, int fieldId, bool fullInfo, int loginId, string loginName)
    {
        RatingDataReceiver receiver = this.gameObject.AddComponent<RatingDataReceiver>();
        receiver.Init(personType, ratingId, fieldId, fullInfo, loginId, loginName, config);
        // Subscribing with this instance's method funnels the receiver's answer into the same
        // OnRatingList event that the RatingResponse RPC raises, so subscribers cannot tell the
        // two sources apart.
        receiver.OnRatingList += OnRatingReceived;
    }

    /// <summary>
    /// Called by a RatingDataReceiver, not by the network. It logs under the RatingResponse name so
    /// both rating paths produce the same log line.
    /// </summary>
    void OnRatingReceived(List<RatingInfo> rating, List<PlayerRatingInfo> playerList)
    {
        LogCommand("RatingResponse");
        if (OnRatingList != null)
        {
            OnRatingList(rating, playerList);
        }
    }

    /// <summary>
    /// Direct RPC path for ratings. It unwraps both list wrappers before raising OnRatingList.
    /// </summary>
    [RPC]
    void RatingResponse(RatingList ratingList, PlayerRatingList playerList)
    {
        LogCommand("RatingResponse");
        if (OnRatingList != null)
        {
            OnRatingList(ratingList.Rating, playerList.Rating);
        }

    }

    /// <summary>
    /// Works like SendRatingRequest: each call adds a new GuildRatingDataReceiver, and its result
    /// comes back through OnGuildRatingReceived.
    /// </summary>
    public void SendGuildRatingRequest(PersonType personType, int ratingId, int fieldId, bool fullInfo, int loginId, int guildId, int guildRank, string guildName)
    {
        GuildRatingDataReceiver receiver = this.gameObject.AddComponent<GuildRatingDataReceiver>();
        receiver.Init(personType, ratingId, fieldId, fullInfo, loginId, guildId, guildRank, guildName, config);
        receiver.OnGuildRatingList += OnGuildRatingReceived;
    }

    /// <summary>
    /// Callback for GuildRatingDataReceiver, logged under the GuildRatingResponse RPC name and
    /// raising the same event as that RPC.
    /// </summary>
    void OnGuildRatingReceived(List<GuildRatingInfo> guildRating, List<PlayerGuildRatingInfo> playerGuildList)
    {
        LogCommand("GuildRatingResponse");
        if (OnGuildRatingList != null)
        {
            OnGuildRatingList(guildRating, playerGuildList);
        }
    }

    [RPC]
    void GuildRatingResponse(GuildRatingList guildRatingList, PlayerGuildRatingList playerGuildList)
    {
        LogCommand("GuildRatingResponse");
        if (OnGuildRatingList != null)
        {
            OnGuildRatingList(guildRatingList.GuildRating, playerGuildList.GuildRating);
        }

    }
    /// <summary>
    /// Sent through SendRpc, which never logs, so the InstancePing exclusion in SendRpcAndLog only
    /// matters if this name is routed there.
    /// </summary>
    public void InstancePing(int id, int pingId, float time)
    {
        SendRpc("InstancePing", uLink.RPCMode.Server, id, pingId, time);
    }
    [RPC]
    void UpgradeWeaponAnswer(int upgrade, PersonType personType)
    {
        LogCommand("UpgradeWeaponAnswer", upgrade, personType);
        if (OnUpgradeWeapon != null)
        {
            OnUpgradeWeapon(upgrade, personType);
        }
    }
    /// <summary>
    /// Logged on send, and the external mode string comes back unchanged in LoginParamsResponse.
    /// </summary>
    public void LoginParamsRequest(int id, string externMod)
    {
        SendRpcAndLog("LoginParamsRequest", uLink.RPCMode.Server, id, externMod);
    }
    [RPC]
    void LoginParamsResponse(string result, string externMod)
    {
        LogCommand("LoginParamsResponse", result, externMod);
        if (OnLoginParams != null)
        {
            OnLoginParams(result, externMod);
        }
    }
    public void SendWeaponInfoRequest()
    {
        SendRpc("WeaponInfoRequest", uLink.RPCMode.Server);
    }
    [RPC]
    void WeaponInfoResponse(WeaponInfoCollection data)
    {
        LogCommand("WeaponInfoResponse");
        if (OnWeaponInfo != null)
        {
            OnWeaponInfo(data);
        }
    }


    public void SendFriendBonusRequest()
    {
        SendRpc("FriendBonusRequest", uLink.RPCMode.Server);
    }

    [RPC]
    void FriendBonusResponse(int sendItemId, int sendCount, int recieveItemId, int recieveCount, int eventId)
    {
        LogCommand("FriendBonusResponse");
        if(OnFriendBonus != null)
        {
            OnFriendBonus(sendItemId, sendCount, recieveItemId, recieveCount, eventId);
        }
    }

    /// <summary>
    /// Named after a purchase, but it only forwards the premium time in seconds, as a long, to
    /// OnPremiumTimeChanged.
    /// </summary>
    [RPC]
    void BuyPremium(long seconds)
    {
        LogCommand("BuyPremium", seconds);

        if (OnPremiumTimeChanged != null)
            OnPremiumTimeChanged(seconds);
    }

    public void SendResetPremiumNotify()
    {
        SendRpc("ResetPremiumNotify", uLink.RPCMode.Server);
    }

    /// <summary>
    /// Public, unlike most handlers, so local code can also call it directly. The network path and
    /// a direct call raise the same event.
    /// </summary>
    [RPC]
    public void OnPartnerEventCompleted(int eventId, bool isNewEvent)
    {
        LogCommand("OnPartnerEventCompleted");
        if (PartnerEventCompleted != null)
        {
            PartnerEventCompleted(eventId, isNewEvent);
        }
    }

    [RPC]
    public void OnDailyInfoReceived(int questId, int secondsToFinish, int itemsTotal, int itemsToComplete, int awardId, int awardCount)
    {
        LogCommand("OnDailyInfoReceived");

        if (DailyQuestInfoReceived != null)
            DailyQuestInfoReceived(questId, secondsToFinish, itemsTotal, itemsToComplete, awardId, awardCount);
    }

    #region Friends

    /// <summary>
    /// An int[] cannot become an object[], so the array is wrapped as one element of the params
    /// array and reaches the server as a single argument.
    /// </summary>
    public void SendFriendsGiftStatusRequest(int[] loginIds)
    {
        string str = string.Empty;
        for (int i = 0; i < loginIds.Length; i++)
        {
            str = str + loginIds[i].ToString() + " ";
        }
        SendRpc("FriendsGiftStatusRequest", uLink.RPCMode.Server, loginIds);
    }

    [RPC]
    void FriendsGiftStatusResponse(FriendGiftStatuses statuses)
    {
        LogCommand("FriendsGiftStatusResponse");
        if(OnFriendsGiftStatus != null)
        {
            OnFriendsGiftStatus(statuses);
        }
    }

    public void SendFriendGiftsFor(List<int> loginIds)
    {
        // The list is copied to an int[] so that it too travels as one RPC argument.
        SendRpc("SendGiftFor", uLink.RPCMode.Server, loginIds.ToArray());
    }

    /// <summary>
    /// Wraps one id in a one-element list, for example 42 becomes [42], and reuses the list
    /// overload.
    /// </summary>
    public void SendFriendGiftFor(int loginId)
    {
        List<int> ids = new List<int>();
        ids.Add(loginId);
        SendFriendGiftsFor(ids);
    }

    /// <summary>
    /// Получения мотивирующего подарка 
    /// от выбранного друга
    /// </summary>
    /// <param name="loginId">Ид логина отправившего подарок</param>
    public void SendFriendGiftRecieve(int loginId)
    {
        // Claims a gift that the given friend sent.
        SendRpc("ReceiveGiftFrom", uLink.RPCMode.Server, loginId);
    }

    public void SendFriendGroupInfoRequest(List<int> loginIds)
    {
        SendRpc("FriendGroupInfoRequest", uLink.RPCMode.Server, loginIds.ToArray());
    }
    public void SendFriendGroupInfoRequest(int loginId)
    {
        // Single-id convenience that builds a one-element list and reuses the list overload.
        SendFriendGroupInfoRequest(new List<int>() {loginId});
    }

    /// <summary>
    /// Forwards the group info without logging, unlike its neighbours.
    /// </summary>
    [RPC]
    void FriendGroupInfoResponse(FriendGroupInfos fgi)
    {
        if (OnFriendGroupInfo != null)
        {
            OnFriendGroupInfo(fgi);
        }
    }

    [RPC]
    void FriendGroupInfoChange(int loginId, FriendGroupInfo fgi)
    {
        LogCommand("FriendGroupInfoChange");
        if (OnFriendGroupInfoChange != null)
        {
            OnFriendGroupInfoChange(loginId, fgi);
        }
    }

    public void SendFriendGroupInvite(int loginId, string json, GameType gameType)
    {
        SendRpc("FriendGroupInvite", uLink.RPCMode.Server, loginId, json, gameType);
    }

    [RPC]
    void FriendGroupInviteRecieve(int loginId, int groupId, string json, GameType gameType)
    {
        LogCommand("FriendGroupInviteRecieve");
        if (OnFriendGroupInviteRecieve != null)
        {
            // The isLocation flag is always false on this path, because this invite came through
            // the lobby RPC.
            OnFriendGroupInviteRecieve(loginId, groupId, json, gameType, false);
        }
    }

    /// <summary>
    /// The accepted group id goes back with the inviter's login id, and the result arrives in
    /// FriendGroupInviteAcceptSuccess.
    /// </summary>
    public void SendFriendGroupInviteAccept(int loginId, int groupId)
    {
        SendRpc("FriendGroupInviteAccept", uLink.RPCMode.Server, loginId, groupId);
    }

    [RPC]
    void FriendGroupInviteAcceptSuccess(GameType gameType)
    {
        LogCommand("FriendGroupInviteAcceptSuccess");
        if (OnFriendGroupInviteSuccess != null)
        {
            OnFriendGroupInviteSuccess(gameType);
        }
    }

    [RPC]
    void FriendGroupReadyStatus(PersonsGroupInfo pgi, bool needRefresh)
    {
        LogCommand("FriendGroupReadyStatus");
        if (OnFriendGroupReadyStatus != null)
        {
            OnFriendGroupReadyStatus(pgi, needRefresh);
        }
    }

    public void SendLeaveFriendGroup()
    {
        SendRpc("LeaveFriendGroup", uLink.RPCMode.Server);
    }

    /// <summary>
    /// Sends the ready flag together with the game type the group is preparing for.
    /// </summary>
    public void SendSetFriendGroupReadyStatus(bool ready, GameType gameType)
    {
        SendRpc("SetFriendGroupReadyStatus", uLink.RPCMode.Server, ready, gameType);
    }

    #region GuildInfo

    public void SendFriendGuildInfoRequest(List<int> loginIds)
    {
        SendRpc("FriendGuildInfoRequest", uLink.RPCMode.Server, loginIds.ToArray());
    }

    public void SendFriendGuildInfoRequest(int loginId)
    {
        List<int> ids = new List<int>();
        ids.Add(loginId);
        SendFriendGuildInfoRequest(ids);
    }

    /// <summary>
    /// Three payloads come in at once. Both FriendGuildInfos wrappers are unwrapped to their Items
    /// lists, and the login-guild list is passed as is.
    /// </summary>
    [RPC]
    void FriendGuildInfoResponse(FriendGuildInfos fgi, FriendGuildInfos requestList, List<LoginGuild> lgList)
    {
        LogCommand("FriendGuildInfoResponse");
        if(OnFriendGuildInfo != null)
        {
            OnFriendGuildInfo(fgi.Items, requestList.Items, lgList);
        }
    }

    public void SendGuildInfoRequest()
    {
        SendRpc("GuildInfoRequest", uLink.RPCMode.Server);
    }

    [RPC]
    void GuildInfoResponse(Guild guild)
    {
        // Reads guild.GuildId, Name and Abbreviation for the log, so the guild argument must be
        // non-null even with no subscribers.
        LogCommand("GuildInfoResponse", guild.GuildId, guild.Name, guild.Abbreviation);
        if(OnGuildInfo != null)
        {
            OnGuildInfo(guild);
        }
    }

    public void SendFriendGuildInvite(int loginId)
    {
        SendRpc("FriendGuildInvite", uLink.RPCMode.Server, loginId);
    }

    /// <summary>
    /// Unlike SendFriendGuildInvite, this one answers an invite from the given login.
    /// </summary>
    public void SendFriendGuildInviteRecieve(int loginId)
    {
        SendRpc("FriendGuildInviteRecieve", uLink.RPCMode.Server, loginId);
    }

    [RPC]
    void FriendGuildStatusChange(int loginId, GuildStatus status)
    {
        LogCommand("FriendGuildStatusChange");
        if (OnFriendGuildStatusChange != null)
        {
            OnFriendGuildStatusChange(loginId, status);
        }
    }

    public void SendLeaveGuild()
    {
        SendRpc("LeaveGuildRequest", uLink.RPCMode.Server);
    }

    public void SendDissolveGuild()
    {
        SendRpc("DissolveGuildRequest", uLink.RPCMode.Server);
    }

    [RPC]
    void LeaveGuildRecieved()
    {
        LogCommand("LeaveGuildRecieved");
        if (OnLeaveGuildRecieved != null)
            OnLeaveGuildRecieved();
    }

    [RPC]
    void GuildUpdateInfoRecieved()
    {
        LogCommand("GuildUpdateInfoRecieved");

        if (OnGuildUpdateInfoRecieved != null)
            OnGuildUpdateInfoRecieved();
    }

    public void SendRemoveGuildMemberRequest(int id)
    {
        SendRpc("RemoveGuildMemberRequest", uLink.RPCMode.Server, id);
    }

    #endregion GuildInfo

    #endregion Friends

    /// <summary>
    /// Answer to InstancePing. LogCommand skips the Pong name, so only subscribers see it. The ping
    /// id lets them match the reply to its request.
    /// </summary>
    [RPC]
    void Pong(int pingId, float time)
    {
        LogCommand("Pong");
        if(OnPong != null)
        {
            OnPong(pingId, time);
        }
    }

    //Minigame
    public void MinigameSelectSpecialItem(bool like)
    {
        SendRpc("MinigameSelectSpecialItem", uLink.RPCMode.Server, like);
    }

    /// <summary>
    /// Sends the selected slot, and the outcome comes back in MinigameResponse.
    /// </summary>
    public void MinigameGetInfo(int selected)
    {
        SendRpc("MinigameGetInfo", uLink.RPCMode.Server, selected);
    }

    /// <summary>
    /// Ten values come in one call and are passed on in the same order, including the medal buy
    /// prices and the like flag.
    /// </summary>
    [RPC]
    void MinigameResponse(int openedIndex, int itemId, int count, int goldCount, int diamondsCount,
        int medalCount, int medalGoldBuyPrice, int medalGemBuyPrice, int medalItemId, bool canLike)
    {
        LogCommand("MinigameResponse");
        if(OnMinigameResponse != null)
        {
            OnMinigameResponse(openedIndex, itemId, count, goldCount, diamondsCount, medalCount, medalGoldBuyPrice, medalGemBuyPrice, medalItemId, canLike);
        }
    }

    #region Tournament

    /// <summary>
    /// Also part of the OnConnectedToLobby burst, so the tournament menu is filled on connect.
    /// </summary>
    public void OnTournamentMenuInfoRequest()
    {
        SendRpc("TournamentMenuInfo", uLink.RPCMode.Server);
    }
    public void OnEnabledGameTypesRequest()
    {
        SendRpc("EnabledGameTypesRequest", uLink.RPCMode.Server);
    }
    /// <summary>
    /// The timer arrives as an int and is widened to float to fit TournamentMenuInfoHandler. For
    /// example, 90 reaches subscribers as 90.0.
    /// </summary>
    [RPC]
    void TournamentMenuInfoAnswer(TournamentState state, bool isBuy, int timer, int itemId,
        int emeraldPrice, int goldPrice, int duration, int lifeLimit, bool isPremium, int minRank, int errorCode)
    {
        LogCommand("TournamentMenuInfoAnswer");
        if(OnTournamentMenuInfoAnswer != null)
        {
            OnTournamentMenuInfoAnswer(state, isBuy, timer, itemId, emeraldPrice, goldPrice, duration, lifeLimit, isPremium, minRank, errorCode);
        }
    }

    public void OnTournamentItemsRequest()
    {
        SendRpc("TournamentItemsRequest", uLink.RPCMode.Server);
    }

    [RPC]
    void TournamentItemsAnswer(ClientTournamentPrize firstPrize, ClientTournamentPrize secondPrize)
    {
        LogCommand("TournamentItemsAnswer", firstPrize, secondPrize);
        if(OnTournamentItemsAnswer != null)
        {
            OnTournamentItemsAnswer(firstPrize, secondPrize);
        }
        else
        {
            // Unlike LogCommand, this uses logger without a null check, so Init must have run by
            // the time this fallback runs.
            logger.Send(" OnTournamentItemsAnswer = null");
        }
    }



    #endregion Tournament
    #region GuildCreate

    /// <summary>
    /// The same request checks either a guild name or its abbreviation, chosen by isName, and the
    /// flag comes back in the answer so the UI knows which field was checked.
    /// </summary>
    public void OnCheckGuildNameRequest(string name, bool isName)
    {
        SendRpc("CheckGuildNameRequest", uLink.RPCMode.Server, name, isName);
    }

    [RPC]
    void CheckGuildNameAnswer(int errorCode, bool isName)
    {
        LogCommand("CheckGuildNameAnswer");
        if(OnCheckGuildNameAnswer != null)
        {
            OnCheckGuildNameAnswer(errorCode, isName);
        }
    }

    public void OnCreateGuildInfoRequest()
    {
        SendRpc("CreateGuildInfoRequest", uLink.RPCMode.Server);
    }

    /// <summary>
    /// Tells the client what creating a guild costs, and isGold picks the currency.
    /// </summary>
    [RPC]
    void CreateGuildInfoAnswer(int guildPrice, int itemId, bool isGold)
    {
        LogCommand("CreateGuildInfoAnswer");
        if(OnCreateGuildInfoAnswer != null)
        {
            OnCreateGuildInfoAnswer(guildPrice, itemId, isGold);
        }
    }

    /// <summary>
    /// The name and abbreviation are sent together in one request.
    /// </summary>
    public void OnCreateGuildRequest(string guildName, string guildAbbreviation)
    {
        SendRpc("CreateGuildRequest", uLink.RPCMode.Server, guildName, guildAbbreviation);
    }

    [RPC]
    void CreateGuildAnswer(int errorCode)
    {
        LogCommand("CreateGuildAnswer");
        if(OnCreateGuildAnswer != null)
        {
            OnCreateGuildAnswer(errorCode);
        }
    }




    #endregion GuildCreate

    #region Rating

    [RPC]   //top rating
    void TopRatingGiftsRecieved(DailyBonuses bonusInfo)
    {
        LogCommand("TopRatingGiftsRecieved");
        if(OnTopRatingGiftsRecieved != null)
        {
            OnTopRatingGiftsRecieved(bonusInfo);
        }
    }
    #endregion Rating

    #region DORRENIX

    /// <summary>
    /// Receives a plain array of login ids and forwards it unchanged.
    /// </summary>
    [RPC]
    void DorrenixFriendsListRecieved(int[] loginIds)
    {
        LogCommand("DorrenixFriendsListRecieved");
        if(OnDorrenixFriendsListRecieved != null)
        {
            OnDorrenixFriendsListRecieved(loginIds);
        }
    }

    public void SendDorrenixFriendsListRequest()
    {
        SendRpc("DorrenixFriendsListRequest", uLink.RPCMode.Server);
    }

    /// <summary>
    /// Only the DorrenixItems list reaches subscribers.
    /// </summary>
    [RPC]
    void DorrenixFriendsListResponse(DORRENIXFriendList dorrenixList)
    {
        LogCommand("DorrenixFriendsListResponse");
        if(OnDorrenixFriendsListResponse != null)
        {
            OnDorrenixFriendsListResponse(dorrenixList.DorrenixItems);
        }
    }

    public void SendDorrenixFriendDelete(int loginId)
    {
        SendRpc("DorrenixFriendDelete", uLink.RPCMode.Server, loginId);
    }



    #endregion DORRENIX

    #region DailyQuest

    public void SendDailyQuestRequest()
    {
        SendRpc("DailyQuestRequest", uLink.RPCMode.Server);
    }

    /// <summary>
    /// The timer comes alongside the quest list, and both are forwarded untouched.
    /// </summary>
    [RPC]
    void DailyQuestAnswer(int timer, List<DailyQuest> dailyQuestList)
    {
        LogCommand("DailyQuestAnswer");
        if(OnDailyQuestAnswer != null)
        {
            OnDailyQuestAnswer(timer, dailyQuestList);
        }
    }

    #endregion DailyQuest

    #region CheaterBusted
    /// <summary>
    /// A one-way notice to the server. No answer is handled in this class.
    /// </summary>
    public void CheaterBusted()
    {
        SendRpc("CheaterBusted", uLink.RPCMode.Server);
    }

    #endregion CheaterBusted

    #region SetupTicket
    /// <summary>
    /// Hands the server-issued ticket string to subscribers, and SetupTicket sends one to the
    /// server.
    /// </summary>
    [RPC]
    void SetupTicketResponse(string ticket)
    {
        LogCommand("SetupTicketResponse");
        if (OnSetupTicketResponse != null)
        {
            OnSetupTicketResponse(ticket);
        }
    }

    public void SetupTicket(string ticket)
    {
        SendRpc("SetupTicket", uLink.RPCMode.Server, ticket);
    }
    #endregion SetupTicket

    #region BagItemIconRequest

    public void BagItemsIconRequest()
    {
        SendRpc("BagItemsIconRequest", uLink.RPCMode.Server);
    }

    [RPC]
    void BagItemsIconResponse(BagIcons bagIcons)
    {
        LogCommand("BagItemsIconResponse");
        if (OnBagItemsIconResponse != null)
        {
            OnBagItemsIconResponse(bagIcons);
        }
    }

    #endregion BagItemIconRequest

    #region NewPlayerReward

    public void NewPlayerRewardRequest()
    {
        SendRpc("NewPlayerRewardRequest", uLink.RPCMode.Server);
    }

    #endregion NewPlayerReward

    #region Survival

    public void SendSurvivalInfoRequest()
    {
        SendRpc("SurvivalInfoRequest", uLink.RPCMode.Server);
    }

    [RPC]
    void SurvivalInfoAnswer(int bestTime, int goldWin)
    {
        LogCommand("SurvivalInfoAnswer");
        if(OnSurvivalInfoAnswer != null)
        {
            OnSurvivalInfoAnswer(bestTime, goldWin);
        }
    }
    #endregion Survival
    #region SurvivalPersonCount

    public void SendSurvivalPersonQueueRequest()
    {
        SendRpc("SurvivalPersonQueueRequest", uLink.RPCMode.Server);
    }

    [RPC]
    void SurvivalPersonQueueAnswer(int personCount)
    {
        LogCommand("SurvivalPersonQueueAnswer");
        if(OnSurvivalPersonQueueAnswer != null)
        {
            OnSurvivalPersonQueueAnswer(personCount);
        }
    }

    #endregion SurvivalPersonCount
    #region SpecialOffer

    public void SendSpecialOfferRequest()
    {
        SendRpc("SpecialOfferRequest", uLink.RPCMode.Server);
    }

    public void SendSpecialItemOfferRequest()
    {
        SendRpc("SpecialItemOfferRequest", uLink.RPCMode.Server);
    }


    [RPC]
    void SpecialOfferResponse(bool haveSpecialOffer, bool isTimerActivated, int seconds)
    {
        LogCommand("SpecialOfferResponse");
        if(OnSpecialOfferResponse != null)
        {
            OnSpecialOfferResponse(haveSpecialOffer, isTimerActivated, seconds);
        }
    }

    /// <summary>
    /// Same as SpecialOfferResponse plus a price and the list of rewards in the offer.
    /// </summary>
    [RPC]
    void SpecialItemOfferResponse(bool haveSpecialOffer, bool isTimerActivated, int seconds, int price, List<Reward> rewards)
    {
        LogCommand("SpecialItemOfferResponse");
        if (OnSpecialItemOfferResponse != null)
        {
            OnSpecialItemOfferResponse(haveSpecialOffer, isTimerActivated, seconds, price, rewards);
        }
    }

    #endregion SpecialOffer

    #region Lobby Rating
    /// <summary>
    /// Player data is updated before the event, so subscribers read the new per-type ratings and
    /// guild rating from playerData, not from the event arguments.
    /// </summary>
    [RPC]
    void UpdateLobbyRating(int[] ratingArr, int guildRating)
    {
        LogCommand("UpdateLobbyRating");

        // Depends on Init having set playerData. There is no null check on this path.
        playerData.SetRating(ratingArr);
        playerData.GuildRating = guildRating;
        if (OnUpdateLobbyRatingReceived != null)
            OnUpdateLobbyRatingReceived();
    }

    #endregion Lobby Rating

    #region Achievement

    /// <summary>
    /// The title and description are taken from local templates by the achievement id cast to uint,
    /// then shown through the notifier along with the public and repeat flags.
    /// </summary>
    [RPC]
    void UpdateAchievementLobby(int id, bool achievePublic, bool achieveAgain)
    {
        LogCommand("UpdateAchievementLobby", id, achievePublic, achieveAgain);
        if (achievementNofifier != null)
        {
            string title = localizationManager.MessageTemplatesStorage.getAchievementTitle((uint)id);
            string descr = localizationManager.MessageTemplatesStorage.getAchievementDescr((uint)id);
            achievementNofifier.Send(id, title, descr, achievePublic, achieveAgain);
        }
    }

    #endregion Achievement
    #region GuildWarStates

    public void SendGuildGroupRequest()
    {
        SendRpc("GuildGroupRequest", uLink.RPCMode.Server);
    }
    
    /// <summary>
    /// Guild group data uses the same FriendGroupInfos payload as friend groups but raises its own
    /// event.
    /// </summary>
    [RPC]
    void GuildGroupResponse(FriendGroupInfos fgi)
    {
        LogCommand("GuildGroupResponse");
        if (OnGuildGroupResponse != null)
        {
            OnGuildGroupResponse(fgi);
        }
    }

    public void SendGuildWarGroupsInfoRequest()
    {
        SendRpc("GuildWarGroupsInfoRequest", uLink.RPCMode.Server);
    }

    [RPC]
    void GuildWarGroupsInfoResponse(GuildWarGroupsInfos gwgi)
    {
        LogCommand("GuildWarGroupsInfoResponse");
        if (OnGuildWarGroupsInfoResponse != null)
        {
            // Subscribers receive the items list, not the wrapper.
            OnGuildWarGroupsInfoResponse(gwgi.items);
        }
    }

    [RPC]
    void GuildWarTeamInfo(GuildWarTeamInfo gwti)
    {
        LogCommand("GuildWarTeamInfo");
        if (OnGuildWarTeamInfo != null)
        {
            OnGuildWarTeamInfo(gwti);
        }
    }

    public void SendMakeGuildChallenge(int groupId)
    {
        SendRpc("MakeGuildChallenge", uLink.RPCMode.Server, groupId);
    }

    public void SendAcceptGuildChallenge(int groupId)
    {
        SendRpc("AcceptGuildChallenge", uLink.RPCMode.Server, groupId);
    }

    public void SendCancelGuildChallenge()
    {
        SendRpc("CancelGuildChallenge", uLink.RPCMode.Server);
    }

    /// <summary>
    /// The group id is logged only as part of the command name, not forwarded, and the handler
    /// takes no arguments.
    /// </summary>
    [RPC]
    void ExitGuildChallenge(int groupId)
    {
        LogCommand("ExitGuildChallenge");
        if (OnExitGuildChallenge != null)
        {
            OnExitGuildChallenge();
        }
    }

    /// <summary>
    /// Internal, so it can only be called from inside this assembly.
    /// </summary>
    internal void SendGuildWarGameEnterTry()
    {
        SendRpc("GuildWarGameEnterTry", uLink.RPCMode.Server);
    }

    #endregion GuildWarStates
    #region CheckGuildModeButton

    public void SendCheckGuildModeButtonRequest()
    {
        SendRpc("CheckGuildModeButton", uLink.RPCMode.Server);
    }

    /// <summary>
    /// Returns an error code and a gold amount for the guild-mode button check.
    /// </summary>
    [RPC]
    void CheckGuildModeButtonAnswer(int errorCode, int gold)
    {
        LogCommand("CheckGuildModeButtonAnswer");
        if (OnCheckGuildModeButton != null)
        {
            OnCheckGuildModeButton(errorCode, gold);
        }
    }

    #endregion CheckGuildModeButton

    #region GuildInviteRecieve

    /// <summary>
    /// Shares its name with the OnOnGuildInviteRecieve event minus one "On", and forwards all five
    /// invite fields to it.
    /// </summary>
    [RPC]
    void OnGuildInviteRecieve(int loginId, string personName, PersonType personType, bool isLocation, string guildName)
    {
        LogCommand("OnGuildInviteRecieve");
        if (OnOnGuildInviteRecieve != null)
        {
            OnOnGuildInviteRecieve(loginId, personName, personType, isLocation, guildName);
        }
    }

    #endregion GuildInviteRecieve

    #region GuildInviteAccepted
    [RPC]
    void GuildInviteAccepted()
    {
        LogCommand("GuildInviteAccepted");

        if (OnGuildInviteAccepted != null)
            OnGuildInviteAccepted();
    }
    #endregion GuildInviteAccepted

    #region FreeAwards
    /// <summary>
    /// The filter name selects which group of free awards the server returns in FreeAwardsAnswer.
    /// </summary>
    public void SendFreeAwardsRequest(string socialFilterName)
    {
        SendRpc("FreeAwardsRequest", uLink.RPCMode.Server, socialFilterName);
    }

    [RPC]
    void FreeAwardsAnswer(List<RewardGroup> prizeList)
    {
        LogCommand("FreeAwardsAnswer");
        if (OnFreeAwardsAnswer != null)
        {
            OnFreeAwardsAnswer(prizeList);
        }
    }

    /// <summary>
    /// Claims one reward, identified by the same filter name and a button id.
    /// </summary>
    public void SendGetFreeRewardRequest(string socialFilterName, int buttonId)
    {
        SendRpc("GetFreeRewardRequest", uLink.RPCMode.Server, socialFilterName, buttonId);
    }

    #endregion
    #region SocialFriendReferers
    public void SendSocialFriendReferersRequest()
    {
        SendRpc("SocialFriendReferersRequest", uLink.RPCMode.Server);
    }

    [RPC]
    void SocialFriendReferersResponse(int accepted, int rankAchieved)
    {
        LogCommand("SocialFriendReferersResponse", accepted, rankAchieved);
        if (OnSocialFriendReferersResponse != null)
        {
            OnSocialFriendReferersResponse(accepted, rankAchieved);
        }
    }

    #endregion SocialFriendReferers
    #region SocialNetwork
    public void SendSocialNetworkRequest(int affiliateId, string gameMod)
    {

        // Logged on send, so the affiliate id and mode appear in the outgoing log.
        SendRpcAndLog("SocialNetworkRequest", uLink.RPCMode.Server, affiliateId, gameMod);
    }

    [RPC] 
    void SocialNetworkResponse(ClientSocialInfo socialInfo)
    {
        LogCommand("SocialNetworkResponse");
        // The social info is parsed into config settings before subscribers are told. This path
        // reads config without a null check, so Init must have run.
        config.Settings.ParseSocials(socialInfo);

        if (OnSocialNetworkResponse != null)
            OnSocialNetworkResponse();
    }

    #endregion SocialNetwork
    #region GuildUpdate

    public void SendGuildMastersRequest()
    {
        SendRpc("GuildMastersRequest", uLink.RPCMode.Server);
    }

    [RPC]
    void GuildMastersResponse(FriendGuildInfos fgi)
    {
        LogCommand("GuildMastersResponse");
        if (OnGuildMastersResponse != null)
        {
            OnGuildMastersResponse(fgi);
        }
    }

    /// <summary>
    /// Invites the given login to become a guild master, and SendGuildMasterInviteAccept accepts
    /// such an invite.
    /// </summary>
    public void SendGuildMasterInviteRequest(int loginId)
    {
        SendRpc("GuildMasterInviteRequest", uLink.RPCMode.Server, loginId);
    }
    public void SendGuildMasterInviteAccept(int loginId)
    {
        SendRpc("GuildMasterInviteAccept", uLink.RPCMode.Server, loginId);
    }

    [RPC]
    void OnGuildInviteRequestRecieve(int loginId, string personName, PersonType personType, bool isLocation)
    {
        LogCommand("OnGuildInviteRequestRecieve");
        if (OnOnGuildInviteRequestRecieve != null)
        {
            OnOnGuildInviteRequestRecieve(loginId, personName, personType, isLocation);
        }
    }

    #endregion
    #region ShowConfirm

    /// <summary>
    /// Logged on send, and the answer comes back in ShowConfirmResponse.
    /// </summary>
    public void SendShowConfirmRequest(int id, string pointType, string pointCurrency)
    {
        SendRpcAndLog("ShowConfirmRequest", uLink.RPCMode.Server, id, pointType, pointCurrency);
    }
    
    [RPC]
    void ShowConfirmResponse(ShopItems items)
    {
        LogCommand("ShowConfirmResponse");
        if(OnShowConfirmResponse != null)
        {
            // fromLocation is always false here, because this answer came through the lobby.
            OnShowConfirmResponse(items.Items, false);
        }
    }


    #endregion ShowConfirm

    #region FriendLoginName
    public void SendFriendLoginNameRequest(string[] loginNames, string prefix)
    {
        // Two arguments go into the params array, so the string array is sent as one argument
        // followed by the prefix, which is echoed back in FriendLoginNameResponse.
        SendRpc("FriendLoginNameRequest", uLink.RPCMode.Server, loginNames, prefix);
    }

    [RPC]
    void FriendLoginNameResponse(string prefix, LoginsInfoData LoginsInfo)
    {
        LogCommand("FriendLoginNameResponse");
        if (OnFriendLoginNameResponse != null)
        {
            OnFriendLoginNameResponse(prefix, LoginsInfo);
        }
    }

    #endregion FriendLoginName

    #region ProductList
    /// <summary>
    /// Also sent on connect with the configured payment point and currency. The whole ShopItems
    /// wrapper reaches subscribers.
    /// </summary>
    public void SendProductListRequest(string pointType, string pointCurrency)
    {
        SendRpcAndLog("ProductListRequest", uLink.RPCMode.Server, pointType, pointCurrency);
    }

    [RPC]
    void ProductListResponse(ShopItems items)
    {
        LogCommand("ProductListResponse");
        if (OnProductListResponse != null)
        {
            OnProductListResponse(items);
        }
    }
    #endregion ProductList

    #region GetToken
    /// <summary>
    /// Private, so only code inside this class can request a token. The reply arrives in
    /// GetTokenResponse.
    /// </summary>
    void SendGetTokenRequest()
    {
        SendRpc("GetTokenRequest", uLink.RPCMode.Server);
    }
    [RPC]
    void GetTokenResponse(string token)
    {
        LogCommand("GetTokenResponse");
        if (OnTokenResponse != null)
        {
            OnTokenResponse(token);
        }
    }
    #endregion  GetToken

    #region Social

    public void SendSocialFriends(string[] friendIDs)
    {
        // The array and its length go as two separate arguments. For example, three ids send the
        // array and 3.
        SendRpc("SocialFriends", uLink.RPCMode.Server, friendIDs, friendIDs.Length);
    }

    #endregion

    #region Rate App

    /// <summary>
    /// uLink fills in the message info parameter. It is not used, and subscribers get a call with
    /// no arguments.
    /// </summary>
    [RPC]
    void RateApp(uLink.NetworkMessageInfo info)
    {
        LogCommand("RateApp");
        if (OnRateApp != null)
        {
            OnRateApp();
        }
    }

    public void SendAppRated()
    {
        SendRpcAndLog("AppRated", uLink.RPCMode.Server);
    }

    public void SendMinigameFinished()
    {
        SendRpcAndLog("MinigameFinished", uLink.RPCMode.Server);
    }
    #endregion

    #region MessageBox

    /// <summary>
    /// Shows a one-button notice chosen by the server. The two guild-rating cases pick localization
    /// keys. Any other value leaves header and description empty.
    /// </summary>
    [RPC]
    void ShowMessageBox(MessageBoxContent type)
    {
        LogCommand("ShowMessageBox");
        string header = string.Empty;
        string descr = string.Empty;
        switch (type)
        {
            case MessageBoxContent.YourGuildIsNotInTop1Days:
                header = "lobby_your_guild_is_not_in_top1_day";
                descr = "lobby_low_rating";
                break;
            case MessageBoxContent.YourGuildIsNotInTop1Week:
                header = "lobby_your_guild_is_not_in_top1_week";
                descr = "lobby_low_rating";
                break;
        }

        // When the shop form is on top of the open-form stack, the box gets a callback that
        // restores the shop afterwards. Otherwise a plain box is shown.
        if (FormManager.Instance.openedForms.Peek() == FormType.Shop)
        {
            LobbyShopForm shop = FormManager.Instance.Get(FormType.Shop) as LobbyShopForm;
            // Holds the shop's active filter, so the callback can put it back after the form is
            // closed and reopened.
            int prevShopFilter = -1;
            // If the shop form cannot be cast to LobbyShopForm, no message box is shown at all.
            if(shop != null)
            {
                prevShopFilter = shop.GetCurrentFilter();
                FormManager.Instance.ShowMessageBox(MessageBoxType.OneButtonMessage, "lobby_continue", null, descr, header, () =>
                {
                    // Goes back from the current form, sets the remembered filter, then opens the
                    // shop again, so the player lands where they were.
                    FormManager.Instance.OnFormBack(false);
                    shop.SetFilter(prevShopFilter, true);
                    FormManager.Instance.OnFormOpen(FormType.Shop);
                });
            }
        }
        else
        {
            FormManager.Instance.ShowMessageBox(MessageBoxType.OneButtonMessage, "lobby_continue", null, descr,
                header);
        }

    }

    #endregion

    /// <summary>
    /// Raised by SelectPersonReceived, which passes the server's error code in the parameter named
    /// personType.
    /// </summary>
    public delegate void SelectPersonHandler(int personType);
    public delegate void EnterGameResultHandler(int errorCode, string ip, int port, string ticket, string levelName);
    public delegate void ShopFilterAnswerHandler(List<FilterInfo> filters);
    public delegate void ShopItemsAnswerHandler(List<ShopItem> items, int personId, int filterId);
    public delegate void OnMoneyChangeHandler(int gold, int diamonds);
    public delegate void BuyItemAnswerHandler(int errorCode, int itemId);
    public delegate void RewardShopItemAnswerHandler(List<ShopItem> items);
    public delegate void LobbyBonusInfoHandler(LobbyLogin.LoginBonusInfo bonusInfo);
    public delegate void SignsInfoHandler(Dictionary<SignedButtonType, SignType> signs);
    public delegate void RankListHandler(List<RankInfo> rank);
    /// <summary>
    /// Shared by the RatingResponse RPC and the RatingDataReceiver callback, so both rating sources
    /// reach the same subscribers.
    /// </summary>
    public delegate void RatingListHandler(List<RatingInfo> rating, List<PlayerRatingInfo> playerList);
    public delegate void LobbyInfoHandler(LobbyLoginInfo pi);
    public delegate void PersonRenameHandler(int errorCode);
    public delegate void UpgradeWeaponHandler(int upgrade, PersonType personType);
    public delegate void LoginParamsHandler(string param, string externMod);
    public delegate void WeaponInfoHandler(WeaponInfoCollection data);
    public delegate void FriendBonusHandler(int sendItemId, int sendCount, int recieveItemId, int recieveCount, int eventId);
    public delegate void DisplayVideoOfferHandler();
    public delegate void OnPremiumTimeChangedHandler(long timer);
    public delegate void PartnerEventCompletedHandler(int eventId, bool isNewEvent);
    public delegate void DailyQuestInfoReceivedHandler(int questId, int secondsToFinish, int itemsTotal, int itemsToComplete, int awardId, int awardCount);


    public delegate void FriendsGiftStatusHandler(FriendGiftStatuses statuses);
    public delegate void FriendsGroupInfoHandler(FriendGroupInfos fgi);
    public delegate void FriendsGuildInfoHandler(List<FriendGuildInfo> guildInfos, List<FriendGuildInfo> requestInfos, List<LoginGuild> lgList);
    public delegate void PongHandler(int pingId, float time);
    public delegate void MinigameResponseHandler(int openedIndex, int itemId, int count, int gold, int diamonds,
        int medalCount, int medalGoldPrice, int medalGemPrice, int medalItemId, bool canLike);

    /// <summary>
    /// The isLocation argument is filled by the handler. The lobby RPC path always passes false.
    /// </summary>
    public delegate void FriendGroupInviteRecieveHandler(int loginId, int groupId, string json, GameType gameType, bool isLocation);
    public delegate void FriendGroupInfoChangeHandler(int loginId, FriendGroupInfo groupInfo);
    public delegate void FriendGroupReadyStatusHandler(PersonsGroupInfo pgi, bool needRefresh);
    public delegate void FriendGroupInviteSuccessHandler(GameType gameType);
    public delegate void FriendGuildStatusChangeHandler(int loginId, GuildStatus status);

    /// <summary>
    /// Declares timer as float, while the RPC delivers an int that is widened on the call.
    /// </summary>
    public delegate void TournamentMenuInfoHandler(TournamentState state, bool isBuy, float timer, int itemId,
        int emeraldPrice, int goldPrice, int duration, int lifeLimit, bool isPremium, int minRank, int errorCode);
    public delegate void TournamentItemsAnswerHandler(ClientTournamentPrize firstPrize, ClientTournamentPrize secondPrize);

    public delegate void CheckGuildNameAnswerHandler(int errorCode, bool isName);
    public delegate void CreateGuildInfoAnswerHandler(int guildPrice, int itemId, bool isGold);
    public delegate void CreateGuildAnswerHandler(int errorCode);
    public delegate void GroupInfoHandler(SubscribeManager.GroupInfo groupInfo);
    public delegate void GetSettingsHandler();
    public delegate void GuildInfoHandler(Guild guild);
    public delegate void GuildRatingListHandler(List<GuildRatingInfo> guildRating, List<PlayerGuildRatingInfo> playerGuildList);
    public delegate void LeaveGuildRecievedHandler();
    public delegate void GuildUpdateInfoRecievedHandler();
    public delegate void TopRatingGiftsRecievedHandler(DailyBonuses bonusInfo);
    public delegate void DorrenixFriendsListRecievedHandler(int[] loginIds);
    public delegate void SetupTicketResponseHandler(string ticket);
    public delegate void BagItemsIconResponseHandler(BagIcons bagIcons);
    public delegate void DorrenixFriendsListResponseHandler(List<SimpleFriendDorrenixInfo> friendList);
    public delegate void DailyQuestAnswerHandler(int timer, List<DailyQuest> dailyQuestList);
    public delegate void SurvivalInfoAnswerHandler(int bestTime, int goldWin);
    public delegate void SurvivalPersonQueueAnswerHandler(int personCount);
    public delegate void SpecialOfferRequestHandler(bool hasSpacialOffer, bool isTimerActivated, int seconds);
    public delegate void SpecialItemOfferRequestHandler(bool hasSpacialOffer, bool isTimerActivated, int seconds, int price, List<Reward> rewards);
    public delegate void UpdateLobbyRatingHandler();

    public delegate void GuildGroupResponseHandler(FriendGroupInfos fgi);
    public delegate void GuildWarGroupsInfoResponseHandler(List<GuildWarGroupinfo> items);
    public delegate void GuildWarTeamInfoHandler(GuildWarTeamInfo gwti);
    public delegate void ExitGuildChallengeHandler();

    public delegate void CheckGuildModeButtonHandler(int errorCode, int gold);

    public delegate void OnGuildInviteRecieveHandler(int loginId, string personName, PersonType personType, bool isLocation, string guildName);
    public delegate void GuildInviteAcceptedHandler();
    public delegate void FreeAwardsAnswerHandler(List<RewardGroup> prizeList);
    public delegate void SocialFriendReferersResponseHandler(int accepted, int rankAchieved);
    public delegate void SocialNetworkResponseHandler();
    public delegate void GuildMastersResponseHandler(FriendGuildInfos fgi);
    public delegate void OnGuildInviteRequestRecieveHandler(int loginId, string personName, PersonType personType, bool isLocation);
    /// <summary>
    /// fromLocation tells subscribers where the confirmation came from. The lobby handler always
    /// passes false.
    /// </summary>
    public delegate void ShowConfirmResponseHandler(List<ShopItem> items, bool fromLocation);
    public delegate void TakeItemResponseHandler();
    public delegate void FriendLoginNameResponseHandler(string prefix, LoginsInfoData LoginsInfo);
    public delegate void ProductListResponseHandler(ShopItems items);
    public delegate void GetTokenResponseHandler(string token);
    public delegate void RateAppHandler();
    public delegate void ShowVideoFormResponseHandler(int amount, CurrencyShopType currency);
}
