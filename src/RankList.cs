/*
 * Writes a list of RankInfo entries to a uLink bit stream as a count followed by each entry, and
 * rebuilds the list from the same layout.
 */
using System;
using System.Collections.Generic;

using Assets.Scripts.CommonServerData;
using uLink;


class RankList
{
	public List<RankInfo> Ranks = new List<RankInfo>();

	public static void Serialize(uLink.BitStream stream, Object value, params object[] codecOptions)
	{
		RankList src = (RankList)value;
		// The count comes first, so two ranks take one count int plus six ints.
		stream.Write<int>(src.Ranks.Count);
		for (int i = 0; i < src.Ranks.Count; ++i)
		{
			RankInfo.Serialize(stream, src.Ranks[i], codecOptions);
		}

	}

	public static Object DeSerialize(uLink.BitStream stream, params object[] codecOptions)
	{
		RankList result = new RankList();
		int count = stream.Read<int>();
		for (int i = 0; i < count; ++i)
		{
			result.Ranks.Add(RankInfo.DeSerialize(stream, codecOptions) as RankInfo);
		}

		return result;
	}
}
