using System;
using UnityEngine;

/// <summary>
/// Base of the on-screen touch controls (move and shoot sticks, jump button, look pad). A control
/// owns a touch zone in screen pixels, reports whether it is held (Touched) and where (Position,
/// relative to the zone centre in zone sizes), and raises events for the actions done with it.
/// </summary>
abstract class IJoystick : MonoBehaviour
{
    public event EventHandler OnMoveForward;
    public event EventHandler OnMoveBack;
    public event EventHandler OnAim;
    public event EventHandler OnAttack;
    public event EventHandler OnJump;
    /// <summary>
    /// A jump-enabled control was pressed (OnCanJump) or let go (OnCannotJump).
    /// </summary>
    public event EventHandler OnCanJump;
    public event EventHandler OnCannotJump;

    protected ILogger logger;
    protected AppConfig config;
    protected bool isTouchPad;
    protected bool jumpEnabled;

    protected Rect touchZone;
    protected Vector2 fingerDownPos = Vector2.zero;
    protected Vector2 fingerCurrPos = Vector2.zero;
    protected Vector2 position = Vector2.zero;
    protected Vector2 externalCirclePosition = Vector2.zero;
    protected Vector2 internalCirclePosition = Vector2.zero;
    /// <summary>
    /// Squared pixel distance under which a released stick counts as back home.
    /// </summary>
    protected float idleRadius = 1f;

    public void CreateJoystick(ILogger logger, AppConfig config, bool isTouchPad, bool jumpEnabled = false)
    {
        this.logger = logger;
        this.config = config;
        this.isTouchPad = isTouchPad;
        this.jumpEnabled = jumpEnabled;
        if (logger != null)
            logger.Send("Joystick ~ " + GetType().Name + " created" + (isTouchPad ? ", touch pad" : string.Empty) + (jumpEnabled ? ", jump" : string.Empty), ErrorLevel.trace);
    }

    public Vector2 Position
    {
        get { return position; }
    }

    public abstract bool Touched { get; }

    /// <summary>
    /// True once for each press that asks for a jump; reading it consumes the press.
    /// </summary>
    public virtual bool Tap
    {
        get { return false; }
    }

    /// <summary>
    /// Starts a press at the mouse position; false when the mouse is outside the zone.
    /// </summary>
    public abstract bool BeginTouch();
    public abstract void EndTouch();
    public abstract void UpdateTouchZone();

    /// <summary>
    /// The point relative to the zone centre, in zone sizes.
    /// </summary>
    protected virtual Vector2 ComputePosition(float x, float y)
    {
        return new Vector2((x - touchZone.center.x) / touchZone.width, (y - touchZone.center.y) / touchZone.height);
    }

    public bool ZoneContains(Vector2 point)
    {
        return touchZone.Contains(point);
    }

    /// <summary>
    /// A press from the control's own UI event (pointer down).
    /// </summary>
    public virtual void OnDownPress()
    {
        if (BeginTouch() && jumpEnabled)
            Raise(OnCanJump);
    }

    public virtual void MoveForward()
    {
        Raise(OnMoveForward);
    }

    public virtual void MoveBack()
    {
        Raise(OnMoveBack);
    }

    public virtual void Aim()
    {
        Raise(OnAim);
    }

    public virtual void Attack()
    {
        Raise(OnAttack);
    }

    public virtual void Jump()
    {
        Raise(OnJump);
    }

    protected void CanJump(bool can)
    {
        Raise(can ? OnCanJump : OnCannotJump);
    }

    /// <summary>
    /// The zone grown by border pixels on each side.
    /// </summary>
    protected static Rect ExtendZone(Rect zone, float border)
    {
        return new Rect(zone.x - border, zone.y - border, zone.width + 2 * border, zone.height + 2 * border);
    }

    private void Raise(EventHandler handler)
    {
        if (handler != null)
            handler(this, EventArgs.Empty);
    }
}
