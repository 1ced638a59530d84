/*
 * Picks one random shop item whose gold price lies within GoldMin..GoldMax, both ends included,
 * from shop filters 0 through 5.
 */
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.Utils.Common;
using uLink;

internal class PrizeRandomItem : GamePrize
{
	private readonly int GoldMin;

	private readonly int GoldMax;

	public const string name = "PrizeRandomItem";

	public override string Name => name;

	public PrizeRandomItem(XmlNode node)
	{
		GoldMin = XmlUtils.getInt(node, "GoldMin", 0);
		GoldMax = XmlUtils.getInt(node, "GoldMax", 0);
	}

	public PrizeRandomItem(BitStream stream)
	{
		GoldMin = stream.Read<int>();
		GoldMax = stream.Read<int>();
	}

	public override void Serialize(BitStream stream)
	{
		stream.Write(GoldMin);
		stream.Write(GoldMax);
	}

	public override Reward GetReward(ServerDataCollections sdc, LobbyLogin login, LobbyPerson p)
	{
		List<ShopItem> list = new List<ShopItem>();
		for (int i = 0; i <= 5; i++)
		{
			// Items are not deduplicated, so an item returned by two filters is twice as likely to
			// be chosen.
			list.AddRange(sdc.GetShopItemsByFilterId(i, string.Empty, string.Empty, login));
		}
		// With GoldMin 100 and GoldMax 500, prices 100 and 500 stay and 501 is removed. The 0/0
		// defaults keep only items priced 0.
		list.RemoveAll((ShopItem x) => x.GoldPrice < GoldMin || x.GoldPrice > GoldMax);
		if (list.Count == 0)
		{
			// Null when nothing is in range, and GamePrize.GetRewards skips it.
			return null;
		}
		int index = UnityEngine.Random.Range(0, list.Count);
		ShopItem shopItem = list[index];
		return new Reward(RewardType.Item, -1, shopItem.Count, shopItem.ItemId, shopItem.IconId);
	}
}
