/*
 * Replaces ScrollRect's own wheel scrolling with velocity impulses. Start stores 32 times the
 * sensitivity and sets the sensitivity to zero, and Update adds one impulse on each frame the
 * wheel turns over this rect.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
class ScrollSmoothBehaviour : MonoBehaviour
{
  private const float SCROLL_SPEED = 32;

  ScrollRect scroll;
  float speed;
  float lastDirection = 0f;

  void Start()
  {
    scroll = GetComponent<ScrollRect>();
    if (scroll != null)
    {
      // With sensitivity 1, speed is 32, so a wheel value of 0.1 adds -3.2 to the vertical
      // velocity.
      speed = scroll.scrollSensitivity * SCROLL_SPEED;
      scroll.scrollSensitivity = 0;
    }
  }

  void Update()
  {
    var wheel = Input.GetAxis("Mouse ScrollWheel");
    if (wheel != 0 && IsPointerOver())
    {
      lastDirection = wheel;
    }

    if (scroll != null && scroll.vertical && lastDirection != 0)
    {
      scroll.velocity += new Vector2(0, -speed * lastDirection);
      lastDirection = 0;
    }
  }

  private bool IsPointerOver()
  {
    var rect = transform as RectTransform;
    if (rect == null)
    {
      return false;
    }
    var canvas = GetComponentInParent<Canvas>();
    // Overlay canvases need a null camera for the screen-point test.
    var cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
    return RectTransformUtility.RectangleContainsScreenPoint(rect, Input.mousePosition, cam);
  }
}
