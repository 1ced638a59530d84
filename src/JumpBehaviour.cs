/*
 * Drives a three-stage jump (JumpStart, JumpLoop, JumpEnd on the base layer) and feeds the
 * animator the ground, ceiling and run inputs that move it between them. Create fires the trigger
 * and stores the take-off point in RpgData.JumpPoint. Update ends the behaviour once the animator
 * has entered JumpStart and then left all three states.
 */
using UnityEngine;

class JumpBehaviour : IBehaviour {
    private AppConfig cfg;
    private UserInputManager inputManager;

    public JumpBehaviour(UserInputManager inputManager, AppConfig cfg) {
        this.inputManager = inputManager;
        this.cfg = cfg;
    }

    #region IBehaviour
    override public BehaviourType Type {
        get { return BehaviourType.Jump; }
    }

    private string GetState()      { return string.Format("Base Layer.{0}Start", GetTrigger()); }
    private string GetStateLoop()  { return string.Format("Base Layer.{0}Loop",  GetTrigger()); }
    private string GetStateEnd()   { return string.Format("Base Layer.{0}End",   GetTrigger()); }

    private string GetTrigger() {
        return "Jump";
    }

    override public void Create(Entity owner) {
        base.Create(owner);
        Entity entity = GetOwner();
        if (entity != null) {
            Animator animator = entity.Animator;
            if (animator != null) {
                animator.SetTrigger(GetTrigger());
                // When not running, X and Y are zeroed so the jump starts with no movement blend.
                if (!animator.GetBool("Run")) {
                    animator.SetFloat("X", 0.0f);
                    animator.SetFloat("Y", 0.0f);
                }
            }
            entity.RpgData.JumpPoint = entity.Position;
        }
    }

    override public bool Update() {
        Entity entity = GetOwner();
        if (entity == null || isInterruped) {
            return false;
        }

        Animator animator = entity.Animator;
        if (animator == null) {
            return false;
        }

        if (inputManager == null) {
            return false;
        }

        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(Layer);
        if (!isPlayed && state.IsName(GetState())) {
            isPlayed = true;
        }
        // Grounded is set only in the loop state, when a 0.2-radius sphere at the entity's
        // transform position overlaps ground.
        if (state.IsName(GetStateLoop()) && Physics.CheckSphere(entity.Transform.position, 0.2f, LayerUtils.GroundMask())) {
            animator.SetBool("Grounded", true);
        }

        if (inputManager.IsMobile) {
            IJoystick joystick = inputManager.LJoystick;
            if (joystick != null) {
                // Run follows the left joystick on mobile, or any of the four move hotkeys
                // otherwise, and is forced off while stunned.
                bool run = joystick.Touched && !owner.RpgData.IsStunned;
                animator.SetBool("Run", run);
            }
        } else {
            bool run = Input.GetKey(cfg.Settings.GetHotKey(Shortcuts.MoveForward));
                 run |= Input.GetKey(cfg.Settings.GetHotKey(Shortcuts.MoveLeft));
                 run |= Input.GetKey(cfg.Settings.GetHotKey(Shortcuts.MoveRight));
                 run |= Input.GetKey(cfg.Settings.GetHotKey(Shortcuts.MoveBackward));
                 run &= !owner.RpgData.IsStunned;
            animator.SetBool("Run", run);
        }

        if (isPlayed) {
            // A 0.3-radius ground overlap at the head sets StopJump, cutting the jump short.
            if (entity.Head != null && Physics.CheckSphere(entity.Head.position, 0.3f, LayerUtils.GroundMask())) {
                animator.SetBool("StopJump", true);
            }

            // This check is guarded by isPlayed, so frames before JumpStart is reached do not end
            // the jump.
            if (!state.IsName(GetStateEnd()) && !state.IsName(GetState()) && !state.IsName(GetStateLoop())) {
                return false;
            }
        }
        return true;
    }

    override public void Dispose() {
        Entity entity = GetOwner();
        if (entity != null) {
            Animator animator = entity.Animator;
            if (animator != null) {
                animator.ResetTrigger(GetTrigger());
                // Grounded and StopJump are cleared so the next jump starts from a clean animator
                // state.
                animator.SetBool("Grounded", false);
                animator.SetBool("StopJump", false);
            }
        }
        base.Dispose();
    }

    /// <summary>
    /// During a jump the extra attack is refused, and a normal attack is allowed only when JumpRank
    /// is above zero; with no owner data everything is allowed.
    /// </summary>
    override public bool CanPlay(BehaviourType state) {
        if (owner != null && owner.RpgData != null) {
            switch (state) {
                case BehaviourType.ExtraAttack:
                    return false;
                case BehaviourType.Attack:
                    return owner.RpgData.JumpRank > 0;
            }
        }
        return true;
    }
    #endregion
}
