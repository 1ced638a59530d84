/*
 * Shows one row of a lobby leaderboard: place, name, score, a small rank icon, goblets for top
 * places and a different background for the player's own row. InitFormControls finds the child
 * widgets by name and the root's Animator, SetData stores the values and draws them, and Visible
 * fades most of the widgets in or out by colour. Animate and Enable send triggers to the animator.
 * Dispose detaches the root and drops every widget reference, so the frame is not meant to be
 * drawn again after it.
 */
using UnityEngine;
using UnityEngine.UI;

internal class RatingFrame : GuiFrame
{
    private Image backgroundMy = null;
    private Image backgroundTheirs = null;
    private Image borderLeft = null;
    private Image borderRight = null;
    private Image firstPlaceGoblet = null;
    private Image secondPlaceGoblet = null;
    private Text placeText = null;
    private Text nameText = null;
    private Text scoreText = null;
    private Image rankImage = null;
    private Animator animator = null;

    /// <summary>
    /// These fields keep what the last SetData received so callers can read the row back; they stay
    /// -1 or empty until then.
    /// </summary>
    private int place = -1;
    private string name = string.Empty;
    private int score = -1;
    private int rank = -1;
    private bool myPerson = false;
    private bool visible = true;

    public RatingFrame(FormManager formManager, LocalizationManager localizationManager) 
        : base(formManager)
    {
        this.localizationManager = localizationManager;
    }

    public int Place { get { return place; } }
    public string Name { get { return name; } }
    public int Score { get { return score; } }
    public int Rank { get { return rank; } }
    public bool MyPerson { get { return myPerson; } }

