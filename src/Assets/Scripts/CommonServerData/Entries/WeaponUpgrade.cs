/*
 * Shop item for one weapon upgrade level. It takes its base info from the item named by ItemId and
 * adds the level and the skill id needed for it. Buying adds the level to the person's owned
 * weapons once their skill id is high enough. Taking the item equips that level only if it is
 * owned.
 */
namespace Assets.Scripts.CommonServerData.Entries
{
using Assets.Scripts.Utils.Common;
using System;
using System.Xml;
using System.Xml.Serialization;

    class WeaponUpgrade : Item
    {
        public int Level;
        public int RequiredSkillId;

        public WeaponUpgrade(XmlNode node, ItemGetById item_get)
        {
            int tmpInt = XmlUtils.getInt(node, "ItemId", -1);
            Item item = item_get(tmpInt);

            Level = XmlUtils.getInt(node, "Level", -1);
            RequiredSkillId = XmlUtils.getInt(node, "RequiredSkillId", -1);

            fillBaseInfo(item);
        }

        public override void TakeItem(LobbyLogin login, ItemGetById item_get, int count)
        {
            if (login != null)
            {
                LobbyPerson person = login.Person;

                // Equipping a level that is not owned does nothing.
                if (person.HaveWeapon(Level))
                {
                    person.WeaponUpgrade = Level;
                }
            }
        }

        public override bool OnBuyItem(LobbyLogin login, ItemGetById item_get, string args)
        {
            if (login != null)
            {
                LobbyPerson person = login.Person;

                if (person.SkillId >= RequiredSkillId)
                {
                    person.AddWeapon(Level);
                    return true;
                }
            }
            return false;
        }

        public override void FillShopItem(LobbyLogin login, int limit, DateTime now)
        {
            LobbyPerson person = login.Person;

            if (RequiredSkillId <= person.SkillId)
            {
                ShopItem.Available = true;
            }
            else
            {
                ShopItem.Available = false;
            }

            // IsTaken marks the level currently equipped, and AvailableCount is 1 once the level
            // is owned; the base FillShopItem runs after these fields are set.
            ShopItem.IsTaken = (login.Person.WeaponUpgrade == Level);
            ShopItem.AvailableCount = login.Person.HaveWeapon(Level) ? 1 : 0;
            ShopItem.Sign = SignType.None;
            ShopItem.Upgrade = Level;
            base.FillShopItem(login, limit, now);
        }

        public override bool CanBuyItem(ServerDataCollections database, LobbyLogin login, string args, out Errors err)
        {
            LobbyPerson person = login.Person;

            // Both failures, too low a skill id and an already owned level, report NotEnoughRank.
            if (RequiredSkillId <= person.SkillId && !person.HaveWeapon(Level))
            {
                err = Errors.Success;
                return true;
            }
            else
            {
                err = Errors.NotEnoughRank;
                return false;
            }
        }
    }
}
