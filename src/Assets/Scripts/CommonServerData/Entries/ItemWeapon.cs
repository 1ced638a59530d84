/*
 * Represents a weapon shop entry that reads its firing stats from its own node and its base data
 * from a master Item.
 */
using System.Xml;
using Assets.Scripts.Utils.Common;


namespace Assets.Scripts.CommonServerData.Entries
{
    internal class ItemWeapon : Item
    {
        public int MagazineCapacity;
        public int RateOfFire;
        public int ReloadTime;
        public int Cooldown;

        public ItemWeapon(XmlNode node, ItemGetById item_get)
        {
            int id = XmlUtils.getInt(node, "ItemId", -1);
            Item baseItem = item_get(id);
            // Missing attributes default to a magazine of 1, rate 1000, reload 2500 and no
            // cooldown.
            this.MagazineCapacity = XmlUtils.getInt(node, "MagazineCapacity", 1);
            this.RateOfFire = XmlUtils.getInt(node, "RateOfFire", 1000);
            this.ReloadTime = XmlUtils.getInt(node, "ReloadTime", 2500);
            this.Cooldown = XmlUtils.getInt(node, "Cooldown", 0);
            fillBaseInfo(baseItem);
        }
    }
}
