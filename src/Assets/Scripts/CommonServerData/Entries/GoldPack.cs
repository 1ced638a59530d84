using System;
using System.Xml;
using Assets.Scripts.Utils.Common;

namespace Assets.Scripts.CommonServerData.Entries
{
	/// <summary>
	/// Пачки с золотом
	/// </summary>
	class GoldPack : CurrencyItem
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public GoldPack() {
			// Gold packs are stored under the Gold currency type.
			CurrencyType = CommonServerData.Entries.CurrencyType.Gold;
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		public GoldPack(XmlNode node, Item.ItemGetById item_get) {
			// The pack is filled from the item looked up by ItemId. A missing ItemId passes -1 to
			// item_get.
			int itemId = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "ItemId", -1);
			Item item = item_get(itemId);
			PointId = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "PointId", -1);
			fillBaseInfo(item);
		}
		
		/// <summary>
		/// Получении полной информации
		/// </summary>
		public override void FillShopItem(LobbyLogin login, int limit, DateTime now) {
			// AvailableCount is set before the base fill, so the player's current gold balance is
			// sent with the shop item.
			ShopItem.AvailableCount = login.Gold;
			base.FillShopItem(login, limit, now);
		}

		/// <summary>
		/// Получение предмета
		/// </summary>
		public override void TakeItem(LobbyLogin login, Item.ItemGetById item_get, int count) {
		}

		/// <summary>
		/// Может ли данный предмет купить предложенный юзер (могут быть и спец условия)
		/// </summary>
		public override bool OnBuyItem(LobbyLogin login, Item.ItemGetById item_get, string args) {
			// Always refuses, so a gold pack can never be bought through this path.
			return false;
		}
	}
}
