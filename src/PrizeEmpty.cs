/*
 * A prize whose reward has type Empty but still carries the id, icon and count of the item found
 * by ItemId.
 */
using System.Xml;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.Utils.Common;
using uLink;

internal class PrizeEmpty : GamePrize
{
	private readonly int ItemId;

	private readonly int Count;

	public const string name = "PrizeEmpty";

	public override string Name => name;

	public PrizeEmpty(XmlNode node)
	{
		ItemId = XmlUtils.getInt(node, "ItemId", 0);
		Count = XmlUtils.getInt(node, "Count", -1);
	}

	public PrizeEmpty(BitStream stream)
	{
		ItemId = stream.Read<int>();
		Count = stream.Read<int>();
	}

	public override void Serialize(BitStream stream)
	{
		stream.Write(ItemId);
		stream.Write(Count);
	}

	public override Reward GetReward(ServerDataCollections sdc, LobbyLogin login, LobbyPerson p)
	{
		Item itemById = sdc.GetItemById(ItemId);
		ShopItem shopItem = itemById.GetShopItem(login, 1, System.DateTime.Now);
		// A Count of -1, the XML default, means the shop item's own count is used. A new Reward is
		// built on every call.
		return new Reward(RewardType.Empty, -1, (Count == -1) ? shopItem.Count : Count, shopItem.ItemId, shopItem.IconId);
	}
}
