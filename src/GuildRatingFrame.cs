/*
 * Renders one guild rating row in the lobby. InitFormControls caches the backgrounds, trophies,
 * rank icon, text fields and Animator once. SetData copies a GuildRatingData into those controls,
 * picks the trophies from the place and the rating period, and picks the background from
 * IsMyPerson. Animate sets the Animator's flash trigger, and Enable sets its stop trigger. Dispose
 * hides and detaches the root and clears every cached control before the base disposal.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

internal class GuildRatingFrame : GuiFrame
{
    private Image backgroundMy;
    private Image backgroundTheirs;
    private Image firstPlaceGoblet;
    private Image secondPlaceGoblet;
    private Image guildRankImage;

    private Text guildPlaceText;
    private Text guildNameText;
    private Text guildScoreText;
    private Text guildEfficiencyText;
    private Text guildKillsText;
    private Text guildDeathsText;

    private Animator animator;
    private GuiControl infoPanel;
    /// <summary>
    /// Holds the last row passed to SetData; a null argument leaves both this field and the
    /// controls unchanged.
    /// </summary>
    public GuildRatingData Data;
    private bool visible = true;


    public GuildRatingFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager)
    {
        this.localizationManager = localizationManager;
    }

    /// <summary>
    /// Stores the flag and, when an info panel control is held, shows or hides that panel to match.
    /// </summary>
    public bool Visible
    {
        get
        {
            return visible;
        }

        set
        {
            visible = value;
            if (infoPanel != null)
                infoPanel.gameObject.SetActive(visible);
        }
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
        get
        {
            return "GuildRatingFrame";
        }
    }

    protected override void InitFormControls()
    {
        // A missing child leaves its field null and SetData skips it, except for the two trophies,
        // which SetData uses without checks.
        GuiControl garden = RootControl.Find("background_my");
        if (garden != null)
            backgroundMy = garden.GetComponent<Image>();

        GuiControl background = RootControl.Find("background_theirs");
        if (background != null)
            backgroundTheirs = background.GetComponent<Image>();

        GuiControl firstPlaceGob = RootControl.Find("FirstPlaceGoblet");
        if (firstPlaceGob != null)
        {
            this.firstPlaceGoblet = firstPlaceGob.GetComponent<Image>();
            // Both trophies start hidden. SetData activates them only for weekly ratings with a
            // place below 11.
            firstPlaceGoblet.gameObject.SetActive(false);
        }

        GuiControl secondPlaceGob = RootControl.Find("SecondPlaceGoblet");
        if (secondPlaceGob != null)
        {
            this.secondPlaceGoblet = secondPlaceGob.GetComponent<Image>();
            this.secondPlaceGoblet.gameObject.SetActive(false);
        }

        GuiControl guildRank = RootControl.Find("GuildRank");
        if (guildRank != null)
            guildRankImage = guildRank.GetComponent<Image>();

        GuiControl _place = RootControl.Find("Place");
        if (_place != null)
            guildPlaceText = _place.GetComponent<Text>();

        GuiControl _guildName = RootControl.Find("GuildName");
        if (_guildName != null)
            guildNameText = _guildName.GetComponent<Text>();

        GuiControl _score = RootControl.Find("Score");
        if (_score != null)
            guildScoreText = _score.GetComponent<Text>();

        GuiControl _efficiency = RootControl.Find("Efficiency");
        if (_efficiency != null)
            guildEfficiencyText = _efficiency.GetComponent<Text>();

        GuiControl _kills = RootControl.Find("Kills");
        if (_kills != null)
            guildKillsText = _kills.GetComponent<Text>();

        GuiControl _deaths = RootControl.Find("Deaths");
        if (_deaths != null)
            guildDeathsText = _deaths.GetComponent<Text>();


        animator = RootControl.GetComponent<Animator>();
    }

    public void SetData(GuildRatingData data, RatingMeasureType measure)
    {
        if (data != null)
        {
            Data = data;
            // Trophies are turned off for places 11 and beyond or for non-weekly ratings;
            // otherwise place 1 gets the first-place trophy and places 2..10 the second one. Both
            // must exist, since they are used without a null check.
            if (data.Place >= 11 || measure != RatingMeasureType.Week)
            {
                // Only the Image components are disabled here, so a trophy object activated by an
                // earlier SetData stays active but draws nothing.
                firstPlaceGoblet.enabled = false;
                secondPlaceGoblet.enabled = false;
            }
            else
            {
                firstPlaceGoblet.gameObject.SetActive(true);
                secondPlaceGoblet.gameObject.SetActive(true);
                // A place of 0 or below enables neither trophy image.
                firstPlaceGoblet.enabled = data.Place == 1;
                secondPlaceGoblet.enabled = data.Place > 1;
            }

            // The rank icon is always updated with the same fixed argument, not with a value from
            // the row.
            if (guildRankImage != null)
                formManager.UpdateRankIcon(guildRankImage, 2);

            if (guildPlaceText != null)
                guildPlaceText.text = data.Place.ToString();

            if (guildNameText != null)
                guildNameText.text = data.Name;

            if (guildScoreText != null)
                guildScoreText.text = data.Score.ToString();

            if (guildEfficiencyText != null)
                guildEfficiencyText.text = data.Efficiency;

            if (guildKillsText != null)
                guildKillsText.text = data.Kills.ToString();

            if (guildDeathsText != null)
                guildDeathsText.text = data.Deaths;

            // Exactly one of the two backgrounds is shown, chosen by IsMyPerson.
            if (data.IsMyPerson)
            {
                if (backgroundMy != null)
                    backgroundMy.gameObject.SetActive(true);

                if (backgroundTheirs != null)
                    backgroundTheirs.gameObject.SetActive(false);

            }
            else
            {
                if (backgroundMy != null)
                    backgroundMy.gameObject.SetActive(false);

                if (backgroundTheirs != null)
                    backgroundTheirs.gameObject.SetActive(true);
            }
        }
    }

    public override void Dispose()
    {
        if (Root != null)
        {
            Root.SetActive(false);
            Root.transform.SetParent(null);
        }

        backgroundMy = null;
        backgroundTheirs = null;
        firstPlaceGoblet = null;
        secondPlaceGoblet = null;
        guildRankImage = null;
        guildPlaceText = null;
        guildNameText = null;
        guildScoreText = null;
        guildEfficiencyText = null;
        guildKillsText = null;
        guildDeathsText = null;
        animator = null;
        infoPanel = null;

        base.Dispose();
    }


    /// <summary>
    /// Does nothing when the root has no Animator.
    /// </summary>
    public void Animate()
    {
        if (animator != null)
        {
            animator.SetTrigger("flash");
        }
    }


    /// <summary>
    /// The stop trigger is set each time the frame is enabled, after the base enable has run.
    /// </summary>
    public override void Enable()
    {
        base.Enable();

        if (animator != null)
        {
            animator.SetTrigger("stop");
        }
    }
}
