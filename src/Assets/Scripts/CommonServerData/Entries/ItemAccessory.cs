/*
 * Represents an accessory shop entry that takes its base data from a master Item and may be gated
 * behind an achievement; buying or taking it calls AddHead with the item id.
 */
using System.Xml;
using Assets.Scripts.Utils.Common;

namespace Assets.Scripts.CommonServerData.Entries
{
    class ItemAccessory : Item
    {
        public AccessoryType AccessoryType;

        public int AchievementNeed = 0;
        public Errors AchievementError = 0;

        /// <summary>
        /// Accessory fields come from this node, while id, prices, count and icon come from the
        /// master named by its ItemId attribute.
        /// </summary>
        public ItemAccessory(XmlNode node, ItemGetById item_get)
            : base()
        {
            int masterId = XmlUtils.getInt(node, "ItemId", -1);
            Item master = item_get(masterId);

            AccessoryType = EntryHelper.GetAccessoryType(XmlUtils.getString(node, "AccessoryType", string.Empty));
            AchievementNeed = XmlUtils.getInt(node, "AchievementNeed", 0);
            AchievementError = (Errors)XmlUtils.getInt(node, "AchievementError", 0);

            fillBaseInfo(master);
        }

        public override void FillShopItem(LobbyLogin login, int limit, System.DateTime now)
        {
            ShopItem.IsAccessory = true;
            ShopItem.IsTaken = login.Person.HeadId == ItemId;

            // Reports one available when an achievement gates the item or login.HaveHead reports
            // it, and zero otherwise.
            ShopItem.AvailableCount = (AchievementNeed > 0 || login.HaveHead(ItemId)) ? 1 : 0;

            base.FillShopItem(login, limit, now);
        }

        /// <summary>
        /// With no achievement requirement this succeeds. Otherwise it returns the configured
        /// AchievementError until the person has the achievement done.
        /// </summary>
        public Errors TryTakeItem(LobbyPerson person)
        {
            if (AchievementNeed > 0)
            {
                if (!person.AchievementHaveAndDone(AchievementNeed))
                    return AchievementError;
            }
            return Errors.Success;
        }

        public override void TakeItem(LobbyLogin login, ItemGetById item_get, int count)
        {
            if (login != null)
                login.AddHead(ItemId);
        }


        public override bool OnBuyItem(LobbyLogin login, ItemGetById item_get, string args)
        {
            if (login != null)
            {
                login.AddHead(ItemId);
                return true;
            }
            return false;
        }
    }
}
