/*
 * Describes an equipment item that carries a capacity and a stat bonus. The constructor reads
 * capacity, bonus, hit point, timeout and event settings from XML. The lobby methods credit
 * equipment to the login in units of MaxCapacity. In battle, UpdateDamage adds the bonus to a
 * defence value and wears down the behaviour's EquipCount in proportion to the damage taken.
 */
using System.Xml;
using Assets.Scripts.Utils.Common;
using System;

namespace Assets.Scripts.CommonServerData.Entries
{
    internal class ItemEquip : Item
    {
        public int MaxCapacity;
        public Stats BonusType;
        public int BonusValue;
        public int MaxHitPoints;
        public int BattleTimeout;
        public EventType Event;
        public int CapForRemove;
        public IndicatorType indicatorType;

        public ItemEquip(XmlNode node, ItemGetById item_get)
        {
            int id = XmlUtils.getInt(node, "ItemId", -1);
            Item baseItem = item_get(id);
            this.MaxCapacity = XmlUtils.getInt(node, "MaxCapacity", 25);
            this.BonusType = EntryHelper.GetBonus(XmlUtils.getString(node, "BonusType", string.Empty));
            this.BonusValue = XmlUtils.getInt(node, "Value", 0);
            this.MaxHitPoints = XmlUtils.getInt(node, "MaxHitPoints", 0);
            this.BattleTimeout = XmlUtils.getInt(node, "BattleTimeout", 0);
            this.CapForRemove = XmlUtils.getInt(node, "CapForRemove", 1);
            this.indicatorType = EntryHelper.GetIndicator(XmlUtils.getString(node, "IndicatorType", string.Empty));
            string evt = XmlUtils.getString(node, "Event", string.Empty);
            // Only "die", in any letter case, selects OnDie; anything else, including a missing
            // attribute, becomes OnAction.
            this.Event = evt.ToLower() == "die" ? EventType.OnDie : EventType.OnAction;
            fillBaseInfo(baseItem);
        }

        public override void FillShopItem(LobbyLogin login, int limit, DateTime now)
        {
            LobbyPerson person = login.Person;
            // Stock is counted per ItemId on the login rather than per person.
            ShopItem.AvailableCount = login.EquipCount(ItemId);
            ShopItem.IsTaken = ItemId == login.selectedEquipId;
            ShopItem.Sign = SignType.None;
            // The threshold uses MaxCapacity, matching how equipment is granted. With limit 2 and
            // capacity 25, the sign shows below 50.
            if (ShopItem.IsTaken && ShopItem.AvailableCount < limit * MaxCapacity)
                ShopItem.Sign = SignType.Question;
            base.FillShopItem(login, limit, now);
        }

        public override void ShopItemFirstInit()
        {
            ShopItem.Parameters["MaxCapacity"] = this.MaxCapacity.ToString();
            ShopItem.Parameters["Value"] = this.BonusValue.ToString();
            ShopItem.Parameters["MaxHitPoints"] = this.MaxHitPoints.ToString();
            ShopItem.Parameters["BattleTimeout"] = this.BattleTimeout.ToString();
            AddBonusesToParameters();
            base.ShopItemFirstInit();
        }

        public override void TakeItem(LobbyLogin login, ItemGetById item_get, int count)
        {
            if (login != null)
            {
                // Each taken unit adds a full capacity, so count 3 with MaxCapacity 25 adds 75.
                login.AddEquip(this.ItemId, count * this.MaxCapacity);
            }
        }

        public override bool OnBuyItem(LobbyLogin login, ItemGetById item_get, string args)
        {
            if (login != null)
            {
                login.AddEquip(this.ItemId, this.MaxCapacity);
                return true;
            }
            return false;
        }

        internal void UpdateDamage(ServerPersonBehaviour spb, Stats stats, int dmg, ref int defence)
        {
            // Applies only when the checked stat matches this item's bonus type and the item works
            // on actions. OnDie items leave both defence and EquipCount unchanged.
            if (this.BonusType == stats && this.Event == EventType.OnAction)
            {
                defence = defence + this.BonusValue;
                // The product dmg * BonusValue is formed in integers and then divided by 10000f.
                // Damage 200 with BonusValue 500 removes 10 from EquipCount.
                spb.EquipCount -= dmg * this.BonusValue / 10000f;
            }
        }

        internal IndicatorType GetIndicator()
        {
            return this.indicatorType;
        }

        public enum EventType
        {
            OnAction = 1,
            OnDie = 2,
        }
    }
}
