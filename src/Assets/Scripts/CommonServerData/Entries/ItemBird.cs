/*
 * Describes a bird-type shop item. The constructor reads radius, cooldown, series and angle
 * settings from XML attributes and collects child elements into a death damage, a list of bird
 * damages, an afterburn effect and an optional target bonus. Combat code asks GetDamage for the
 * damage of a numbered hit, or of the death hit with -1, and asks GetTotalDamageCount for the list
 * total. TakeItem and OnBuyItem grant birds by rank to a person. FillShopItem and
 * ShopItemFirstInit copy per-player state and fixed parameters into ShopItem before calling the
 * base class.
 */
namespace Assets.Scripts.CommonServerData.Entries
{
    using System.Xml;
    using Assets.Scripts.Utils.Common;
    using System;

    internal class ItemBird : Item
    {
        /// <summary>
        /// Created lazily on the first BirdDamage child, so it stays null for items without one.
        /// GetDamage, GetTotalDamageCount and ShopItemFirstInit all test it for null before use.
        /// </summary>
        private BirnDamageList birnDamageList;
        /// <summary>
        /// Also created lazily, by the first Afterburn child; each later Afterburn entry is
        /// appended to the same effect.
        /// </summary>
        public AfterBurnEffect afterBurnEffect;
        public int Angle;
        /// <summary>
        /// Set from a DeathDamage child, and with several such children the last one wins.
        /// GetDamage returns it when asked for number -1.
        /// </summary>
        private BirnDamage DeathDamage;
        public int InfectRadius;
        public int Radius;
        public int Rank;
        public int Cooldown;
        /// <summary>
        /// The constructor replaces this initializer by reading seriesCount, which also defaults to
        /// 1.
        /// </summary>
        public int SeriesCount = 1;
        public int SeriesCooldown;
        public TargetBonus targetBonus;

