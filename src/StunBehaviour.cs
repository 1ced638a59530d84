/*
 * Stun state for an entity. Create sets the stun and free-camera flags on RpgData, freezes
 * RpgData.Direction at the current facing and can spawn a lightning effect. While the stun is
 * active, Update holds the Electroshock animator bool on and CanPlay refuses movement, attacks and
 * jumps. Dispose clears the flags, turns the owner back to the frozen direction and drops the
 * animator bool. Death can always interrupt it.
 */
using System;
using UnityEngine;
using Assets.Scripts.CommonServerData;

class StunBehaviour : IBehaviour
{
    private FxManager fxManager;
    /// <summary>
    /// Selects whether Create spawns the lightning effect.
    /// </summary>
    private bool bLighting;
    /// <summary>
    /// Time.time at Create, used for the duration logged in Dispose.
    /// </summary>
    private float time;
    private ILogger logger;

    public StunBehaviour(FxManager fxManager, bool bLighting, ILogger logger)
    {
        this.fxManager = fxManager;
        this.bLighting = bLighting;
        this.logger = logger;
    }

    public override BehaviourType Type { get { return BehaviourType.Stun; } }

    public override void Create(Entity owner)
    {
        base.Create(owner);

        if (owner != null && owner.RpgData != null)
        {
            if (bLighting && fxManager != null && fxManager.Config != null)
            {
                // The effect is looked up by name; if the config lacks it, nothing spawns and the
                // stun still applies.
                FxDesc fxDesc = fxManager.Config.Get("eff_sniper_mineshoker_lighting");
                if (fxDesc != null)
                {
                    FxDescInstance instance = new FxDescInstance();
                    instance.Position = owner.Position;
                    instance.Name = fxDesc.Name;
                    instance.Time = fxDesc.Time;
                    instance.CastorID = owner.RpgData.ViewID;
                    instance.FxId = fxDesc.Id;

                    fxManager.Create(instance);
                }
            }

            owner.RpgData.IsStunned = true;
            // Freezes the facing; CameraBehaviour.ComputeRotation reads RpgData.Direction while
            // FreeCamera is set.
            owner.RpgData.Direction = owner.Direction;
            owner.RpgData.FreeCamera = true;
        }

        time = Time.time;
        if (logger != null)
            logger.Send("Person is stunned");
    }

    public override bool Update()
    {
        if (owner == null)
            return false;
        UnityEngine.Animator animator = owner.Animator;
        if (animator == null)
            return false;
        // Set again every frame while the stun is active.
        animator.SetBool("Electroshock", true);
        return true;
    }

    public override bool CanPlay(BehaviourType state)
    {
        // Move, Attack, Jump and ExtraAttack are refused; everything else may play.
        switch (state)
        {
            case BehaviourType.Move:
            case BehaviourType.Attack:
            case BehaviourType.Jump:
            case BehaviourType.ExtraAttack:
                return false;
            default:
                return true;
        }
    }

    public override void Dispose()
    {
        if (logger != null)
        {
            // Seconds since Create.
            float st = Time.time - time;
            logger.Send("Stun is finished. Time = " + st + " sec");
        }

        if (owner != null && owner.RpgData != null)
        {
            owner.RpgData.IsStunned = false;
            // Turns the owner to RpgData.Direction, which Create set to the facing at stun time.
            owner.Rotation = Quaternion.LookRotation(owner.RpgData.Direction);
            owner.RpgData.FreeCamera = false;
            UnityEngine.Animator animator = owner.Animator;
            if (animator != null)
            {
                animator.SetBool("Electroshock", false);
            }
        }

        // The base dispose runs only after the owner's state is restored.
        base.Dispose();
    }

    protected override bool CanInterrupt(BehaviourType reason)
    {
        // Death interrupts regardless of the base rule.
        if (reason == BehaviourType.Death)
            return true;
        return base.CanInterrupt(reason);
    }
}
