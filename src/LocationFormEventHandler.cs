/*
 * Forwards joystick press and release events to the left and right joysticks and the input manager
 * passed to Init. Until Init runs, every handler does nothing.
 */
using System;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

[Obfuscation(Exclude = true, ApplyToMembers = true)]
internal class LocationFormEventHandler : MonoBehaviour
{
    private IJoystick ljoystick;
    private IJoystick rjoystick;
    private UserInputManager inputManager;
    private bool holdRJoystick;

    public void Init(IJoystick ljoystick, IJoystick rjoystick, UserInputManager inputManager)
    {
        this.ljoystick = ljoystick;
        this.rjoystick = rjoystick;
        this.inputManager = inputManager;
    }

    public void OnLJoystickDown()
    {
        if (ljoystick != null)
            ljoystick.OnDownPress();
    }

    public void OnLJoystickUp()
    {
        if (ljoystick != null)
            ljoystick.EndTouch();
    }

    /// <summary>
    /// A press on the right joystick counts only while the input manager reports that the primary
    /// attack is available.
    /// </summary>
    public void OnRJoystickDown()
    {
        if (inputManager != null && rjoystick != null && inputManager.CheckIfPrimaryAttackAvailable())
            rjoystick.OnDownPress();
    }

    /// <summary>
    /// Releasing the right joystick always ends the touch, even if the press was ignored.
    /// </summary>
    public void OnRJoystickUp()
    {
        if (rjoystick != null)
            rjoystick.EndTouch();

        holdRJoystick = false;
    }

    private void Update()
    {
    }
}
