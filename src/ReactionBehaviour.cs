/*
 * Receives damage reactions for an entity and turns hits, knock-downs and deaths into pushed
 * behaviours. Knock-down and death first pass their reason to Interrupt on every current
 * behaviour. A death requested while a KnockDown or Death behaviour is playing is stored, and
 * Update replays it once neither is playing.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

class ReactionBehaviour : IBehaviour
{
    class DealyedDeathInfo
    {
        public float duration;
    };

    ILogger logger;
    /// <summary>
    /// This is non-null while a death is waiting. It keeps only the duration, so a replayed death
    /// is always OrdinaryDeath, and a second delayed Die overwrites the duration.
    /// </summary>
    DealyedDeathInfo delayedDeath = null;

    public ReactionBehaviour(ILogger logger)
    {
        this.logger = logger;
    }

    public override BehaviourType Type
    {
        get { return BehaviourType.Reaction; }
    }

    public override bool Update()
    {
        if (delayedDeath != null)
        {
            Entity owner = GetOwner();
            if (owner != null)
            {
                // Polled every frame, so a delayed death starts on the first frame after the
                // knock-down or previous death stops playing.
                if (!owner.IsPlaying(BehaviourType.KnockDown) && !owner.IsPlaying(BehaviourType.Death))
                {
                    if (logger != null)
                    {
                        logger.Send("Start delayed death");
                    }
                
                    owner.PushBehaviour(new DeathBehaviour(DeathBehaviour.AnimType.OrdinaryDeath, logger, delayedDeath.duration));
                    delayedDeath = null;
                }
            }
        }

        return true;
    }

    public void KnockDown(KnockDownBehaviour.AnimType fallType, Vector3 direction)
    {
        // Refused once any Death behaviour exists, even one that is not playing.
        if (owner.FindBehaviour(BehaviourType.Death) != null)
        {
            if (logger != null)
            {
                logger.Send("Can't execute Fall() because of person is dead");
            }

            return;
        }

        List<IBehaviour> behaviours = owner.GetBehaviours();
        // Interrupting before the push means the new KnockDownBehaviour is not in this list and
        // receives no interrupt.
        for (int i = 0; i < behaviours.Count; i++)
        {
            behaviours[i].Interrupt(BehaviourType.KnockDown);
        }

        owner.PushBehaviour(new KnockDownBehaviour(fallType, direction));
    }

    public void Hit(HitBehaviour.AnimType hitType)
    {
        if (owner.FindBehaviour(BehaviourType.Death) != null)
        {
            if (logger != null)
            {
                logger.Send("Can't execute Hit() because of person is dead");
            }

            return;
        }
        
        // A hit interrupts nothing; HitBehaviour is added alongside whatever is running.
        owner.PushBehaviour(new HitBehaviour(hitType));
    }

    public void Die(DeathBehaviour.AnimType deathType, float deathDuration)
    {
        // Instead of interrupting a knock-down or death in progress, the request is parked for
        // Update.
        if (owner.IsPlaying(BehaviourType.KnockDown) || owner.IsPlaying(BehaviourType.Death))
        {
            delayedDeath = new DealyedDeathInfo();
            delayedDeath.duration = deathDuration;
            if (logger != null)
            {
                logger.Send("Delay death because person was knocked down or dead");
            }

            return;
        }

        List<IBehaviour> behaviours = owner.GetBehaviours();
        for (int i = 0; i < behaviours.Count; i++)
        {
            behaviours[i].Interrupt(BehaviourType.Death);
        }
        owner.PushBehaviour(new DeathBehaviour(deathType, logger, deathDuration));
    }
}
