using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scrolls a ScrollRect while this object is held down. Pointer down and pointer up set and clear a
/// pressed flag, and focus changes or disabling also clear it. Each frame, Update moves the
/// normalized position toward 1 when Forward is set and toward 0 otherwise. This happens on each
/// axis the ScrollRect allows, and only when the content is larger than the view.
/// </summary>
public class ManualScroller : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public ScrollRect Scroll;
    public float Speed;
    public bool Forward;

    private bool _pressed = false;

    /// <summary>
    /// The size of the scroll view in whole units, with fractions cut off.
    /// </summary>
    private int _width
    {
        get
        {
            if (Scroll != null)
                return (int)Scroll.GetComponent<RectTransform>().rect.size.x;
            else return 0;
        }
    }

    private int _height
    {
        get
        {
            if (Scroll != null)
                return (int)Scroll.GetComponent<RectTransform>().rect.size.y;
            else return 0;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        _pressed = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        _pressed = false;
    }

    /// <summary>
    /// Clearing on focus change keeps scrolling from continuing when the pointer-up event is lost.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        _pressed = false;
    }

    private void OnDisable()
    {
        _pressed = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (!_pressed)
            return;

        if (Scroll == null)
            return;

        if (Scroll.content == null)
            return;

        if (Scroll.horizontal)
        {
            // Scrolls only when the content's sizeDelta width exceeds the view width.
            if (Scroll.content.sizeDelta.x - _width > 0)
            {
                // Step per frame as a fraction of content width: Speed 10 over content 2000 gives
                // 0.005 per frame, so speed depends on frame rate.
                float limit = Speed / Scroll.content.sizeDelta.x; // move scroll
                if (Forward)
                {
                    // Clamps to 1 at the end instead of stepping past it.
                    if ((Scroll.horizontalNormalizedPosition + limit) < 1)
                        Scroll.horizontalNormalizedPosition += limit;
                    else Scroll.horizontalNormalizedPosition = 1;
                }
                else
                {
                    // Backward movement clamps to 0 in the same way.
                    if ((Scroll.horizontalNormalizedPosition - limit) > 0)
                        Scroll.horizontalNormalizedPosition -= limit;
                    else Scroll.horizontalNormalizedPosition = 0;
                }
            }
        }

        if (Scroll.vertical)
        {
            if (Scroll.content.sizeDelta.y - _height > 0)
            {
                // Same step rule vertically, as a fraction of the content's sizeDelta height.
                float limit = Speed / Scroll.content.sizeDelta.y;    // move scroll
                if (Forward)
                {
                    if ((Scroll.verticalNormalizedPosition + limit) < 1)
                        Scroll.verticalNormalizedPosition += limit;
                    else Scroll.verticalNormalizedPosition = 1;
                }
                else
                {
                    if ((Scroll.verticalNormalizedPosition - limit) > 0)
                        Scroll.verticalNormalizedPosition -= limit;
                    else Scroll.verticalNormalizedPosition = 0;
                }
            }
        }
    }
}
