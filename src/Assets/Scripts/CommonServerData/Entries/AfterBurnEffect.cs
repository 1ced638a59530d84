/*
 * Keeps afterburn damage ranges in order, each covering Count consecutive indices, and finds the
 * range that a given index falls into.
 */
using System.Collections.Generic;

namespace Assets.Scripts.CommonServerData.Entries
{
	class AfterBurnEffect
	{
		public int totalDmgCount = 0;
		public List<AfterBurnDamage> afterBurnDamageList = new List<AfterBurnDamage>();
		public DamageType damageType = DamageType.Fire;

		public AfterBurnEffect()
		{
		}
		
		internal AfterBurnDamage GetAfterBurnDamage(int idx)
		{
			if(afterBurnDamageList == null)
			{
				return null;
			}
			// Walks the cumulative counts: with counts 2 and 3, index 3 skips the first range (idx
			// becomes 1) and returns the second, while index 5 or more returns null.
			for (int i = 0; i < afterBurnDamageList.Count; ++i)
			{
				AfterBurnDamage tAfterBurnDamage = afterBurnDamageList[i];
				if (tAfterBurnDamage.Count > idx)
					return tAfterBurnDamage;
				idx -= tAfterBurnDamage.Count;
			}
			return null;
		}
	}
}
