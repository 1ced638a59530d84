/*
 * Item prize limited to the person's class: it looks up ItemId in the item table and turns the
 * shop entry into an Item reward.
 */
using System.Xml;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.Utils.Common;
using uLink;

internal class PrizeItem : GamePrize
{
	private readonly int ItemId;

	private readonly int Count;

	private Reward r;

	public const string name = "PrizeItem";

	public override string Name => name;

	public PrizeItem(XmlNode node)
	{
		ItemId = XmlUtils.getInt(node, "ItemId", 0);
		Count = XmlUtils.getInt(node, "Count", -1);
	}

	public PrizeItem(BitStream stream)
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
		// A requireClass of 0 means any class. Otherwise, a person of another type gets null,
		// which GamePrize.GetRewards drops.
		if (itemById.requireClass != 0 && itemById.requireClass != p.Type)
		{
			return null;
		}
		System.DateTime now = System.DateTime.Now;
		// Promotions are checked with the same timestamp that is then passed to GetShopItem.
		sdc.CheckPromotion(now);
		ShopItem shopItem = itemById.GetShopItem(login, 1, now);
		// The reward is built on the first call that passes the class check and reused afterwards,
		// so its count and ids come from that first login's shop item.
		if (r == null)
		{
			r = new Reward(RewardType.Item, -1, (Count == -1) ? shopItem.Count : Count, shopItem.ItemId, shopItem.IconId);
		}
		return r;
	}
}
