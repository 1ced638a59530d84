/*
 * Holds one skill level read from XML, with its rank, stars, experience and reward multipliers,
 * plus a per-stat bonus table keyed by the integer value of Stats. Bonuses add up: AddBonus sums
 * into the table, and UpdateBonus folds another skill's whole table into this one.
 */
namespace Assets.Scripts.CommonServerData.Entries
{
using Assets.Scripts.Utils.Common;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

    class Skill
    {
        public int Id;

        public int NextSkillId;

        public int Rank;

        public int StarsCount;

        public int ExpForNextLevel;

        public int XP_Reward;

        public float GoldRewardKoeff;

        public float DiamondRewardKoeff;

        private Dictionary<int, int> Bonuses = new Dictionary<int, int>();

        public Skill(XmlNode node)
        {
            Id = XmlUtils.getInt(node, "Id", -1);
            NextSkillId = XmlUtils.getInt(node, "NextSkillId", -1);
            Rank = XmlUtils.getInt(node, "Rank", 0);
            StarsCount = XmlUtils.getInt(node, "StarsCount", 0);
            // Defaults when a value is absent: 500 experience to the next level, an XP reward of
            // 1, a gold multiplier of 1.0 and a diamond multiplier of 0.1.
            ExpForNextLevel = XmlUtils.getInt(node, "ExpForNextLevel", 500);
            XP_Reward = XmlUtils.getInt(node, "XP_Reward", 1);
            GoldRewardKoeff = XmlUtils.getFloat(node, "GoldRewardKoeff", 1.0f);
            DiamondRewardKoeff = XmlUtils.getFloat(node, "DiamondRewardKoeff", 0.1f);
        }

        /// <summary>
        /// Adding 5 and then 3 for the same stat leaves 8 in the table.
        /// </summary>
        internal void AddBonus(Stats stat, int value)
        {
            if (Bonuses.ContainsKey((int)stat))
            {
                Bonuses[(int)stat] += value;
            }
            else
            {
                Bonuses[(int)stat]  = value;
            }
        }

        /// <summary>
        /// Merges by addition, so calling it twice with the same skill counts that skill's bonuses
        /// twice.
        /// </summary>
        internal void UpdateBonus(Skill skill)
        {
            foreach (KeyValuePair<int, int> bonus in skill.Bonuses)
            {
                AddBonus((Stats)bonus.Key, bonus.Value);
            }
        }

        internal int GetBonusValue(Stats stat)
        {
            if (Bonuses.ContainsKey((int)stat))
            {
                return Bonuses[(int)stat];
            }

            return 0;
        }
    }
}
