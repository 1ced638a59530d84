/*
 * Describes damage applied in counted slots: each BirnDamage covers Count consecutive slots,
 * BirnDamageList keeps entries in order with their slot total, and TargetBonus records a stat
 * change with a duration and a chance.
 */
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.Utils.Common;

namespace Assets.Scripts.CommonServerData.Entries
{
    class BirnDamage
    {
        public int Damage;
        public int Count;
        public DamageType damageType;
        public bool Explosive = false;
    }

    class BirnDamageList
    {
        public int totalDmgCount = 0;
        public System.Collections.Generic.List<BirnDamage> birnDamageList = new System.Collections.Generic.List<BirnDamage>();
        /// <summary>
        /// Walks the entries, subtracting each Count until idx falls inside one. With Counts 2 and
        /// 3, idx 3 skips the first (idx becomes 1) and returns the second, while idx 5 or more
        /// returns null.
        /// </summary>
        internal BirnDamage GetBirnDamage(int idx)
        {
            if (birnDamageList == null)
                return null;
            for (int i = 0; i < birnDamageList.Count; ++i)
            {
                BirnDamage cur = birnDamageList[i];
                if(cur.Count>idx)
                    return cur;
                idx -= cur.Count;
            }
            return null;
        }
        internal void Add(BirnDamage dmg)
        {
            birnDamageList.Add(dmg);
            totalDmgCount += dmg.Count;
        }
    }

    class TargetBonus
    {
        public int value;
        public Stats stat;

        public float duration;
        public int chance;
    }
}
