/*
 * Pairs an upgrade level with the skill id required for it, both read from the XML node with 0
 * when absent.
 */
namespace Assets.Scripts.CommonServerData.Entries
{
using Assets.Scripts.Utils.Common;
using System.Xml;
using System.Xml.Serialization;

    class WeaponJumpUpgrade
    {
        public int UpgradeLevel;

        public int RequiredSkillId;

        public WeaponJumpUpgrade(XmlNode node)
        {
            UpgradeLevel = XmlUtils.getInt(node, "UpgradeLevel", 0);
            RequiredSkillId = XmlUtils.getInt(node, "RequiredSkillId", 0);
        }
    }
}
