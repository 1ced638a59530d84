/*
 * Plays one of three hit reactions on animator layer 2 by setting its trigger in Create. It ends
 * once the matching "UpDown.HitN" state has been entered and left.
 */
using UnityEngine;

using Jboy;

class HitBehaviour : IBehaviour {
    public enum AnimType {
        Hit0,
        Hit1,
        Hit2,
    }

    private AnimType animType;

    public HitBehaviour(AnimType animType) {
        this.animType = animType;
    }

    #region IBehaviour
    override public BehaviourType Type {
        get { return BehaviourType.Hit; }
    }

    private string GetState() {
        return string.Format("UpDown.{0}", GetTrigger());
    }

    private string GetTrigger() {
        switch (animType) {
            case AnimType.Hit0:
                return "Hit0";
            case AnimType.Hit1:
                return "Hit1";
            case AnimType.Hit2:
                return "Hit2";
        }
        return string.Empty;
    }

    override public void Create(Entity owner) {
        base.Create(owner);
        if (GetOwner() != null) {
            var animator = GetOwner().Animator;
            if (animator != null) {
                animator.SetTrigger(GetTrigger());
            }
        }
    }

    /// <summary>
    /// Jump and Stun cannot interrupt a hit; any other reason can, and CheckCompleted then ends it
    /// on the next Update.
    /// </summary>
    override protected bool CanInterrupt(BehaviourType reason) {
        switch (reason) {
            case BehaviourType.Jump:
            case BehaviourType.Stun:
                return false;
        }
        return true;
    }

    override public bool Update() {
        Entity owner = GetOwner();
        if (owner == null) {
            return false;
        }

        Animator animator = owner.Animator;
        if (animator == null) {
            return false;
        }

        // CheckCompleted reads layer 2 through the Layer override below.
        if (CheckCompleted(GetState())) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Resetting an unconsumed trigger keeps the hit from firing later.
    /// </summary>
    override public void Dispose() {
        var animator = GetOwner().Animator;
        if (animator != null) {
            animator.ResetTrigger(GetTrigger());
        }
        base.Dispose();
    }

    override public int Layer {
        get { return 2; }
    }
    #endregion
}
