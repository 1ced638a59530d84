/*
 * Update polls the touches. It tracks the first touch that begins inside the zone by its fingerId
 * until that touch ends or is cancelled. Mouse input comes in instead through BeginTouch and
 * EndTouch, which are called from outside. Press and Release set the state that Touched and Tap
 * read, and pass the jump state on through CanJump.
 */
using UnityEngine;

/// <summary>
/// The jump button: a GUITexture whose rect is the touch zone. Each press inside it gives one Tap.
/// </summary>
class JumpJoystick : IJoystick
{
    private GUITexture button;
    private bool pressed = false;
    private bool tapped = false;
    /// <summary>
    /// A value of -1 means no finger is tracked. Only one finger is followed at a time, so a second
    /// touch starting while the button is held is ignored.
    /// </summary>
    private int fingerId = -1;

    protected virtual void Start()
    {
        button = GetComponent<GUITexture>();
    }

    protected virtual void Update()
    {
        if (button == null)
            return;
        // The rect is set by the form after the component is added, so the zone follows it.
        UpdateTouchZone();

        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            if (touch.phase == TouchPhase.Began && fingerId == -1 && touchZone.Contains(touch.position))
            {
                fingerId = touch.fingerId;
                Press(touch.position);
            }
            else if (touch.fingerId == fingerId && (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled))
            {
                Release();
            }
        }
    }

    public override void UpdateTouchZone()
    {
        if (button != null)
            touchZone = button.pixelInset;
    }

    public override bool Touched
    {
        get { return pressed; }
    }

    public override bool Tap
    {
        get
        {
            bool result = tapped;
            // Reading Tap clears it, so reading it twice after one press gives true and then
            // false.
            tapped = false;
            return result;
        }
    }

    public override bool BeginTouch()
    {
        UpdateTouchZone();
        if (touchZone.Contains(Input.mousePosition))
        {
            Press(Input.mousePosition);
            return true;
        }
        return false;
    }

    public override void EndTouch()
    {
        Release();
    }

    private void Press(Vector2 point)
    {
        pressed = true;
        tapped = true;
        fingerDownPos = point;
        position = ComputePosition(point.x, point.y);
        CanJump(true);
    }

    private void Release()
    {
        // Without this guard, an ended touch or an EndTouch with no press before it would call
        // CanJump(false) again.
        if (!pressed)
            return;
        pressed = false;
        // Freeing the finger lets the next touch that begins inside the zone take over the button.
        fingerId = -1;
        position = Vector2.zero;
        CanJump(false);
    }
}
