/*
 * Represents an ammo shop entry whose base data comes from a master Item and whose damage range,
 * type, rank and optional afterburn ticks come from its own XML node. FillShopItem sets the
 * per-login stock, selection, free and warning state before the base class adds promotion data.
 * ShopItemFirstInit publishes damage and bonus values as shop parameters once per cached ShopItem.
 */
using System;
using Assets.Scripts.CommonServerData.Entries;
using System.Xml;
using Assets.Scripts.Utils.Common;

namespace Assets.Scripts.CommonServerData.Entries
{
    class ItemAmmo : Item
    {
        public int MinDamage;
        public int MaxDamage;
        public DamageType damageType;


        public int Rank;
        public bool Explosive = false;

        public AfterBurnEffect afterBurnEffect = null;

        /// <summary>
        /// ShopItemFirstInit divides these damages by 100 for display, so the default 100 shows as
        /// 1.
        /// </summary>
        public ItemAmmo(XmlNode node, ItemGetById item_get)
            : base()
        {
            int masterId = XmlUtils.getInt(node, "ItemId", -1);
            Item master = item_get(masterId);

            MinDamage = XmlUtils.getInt(node, "MinDamage", 100);
            MaxDamage = XmlUtils.getInt(node, "MaxDamage", 100);
            damageType = EntryHelper.GetDamageType(XmlUtils.getString(node, "DamageType", string.Empty));
            Rank = XmlUtils.getInt(node, "rank", 0);
            Explosive = XmlUtils.GetBoolean(node, "Explosive", false);

            // Each Afterburn child adds one tick entry and adds its Count to the effect's total.
            // The effect is created on the first such child, and only a non-Fire type overwrites
            // its damage type, so the last non-Fire child wins.
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.Name == "Afterburn")
                {
                    AfterBurnDamage dmg = new AfterBurnDamage();
                    dmg.MinDamage = XmlUtils.getInt(childNode, "MinDamage", 0);
                    dmg.MaxDamage = XmlUtils.getInt(childNode, "MaxDamage", 0);
                    dmg.Count = XmlUtils.getInt(childNode, "Count", 1);
                    DamageType type = EntryHelper.GetDamageType( XmlUtils.getString(childNode, "DamageType", "Fire") );
                    if (afterBurnEffect == null)
                        afterBurnEffect = new AfterBurnEffect();
                    if (type != DamageType.Fire)
                        afterBurnEffect.damageType = type;
                    afterBurnEffect.afterBurnDamageList.Add(dmg);
                    afterBurnEffect.totalDmgCount += dmg.Count;
                }
            }
           
            fillBaseInfo(master);
        }

        /// <summary>
        /// Gives count rounds to the person of this ammo's required class, whereas OnBuyItem gives
        /// the shop Count to the current person.
        /// </summary>
        public override void TakeItem(LobbyLogin login, ItemGetById item_get, int count)
        {
            if (login != null)
            {
                LobbyPerson person = login.persons[requireClass];
                person.AddAmmo(ItemId, count);
            }
        }

        public override bool OnBuyItem(LobbyLogin login, ItemGetById item_get, string args)
        {
            if (login != null)
            {
                LobbyPerson person = login.Person;
                person.AddAmmo(ItemId, Count);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only rank 0 ammo can be free, either because both prices are at most zero or because
        /// premium logins get the first ammo free by remote config.
        /// </summary>
        public bool IsFree(LobbyLogin login)
        {
            return Rank == 0 &&
                (
                    (GoldPrice <= 0 && DiamondPrice <= 0) ||
                    (RemoteXmlConfig.PremiumFreeFirstAmmo && login != null && login.HavePremium)
                );
        }

        public override void FillShopItem(LobbyLogin login, int limit, DateTime now)
        {
            LobbyPerson person = login.Person;

            // Free ammo reports zero stock and is flagged unlimited instead.
            ShopItem.AvailableCount = IsFree(login) ? 0 : person.GetAmmoCount(ItemId);

            ShopItem.IsTaken = ItemId == person.selectedAmmoId;

            ShopItem.IsUnlimited = IsFree(login);
            ShopItem.IsUnbuyable = Rank == 5;
            ShopItem.IsPremiumFree = Rank == 0 && RemoteXmlConfig.PremiumFreeFirstAmmo;

            ShopItem.FreeAmmoTime = Rank != 0 ? -1 : person.getFreeAmmoTime();

            ShopItem.Sign = SignType.None;
            // A question sign warns when the selected, limited ammo is below limit packs: with
            // limit 3 and Count 10, that means fewer than 30 rounds. The base call runs after
            // this, so a promotion's percent sign replaces it.
            if (ShopItem.IsTaken && !ShopItem.IsUnlimited && ShopItem.AvailableCount < limit * Count)
                ShopItem.Sign = SignType.Question;


            base.FillShopItem(login, limit, now);
        }

        public override void ShopItemFirstInit()
        {
            // MinDamage 150 becomes "1.5". Afterburn entries are numbered from 1, as
            // AfterburnMinDamage1 and so on.
            ShopItem.Parameters["MinDamage"] = (((float)MinDamage) / 100).ToString();
            ShopItem.Parameters["MaxDamage"] = (((float)MaxDamage) / 100).ToString();

            if (afterBurnEffect != null && afterBurnEffect.afterBurnDamageList.Count>0)
            {
                for (int i=0;i<afterBurnEffect.afterBurnDamageList.Count;i++)
                {
                    String idx = (i+1).ToString();
                    ShopItem.Parameters["AfterburnMinDamage"+idx] = (((float)afterBurnEffect.afterBurnDamageList[i].MinDamage) / 100).ToString();
                    ShopItem.Parameters["AfterburnMaxDamage"+idx] = (((float)afterBurnEffect.afterBurnDamageList[i].MaxDamage) / 100).ToString();
                    ShopItem.Parameters["AfterburnCount"+idx] = afterBurnEffect.afterBurnDamageList[i].Count.ToString();
                }
            }

            AddBonusesToParameters();

            base.ShopItemFirstInit();
        }
    }
}
