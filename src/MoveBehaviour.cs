/*
 * Turns input from UserInputManager into animator parameters for running each frame, until
 * movement stops or the behaviour is interrupted. Desktop axes are passed through. Mobile axes get
 * a dead zone and go through Tweak, and a strong forward push becomes straight forward. Showing
 * listed forms, the chat or a tutorial sets the interrupted flag, so the next Update returns
 * false. Dispose stops the run animation and notifies the input manager.
 */
using UnityEngine;

class MoveBehaviour : IBehaviour
{
    protected bool DEBUG = false;

    /// <summary>
    /// Per-axis dead zone for mobile input.
    /// </summary>
    const float sensitivity = 0.05f;
    const float forwardSpeed = 6;
    const float backwardSpeed = 3;
    /// <summary>
    /// Axis magnitude above which Tweak saturates to full deflection.
    /// </summary>
    const float threshold = 0.2f;
    float moveTime;
    
    UserInputManager inputManager;

    public MoveBehaviour(UserInputManager inputManager)
    {
        this.inputManager = inputManager;
    }

    public override BehaviourType Type
    {
        get { return BehaviourType.Move; }
    }

    float GetMoveSpeed(float z)
    {
        return z > 0 ? forwardSpeed : backwardSpeed;
    }

    //подправить положение на мобильниках
    protected float Tweak(float position)
    {
        // An axis beyond 0.2 becomes ±1, and a smaller one is scaled by 1.5: for example, 0.1
        // becomes 0.15 and 0.3 becomes 1.
        if (Mathf.Abs(position) > threshold)
            return position > 0 ? 1 : -1;
        return 1.5f*position;
    }

    public override void Create(Entity owner)
    {
        base.Create(owner);
        moveTime = Time.time;
    }

    public override bool Update()
    {
        Entity owner = GetOwner();
        
        if (owner == null || owner.Transform == null)
            return false;

        Animator animator = owner.Animator;
        
        if (animator == null)
            return false;

        if (inputManager == null)
            return false;

        // During a long jump the behaviour stays alive but leaves the animator to
        // LongJumpBehaviour.
        if (owner.RpgData.IsLongJump)
            return true;

        if (!inputManager.CanMove || isInterruped)
            return false;

        Vector2 moveXZ = inputManager.MoveXZ;

        // When both axes are under 0.05, the method returns without touching the animator, so the
        // previous parameters stay as they were.
        if ( inputManager.IsMobile &&
            Mathf.Abs(moveXZ.x) < sensitivity &&
            Mathf.Abs(moveXZ.y) < sensitivity )
        {
            return true;
        }

        animator.SetBool("Run", true);
        animator.SetFloat("RunSpeed", owner.RpgData.RunSpeed);

        if (!inputManager.IsMobile)
        {
            animator.SetFloat("X", moveXZ.x);
            animator.SetFloat("Y", moveXZ.y);
        }
        else
        {
            // In follow-target mode both axes are tweaked with no forward snap.
            if (WeaponBehaviour.FOLLOW_TARGET && owner.RpgData != null && owner.RpgData.FollowTarget)
            {
                Vector3 dir = new Vector3(moveXZ.x, 0, moveXZ.y);
                animator.SetFloat("X", Tweak(dir.x));
                animator.SetFloat("Y", Tweak(dir.z));

                return true;
            }

            float x = Tweak(moveXZ.x);
            float y = Tweak(moveXZ.y);
            // A forward push above 0.4 snaps to straight forward: input (0.3, 0.5) gives X 0 and Y
            // 1 rather than X 1 and Y 1.
            if (moveXZ.y > 0.4f)
            {
                animator.SetFloat("X", 0);
                animator.SetFloat("Y", 1);
            }
            else
            {
                animator.SetFloat("X", x);
                animator.SetFloat("Y", y);
            }
        }

        return true;
    }

    public override void Dispose()
    {
        if (GetOwner() != null)
        {
            Animator animator = GetOwner().Animator;
            if (animator != null)
            {
                animator.SetBool("Run", false);
            }
        }

        if (inputManager != null)
        {
            // Tells the input manager that movement ended, whether the behaviour finished or was
            // interrupted.
            inputManager.OnStopMove();
        }

        base.Dispose();
    }

    public override bool Looped
    {
        get { return true; }
    }

    public override void Render()
    {
        // When DEBUG is on, draws the model facing in magenta and RpgData.Direction in blue from
        // the head.
        if (DEBUG)
        {
            Entity owner = GetOwner();
            if (owner != null)
            {
                Material material = Utils3D.CreateMaterial();
                if (material != null)
                {
                    material.SetPass(0);
                }

                GL.PushMatrix();
                GL.Begin(GL.LINES);

                GL.Color(Color.magenta);
                GL.Vertex(owner.Head.position);
                GL.Vertex(owner.Head.position + owner.Direction * 10);
                
                GL.Color(Color.blue);
                GL.Vertex(owner.Head.position);
                GL.Vertex(owner.Head.position + owner.RpgData.Direction * 10);

                GL.End();
                GL.PopMatrix();
            }
        }
    }

    protected override bool CanInterrupt(BehaviourType reason)
    {
        // Only ExtraAttack, Stun and LongJump can interrupt movement.
        switch (reason)
        {
            case BehaviourType.ExtraAttack:
            case BehaviourType.Stun:
            case BehaviourType.LongJump:
                return true;
            default:
                return false;
        }
    }

    public override void OnShowForm(FormType formType)
    {
        // Only the listed forms set isInterruped. Nothing here clears it, so the next Update
        // returns false.
        switch (formType)
        {
            case FormType.RatingLocation:
            case FormType.RankLocation:
            case FormType.Respawn:
            case FormType.SettingsKeyConfigLocation:
            case FormType.MessageBox:
            case FormType.NotEnough:
            case FormType.LocationCurrencyForm:
            case FormType.RatingTutorial:
            case FormType.LocationDailyQuestForm:
            case FormType.SettingsControlsLocation:
            case FormType.SettingsSoundLocation:
            case FormType.Pause:
            case FormType.PaymentConfirm:
                {
                    isInterruped = true;
                }
                break;
        }
    }

    public override void OnChatShow()
    {
        isInterruped = true;
    }

    public override void OnTutorialShow()
    {
        isInterruped = true;
    }
}