        public ItemBird(XmlNode node, Item.ItemGetById item_get)
        {
            // The base item is looked up by id through the supplied delegate and handed to
            // fillBaseInfo once all child elements are parsed.
            int item_id = XmlUtils.getInt(node, "ItemId", -1);
            Item item = item_get(item_id);
            this.Radius = XmlUtils.getInt(node, "Radius", 0);
            // Falls back to the Radius parsed just above, so Radius must be read first. With
            // Radius 300 and no InfectRadius attribute, both values are 300.
            this.InfectRadius = XmlUtils.getInt(node, "InfectRadius", this.Radius);
            this.Rank = XmlUtils.getInt(node, "rank", 0);
            this.Cooldown = XmlUtils.getInt(node, "Cooldown", 0);
            this.SeriesCount = XmlUtils.getInt(node, "seriesCount", 1);
            this.SeriesCooldown = XmlUtils.getInt(node, "seriesCooldown", 0);
            this.Angle = XmlUtils.getInt(node, "Angle", 0);
            // Children are matched by element name and unknown names are ignored. Repeated
            // elements either accumulate or overwrite, as described on each branch.
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.Name == "DeathDamage")
                {
                    BirnDamage damage = new BirnDamage();
                    damage.Damage = XmlUtils.getInt(childNode, "Damage", 0);
                    // Count defaults to 1 when the attribute is absent, as it does for the other
                    // damage kinds.
                    damage.Count = XmlUtils.getInt(childNode, "Count", 1);
                    damage.damageType = EntryHelper.GetDamageType(XmlUtils.getString(childNode, "DamageType", string.Empty));
                    damage.Explosive = XmlUtils.GetBoolean(childNode, "Explosive", false);
                    this.DeathDamage = damage;
                }
                if (childNode.Name == "BirdDamage")
                {
                    BirnDamage damage2 = new BirnDamage();
                    damage2.Damage = XmlUtils.getInt(childNode, "Damage", 0);
                    damage2.Count = XmlUtils.getInt(childNode, "Count", 1);
                    damage2.damageType = EntryHelper.GetDamageType(XmlUtils.getString(childNode, "DamageType", string.Empty));
                    damage2.Explosive = XmlUtils.GetBoolean(childNode, "Explosive", false);
                    if (this.birnDamageList == null)
                    {
                        this.birnDamageList = new BirnDamageList();
                    }
                    this.birnDamageList.Add(damage2);
                    continue;
                }
                if (childNode.Name == "Afterburn")
                {
                    AfterBurnDamage damage3 = new AfterBurnDamage();
                    damage3.MinDamage = XmlUtils.getInt(childNode, "MinDamage", 0);
                    damage3.MaxDamage = XmlUtils.getInt(childNode, "MaxDamage", 0);
                    damage3.Count = XmlUtils.getInt(childNode, "Count", 1);
                    // The type defaults to Fire when no DamageType attribute is given.
                    DamageType damageType = EntryHelper.GetDamageType(XmlUtils.getString(childNode, "DamageType", "Fire"));
                    if (this.afterBurnEffect == null)
                    {
                        this.afterBurnEffect = new AfterBurnEffect();
                    }
                    // Only a non-Fire type is written. Once one Afterburn entry sets another type,
                    // later Fire entries do not switch the shared effect back, and an effect whose
                    // entries are all Fire keeps its own default type.
                    if (damageType != DamageType.Fire)
                    {
                        this.afterBurnEffect.damageType = damageType;
                    }
                    this.afterBurnEffect.afterBurnDamageList.Add(damage3);
                    // Keeps a running sum of hit counts across entries, so entries with Count 3
                    // and Count 2 give totalDmgCount 5.
                    this.afterBurnEffect.totalDmgCount += damage3.Count;
                    continue;
                }
                if (childNode.Name == "TargetBonus")
                {
                    TargetBonus bonus = new TargetBonus();
                    bonus.value = XmlUtils.getInt(childNode, "Value", 1);
                    bonus.chance = XmlUtils.getInt(childNode, "Chance", 100);
                    // The value is divided by 1000 before it is stored, so the default 2000
                    // becomes 2.0 and 500 becomes 0.5.
                    bonus.duration = ((float)XmlUtils.getInt(childNode, "Duration", 0x7d0)) / 1000f;
                    bonus.stat = EntryHelper.GetBonus(XmlUtils.getString(childNode, "stat", string.Empty));
                    // A bonus whose stat resolves to Stats.None is discarded. Among valid
                    // TargetBonus children, the last one wins.
                    if (bonus.stat != Stats.None)
                    {
                        this.targetBonus = bonus;
                    }
                }
            }
            base.fillBaseInfo(item);
        }

        internal int GetDamage(int damageNum, out DamageType damageType, out bool explosive)
        {
            // These defaults go back to the caller, together with a result of 0, whenever no
            // matching damage entry exists.
            damageType = DamageType.Projectile;
            explosive = false;
            // -1 is reserved for the death hit; every other number is looked up in the bird damage
            // list.
            if (damageNum == -1)
            {
                if (this.DeathDamage == null)
                {
                    return 0;
                }
                BirnDamage deathDamage = this.DeathDamage;
                damageType = deathDamage.damageType;
                explosive = deathDamage.Explosive;
                return deathDamage.Damage;
            }
            if (this.birnDamageList == null)
            {
                return 0;
            }
            // A null result means the list has no entry for this number, and that is reported as
            // zero damage.
            BirnDamage birnDamage = this.birnDamageList.GetBirnDamage(damageNum);
            if (birnDamage == null)
            {
                return 0;
            }
            damageType = birnDamage.damageType;
            explosive = birnDamage.Explosive;
            return birnDamage.Damage;
        }

        internal int GetTotalDamageCount()
        {
            // Items without any BirdDamage children report 0.
            if (this.birnDamageList != null)
            {
                return this.birnDamageList.totalDmgCount;
            }
            return 0;
        }

        public override void TakeItem(LobbyLogin login, Item.ItemGetById item_get, int count)
        {
            if (login != null)
            {
                // Birds are credited to the person of the class this item requires, and a null
                // login grants nothing.
                LobbyPerson person = login.persons[base.requireClass];
                person.AddBirds(this.Rank, count);
            }
        }

        public override bool OnBuyItem(LobbyLogin login, Item.ItemGetById item_get, string args)
        {
            if (login == null)
            {
                return false;
            }
            // Unlike TakeItem, the purchase goes to login.Person and grants base.Count birds of
            // this rank once.
            LobbyPerson person = login.Person;
            person.AddBirds(this.Rank, base.Count);
            return true;
        }

        public override void FillShopItem(LobbyLogin login, int limit, DateTime now)
        {
            LobbyPerson person = login.Person;
            base.ShopItem.AvailableCount = person.GetBirdCount(this.Rank);
            // Rank 4 birds are listed but cannot be bought.
            base.ShopItem.IsUnbuyable = this.Rank == 4;
            base.ShopItem.IsTaken = this.Rank == person.selectedBirdsRank;
            // Only rank 0 reports a free bird time; every other rank sends -1.
            base.ShopItem.FreeAmmoTime = (this.Rank != 0) ? -1 : person.getFreeBirdTime();
            base.ShopItem.Sign = SignType.None;
            // The question sign marks a selected rank whose stock is below limit times the pack
            // size. With limit 3 and Count 10, it appears below 30 birds.
            if (base.ShopItem.IsTaken && (base.ShopItem.AvailableCount < (limit * base.Count)))
            {
                base.ShopItem.Sign = SignType.Question;
            }
            base.FillShopItem(login, limit, now);
        }

        public override void ShopItemFirstInit()
        {
            base.ShopItem.Parameters["Radius"] = this.Radius.ToString();
            base.ShopItem.Parameters["InfectRadius"] = this.InfectRadius.ToString();
            
            base.ShopItem.Parameters["Cooldown"] = this.Cooldown.ToString();
            base.ShopItem.Parameters["SeriesCount"] = this.SeriesCount.ToString();
            // Stored milliseconds-style values are divided for display, so a SeriesCooldown of
            // 1500 becomes 1.5.
            base.ShopItem.Parameters["SeriesCooldown"] = (((float)this.SeriesCooldown) / 1000f).ToString();
            base.ShopItem.Parameters["Angle"] = this.Angle.ToString();
            if ((this.birnDamageList != null) && (this.birnDamageList.birnDamageList.Count > 0))
            {
                for (int i = 0; i < this.birnDamageList.birnDamageList.Count; i++)
                {
                    // Keys are numbered from 1 in list order, so the first entry yields
                    // BirdDamageDamage1 and BirdDamageCount1.
                    string str = (i + 1).ToString();
                    // Damage is divided by 100, so a stored 250 is published as 2.5.
                    base.ShopItem.Parameters["BirdDamageDamage" + str.ToString()] = (((float)this.birnDamageList.birnDamageList[i].Damage) / 100f).ToString();
                    base.ShopItem.Parameters["BirdDamageCount" + str.ToString()] = this.birnDamageList.birnDamageList[i].Count.ToString();
                }
            }
            if ((this.afterBurnEffect != null) && (this.afterBurnEffect.afterBurnDamageList.Count > 0))
            {
                for (int j = 0; j < this.afterBurnEffect.afterBurnDamageList.Count; j++)
                {
                    string str2 = (j + 1).ToString();
                    // Afterburn ranges are scaled the same way, with one numbered key set per
                    // entry. MinDamage 100 and MaxDamage 300 give 1 and 3.
                    base.ShopItem.Parameters["AfterburnMinDamage" + str2.ToString()] = (((float)this.afterBurnEffect.afterBurnDamageList[j].MinDamage) / 100f).ToString();
                    base.ShopItem.Parameters["AfterburnMaxDamage" + str2.ToString()] = (((float)this.afterBurnEffect.afterBurnDamageList[j].MaxDamage) / 100f).ToString();
                    base.ShopItem.Parameters["AfterburnCount" + str2.ToString()] = this.afterBurnEffect.afterBurnDamageList[j].Count.ToString();
                }
            }
            if (this.DeathDamage != null)
            {
                base.ShopItem.Parameters["DeathDamageDamage"] = (((float)this.DeathDamage.Damage) / 100f).ToString();
                base.ShopItem.Parameters["DeathDamageCount"] = this.DeathDamage.Count.ToString();
            }
            if (this.targetBonus != null)
            {
                // Only chance and duration are published; the duration was already divided by 1000
                // in the constructor.
                base.ShopItem.Parameters["TargetBonusChance"] = this.targetBonus.chance.ToString();
                base.ShopItem.Parameters["TargetBonusDuration"] = this.targetBonus.duration.ToString();
            }
            AddBonusesToParameters();
            base.ShopItemFirstInit();
        }
    }
}
