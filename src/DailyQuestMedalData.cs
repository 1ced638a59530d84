/*
 * Wraps one medal panel. The constructor finds the icon, count background and count text once, and
 * SetData fills the icon and count through FormManager. Active shows or hides the whole panel,
 * Clear blanks its contents, and Dispose only drops the held references.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

internal class DailyQuestMedalData
{
    private Image itemIcon;
    private Text countText;
    private GuiControl countPanel;
    private GuiControl itemPanel;
    private FormManager formManager;
    private bool active = true;

    public DailyQuestMedalData(FormManager formManager, GuiControl itemPanel)
    {
        this.formManager = formManager;
        this.itemPanel = itemPanel;

        GuiControl icon = itemPanel.Find("Icon");
        if (icon != null)
            itemIcon = icon.GetComponent<Image>();

        countPanel = itemPanel.Find("countBackground");

        GuiControl countTextGui = itemPanel.Find("CountText");
        if (countTextGui != null)
            countText = countTextGui.GetComponent<Text>();
    }

    /// <summary>
    /// A missing child control is skipped, so a panel without an icon or count text still accepts
    /// data.
    /// </summary>
    public void SetData(int iconId, int count)
    {
        if (itemIcon != null)        
            formManager.UpdateItemIcon(itemIcon, iconId);

        if (countText != null)
            countText.text = count.ToString();
    }

    public bool Active
    {
        get
        {
            return active;
        }

        set
        {
            active = value;

            if (itemPanel != null)
                itemPanel.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Also hides the count background; the panel itself stays active.
    /// </summary>
    public void Clear()
    {
        if (itemIcon != null)
        {
            itemIcon.sprite = null;
        }

        if(countText != null)
        {
            countText.text = string.Empty;
        }

        if(countPanel != null)
        {
            countPanel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Releases references without destroying scene objects. After this, each method skips its
    /// control updates because every field it checks is null.
    /// </summary>
    public void Dispose()
    {
        itemPanel = null;
        itemIcon = null;
        countText = null;
        countPanel = null;
        formManager = null;
    }
}
