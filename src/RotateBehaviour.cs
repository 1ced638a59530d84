/*
 * Turns the owner around the vertical axis from horizontal input: mouse X on desktop and
 * RotateXZ.x on mobile. While FreeCamera is set or the owner is dead, the turn goes to
 * RpgData.Direction instead of the owner. KnockDownBehaviour and LongJumpBehaviour later use that
 * direction as the facing. Forms, chat and tutorials pause rotation through disableRotation
 * without ending the behaviour, and the matching hide calls resume it.
 */
using System;
using UnityEngine;

class RotateBehaviour : IBehaviour
{
    private UserInputManager inputManager;
    private AppConfig config;

    private float lastShift;
    bool disableRotation = false;

    /// <summary>
    /// True only on frames where a turn was applied; it is reset at the start of each Update.
    /// </summary>
    public bool IsRotating;

    public RotateBehaviour(UserInputManager inputManager, AppConfig config)
    {
        this.inputManager = inputManager;
        this.config = config;
    }

    public override BehaviourType Type
    {
        get { return BehaviourType.Rotate; }
    }

    float GetRotateSpeed()
    {
        // On mobile the sensitivity is scaled by frame time; on desktop the mouse axis already
        // measures movement per frame.
        return inputManager.IsMobile ? config.Settings.SensibilityX * Time.deltaTime : config.Settings.SensibilityX;             
    }

    int GetInvertValue()
    {
        return config == null ? 1 : (config.Settings.VerticalInversion ? -1 : 1);
    }

    protected float GetShift(float positionX)
    {
        // On mobile the shift is the change in position since the last applied turn, times 100; on
        // desktop it is 0.05 times the axis. For example, on desktop an axis of 2 with
        // SensibilityX 10 gives a shift of 0.1 and a yaw of 1 degree.
        return inputManager.IsMobile ? 100 * (positionX - lastShift) : 0.05f * positionX;
    }

    public override bool Update()
    {
        IsRotating = false;
        
        Entity owner = GetOwner();
        if (owner == null)
            return false;

        Animator animator = owner.Animator;
        if (animator == null)
            return false;

        if (inputManager == null)
            return false;

        if (!inputManager.CanRotate)
            return false;

        if (isInterruped)
            return false;

        // While paused by a form, chat or tutorial, the behaviour stays alive without turning.
        if (disableRotation)
            return true;

        float position = GetXPosition();
        float shift = GetShift(position);

        if (shift != 0)
        {
            float speed = GetRotateSpeed();
            Quaternion qr = Quaternion.Euler(0, speed * shift, 0);

            // lastShift is updated only when a turn is applied, and only the mobile branch of
            // GetShift reads it.
            lastShift = position;

            if (owner.RpgData != null)
            {
                if (owner.RpgData.FreeCamera || owner.RpgData.IsDead)
                {
                    owner.RpgData.Direction = qr*owner.RpgData.Direction;
                }
                else
                {
                    // Multiplying on the right applies the yaw in the owner's local frame.
                    owner.Rotation = owner.Rotation*qr;
                }
            }

            IsRotating = true;
        }

        return true;
    }

    float GetXPosition()
    {
        return inputManager.IsMobile ? inputManager.RotateXZ.x : Input.GetAxis("Mouse X");
    }

    public override void Dispose()
    {
        if (inputManager != null)
        {
            inputManager.OnStopRotate();
        }

        // Resetting the fields lets the next mobile delta start from zero, and rotation is not
        // left paused.
        lastShift = 0;
        disableRotation = false;

        base.Dispose();
    }

    public override void OnShowForm(FormType formType)
    {
        // Uses the same form list that interrupts MoveBehaviour, but here it only pauses rotation.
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
                    disableRotation = true;
                }
                break;
        }
    }

    public override void OnHideForm(FormType formType)
    {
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
                    disableRotation = false;
                }
                break;
        }
    }

    protected override bool CanInterrupt(BehaviourType reason)
    {
        // Only ExtraAttack can interrupt rotation.
        switch (reason)
        {
            case BehaviourType.ExtraAttack:
                return true;
            default:
                return false;
        }
    }

    public override void OnChatShow()
    {
        disableRotation = true;
    }

    public override void OnChatHide()
    {
        disableRotation = false;
    }

    public override void OnTutorialShow()
    {
        disableRotation = true;
    }

    public override void OnTutorialHide()
    {
        disableRotation = false;
    }
}
