/*
 * Turns vertical mouse or touch movement into an aim value kept in [-1, 1]. The value is written
 * to the animator's "Aim" float and applied as a matching pitch rotation to the owner's
 * RpgData.Aim. Update samples the Y input each frame while the input manager allows rotation: on
 * mobile the shift is the change since the previous sample, and on desktop the mouse axis is
 * scaled directly. Overlay forms, chat and tutorial set disableAim, which freezes aiming until the
 * matching hide call. Create and Dispose switch the weight of animator layer 2 on and off.
 */
using UnityEngine;
class AimBehaviour : IBehaviour
{
    const float slopeAngle = 80f;
    const float AimDistance = 10000f;
    UserInputManager inputManager;
    AppConfig config;

    /// <summary>
    /// Current aim in [-1, 1]. lastAim holds the previous raw Y sample, which is the baseline for
    /// mobile deltas.
    /// </summary>
    float currAim;
    float lastAim;

    public AimBehaviour(UserInputManager inputManager, AppConfig config)
    {
        this.inputManager = inputManager;
        this.config = config;
    }

    public override BehaviourType Type
    {
        get
        {
            return BehaviourType.Aim;
        }
    }

    float GetAimSpeed()
    {
        return config.Settings.SensibilityY;
    }

    /// <summary>
    /// Stays true until rotation input starts. The first rotating frame then reseeds lastAim, so
    /// the first delta is zero rather than the distance from an old sample.
    /// </summary>
    bool released = true;

    bool disableAim;

    public bool IsAiming;

    public override int Layer
    {
        get { return 2; }
    }

    public override void Create(Entity owner)
    {
        base.Create(owner);
        if (owner != null)
        {
            var animator = owner.Animator;
            if (animator != null)
                animator.SetLayerWeight(Layer, 1f);
        }
    }

    float GetYPosition()
    {
        if (inputManager.IsMobile)
            return inputManager.RotateXZ.y;
        else
            return Input.GetAxis("Mouse Y");
    }

    /// <summary>
    /// On mobile, RotateXZ.y moving from 0.4 to 0.5 gives 0.1. On desktop, a mouse axis value of 2
    /// gives 0.1.
    /// </summary>
    float GetShift(float positionY)
    {
        if (inputManager.IsMobile)
            return positionY - lastAim;
        else
            return positionY * 0.05f;
    }

    public override bool Update()
    {
        IsAiming = false;
        var owner = GetOwner();
        if (owner == null)
            return false;
        var animator = owner.Animator;

        if (animator == null)
            return false;
        if (inputManager == null)
            return false;
        // While an overlay is open the behaviour stays alive by returning true, but aim is left
        // untouched.
        if (disableAim)
            return true;
        if (inputManager.CanRotate)
        {
            if (released)
            {
                lastAim = GetYPosition();
                released = false;
            }

            float shift = GetShift(GetYPosition());

            if (shift != 0f)
            {
                // Example: SensibilityY 2 and shift 0.15 give 0.3. With currAim at 0.9, the sum
                // 1.2 is clamped to 1.0.
                float shiftVal = Mathf.Clamp(GetAimSpeed() * shift, -1f, 1f);
                float lastAimVal = currAim;
                if (config != null && config.Settings.VerticalInversion)
                {
                    shiftVal = -shiftVal;
                }

                currAim += shiftVal;
                currAim = Mathf.Clamp(currAim, -1f, 1f);
                animator.SetFloat("Aim", currAim);
                // Re-reading the input makes the next mobile delta relative to this frame.
                lastAim = GetYPosition();

                if (owner.RpgData != null)
                {
                    // Uses the change actually applied after clamping. In the example above, 0.1
                    // becomes -8 degrees around X, and at the limits RpgData.Aim stops rotating.
                    float aimAngle = -slopeAngle * (currAim - lastAimVal);
                    Quaternion aim = Quaternion.Euler(aimAngle, 0f, 0f);

                    owner.RpgData.Aim = owner.RpgData.Aim * aim;
                }

                if (shift != 0f)
                {
                    IsAiming = true;
                }
            }
        }
        else
        {
            // Letting go of rotation arms the reseed of lastAim for the next time rotation starts.
            released = true;
        }
        return true;
    }

    public override void Dispose()
    {
        var owner = GetOwner();
        if (owner != null)
        {
            var animator = owner.Animator;
            if (animator != null)
                animator.SetLayerWeight(Layer, 0f);
        }

        base.Dispose();
    }

    public override void OnShowForm(FormType formType)
    {
        // Only the listed forms block aiming. Any other form leaves disableAim as it is.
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
                disableAim = true;
                break;
        }
    }

    public override void OnHideForm(FormType formType)
    {
        // Uses the same list as OnShowForm, so hiding one of these forms re-enables aiming.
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
                disableAim = false;
                break;
        }
    }

    public override void OnChatShow()
    {
        disableAim = true;
    }

    public override void OnChatHide()
    {
        disableAim = false;
    }

    public override void OnTutorialShow()
    {
        disableAim = true;
    }

    public override void OnTutorialHide()
    {
        disableAim = false;
    }
}
