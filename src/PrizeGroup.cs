/*
 * A weighted group within a mini game. Its Chances attribute is read as one weight per hit number,
 * and its child elements become prizes through GamePrize's factory.
 */
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.Utils.Common;
using UnityEngine;

internal class PrizeGroup
{
	public readonly int[] hitChances;

	public readonly List<GamePrize> prizes = new List<GamePrize>();

	public PrizeGroup(XmlNode parent)
	{
		string @string = XmlUtils.getString(parent, "Chances", string.Empty);
		hitChances = XmlUtils.ConvertToList(@string).ToArray();
		foreach (XmlNode childNode in parent.ChildNodes)
		{
			GamePrize miniGamePrize = GetMiniGamePrize(childNode);
			if (miniGamePrize != null)
			{
				prizes.Add(miniGamePrize);
			}
		}
	}

	private GamePrize GetMiniGamePrize(XmlNode node)
	{
		return GamePrize.GetGamePrizeGenerator(node);
	}

	internal Reward GetReward(ServerDataCollections sdc, LobbyLogin login)
	{
		// Picks uniformly among the prizes; the integer Random.Range excludes the upper bound, so
		// the group needs at least one prize.
		int index = Random.Range(0, prizes.Count);
		return prizes[index].GetReward(sdc, login, login.Person);
	}
}
