/*
 * Runs a sniper bird's electro mine on the server. Each Update either expires it, fires explosions
 * in series, or, for a rank 1 bird, keeps it alive after its last series to spread afterburn.
 * Blasts use the base CheckVictim, with damageTimeout between blasts, MaxExplodeCount blasts per
 * series, and SeriesCooldown between series up to TotalSeriesCount. After the last series, birds
 * of other ranks are destroyed. A rank 1 bird instead switches to RecalcSecondBird, which copies
 * afterburn from each living collider in persons onto attackable people near it. Clients are told
 * through DestroyBird, PlayFx and PlayEntityFx RPCs sent to the attacker's or the victim's owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using uLink;
using NetworkView = uLink.NetworkView;
using NetworkViewID = uLink.NetworkViewID;

using Assets.Scripts.CommonServerData;

class ServerElectroMineBehaviour : ServerBirdBehaviour
{
    const float COPY_DAMAGE_TIMEOUT = 0.5f;
    
    private int fxId = 33;

    /// <summary>
    /// Stays at float.MaxValue until the second-bird phase sets a real removal time.
    /// </summary>
    float secondBirdRemoveTime = float.MaxValue;
    bool secondbirdCanWork = false;

    /// <summary>
    /// People already infected by the spread; newTargets ensures each one receives copied afterburn
    /// at most once over the bird's life.
    /// </summary>
    List<Collider> newTargets = null;
    float lastCopyDamage = 0;

    protected override void Update()
    {
        // The lifetime check runs first, so expiry wins over any pending blast or spread.
        if (Time.time - timer > timeToLive)
        {
            if (logger != null)
            {
                logger.Send("Bird time is up.. timer = " + timer + " timeToLive = "+timeToLive);
            }

            if (sender != null)
            {
                // Both RPCs check sender for null before use.
                sender.RPC("DestroyBird", attacker.owner, instanceId);
            }

            int birdId = ServerFxManager.GetNextId();

            if (sender != null)
            {
                sender.RPC("PlayFx", attacker.owner, fxId, birdId, transform.position, itemBird.Rank, NetworkViewID.unassigned);
            }

            DestroyBird();
        }
        else if (isSecondBird && secondbirdCanWork)
        {
            // do nothing                 
        }
        else if (Time.time - lastExplode > damageTimeout)
        {
            // A true result from CheckVictim counts as one blast of the current series.
            if (CheckVictim(explodeCount))
            {
                // The first blast of the first series removes the bird from the attacker owner's
                // view, while the server object keeps running its remaining blasts.
                if (explodeCount == 0 && CurrentSeries == 1 && sender != null)
                {
                    sender.RPC("DestroyBird", attacker.owner, instanceId);
                }
                explodeCount++;

                if (logger != null)
                {
                    logger.Send("Bird is exploded: num = " + explodeCount + " time = " + Time.time + " damage timeout = " + damageTimeout);
                }

                if (explodeCount >= MaxExplodeCount)
                {
                    if (CurrentSeries >= TotalSeriesCount)
                    {
                        if (!isSecondBird)
                        {
                            if (logger != null)
                            {
                                logger.Send("Bird destroy explodeCount = " + explodeCount + " maxExplodeCount = " + MaxExplodeCount);
                            }

                            DestroyBird();
                        }
                        else
                        {
                            int n = 5;
                            if (itemBird.afterBurnEffect != null)
                            {
                                n = itemBird.afterBurnEffect.totalDmgCount;
                            }
                            // Example: totalDmgCount 5 at time 100 gives removal at 104.
                            // lastExplode moves to 114, past that removal time, so the blast
                            // branch cannot fire again.
                            secondBirdRemoveTime = Time.time + n - 1;
                            lastExplode = secondBirdRemoveTime + 10 ;
                            secondbirdCanWork = true;

                            if (logger != null)
                            {
                                logger.Send("start working second bird behaviour, time = "+Time.time +" endTiem = "+secondBirdRemoveTime);
                            }  
                        }
                    }
                    else
                    {
                        // This makes the damageTimeout test pass exactly SeriesCooldown later:
                        // with damageTimeout 1, SeriesCooldown 3 and time 50, lastExplode becomes
                        // 52 and the next series starts after 53. The return skips the timer reset
                        // below and this frame's spread.
                        lastExplode = Time.time - damageTimeout + SeriesCooldown;
                        explodeCount = 0;
                        CurrentSeries++;
                        return;
                    }
                }
                // Each counted blast that did not start a cooldown restarts the damageTimeout
                // wait.
                lastExplode = Time.time;
            }
        }

        // This runs every frame for rank 1 birds, but RecalcSecondBird does nothing until
        // secondbirdCanWork is set.
        if (isSecondBird)
        {
            RecalcSecondBird();
        }
    }

    bool isSecondBird
    {
        get { return itemBird != null && itemBird.Rank == 1; }
    }

    void RecalcSecondBird()
    {
        if (!secondbirdCanWork) return;
        if (Time.time > secondBirdRemoveTime)
        {
            if (logger != null)
            {
                logger.Send("second sniper bird destroy");
            }
            DestroyBird();
            return;
        }
        
        // The spread runs at most once every COPY_DAMAGE_TIMEOUT, that is every 0.5 seconds.
        if (Time.time > lastCopyDamage + COPY_DAMAGE_TIMEOUT)
        {
            for (int i = 0; i < persons.Count; i++)
            {
                Collider pColl = persons[i];
                if (pColl == null) continue;
                ServerPersonBehaviour pSpb = pColl.GetComponent<ServerPersonBehaviour>();
                if (pSpb == null || pSpb.bDead) continue;
                // The sphere is centred 1.5 units above each living victim and uses infect_radius.
                List<Collider> colliders = Physics.OverlapSphere(persons[i].transform.position + Vector3.up * 3 / 2, infect_radius).ToList();
                for (int j = 0; j < colliders.Count; j++)
                {
                    Collider coll = colliders[j];
                    if (coll == null) continue;
                    // Existing victims and people already infected are skipped, so nobody is given
                    // copied afterburn twice.
                    if (persons.Contains(coll)) continue;
                    if (newTargets != null && newTargets.Contains(coll)) continue;
                    ServerPersonBehaviour serverPersonBehaviour = coll.GetComponent<ServerPersonBehaviour>();
                    if (serverPersonBehaviour != null && serverPersonBehaviour.CanAttack(attacker) && !serverPersonBehaviour.bDead)
                    {
                        if (newTargets == null) newTargets = new List<Collider>();
                        newTargets.Add(coll);
                        // The new target gets the victim's afterburn, tagged with the Bird source
                        // and this bird's instanceId.
                        serverPersonBehaviour.CopyAfterburn(pSpb, AfterBurnSourceType.Bird, instanceId, true);
                    }
                }
            }
            lastCopyDamage = Time.time;
        }
    }

    protected override void PlayFx(NetworkView view)
    {
        // Effects are sent only during the first series.
        if (CurrentSeries == 1)
        {
            int birdId = ServerFxManager.GetNextId();

            // The first blast plays the effect at the mine's position for the attacker's owner;
            // later blasts attach it to the hit person and send it to that person's owner.
            if (explodeCount == 0)
            {
                sender.RPC("PlayFx", attacker.owner, fxId, birdId, transform.position, itemBird.Rank, NetworkViewID.unassigned);
            }
            else
            {
                ServerPersonBehaviour spb = view.GetComponent<ServerPersonBehaviour>();
                if (spb != null)
                {
                    sender.RPC("PlayEntityFx", view.owner, fxId, birdId, Vector3.zero, spb.PlayerId, 0, EntityType.Person);
                }
            }
        }
    }
}
