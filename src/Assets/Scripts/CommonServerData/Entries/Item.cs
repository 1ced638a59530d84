/*
 * Models one shop entry read from an XML node: its type, class requirement, gold and diamond
 * prices, stack count, icon and per-upgrade-level stat bonuses. The price getters swap in
 * PromotionPrice while a promotion is on. The ShopItem view is built lazily from those prices and
 * cached, and SetPrice, SetPromotion, ResetPromotion and ResetShopItem drop the cache so the next
 * access rebuilds it. FillShopItem refreshes per-login fields on each call and runs
 * ShopItemFirstInit once per cached ShopItem. Subclasses look up a master Item through the
 * ItemGetById delegate and copy its base data with fillBaseInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.CommonServerData.Entries;
using System.Xml;
using Assets.Scripts.Utils.Common;

namespace Assets.Scripts.CommonServerData.Entries
{
    class Item
    {
        /// <summary>
        /// Set only by SetPrice; ShopItemFirstInit turns them into the best_price and most_popular
        /// shop parameters.
        /// </summary>
        private bool bestPrice = false;
        private bool mostPopular = false;
        public bool bPromotion = false;
        public int ItemId;
        private int priorityPosition = 0;
	    public DateTime PromotionEndTimer = DateTime.MinValue;


        public ItemType itemType;
        public PersonType requireClass;
		
        /// <summary>
        /// -1 means the item has no gold price; IsEnoughMoney compares GetGoldPrice against -1
        /// before charging.
        /// </summary>
        public int m_GoldPrice = -1;
        private int m_DiamondPrice = -1;
		
        public int LocationDiamondPrice = -1;
        /// <summary>
        /// While bPromotion is set, this value replaces whichever of the gold and diamond prices is
        /// above zero.
        /// </summary>
        public int PromotionPrice = -1;
        private ShopItem shopItem;
        public int Count = 1;
        public int IconId = -1;
        internal string trackJsonString = null;
        public string DevTitle = string.Empty;

        /// <summary>
        /// Keyed by upgrade level, then by the int value of a Stats member, giving the summed bonus
        /// for that stat.
        /// </summary>
        private Dictionary<int, Dictionary<int, int>> Bonuses = new Dictionary<int, Dictionary<int, int>>();

        public delegate Item ItemGetById(int id);

        /// <summary>
        /// Attributes missing from the node fall back to defaults, with IconId falling back to the
        /// item's own Id. The prices go through their property setters into the backing fields.
        /// </summary>
        public Item(XmlNode node)
        {
            ItemId = XmlUtils.getInt(node, "Id", -1);
            itemType = EntryHelper.GetItemType(XmlUtils.getString(node, "ItemType", string.Empty));
            requireClass = EntryHelper.GetPersonType(XmlUtils.getString(node, "RequireClass", string.Empty));

            GoldPrice = XmlUtils.getInt(node, "GoldPrice", -1);
            DiamondPrice = XmlUtils.getInt(node, "DiamondPrice", -1);
            LocationDiamondPrice = XmlUtils.getInt(node, "LocationDiamondPrice", -1);

            Count = XmlUtils.getInt(node, "ShopCount", 1);
            IconId = XmlUtils.getInt(node, "IconId", ItemId);

            DevTitle = XmlUtils.getString(node, "DevTitle", string.Empty);
        }

        protected Item()
        {
        }


        public int GoldPrice
        {
            get {
                // A price of -1 or 0 stays as it is, so a promotion never gives a price to an item
                // that lacks one. With m_GoldPrice 100 and PromotionPrice 70 the getter returns
                // 70.
                if (bPromotion && m_GoldPrice > 0)
                    return PromotionPrice;
                return m_GoldPrice;
            }
            set { m_GoldPrice = value; }
        }

        public virtual int GetGoldPrice(LobbyLogin login)
        {
            return GoldPrice;
        }

        public int DiamondPrice
        {
            get {
                if (bPromotion && m_DiamondPrice > 0)
                    return PromotionPrice;
                return m_DiamondPrice;
            }
            set { m_DiamondPrice = value; }
        }

        protected ShopItem ShopItem
        {
            get
            {
                // Prices are read through the getters at build time, so a promotion active then is
                // baked into the cached ShopItem until one of the reset paths nulls shopItem.
                if (shopItem == null)
                {
                    shopItem = new ShopItem(ItemId);
                    shopItem.GoldPrice = GoldPrice;
                    shopItem.DiamondPrice = DiamondPrice;
                    shopItem.LocationDiamondPrice = LocationDiamondPrice;
                    shopItem.Type = itemType.ToString();
                    shopItem.Available = true;
                    shopItem.Count = Count;
                    shopItem.AvailableCount = 0;
                    shopItem.ToggleId = 0;
                    shopItem.IsTaken = false;
                    shopItem.IconId = IconId;
                    shopItem.Bonus = 0;
                    shopItem.Position = priorityPosition;
                    shopItem.Parameters = new Dictionary<string, string>();
                }
                return shopItem;
            }
        }

        /// <summary>
        /// Copies through the price getters, so a master on promotion passes its promotion price in
        /// as the plain price. A null master leaves every field at its default.
        /// </summary>
        protected void fillBaseInfo(Item item)
        {
            if (item != null)
            {
                ItemId = item.ItemId;
                itemType = item.itemType;
                requireClass = item.requireClass;

                GoldPrice = item.GoldPrice;
                DiamondPrice = item.DiamondPrice;
                LocationDiamondPrice = item.LocationDiamondPrice;

                Count = item.Count;
                IconId = item.IconId;

                DevTitle = item.DevTitle;
            }
        }

        internal  Dictionary<int, int> GetBonusList()
        {
            return GetBonusList(0);
        }

        /// <summary>
        /// Returns null for a level with no entry, whereas GetBonusValue returns 0 in that case.
        /// </summary>
        internal Dictionary<int, int> GetBonusList(int rank)
        {
            if (Bonuses.ContainsKey(rank))
                return Bonuses[rank];
            return null;
        }


        internal bool HaveBonuses
        {
            get { return Bonuses.Count > 0; }
        }

        /// <summary>
        /// Adding the same stat twice at one level sums the values: +3 then +4 stores 7.
        /// </summary>
        internal void AddBonus(int upLevel, Stats stat, int value)
        {
            if (!Bonuses.ContainsKey(upLevel))
                Bonuses[upLevel] = new Dictionary<int, int>();

            Dictionary<int, int> dict = Bonuses[upLevel];
            if (dict.ContainsKey((int)stat))
                dict[(int)stat] += value;
            else
                dict[(int)stat] = value;
        }

        /// <summary>
        /// Makes bonuses cumulative across weapon upgrades. Level i gets everything at level i-1
        /// added on top of its own. For example, level 0 at 5 and level 1 at 2 makes level 1 equal
        /// 7. Levels 1 to MAX_WEAPON_UPGRADE that are missing from Bonuses are created empty.
        /// Running this twice adds the bonuses again.
        /// </summary>
        internal void RecalcBonuses()
        {
            if (!Bonuses.ContainsKey(0))
                Bonuses[0] = new Dictionary<int, int>();

            if (itemType == ItemType.Weapon)
                for (int i = 1; i <= ServerDataCollections.MAX_WEAPON_UPGRADE; ++i)
                {
                    if (!Bonuses.ContainsKey(i))
                        Bonuses[i] = new Dictionary<int, int>();
                    // Enumerates level i-1 while AddBonus writes only level i, so the dictionary
                    // being enumerated is not modified.
                    foreach (KeyValuePair<int, int> keyPair in Bonuses[i - 1])
                        AddBonus(i, (Stats)keyPair.Key, keyPair.Value);
                }
        }

        internal int GetBonusValue(Stats stat, int upLevel = 0)
        {
            if (!Bonuses.ContainsKey(upLevel))
                return 0;
            if (Bonuses[upLevel].ContainsKey((int)stat))
                return Bonuses[upLevel][(int)stat];
            return 0;
        }

        #region Buy interface
        public virtual void TakeItem(LobbyLogin login, ItemGetById item_get, int count)
        {
        }

        public virtual bool OnBuyItem(LobbyLogin login, ItemGetById item_get, string args)
        {
            return false;
        }

        /// <summary>
        /// Gold packs, premium and free resurrect ignore the login discount. Otherwise integer
        /// arithmetic truncates: value 200 with discount 15 gives 170, and value 99 gives 84.
        /// </summary>
        public int GetPriceFor(LobbyLogin login, int value)
        {
            if (itemType == ItemType.GoldPack || itemType == ItemType.Premium || itemType == ItemType.FreeResurrect)
                return value;
            int discount = login.LoginDiscount();
            if (discount <= 0)
                return value;
            return value * (100 - discount) / 100;
        }

        /// <summary>
        /// Only the gold path is priced. A non-gold request, or an item whose gold price is -1,
        /// returns false with realPrice left at 0.
        /// </summary>
        internal bool IsEnoughMoney(LobbyLogin login, bool isGold, out int realPrice)
        {
            realPrice = 0;
            if (GetGoldPrice(login) != -1 && isGold)
            {
                realPrice = GetPriceFor(login, GetGoldPrice(login));
                return login.EnoughGold(realPrice);
            }
            return false;
        }
        #endregion

        public void ResetShopItem()
        {
            shopItem = null;
        }

        public ShopItem GetShopItem(LobbyLogin login, int limit, DateTime now)
        {
            FillShopItem(login, limit, now);
            return ShopItem;
        }


        /// <summary>
        /// TimerSec is recomputed on every call from the given time, so it goes negative once
        /// PromotionEndTimer has passed. bInited lives on the cached ShopItem, so ShopItemFirstInit
        /// runs again after any reset builds a new one.
        /// </summary>
        public virtual void FillShopItem(LobbyLogin login, int limit, DateTime now)
        {
            if (bPromotion)
            {
                ShopItem.Sign = SignType.Percent;
                ShopItem.TimerSec = (int)(PromotionEndTimer - now).TotalSeconds;
            }
            if (!ShopItem.bInited)
            {
                ShopItemFirstInit();
                ShopItem.bInited = true;
            }
        }

        public virtual void ShopItemFirstInit()
        {
            if(bestPrice)
                ShopItem.Parameters["best_price"] = "1";
            if(mostPopular)
                ShopItem.Parameters["most_popular"] = "1";
        }

        /// <summary>
        /// The outcome is reported through err. A MiniGameSlot item passes only when it is the
        /// entry at the index equal to the person's MiniGameMaxTryCount; otherwise err becomes
        /// LogicError, and the method returns true either way.
        /// </summary>
        public virtual bool CanBuyItem(ServerDataCollections database, LobbyLogin login, string args, out Errors err)
        {
            err = Errors.Success;
            if (itemType == ItemType.MiniGameSlot)
            {
                if (login.Person.MiniGameMaxTryCount >= database.MiniGameTryItems.Count ||
                    database.MiniGameTryItems[login.Person.MiniGameMaxTryCount] != this)
                err = Errors.LogicError;
            }
            return true;
        }

        internal void ResetPromotion()
        {
            if (bPromotion)
            {
                bPromotion = false;
                shopItem = null;
            }
        }

		/// <summary>
		/// Goes through the setters, so promotion state is untouched. Clearing shopItem makes the
		/// next ShopItem access rebuild with the new values and flags.
		/// </summary>
		public void SetPrice(int shopCount, int goldPrice, int diamondPrice, int locationPrice, bool bestPrice, bool mostPopular, int priority)
		{
		    DiamondPrice = diamondPrice;
		    GoldPrice = goldPrice;
		    this.bestPrice = bestPrice;
		    this.mostPopular = mostPopular;
		    LocationDiamondPrice = locationPrice;
            Count = shopCount;
		    priorityPosition = priority;
			shopItem = null;
		}

        internal void SetPromotion(int newPrice, DateTime endTime)
        {
            bPromotion = true;
            PromotionPrice = newPrice;
            PromotionEndTimer = endTime;
            shopItem = null;
        }

        /// <summary>
        /// Built once and cached, so a DevTitle changed afterwards does not appear in the result.
        /// </summary>
        internal string ToTrackJson()
        {
            if (trackJsonString == null)
            {
                Hashtable data = new Hashtable();
                data["UniqueId"] = ItemId.ToString();
                data["ImageUrl"] = ItemId.ToString() + ".jpg";
                data["Name"] = DevTitle;

                trackJsonString = JSON.JsonEncode(data);
            }

            return trackJsonString;
        }

        /// <summary>
        /// Uses level 0 bonuses only and writes each one as its absolute value under the Stats
        /// member name, so a bonus of -5 appears as "5".
        /// </summary>
        protected void AddBonusesToParameters()
        {
            if (HaveBonuses && GetBonusList().Count > 0)
            {
                foreach (int stat in GetBonusList().Keys)
                {
                    string HextValue = Math.Abs(GetBonusList()[stat]).ToString();
                    string statName = Enum.GetName(typeof(Stats), (Stats)stat);
                    ShopItem.Parameters[statName] = HextValue;
                }
            }
        }
    }
}
