/*
 * Places a text and an image side by side inside this object's width. LateUpdate recomputes the
 * positions when the container width, the text's preferred width or the image width changes. There
 * are three layouts: the pair centred with the text first, the image placed right after
 * left-aligned text, or the pair centred with the image first when invert is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextImageAligner : MonoBehaviour
{
    const float Space = 6;

    public Text text;
    public Image image;
    public bool left;
    public bool invert;

    float TextOriginalPos;

    float Width = -1f, TextWidth = -1f, ImageWidth = -1f;

    bool textPosInited = false;

    public void Start()
    {
        RectTransform rect = GetComponent<RectTransform>();
        if (rect != null)
        {
            Width = rect.sizeDelta.x;
        }
    }

    float lastW = -1f;
	public void LateUpdate () 
    {
        bool needUpdate = false;

        if (Width == -1f)
        {
            RectTransform rect = GetComponent<RectTransform>();
            if (rect != null)
            {
                Width = rect.sizeDelta.x;
            }

            if (Width == -1f)
                return;
        }

        // Width is only read while it is −1, so this is true only until the first Recalculate
        // stores lastW.
        if (lastW != Width)
        {
            needUpdate = true;
        }

        #region Update
        if (text != null)
        {
            if (!textPosInited)
            {
                TextOriginalPos = 0;
                textPosInited = true;
            }

            if (!object.Equals(TextWidth, text.preferredWidth))
            {
                needUpdate = true;
            }
        }
        else
            return;
        #endregion

        #region Update
        if (image != null)
        {
            if (!object.Equals(ImageWidth, image.rectTransform.sizeDelta.x))
            {
                needUpdate = true;
            }
        }
        else
            return;
        #endregion

        if (needUpdate)
        {
            Recalculate();
        }
	}

    public void Recalculate()
    {
        if (text == null || image == null)
            return;

        TextWidth = text.preferredWidth;
        ImageWidth = image.rectTransform.sizeDelta.x;
        // invert overrides left: any combination that includes invert uses the image-first layout.
        if (!left && !invert)
        {
            // Centred, text first, with Width 200, text 100 and image 30: the spare space is
            // (200−100−30−6)/2 = 32, so the text starts at 32 and the image at 32+100+6 = 138.
            float emptySpace = (Width - TextWidth - ImageWidth - Space) / 2;
            text.rectTransform.anchoredPosition = new Vector2(TextOriginalPos + emptySpace, text.rectTransform.anchoredPosition.y);
            float imageStart = emptySpace + TextWidth + Space;
            image.rectTransform.anchoredPosition = new Vector2(imageStart, image.rectTransform.anchoredPosition.y);
        }
        else if (!invert)
        {
            // Only the image moves, to the text width plus Space; the text keeps its position.
            float textMove = TextWidth + Space;
            image.rectTransform.anchoredPosition = new Vector2(TextOriginalPos + textMove, image.rectTransform.anchoredPosition.y);
        }
        else
        {
            //расчитываем необходимое нам смещение x
            float textMove = (Width - TextWidth - ImageWidth) / 2 - Space;
            //ставим изображение в начало
            image.rectTransform.anchoredPosition = new Vector2(textMove, image.rectTransform.anchoredPosition.y);
            //расчитываем начало текста
            float emptySpace = textMove + ImageWidth + Space;
            // With Width 200, text 100 and image 30, the image was placed at (200−100−30)/2 − 6 =
            // 29, so the text starts at 29+30+6 = 65.
            text.rectTransform.anchoredPosition = new Vector2(emptySpace, text.rectTransform.anchoredPosition.y);
        }

        lastW = Width;
    }
}
