/*
 * Describes an elixir shop item. The constructor reads cooldown, duration, elixir type and
 * indicator from XML plus an optional RestoringHPBonus child, then fills base data from the item
 * looked up by ItemId. FillShopItem reflects the player's stock and selected elixirs, and
 * ShopItemFirstInit publishes fixed parameters. TakeItem and OnBuyItem credit elixirs to the login
 * by ItemId.
 */
namespace Assets.Scripts.CommonServerData.Entries
{
    using System.Xml;
    using Assets.Scripts.Utils.Common;
    using System;
    
    /// <summary>
    /// Settings of a health restore effect parsed from a RestoringHPBonus element; of these, only
    /// TotalPercent is published to the shop.
    /// </summary>
    internal class RestoringHPBonus
    {
        public int TotalPercent;
        public int RestoringSpeed;
        public int HealthValue;
    }

    internal class ItemElixir : Item
    {
        public RestoringHPBonus restoreHP;
        public IndicatorType indicatorType;
        public ElixirType ElixirType;
        public int Cooldown;
        public int Duration;

        public ItemElixir(XmlNode node, Item.ItemGetById item_get)
        {
            int item_id = XmlUtils.getInt(node, "ItemId", -1);
            Item item = item_get(item_id);
            // Cooldown defaults to 10 when the attribute is missing, while Duration defaults to 0.
            this.Cooldown = XmlUtils.getInt(node, "Cooldown", 10);
            this.Duration = XmlUtils.getInt(node, "Duration", 0);
            // A C# enum cast accepts any integer, including values with no named ElixirType
            // member.
            this.ElixirType = (ElixirType)XmlUtils.getInt(node, "ElixirType", 0);
            this.indicatorType = EntryHelper.GetIndicator(XmlUtils.getString(node, "IndicatorType", string.Empty));

            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.Name == "RestoringHPBonus")
                {
                    // Missing attributes default to 30 total percent, speed 5 and health value 0.
                    // With several such children, the last one wins.
                    RestoringHPBonus bonus = new RestoringHPBonus
                    {
                        TotalPercent = XmlUtils.getInt(childNode, "TotalPercent", 30),
                        RestoringSpeed = XmlUtils.getInt(childNode, "RestoringSpeed", 5),
                        HealthValue = XmlUtils.getInt(childNode, "HealthValue", 0)
                    };
                    this.restoreHP = bonus;        
                }
            }
            base.fillBaseInfo(item);
        }

        public override void FillShopItem(LobbyLogin login, int limit, DateTime now)
        {
            // HP elixirs use toggle group 0, and every other elixir type uses group 1.
            if (this.ElixirType == ElixirType.HP)
            {
                base.ShopItem.ToggleId = 0;
            }
            else
            {
                base.ShopItem.ToggleId = 1;
            }

            base.ShopItem.AvailableCount = login.elixirCount(this.ItemId);
            // An elixir counts as taken when it is selected in either the energy slot or the HP
            // slot.
            base.ShopItem.IsTaken = (this.ItemId == login.selectedEnergyElixir) || (this.ItemId == login.selectedHPElixir);
            base.ShopItem.Sign = SignType.None;
            // The warning shows when the elixir is selected and its stock is below limit times
            // Count. With limit 2 and Count 5, that means below 10.
            if (base.ShopItem.IsTaken && (base.ShopItem.AvailableCount < (limit * base.Count)))
            {
                base.ShopItem.Sign = SignType.Question;
            }
            base.FillShopItem(login, limit, now);
        }

        public override void ShopItemFirstInit()
        {
            base.ShopItem.Parameters["Cooldown"] = this.Cooldown.ToString();
            base.ShopItem.Parameters["Duration"] = this.Duration.ToString();

            if (this.restoreHP != null)
            {
                base.ShopItem.Parameters["TotalPercent"] = this.restoreHP.TotalPercent.ToString();
            }

            AddBonusesToParameters();
            base.ShopItemFirstInit();
        }

        public override void TakeItem(LobbyLogin login, Item.ItemGetById item_get, int count)
        {
            if (login != null)
            {
                // Grants count elixirs, whereas OnBuyItem grants base.Count per purchase.
                login.AddElixir(this.ItemId, count);
            }
        }

        public override bool OnBuyItem(LobbyLogin login, Item.ItemGetById item_get, string args)
        {
            if (login != null)
            {
                login.AddElixir(this.ItemId, base.Count);
                return true;
            }
            return false;
        }
    }
}
