/*
 * Adds swipe navigation over the hero list to GuiForm. A press inside a screen-scaled zone,
 * followed by a quick horizontal release, steps personId forward or back with wrap-around, plays a
 * click with vibration and rebuilds the hero through PutHeroModel. SwipePerson reads this frame's
 * button-down and button-up state, so it has to be called every frame.
 */
using UnityEngine;
using UnityEngine.UI;

abstract class PersonGuiForm : GuiForm
{
  /// <summary>
  /// Zone sizes are in reference units, scaled by config.ScreenCoef in Bounds.
  /// </summary>
  private const int SWIPE_ZONE_X = 1400;
  private const int SWIPE_ZONE_Y = 600;
  private const int SWIPE_ZONE_W = 1050;
  private const int SWIPE_ZONE_H = 1050;
  private const float SWIPE_DISTANCE = 80f;
  private const float SWIPE_TIME = 0.4f;
  private const bool DEBUG = false;

  private float swipeTime = 0;
  private Vector3 touchPosition;

  protected AppConfig config;
  private Profiler profiler;

  public PersonGuiForm(
    FormManager formManager,
    NetworkManager networkManager,
    EntityManager entityManager,
    AppConfig cfg,
    Profiler profiler,
    PlayerPersistentData playerData) :
    base(formManager, networkManager, entityManager, playerData)
  {
    config = cfg;
    this.profiler = profiler;
  }

  public virtual void OnChangePerson() { }

  protected virtual void MoveToNextPerson()
  {
    if (!IsOpen)
      return;

    personId++;
    // With six persons, index 5 wraps to 0.
    if (personId >= persons.Count) personId = 0;
    if (formManager != null)
      formManager.PlaySound("btn_click");
    VibrationManager.Instance.Play(1);
    PutHeroModel();
  }

  protected virtual void MoveToPrevPerson()
  {
    if (!IsOpen)
      return;

    personId--;
    // Index 0 wraps to 5.
    if (personId < 0) personId = persons.Count - 1;
    if (formManager != null)
      formManager.PlaySound("btn_click");
    VibrationManager.Instance.Play(1);
    PutHeroModel();
  }

  protected virtual void OnRender(object sender, System.EventArgs e)
  {
  }

  /// <summary>
  /// With ScreenCoef 1 and aspect 1, the integer half-width is 525, giving x 875 and width 1050,
  /// then y 75 and height 1050.
  /// </summary>
  protected virtual Rect Bounds()
  {
    if (config == null)
      return Rect.MinMaxRect(0f, 0f, 0f, 0f);

    var aspectCoef = config.ScreenAspectCoef;
    var swipeZoneOffsetX = (SWIPE_ZONE_X - SWIPE_ZONE_W / 2) * config.ScreenCoef;
    var swipeZoneBoundsX = (SWIPE_ZONE_X + SWIPE_ZONE_W / 2) * config.ScreenCoef * aspectCoef;
    var swipeZoneOffsetYX = (SWIPE_ZONE_H / 2) * config.ScreenCoef;
    var swipeZoneOffsetY = (SWIPE_ZONE_Y * config.ScreenCoef - swipeZoneOffsetYX);
    var swipeZoneHeight = swipeZoneOffsetYX * 2f;
    return new Rect(swipeZoneOffsetX, swipeZoneOffsetY, swipeZoneBoundsX - swipeZoneOffsetX, swipeZoneHeight);
  }

  protected Rect Normalize(Rect rect)
  {
    var X = rect.x / Screen.width;
    var Y = rect.y / Screen.height;
    var Width = rect.width / Screen.width;
    var Height = rect.height / Screen.height;
    return new Rect(X, Y, Width, Height);
  }

  protected bool SwipePerson()
  {
    // A press outside the zone keeps the old touch point and time, so a release is measured
    // against the last press that was inside the zone.
    if (Input.GetMouseButtonDown(0))
    {
      if (Bounds().Contains(Input.mousePosition))
      {
        touchPosition = Input.mousePosition;
        swipeTime = Time.time;
      }
    }
    if (Input.GetMouseButtonUp(0))
    {
      var diff = Time.time - swipeTime;
      // A move right of more than 80 pixels within 0.4 seconds selects the next person; a move
      // left selects the previous one. The method returns true only when a move happens.
      if (Input.mousePosition.x - touchPosition.x > SWIPE_DISTANCE)
      {
        if (diff < SWIPE_TIME)
        {
          MoveToNextPerson();
          return true;
        }
      }
      else if (Input.mousePosition.x - touchPosition.x < -SWIPE_DISTANCE && diff < SWIPE_TIME)
      {
        MoveToPrevPerson();
        return true;
      }
    }
    return false;
  }
}
