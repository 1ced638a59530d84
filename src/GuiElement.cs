/*
 * Wraps a GuiControl's game object and computes its bounding rectangle in screen space. Rectangle
 * converts the four world corners of the RectTransform to screen points through the UI camera and
 * returns the smallest rectangle that contains them. SetActive only records clipping in IsClipped.
 */
using System;
using UnityEngine;

class GuiElement
{
    private RectTransform rectangle = null;
    private GameObject rootObj = null;
    /// <summary>
    /// Reused corner buffer; after Rectangle runs it holds screen coordinates, not world ones.
    /// </summary>
    private Vector3[] corners = new Vector3[4];

    public Boolean IsClipped { get; private set; }

    public GuiElement(GuiControl control) { if (control != null) rootObj = control.gameObject; }

    public virtual GameObject Root
    {
        get { return rootObj; }
        protected set { rootObj = value; } 
    }

    public Rect Rectangle
    {
        get
        {
            // The RectTransform is cached on first access, so Root must already be set by then.
            if (rectangle == null)
                rectangle = Root.GetComponent<RectTransform>();

            rectangle.GetWorldCorners(corners);

            float xMin = float.PositiveInfinity;
            float xMax = float.NegativeInfinity;
            float yMin = float.PositiveInfinity;
            float yMax = float.NegativeInfinity;

            for (int i = 0; i < 4; i++)
            {
                Vector3 screenCoord = RectTransformUtility.WorldToScreenPoint(Utils3D.FindUiCamera().camera, corners[i]);
                if (screenCoord.x < xMin)
                    xMin = screenCoord.x;
                if (screenCoord.x > xMax)
                    xMax = screenCoord.x;
                if (screenCoord.y < yMin)
                    yMin = screenCoord.y;
                if (screenCoord.y > yMax)
                    yMax = screenCoord.y;
                corners[i] = screenCoord;
            }

            // Min and max are taken over all four points, so a rotated element yields its
            // axis-aligned bounding box.
            return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
        }
    }

    public virtual void SetActive(bool active) { IsClipped = !active; }
}
