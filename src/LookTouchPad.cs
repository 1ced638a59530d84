using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The look area: a finger that lands on the pad's screen rect turns and aims the hero while it
/// stays down. Position is the finger's place relative to the pad centre, in pad sizes, so the
/// turn comes from its change between frames. Presses that land on an attached control (the jump
/// button) are left to it.
/// </summary>
class LookTouchPad : IJoystick
{
    private List<IJoystick> joysticks = new List<IJoystick>();
    private GuiElement element;
    private bool touched = false;
    private int fingerId = -1;

    public void AddJoystick(IJoystick joystick)
    {
        if (joystick != null && !joysticks.Contains(joystick))
            joysticks.Add(joystick);
    }

    protected virtual void Start()
    {
        GuiControl control = GetComponent<GuiControl>();
        if (control != null)
            element = new GuiElement(control);
    }

    protected virtual void Update()
    {
        UpdateTouchZone();
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            if (touch.phase == TouchPhase.Began && fingerId == -1 && touchZone.Contains(touch.position) && !OnAttached(touch.position))
            {
                fingerId = touch.fingerId;
                Press(touch.position);
            }
            else if (touch.fingerId == fingerId)
            {
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    EndTouch();
                }
                else
                {
                    fingerCurrPos = touch.position;
                    position = ComputePosition(fingerCurrPos.x, fingerCurrPos.y);
                }
            }
        }
    }

    private bool OnAttached(Vector2 point)
    {
        for (int i = 0; i < joysticks.Count; i++)
        {
            if (joysticks[i] != null && joysticks[i].ZoneContains(point))
                return true;
        }
        return false;
    }

    private void Press(Vector2 point)
    {
        touched = true;
        fingerDownPos = point;
        fingerCurrPos = point;
        position = ComputePosition(point.x, point.y);
    }

    public override void UpdateTouchZone()
    {
        if (element != null && element.Root != null && element.Root.activeInHierarchy)
            touchZone = element.Rectangle;
        else
            touchZone = new Rect(0, 0, 0, 0);
    }

    public override bool Touched
    {
        get { return touched; }
    }

    public override bool BeginTouch()
    {
        UpdateTouchZone();
        Vector2 point = Input.mousePosition;
        if (touchZone.Contains(point) && !OnAttached(point))
        {
            Press(point);
            return true;
        }
        return false;
    }

    public override void EndTouch()
    {
        touched = false;
        fingerId = -1;
        fingerDownPos = Vector2.zero;
        fingerCurrPos = Vector2.zero;
        position = Vector2.zero;
    }

    protected override Vector2 ComputePosition(float x, float y)
    {
        if (touchZone.width <= 0 || touchZone.height <= 0)
            return Vector2.zero;
        return base.ComputePosition(x, y);
    }
}
