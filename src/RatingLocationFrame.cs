/*
 * Renders one player's row on the match result board and reports friend actions from it.
 * InitFormControls looks up the row's child controls by name once. SetData then stores the
 * player's figures, writes them into those controls, picks the friend state and, in Survival
 * games, swaps the deaths column for a gold-earned panel. SetDorrenixFriensStatus and the
 * ActivateInviteButton and ActivateReceiveButton methods change the friend controls afterwards.
 * Clicks on the invite or receive button raise events carrying the row's LoginId. Dispose detaches
 * the click listeners and event subscribers and drops every control reference.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Assets.Scripts.CommonServerData.Entries;

/// <summary>
/// One scoreboard row for a match result. SetData fills it, SetTeamColor picks its background, and
/// SetDorrenixFriensStatus decides which friend control is visible.
/// </summary>
internal class RatingLocationFrame : GuiFrame
{
    /// <summary>
    /// Raised when the receive button is clicked, with the LoginId stored by the last SetData call,
    /// or -1 if SetData has not run.
    /// </summary>
    public delegate void RecieveDorrenixFriendHandler(int id);
    public event RecieveDorrenixFriendHandler OnRecieveDorrenixFriend;
    /// <summary>
    /// Raised when the invite button is clicked; the id is taken the same way as for the receive
    /// event.
    /// </summary>
    public delegate void InviteDorrenixFriendHandler(int id);
    public event InviteDorrenixFriendHandler OnInviteDorrenixFriend;

    private Image background;
    private Image backgroundEnemy;
    private Image avatar;
    private Text placeText;
    private Text rankText;
    private Text nameText;
    private Text killsText;
    private Text deathsText;
    private Text scoreText;

    private Text goldRewardText;
    private Text goldEarnedText;

    private Button InviteButton;
    private Button ReceiveButton;

    private GuiControl Invited;
    private GuiControl InGame;

    private GuiControl receiveSignGui;

    private GuiControl goldEarnedPanel;

    private Animator inviteButtonAnimator;
    private Animator receiveButtonAnimator;
    /// <summary>
    /// Tint for the local player's row. Each component is divided by 225, so red becomes about 0.98
    /// and green about 0.73.
    /// </summary>
    private static Color MY_COLOR = new Color(220f, 165f, 74f, 255f) / 225f;

    /// <summary>
    /// The -1 and empty defaults stay until SetData is called, and the public getters below return
    /// them as they are.
    /// </summary>
    private int place = -1;
    private int rank = -1;
    private string name = string.Empty;
    private int kills = -1;
    private int deaths = -1;
    private int score = -1;
    private bool myPerson = false;
    private PersonType personType;
    private int loginId = -1;

    /// <summary>
    /// Holds the last status accepted by SetDorrenixFriensStatus. A non-None status offered for the
    /// own row is not stored.
    /// </summary>
    private LocationFriendStatus status;
    public int Place { get { return place; } }
    public int Rank { get { return rank; } }
    public string Name { get { return name; } }
    public int Kills { get { return kills; } }
    public int Deaths { get { return deaths; } }
    public int Score { get { return score; } }
    public bool MyPerson { get { return myPerson; } }
    public PersonType PersonType { get { return personType; } }
    public int LoginId { get { return loginId; } }
    public LocationFriendStatus Status { get { return status; } }

    public override GuiSceneType Scene { get { return GuiSceneType.Location; } }
    public override string PrefabName { get { return "RatingLocationFrame"; } }

    /// <summary>
    /// Keeps the localization manager, which SetData needs to turn the rank number into a rank
    /// title. Without it the rank text is left unchanged.
    /// </summary>
    public RatingLocationFrame(FormManager formManager, LocalizationManager localizationManager)
        : base(formManager)
    {
        this.localizationManager = localizationManager;
    }

    protected override void InitFormControls()
    {
        // Each child is looked up by name under the root, and its component is taken only if the
        // child is found. A prefab lacking a child just leaves that field null, and every later
        // use of these fields checks for null.
        GuiControl control = null;

        // background
        control = RootControl.Find("background");
        if (control != null)
        {
            background = control.GetComponent<Image>();
        }

        // backgroundEnemy
        control = RootControl.Find("backgroundEnemy");
        if (control != null)
        {
            backgroundEnemy = control.GetComponent<Image>();
        }

        // place
        control = RootControl.Find("Place");
        if (control != null)
        {
            placeText = control.GetComponent<Text>();
        }

        // rank
        control = RootControl.Find("Rank");
        if (control != null)
        {
            rankText = control.GetComponent<Text>();
        }

        // name
        control = RootControl.Find("Name");
        if (control != null)
        {
            nameText = control.GetComponent<Text>();
        }

        // kills
        control = RootControl.Find("Kills");
        if (control != null)
        {
            killsText = control.GetComponent<Text>();
        }

        // deaths
        control = RootControl.Find("Deaths");
        if (control != null)
        {
            deathsText = control.GetComponent<Text>();
        }

        // score
        control = RootControl.Find("Score");
        if (control != null)
        {
            scoreText = control.GetComponent<Text>();
        }

        // avatar
        control = RootControl.Find("Avatar");
        if (control != null)
        {
            avatar = control.GetComponent<Image>();
        }

        // gold reward
        control = RootControl.Find("CountText");
        if (control != null)
        {
            goldRewardText = control.GetComponent<Text>();
        }

        // invite button
        control = RootControl.Find("InviteButton");
        if (control != null)
        {
            inviteButtonAnimator = control.GetComponent<Animator>();

            InviteButton = control.GetComponent<Button>();
            if (InviteButton != null)
            {
                // The handler reads LoginId at click time, so it reports whichever player SetData
                // put in the row most recently.
                InviteButton.onClick.AddListener(() =>
                {
                    if (OnInviteDorrenixFriend != null) OnInviteDorrenixFriend(LoginId);
                });
            }
        }

        // receive button
        control = RootControl.Find("RecieveButton");
        if (control != null)
        {
            receiveSignGui = control.Find("Sign");

            // On the receive control the Button and Animator live on the child Body, not on the
            // control itself. Showing or hiding ReceiveButton later toggles only Body and leaves
            // the Sign child as it is.
            GuiControl body = control.Find("Body");
            if (body != null)
            {
                receiveButtonAnimator = body.GetComponent<Animator>();

                ReceiveButton = body.GetComponent<Button>();
                if (ReceiveButton != null)
                {
                    ReceiveButton.onClick.AddListener(() =>
                    {
                        if (OnRecieveDorrenixFriend != null) OnRecieveDorrenixFriend(LoginId);
                    });
                }
            }
        }

        // invited
        Invited = RootControl.Find("Invited");

        // ingame
        InGame = RootControl.Find("InGame");

        // goldEarned panel
        goldEarnedPanel = RootControl.Find("GoldEarnedPanel");
        if (goldEarnedPanel != null)
        {
            control = goldEarnedPanel.Find("GoldEarnedText");
            if (control != null)
            {
                goldEarnedText = control.GetComponent<Text>();
            }
        }
    }

    /// <summary>
    /// Shows at most one of the four friend controls. Invitable shows the invite button, Invited
    /// the invited mark, Recieved the receive button's Body and Friends the InGame mark. None or
    /// any other value hides them all.
    /// </summary>
    public void SetDorrenixFriensStatus(LocationFriendStatus status)
    {
        // The local player's own row can only be set to None. Any other status is ignored, and
        // neither the stored status nor the visible controls change.
        if (myPerson && status != LocationFriendStatus.None)
        {
            return;
        }

        this.status = status;

        switch (status)
        {
            case LocationFriendStatus.Invitable:
                {
                    if (InviteButton != null) InviteButton.gameObject.SetActive(true);
                    if (ReceiveButton != null) ReceiveButton.gameObject.SetActive(false);
                    if (Invited != null) Invited.gameObject.SetActive(false);
                    if (InGame != null) InGame.gameObject.SetActive(false);
                }
                break;

            case LocationFriendStatus.Invited:
                {
                    if (InviteButton != null) InviteButton.gameObject.SetActive(false);
                    if (ReceiveButton != null) ReceiveButton.gameObject.SetActive(false);
                    if (Invited != null) Invited.gameObject.SetActive(true);
                    if (InGame != null) InGame.gameObject.SetActive(false);
                }
                break;

            case LocationFriendStatus.Recieved:
                {
                    if (InviteButton != null) InviteButton.gameObject.SetActive(false);
                    if (ReceiveButton != null) ReceiveButton.gameObject.SetActive(true);
                    if (Invited != null) Invited.gameObject.SetActive(false);
                    if (InGame != null) InGame.gameObject.SetActive(false);
                }
                break;

            case LocationFriendStatus.Friends:
                {
                    if (InviteButton != null) InviteButton.gameObject.SetActive(false);
                    if (ReceiveButton != null) ReceiveButton.gameObject.SetActive(false);
                    if (Invited != null) Invited.gameObject.SetActive(false);
                    if (InGame != null) InGame.gameObject.SetActive(true);
                }
                break;

            default:
                {
                    if (InviteButton != null) InviteButton.gameObject.SetActive(false);
                    if (ReceiveButton != null) ReceiveButton.gameObject.SetActive(false);
                    if (Invited != null) Invited.gameObject.SetActive(false);
                    if (InGame != null) InGame.gameObject.SetActive(false);
                }
                break;
        }
    }

    /// <summary>
    /// Fills the row and shows it last. personType is cast to the PersonType enum without a range
    /// check, and both gold amounts are printed as given.
    /// </summary>
    public void SetData(int place, int rank, string name, int kills, int deaths, int score, bool myPerson, bool myTeam, int personType, int loginId, int goldReward, int survivalGoldReward)
    {
        this.place = place;
        this.rank = rank;
        this.name = name;
        this.kills = kills;
        this.deaths = deaths;
        this.score = score;
        this.myPerson = myPerson;
        this.personType = (PersonType)personType;
        this.loginId = loginId;

        if (placeText != null) placeText.text = place.ToString();
        if (rankText != null && localizationManager != null) rankText.text = localizationManager.MessageTemplatesStorage.getRankTitle((uint)rank);
        if (nameText != null) nameText.text = name;
        if (killsText != null) killsText.text = kills.ToString();
        if (deathsText != null) deathsText.text = deaths.ToString();
        if (scoreText != null) scoreText.text = score.ToString();

        if (avatar != null && formManager != null) formManager.UpdatePersonLocationIcon(avatar, personType);

        if (goldRewardText != null) goldRewardText.text = goldReward.ToString();

        // The friend state is decided only when formManager is present, since the friends list
        // comes from it. Otherwise the friend controls keep whatever they showed before.
        if (formManager != null)
        {
            if (myPerson)
            {
                SetDorrenixFriensStatus(LocationFriendStatus.None);
            }
            else
            {
                // Only existing friends are detected here. Invited and Recieved states come only
                // from later SetDorrenixFriensStatus calls.
                if (formManager.DorrenixFriendIds.Contains(loginId))
                {
                    SetDorrenixFriensStatus(LocationFriendStatus.Friends);
                }
                else
                {
                    SetDorrenixFriensStatus(LocationFriendStatus.Invitable);
                }
            }
        }

        // Both branches set every text color, so a frame first filled for the own row and then for
        // another player goes back to white instead of keeping the tint.
        if (myPerson)
        {
            if (placeText != null) placeText.color = MY_COLOR;
            if (rankText != null) rankText.color = MY_COLOR;
            if (nameText != null) nameText.color = MY_COLOR;
            if (killsText != null) killsText.color = MY_COLOR;
            if (deathsText != null) deathsText.color = MY_COLOR;
            if (scoreText != null) scoreText.color = MY_COLOR;
        }
        else
        {
            if (placeText != null) placeText.color = Color.white;
            if (rankText != null) rankText.color = Color.white;
            if (nameText != null) nameText.color = Color.white;
            if (killsText != null) killsText.color = Color.white;
            if (deathsText != null) deathsText.color = Color.white;
            if (scoreText != null) scoreText.color = Color.white;
        }

        // Runs after the friend state above, so it can override it. For example, in a Survival
        // game a friend's row is first set to Friends and then to None here, leaving no friend
        // control visible. Without the gold panel in the prefab this block is skipped, and the
        // deaths column's visibility is not touched.
        if (formManager != null && goldEarnedPanel != null)
        {
            if (formManager.GameType == GameType.Survival)
            {
                SetDorrenixFriensStatus(LocationFriendStatus.None);
                if (goldEarnedPanel != null) goldEarnedPanel.gameObject.SetActive(true);
                if (goldEarnedText != null) goldEarnedText.text = survivalGoldReward.ToString();
                if (deathsText != null) deathsText.gameObject.SetActive(false);
            }
            else
            {
                if (deathsText != null) deathsText.gameObject.SetActive(true);
                if (goldEarnedPanel != null) goldEarnedPanel.gameObject.SetActive(false);
            }
        }

        // Enable is called only after every control has been filled.
        Enable();
    }

    /// <summary>
    /// Only acts when both background images were found. teamId 1 shows the normal background, and
    /// any other id, such as 0 or 2, shows the enemy background.
    /// </summary>
    public void SetTeamColor(int teamId)
    {
        if (background != null && backgroundEnemy != null)
        {
            if (teamId == 1)
            {
                background.enabled = true;
                backgroundEnemy.enabled = false;
            }
            else
            {
                background.enabled = false;
                backgroundEnemy.enabled = true;
            }
        }
    }

    public void ActivateInviteButton(bool activate)
    {
        // Only a visible button is changed. Calling this before SetDorrenixFriensStatus has shown the
        // button does nothing, and the button's earlier interactable state stays.
        if (InviteButton != null && InviteButton.gameObject.activeSelf && inviteButtonAnimator != null)
        {
            if (activate)
            {
                // The opposite trigger is reset first because an Animator keeps a trigger set
                // until a transition uses it. A leftover Disabled could otherwise fire after
                // Normal and flip the look back.
                inviteButtonAnimator.ResetTrigger("Disabled");
                inviteButtonAnimator.SetTrigger("Normal");
                if (InviteButton != null) InviteButton.interactable = true;
            }
            else
            {
                inviteButtonAnimator.ResetTrigger("Normal");
                inviteButtonAnimator.SetTrigger("Disabled");
                if (InviteButton != null) InviteButton.interactable = false;
            }
        }
    }

    /// <summary>
    /// Works like ActivateInviteButton, but the visibility check is on the Body object that holds
    /// the receive button.
    /// </summary>
    public void ActivateReceiveButton(bool activate)
    {
        if (ReceiveButton != null && ReceiveButton.gameObject.activeSelf && receiveButtonAnimator != null)
        {
            if (activate)
            {
                receiveButtonAnimator.ResetTrigger("Disabled");
                receiveButtonAnimator.SetTrigger("Normal");
                if (ReceiveButton != null) ReceiveButton.interactable = true;
            }
            else
            {
                receiveButtonAnimator.ResetTrigger("Normal");
                receiveButtonAnimator.SetTrigger("Disabled");
                if (ReceiveButton != null) ReceiveButton.interactable = false;
            }
        }
    }

    /// <summary>
    /// Removes the click listeners and clears both events so the row no longer calls or holds its
    /// subscribers. It then nulls the control references before handing over to the base Dispose.
    /// </summary>
    public override void Dispose()
    {
        if (ReceiveButton != null && ReceiveButton.onClick != null)
        {
            ReceiveButton.onClick.RemoveAllListeners();
        }

        if (InviteButton != null && InviteButton.onClick != null)
        {
            InviteButton.onClick.RemoveAllListeners();
        }

        OnRecieveDorrenixFriend = null;
        OnInviteDorrenixFriend = null;
        background = null;
        backgroundEnemy = null;
        avatar = null;
        placeText = null;
        rankText = null;
        nameText = null;
        killsText = null;
        deathsText = null;
        scoreText = null;
        InviteButton = null;
        ReceiveButton = null;
        Invited = null;
        InGame = null;
        receiveSignGui = null;
        inviteButtonAnimator = null;
        receiveButtonAnimator = null;
        goldEarnedPanel = null;
        goldEarnedText = null;
        base.Dispose();
    }
}
