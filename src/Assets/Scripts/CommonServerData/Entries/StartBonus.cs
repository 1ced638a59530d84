/*
 * Holds the starting gifts for a newly created login, read from XML: gold, emeralds, item counts
 * by item id, and bird and ammo counts by rank. OnLoginCreate hands them out in order. Currency
 * comes first, then elixir items, each of which also becomes the selected elixir. Birds and ammo
 * follow, for each of the person types 1 through 6 that has a matching entry in
 * ServerDataCollections.
 */
namespace Assets.Scripts.CommonServerData.Entries
{
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Assets.Scripts.Utils.Common;
using Debug = UnityEngine.Debug;

    class StartBonus
    {
        private int goldCount;

        private int emeraldCount;

        /// <summary>
        /// Item id to count; birdbonus and ammobonus below map rank to count.
        /// </summary>
        private Dictionary<int, int> itembonus = new Dictionary<int, int>();

        private Dictionary<int, int> birdbonus = new Dictionary<int, int>();

        private Dictionary<int, int> ammobonus = new Dictionary<int, int>();

        public StartBonus(XmlNode node)
        {
            goldCount = XmlUtils.getInt(node, "GoldCount", 0);
            emeraldCount = XmlUtils.getInt(node, "EmeraldCount", 0);

            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.Name == "Item")
                {
                    int itemId = XmlUtils.getInt(childNode, "ItemId", -1);
                    int count = XmlUtils.getInt(childNode, "Count", -1);

                    // Only entries with an ItemId and a positive Count are kept; a repeated id
                    // keeps the last count.
                    if (itemId != -1 && count > 0)
                        itembonus[itemId] = count;
                }
                else if (childNode.Name == "Bird")
                {
                    int rank = XmlUtils.getInt(childNode, "Rank", -1);
                    int count = XmlUtils.getInt(childNode, "Count", -1);

                    // Ranks outside 0 to 3 are dropped; the same rule holds for Ammo below.
                    if (rank >= 0 && rank < 4 && count > 0)
                        birdbonus[rank] = count;
                }
                else if (childNode.Name == "Ammo")
                {
                    int rank = XmlUtils.getInt(childNode, "Rank", -1);
                    int count = XmlUtils.getInt(childNode, "Count", -1);

                    if (rank >= 0 && rank < 4 && count > 0)
                        ammobonus[rank] = count;
                }
            }
        }

        internal void OnLoginCreate(LobbyLogin login, ServerDataCollections serverDataCollections)
        {
            if(goldCount > 0)
            {
                login.AddGold(goldCount, GetCurrencySource.RegistrationBonus);
            }

            // Emeralds go through ServerDataCollections rather than the login, so they are given
            // only when that object is present.
            if(emeraldCount > 0 && serverDataCollections != null)
            {
                serverDataCollections.TryAddDiamond(login, emeraldCount, GetCurrencySource.RegistrationBonus);
            }

            foreach (KeyValuePair<int, int> itembonus_pair in itembonus)
            {
                int id = itembonus_pair.Key;
                int count = itembonus_pair.Value;

                Item curItem = serverDataCollections.GetItemById(id);
                if (curItem != null && count > 0)
                {
                    // Only elixirs are handled; items of any other type in the table are skipped.
                    switch (curItem.itemType)
                    {
                        case ItemType.Elixir:
                            login.AddElixir(id, count);
                            ItemElixir elixir = curItem as ItemElixir;

                            if (elixir != null)
                            {
                                // Any elixir that is not HP becomes the selected energy elixir;
                                // with several elixirs of one kind, the last one visited stays
                                // selected.
                                if (elixir.ElixirType == ElixirType.HP)
                                {
                                    login.selectedHPElixir = id;
                                }
                                else
                                {
                                    login.selectedEnergyElixir = id;
                                }
                            }
                            break;
                    }
                }
            }

            foreach (KeyValuePair<int, int> birdbonus_pair in birdbonus)
            {
                int rank = birdbonus_pair.Key;
                int count = birdbonus_pair.Value;

                if (count > 0)
                {
                    // Person types are tried as the integers 1 to 6. A type with no bird of this
                    // rank gets nothing, and the last rank visited ends up as the selected one.
                    for (int i = 1; i <= 6; i++)
                    {
                        ItemBird bird = serverDataCollections.GetBirdInfo((PersonType)i, rank);

                        if (bird != null)
                        {
                            login.persons[(PersonType)i].AddBirds(rank, count);
                            login.persons[(PersonType)i].selectedBirdsRank = rank;
                        }
                    }
                }
            }

            foreach (KeyValuePair<int, int> ammobonus_pair in ammobonus)
            {
                int rank = ammobonus_pair.Key;
                int count = ammobonus_pair.Value;

                if (count > 0)
                {
                    for (int i = 1; i <= 6; i++)
                    {
                        ItemAmmo ammo = serverDataCollections.GetAmmoByPersonTypeAndRank((PersonType)i, rank);
                        if (ammo != null)
                        {
                            // The bonus counts packs: a count of 3 for ammo whose Count is 10 adds
                            // 30.
                            login.persons[(PersonType)i].AddAmmo(ammo.ItemId, count * ammo.Count);
                            login.persons[(PersonType)i].selectedAmmoId = ammo.ItemId;
                        }
                    }
                }

            }
        }
    }
}
