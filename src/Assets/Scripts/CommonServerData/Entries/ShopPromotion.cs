/*
 * Describes one timed shop sale read from an XML node: a promotion id, a begin and end time, and a
 * map from item id to sale price. CheckDate tells whether a moment falls inside the window. Apply
 * pushes each sale price and the end time onto the items found through the ItemGetById delegate,
 * and Reset clears the promotion from those same items. Ids the delegate cannot resolve are
 * skipped.
 */
namespace Assets.Scripts.CommonServerData.Entries
{
using Assets.Scripts.Utils.Common;
using System;
using System.Collections.Generic;
using System.Xml;

    class ShopPromotion
    {
        public delegate Item ItemGetById(int id);

        /// <summary>
        /// Year, then day, then month; a Begin or End value in any other layout fails to parse.
        /// </summary>
        private const string DateTimeFormatInfo = "yyyy-dd-MM HH:mm:ss";

        public DateTime EndTime = DateTime.MinValue;

        public DateTime BeginTime = DateTime.MaxValue;

        public int promotionId = -1;

        public Dictionary<int, int> ItemPrices = new Dictionary<int,int>();

        public ShopPromotion(XmlNode promoChild)
        {
            promotionId = XmlUtils.getInt(promoChild, "ActionId", -1);

            string tmpStr = XmlUtils.getString(promoChild, "Begin", string.Empty);
            // TryParseExact writes BeginTime even when it fails, so the fallback below is what
            // takes effect: an absent or unparsable Begin makes the sale already started.
            if (!DateTime.TryParseExact(tmpStr, DateTimeFormatInfo, null, System.Globalization.DateTimeStyles.None, out BeginTime))
            {
                BeginTime = DateTime.MinValue;
            }

            tmpStr = XmlUtils.getString(promoChild, "End", string.Empty);
            // Likewise an absent or unparsable End becomes DateTime.MaxValue, so the sale never
            // expires.
            if (!DateTime.TryParseExact(tmpStr, DateTimeFormatInfo, null, System.Globalization.DateTimeStyles.None, out EndTime))
            {
                EndTime = DateTime.MaxValue;
            }

            foreach (XmlNode itemNode in promoChild.ChildNodes)
            {
                if (itemNode.Name != "Item") continue;
                int itemId = XmlUtils.getInt(itemNode, "ItemId", -1);
                int newPrice = XmlUtils.getInt(itemNode, "NewPrice", 0);
                // Entries with no NewPrice or a price of zero or below are dropped; a repeated
                // ItemId keeps the last price.
                if (newPrice <= 0) continue;
                ItemPrices[itemId] = newPrice;
            }
        }

        internal void Reset(ItemGetById GetItemById)
        {
            if (null == ItemPrices || ItemPrices.Count == 0) 
                return;
            if (null == GetItemById)
                return;

            foreach (int itemId in ItemPrices.Keys)
            {
                Item item = GetItemById(itemId);
                if (null != item)
                {
                    item.ResetPromotion();
                }
            }
        }

        internal bool CheckDate(DateTime now)
        {
            // Both bounds are exclusive: at exactly BeginTime or EndTime the sale is not active.
            return now > BeginTime && now < EndTime;
        }

        internal void Apply(ItemGetById GetItemById)
        {
            if (null == ItemPrices || ItemPrices.Count == 0) 
                return;
            if (null == GetItemById)
                return;

            foreach (int itemId in ItemPrices.Keys)
            {
                Item item = GetItemById(itemId);
                if (null != item)
                {
                    item.SetPromotion(ItemPrices[itemId], EndTime);
                }
            }
        }
    }
}
