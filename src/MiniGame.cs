/*
 * Runs a prize draw from groups read out of Group elements. A hit number picks a group by weighted
 * chance, the group picks a prize, and the reward is credited to the login through AddGameBonus.
 */
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.Utils.Common;
using uLink;
using UnityEngine;

internal class MiniGame
{
	private ServerDataCollections serverDataCollection;

	private List<PrizeGroup> groups = new List<PrizeGroup>();

	public MiniGame(ServerDataCollections sdc, XmlNode parent)
	{
		serverDataCollection = sdc;
		foreach (XmlNode childNode in parent.ChildNodes)
		{
			if (childNode.Name == "Group")
			{
				PrizeGroup item = new PrizeGroup(childNode);
				groups.Add(item);
			}
		}
	}

	/// <summary>
	/// Weighted pick using each group's weight at index hitNum; a hitNum of 9 or more yields null.
	/// Example with weights 5, 3, 2: rolls 5-9 pick the first group, 2-4 the second and 0-1 the
	/// third.
	/// </summary>
	private PrizeGroup GetPrizeGroup(int hitNum)
	{
		if (hitNum >= 9)
		{
			return null;
		}
		int num = 0;
		foreach (PrizeGroup group in groups)
		{
			num += group.hitChances[hitNum];
		}
		int num2 = Random.Range(0, num);
		foreach (PrizeGroup group2 in groups)
		{
			num -= group2.hitChances[hitNum];
			if (num2 >= num)
			{
				return group2;
			}
		}
		return groups[0];
	}

	public Reward Hit(ServerDataCollections sdc, LobbyLogin login, int hitNum)
	{
		PrizeGroup prizeGroup = GetPrizeGroup(hitNum);
		if (prizeGroup == null)
		{
			return null;
		}
		Reward reward = prizeGroup.GetReward(sdc, login);
		if (reward == null)
		{
			return null;
		}
		// Credits the reward through the ServerDataCollections stored at construction, not through
		// the sdc argument.
		serverDataCollection.AddGameBonus(login, reward, GetCurrencySource.SlotsMiniGame);
		return reward;
	}
}
