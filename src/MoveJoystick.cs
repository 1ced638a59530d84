/*
 * An on-screen virtual joystick, driven by touches or by the mouse through BeginTouch and
 * EndTouch. Each frame, Update calls UpdateJoystick to scan the touches. A touch that begins
 * inside the touch zone claims the stick for its finger and recenters the base texture on it.
 * While the stick is held, Update clamps the finger to the zone, calls MoveForward or MoveBack by
 * direction and places the handle. ResetJoystick puts the base back at its starting inset and
 * clears the shared finger and position state.
 */
using System;
using System.Linq;
using UnityEngine;

class MoveJoystick : IJoystick {
    /// <summary>
    /// Set when a touch or mouse press claims the stick, and cleared only by ResetJoystick.
    /// </summary>
    protected bool mouseDown = false;
    /// <summary>
    /// -1 means no finger owns the stick.
    /// </summary>
    private int lastFingerId = -1;

    private new GUITexture texture;
    private GUITexture handle;

    /// <summary>
    /// Records the starting insets of the base and of its child "Stick" handle, so that
    /// ResetJoystick and MoveGuiBack can return to them.
    /// </summary>
    protected virtual void Start()
    {
        texture = GetComponent<GUITexture>();
        if (texture != null)
        {
            Transform stick = Utils3D.FindTransformByName(texture.transform, "Stick");
            handle = stick.GetComponent<GUITexture>();

            UpdateTouchZone();

            externalCirclePosition = new Vector2(texture.pixelInset.x, texture.pixelInset.y);
            internalCirclePosition = new Vector2(handle.pixelInset.x, handle.pixelInset.y);
        }
    }

    public virtual void MoveGui(float x, float y)
    {
        // Centers the handle on (x, y): a 64-wide handle at x=200 gets inset x=168.
        float newX = x - (handle.pixelInset.width / 2);
        float newY = y - (handle.pixelInset.height / 2);
        handle.pixelInset = new Rect(newX, newY, handle.pixelInset.width, handle.pixelInset.height);
    }

    protected virtual void MoveGuiBack()
    {
        Vector2 position = new Vector2(handle.pixelInset.x, handle.pixelInset.y);
        Vector2 direction = position - internalCirclePosition;
        // The squared distance is compared with idleRadius as it stands, and the handle stops once
        // it is within that.
        if (Vector2.SqrMagnitude(direction) > idleRadius)
        {
            // A factor of 10*deltaTime closes about a sixth of the gap per frame at 60 fps.
            Vector2 move = Vector2.Lerp(position, internalCirclePosition, 10 * Time.deltaTime);
            handle.pixelInset = new Rect(move.x, move.y, handle.pixelInset.width, handle.pixelInset.height);
        }
    }

    private bool ExecuteAction(Touch touch)
    {
        // A new touch is tried first as a claim; a Began touch from the owning finger fails that
        // claim and is treated as a move instead.
        if (touch.phase == TouchPhase.Began && OnTouchBegan(touch))
        {
            return true;
        }
        else if (lastFingerId == touch.fingerId)
        {
            OnTouchMove(touch);
            return true;
        }

        return false;
    }

    protected Vector2 UpdateJoystick()
    {
        int touchCount = Input.touchCount;
        Vector2 lastTouchPosition = Vector2.zero;
        if (touchCount > 0)
        {
            // The scan stops at the first touch that claims or moves the stick; if no touch does,
            // zero is returned.
            for (int i = 0; i < touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);

                if (ExecuteAction(touch))
                {
                    lastTouchPosition = touch.position;
                    break;
                }
            }
        }
        else
        {
            // With no finger on screen, the stick is released.
            ResetJoystick();
        }

