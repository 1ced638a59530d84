using System;
using Assets.Scripts.Utils.Common;

namespace Assets.Scripts.CommonServerData.Entries
{
    /// <summary>
    /// Базовый елемент валюты
    /// </summary>
    class CurrencyItem : Item
    {
        #region Переменные

        /// <summary>
        /// Тип валюты
        /// </summary>
        public CurrencyType CurrencyType ;

        /// <summary>
        /// Количество групповой, рейтинговой, коллекционнойвалюты
        /// </summary>
        public int Count ;
        /// <summary>
        /// - бонус в валюте
        /// </summary>
        public int Bonus ;
        /// <summary>
        /// - бонус процентами
        /// </summary>
        public float BonusPercent ;

        /// <summary>
        /// - Id записи в таблице точек оплаты
        /// </summary>
        public int PointId ;
        /// <summary>
        /// - цена покупки пачки в реальной валюте
        /// </summary>
        public int PointPrice ;
        /// <summary>
        /// - Название переменной для реальной валюты
        /// </summary>
        public string PointClientCurrency ;
        /// <summary>
        /// - Код реальной валюты
        /// </summary>
        public string PointCurrency ;
        /// <summary>
        /// - Описание бонуса
        /// </summary>
        public string PointBonus;
        /// <summary>
        /// The value is carried through to the shop item and to packs like the other Point fields.
        /// </summary>
        public string PointMaker;
        /// <summary>
        /// - Путь к оплаченной картинке
        /// </summary>
        public string PointImage;
        /// <summary>
        /// - Тип оплаты
        /// </summary>
        public string PointType;
        /// <summary>
        /// The default is empty rather than null, so copies made before any assignment carry an
        /// empty string.
        /// </summary>
        public string ExternPoint = string.Empty;

        #endregion /* Переменные */

        #region Методы

        /// <summary>
        /// Заполняет информацию о предмете для магазина
        /// </summary>
        public override void FillShopItem(LobbyLogin login, int limit, DateTime now)
        {
            // These copies run before base.FillShopItem, so anything the base sets on the same
            // fields takes precedence over these values.
            ShopItem.IsTaken = false;
            ShopItem.Count = Count;
            ShopItem.Bonus = Bonus;
            ShopItem.BonusPercent = BonusPercent;
            ShopItem.PointId = PointId;
            ShopItem.PointPrice = PointPrice;
            ShopItem.PointCurrency = PointCurrency;
            ShopItem.PointBonus = PointBonus;
            ShopItem.PointMaker = PointMaker;
            ShopItem.PointClientCurrency = PointClientCurrency;
            ShopItem.PointImage = PointImage;
            ShopItem.PointType = PointType;
            // Currency items never carry a sign of their own; any sign must come from the base
            // call or later.
            ShopItem.Sign = SignType.None;
            ShopItem.ExternPoint = ExternPoint;

            // Subclasses set AvailableCount before calling this method, so that value reaches the
            // base call too.
            base.FillShopItem(login, limit, now);
        }

        /// <summary>
        /// Возвращает gold пак
        /// </summary>
        public GoldPack GetGoldPack()
        {
            // The new pack has its CurrencyType set to Gold by the GoldPack constructor, whatever
            // this item's CurrencyType is. Every other listed field is copied, and fields not
            // listed keep their defaults.
            return new GoldPack()
               {
                   bPromotion = bPromotion,
                   ItemId = ItemId,
                   GoldPrice = GoldPrice,
                   DiamondPrice = DiamondPrice,
                   IconId = IconId,
                   itemType = itemType,
                   requireClass = requireClass,
                   Count = Count,
                   Bonus = Bonus,
                   BonusPercent = BonusPercent,
                   PointId = PointId,
                   PointPrice = PointPrice,
                   PointCurrency = PointCurrency,
                   PointBonus = PointBonus,
                   PointMaker = PointMaker,
                   PointClientCurrency = PointClientCurrency,
                   PointImage = PointImage,
                   PointType = PointType,
                   ExternPoint = ExternPoint
               };
        }

		/// <summary>
		/// Возвращает Diamond пак
		/// </summary>
		public DiamondPack GetDiamondPack() {
			// The new pack has its CurrencyType set to Emerald by the DiamondPack constructor,
			// whatever this item's CurrencyType is. If a field is added to CurrencyItem, it must
			// be added to both pack builders.
			return new DiamondPack() {
				bPromotion = bPromotion,
				ItemId = ItemId,
				GoldPrice = GoldPrice,
				DiamondPrice = DiamondPrice,
				IconId = IconId,
				itemType = itemType,
				requireClass = requireClass,
				Count = Count,
				Bonus = Bonus,
				BonusPercent = BonusPercent,
				PointId = PointId,
				PointPrice = PointPrice,
				PointCurrency = PointCurrency,
				PointBonus = PointBonus,
				PointMaker = PointMaker,
				PointClientCurrency = PointClientCurrency,
				PointImage = PointImage,
				PointType = PointType,
				ExternPoint = ExternPoint
			};
		}

        #endregion /* Методы */
    }
}
