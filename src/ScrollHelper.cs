/*
 * Shows only the frames of the form that overlap a screen rectangle and switches the rest off,
 * optionally vibrating when a frame comes back unclipped. Initialize must be called before the
 * first Update, since Update reads the form directly. Static helpers test rectangle overlap and
 * containment. Private helpers walk the transform hierarchy or convert a RectTransform to a screen
 * rectangle.
 */
using UnityEngine;
using UnityEngine.UI;

class ScrollHelper : MonoBehaviour
{
    GuiForm form;
    Rect scrollRect;
    bool vibrate;
    ScrollRect scroller;
    Vector2 accum;
    bool alwaysMove;

    Vector3[] corners = new Vector3[4];

    public void Initialize(GuiForm form, Rect rect, bool vibrate,ScrollRect scroller, bool alwaysMove)
    {
        this.form = form;
        this.scrollRect = rect;
        this.vibrate = vibrate;
        this.scroller = scroller;
        this.alwaysMove = alwaysMove;
    }

    /// <summary>
    /// Walks up from the object's parent, so the object itself being the scroller's GameObject does
    /// not count.
    /// </summary>
    bool IsScrollerChild(GameObject obj)
    {
        if (obj == null)
            return false;
        if (scroller == null)
            return false;
        Transform cur = obj.transform.parent;
        while (cur != null)
        {
            if (cur.gameObject == scroller.gameObject)
                return true;
            cur = cur.parent;
        }
        return false;
    }

    /// <summary>
    /// Returns the nearest NavigationBehaviour on an ancestor, starting at the parent; returns null
    /// if obj or scroller is null.
    /// </summary>
    NavigationBehaviour GetNavComponent(GameObject obj)
    {
        if (obj == null)
            return null;
        if (scroller == null)
            return null;
        Transform cur = obj.transform.parent;
        while (cur != null)
        {
            var comp = cur.GetComponent<NavigationBehaviour>();
            if (comp != null)
            {
                return comp;
            }
            cur = cur.parent;
        }
        return null;
    }

    Rect lastRect;
    GameObject lastSelection;
    void Update()
    {
        for (int i = 0; i < form.GetFramesCount(); i++)
        {
            GuiElement frame = form.GetFrame(i);
            if (frame == null)
                continue;
            // Clipped state is sampled before SetActive, so a frame that turns from clipped to
            // unclipped during this call can trigger the vibration.
            bool wasClipped = frame.IsClipped;
            if (Intersect(frame.Rectangle, scrollRect))
            {
                frame.SetActive(true);
            }
            else
            {
                frame.SetActive(false);
            }
            if (wasClipped && !frame.IsClipped && vibrate)
            {
                VibrationManager.Instance.Play(24);
            }
        }
    }

    /// <summary>
    /// Screen-space bounding box of the transform, projected through the UI camera; the shared
    /// corners array is overwritten with the screen points.
    /// </summary>
    private Rect GetRectangle(RectTransform rectangle)
    {
        rectangle.GetWorldCorners(corners);

        float minx = Mathf.Infinity;
        float maxx = Mathf.NegativeInfinity;
        float miny = Mathf.Infinity;
        float maxy = Mathf.NegativeInfinity;

        for (int i = 0; i < 4; i++)
        {
            Vector3 p = RectTransformUtility.WorldToScreenPoint(Utils3D.FindUiCamera().camera, corners[i]);
            if (p.x < minx)
                minx = p.x;
            if (p.x > maxx)
                maxx = p.x;
            if (p.y < miny)
                miny = p.y;
            if (p.y > maxy)
                maxy = p.y;
            corners[i] = p;
        }

        return new Rect(minx, miny, maxx - minx, maxy - miny);
    }

    protected virtual float FastScrollSpeed
    {
        get { return 1.5f; }
    }

    /// <summary>
    /// Strict overlap test: rectangles that only share an edge, such as (0,0,10,10) and
    /// (10,0,10,10), do not intersect.
    /// </summary>
    public static bool Intersect(Rect a, Rect b)
    {
        bool cond1 = a.x < b.xMax;
        bool cond2 = a.xMax > b.x;
        bool cond3 = a.y < b.yMax;
        bool cond4 = a.yMax > b.y;
        return cond1 && cond2 && cond3 && cond4;
    }

    /// <summary>
    /// True only when A lies strictly inside B, with no edge touching.
    /// </summary>
    public static bool AInsideB(Rect A, Rect B)
    {
        bool cond1 = A.x > B.x;
        bool cond2 = A.xMax < B.xMax;
        bool cond3 = A.y > B.y;
        bool cond4 = A.yMax < B.yMax;
        return cond1 && cond2 && cond3 && cond4;
    }

    /// <summary>
    /// Converts pixel coordinates to fractions of the screen size; for example, x 540 on a
    /// 1080-wide screen becomes 0.5.
    /// </summary>
    private Rect GetRectNormalized(Rect r)
    {
        var x = r.x / Screen.width;
        var y = r.y / Screen.height;
        var width = r.width / Screen.width;
        var height = r.height / Screen.height;
        return new Rect(x, y, width, height);
    }
}
