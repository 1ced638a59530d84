/*
 * Fills one lobby row for a friend in the group list from a SocialFriendInfo and wires up the
 * row's two action buttons. InitFormControls looks up named child controls once and tolerates any
 * that are absent. It attaches click handlers that read the current data when clicked, not when
 * they are wired. Assigning Data then pushes the friend's name, rating, presence text, mate
 * markers, avatar, status badges and social icon into those controls. SetButtonAvailability should
 * run after Data, because it only touches the buttons that the Data setter left active.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

internal class SocialGroupFrame : GuiFrame
{
    private Button InviteButton;
    private Button RecieveButton;

    private Text Name;
    private Text DorrenixName;
    private Text Indicator;
    private Image Avatar;
    private Image Social;

    /// <summary>
    /// This sits on the same object as Avatar. It is used only for non-Dorrenix entries, where the
    /// portrait comes from a URL rather than a built-in person icon.
    /// </summary>
    private UrlImageLoader AvatarLoader;

    /// <summary>
    /// Status badges. For each handled GroupStatus, the Data setter shows at most one of these two
    /// badges and the two buttons.
    /// </summary>
    private GuiControl Invited;
    private GuiControl InTeam;

    /// <summary>
    /// The animators give the buttons their Normal or Disabled look in SetButtonAvailability. If a
    /// button has no animator, that method also leaves the button's interactable flag alone.
    /// </summary>
    private Animator InviteAnimator;
    private Animator RecieveAnimator;

    private GuiControl RatingPanel;
    private Text RatingValue;

    /// <summary>
    /// Holds the last value given to Data. The click handlers and SetButtonAvailability read it and
    /// do nothing while it is null.
    /// </summary>
    private SocialFriendInfo data;
    private NetworkManager networkManager;
    /// <summary>
    /// Slots for the Mate1 and Mate2 markers. A slot stays null if its control or Image is missing,
    /// and every later use checks for that.
    /// </summary>
    private Image[] mates = new Image[2];

    /// <summary>
    /// The base frame declares localizationManager, which is set here. networkManager is kept for
    /// the accept button, whose handler does nothing if it is null.
    /// </summary>
    public SocialGroupFrame(FormManager formManager, LocalizationManager localizationManager, NetworkManager networkManager)
        : base(formManager)
    {
        this.localizationManager = localizationManager;
        this.networkManager = networkManager;
    }

    /// <summary>
    /// Raised with the friend's LoginId when the invite button is clicked. The frame sends no
    /// invite request itself.
    /// </summary>
    public event InviteHandler OnInvite;
    public delegate void InviteHandler(int loginId);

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
            return "SocialGroupFrame";
        }
    }

    /// <summary>
    /// Runs once per built prefab to bind controls by child name. Each lookup is guarded, so a
    /// prefab without some child leaves that field null and the rest of the frame still works.
    /// </summary>
    protected override void InitFormControls()
    {
        var t = RootControl.Find("NameText");
        if (t != null)
        {
            Name = t.GetComponent<Text>();
        }

        var g = RootControl.Find("DorrenixNameText");
        if (g != null)
        {
            DorrenixName = g.GetComponent<Text>();
        }


        var i1 = RootControl.Find("IndicatorText");
        if (i1 != null)
        {
            Indicator = i1.GetComponent<Text>();
        }

        var ava = RootControl.Find("Avatar");
        if (ava != null)
        {
            Avatar = ava.GetComponent<Image>();
            AvatarLoader = ava.GetComponent<UrlImageLoader>();
        }

        var soc = RootControl.Find("Social");
        if (soc != null)
        {
            Social = soc.GetComponent<Image>();
        }

        var i = RootControl.Find("InviteButton");
        if (i != null)
        {
            InviteAnimator = i.GetComponent<Animator>();
            InviteButton = i.GetComponent<Button>();
            if (InviteButton != null)
            {
                // The lambda reads data at click time, so a frame reused for another friend
                // invites whoever is current. Clicks made before Data is set, or with no
                // subscriber, are ignored.
                InviteButton.onClick.AddListener(
                    () =>
                    {
                        if (OnInvite != null)
                            if (data != null)
                                OnInvite(data.LoginId);
                    });
            }
        }

        var r = RootControl.Find("RecieveButton");
        if (r != null)
        {
            if (r != null)
            {
                RecieveAnimator = r.GetComponent<Animator>();
                RecieveButton = r.GetComponent<Button>();
                if (RecieveButton != null)
                {
                    // Accepting goes straight to the lobby connection with the sender's LoginId
                    // and GroupId, instead of through an event as inviting does.
                    RecieveButton.onClick.AddListener(
                        () =>
                        {
                            if (data != null)
                                if (networkManager != null)
                                    networkManager.Lobby.SendFriendGroupInviteAccept(data.LoginId, data.GroupId);
                        });
                }
            }
        }


        var m1 = RootControl.Find("Mate1");
        if (m1 != null)
        {
            var c = m1.GetComponent<Image>();
            if (c != null)
            {
                mates[0] = c;
            }
        }

        var m2 = RootControl.Find("Mate2");
        if (m2 != null)
        {
            var c = m2.GetComponent<Image>();
            if (c != null)
            {
                mates[1] = c;
            }
        }

        // Find's result is stored as it is. A null here only means the badge is never toggled.
        Invited = RootControl.Find("Invited");
        InTeam = RootControl.Find("InTeam");


        // RatingValue is searched under RatingPanel, not under the root, so the text must be a
        // child of the panel.
        RatingPanel = RootControl.Find("RatingPanel");
        if (RatingPanel != null)
        {
            var ratingValue = RatingPanel.Find("RatingValue");
            if (ratingValue != null)
            {
                RatingValue = ratingValue.GetComponent<Text>();
            }
        }

    }

    /// <summary>
    /// Greys out or re-enables whichever of the invite and accept buttons is currently active,
    /// according to data.GroupAvailable. Hidden buttons are skipped, so this must follow the Data
    /// assignment that decides which button is shown.
    /// </summary>
    public void SetButtonAvailability()
    {
        if (data == null)
            return;

        if (InviteAnimator != null)
        {
            if (InviteButton != null && InviteButton.gameObject.activeSelf)
            {
                if (!data.GroupAvailable)
                {
                    // The trigger and the interactable flag are set from the same value, so the
                    // button's look matches whether it accepts clicks.
                    InviteAnimator.SetTrigger("Disabled");
                }
                else
                {
                    InviteAnimator.SetTrigger("Normal");
                }

                InviteButton.interactable = data.GroupAvailable;
            }
        }
        if (RecieveAnimator != null)
        {
            if (RecieveButton != null && RecieveButton.gameObject.activeSelf)
            {
                if (!data.GroupAvailable)
                {
                    RecieveAnimator.SetTrigger("Disabled");
                }
                else
                {
                    RecieveAnimator.SetTrigger("Normal");
                }

                RecieveButton.interactable = data.GroupAvailable;
            }
        }
    }

    /// <summary>
    /// Assigning a value redraws the whole row. A null value is stored but leaves every control as
    /// it was, so the row keeps showing the previous friend.
    /// </summary>
    public SocialFriendInfo Data
    {
        get
        {
            return data;
        }
        set
        {
            data = value;
            if (data != null)
            {
                if (Name != null)
                {
                    // A normal player name of exactly two space-separated words is shown on two
                    // lines, so "Ann Lee" becomes "Ann\nLee". One word, or three or more, is shown
                    // unchanged. Dorrenix entries use DorrenixName instead and blank this field.
                    if (data.IsDorrenix == false)
                    {
                        // Split keeps empty pieces, so "Ann  Lee" with two spaces gives three
                        // parts and is shown unchanged.
                        var nameSplit = data.Name.Split(' ');
                        if (nameSplit.Length == 2)
                        {
                            Name.text = string.Format("{0}\n{1}", nameSplit[0], nameSplit[1]);
                        }
                        else
                        {
                            Name.text = data.Name;
                        }
                    }
                    else
                    {
                        Name.text = string.Empty;
                    }
                }

                if (DorrenixName != null)
                {
                    if (data.IsDorrenix == true)
                    {
                        DorrenixName.text = data.Name;
                    }
                    else
                    {
                        DorrenixName.text = string.Empty;
                    }
                }

                if (RatingPanel != null)
                {
                    // The rating is shown only for Dorrenix entries. Its text is still rebuilt every
                    // time a localization manager is present, so it is ready if the panel becomes visible.
                    RatingPanel.gameObject.SetActive(data.IsDorrenix);
                    if (RatingValue != null && localizationManager != null)
                    {
                        RatingValue.text
                            = string.Format("{0} {1}", localizationManager.Translate("lobby_rating_value"), data.LoginRating.ToString());
                    }
                }

                if (Indicator != null)
                {                    
                    if (localizationManager != null)
                    {
                        // The presence text is one of two localized strings, chosen by IsLobby.
                        // Without a localization manager, the previous text stays.
                        Indicator.text = data.IsLobby ? localizationManager.Translate("lobby_friends_in_lobby") : localizationManager.Translate("lobby_friends_in_game");
                    }
                }

                // The first GroupCount - 1 mate slots are lit and the rest of the two are hidden,
                // with i carried from the first loop into the second. GroupCount 2 lights mates[0]
                // and hides mates[1]. GroupCount 3 lights both. GroupCount 1 or 0 hides both.
                var i = 0;
                for (i = 0; i < data.GroupCount - 1; i++)
                {
                    if (mates[i] != null)
                    {
                        mates[i].enabled = true;
                    }
                }
                for (var i2 = i; i2 < 2; i2++)
                {
                    if (mates[i2] != null)
                    {
                        mates[i2].enabled = false;
                    }
                }


                // Dorrenix entries get a sprite chosen by person type. Others load from AvatarUrl. A
                // null URL keeps whatever image was loaded before.
                if (data.IsDorrenix)
                {
                    if ((Avatar != null) && (formManager != null))
                    {
                        Avatar.sprite = formManager.GetPersonIcon((int)data.PersonType);
                    }
                }
                else if (AvatarLoader != null)
                {
                    if (data.AvatarUrl != null)
                    {
                        AvatarLoader.Url = data.AvatarUrl;
                    }
                }

                // Each case shows at most one of the four controls and hides the other three. A
                // GroupStatus value with no case here leaves all four as they were.
                switch (data.GroupStatus)
                {
                    case GroupStatus.None:
                        {
                            if (InviteButton != null)
                            {
                                InviteButton.gameObject.SetActive(false);
                            }
                            if (RecieveButton != null)
                            {
                                RecieveButton.gameObject.SetActive(false);
                            }

                            if (Invited != null)
                            {
                                Invited.gameObject.SetActive(false);
                            }
                            if (InTeam != null)
                            {
                                InTeam.gameObject.SetActive(false);
                            }
                        } break;
                    case GroupStatus.Invitable:
                        {
                            if (InviteButton != null)
                            {
                                InviteButton.gameObject.SetActive(true);
                            }
                            if (RecieveButton != null)
                            {
                                RecieveButton.gameObject.SetActive(false);
                            }

                            if (Invited != null)
                            {
                                Invited.gameObject.SetActive(false);
                            }
                            if (InTeam != null)
                            {
                                InTeam.gameObject.SetActive(false);
                            }
                        } break;
                    case GroupStatus.Invited:
                        {
                            if (InviteButton != null)
                            {
                                InviteButton.gameObject.SetActive(false);
                            }
                            if (RecieveButton != null)
                            {
                                RecieveButton.gameObject.SetActive(false);
                            }

                            if (Invited != null)
                            {
                                Invited.gameObject.SetActive(true);
                            }
                            if (InTeam != null)
                            {
                                InTeam.gameObject.SetActive(false);
                            }
                        } break;
                    case GroupStatus.Recieved:
                        {
                            if (InviteButton != null)
                            {
                                InviteButton.gameObject.SetActive(false);
                            }
                            if (RecieveButton != null)
                            {
                                RecieveButton.gameObject.SetActive(true);
                            }

                            if (Invited != null)
                            {
                                Invited.gameObject.SetActive(false);
                            }
                            if (InTeam != null)
                            {
                                InTeam.gameObject.SetActive(false);
                            }
                        } break;
                    case GroupStatus.InTeam:
                        {
                            if (InviteButton != null)
                            {
                                InviteButton.gameObject.SetActive(false);
                            }

                            if (RecieveButton != null)
                            {
                                RecieveButton.gameObject.SetActive(false);
                            }

                            if (Invited != null)
                            {
                                Invited.gameObject.SetActive(false);
                            }
                            if (InTeam != null)
                            {
                                InTeam.gameObject.SetActive(true);
                            }
                        } break;
                }

                // The social icon is enabled on every assignment, and formManager then picks its
                // sprite from data.Social.
                if (Social != null)
                {
                    Social.enabled = true;
                    if (formManager != null)
                    {
                        formManager.UpdateSocialIcon(Social, data.Social);
                    }
                }


            }
        }
    }

}
