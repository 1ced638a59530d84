/*
 * Describes a premium item whose Interval (default 7) and IsUniq flag come from XML. Taking or
 * buying it calls AddPremium with the interval, multiplied by the count when taken. Its shop entry
 * shows the diamond balance and fixed premium figures.
 */
using System.Xml;
using System;

namespace Assets.Scripts.CommonServerData.Entries
{
    internal class PremiumItem : Item
    {
        public int Interval;
        public bool IsUniq;
        
        public PremiumItem(XmlNode node, ItemGetById item_get)
        {
            int id = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "ItemId", -1);
            Item baseItem = item_get(id);
            this.Interval = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "Interval", 7);
            this.IsUniq = Assets.Scripts.Utils.Common.XmlUtils.GetBoolean(node, "IsUniq", false);
            fillBaseInfo(baseItem);
        }

        public override void FillShopItem(LobbyLogin login, int limit, DateTime now)
        {
            // The available count shows the player's diamond balance rather than a stock of this
            // item, and the bonus is cleared.
            ShopItem.AvailableCount = login.Diamonds;
            ShopItem.IsTaken = false;
            ShopItem.Bonus = 0;
            ShopItem.Sign = SignType.None;

            // Unique premium items always carry the question sign.
            if (IsUniq)
            {
                ShopItem.Sign = SignType.Question;
            }
            
            base.FillShopItem(login, limit, now);
        }

        public override void TakeItem(LobbyLogin login, ItemGetById item_get, int count)
        {
            if (login != null)
            {
                login.AddPremium(count * this.Interval, this.IsUniq);
            }
        }

        public override bool OnBuyItem(LobbyLogin login, ItemGetById item_get, string args)
        {
            if (login != null)
            {
                login.AddPremium(this.Interval, this.IsUniq);
                return true;
            }
            return false;
        }


        public override void ShopItemFirstInit()
        {
            // All three values come from the shared RemoteXmlConfig, so every premium item shows
            // the same figures.
            ShopItem.Parameters["PremiumDiscount"] = RemoteXmlConfig.PremiumDiscount.ToString();
            ShopItem.Parameters["PremiumGoldRewardForGame"] = RemoteXmlConfig.PremiumGoldRewardForGame.ToString();
            ShopItem.Parameters["PremiumXPRewardForGame"] = RemoteXmlConfig.PremiumXPRewardForGame.ToString();
        }
    }
}
