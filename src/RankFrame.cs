/*
 * Shows one rank as a lobby card: a title, a bonus text, an icon and a pattern of up to five
 * stars. InitFormControls looks up the child controls by name once, and after that the Id setter
 * fills them from the rank number. Active tints the whole card white or grey. Every widget is
 * null-checked before it is touched, except Title and Description inside the Id setter, so a
 * missing star or icon only leaves that part unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

internal class RankFrame : GuiFrame
{
    /// <summary>
    /// The Id setter writes to Title and Description whenever localizationManager is set, without
    /// checking them first.
    /// </summary>
    private Text Title = null;
    private Text Description = null;
    private Image Icon = null;
    private Image Star1 = null;
    private Image Star2 = null;
    private Image Star3 = null;
    private Image Star4 = null;
    private Image Star5 = null;

    /// <summary>
    /// Holds -1 until Id is first assigned; the getter returns this stored value, not anything read
    /// back from the widgets.
    /// </summary>
    private int id = -1;
    private bool active = false;

    public RankFrame(FormManager formManager, LocalizationManager localizationManager) 
        : base(formManager)
    {
        this.localizationManager = localizationManager;
    }

    /// <summary>
    /// Setting Id refreshes the text, the icon and the stars before the value is stored.
    /// </summary>
    public int Id 
    { 
        get { return id; }
        set 
        {
            if (localizationManager != null)
            {
                // Groups ranks in threes for the title: 2–4 give (0..2)/3+2 = 2, 5–7 give 3. For
                // 1, (-1)/3 truncates to 0, which also gives 2.
                Title.text = localizationManager.MessageTemplatesStorage.getRankTitle((uint)((value - 2) / 3 + 2));
                Description.text = localizationManager.MessageTemplatesStorage.getRankBonus((uint)value);
            }                            
            if (formManager != null)
                formManager.UpdateRankIcon(Icon, value);
            // Picks the star pattern from the rank's place within its group of three. For 4:
            // (4-1)%3 = 0, so Star1–3 are on. For 5 the result is 1, so only Star1 is on. For 6
            // the result is 2, so Star4 and Star5 are on. For zero or negative values the C#
            // remainder is 0 or negative, which can skip every case and leave the stars as they
            // were.
            switch ((value - 1) % 3)
            {
                case 0:
                    if (Star1 != null) 
                        Star1.enabled = true;
                    if (Star2 != null) 
                        Star2.enabled = true;
                    if (Star3 != null) 
                        Star3.enabled = true;
                    if (Star4 != null) 
                        Star4.enabled = false;
                    if (Star5 != null) 
                        Star5.enabled = false;
                    break;
                case 1:
                    if (Star1 != null) 
                        Star1.enabled = true;
                    if (Star2 != null) 
                        Star2.enabled = false;
                    if (Star3 != null) 
                        Star3.enabled = false;
                    if (Star4 != null) 
                        Star4.enabled = false;
                    if (Star5 != null) 
                        Star5.enabled = false;
                    break;
                case 2:
                    if (Star1 != null) 
                        Star1.enabled = false;
                    if (Star2 != null) 
                        Star2.enabled = false;
                    if (Star3 != null) 
                        Star3.enabled = false;
                    if (Star4 != null) 
                        Star4.enabled = true;
                    if (Star5 != null) 
                        Star5.enabled = true;
                    break;
            }
            id = value; 
        }
    }

    public bool Active
    {
        get { return active; }
        set 
        {
            if (RootControl != null)
            {
                // Passing true also collects graphics on inactive children, so they get the same
                // tint when they are shown later.
                Graphic[] graphics = RootControl.GetComponentsInChildren<Graphic>(true);
                for (int i = 0; i < graphics.Length; i++)
                {
                    if (value)
                        graphics[i].color = Color.white;
                    else
                        graphics[i].color = new Color(0.75f, 0.75f, 0.75f, 1.0f);
                }
            }
            active = value; 
        }
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    { 
        get { return "RankFrame"; } 
    }

    /// <summary>
    /// Fields whose child is not found stay null, and the setters then skip them.
    /// </summary>
    protected override void InitFormControls()
    {
        GuiControl titleControl = RootControl.Find("Title");
        if (titleControl != null)
            Title = titleControl.GetComponent<Text>();

        GuiControl descriptionControl = RootControl.Find("RankBodyText");
        if (descriptionControl != null)
            Description = descriptionControl.GetComponent<Text>();

        GuiControl iconControl = RootControl.Find("Icon");
        if (iconControl != null)
            Icon = iconControl.GetComponent<Image>();

        GuiControl star1Control = RootControl.Find("Star1");
        if (star1Control != null)
            Star1 = star1Control.GetComponent<Image>();
        star1Control = RootControl.Find("Star2");
        if (star1Control != null)
            Star2 = star1Control.GetComponent<Image>();
        star1Control = RootControl.Find("Star3");
        if (star1Control != null)
            Star3 = star1Control.GetComponent<Image>();
        star1Control = RootControl.Find("Star4");
        if (star1Control != null)
            Star4 = star1Control.GetComponent<Image>();
        star1Control = RootControl.Find("Star5");
        if (star1Control != null)
            Star5 = star1Control.GetComponent<Image>();
    }
}
