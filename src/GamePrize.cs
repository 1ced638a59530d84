/*
 * Builds prize objects from XML child elements by element name, turns them into Reward and
 * ShopItem lists for a login and person, and sends them over a uLink BitStream as a name tag
 * followed by each subclass's own fields. GetGamePrizeGenerator and DeSerialize must accept the
 * same five tags, and each tag must equal the Name its subclass returns, or a written prize cannot
 * be read back.
 */
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.Utils.Common;
using uLink;

internal abstract class GamePrize
{
	private XmlNode node;

	public abstract string Name { get; }

	protected GamePrize()
	{
	}

	/// <summary>
	/// Any element name outside the five tags returns null, so text nodes, comments and unknown
	/// elements produce no prize.
	/// </summary>
	public static GamePrize GetGamePrizeGenerator(XmlNode node)
	{
		switch (node.Name)
		{
		case "PrizeGold":
			return new PrizeGold(node);
		case "PrizeEmeralds":
			return new PrizeEmeralds(node);
		case "PrizeRandomItem":
			return new PrizeRandomItem(node);
		case "PrizeItem":
			return new PrizeItem(node);
		case "PrizeEmpty":
			return new PrizeEmpty(node);
		default:
			return null;
		}
	}

	public static List<GamePrize> GetGamePrizeList(XmlNode node)
	{
		List<GamePrize> list = new List<GamePrize>();
		foreach (XmlNode childNode in node.ChildNodes)
		{
			GamePrize gamePrizeGenerator = GetGamePrizeGenerator(childNode);
			if (gamePrizeGenerator != null)
			{
				list.Add(gamePrizeGenerator);
			}
		}
		return list;
	}

	public abstract Reward GetReward(ServerDataCollections sdc, LobbyLogin login, LobbyPerson person);

	/// <summary>
	/// The tag goes first so DeSerialize can choose the subclass before that subclass reads its
	/// fields in the order its Serialize wrote them.
	/// </summary>
	public static void Serialize(BitStream stream, GamePrize prize)
	{
		stream.Write(prize.Name);
		prize.Serialize(stream);
	}

	public abstract void Serialize(BitStream stream);

	public static GamePrize DeSerialize(BitStream stream)
	{
		string text = stream.Read<string>();
		switch (text)
		{
		case "PrizeGold":
			return new PrizeGold(stream);
		case "PrizeEmeralds":
			return new PrizeEmeralds(stream);
		case "PrizeRandomItem":
			return new PrizeRandomItem(stream);
		case "PrizeItem":
			return new PrizeItem(stream);
		case "PrizeEmpty":
			return new PrizeEmpty(stream);
		default:
			return null;
		}
	}

	/// <summary>
	/// A prize whose GetReward returns null is dropped, so the result can be shorter than the
	/// input. A PrizeItem for another class is one such case.
	/// </summary>
	public static List<Reward> GetRewards(List<GamePrize> prizes, ServerDataCollections sdc, LobbyLogin login, LobbyPerson person)
	{
		List<Reward> list = new List<Reward>();
		foreach (GamePrize prize in prizes)
		{
			Reward reward = prize.GetReward(sdc, login, person);
			if (reward != null)
			{
				list.Add(reward);
			}
		}
		return list;
	}

	public static List<ShopItem> GetShopItems(List<GamePrize> prizes, LobbyLogin login, LobbyPerson person, ServerDataCollections sdc)
	{
		List<Reward> rewards = GetRewards(prizes, sdc, login, person);
		List<ShopItem> list = new List<ShopItem>(rewards.Count);
		foreach (Reward item in rewards)
		{
			ShopItem shopItem = item.GetShopItem(sdc, login);
			if (shopItem != null)
			{
				list.Add(shopItem);
			}
		}
		return list;
	}
}
