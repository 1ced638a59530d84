/*
 * Keeps a line image, on a child of a Text, sized to the visible text width and placed according
 * to the text's alignment, so that it follows that text. Update lazily finds the parent Text and
 * its own Image, and mirrors the text's enabled state onto the line. It also records the alignment
 * as horizontal and vertical orientation factors, together with the rect and preferred sizes.
 * Recalculate runs only when one of those values changed since the last frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class StrikeLine : MonoBehaviour
{
    Text Original;
    Image Line;

    /// <summary>
    /// Orientation factors: −1 for left or lower, 0 for centre or middle, 1 for right or upper,
    /// taken from Original.alignment.
    /// </summary>
    float x_orientation;
    float y_orientation;

    /// <summary>
    /// −1 is a starting value that differs from the first measured sizes, so the first complete
    /// Update recalculates unless a size happens to equal −1.
    /// </summary>
    float Width = -1f, TextWidth = -1f;
    float Height = -1f, TextHeight = -1f;

    void Start() 
    {
        if (transform.parent != null)
        {
            //получаем родительский текст
            Original = transform.parent.GetComponent<Text>();
        }
        Line = gameObject.GetComponent<Image>();
    }

    void Update()
    {
        if (Original == null)
        {
            if (transform.parent != null)
            {
                Original = transform.parent.GetComponent<Text>();
            }
            if (Original == null)
                return;
        }

        if (Line == null)
        {
            Line = gameObject.GetComponent<Image>();
            if (Line == null)
                return;
        }

        // The line follows the text's enabled flag every frame, even when nothing else changes.
        var status = Original.enabled;
        if (Line.enabled != status)
        {
            Line.enabled = status;
        }

        bool needUpdate = false;

        #region Update params
        // Each case changes an orientation only when it differs, so needUpdate marks a real change
        // rather than firing every frame.
        switch (Original.alignment)
        {
            case TextAnchor.LowerCenter:
                {
                    if (x_orientation != 0)
                    {
                        needUpdate = true;
                        x_orientation = 0;
                    }
                    if (y_orientation != -1)
                    {
                        needUpdate = true;
                        y_orientation = -1;
                    }
                }
                break;
            case TextAnchor.MiddleCenter:
                {
                    if (x_orientation != 0)
                    {
                        needUpdate = true;
                        x_orientation = 0;
                    }
                    if (y_orientation != 0)
                    {
                        needUpdate = true;
                        y_orientation = 0;
                    }
                }
                break;
            case TextAnchor.UpperCenter:
                {
                    if (x_orientation != 0)
                    {
                        needUpdate = true;
                        x_orientation = 0;
                    }
                    if (y_orientation != 1)
                    {
                        needUpdate = true;
                        y_orientation = 1;
                    }
                }
                break;
            case TextAnchor.LowerLeft:
                {
                    if (x_orientation != -1)
                    {
                        needUpdate = true;
                        x_orientation = -1;
                    }
                    if (y_orientation != -1)
                    {
                        needUpdate = true;
                        y_orientation = -1;
                    }
                }
                break;
            case TextAnchor.MiddleLeft:
                {
                    if (x_orientation != -1)
                    {
                        needUpdate = true;
                        x_orientation = -1;
                    }
                    if (y_orientation != 0)
                    {
                        needUpdate = true;
                        y_orientation = 0;
                    }
                }
                break;
            case TextAnchor.UpperLeft:
                {
                    if (x_orientation != -1)
                    {
                        needUpdate = true;
                        x_orientation = -1;
                    }
                    if (y_orientation != 1)
                    {
                        needUpdate = true;
                        y_orientation = 1;
                    }
                }
                break;
            case TextAnchor.LowerRight:
                {
                    if (x_orientation != 1)
                    {
                        needUpdate = true;
                        x_orientation = 1;
                    }
                    if (y_orientation != -1)
                    {
                        needUpdate = true;
                        y_orientation = -1;
                    }
                }
                break;
            case TextAnchor.MiddleRight:
                {
                    if (x_orientation != 1)
                    {
                        needUpdate = true;
                        x_orientation = 1;
                    }
                    if (y_orientation != 0)
                    {
                        needUpdate = true;
                        y_orientation = 0;
                    }
                }
                break;
            case TextAnchor.UpperRight:
                {
                    if (x_orientation != 1)
                    {
                        needUpdate = true;
                        x_orientation = 1;
                    }
                    if (y_orientation != 1)
                    {
                        needUpdate = true;
                        y_orientation = 1;
                    }
                }
                break;
            default:
                break;
        }
        #endregion
        #region Update sizes
        // object.Equals on the boxed floats compares exact values, so any change of the rect size,
        // however small, triggers a recalculation.
        if (!object.Equals(Width, Original.rectTransform.sizeDelta.x))
        {
            Width = Original.rectTransform.sizeDelta.x;
            needUpdate = true;
        }
        float txtWidth = Mathf.Min(Original.preferredWidth, Original.rectTransform.sizeDelta.x); //чтобы не выйти за пределы, рассчет по фактически можно только в уже позиционированном тексте

        if (!object.Equals(TextWidth, txtWidth))
        {
            TextWidth = txtWidth;
            needUpdate = true;
        }

        if (!object.Equals(Height, Original.rectTransform.sizeDelta.y))
        {
            Height = Original.rectTransform.sizeDelta.y;
            needUpdate = true;
        }
        // As with width, the text height is capped at the rect height; a preferredHeight of 80 in
        // a 50-high rect gives 50, which leaves no vertical gap.
        float txtHeight = Mathf.Min(Original.preferredHeight, Original.rectTransform.sizeDelta.y);

        if (!object.Equals(TextHeight, txtHeight))
        {
            TextHeight = txtHeight;
            needUpdate = true;
        }
        #endregion

        // Only the text's size and alignment set the flag; the line's own height is read inside
        // Recalculate but not watched.
        if (needUpdate)
        {
            Recalculate();
        }
    }

    /// <summary>
    /// Worked example with a rect of 200 by 50, text of 120 by 30 and a line height of 4:
    /// textEmptySpaceX is 40 and textEmptySpaceY is (50−30)/2 − 4 − 2 = 4.
    /// </summary>
    void Recalculate()
    {
        //вычисляем смещение x
        float textEmptySpaceX = (Width - TextWidth) / 2f;
        //вычисляем смещение y
        float textEmptySpaceY = (Height - TextHeight) / 2f - Line.rectTransform.sizeDelta.y - 2;
        // The line takes the measured text width and keeps its own height.
        Line.rectTransform.sizeDelta = new Vector2(TextWidth, Line.rectTransform.sizeDelta.y);
        // Offsets scale by orientation: with the example above, upper-left alignment gives (−40,
        // 4), middle-center gives (0, 0) and lower-right gives (40, −4).
        Line.rectTransform.anchoredPosition = new Vector3(x_orientation * textEmptySpaceX, y_orientation * textEmptySpaceY, 0);
    }
}