    /// <summary>
    /// Hides the row by setting the colour to clear rather than deactivating objects, so the layout
    /// keeps its space. The goblets are not included, so they keep showing when enabled.
    /// </summary>
    public bool Visible 
    {
        get { return visible; }
        set
        {
            visible = value;
            if (!visible)
            {
                if (backgroundMy != null) backgroundMy.color = Color.clear;
                if (backgroundTheirs != null) backgroundTheirs.color = Color.clear;
                if (borderLeft != null) borderLeft.color = Color.clear;
                if (borderRight != null) borderRight.color = Color.clear;
                if (placeText != null) placeText.color = Color.clear;
                if (nameText != null) nameText.color = Color.clear;
                if (scoreText != null) scoreText.color = Color.clear;
                if (rankImage != null) rankImage.color = Color.clear;
            }
            else
            {
                if (backgroundMy != null) backgroundMy.color = Color.white;
                if (backgroundTheirs != null) backgroundTheirs.color = Color.white;
                if (borderLeft != null) borderLeft.color = Color.white;
                if (borderRight != null) borderRight.color = Color.white;
                if (placeText != null) placeText.color = Color.white;
                if (nameText != null) nameText.color = Color.white;
                if (scoreText != null) scoreText.color = Color.white;
                if (rankImage != null) rankImage.color = Color.white;
            }
        }
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    { 
        get { return "RatingFrame"; } 
    }

    protected override void InitFormControls()
    {
        GuiControl backgroundMyControl = RootControl.Find("background_my");
        if (backgroundMyControl != null)
            backgroundMy = backgroundMyControl.GetComponent<Image>();

        GuiControl backgroundTheirsControl = RootControl.Find("background_theirs");
        if (backgroundTheirsControl != null)
            backgroundTheirs = backgroundTheirsControl.GetComponent<Image>();

        GuiControl borderLeftControl = RootControl.Find("BorderLeft");
        if (borderLeftControl != null)
            borderLeft = borderLeftControl.GetComponent<Image>();

        GuiControl borderRightControl = RootControl.Find("BorderRight");
        if (borderRightControl != null)
            borderRight = borderRightControl.GetComponent<Image>();

        GuiControl firstPlaceGobletControl = RootControl.Find("FirstPlaceGoblet");
        if (firstPlaceGobletControl != null)
            firstPlaceGoblet = firstPlaceGobletControl.GetComponent<Image>();

        GuiControl secondPlaceGobletControl = RootControl.Find("SecondPlaceGoblet");
        if (secondPlaceGobletControl != null)
            secondPlaceGoblet = secondPlaceGobletControl.GetComponent<Image>();

        GuiControl placeControl = RootControl.Find("Place");
        if (placeControl != null)
            placeText = placeControl.GetComponent<Text>();

        GuiControl nameControl = RootControl.Find("Name");
        if (nameControl != null)
            nameText = nameControl.GetComponent<Text>();

        GuiControl scoreControl = RootControl.Find("Score");
        if (scoreControl != null)
            scoreText = scoreControl.GetComponent<Text>();

        GuiControl rankControl = RootControl.Find("RankImage");
        if (rankControl != null)
            rankImage = rankControl.GetComponent<Image>();

        // Read from the root itself rather than a child; it stays null if the prefab has none, and
        // Animate and Enable then do nothing.
        animator = RootControl.GetComponent<Animator>();
    }

    /// <summary>
    /// Caller code supplies period and measure so the row can choose its goblet and its score
    /// format.
    /// </summary>
    public void SetData(int place, string name, int score, int rank, bool myPerson, RatingPeriodType period, RatingMeasureType measure)
    {
        this.place = place;
        this.name = name;
        this.score = score;
        this.rank = rank;
        this.myPerson = myPerson;

        // Goblets appear only for efficiency ratings outside tournaments or score ratings inside
        // them. Place 1 gets the first-place goblet. The next branch gives the second goblet to
        // any place below 11, so 2–10, and also 0 or negative values.
        if (place == 1 && (measure == RatingMeasureType.Efficiency && period != RatingPeriodType.Tournament || measure == RatingMeasureType.Score && period == RatingPeriodType.Tournament))
        {
            firstPlaceGoblet.enabled = true;
            secondPlaceGoblet.enabled = false;
        }
        else if (place < 11 && (measure == RatingMeasureType.Efficiency && period != RatingPeriodType.Tournament || measure == RatingMeasureType.Score && period == RatingPeriodType.Tournament))
        {
            firstPlaceGoblet.enabled = false;
            secondPlaceGoblet.enabled = true;
        }
        else
        {
            firstPlaceGoblet.enabled = false;
            secondPlaceGoblet.enabled = false;
        }

        string scoreStr = string.Empty;
        // Efficiency arrives as a whole number in hundredths: 1234 becomes 12.34 and is shown as
        // "12.34". The decimal separator follows the current culture.
        if (measure == RatingMeasureType.Efficiency)
            scoreStr = (score / 100.0f).ToString("0.00");
        else
            scoreStr = score.ToString();

        if (placeText != null)
            placeText.text = place.ToString();
        if (nameText != null)
            nameText.text = name;
        if (scoreText != null)
            scoreText.text = scoreStr;
        if (rankImage != null)
            rankImage.sprite = formManager.GetSmallRankIcon(rank);

        // Only one of the two backgrounds is active at a time, and this is done by deactivating
        // its GameObject. Visible only changes colour, so these two mechanisms work separately.
        if (myPerson)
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

    public override void Dispose()
    {
        // Hides the root and detaches it from its parent before the base class cleans up.
        if (Root != null)
        {
            Root.SetActive(false);
            Root.transform.SetParent(null);
        }

        backgroundMy = null;
        backgroundTheirs = null;
        borderLeft = null;
        borderRight = null;
        firstPlaceGoblet = null;
        secondPlaceGoblet = null;
        placeText = null;
        nameText = null;
        scoreText = null;
        rankImage = null;
        animator = null;
        
        base.Dispose();
    }

    /// <summary>
    /// Sends the "flash" trigger to play the highlight animation.
    /// </summary>
    public void Animate()
    {        
        if (animator != null)
            animator.SetTrigger("flash");
    }

    public override void Enable()
    {
        // Runs the base enabling first, then sends the "stop" trigger so a flash that was still
        // queued or playing does not continue when the row is shown again.
        base.Enable();
        if (animator != null)
            animator.SetTrigger("stop");
    }
}
