/*
 * Emerald prize with a fixed count, taken from the Count attribute (default 0) or read from the
 * stream.
 */
using System.Xml;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.Utils.Common;
using uLink;

internal class PrizeEmeralds : GamePrize
{
	private readonly int Count;

	private Reward r;

	public const string name = "PrizeEmeralds";

	public override string Name => name;

	public PrizeEmeralds(XmlNode node)
	{
		Count = XmlUtils.getInt(node, "Count", 0);
	}

	public PrizeEmeralds(BitStream stream)
	{
		Count = stream.Read<int>();
	}

	public override void Serialize(BitStream stream)
	{
		stream.Write(Count);
	}

	/// <summary>
	/// Builds the Reward once and returns that same object on every later call, whatever login or
	/// person is passed.
	/// </summary>
	public override Reward GetReward(ServerDataCollections sdc, LobbyLogin login, LobbyPerson p)
	{
		if (r == null)
		{
			r = new Reward(RewardType.Diamonds, -1, Count, 213, 213);
		}
		return r;
	}
}
