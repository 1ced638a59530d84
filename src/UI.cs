/*
 * Two UI helpers driven by a root GuiControl's per-frame OnUpdate event. InvitePanelInfo finds
 * optional child controls by name, fills them from a SocialFriendInfo and plays the Animator's
 * "Show" bool. It hides itself when a hold time runs out or when the accept button raises
 * OnInviteAccept with the ids stored by the last Show. MoneyTransitionInfo counts a numeric Text
 * label from one value to another, over a time that grows with the size of the change. It
 * subscribes to OnUpdate only while a count runs and restarts an optional effect object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

class InvitePanelInfo
{
    /// <summary>
    /// Hold times in seconds before the panel auto-hides: the shorter one for location popups, the
    /// longer one for lobby invites.
    /// </summary>
    const float LOCATION_HOLD_TIME = 5.0f;
    const float LOBBY_HOLD_TIME = 8.0f;

    public delegate void InviteAcceptHandler(int loginId, int groupId, bool isGuild, bool isRequest);
    public event InviteAcceptHandler OnInviteAccept;

    /// <summary>
    /// Every child control is optional, and a missing one leaves its field null, which later code
    /// checks. A null root returns before Update is subscribed and leaves the animator null, so
    /// Show then does nothing.
    /// </summary>
    public InvitePanelInfo(GuiControl rt, FormManager formManager, LocalizationManager localizationManager) {
        if(rt == null) return;

        root = rt;

        GuiControl name = root.Find("NameText");
        if(name != null) {
            this.Name = name.GetComponent<Text>();
        }

        GuiControl nameLocation = root.Find("NameTextLocation");
        if(nameLocation != null) {
            this.NameLocation = nameLocation.GetComponent<Text>();
        }

        GuiControl avatar = root.Find("Avatar");
        if(avatar != null) {
            this.Avatar = avatar.GetComponent<Image>();
            this.AvatarLoader = avatar.GetComponent<UrlImageLoader>();
        }

        GuiControl social = root.Find("Social");
        if(social != null) {
            this.Social = social.GetComponent<Image>();
        }

        GuiControl acceptBtn = root.Find("RecieveButton");
        if(acceptBtn != null && acceptBtn != null) {
            this.RecieveButton = acceptBtn.GetComponent<Button>();
            if(this.RecieveButton != null) {
                // The listener reads the fields when clicked, so it reports the ids from the most
                // recent Show, not values from construction time.
                this.RecieveButton.onClick.AddListener(() => {
                    
                    if(OnInviteAccept != null) {
                        OnInviteAccept(loginId, groupId, isGuild, isRequest);
                    }

                    Hide();
                });
            }
        }

        GuiControl inviteRecieved = root.Find("InviteRecieved");
        if (inviteRecieved != null) {
            GuiControl inviteText = inviteRecieved.Find("Text");
            if (inviteText != null) {
                this.Invite = inviteText.GetComponent<Text>();
            }
        }

        animator = root.GetComponent<Animator>();
        this.formManager = formManager;
        this.localizationManager = localizationManager;

        root.OnUpdate += Update;
    }

    public void Show(SocialFriendInfo data) {
        Show(data, false);
    }

    /// <summary>
    /// Nothing happens without an Animator, and shown stays false. Calling Show again while visible
    /// restarts the timer and overwrites the stored ids and texts.
    /// </summary>
    public void Show(SocialFriendInfo data, bool isLocation) {
        if (animator != null) {
            shown = true;

            animator.SetBool("Show", true);
            startTime = Time.time;
            // For example, at Time.time 10 a location popup gets finishTime 15 and a lobby popup
            // gets 18.
            finishTime = startTime + (isLocation ? LOCATION_HOLD_TIME : LOBBY_HOLD_TIME);

            string nameStr = string.Empty;
            if(data.IsDorrenix) {
                nameStr = data.Name;
            }
            else {
                // Non-Dorrenix names of exactly two words are split onto two lines; any other word
                // count stays on one line.
                string[] names = data.Name.Split(' ');
                if(names.Length == 2) {
                    nameStr = string.Format("{0}\n{1}", names[0], names[1]);
                }
                else {
                    nameStr = data.Name;
                }
            }

            // Location popups write the name into NameLocation and lobby popups into Name; the
            // other label keeps its text.
            if(isLocation && NameLocation != null) {
                this.NameLocation.text = nameStr;
            }
            else if(!isLocation && Name != null) {
                this.Name.text = nameStr;
            }

            // Dorrenix friends get an icon picked by person type from the FormManager. Other
            // friends load their avatar from a URL, and a null URL leaves the previous image.
            if(data.IsDorrenix) {
                if (Avatar != null && formManager != null) {
                    if (isLocation) {
                        formManager.UpdatePersonLocationIcon(Avatar, (int)data.PersonType);
                    }
                    else {
                        Avatar.sprite = formManager.GetPersonIcon((int)data.PersonType);
                    }
                }
            }
            else if(AvatarLoader != null && data.AvatarUrl != null) {
                this.AvatarLoader.Url = data.AvatarUrl;
            }

            if(Social != null && formManager != null) {
                formManager.UpdateSocialIcon(Social, data.Social);
            }

            if (RecieveButton != null) {
                // The accept button is hidden on location popups, so only lobby invites can be
                // accepted.
                RecieveButton.gameObject.SetActive(!isLocation);
            }

            this.groupId = data.GroupId;
            this.loginId = data.LoginId;
            // Whether the invite is a guild invite is decided only by a non-empty guild name.
            this.isGuild = !string.IsNullOrEmpty(data.GuildName);
            this.isRequest = data.IsRequestForMaster;
            
            if(Invite != null && localizationManager != null) {
                // Message precedence: a group invite (group id set and not a guild), then a guild
                // invite, then a request, then the default friend invite. A game type outside the
                // four listed leaves modeType empty, and the empty string is formatted into the
                // text.
                if (groupId != -1 && !isGuild) {
                    string modeType = string.Empty;
                    if (data.GameType == GameType.Deathmatch) modeType = localizationManager.Translate("lobby_deathmatch_title");
                    else if (data.GameType == GameType.TeamMode) modeType = localizationManager.Translate("lobby_teammode_title");
                    else if (data.GameType == GameType.DuelMode) modeType = localizationManager.Translate("lobby_duel_title");
                    else if (data.GameType == GameType.GuildMode) modeType = localizationManager.Translate("lobby_guild_wars");

                    Invite.text = string.Format(localizationManager.Translate("lobby_group_invite_recieved_text"), modeType);
                }
                else if (isGuild) {
                    Invite.text = localizationManager.Translate("lobby_guild_invite_recieved_text");
                }
                else if (isRequest) {
                    Invite.text = localizationManager.Translate("lobby_guild_invite_requested_text");
                }
                else {
                    Invite.text = localizationManager.Translate("location_dorrenix_friend_invite");
                }
            }
        }
    }

    public bool IsShown { get {
        return shown;
    } }

    /// <summary>
    /// Resets the ids and flags to the same -1/false values as the field initializers and clears
    /// the name labels and avatar URL. The Invite text and Social icon are left as they were.
    /// </summary>
    private void Hide() {
        startTime = -1;
        finishTime = -1;

        groupId = -1;
        loginId = -1;
        isGuild = false;
        isRequest = false;

        if (animator != null) {
            this.animator.SetBool("Show", false);
        }

        if (Name != null) {
            Name.text = string.Empty;
        }

        if (NameLocation != null) {
            NameLocation.text = string.Empty;
        }

        if (AvatarLoader != null) {
            AvatarLoader.Url = string.Empty;
        }

        shown = false;
    }

    /// <summary>
    /// startTime serves as a running clock advanced by frame time. For example, with startTime 10
    /// and finishTime 18, eight seconds of frames bring it to 18 and the panel hides.
    /// </summary>
    private void Update(object sender, EventArgs e) {
        if(shown) {
            startTime += Time.deltaTime;
            if(startTime >= finishTime) {
                Hide();
            }
        }
    }

    private GuiControl root;
    private Animator animator;

    private Button RecieveButton;
    private Text Name;
    private Text NameLocation;
    private Text Invite;
    private Image Avatar;
    private Image Social;
    private UrlImageLoader AvatarLoader;
    private LocalizationManager localizationManager;
    private FormManager formManager;

    private int groupId = -1;
    private int loginId = -1;
    private bool isGuild = false;
    private bool isRequest = false;

    private bool shown = false;
    private float startTime = -1;
    private float finishTime = -1;
}

class MoneyTransitionInfo {
    public MoneyTransitionInfo(GuiControl root, Text label, GuiControl fxControl) { RootControl = root; moneyValueLabel = label; fx = fxControl; }
    public void Dispose() { RootControl = null; moneyValueLabel = null; fx = null; }

    private float startTime = 0;
    private float finalTime = 0;

    private int startValue = 0;
    private int finalValue = 0;
    private bool inTransition = false;

    private Text moneyValueLabel;
    private GuiControl RootControl;

    private GuiControl fx;

	/// <summary>
	/// A call with the same target as a running count is ignored. A new target first snaps the
	/// label to the old final value and unsubscribes, so only one Update handler is attached. Equal
	/// from and to then return without starting, after any snap.
	/// </summary>
	public void SetupTransition(int from, int to)
	{
        if (inTransition) {
            if (to == finalValue) return;
            else {
                moneyValueLabel.text = finalValue.ToString();
                RootControl.OnUpdate -= Update;
            }
        }

        if (from == to) return;

        float time = 0;
        // Duration by size of change: 50 takes 0.5 s, 250 takes 1.0 s, 50000 takes 1.5 s and
        // 2000000 takes 2.0 s.
        int delta = Math.Abs(to - from);
        if (delta < 100) time = 0.5f;
        else if (delta >= 100 && delta < 10000) time = 1.0f;
        else if (delta >= 10000 && delta < 1000000) time = 1.5f;
        else if (delta >= 1000000) time = 2.0f;

		startTime = Time.time;
		finalTime = Time.time + time;
		startValue = from;
        finalValue = to;
        RootControl.OnUpdate += Update;
        inTransition = true;

        // Turning the object off and then on restarts the effect even when it is already active.
        if (fx != null) {
            fx.gameObject.SetActive(false);
            fx.gameObject.SetActive(true);
        }
	}

	public void Update(object sender, EventArgs e)
	{
		// t is this frame's share of the whole duration. The label's current text is parsed as an
		// integer and advanced by that share of the total change, truncated toward zero. For
		// example, going from 0 to 1000 over 1 s, a 0.02 s frame adds 20.
		float t = Time.deltaTime / (finalTime - startTime);
        int cur = Convert.ToInt32(moneyValueLabel.text);
        cur += (int)((finalValue - startValue) * t);

		// Once the duration has passed, the label is set to the exact final value, which corrects
		// any drift from truncated steps. The handler then unsubscribes and the effect is turned
		// off.
		if (Time.time >= finalTime) {
		    moneyValueLabel.text = finalValue.ToString();
            RootControl.OnUpdate -= Update;
            inTransition = false;
            if (fx != null) {
                fx.gameObject.SetActive(false);
            }
		} else if (moneyValueLabel.text != cur.ToString()) {
			moneyValueLabel.text = cur.ToString();
		}
	}
}
