/*
 * Applies damage-over-time effects to the person it is attached to. Each OneAfterburnInfo tracks
 * one effect: a tick index into the effect's damage table, the time of the last tick and a removal
 * flag. The AddAfterBurnInfo methods build an info and pass it through CreateRealAfterBurn to
 * Enable, which lists it, enables the component and shows an effect on the person. Update ticks
 * each entry through Recalc, removes finished entries together with their effects, and disables
 * the component once the list is empty; OnDie clears everything.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;

using DamageType = Assets.Scripts.CommonServerData.Entries.DamageType;

internal class ServerAfterburnBehaviour : uLink.MonoBehaviour
{
    #region class

    /// <summary>
    /// One running afterburn. sourceType and sourceId let GetAfterBurnBySource find the entry made
    /// by a given bird instance; entries from AddAfterBurnInfo(attacker, ...) carry id -1.
    /// </summary>
    public class OneAfterburnInfo
    {
        public AfterBurnSourceType sourceType;
        public Int32 sourceId;
        public float damageKoeff = 1.0f;
        public uLink.NetworkView attacker;
        private Item damageitem;
        public AfterBurnEffect afterBurnEffect;
        public Int32 position;
        /// <summary>
        /// Set by Recalc when the entry is finished; the owner's Update collects and removes
        /// flagged entries.
        /// </summary>
        public bool needRemove;
        private float lastReduceHealthTime;

        /// <summary>
        /// Without copyTime, the tick index and last tick time stay 0, so the copy restarts its
        /// damage sequence from the first tick. That first tick fires on the first Recalc once game
        /// time is past one second. needRemove starts false either way.
        /// </summary>
        public OneAfterburnInfo(OneAfterburnInfo ab_info, bool copyTime)
        {
            attacker = ab_info.attacker;
            damageitem = ab_info.damageitem;
            afterBurnEffect = ab_info.afterBurnEffect;
            damageKoeff = ab_info.damageKoeff;
            if (copyTime)
            {
                position = ab_info.position;
                lastReduceHealthTime = ab_info.lastReduceHealthTime;
            }
            sourceType = ab_info.sourceType;
            sourceId = ab_info.sourceId;
        }

        public OneAfterburnInfo(AfterBurnEffect afterburnEffect,
                                uLink.NetworkView attacker,
                                float dmgKoeff,
                                DamageType damageType,
                                Item item,
                                AfterBurnSourceType sourceType,
                                int sourceId,
                                bool bDie)
        {
            this.attacker = attacker;
            afterBurnEffect = afterburnEffect;
            damageKoeff = dmgKoeff;
            position = 0;
            needRemove = false;
            damageitem = item;
            this.sourceType = sourceType;
            this.sourceId = sourceId;
        }

        /// <summary>
        /// Interpolates between the tick's minimum and maximum damage by damageKoeff and truncates
        /// the result. For example, min 10 and max 20 give 15 at koeff 0.5 and 20 at koeff 1. A
        /// missing effect or a missing tick entry yields 0.
        /// </summary>
        private int getDamage(int idx)
        {
            if (afterBurnEffect != null)
            {
                var dmg = afterBurnEffect.GetAfterBurnDamage(idx);
                if (dmg != null)
                {
                    return (int) (dmg.MinDamage + (dmg.MaxDamage - dmg.MinDamage)*damageKoeff);
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Called by the owner's Update but ticks at most once per second of game time. Each tick
        /// computes this tick's damage, lets the person adjust it for criticals through
        /// GetCritParam and UpdateDamage, and applies it through DamagePerson as Afterburn ammo.
        /// </summary>
        internal void Recalc(ServerPersonBehaviour person)
        {
            if (needRemove)
            {
                return;
            }
            if (afterBurnEffect == null)
            {
                needRemove = true;
                return;
            }

            if (person.bDead)
            {
                needRemove = true;
                return;
            }
            // The tick index advances and the timer resets even when no damage is dealt (zero
            // damage or no attacker), so the sequence still ends.
            if (Time.time - lastReduceHealthTime > 1.0f)
            {
                if (person != null)
                {
                    Int32 dmg = getDamage(position);
                    if (dmg > 0)
                    {
                        if (attacker != null)
                        {
                            LobbyPerson lp =
                                person.GetLobbyPersonByNetworkPlayer(attacker.owner);

                            Int32 crit_chanse = 0;
                            Int32 crit_dmg = 0;
                            ServerPersonBehaviour sender =
                                attacker.GetComponent<ServerPersonBehaviour>();
                            person.GetCritParam(sender,
                                                       damageitem,
                                                       out crit_chanse,
                                                       out crit_dmg);
                            var test_res = new PersonDataReceiver.TestHitInfo();
                            test_res.damage = dmg;
                            test_res.critChance = crit_chanse;
                            test_res.critDamage = crit_dmg;
                            test_res.damageType = this.afterBurnEffect.damageType;

                            // dmg is passed by ref, so DamagePerson receives whatever value
                            // UpdateDamage leaves in it.
                            person.UpdateDamage(sender,ref dmg, crit_chanse, crit_dmg, test_res);
                            person.DamagePerson(Vector3.zero,
                                                AmmoType.Afterburn,
                                                afterBurnEffect.damageType,
                                                false,
                                                Vector3.zero,
                                                attacker, dmg,
                                                damageitem as ItemAmmo,
                                                damageitem as ItemBird,
                                                1.0f, test_res,
                                                false);
                        }
                    }
                }
                ++position;
                lastReduceHealthTime = Time.time;
                // With totalDmgCount 3, ticks 0, 1 and 2 run and the entry is flagged after the
                // third, roughly three seconds in.
                if (position >= afterBurnEffect.totalDmgCount)
                {
                    needRemove = true;
                    return;
                }
            }
        }
    }

    #endregion /* class */

    private ILogger logger;
    protected uLink.NetworkView listener;
    protected ServerDataCollections serverDataCollections;

    private ServerPersonBehaviour person;
    /// <summary>
    /// Active entries. forDelete is a reused buffer, so entries are never removed from
    /// afterburnList while Update is iterating over it.
    /// </summary>
    private List<OneAfterburnInfo> afterburnList = new List<OneAfterburnInfo>();
    private List<OneAfterburnInfo> forDelete = new List<OneAfterburnInfo>();

    ///<summary>
    ///Инициализация
    ///</summary>
    public void Init(uLink.NetworkView listener,
                            ILogger logger,
                            ServerDataCollections dataCollections)
    {
        this.listener = listener;
        this.logger = logger;
        // Expects a ServerPersonBehaviour on the same GameObject; Enable, Update and
        // RemoveAllEffects all act on it.
        person = GetComponent<ServerPersonBehaviour>();
        serverDataCollections = dataCollections;
    }

    ///<summary>
    ///Включение скрипта
    ///</summary>
    public void Enable()
    {
        enabled = true;
    }

    ///<summary>
    ///Включение скрипта
    ///</summary>
    public void Enable(OneAfterburnInfo info)
    {
        afterburnList.Add(info);
        enabled = true;
        // An entry without effect data shows the generic burn effect; otherwise the effect follows
        // the damage type. RemoveAllEffects and Update make the same choice, so the effect removed
        // is the one added here.
        var state = info.afterBurnEffect == null ? PersonEffects.Burn : PersonEffectCollection.GetEffectByDamageType(info.afterBurnEffect.damageType);
        person.AddEffect(state);
    }

    public void OnDie(uLink.NetworkView attacker, DamageType damageType)
    {
        RemoveAllEffects();
    }

    public void RemoveAllEffects()
    {
        for (int i = 0; i < afterburnList.Count; ++i)
        {
            var state = afterburnList[i].afterBurnEffect == null
                            ? PersonEffects.Burn
                            : PersonEffectCollection.GetEffectByDamageType(afterburnList[i].afterBurnEffect.damageType);

            person.RemoveEffect(state);
        }
        afterburnList.Clear();
        // Disable turns the component off only when the list is empty, which always holds here
        // after Clear.
        Disable();
    }

    ///<summary>
    ///Выключение скрипта
    ///</summary>
    public void Disable()
    {
        // Keeps the component running while any entry remains; Unity stops calling Update only
        // once nothing is left to tick.
        if (afterburnList.Count == 0)
        {
            enabled = false;
        }
    }

    private void Update()
    {
        for (int i = 0; i < afterburnList.Count; ++i)
        {
            afterburnList[i].Recalc(person);

            // Once a tick kills the person the loop stops, so the remaining entries are neither
            // ticked nor collected this frame.
            if (person.bDead)
            {
                break;
            }
            if (afterburnList[i].needRemove)
            {
                forDelete.Add(afterburnList[i]);
            }
        }

        if (forDelete.Count > 0)
        {
            for (int i = 0; i < forDelete.Count; i++)
            {
                var state = forDelete[i].afterBurnEffect == null
                                ? PersonEffects.Burn
                                : PersonEffectCollection.GetEffectByDamageType(
                                    forDelete[i].afterBurnEffect.damageType);
                person.RemoveEffect(state);
                afterburnList.Remove(forDelete[i]);
            }
            forDelete.Clear();
            Disable();
        }
    }

    internal void CreateRealAfterBurn(OneAfterburnInfo info)
    {
        if (logger != null)
        {
            logger.Send("CreateRealAfterBurn.. " + info.afterBurnEffect.damageType);
        }
        Enable(info);
    }

    /// <summary>
    /// Returns the first entry that matches both source type and id, or null if none does. For
    /// example, a bird's entry is found by AfterBurnSourceType.Bird and that bird's instance id.
    /// </summary>
    internal OneAfterburnInfo GetAfterBurnBySource(AfterBurnSourceType sourceType, int sourceId)
    {
        for (int i = 0; i < afterburnList.Count; ++i)
        {
            if (afterburnList[i].sourceType == sourceType &&  afterburnList[i].sourceId == sourceId)
            {
                return afterburnList[i];
            }
        }
        return null;
    }

    internal void AddAfterBurnInfo(uLink.NetworkView attacker, AfterBurnEffect afterburnEffect, float dmgKoeff, Item item ,bool bDie)
    {
        // Only the item type picks the source: an ItemBird gives Bird, anything else gives Ammo.
        // The id is always -1 on this path.
        var sourceType = AfterBurnSourceType.Ammo;
        if (item is ItemBird)
        {
            sourceType = AfterBurnSourceType.Bird;
        }

        var info = new OneAfterburnInfo(afterburnEffect, attacker, dmgKoeff, afterburnEffect.damageType, item, sourceType, 
            -1, bDie);
        CreateRealAfterBurn(info);
    }

    internal void AddAfterBurnInfoFromBird(uLink.NetworkView attacker, ItemBird bird, int birdInstanceId)
    {
        // The coefficient of 1 makes each tick deal the maximum of its damage range.
        var info = new OneAfterburnInfo(bird.afterBurnEffect, attacker, 1.0f, bird.afterBurnEffect.damageType, bird, AfterBurnSourceType.Bird,
            birdInstanceId, false);
        CreateRealAfterBurn(info);
    }

    internal void AddAfterBurnInfo(OneAfterburnInfo ab_info, bool copyTime)
    {
        // The copy goes down the same path as a new entry, so it adds its own person effect.
        var info = new OneAfterburnInfo(ab_info, copyTime);
        CreateRealAfterBurn(info);
    }
}
