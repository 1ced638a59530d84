/*
 * Plays a knock-down animation, then turns the owner to face a stored direction before it
 * finishes. Create fires the trigger, writes the direction into RpgData and sets FreeCamera.
 * Update waits for the "Base Layer" state to complete, then turns the owner for half a second and
 * returns false. Dispose snaps the final rotation and clears FreeCamera.
 */
using UnityEngine;
using System;

class KnockDownBehaviour : IBehaviour
{
    public enum AnimType
    {
        BackAndUp,
        FrontAndUp
    }
    
    const float spinSpeed = 30;

    Vector3 direction;

    /// <summary>
    /// needRotate latches once the animation completes, and rotateTime records that moment as the
    /// start of the half-second turn.
    /// </summary>
    bool needRotate;
    float rotateTime;
    AnimType animType;

    public KnockDownBehaviour(AnimType animType, Vector3 direction)
    {
        this.animType = animType;
        this.direction = direction;
    }

    public override BehaviourType Type
    {
        get { return BehaviourType.KnockDown; }
    }

    /// <summary>
    /// Gives the full state path, such as "Base Layer.FallBackUp", which CheckCompleted matches; an
    /// unlisted animType gives an empty trigger.
    /// </summary>
    string GetState() { return string.Format("Base Layer.{0}", GetTrigger()); }

    string GetTrigger()
    {
        switch (animType)
        {
            case AnimType.BackAndUp:
                return "FallBackUp";
            case AnimType.FrontAndUp:
                return "FallFrontUp";
            default:
                return string.Empty;
        }
    }

    public override void Create(Entity owner)
    {
        base.Create(owner);
    
        Animator animator = owner.Animator;
        animator.SetTrigger(GetTrigger());
        owner.RpgData.Direction = direction;
        // While FreeCamera is set, RotateBehaviour turns RpgData.Direction instead of the owner,
        // so camera input during the fall changes the facing the owner ends up with.
        owner.RpgData.FreeCamera = true;
    }

    /// <summary>
    /// Jump and Stun cannot interrupt a knock-down; every other reason can.
    /// </summary>
    protected override bool CanInterrupt(BehaviourType reason)
    {
        return reason != BehaviourType.Jump && reason != BehaviourType.Stun;
    }

    public override bool Update()
    {
        if (!needRotate && CheckCompleted(GetState()))
        {
            rotateTime = Time.time;
            needRotate = true;
        }

        if (needRotate)
        {
            Entity owner = GetOwner();
            if (owner != null)
            {
                // percent grows from 0 to 1 over 0.5 s, so it is 0.5 at 0.25 s after completion.
                // Each frame starts from the current rotation, so the owner closes in on the
                // target faster than a fixed-start blend would.
                float percent = (Time.time - rotateTime)/0.5f;
                owner.Rotation = Quaternion.Slerp(owner.Rotation, Quaternion.LookRotation(owner.RpgData.Direction), percent);           
            }

            if (Time.time - rotateTime > 0.5f)
            {
                return false;
            }
        }

        return true;
    }

    public override void Dispose()
    {
        Animator animator = owner.Animator;
        animator.ResetTrigger(GetTrigger());
        // Sets the exact target rotation in case the last Update stopped short of it.
        owner.Rotation = Quaternion.LookRotation(owner.RpgData.Direction);
        owner.RpgData.FreeCamera = false;
        base.Dispose();
    }

    public override bool CanPlay(BehaviourType state)
    {
        switch(state)
        {
            case BehaviourType.Attack:
                return false;
            default:
                return true;
        }
    }
}
