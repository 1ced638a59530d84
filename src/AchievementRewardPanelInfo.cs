/*
 * Drives one reward row of an achievement panel. The constructor finds the optional text, gem,
 * gold and icon children of the given control. SetValue picks which image shows and writes the
 * colored reward text for the reward type. Enable and Disable toggle the row's game object, and
 * Dispose drops every reference, after which Enable and Disable do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

class AchievementRewardPanelInfo
{
    /// <summary>
    /// Format strings for string.Format that put the value in a Unity rich-text color tag, which
    /// the Text component renders.
    /// </summary>
    public const string EMERALD_COLOR_STR = "<color=#35f9b4ff>{0}</color>";
    public const string GOLD_COLOR_STR = "<color=#ffad00ff>{0}</color>";

    GuiControl root;
    TextImageAligner tia;
    Text text;
    Image gem;
    Image gold;
    Image icon;

    LocalizationManager localizationManager;
    FormManager formManager;

	#region Constructor
    public AchievementRewardPanelInfo(
        GuiControl val, 
        LocalizationManager localizationManager, 
        FormManager formManager)
    {
        // A null control leaves every field null, and Enable and Disable then do nothing because
        // they check root.
        if (val == null)
        {
            return;
        }

        this.root = val;

        this.tia = root.GetComponent<TextImageAligner>();
        // Each child is looked up by name and may be missing, which leaves its field null.
        var guiControl = root.Find("RewardText");
        if (guiControl != null)
        {
            text = guiControl.GetComponent<Text>();
        }

        guiControl = root.Find("Gem");
        if (guiControl != null)
        {
            this.gem = guiControl.GetComponent<Image>();
        }

        guiControl = root.Find("Gold");
        if (guiControl != null)
        {
            this.gold = guiControl.GetComponent<Image>();
        }

        guiControl = root.Find("RewardIcon");
        if (guiControl != null)
        {
            this.icon = guiControl.GetComponent<Image>();
        }

        this.localizationManager = localizationManager;
        this.formManager = formManager;
    }

    /// <summary>
    /// Returns the template text of a TextControl on the reward text, or an empty string when the
    /// text or that component is absent.
    /// </summary>
    string bonusTemp
    {
        get
        {
            if (text != null)
            {
                var textControl = text.GetComponent<TextControl>();
                if (textControl != null)
                {
                    return textControl.TemplateText;
                }
            }

            return string.Empty;
        }
    }
	#endregion


    /// <summary>
    /// Relies on the text, gem, gold and icon children having been found. None hides all three
    /// images; Gold, Diamonds and Item each enable exactly one of them. For example, Gold with
    /// count 250 writes 250 in the gold tag, and None with count 3 writes "3 " followed by the
    /// title looked up from titleId.
    /// </summary>
    public void SetValue(int itemId, int count, int titleId, Jboy.AchievementRewardType achType)
    {
		switch(achType)
		{
			case Jboy.AchievementRewardType.None:
			{
				this.gem.enabled = false;
				this.gold.enabled = false;
				this.icon.enabled = false;
			 	string title = localizationManager.MessageTemplatesStorage.getAchievementRewardTitle((uint)titleId);
			 	text.text = string.Format(GOLD_COLOR_STR, count + " " + title);
			}
			break;

			case Jboy.AchievementRewardType.Gold:
			{
				this.gem.enabled = false;
				this.gold.enabled = true;
				this.icon.enabled = false;
			 	text.text = string.Format(GOLD_COLOR_STR, count);
			}
			break;

			case Jboy.AchievementRewardType.Diamonds:
			{
				this.gem.enabled = true;
				this.gold.enabled = false;
				this.icon.enabled = false;
			 	text.text = string.Format(EMERALD_COLOR_STR, count);
			}
			break;

			case Jboy.AchievementRewardType.Item:
			{
				this.gem.enabled = false;
				this.gold.enabled = false;
				this.icon.enabled = true;
				// For items, FormManager fills the icon from itemId and the text shows only the
				// title, not the count.
				formManager.UpdateItemIcon(icon, itemId);
			    string title = localizationManager.MessageTemplatesStorage.getAchievementRewardTitle((uint)titleId);
			 	text.text = string.Format(GOLD_COLOR_STR, title);
			}
			break;
		}
    }

    public void Enable()
    {
        if (root != null)
        {
            this.root.gameObject.SetActive(true);
        }
    }

    public void Disable()
    {
        if (root != null)
        {
            this.root.gameObject.SetActive(false);
        }
    }

	#region Dispose
    public void Dispose()
    {
        tia = null;
        text = null;
        gem = null;
        gold = null;
        icon = null;
        localizationManager = null;
        formManager = null;
        root = null;
    }
	#endregion
}
