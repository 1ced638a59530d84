/*
 * Builds one achievement definition from an XML node, reading each attribute through XmlUtils with
 * a default for any missing value and collecting its Reward child nodes into rewards.
 */
using System.Collections.Generic;
using System;
using Assets.Scripts.Utils.Common;
using System.Xml;

namespace Assets.Scripts.CommonServerData.Entries
{
    class Achievement
    {
        public int Id;

        public int IconId;
        public AchievementType Type;
        public int XPReward;
        public int Count;
        public int Time;
        public int Value;

		/// <summary>
		/// Stays -1 for achievements that are not cyclic; only a cyclic node sets it, and it
		/// defaults to 1 when CycleId is absent.
		/// </summary>
		public int CycleId = -1;
		
        public PersonType requireClass;

		public bool bCyclic;

        public bool bPublic;

        public List<Reward> rewards = new List<Reward>();


        public Achievement(XmlNode node)
        {
            Id = XmlUtils.getInt(node, "Id", -1);
            IconId = XmlUtils.getInt(node, "IconId", -1);
            // The type text is lowercased before the lookup, unlike RequireClass below, which is
            // passed on as read.
            Type = EntryHelper.GetAchType(XmlUtils.getString(node, "Type", string.Empty).ToLower());
            XPReward = XmlUtils.getInt(node, "XPReward", 0);
            Count = XmlUtils.getInt(node, "Count", 1);
            Time = XmlUtils.getInt(node, "Time", 0);
            Value = XmlUtils.getInt(node, "Value", 1);
            bPublic = XmlUtils.GetBoolean(node, "Public", false);
            requireClass = EntryHelper.GetPersonType(XmlUtils.getString(node, "RequireClass", string.Empty));
			bCyclic = XmlUtils.GetBoolean(node, "Cyclic", false);
			if(bCyclic)
			{
				CycleId = XmlUtils.getInt(node, "CycleId", 1);
			}
            // Only direct children named exactly Reward are read; every other child node is
            // ignored.
            foreach (XmlNode childNode in node.ChildNodes)
                if (childNode.Name == "Reward") rewards.Add(new Reward(childNode));
        }
    }
}
