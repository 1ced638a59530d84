/*
 * Drives one upgrade comparison line. The root control's own Text is the title, and its Old and
 * New child images are bars whose fill shows the old and new value. The properties read or write
 * those parts, and Show or Hide toggle the root. A missing part makes getters return an empty
 * string or 0 and makes setters do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

internal class UpgradeInfoHelper
{
    private GuiControl root;
    private Text title;
    private Image newBar;
    private Image oldBar;

    public UpgradeInfoHelper(GuiControl rt)
    {
        // With a null root every field stays null, so all members of the helper do nothing.
        if (rt == null) return;
        root = rt;
        title = root.GetComponent<Text>();
        GuiControl point = null;
        point = root.Find("Old");
        if (point != null)
            oldBar = point.GetComponent<Image>();
        point = root.Find("New");
        if (point != null)
            newBar = point.GetComponent<Image>();
    }

    public string Title
    {
        get
        {
            if (title != null)
                return title.text;

            return string.Empty;
        }

        set
        {
            if (title != null)
                title.text = value;
        }
    }

    public float OldValue {
        get
        {
            if (oldBar != null)
                return oldBar.fillAmount;

            return 0;
        }

        set
        {
            if (oldBar != null)
                oldBar.fillAmount = value;
        }
    }

    public float NewValue {
        get
        {
            if (newBar != null)
                return newBar.fillAmount;

            return 0;
        }

        set
        {
            if (newBar != null)
                newBar.fillAmount = value;
        }
    }

    public void Show()
    {
        if (root != null)
            root.gameObject.SetActive(true);
    }

    public void Hide()
    {
        if (root != null)
            root.gameObject.SetActive(false);
    }
}
