/*
 * Shows one entry of a social list in the lobby guild view and lets the user invite that entry or
 * accept it. InitFormControls looks up the prefab's named child controls once and wires the invite
 * and receive buttons. Setting Data then fills whichever of those controls were found from a
 * SocialFriendInfo. Every lookup may come back null, so each control is touched only if it exists.
 * The button handlers read the data field at click time, so they report the entry set last and do
 * nothing before Data is first set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

class SocialMasterGuildFrame : GuiFrame {

    private Button InviteButton;
    private Button RecieveButton;
    private Text Name;
    private Text DorrenixName;
    private Text GuildText;
    private Image Online;
    private Image Offline;
    private Image Avatar;
    private Image Social;
    private UrlImageLoader AvatarLoader;

    private GuiControl Invited;
    private GuiControl RatingPanel;
    private Text RatingValue;

    /// <summary>
    /// Entry last assigned through Data; it stays null until then, and both click handlers ignore
    /// clicks while it is null.
    /// </summary>
    private SocialFriendInfo data;
    private NetworkManager networkManager;

    /// <summary>
    /// localizationManager is a field inherited from GuiFrame; it has to be set here because the
    /// Data setter translates the rating label through it.
    /// </summary>
    public SocialMasterGuildFrame(FormManager formManager, LocalizationManager localizationManager, NetworkManager networkManager) : base(formManager) {
        this.localizationManager = localizationManager;
        this.networkManager = networkManager;
    }

    public override GuiSceneType Scene {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName {
        get { return "SocialMasterGuildFrame"; }
    }

    /// <summary>
    /// Must run before Data is assigned: the setter writes only to the controls found here, and any
    /// control missing from the prefab stays null and is skipped.
    /// </summary>
    protected override void InitFormControls() {
        var nameControl = RootControl.Find("NameText");
        if (nameControl != null) {
            Name = nameControl.GetComponent<Text>();
        }
        var dorrenixNameControl = RootControl.Find("DorrenixNameText");
        if (dorrenixNameControl != null) {
            DorrenixName = dorrenixNameControl.GetComponent<Text>();
        }

        var guildControl = RootControl.Find("GuildText");
        if (guildControl != null) {
            GuildText = guildControl.GetComponent<Text>();
        }
        var avatarControl = RootControl.Find("Avatar");
        if (avatarControl != null) {
            Avatar = avatarControl.GetComponent<Image>();
            AvatarLoader = avatarControl.GetComponent<UrlImageLoader>();
        }
        var onlineControl = RootControl.Find("Online");
        if (onlineControl != null) {
            Online = onlineControl.GetComponent<Image>();
        }
        var offlineControl = RootControl.Find("Offline");
        if (offlineControl != null) {
            Offline = offlineControl.GetComponent<Image>();
        }
        var socialControl = RootControl.Find("Social");
        if (socialControl != null) {
            Social = socialControl.GetComponent<Image>();
        }
        var inviteButton = RootControl.Find("InviteButton");
        if (inviteButton != null) {
            InviteButton = inviteButton.GetComponent<Button>();
            if (InviteButton != null) {
                // The lambda reads the data field when clicked, not when wired, so it always
                // passes the LoginId of the current entry.
                InviteButton.onClick.AddListener(() => {
                    if (OnInvite != null && data != null) {
                        OnInvite(data.LoginId);
                    }
                });
            }
        }
        var recieveButton = RootControl.Find("RecieveButton");
        if (recieveButton != null) {
            // The clickable Button sits on a child named Body, not on RecieveButton itself, so
            // only a Button on that child is wired.
            var breceiveButton = recieveButton.Find("Body");
            if (breceiveButton != null) {
                RecieveButton = breceiveButton.GetComponent<Button>();
                if (RecieveButton != null) {
                    RecieveButton.onClick.AddListener(() => {
                        if (OnRecieve != null && data != null) {
                            OnRecieve(data.LoginId);
                        }
                    });
                }
            }
        }
        Invited = RootControl.Find("Invited");
        RatingPanel = RootControl.Find("RatingPanel");
        if (RatingPanel != null) {
            var ratingValueControl = RatingPanel.Find("RatingValue");
            if (ratingValueControl != null) {
                RatingValue = ratingValueControl.GetComponent<Text>();
            }
        }
    }

    /// <summary>
    /// Both events carry the LoginId of the entry shown when the button was pressed.
    /// </summary>
    public delegate void InviteHandler(int loginId);
    public event InviteHandler OnInvite;

    public delegate void RecieveHandler(int loginId);
    public event RecieveHandler OnRecieve;

    /// <summary>
    /// Reads the format pattern from the guild text's TextControl on every call; {0} in it takes
    /// the guild name. Without a TextControl the pattern is empty, so the guild text is cleared.
    /// </summary>
    private string GuildNameTemp {
        get {
            if (GuildText != null) {
                var ctrl = GuildText.GetComponent<TextControl>();
                if (ctrl != null) {
                    return ctrl.TemplateText;
                }
            }
            return string.Empty;
        }
    }

    public SocialFriendInfo Data {
        get { return data; }
        // A null value is stored but leaves every control showing the previous entry.
        set {
            data = value;
            if (data != null) {
                if (Name != null) {
                    if (!data.IsDorrenix) {
                        // A two-word name such as "Ann Lee" becomes "Ann" and "Lee" on two lines;
                        // a single word, or three or more words, are shown unchanged on one line.
                        var strings = data.Name.Split(' ');
                        if (strings.Length == 2) {
                            Name.text = string.Format("{0}\n{1}", strings[0], strings[1]);
                        }
                        else {
                            Name.text = data.Name;
                        }
                    }
                    else {
                        // DORRENIX entries put their name in DorrenixName instead, so Name and DorrenixName are
                        // always filled in turn and each is cleared when not used.
                        Name.text = string.Empty;
                    }
                }
                if (DorrenixName != null) {
                    if (data.IsDorrenix) {
                        DorrenixName.text = data.Name;
                    }
                    else {
                        DorrenixName.text = string.Empty;
                    }
                }
                
                // The panel is visible only for DORRENIX entries, but its text is still written
                // for every entry.
                if (RatingPanel != null) {
                    RatingPanel.gameObject.SetActive(data.IsDorrenix);                  
                    if (RatingValue != null) {
                        // A rating of -1 or 0 shows as "-"; a rating of 1500 shows as the
                        // translated label followed by 1500.
                        RatingValue.text = string.Format("{0} {1}", localizationManager.Translate("lobby_rating_value"), data.LoginRating == -1 || data.LoginRating == 0 ? "-" : data.LoginRating.ToString());
                    }
                }
                if (GuildText != null) {
                    GuildText.text = string.Format(GuildNameTemp, data.GuildName);
                }
                // DORRENIX entries use a built-in person icon; other entries load their avatar from
                // AvatarUrl. A null URL keeps whatever image was loaded for an earlier entry.
                if (data.IsDorrenix) {
                    if (Avatar != null && formManager != null) {
                        Avatar.sprite = formManager.GetPersonIcon((int)data.PersonType);
                    }
                }
                else {
                    if (AvatarLoader != null && data.AvatarUrl != null) {
                        AvatarLoader.Url = data.AvatarUrl;
                    }
                }
                if (Offline != null && Online != null) {
                    // The online and offline marks show only for users or DORRENIX entries; otherwise
                    // both are hidden.
                    Offline.enabled = !data.LoginOnline && (data.IsUser || data.IsDorrenix);
                    Online.enabled = data.LoginOnline && (data.IsUser || data.IsDorrenix);
                }
                if (InviteButton != null) {
                    // Each status shows one of the invite button, the receive button and the
                    // Invited mark, for Join, Recieve and Requested respectively; any other status
                    // hides all three.
                    InviteButton.gameObject.SetActive(data.GuildRequestStatus == GuildRequestStatus.Join);
                }
                if (RecieveButton != null) {
                    RecieveButton.gameObject.SetActive(data.GuildRequestStatus == GuildRequestStatus.Recieve);
                }
                if (Invited != null) {
                    Invited.gameObject.SetActive(data.GuildRequestStatus == GuildRequestStatus.Requested);
                }
                if (Social != null) {
                    // The social icon is enabled for every entry, even when formManager is missing
                    // and no icon can be chosen for it.
                    Social.enabled = true;
                    if (formManager != null) {
                        formManager.UpdateSocialIcon(Social, data.Social);
                    }
                }
            }
        }
    }
}