        return lastTouchPosition;
    }

    protected virtual void Update()
    {
        Vector2 touchPosition = UpdateJoystick();

        if (mouseDown)
        {
            fingerCurrPos = touchPosition;

            float fingerClampX = Mathf.Clamp(fingerCurrPos.x, touchZone.min.x, touchZone.max.x);
            float fingerClampY = Mathf.Clamp(fingerCurrPos.y, touchZone.min.y, touchZone.max.y);

            Vector2 fingerClamp = new Vector2(fingerClampX, fingerClampY);

            float guiX = fingerClamp.x;
            float guiY = fingerClamp.y;

            float xTouchDelta = fingerClamp.x - touchZone.center.x;
            float yTouchDelta = fingerClamp.y - touchZone.center.y;
            Vector2 touchDelta = new Vector2(xTouchDelta, yTouchDelta);
            float magnitude = touchDelta.magnitude;
            touchDelta.Normalize();
            // Clamping to the zone alone still lets diagonals reach past the rim; with a 300-high
            // zone, an offset of (150,150), about 212 long, is scaled down to 150.
            touchDelta *= Mathf.Min(magnitude, touchZone.height / 2);

            // These are 45° cones around up and down, so sideways input triggers neither, and an
            // exact diagonal counts as forward.
            if (Math.Abs(Vector2.Angle(new Vector2(0, 1), touchDelta)) <= 45f)//Go forward
            {
                MoveForward();
            }
            else if (Math.Abs(Vector2.Angle(new Vector2(0, -1), touchDelta)) <= 45f)//Back
            {
                MoveBack();
            }

            guiX = touchZone.center.x + touchDelta.x;
            guiY = touchZone.center.y + touchDelta.y;
            MoveGui(guiX, guiY);



            // Uses the clamped finger, not the capped handle offset.
            position = ComputePosition(fingerClampX, fingerClampY);
        }
        else
        {
            MoveGuiBack();
        }
    }

    protected bool OnTouchBegan(Touch touch)
    {
        if (touchZone.Contains(touch.position))
        {
            if (lastFingerId == -1 || lastFingerId != touch.fingerId)
            {
                lastFingerId = touch.fingerId;
                float fingerClampX = Mathf.Clamp(touch.position.x, touchZone.min.x, touchZone.max.x);
                float fingerClampY = Mathf.Clamp(touch.position.y, touchZone.min.y, touchZone.max.y);
                lastFingerId = touch.fingerId;
                // Moves the base under the finger and rebuilds the zone, so later clamps use a
                // zone centered on this touch.
                SetPosition(fingerClampX, fingerClampY);
                mouseDown = true;

                return true;
            }
        }
        return false;
    }

    private void SetPosition(float x, float y)
    {
        fingerDownPos = new Vector2(x, y);
        float w = texture.pixelInset.width;
        float h = texture.pixelInset.height;
        texture.pixelInset = new Rect((x - w / 2), (y - h / 2), w, h);
        UpdateTouchZone();
    }

    private void OnTouchMove(Touch touch)
    {
        fingerCurrPos = touch.position;
        float fingerClampX = Mathf.Clamp(fingerCurrPos.x, touchZone.min.x, touchZone.max.x);
        float fingerClampY = Mathf.Clamp(fingerCurrPos.y, touchZone.min.y, touchZone.max.y);
        position = ComputePosition(fingerClampX, fingerClampY);
        // The position is computed before the end check, and ResetJoystick then zeroes it.
        if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
        {
            ResetJoystick();
        }
    }

    public override void UpdateTouchZone()
    {
        // The zone is the base inset grown by 100 through ExtendZone.
        touchZone = ExtendZone(texture.pixelInset, 100f);
    }

    private void ResetJoystick()
    {
        // Keeps the size and restores only the origin.
        texture.pixelInset = new Rect(externalCirclePosition.x, externalCirclePosition.y, texture.pixelInset.width, texture.pixelInset.height);
        UpdateTouchZone();
        fingerDownPos = Vector2.zero;
        fingerCurrPos = Vector2.zero;
        position = Vector2.zero;
        lastFingerId = -1;
        mouseDown = false;
    }

    private void OnDisable()
    {
        ResetJoystick();
    }

    public override bool Touched
    {
        get { return mouseDown; }
    }

    /// <summary>
    /// The mouse counterpart of OnTouchBegan; it leaves lastFingerId unchanged.
    /// </summary>
    public override bool BeginTouch()
    {
        if (touchZone.Contains(Input.mousePosition))
        {
            SetPosition(Input.mousePosition.x, Input.mousePosition.y);
            mouseDown = true;
            return true;
        }
        return false;
    }

    public override void EndTouch()
    {
        ResetJoystick();
    }

    protected override Vector2 ComputePosition(float x, float y)
    {
        Vector2 position;
        // Inside the zone each axis runs from -0.5 to 0.5; with a 300-wide zone, 75 px right of
        // center gives 0.25.
        position.x = ((x - touchZone.center.x) / touchZone.width);
        position.y = ((y - touchZone.center.y) / touchZone.height);
        return position;
    }
}
