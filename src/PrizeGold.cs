/*
 * Gold prize with a fixed count, taken from the Count attribute (default 0) or read from the
 * stream.
 */
using System.Xml;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.Utils.Common;
using uLink;

internal class PrizeGold : GamePrize
{
	private readonly int Count;

	private Reward r;

	public const string name = "PrizeGold";

	public override string Name => name;

	public PrizeGold(XmlNode node)
	{
		Count = XmlUtils.getInt(node, "Count", 0);
	}

	public PrizeGold(BitStream stream)
	{
		Count = stream.Read<int>();
	}

	public override void Serialize(BitStream stream)
	{
		stream.Write(Count);
	}

	/// <summary>
	/// The Reward is created on the first call and that same object is returned afterwards for any
	/// login.
	/// </summary>
	public override Reward GetReward(ServerDataCollections sdc, LobbyLogin login, LobbyPerson p)
	{
		if (r == null)
		{
			r = new Reward(RewardType.Gold, -1, Count, 203, 203);
		}
		return r;
	}
}
