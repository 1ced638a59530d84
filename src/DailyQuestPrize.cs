/*
 * Wraps one reward panel. The constructor finds the panel's own Image and its count children,
 * SetData draws an icon and a count through the form manager, and Active shows or hides the whole
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// shows a single reward item with its icon and count
/// </summary>
class DailyQuestPrize
{
    private Image itemIcon;
    private Text countText;
    
    private GuiControl countPanel;
    private GuiControl itemPanel;
    
    private FormManager formManager;
    
    private bool active = true;

    public DailyQuestPrize(FormManager formManager, GuiControl itemPanel)
    {
        this.formManager = formManager;
        this.itemPanel = itemPanel;
        
        // The icon is the Image on the panel itself, not on a child.
        itemIcon = itemPanel.GetComponent<Image>();

        countPanel = itemPanel.Find("rewardNodeBack");

        GuiControl countTextGui = itemPanel.Find("rewardText");
        if (countTextGui != null)
        {
            countText = countTextGui.GetComponent<Text>();
        }
    }

    /// <summary>
    /// setting reward to GUI
    /// </summary>
    /// <param name="iconId">icon to show</param>
    /// <param name="count">total amount</param>
    public void SetData(int iconId, int count)
    {
        if (itemIcon != null)
        {
            formManager.UpdateItemIcon(itemIcon, iconId);
        }

        if (countText != null)
        {
            countText.text = count.ToString();
        }

        if (countPanel != null)
        {
            // The count backing is shown only for counts above one, so a count of 1 hides it even
            // though the text is still written.
            countPanel.gameObject.SetActive(count > 1);
        }
    }

    public bool Active
    {
        get
        {
            return active;
        }
        set
        {
            // The flag is stored even when no panel is held.
            active = value;
            if (itemPanel != null)
            {
                itemPanel.gameObject.SetActive(active);
            }
        }
    }

    public void Clear()
    {
        // Blanks the sprite and text and hides the count backing, but leaves the panel's
        // visibility unchanged; Dispose, by contrast, only drops references.
        if (itemIcon != null)
        {
            itemIcon.sprite = null;
        }

        if (countText != null)
        {
            countText.text = string.Empty;
        }

        if (countPanel != null)
        {
            countPanel.gameObject.SetActive(false);
        }
    }
    public void Dispose()
    {
        itemPanel = null;
        itemIcon = null;
        countText = null;
        countPanel = null;
        formManager = null;
    }

}
