/*
 * Fills one lobby row of the guild list from a SocialFriendInfo and turns guild actions into
 * events. InitFormControls binds named children and skips any that are missing. It hooks the
 * invite, accept and delete buttons to OnInvite, OnRecieve and OnDelete, which read the current
 * data at click time. Assigning Data writes the name, rating, guild caption, avatar, online marks
 * and social icon. It also shows only the action or badge that matches GuildStatus.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

internal class SocialGuildFrame : GuiFrame
{
    private Button InviteButton;
    private Button RecieveButton;
    /// <summary>
    /// Shown only for GuildStatus.Delete. A click reports the row's LoginId through OnDelete.
    /// </summary>
    private Button DeleteButton;

    private Text Name;
    private Text DorrenixName;
    private Text GuildText;
    private Image Online;
    private Image Offline;
    private Image Avatar;
    private Image Social;

    private UrlImageLoader AvatarLoader;

    private GuiControl Invited;
    private GuiControl InGuild;

    private GuiControl RatingPanel;
    private Text RatingValue;


    /// <summary>
    /// The current row data. Each click handler checks it for null and reads it at click time.
    /// </summary>
    private SocialFriendInfo data;
    private NetworkManager networkManager;

    public SocialGuildFrame(FormManager formManager, LocalizationManager localizationManager, NetworkManager networkManager)
        : base(formManager)
    {
        this.localizationManager = localizationManager;
        this.networkManager = networkManager;
    }

    public event InviteHandler OnInvite;
    public delegate void InviteHandler(int loginId);

    public event RecieveHandler OnRecieve;
    /// <summary>
    /// Passes data.IsRequestForMaster along with LoginId. The frame itself acts on neither value.
    /// </summary>
    public delegate void RecieveHandler(int loginId, bool isRequestForMaster);

    public event DeleteHandler OnDelete;
    public delegate void DeleteHandler(int loginId);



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
            return "SocialGuildFrame";
        }
    }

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

        var gu = RootControl.Find("GuildText");
        if (gu != null)
        {
            GuildText = gu.GetComponent<Text>();
        }

        var ava = RootControl.Find("Avatar");
        if (ava != null)
        {
            Avatar = ava.GetComponent<Image>();
            AvatarLoader = ava.GetComponent<UrlImageLoader>();
        }

        var on = RootControl.Find("Online");
        if (on != null)
        {
            Online = on.GetComponent<Image>();
        }

        var off = RootControl.Find("Offline");
        if (off != null)
        {
            Offline = off.GetComponent<Image>();
        }

        var soc = RootControl.Find("Social");
        if (soc != null)
        {
            Social = soc.GetComponent<Image>();
        }

        var i = RootControl.Find("InviteButton");
        if (i != null)
        {
            InviteButton = i.GetComponent<Button>();
            if (InviteButton != null)
            {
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
            // The clickable Button sits on a child named Body under RecieveButton. So
            // RecieveButton holds that child, and the Data setter shows or hides the child, not
            // the outer object.
            var rb = r.Find("Body");
            if (rb != null)
            {
                RecieveButton = rb.GetComponent<Button>();
                if (RecieveButton != null)
                {
                    RecieveButton.onClick.AddListener(
                        () =>
                        {
                            if (OnRecieve != null)
                                if (data != null)
                                    OnRecieve(data.LoginId, data.IsRequestForMaster);
                        });
                }
            }
        }

        var d = RootControl.Find("DeleteButton");
        if (d != null)
        {
            DeleteButton = d.GetComponent<Button>();
            if (DeleteButton != null)
            {
                DeleteButton.onClick.AddListener(
                    () =>
                    {
                        if (OnDelete != null)
                            if (data != null)
                                OnDelete(data.LoginId);
                    });
            }
        }


        Invited = RootControl.Find("Invited");
        InGuild = RootControl.Find("InGuild");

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
    /// Returns the format pattern kept in the TemplateText of a TextControl on the GuildText
    /// object. It is read again on each assignment, so overwriting GuildText.text does not lose the
    /// pattern. With no GuildText or TextControl, it returns an empty string.
    /// </summary>
    private string GuildNameTemp
    {
        get
        {
            if (GuildText != null)
            {
                var tc = GuildText.GetComponent<TextControl>();
                if (tc != null)
                    return tc.TemplateText;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// A null value is stored but changes no control, so the previous row content stays.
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
                    if (data.IsDorrenix == false)
                    {
                        // Two space-separated words go on two lines. Any other count, including
                        // the three pieces that a doubled space produces, is shown as given.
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
                    // The panel is visible only for Dorrenix rows, but its text is rebuilt on
                    // every assignment.
                    RatingPanel.gameObject.SetActive(data.IsDorrenix);
                    if (RatingValue != null)
                    {
                        RatingValue.text
                            = string.Format("{0} {1}", localizationManager.Translate("lobby_rating_value"), data.LoginRating.ToString());
                    }
                }

                if (GuildText != null)
                {
                    // The guild name fills {0} in the template, so "Guild: {0}" with "Wolves"
                    // gives "Guild: Wolves". An empty template gives empty text.
                    GuildText.text = string.Format(GuildNameTemp, data.GuildName);
                }

                // Dorrenix rows use a built-in person icon. Other rows load AvatarUrl, and a null
                // URL keeps the image already loaded.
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

                // The online and offline marks are changed only when both images exist. Both stay
                // hidden unless the entry is a user or a Dorrenix, and for those exactly one of them is
                // lit.
                if (Offline != null && Online != null)
                {
                    Offline.enabled = !data.LoginOnline && (data.IsUser || data.IsDorrenix);
                    Online.enabled = data.LoginOnline && (data.IsUser || data.IsDorrenix);
                }

                // Each of these five controls is tied to a different GuildStatus value, so at most
                // one is visible. Any other status hides all five.
                if (InviteButton != null)
                {
                    InviteButton.gameObject.SetActive(data.GuildStatus == GuildStatus.Invitable);
                }
                if (RecieveButton != null)
                {
                    RecieveButton.gameObject.SetActive(data.GuildStatus == GuildStatus.Recieved);
                }

                if (Invited != null)
                {
                    Invited.gameObject.SetActive(data.GuildStatus == GuildStatus.Invited);
                }
                if (InGuild != null)
                {
                    InGuild.gameObject.SetActive(data.GuildStatus == GuildStatus.InGuild);
                }

                if (DeleteButton != null)
                {
                    DeleteButton.gameObject.SetActive(data.GuildStatus == GuildStatus.Delete);
                }

                if (Social != null)
                {
                    // The social icon is enabled on every assignment, and formManager picks its
                    // sprite from data.Social.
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
