using System;
using System.Xml;
using Assets.Scripts.Utils.Common;

namespace Assets.Scripts.CommonServerData.Entries
{
	/// <summary>
	/// Пачки с алмазами
	/// </summary>
	class DiamondPack : CurrencyItem
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public DiamondPack() {
			// Diamond packs are stored under the Emerald currency type.
			CurrencyType = CommonServerData.Entries.CurrencyType.Emerald;
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		public DiamondPack(XmlNode node, Item.ItemGetById item_get) {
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
			// AvailableCount is set before the base fill, so the player's current diamond balance
			// is sent with the shop item.
			ShopItem.AvailableCount = login.Diamonds;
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
			// Always refuses, so a diamond pack can never be bought through this path.
			return false;
		}
	}
}
