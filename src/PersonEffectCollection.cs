/*
 * Reference-counts status effects and boosters on one server-side person and sends network calls
 * only when a count crosses its threshold. AddEffect starts every effect listed in
 * ServerDataCollections on the person's owning client the first time an effect is applied and
 * keeps the generated ids; RemoveEffect destroys those ids when the last reference goes. Boosters
 * notify other peers on the first add and whenever a removal leaves the count at zero.
 */
using System.Collections.Generic;
using UnityEngine;

class PersonEffectCollection
{
	/// <summary>
	/// Reference count for one effect plus the ids of the effects currently shown for it; the id
	/// list is created on first use and holds each id once.
	/// </summary>
	private class PersonEffectInfo
	{
		public int count;
		private List<int> serverEffectIds;
		
		public List<int> ServerEffectIds {
			get { return serverEffectIds; }
		}
		
		public PersonEffectInfo(int cnt)
		{
			count = cnt;
		}
		
		public void ResetEffectIds()
		{
			if(serverEffectIds != null)
				serverEffectIds.Clear();
		}
		
		public void AddEffectId(int id)
		{
			if(serverEffectIds == null)
				serverEffectIds = new List<int>();
			if(!serverEffectIds.Contains(id))
				serverEffectIds.Add(id);
		}
	}
	
	private Dictionary<PersonEffects, PersonEffectInfo> effects = new Dictionary<PersonEffects, PersonEffectInfo>();
	
	private Dictionary<int, int> boosters = new Dictionary<int, int>();
	
	private Assets.Scripts.CommonServerData.ServerDataCollections serverDataCollections;
	private uLink.NetworkView listener;
	
	public PersonEffectCollection(Assets.Scripts.CommonServerData.ServerDataCollections serverDataCollections, 
		uLink.NetworkView listener)
	{
		this.serverDataCollections = serverDataCollections;
		this.listener = listener;
	}
	
	/// <summary>
	/// Damage types other than these four map to None, which AddEffect and RemoveEffect ignore.
	/// </summary>
	public static PersonEffects GetEffectByDamageType(Assets.Scripts.CommonServerData.Entries.DamageType dmgType)
	{
		switch(dmgType)
		{
			case Assets.Scripts.CommonServerData.Entries.DamageType.Fire: return PersonEffects.FireDamage;
			case Assets.Scripts.CommonServerData.Entries.DamageType.Plasma: return PersonEffects.PlasmaDamage;
			case Assets.Scripts.CommonServerData.Entries.DamageType.Electro: return PersonEffects.ElectroDamage;
			case Assets.Scripts.CommonServerData.Entries.DamageType.Poison: return PersonEffects.PoisonDamage;
		}
		return PersonEffects.None;
	}
	
	public void AddEffect(PersonEffects effect, ServerPersonBehaviour person)
	{
		if(effect == PersonEffects.None)
			return;
		if(!effects.ContainsKey(effect))
		{
			effects[effect] = new PersonEffectInfo(1);
		}
		else
		{
			++effects[effect].count;
		}
		
		PersonEffectInfo info = effects[effect];
		// Only the step from zero to one starts effects; further stacks of the same effect just
		// raise the count.
		if(info.count == 1)
		{
			info.ResetEffectIds();
			uLink.NetworkView view = person.View;
			if(view != null)
			{
				List<int> ids = serverDataCollections.GetFxList(effect);
				if(ids != null)
				{
					for(int i = 0; i < ids.Count; ++i)
					{
						int id = ServerFxManager.GetNextId();
						info.AddEffectId(id);
			            // Sent only to the owner of the person's view, with the server-generated
			            // id that DestroyFx later uses.
			            listener.RPC("PlayFx", view.owner, ids[i], id, Vector3.zero, 0, view.viewID);
					}
				}
			}
		}
	}
	
	public void RemoveEffect(PersonEffects effect, ServerPersonBehaviour person)
	{
		if(effect == PersonEffects.None)
			return;
		if(!effects.ContainsKey(effect))
			return;
		
		effects[effect].count--;
		PersonEffectInfo info = effects[effect];
		if(info.count == 0)
		{
			List<int> ids = info.ServerEffectIds;
			if(ids != null)
			{
				uLink.NetworkView view = person.View;
				if(view != null)
				{
					for(int i = 0; i < ids.Count; ++i)
						listener.RPC("DestroyFx", view.owner, ids[i]);
				}
			}
			info.ResetEffectIds();
		}
	}
	
	/// <summary>
	/// The count is clamped at zero, and the call is sent whenever the result is zero. Example: two
	/// adds give 2, one removal gives 1 with no call, the next gives 0 and calls OnRemoveBooster;
	/// removing an id never added stores 0 and also calls it.
	/// </summary>
	public void RemoveBooster(int boosterId, ServerPersonBehaviour person)
	{
		if(boosterId == -1)
			return;
		if(!boosters.ContainsKey(boosterId))
		{
			boosters[boosterId] = 0;
		}
		else
		{
			boosters[boosterId] = Mathf.Max(0, boosters[boosterId] - 1);
		}
		
		if(boosters[boosterId] == 0)
		{
			uLink.NetworkView view = person.View;
			if(view != null)
			{
				view.RPC("OnRemoveBooster", uLink.RPCMode.Others, boosterId);
			}
		}		
	}
	
	public void AddBooster(int boosterId, ServerPersonBehaviour person)
	{
		if(boosterId == -1)
			return;
		if(!boosters.ContainsKey(boosterId))
		{
			boosters[boosterId] = 1;
		}
		else
		{
			boosters[boosterId] ++;
		}
		
		if(boosters[boosterId] == 1)
		{
			uLink.NetworkView view = person.View;
			if(view != null)
			{
				view.RPC("OnTakeBooster", uLink.RPCMode.Others, boosterId);
			}
		}
	}
}
