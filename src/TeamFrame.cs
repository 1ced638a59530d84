/*
 * Shows one group member in a TeamFrame prefab. InitFormControls finds the panel, backgrounds,
 * texts, avatar and star images by name, and assigning Person fills the name, rank title,
 * background, avatar and stars. A null Person clears the name and disables the frame. A person
 * with no full name, or a frame whose NameText was not found, only marks the frame empty, so
 * Enable hides its Panel. Any lookup may fail, so every control is null-checked before use.
 */
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine.UI;

class TeamFrame : GuiFrame
{
    private const string BACK_MY = "description_big";
    private const string BACK_THEIRS = "description_small";

    public int MyId = -1;

    private Image background;
    private Image backgroundFriend;
    private Image backgroundEnemy;

    private Image Star1;
    private Image Star2;
    private Image Star3;
    private Image Star4;
    private Image Star5;

    private Text nameText;
    private Text rankText;

    private GuiControl Panel;
    private Image guiAvatar;
    /// <summary>
    /// Set only by the Person setter and read by Enable. It starts false, and assigning null leaves
    /// it unchanged.
    /// </summary>
    private bool IsEmpty;

    public TeamFrame(FormManager formManager, LocalizationManager localizationManager)
        : base(formManager)
    {
        this.localizationManager = localizationManager;
    }

    /// <summary>
    /// The frame belongs to the Start scene while the form manager reports that scene ready, and to
    /// the Lobby otherwise.
    /// </summary>
    public override GuiSceneType Scene
    {
        get
        {
            if (formManager.IsReady(GuiSceneType.Start))
            {
                return GuiSceneType.Start;
            }
            return GuiSceneType.Lobby;
        }
    }

    public override string PrefabName
    {
        get { return "TeamFrame"; }
    }

    SubscribeManager.GroupPerson _person;

    public SubscribeManager.GroupPerson Person
    {
        get { return _person; }
        set
        {
            _person = value;
            // Reset clears the name and disables the frame. The backgrounds, rank, avatar and
            // stars keep whatever the previous person set.
            if (value == null)
            {
                Reset();
                return;
            }
            
            // Everything below needs both a found NameText and a non-empty full name. If either is
            // missing, nothing is written and IsEmpty becomes true.
            if (nameText != null && !string.IsNullOrEmpty(value.login.FullPersonName))
            {
                IsEmpty = false;
                nameText.text = value.login.FullPersonName;
                if (localizationManager != null && rankText != null)
                {
                    // The person's rank is cast to uint to look up its localized title.
                    rankText.text = localizationManager.MessageTemplatesStorage.getRankTitle((uint)value.login.Person.Rank);
                }
                // Team id -1 shows the plain background, 1 the friend one and 2 the enemy one. Any
                // other id leaves the three backgrounds as they were.
                if (value.teamId == -1)
                {
                    if (background != null)
                        background.enabled = true;
                    if (backgroundEnemy != null)
                        backgroundEnemy.enabled = false;
                    if (backgroundFriend != null)
                        backgroundFriend.enabled = false;
                }
                else if (value.teamId == 1)
                {
                    if (background != null)
                        background.enabled = false;
                    if (backgroundEnemy != null)
                        backgroundEnemy.enabled = false;
                    if (backgroundFriend != null)
                        backgroundFriend.enabled = true;
                }
                else if (value.teamId == 2)
                {
                    if (background != null)
                        background.enabled = false;
                    if (backgroundEnemy != null)
                        backgroundEnemy.enabled = true;
                    if (backgroundFriend != null)
                        backgroundFriend.enabled = false;
                }
                // _person already holds value here, because the setter stores it first.
                SetAvatar(_person.personType);
                // A count of 0 hides all five stars, 1 shows only Star1 and 3 shows Star1 to
                // Star3. Counts not listed in the switch leave the stars unchanged.
                switch (value.login.Person.StarsCount)
                {
                    case 0:
                        if (Star1 != null)
                            Star1.enabled = false;
                        if (Star2 != null)
                            Star2.enabled = false;
                        if (Star3 != null)
                            Star3.enabled = false;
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
                    case 3:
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
                }
            }
            else
            {
                IsEmpty = true;
            }
        }
    }


    /// <summary>
    /// The person type is cast to int and passed to the form manager, which supplies the avatar
    /// sprite.
    /// </summary>
    private void SetAvatar(PersonType avatar)
    {
        if (guiAvatar != null)
        {
            guiAvatar.sprite = formManager.GetPersonIcon((int)avatar);
        }
    }

    /// <summary>
    /// Each name is searched depth-first from RootControl. A child that is missing, or that lacks
    /// the requested component, leaves its field null, and Person then skips that control.
    /// </summary>
    protected override void InitFormControls()
    {
        Panel = RootControl.Find("Panel");
        GuiControl support = RootControl.Find("Background");
        if (support != null)
        {
            background = support.GetComponent<Image>();
        }
        support = RootControl.Find("BackgroundFriend");
        if (support != null)
        {
            backgroundFriend = support.GetComponent<Image>();
        }
        support = RootControl.Find("BackgroundEnemy");
        if (support != null)
        {
            backgroundEnemy = support.GetComponent<Image>();
        }

        support = RootControl.Find("NameText");
        if (support != null)
        {
            nameText = support.GetComponent<Text>();
        }
        support = RootControl.Find("RankText");
        if (support != null)
        {
            rankText = support.GetComponent<Text>();
        }

        support = RootControl.Find("Avatar");
        if (support != null)
        {
            guiAvatar = support.GetComponent<Image>();
        }

        support = RootControl.Find("Star1");
        if (support != null)
        {
            Star1 = support.GetComponent<Image>();
        }

        support = RootControl.Find("Star2");
        if (support != null)
        {
            Star2 = support.GetComponent<Image>();
        }

        support = RootControl.Find("Star3");
        if (support != null)
        {
            Star3 = support.GetComponent<Image>();
        }

        support = RootControl.Find("Star4");
        if (support != null)
        {
            Star4 = support.GetComponent<Image>();
        }

        support = RootControl.Find("Star5");
        if (support != null)
        {
            Star5 = support.GetComponent<Image>();
        }
    }

    /// <summary>
    /// Only the name is cleared before disabling; IsEmpty is not touched here.
    /// </summary>
    private void Reset()
    {
        if (nameText != null)
        {
            nameText.text = string.Empty;
        }

        Disable();
    }

    /// <summary>
    /// The base frame is enabled first. The Panel is then shown or hidden from IsEmpty, which
    /// reflects the last non-null Person, so a frame that never had a person shows its Panel.
    /// </summary>
    public override void Enable()
    {
        base.Enable();
        if (Panel != null)
        {
            if (IsEmpty)
                Panel.gameObject.SetActive(false);
            else
                Panel.gameObject.SetActive(true);
        }
    }
}
