/*
 * Tracks timed damage follow-ups for one person. Each hit records an entry keyed by attacker and
 * item, and further hits from the same attacker with the same item only restart that entry's
 * timer. Recalc, called by the owner, expires entries whose timeout has passed. It starts the
 * stored afterburn if the person is still alive and removes the status effect added when the entry
 * was created. Die effects are entries with no afterburn and a longer timeout, so expiring them
 * only removes the effect.
 */
using System.Collections.Generic;
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;
using uLink;
using NetworkView = uLink.NetworkView;

class PersonDamageCollection
{
    /// <summary>
    /// One entry; time is the Time.time of creation or last refresh, and timeout is in seconds.
    /// </summary>
    class DamageInfo
    {
        public Assets.Scripts.CommonServerData.Entries.AfterBurnEffect afterburnEffect;
        public NetworkView attacker;
        public float dmgKoeff;
        public Item item;
        public PersonEffects effect;
        public int key;
        public float time;
        float timeout;

        public DamageInfo(Assets.Scripts.CommonServerData.Entries.AfterBurnEffect afterburneffect, NetworkView attacker, float dmgKoeff, Item item, PersonEffects effect, int key, float timeout)
        {
            this.afterburnEffect = afterburneffect;
            this.attacker = attacker;
            this.dmgKoeff = dmgKoeff;
            this.effect = effect;
            this.item = item;
            this.key = key;
            this.time = Time.time;
            this.timeout = timeout;
        }

        internal void updateTime()
        {
            this.time = Time.time;
        }

        /// <summary>
        /// Expired once at least timeout seconds have passed since time; for example, created at
        /// 10.0 with a 1.5 s timeout, it expires from 11.5.
        /// </summary>
        public bool needRemove()
        {
            return (Time.time - this.time) >= timeout;
        }
    }

    class AfterBurnCollections
    {
        List<DamageInfo> afterburnInfos = new List<DamageInfo>();
        /// <summary>
        /// Hit entries expire 1.5 s after the last matching hit; die effects last 3 s.
        /// </summary>
        public const float AFTERBURN_DELAY = 1.5f;
        public const float AFTERBURN_DIE_DELAY = 3f;
        public DamageInfo GetAfterburnInfo(NetworkView attacker, int key)
        {
            foreach (var info in afterburnInfos)
            {
                if (info.attacker == attacker && key == info.key)
                {
                    return info;
                }
            }
            return null;
        }
        public void AddInfo(ServerPersonBehaviour person, NetworkView attacker, AfterBurnEffect afterburneffect, float dmgKoeff, Item item, PersonEffects effect, int key)
        {
            DamageInfo afterburnInfo = new DamageInfo(afterburneffect, attacker, dmgKoeff, item, effect, key, AFTERBURN_DELAY);
            afterburnInfos.Add(afterburnInfo);
            if (effect != PersonEffects.None)
            {
                person.AddEffect(effect);
            }
        }
        public void AddDieEffect(ServerPersonBehaviour person, NetworkView attacker, PersonEffects effect)
        {
            // Die entries carry no afterburn and no item and use key -1.
            DamageInfo afterburnInfo = new DamageInfo(null, attacker, 1f, null, effect, -1, AFTERBURN_DIE_DELAY);
            afterburnInfos.Add(afterburnInfo);
            if (effect != PersonEffects.None)
            {
                person.AddEffect(effect);
            }
        }

        internal void Recalc(ServerPersonBehaviour person, ILogger logger)
        {
            if (afterburnInfos.Count > 0)
            {
                List<DamageInfo> removed = null;
                // Expired entries are gathered into a separate list and removed after the loop,
                // because removing from a List while enumerating it with foreach throws.
                foreach (var item in afterburnInfos)
                {
                    if (item.needRemove())
                    {
                        if (removed == null)
                        {
                            removed = new List<DamageInfo>();
                        }
                        removed.Add(item);
                        // A dead person gets no afterburn, but the effect is still removed below.
                        if (!person.bDead && item.afterburnEffect != null)
                        {
                            
                            person.CreateAfterBurn(item.attacker, item.afterburnEffect, item.dmgKoeff, item.item);
                        }
                        var effectType = item.effect;
                        if (effectType != PersonEffects.None)
                        {
                            person.RemoveEffect(effectType);
                        }
                    }
                }
                if (removed != null)
                {
                    for (int i = 0; i < removed.Count; i++)
                    {
                        afterburnInfos.Remove(removed[i]);
                    }
                    removed = null;
                }
            }
        }
    }

    AfterBurnCollections afterburnsCollection = new AfterBurnCollections();

    public PersonDamageCollection()
    {
    }

    public void Recalc(ServerPersonBehaviour person, ILogger logger)
    {
        afterburnsCollection.Recalc(person, logger);
    }


    public void AddDamage(ServerPersonBehaviour person, NetworkView attacker, AfterBurnEffect afterburnEffect, float dmgKoeff, DamageType damageType, Item item)
    {
        AddDamageInfo(person, attacker, afterburnEffect, dmgKoeff, damageType, item);
    }

    private void AddDamageInfo(ServerPersonBehaviour person, NetworkView attacker, AfterBurnEffect afterburnEffect, float dmgKoeff, DamageType damageType, Item item)
    {
        // The key is the item id offset by a fixed constant; item must not be null, since its
        // ItemId is read.
        int key = 16777216 + item.ItemId;
        DamageInfo info = afterburnsCollection.GetAfterburnInfo(attacker, key);
        PersonEffects effect = PersonEffectCollection.GetEffectByDamageType(damageType);
        if (info == null)
        {
            afterburnsCollection.AddInfo(person, attacker, afterburnEffect, dmgKoeff, item, effect, key);
        }
        else
        {
            // A refresh keeps the first hit's afterburn, factor and item, and values from later
            // hits are dropped. Example: hits at t=0, 1 and 2 give one entry that expires at 3.5
            // with one afterburn.
            info.updateTime();
        }
    }

    /// <summary>
    /// Skipped when the damage type maps to no effect. Otherwise each call adds a new entry without
    /// a lookup, so repeated die effects stack until each expires.
    /// </summary>
    internal void AddDieEffect(ServerPersonBehaviour person, NetworkView attacker, DamageType damageType)
    {
        PersonEffects effect = PersonEffectCollection.GetEffectByDamageType(damageType);
        if (effect != PersonEffects.None)
        {
            afterburnsCollection.AddDieEffect(person, attacker, effect);
        }
    }
}
