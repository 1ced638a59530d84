/*
 * Parses a bonus grant of elixirs, bird ranks and ammo ranks from XML, then applies it to a lobby
 * login's inventory. The constructor keeps only valid entries, keyed by item id or by rank, so a
 * repeated key keeps the last value. AddBonus checks uniqId against the login and records it, then
 * grants each kind of bonus and selects the granted item as the current one.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.Utils.Common;


namespace Assets.Scripts.CommonServerData.Entries
{
	class Bonus
	{


		public int uniqId = -1;
		private Dictionary<int, int> itembonus = new Dictionary<int, int>();
		private Dictionary<int, int> birdbonus = new Dictionary<int, int>();
		private Dictionary<int, int> ammobonus = new Dictionary<int, int>();
	

		internal Bonus(XmlNode node)
		{
			uniqId = XmlUtils.getInt(node, "UniqId", -1);	
			foreach (XmlNode childNode in node.ChildNodes)
			{
				if(childNode.Name == "Item")
				{
					var itemid = XmlUtils.getInt(childNode, "ItemId", -1);
					var cnt = XmlUtils.getInt(childNode, "Count", -1);
					if(itemid!=-1 && cnt>0)
						this.itembonus[itemid] = cnt;
				}
				else if (childNode.Name == "Bird")
				{
					var rank = XmlUtils.getInt(childNode, "Rank", -1);
					var cnt = XmlUtils.getInt(childNode, "Count", -1);
					// Ranks outside 0 to 3 and counts that are not positive are dropped.
					if(rank >=0 && rank < 4 && cnt >0)
						this.birdbonus[rank] = cnt;
				}
				else if (childNode.Name == "Ammo")
				{
					var rank = XmlUtils.getInt(childNode, "Rank", -1);
					var cnt = XmlUtils.getInt(childNode, "Count", -1);
					if(rank >=0 && rank < 4 && cnt >0)
						this.ammobonus[rank] = cnt;


				}
			}
		}
		
		internal void AddBonus(LobbyLogin login, ServerDataCollections serverDataCollections)
		{
			// When uniqId is -1 the check is skipped, so the bonus applies on every call.
			if(uniqId!=-1 && login.HaveUniqBonus(uniqId))
				return;
			login.AddUniqBonus(uniqId);
			foreach(var kvp in itembonus)
			{
				var id = kvp.Key;
				var count = kvp.Value;
				var item = serverDataCollections.GetItemById(id);
				if(item != null && count>0)
				{
					// Only elixir items are granted; other item types in itembonus are skipped.
					if(item.itemType == ItemType.Elixir)
					{
						login.AddElixir(id, count);
					    var elixir = item as ItemElixir;
						if(elixir!=null)
						{
							// Any elixir type other than HP becomes the selected energy elixir.
							if(elixir.ElixirType == ElixirType.HP)
							{
								login.selectedHPElixir = id;
							}
							else
							{
								login.selectedEnergyElixir = id;
							}
						}
					}
				}
			}
			foreach(var kvp in birdbonus)
			{
				var rank = kvp.Key;
				var count = kvp.Value;
				if(count >0)
				{
					// Person types 1 through 6 each get the birds, but only where bird info exists
					// for that type and rank.
					for(var i=1; i <= 6; i++)
					{
						ItemBird item = serverDataCollections.GetBirdInfo((PersonType)i, rank);
						if(item != null)
						{
							login.persons[(PersonType)i].AddBirds(rank, count);
							login.persons[(PersonType)i].selectedBirdsRank = rank;
						}
					}
				}
			}
			foreach(var kvp in ammobonus)
			{
				var rank = kvp.Key;
				var count = kvp.Value;
				if(count >0)
				{
					for(var i=1; i <= 6; i++)
					{
						var item = serverDataCollections.GetAmmoByPersonTypeAndRank((PersonType)i, rank);
						if(item != null)
						{
							// The bonus count is multiplied by the item's own Count, so a bonus of
							// 3 for an ammo item with Count 50 adds 150.
							login.persons[(PersonType)i].AddAmmo(item.ItemId, count*item.Count);
							login.persons[(PersonType)i].selectedAmmoId = item.ItemId;
						}
					}
				}
			}
		}
	}
}
