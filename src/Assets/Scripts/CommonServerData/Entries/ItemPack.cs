/*
 * Describes a bundle item whose XML lists ItemInPack children, each holding an item id and a
 * count. Granting the pack looks up each contained item and credits it according to its type. Ammo
 * and birds go to the person of the item's required class, while elixirs and equipment go to the
 * login. TakeItem multiplies every entry by the number of packs taken, whereas OnBuyItem grants
 * one pack. Types other than the four handled ones are skipped.
 */
using System.Xml;
using System.Collections.Generic;

namespace Assets.Scripts.CommonServerData.Entries
{
    using Assets.Scripts.Utils.Common;
    using System;
    
    internal class ItemPack : Item
    {
        public List<ItemInPack> ItemList = new List<ItemInPack>(); 
        
        public ItemPack(XmlNode node, ItemGetById item_get)
        {
            int id = XmlUtils.getInt(node, "ItemId", -1);
            Item baseItem = item_get(id);

            foreach (XmlNode childNode in node.ChildNodes)
            {                
                if (childNode.Name == "ItemInPack")
                {
                    ItemInPack itmInPack = new ItemInPack();
                    itmInPack.ItemId = XmlUtils.getInt(childNode, "ItemId", 0);
                    itmInPack.Count = XmlUtils.getInt(childNode, "Count", 0);
                    // Both attributes default to 0, so an entry without a positive ItemId and
                    // Count is left out of the pack.
                    if ((itmInPack.Count > 0) && (itmInPack.ItemId > 0))
                    {
                        ItemList.Add(itmInPack);
                    }                    
                }
            }
            fillBaseInfo(baseItem);
        }

        public override void TakeItem(LobbyLogin login, ItemGetById item_get, int count)
        {
            if (login != null)
            {
                for (int i = 0; i < ItemList.Count; i++)
                {
                    Item item = item_get(ItemList[i].ItemId);
                    // Each contained item is looked up by id, and its item type chooses how it is
                    // credited.
                    switch (item.itemType)
                    {
                        case ItemType.Ammo:
                            // Ammo and bird entries without a required class are skipped, because
                            // they are credited per person class.
                            if (item.requireClass != PersonType.None)
                            {
                                login.persons[item.requireClass].AddAmmo(ItemList[i].ItemId, count * ItemList[i].Count);
                            }
                            break;
                        case ItemType.Elixir:
                            login.AddElixir(ItemList[i].ItemId, count * ItemList[i].Count);
                            break;
                        case ItemType.SecondAmmo:
                            if (item.requireClass != PersonType.None)
                            {
                                // Birds are credited by the rank of the contained ItemBird, not by
                                // its item id.
                                login.persons[item.requireClass].AddBirds((item as ItemBird).Rank, count * ItemList[i].Count);
                            }
                            break;
                        case ItemType.Equip:
                            // Equipment is granted in capacity units. Three packs of an entry with
                            // Count 2 and MaxCapacity 25 add 150.
                            login.AddEquip(ItemList[i].ItemId, count * (item as ItemEquip).MaxCapacity * ItemList[i].Count);                            
                            break;
                    }
                }
            }
        }

        public override bool OnBuyItem(LobbyLogin login, ItemGetById item_get, string args)
        {
            if (login != null)
            {
                for (int i = 0; i < ItemList.Count; i++)
                {
                    Item item = item_get(ItemList[i].ItemId);
                    switch (item.itemType)
                    {
                        case ItemType.Ammo:
                            if (item.requireClass != PersonType.None)
                            {
                                // A single purchase grants each entry's Count once, with no
                                // multiplier.
                                login.persons[item.requireClass].AddAmmo(ItemList[i].ItemId, ItemList[i].Count);
                            }
                            break;
                        case ItemType.Elixir:
                            login.AddElixir(ItemList[i].ItemId, ItemList[i].Count);
                            break;
                        case ItemType.SecondAmmo:
                            if (item.requireClass != PersonType.None)
                            {
                                login.persons[item.requireClass].AddBirds((item as ItemBird).Rank, ItemList[i].Count);
                            }
                            break;
                        case ItemType.Equip:
                            login.AddEquip(ItemList[i].ItemId, (item as ItemEquip).MaxCapacity * ItemList[i].Count);
                            break;
                    }
                }
                // True is returned whenever a login is present, whichever entries were credited.
                return true;
            }
            return false;

        }

        /// <summary>
        /// One entry of a pack: the id of a contained item and how many of it the pack holds.
        /// </summary>
        public class ItemInPack
        {
            public int ItemId;
            public int Count;
        }
    }
}
