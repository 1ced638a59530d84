/*
 * Plays a reload animation on the hand layer and moves rounds from the reserve into the magazine
 * when it ends. Create fires the trigger and reports the magazine count from before the reload to
 * a PersonDataReceiver, if one is present. Update keeps the hand layer active and feeds the reload
 * speed until the "Hand Layer" state completes. Dispose transfers the ammo and sends the new
 * count.
 */
using UnityEngine;
using System;

class ReloadBehaviour : IBehaviour
{
    public enum AnimType
    {
        Simple,
        Angry,
        Spit
    }
    AnimType animType = AnimType.Angry;

    public ReloadBehaviour(AnimType type)
    {
        animType = type;
    }

    /// <summary>
    /// GetState and GetTrigger are protected so that RocketeerReloadBehaviour reuses the same
    /// trigger and state path.
    /// </summary>
    protected string GetState() { return string.Format("Hand Layer.{0}", GetTrigger()); }
    protected string GetTrigger()
    {
        switch (animType)
        {
            case AnimType.Simple:
                return "Reload";
            case AnimType.Angry:
                return "ReloadAngry";
            case AnimType.Spit:
                return "ReloadSpit";
            default:
                return string.Empty;
        }
    }

    public override BehaviourType Type { get { return BehaviourType.Reload; } }

    public override void Create(Entity owner)
    {
        base.Create(owner);
        Animator animator = owner.Animator;
        animator.SetTrigger(GetTrigger());

        PersonDataReceiver receiver = owner.GetComponent<PersonDataReceiver>();
        if (receiver != null)
        {
            //Говорим, какая была вместимость обоймы
            receiver.RequestMagazineCapacityOnReloadAmmo(owner.RpgData.CurrentCapacity);
        }
        // Hides the stand-by effect for the duration of the reload.
        owner.RpgData.ShowStandByFx = false;
    }

    /// <summary>
    /// Only Jump cannot interrupt a reload.
    /// </summary>
    protected override bool CanInterrupt(BehaviourType reason)
    {
        return reason != BehaviourType.Jump;
    }

    public override bool Update()
    {
        if (owner == null || isInterruped)
        {
            return false;
        }

        Animator animator = owner.Animator;
        if (animator == null)
        {
            return false;
        }
        
        // Set on every frame the reload runs; Dispose clears it.
        owner.RpgData.IsHandLayerActive = true;
        animator.SetFloat("ReloadSpeed", owner.RpgData.ReloadSpeed);

        if (CheckCompleted(GetState()))
        {
            return false;
        }

        return true;
    }

    public override void Dispose()
    {
        Animator animator = owner.Animator;
        owner.RpgData.IsHandLayerActive = false;
        animator.ResetTrigger(GetTrigger());
        // Dispose transfers ammo without checking whether the animation finished. A negative
        // TotalAmmo fills the magazine and leaves the reserve unchanged.
        if (owner.RpgData.TotalAmmo < 0)
        {
            owner.RpgData.CurrentCapacity = owner.RpgData.MagazineCapacity;
        }
        else
        {
            // Loads the lesser of the free space and the reserve. For example, capacity 30 with 12
            // loaded and 10 in reserve loads 10, giving 22 loaded and 0 left.
            int loaded = Math.Min(owner.RpgData.MagazineCapacity - owner.RpgData.CurrentCapacity, owner.RpgData.TotalAmmo);
            owner.RpgData.CurrentCapacity += loaded;
            owner.RpgData.TotalAmmo -= loaded;
        }
        PersonDataReceiver receiver = owner.GetComponent<PersonDataReceiver>();
        if (receiver != null)
        {
            receiver.SendReloadWeapon(owner.RpgData.CurrentCapacity);
        }

        base.Dispose();
    }

    public override int Layer
    {
        get
        {
            return 1; //hands layer
        }
    }

    public override bool CanPlay(BehaviourType state)
    {
        // With no owner, nothing may play. Otherwise attacks wait until the reload ends.
        if (owner == null)
            return false;

        switch (state)
        {
            case BehaviourType.Attack:
            case BehaviourType.ExtraAttack:
                return false;

            default:
                return true;
        }
    }
}
