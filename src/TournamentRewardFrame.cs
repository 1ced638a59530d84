/*
 * Shows a tournament reward or an information entry in a lobby frame. TournamentRewardInfo carries
 * the title, description, item, place and count data. SetData then shows either the reward panel,
 * filling its description, place label, count and icon, or the info panel with only title and
 * description, chosen by isReward. Bracketed keys in a reward description are replaced from the
 * parameters dictionary, while gold and diamond pack descriptions are formatted with the count.
 * InitFormControls must run before SetData, because SetData uses the panels without null checks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Data holder for one entry; field initializers run before the constructor body, so the
/// constructor's arguments replace the -1 and empty defaults.
/// </summary>
class TournamentRewardInfo
{
    /// <summary>
    /// May be null, in which case SetData shows the description as given.
    /// </summary>
    public Dictionary<string, string> parameters;

    public TournamentRewardInfo(string title, string description, Dictionary<string, string> parameters,int itemId, int iconId, int placeId, int count, string itemType, bool isReward)
    {
        Title = title;
        Description = description;
        this.itemId = itemId;
        this.iconId = iconId;
        this.placeId = placeId;
        this.count = count;
        this.itemType = itemType;
        this.isReward = isReward;

        this.parameters = parameters;
    }

    public string Title = string.Empty;
    public string Description = string.Empty;
    public int itemId = -1;
    public int iconId = -1;
    public int placeId = -1;
    public int count = -1;
    public string itemType = string.Empty;
    public bool isReward = true;
}

class TournamentRewardFrame : GuiFrame
{
    private Text titleText, descriptionText, itemCountText, placeText;
    private Text titleInfoText, descriptionInfoText;
    private Image itemIcon;
    private GuiControl placePaneltGui;

    private GuiControl rewardPanelGui, infoPanelGui, countPanelGui;

    AppConfig config;

    public TournamentRewardFrame(FormManager formManager, LocalizationManager localizationManager, AppConfig config)
        : base(formManager)
    {
        this.localizationManager = localizationManager;
        this.config = config;
    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    public override string PrefabName
    {
        get { return "TournamentRewardFrame"; }
    }

    /// <summary>
    /// The prefab needs RewardPanel and InfoPanel, since the lookups below call Find on them
    /// without checking. Because each search is depth-first, CountText may sit inside CountPanel.
    /// </summary>
    protected override void InitFormControls()
    {
        rewardPanelGui = RootControl.Find("RewardPanel");
        infoPanelGui = RootControl.Find("InfoPanel");
        GuiControl support = rewardPanelGui.Find("Icon");
        if (support != null)
        {
            itemIcon = support.GetComponent<Image>();
        }
        support = rewardPanelGui.Find("Title");
        if (support != null)
        {
            titleText = support.GetComponent<Text>();
        }
        support = rewardPanelGui.Find("DescriptionText");
        if (support != null)
        {
            descriptionText = support.GetComponent<Text>();
        }
        countPanelGui = rewardPanelGui.Find("CountPanel");
        support = rewardPanelGui.Find("CountText");
        if (support != null)
        {
            itemCountText = support.GetComponent<Text>();
        }
        support = rewardPanelGui.Find("PlaceText");
        if (support != null)
        {
            placeText = support.GetComponent<Text>();
        }
        placePaneltGui = rewardPanelGui.Find("PlacePanel");

        support = infoPanelGui.Find("Title");
        if (support != null)
        {
            titleInfoText = support.GetComponent<Text>();
        }
        support = infoPanelGui.Find("DescriptionText");
        if (support != null)
        {
            descriptionInfoText = support.GetComponent<Text>();
        }
        // The info panel starts hidden until SetData chooses it.
        infoPanelGui.gameObject.SetActive(false);
    }

    public void SetData(TournamentRewardInfo data)
    {
        // With no data, both panels are hidden and nothing else changes.
        if (data == null)
        {
            rewardPanelGui.gameObject.SetActive(false);
            infoPanelGui.gameObject.SetActive(false);
            return;
        }

        if (data.isReward)
        {
            rewardPanelGui.gameObject.SetActive(true);
            infoPanelGui.gameObject.SetActive(false);
            if (titleText != null)
            {
                titleText.text = data.Title;
            }
            // Stays true unless a pack description is formatted. When false, the count panel is
            // hidden because the count already appears in the text.
            bool secondPanelDisplay = true;
            if (descriptionText != null)
            {
                // string.Format puts the count into the description: for example, a description
                // "{0} gold" with count 500 gives "500 gold". If DescriptionText was not found,
                // this branch is skipped and the count panel can still show.
                if (data.itemType == "GoldPack" || data.itemType == "DiamondPack")
                {
                    descriptionText.text = string.Format(data.Description, data.count);
                    secondPanelDisplay = false;
                }
                else if (data.parameters == null)
                {
                    descriptionText.text = data.Description;
                }
                else
                {
                    descriptionText.text = data.Description;
                    // Must come after the description is written, because substitution reads the
                    // current text of descriptionText.
                    ApplyDescriptionParameters(data.parameters);
                }
            }
            if (placeText != null)
            {
                string place = string.Empty;
                // Place 1 shows the first-place label and place 2 the top-10 label, both
                // translated. Any other value hides the place panel and leaves the text empty.
                if (data.placeId == 1)
                {
                    placePaneltGui.gameObject.SetActive(true);
                    place = localizationManager.Translate("lobby_tournament_first_place");
                }
                else if (data.placeId == 2)
                {
                    placePaneltGui.gameObject.SetActive(true);
                    place = localizationManager.Translate("lobby_tournament_top10");
                }
                else
                {
                    placePaneltGui.gameObject.SetActive(false);
                }
                placeText.text = place;
            }
            if (itemCountText != null)
            {
                // Only counts above 1 are shown: for example, 5 displays "5", while 1, 0 or -1
                // display nothing. The count panel also requires that the entry is not a pack.
                if (data.count > 1)
                {
                    itemCountText.text = data.count.ToString();
                }
                else
                {
                    itemCountText.text = string.Empty;
                }
                countPanelGui.gameObject.SetActive(data.count > 1 && secondPanelDisplay);
            }
            if (itemIcon != null && formManager != null)
            {
                if (data.iconId != -1)
                {
                    formManager.UpdateItemIcon(itemIcon, data.iconId);
                }
                else
                {
                    formManager.UpdateItemIcon(itemIcon, data.iconId);
                }
            }
        }
        else
        {
            // Information entries hide the reward panel and show only title and description, with
            // no parameter substitution.
            rewardPanelGui.gameObject.SetActive(false);
            infoPanelGui.gameObject.SetActive(true);
            if (titleInfoText != null)
            {
                titleInfoText.text = data.Title;
            }
            if (descriptionInfoText != null)
            {
                descriptionInfoText.text = data.Description;
            }
        }
    }

    /// <summary>
    /// Each bracketed key found in the current description text is replaced by its value, and
    /// String.Replace changes every occurrence. For example, "Win [n] games" with n mapped to "3"
    /// becomes "Win 3 games". Keys missing from the dictionary stay bracketed, and a null or empty
    /// dictionary leaves the text unchanged.
    /// </summary>
    public void ApplyDescriptionParameters(Dictionary<string, string> parameters)
    {
        if (parameters != null && parameters.Count>0)
        {
            string text = descriptionText.text;

            string[] allKeys = ExtractFromString(text, "[", "]");
            for (int i = 0; i < allKeys.Length; i++)
            {
                if (parameters.ContainsKey(allKeys[i]))
                {
                    text = text.Replace("[" + allKeys[i] + "]",parameters[allKeys[i]]);
                }
            }
            descriptionText.text = text;
        }
    }

    /// <summary>
    /// Each pass takes the text between the first start marker and the first end marker, then
    /// continues after that end marker. The loop stops when either marker is missing, so "a [x] b
    /// [y]" yields x and y.
    /// </summary>
    private string[] ExtractFromString(string text, string start, string end)
    {
        List<string> matched = new List<string>();

        int indexStart = 0, indexEnd = 0;
        bool exit = false;
        while (!exit)
        {
            indexStart = text.IndexOf(start);
            indexEnd = text.IndexOf(end);

            if (indexStart != -1 && indexEnd != -1)
            {
                matched.Add(text.Substring(indexStart + start.Length,indexEnd - indexStart - start.Length));
                text = text.Substring(indexEnd + end.Length);
            }
            else
            {
                exit = true;
            }
        }

        return matched.ToArray();
    }

    /// <summary>
    /// The root is deactivated and detached from its parent before the references are cleared and
    /// the base frame disposes.
    /// </summary>
    public override void Dispose()
    {
        if (Root != null)
        {
            Root.SetActive(false);
            Root.transform.SetParent(null);
        }

        titleText = null; descriptionText = null; itemCountText = null;placeText = null;
        titleInfoText = null; descriptionInfoText = null;
        itemIcon = null;
        placePaneltGui = null;
        rewardPanelGui = null;
        infoPanelGui = null;
        config = null;
        base.Dispose();
    }
}
