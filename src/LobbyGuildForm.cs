/*
 * Drives the lobby guild screen: a friends list panel that can switch to a guild masters list, a
 * panel of the player's online guild members, guild info labels, option buttons, and a countdown
 * for the guild wars mode. Init finds the controls and subscribes to lobby network events and the
 * social network's friend list event; Show sends the first requests, and the replies fill the
 * panels through reusable frame objects. While the form's Type is GuildForm, a per-frame OnUpdate
 * handler re-polls the guild data every UPDATE_FREQ seconds and ticks the guild wars timer. The
 * updateTime, isMasterMode and finishTime fields carry state between these callbacks, and Dispose
 * removes the subscriptions made in Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

class LobbyGuildForm : GuiForm
{
    /// <summary>
    /// Seconds between automatic refreshes run from OnUpdate.
    /// </summary>
    const float UPDATE_FREQ = 5.0f;

    /// <summary>
    /// Root panels found by name in InitControls; any of them stays null when the prefab lacks it,
    /// and most uses check for null first.
    /// </summary>
    protected GuiControl FriendsPanel;
    protected GuiControl GuildPanel;
    protected GuiControl GuildInfo;
    protected GuiControl OptionsPanel;
    protected GuiControl InfoPanel;

    /*
     Friends panel
        */
    private Button NewGuildButton;
    protected Button GuildOptionsButton;

    /*
     Options panel
    */ 
    private Button GuildRanks;
    private Button GuildRating;
    private Button GuildWarsButton;
    private Text GuildWarsTimer;
    /// <summary>
    /// Current guild wars phase, set by SetTimer; OnGuildWarsClick only acts while it is Run, and
    /// SetTournamentTimerText picks its header from it.
    /// </summary>
    private TournamentState guildWarState;
    protected Button LeaveGuild;
    protected Button DissolveGuild;
    protected Button TreasureGuild;

    /*
     Info panel
    */
    private Text GuildNameText;
    private Text GuildRankText;
    private Text GuildMembersText;

    /*
        Animators
    */
    protected Animator DissolveGuildAnimator;
    protected Animator GuildRanksAnimator;

    /*
     Text
    */
    private Text TopRightText;
    private Text TopLeftText;

    /*
     Panel
    */
    Vector3 ButtonOptionsPanelOriginalPosition = Vector3.zero;
    Vector3 PanelOriginalPosition = Vector3.zero;
    /// <summary>
    /// Panel holds both friend rows and master rows, MemberPanel holds the online guild member
    /// rows, and the matching grids give the cell size, spacing and padding used to compute each
    /// panel's height.
    /// </summary>
    GuiControl Panel;
    GuiControl MemberPanel;
    GuiControl ButtonOptionsPanel;
    GridLayoutGroup Grid;
    GridLayoutGroup MemberGrid;
    GridLayoutGroup ButtonOptionsGrid;

    /// <summary>
    /// Frame pools that are reused across refreshes. Surplus frames are disabled rather than
    /// removed, so each list only grows. friendFrames and masterFrames share Panel and are never
    /// shown together.
    /// </summary>
    List<SocialGuildFrame> friendFrames = new List<SocialGuildFrame>();
    List<SocialInGuildFrame> memberFrames = new List<SocialInGuildFrame>();
    List<SocialMasterGuildFrame> masterFrames = new List<SocialMasterGuildFrame>();

    AppConfig config = null;
    ExternalInterface javaScript = null;
    
    /// <summary>
    /// Guild id of the player as last passed to SetGuildForm; -1 means no guild.
    /// </summary>
    int guildId = -1;
    /// <summary>
    /// -1 is a sentinel meaning the refresh countdown should restart: OnUpdate then records the
    /// current time instead of comparing against it.
    /// </summary>
    float updateTime = -1.0F;
    /// <summary>
    /// True while a guild wars check request is in flight, so repeated clicks do not send it again
    /// or attach the reply handler twice.
    /// </summary>
    private bool waitCheckButtonAnswer = false;
    /// <summary>
    /// Social network friends, later enriched with login ids, levels and online state from the
    /// lobby server.
    /// </summary>
    List<SocialFriendInfo> friendsList = new List<SocialFriendInfo>();
    /// <summary>
    /// When true, Panel shows guild masters instead of friends, and the periodic refresh asks for
    /// masters. Hide clears it.
    /// </summary>
    bool isMasterMode = false;
    /// <summary>
    /// Set from the last guild info; while true, invite clicks show the max-members message instead
    /// of sending an invite.
    /// </summary>
    bool maxMembersReached = false;
    /// <summary>
    /// Time.time value at which the current guild wars phase ends; UpdateGuildWarTimer treats -1 as
    /// no running countdown.
    /// </summary>
    private float finishTime;
    /// <summary>
    /// Cached translations for the timer header; they stay empty until localization is ready and
    /// are filled on first use after that.
    /// </summary>
    string tillTornamentStartText = string.Empty;
    string tillTornamentFinishText = string.Empty;
    /// <summary>
    /// One comparer instance is shared by all forms and used to sort the master rows before they
    /// are displayed.
    /// </summary>
    static GuildMastersComparer guildMastersComparer = new GuildMastersComparer();

    /// <summary>
    /// Picks the control that gets default focus: the first active one in the chain NewGuildButton,
    /// GuildOptionsButton, GuildRanks, GuildRating, with LeaveGuild as the final fallback. The
    /// first four buttons are read without null checks, so InitControls must have found them.
    /// </summary>
    protected override GameObject GetDefaultGuiControl()
    {
        if (NewGuildButton.gameObject.activeSelf)
        {
            return NewGuildButton.gameObject;
        }

        if (GuildOptionsButton.gameObject.activeSelf)
        {
            return GuildOptionsButton.gameObject;
        }

        if (GuildRanks.gameObject.activeSelf)
        {
            return GuildRanks.gameObject;
        }

        if (GuildRating.gameObject.activeSelf)
        {
            return GuildRating.gameObject;
        }

        return LeaveGuild.gameObject;
    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    public override FormType Type
    {
        get
        {
            return FormType.GuildForm;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "LobbyGuildForm";
        }
    }

    /// <summary>
    /// Keeps config and javascript for later use; the other managers go to the base form.
    /// </summary>
    public LobbyGuildForm(FormManager formManager, EntityManager entityManager, NetworkManager networkManager, 
        AppConfig config, PlayerPersistentData playerData, ExternalInterface javascript)
        : base(formManager, networkManager, entityManager, playerData)
    {
        this.config = config;
        javaScript = javascript;
    }

    #region GuiElement implementation

    public override void Init(GameObject sceneRoot)
    {
        // If the base could not build the root from the prefab, no controls are looked up and no
        // events are subscribed, and Dispose later unsubscribes handlers that were never added.
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
        {
            return;
        }

        InitControls();

        // Only the friends form listens for the social network friend list; the reply starts the
        // id lookup in OnFriendsRequest.
        if (Type == FormType.GuildForm)
        {
            ISocialNetwork social = SocialNetworkManager.Instance.GetSocial();
            social.OnFriendListReceived += OnFriendsRequest;
        }

        // Each of these subscriptions has a matching removal in Dispose, so a handler added here
        // must also be removed there.
        networkManager.Lobby.OnFriendGuildInfo += OnFriendGuildInfo;
        networkManager.Lobby.OnGuildInfo += OnGuildInfo;
        networkManager.Lobby.OnLeaveGuildRecieved += OnLeaveGuildRecieved;
        networkManager.Lobby.OnFriendGuildStatusChange += OnFriendGuildStatusChange;
        networkManager.Lobby.OnGuildUpdateInfoRecieved += OnGuildUpdateInfoRecieved;
        networkManager.Lobby.OnGuildMastersResponse += OnGuildMastersResponse;
        networkManager.Lobby.OnLobbyInfo += OnLobbyInfoRecieved;
        networkManager.Lobby.OnEnabledGameTypesResponse += OnEnabledGameTypesResponse;
    }

    public void InitControls()
    {
        // Controls are located by child name; each step checks for null so that a prefab missing a
        // part simply leaves that field null.
        FriendsPanel = RootControl.Find("FriendsPanel");

        if (FriendsPanel != null)
        {
            Panel = FriendsPanel.Find("Panel");

            if (Panel != null)
            {
                // Remembered so Hide can reset any scrolling of the friends list.
                PanelOriginalPosition = Panel.Transform.localPosition;
                Grid = Panel.GetComponent<GridLayoutGroup>();
            }
        }

        GuildPanel = RootControl.Find("GuildPanel");

        if (GuildPanel != null)
        {

            MemberPanel = GuildPanel.Find("Panel");

            if (MemberPanel != null)
            {
                MemberGrid = MemberPanel.GetComponent<GridLayoutGroup>();
            }
        }

        GuildInfo = RootControl.Find("GuildInfo");

        OptionsPanel = RootControl.Find("OptionsPanel");

        if (OptionsPanel != null)
        {
            ButtonOptionsPanel = OptionsPanel.Find("Panel");

            if (ButtonOptionsPanel != null)
            {
                ButtonOptionsPanelOriginalPosition = ButtonOptionsPanel.Transform.localPosition;
                ButtonOptionsGrid = ButtonOptionsPanel.GetComponent<GridLayoutGroup>();
            }
        }


        InfoPanel = RootControl.Find("InfoPanel");

        if (InfoPanel != null)
        {
            GuiControl nameValue = InfoPanel.Find("NameValue");

            if (nameValue != null)
            {
                GuildNameText = nameValue.GetComponent<Text>();
            }

            nameValue = InfoPanel.Find("RankValue");

            if (nameValue != null)
            {
                GuildRankText = nameValue.GetComponent<Text>();
            }

            nameValue = InfoPanel.Find("MembersValue");

            if (nameValue != null)
            {
                GuildMembersText = nameValue.GetComponent<Text>();
            }

        }

        GuiControl top = RootControl.Find("Top");

        if (top != null)
        {
            GuiControl topRight = top.Find("Right");

            if (topRight != null)
            {
                GuiControl text = topRight.Find("Text");

                if (text != null)
                {
                    TopRightText = text.GetComponent<Text>();
                }
            }

            GuiControl topLeft = top.Find("Left");

            if (topLeft != null)
            {
                GuiControl text = topLeft.Find("Text");

                if (text != null)
                {
                    TopLeftText = text.GetComponent<Text>();
                }
            }
        }

        // The options panel starts hidden.
        if (OptionsPanel != null)
        {
            OptionsPanel.gameObject.SetActive(false);
        }

        GuiControl button = RootControl.Find("NewGuildButton");

        if (button != null)
        {
            NewGuildButton = button.GetComponent<Button>();

            if (NewGuildButton != null)
            {

                // Each button handler checks Type, so a button only acts on the form type it
                // belongs to: the create and options buttons act when Type is GuildForm, and the
                // options-panel buttons act when it is GuildOptionsForm.
                NewGuildButton.onClick.AddListener(() =>
                    {
                        if (Type == FormType.GuildForm)
                        {
                            FormOpenButtonClick(FormType.CreateGuildForm);
                        }
                    });
            }
        }

        button = RootControl.Find("GuildOptionsButton");

        if (button != null)
        {
            GuildOptionsButton = button.GetComponent<Button>();

            if (GuildOptionsButton != null)
            {

                GuildOptionsButton.onClick.AddListener(() =>
                    {
                        if (Type == FormType.GuildForm)
                        {
                            FormOpenButtonClick(FormType.GuildOptionsForm);
                        }
                    });
            }
        }

        button = RootControl.Find("GuildRanksButton");

        if (button != null)
        {
            GuildRanks = button.GetComponent<Button>();

            if (GuildRanks != null)
            {

                // Asks the server for guild masters; the reply arrives in OnGuildMastersResponse,
                // which opens the friends form in master mode.
                GuildRanks.onClick.AddListener(() =>
                    {
                        if (Type == FormType.GuildOptionsForm)
                        {
                            if (networkManager != null)
                            {
                                networkManager.Lobby.SendGuildMastersRequest();
                            }
                        }
                    });
            }
        }


        // The child names are looked up exactly as spelled here, so they must match the prefab.
        button = RootControl.Find("GuldRatingButton");

        if (button != null)
        {
            GuildRating = button.GetComponent<Button>();

            if (GuildRating != null)
            {

                GuildRating.onClick.AddListener(() =>
                    {
                        if (Type == FormType.GuildOptionsForm)
                        {
                            FormOpenButtonClick(FormType.GuildRatingForm);
                        }
                    });
            }
        }

        button = RootControl.Find("GuildWarsButton");

        if (button != null)
        {
            GuildWarsButton = button.GetComponent<Button>();
            if (GuildWarsButton != null)
            {
                GuildWarsButton.onClick.AddListener(OnGuildWarsClick);
            }

            // Assumes the wars button has a "Timer" child with a Text component; Find and
            // GetComponent are called without a null check.
            GuildWarsTimer = button.Find("Timer").GetComponent<Text>();
        }


        button = RootControl.Find("LeaveButton");

        if (button != null)
        {
            LeaveGuild = button.GetComponent<Button>();

            if (LeaveGuild != null)
            {

                LeaveGuild.onClick.AddListener(() =>
                    {
                        if (Type == FormType.GuildOptionsForm)
                        {
                            // Leaving and dissolving only happen after the confirm box is
                            // accepted, which calls MessageBoxLeaveAccept or
                            // MessageBoxDissolveAccept.
                            ShowConfirmMessageBox(MessageBoxLeaveAccept, "lobby_guild_leave_ok_text", "lobby_guild_leave", "lobby_guild_leave_text");
                        }
                    });
            }
        }

        button = RootControl.Find("DissolveButton");

        if (button != null)
        {
            DissolveGuildAnimator = button.GetComponent<Animator>();
            DissolveGuild = button.GetComponent<Button>();

            if (DissolveGuild != null)
            {

                DissolveGuild.onClick.AddListener(() =>
                    {
                        if (Type == FormType.GuildOptionsForm)
                        {
                            ShowConfirmMessageBox(MessageBoxDissolveAccept, "lobby_guild_dissolve_ok_text", "lobby_guild_dissolve", "lobby_guild_dissolve_text");
                        }
                    });
            }
        }

        button = RootControl.Find("GuldTreasureButton");

        if (button != null)
        {
            TreasureGuild = button.GetComponent<Button>();

            if (TreasureGuild != null)
            {

                TreasureGuild.onClick.AddListener(() =>
                    {
                        if (Type == FormType.GuildOptionsForm)
                        {
                            FormOpenButtonClick(FormType.GuildTreasureForm);
                        }
                    });
            }
        }

        // The periodic poll and the guild wars timer tick only run for the friends form.
        if (Type == FormType.GuildForm)
        {
            RootControl.OnUpdate += new EventHandler(OnUpdate);
        }
    }

    /// <summary>
    /// Ignores friend lists that arrive while the form is closed. It stores the list and asks the
    /// lobby to resolve the login names. The response handler is attached just before sending and
    /// detaches itself, and PrefabName is passed as a prefix so the reply can be matched to this
    /// form.
    /// </summary>
    private void OnFriendsRequest(FriendCallback callback, List<SocialFriendInfo> friends)
    {
        if (!IsOpen || Type != FormType.GuildForm)
        {
            return;
        }

        if (friends != null)
        {
            friendsList = friends;

            List<string> logins = new List<string>();
            for (int i = 0; i < friendsList.Count; i++)
            {
                logins.Add(friendsList[i].LoginName);
            }

            networkManager.Lobby.OnFriendLoginNameResponse += OnFriendLoginNameResponse;
            networkManager.Lobby.SendFriendLoginNameRequest(logins.ToArray(), PrefabName);
        }
    }

    /// <summary>
    /// Replies tagged for other forms are ignored and the handler stays attached for its own reply.
    /// Each friend is matched by login name to the server data. Entries still holding LoginId -1
    /// after matching are removed, so friendsList then holds only friends known to the server. For
    /// example, 4 social friends with 3 matches leave 3 entries and 3 ids in the guild info
    /// request.
    /// </summary>
    private void OnFriendLoginNameResponse(string prefix, LoginsInfoData LoginsInfo)
    {
        if (!IsOpen || prefix != PrefabName)
        {
            return;
        }

        if (networkManager != null)
        {
            networkManager.Lobby.OnFriendLoginNameResponse -= OnFriendLoginNameResponse;
        }

        for (int i = 0; i < friendsList.Count; i++)
        {
            for (int j = 0; j < LoginsInfo.logins.Count; j++)
            {
                if (friendsList[i].LoginName == LoginsInfo.logins[j].loginName)
                {
                    friendsList[i].LoginId = LoginsInfo.logins[j].loginId;
                    friendsList[i].LoginLevel = LoginsInfo.logins[j].loginLevel;
                    friendsList[i].LoginOnline = LoginsInfo.logins[j].loginOnline;
                    break;
                }
            }
        }

        friendsList.RemoveAll(value => value.LoginId == -1);

        List<int> loginIds = new List<int>();

        for (int i = 0; i < friendsList.Count; i++)
        {
            loginIds.Add(friendsList[i].LoginId);
        }

        // No request is sent for an empty id list, so the friend panel keeps its previous rows in
        // that case.
        if (networkManager != null && loginIds.Count > 0)
        {
            networkManager.Lobby.SendFriendGuildInfoRequest(loginIds);
        }
        // Restarts the refresh countdown, so the next automatic poll comes a full UPDATE_FREQ
        // after this response.
        updateTime = -1.0f;
    }

    /// <summary>
    /// When the form is closed, master mode is set before the form is opened, so Show sees it,
    /// skips the friends request and shows the masters title. Each server item becomes a
    /// SocialFriendInfo whose LoginRating carries the guild rating and whose request status comes
    /// from SetGuildRequestStatusForFriend.
    /// </summary>
    private void OnGuildMastersResponse(FriendGuildInfos fgi)
    {
        if (Type == FormType.GuildForm)
        {
            if (!IsOpen)
            {
                isMasterMode = true;
                FormOpenButtonClick(FormType.GuildForm);
            }

            List<SocialFriendInfo> mastersList = new List<SocialFriendInfo>();

            for (int i = 0; i < fgi.Items.Count; i++)
            {
                SocialFriendInfo friend = new SocialFriendInfo(fgi.Items[i].LoginId, fgi.Items[i].FullPersonName, -1, fgi.Items[i].type);
                friend.LoginOnline = fgi.Items[i].Online;
                friend.GuildName = fgi.Items[i].GuildName;
                friend.GuildRequestStatus = SetGuildRequestStatusForFriend(fgi.Items[i].Status);
                friend.LoginRating = fgi.Items[i].GuildRating;

                mastersList.Add(friend);
            }

            AddMasterFrames(mastersList);
        }
    }

    /// <summary>
    /// Re-requests guild info for every known friend, skipping ids 0 and -1. Unlike
    /// OnFriendLoginNameResponse, it sends the request even when the list is empty.
    /// </summary>
    private void UpdateFriendPanel()
    {
        if (Type == FormType.GuildForm)
        {
            List<int> loginIds = new List<int>();

            for (int i = 0; i < friendsList.Count; i++)
            {
                if (friendsList[i].LoginId != 0 && friendsList[i].LoginId != -1)
                {
                    loginIds.Add(friendsList[i].LoginId);
                }
            }

            if (networkManager != null)
            {
                networkManager.Lobby.SendFriendGuildInfoRequest(loginIds);
            }
        }
    }

    /// <summary>
    /// Serves both as the server's update notification and as the timer tick from OnUpdate. It
    /// refreshes whichever list Panel shows, always refreshes the player's guild, and resets
    /// updateTime so the next poll is UPDATE_FREQ later. For example, a poll at 12.0s resets the
    /// timer, OnUpdate records about 12.0s on the next frame, and the next poll falls near 17.0s.
    /// </summary>
    private void OnGuildUpdateInfoRecieved()
    {
        if (!IsOpen)
        {
            return;
        }

        if (isMasterMode)
        {
            if (networkManager != null)
            {
                networkManager.Lobby.SendGuildMastersRequest();
            }
        }
        else
        {
            UpdateFriendPanel();
        }

        if (networkManager != null)
        {
            networkManager.Lobby.SendGuildInfoRequest();
        }

        updateTime = -1.0f;
    }

    /// <summary>
    /// Only the first row with the matching login id is updated, and its status is mapped through
    /// SetGuildStatusForFriend. No new row is added if the id is not shown.
    /// </summary>
    private void OnFriendGuildStatusChange(int loginId, GuildStatus status)
    {
        if (Type == FormType.GuildForm)
        {
            for (int i = 0; i < friendFrames.Count; i++)
            {
                if (friendFrames[i].Data.LoginId == loginId)
                {
                    SocialFriendInfo friend = friendFrames[i].Data;
                    friend.GuildStatus = SetGuildStatusForFriend(status);
                    friendFrames[i].Data = friend;

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Clears the guild fields in playerData to -1 or empty, switches the header back to the
    /// no-guild layout, hides all member rows, and then re-requests friend info so each friend's
    /// status is recomputed for a player without a guild.
    /// </summary>
    private void OnLeaveGuildRecieved()
    {
        if (Type == FormType.GuildForm)
        {
            SetGuildForm(-1);

            if (playerData != null)
            {
                playerData.GuildId = -1;
                playerData.GuildMasterId = -1;
                playerData.GuildName = string.Empty;
                playerData.GuildRank = -1;
                playerData.LoginInfo.Abbreviation = string.Empty;
            }

            for (int i = 0; i < memberFrames.Count; i++)
            {
                memberFrames[i].Disable();
            }

            UpdateFriendPanel();
        }
    }

    /// <summary>
    /// playerData is updated before the layout is switched, so the status mapping used by later
    /// friend refreshes sees the new guild master id.
    /// </summary>
    private void OnGuildInfo(Guild guild)
    {
        if (Type != FormType.GuildForm)
        {
            return;
        }

        if (playerData != null)
        {
            playerData.GuildId = guild.GuildId;
            playerData.GuildMasterId = guild.MasterLoginId;
            playerData.GuildName = guild.Name;
            playerData.GuildRank = guild.RankId;
            playerData.LoginInfo.Abbreviation = guild.Abbreviation;
        }

        SetGuildForm(guild.GuildId);

        if (GuildNameText != null)
        {
            GuildNameText.text = guild.Name;
        }

        if (GuildRankText != null)
        {
            GuildRankText.text = string.Empty;
        }

        if (GuildMembersText != null)
        {
            // Shows the total member count, while the member panel below lists only online
            // members.
            GuildMembersText.text = guild.loginGuilds.Count.ToString();
        }

        // For example, MaxMembers 20 with 20 members sets the flag, which blocks further invites
        // in OnFriendGuildInvite.
        maxMembersReached = guild.MaxMembers <= guild.loginGuilds.Count;

        if (MemberPanel != null)
        {
            int memberCount = 0;

            // Online members fill the pool in order: with 3 existing frames and 5 online members,
            // frames 0-2 are reused and 2 new ones are created; with 1 online member, frames 1-2
            // are disabled by the loop below.
            foreach (LoginGuild member in guild.loginGuilds.Values)
            {
                if (!member.OnlineForClient)
                {
                    continue;
                }

                if (memberCount < memberFrames.Count)
                {
                    memberFrames[memberCount].Data = member;
                    memberFrames[memberCount].Enable();
                }
                else
                {
                    SocialInGuildFrame frame = new SocialInGuildFrame(formManager, localizationManager, playerData);
                    frame.SetItemFrame(MemberPanel.Transform);
                    frame.Data = member;
                    frame.Enable();
                    memberFrames.Add(frame);
                }

                memberCount++;
            }

            for (int i = memberCount; i < memberFrames.Count; i++)
            {
                memberFrames[i].Disable();
            }

            UpdateMemberPanelSize();
        }
        // Runs after the buttons are toggled, so the default focus lands on a button that is now
        // visible.
        SelectDefaultGuiControl();
    }

    /// <summary>
    /// Builds the friends list in a fixed order: incoming requests first, then social friends with
    /// their guild status, then the special ids from formManager.DorrenixFriendIds not already
    /// listed, then the player's own guild members. A friend who is also a guild member can appear
    /// twice.
    /// </summary>
    private void OnFriendGuildInfo(List<FriendGuildInfo> guildInfos, List<FriendGuildInfo> requestInfos, List<LoginGuild> lgList)
    {
        if (!IsOpen || Type != FormType.GuildForm)
        {
            return;
        }

        List<SocialFriendInfo> friends = new List<SocialFriendInfo>();

        List<int> ids = new List<int>();

        // Incoming requests get status Recieved directly, without the mapping, and
        // IsRequestForMaster true, which later routes their accept click to
        // SendGuildMasterInviteAccept.
        for (int i = 0; i < requestInfos.Count; i++)
        {
            SocialFriendInfo friend = new SocialFriendInfo(requestInfos[i].LoginId, requestInfos[i].FullPersonName, -1, requestInfos[i].type);
            friend.LoginOnline = requestInfos[i].Online;
            friend.IsRequestForMaster = true;
            friend.GuildName = requestInfos[i].GuildName;
            friend.GuildStatus = GuildStatus.Recieved;
            friend.LoginRating = requestInfos[i].Rating;
            friends.Add(friend);
            ids.Add(friend.LoginId);
        }

        // Guild info is kept only for ids found in friendsList; the existing SocialFriendInfo
        // object is updated in place and reused as the row data.
        for (int i = 0; i < guildInfos.Count; i++)
        {
            // проверка на то, что сообщаем статус данному френду
            for (int j = 0; j < friendsList.Count; j++)
            {
                if (guildInfos[i].LoginId == friendsList[j].LoginId)
                {
                    friendsList[j].GuildName = guildInfos[i].GuildName;
                    friendsList[j].GuildStatus = SetGuildStatusForFriend(guildInfos[i].Status);
                    friends.Add(friendsList[j]);
                    ids.Add(friendsList[j].LoginId);

                    break;
                }
            }
        }

        // проверка на опр. пользователей
        for (int i = 0; i < guildInfos.Count; i++)
        {
            if (formManager.DorrenixFriendIds.Contains(guildInfos[i].LoginId) && !ids.Contains(guildInfos[i].LoginId))
            {
                // These rows are always marked online, whatever the server reported.
                SocialFriendInfo friend = new SocialFriendInfo(guildInfos[i].LoginId, guildInfos[i].FullPersonName, -1, guildInfos[i].type);
                friend.LoginOnline = true;
                friend.GuildName = guildInfos[i].GuildName;
                friend.GuildStatus = SetGuildStatusForFriend(guildInfos[i].Status);
                friend.LoginRating = guildInfos[i].Rating;
                friends.Add(friend);
            }
        }
        
        // Инфо о тех кто в гильдии
        for (int i = 0; i < lgList.Count; i++)
        {
            // Guild member rows always pass InGuild through the mapping, which gives Delete when
            // the player is the guild master and None otherwise. Their guild name comes from
            // playerData.
            SocialFriendInfo friend = new SocialFriendInfo(lgList[i].loginId, lgList[i].Name, -1, lgList[i].PersonType);
            friend.LoginOnline = lgList[i].OnlineForClient;
            friend.GuildName = playerData.GuildName;
            friend.GuildStatus = SetGuildStatusForFriend(GuildStatus.InGuild);
            friend.LoginRating = lgList[i].Rating;
            friends.Add(friend);
        }

        AddFrames(friends);
    }

    /// <summary>
    /// Both the lobby info and the enabled game types reply restart the guild wars countdown.
    /// </summary>
    private void OnLobbyInfoRecieved(LobbyLoginInfo pi)
    {
        SetTimer(pi.enabledGameTypes);
    }

    private void OnEnabledGameTypesResponse(List<GameTypeInfo> gtis)
    {
        SetTimer(gtis);
    }

    /// <summary>
    /// Looks for the GuildMode entry; without one, the state and countdown stay as they were.
    /// finishTime gets two extra seconds. For example, timeSec 120 received at Time.time 30 gives
    /// finishTime 152.
    /// </summary>
    private void SetTimer(List<GameTypeInfo> gtis)
    {
        var tournamentInfo = gtis.Find(x => x.GameType == GameType.GuildMode);
        if (tournamentInfo == null) return;
        finishTime = Time.time + tournamentInfo.timeSec + 2;
        guildWarState = tournamentInfo.state;
    }

    /// <summary>
    /// Called every frame from OnUpdate. The remaining time is truncated to whole seconds, so at
    /// Time.time 40.5 with finishTime 152 the label shows 111 seconds. When the time runs out, one
    /// request for the current game types is sent and the countdown stops at -1 until SetTimer
    /// starts it again.
    /// </summary>
    private void UpdateGuildWarTimer()
    {
        if (finishTime == -1) return;
        int remained = (int)(finishTime - Time.time);
        if (remained >= 0)
        {
            SetTournamentTimerText(Utils.getDateTime(remained, true, true, true, true, true, true));
        }
        else
        {
            //Запросить текущее состояние когда закончится текущее состояние
            if (networkManager != null)
            {
                networkManager.Lobby.OnEnabledGameTypesRequest();
            }
            finishTime = -1;
        }
    }

    /// <summary>
    /// Until localization is ready, the header strings stay empty and the label shows only the
    /// time. States other than PreStart and Run also get an empty header. An empty time text clears
    /// the label.
    /// </summary>
    private void SetTournamentTimerText(string text)
    {
        //Проверяем что локализация доступна
        if (localizationManager != null && localizationManager.MessageTemplatesStorage.InitLocalization)
        {
            //Если текст не установлен получаем перевод текста из пула переводов
            if (string.IsNullOrEmpty(tillTornamentStartText))
            {
                tillTornamentStartText = localizationManager.Translate("lobby_tournament_timer_till_start");
            }
            if (string.IsNullOrEmpty(tillTornamentFinishText))
            {
                tillTornamentFinishText = localizationManager.Translate("lobby_tournament_timer_till_end");
            }
        }

        string header = string.Empty;
        switch (guildWarState)
        {
            case TournamentState.PreStart:
                header = tillTornamentStartText;
                break;
            case TournamentState.Run:
                header = tillTornamentFinishText;
                break;
        }

        if (GuildWarsTimer != null)
        {
            if (string.IsNullOrEmpty(text))
            {
                GuildWarsTimer.text = string.Empty;
            }
            else
            {
                GuildWarsTimer.text = string.Format("{0} {1}", header, text);
            }
        }
    }

    /// <summary>
    /// Master list status: a player already in a guild gets None for every master. Otherwise
    /// Invitable maps to Join, Invited to Requested and Recieved to Recieve, and anything else maps
    /// to None.
    /// </summary>
    private GuildRequestStatus SetGuildRequestStatusForFriend(GuildStatus status)
    {
        if (playerData.GuildId != -1)
        {
            return GuildRequestStatus.None;
        }

        switch (status)
        {
            case GuildStatus.Invitable:
                return GuildRequestStatus.Join;
            case GuildStatus.Invited:
                return GuildRequestStatus.Requested;
            case GuildStatus.Recieved:
                return GuildRequestStatus.Recieve;
        }

        return GuildRequestStatus.None;
    }

    /// <summary>
    /// For the guild master, InGuild becomes Delete so the row offers removal, and every other
    /// status passes through. For other players, Invitable, Invited and InGuild become None, so
    /// those rows offer no action, and other statuses pass through.
    /// </summary>
    private GuildStatus SetGuildStatusForFriend(GuildStatus status)
    {
        if (playerData.GuildMasterId == playerData.LoginId)
        {
            if (status == GuildStatus.InGuild)
            {
                return GuildStatus.Delete;
            }
            else
            {
                return status;
            }
        }
        else
        {
            switch (status)
            {
                case GuildStatus.Invitable:
                case GuildStatus.Invited:
                case GuildStatus.InGuild:
                    return GuildStatus.None;
            }
        }

        return status;
    }

    /// <summary>
    /// Switches Panel to master mode: the options button and all friend rows are hidden because
    /// they share the panel. The sorted masters fill the master pool, capped at 50 rows; with 70
    /// masters, only the first 50 in sorted order are shown. The loading indicator is then hidden.
    /// </summary>
    private void AddMasterFrames(List<SocialFriendInfo> mastersList)
    {
        if (Panel != null)
        {
            if (GuildOptionsButton != null)
            {
                GuildOptionsButton.gameObject.SetActive(false);
            }

            for (int i = 0; i < friendFrames.Count; i++)
            {
                friendFrames[i].Disable();
            }

            SocialFriendInfo[] sorted = mastersList.ToArray();

            Array.Sort(sorted, guildMastersComparer);

            int itemCount = 0;

            for (int i = 0; i < sorted.Length; i++)
            {
                // itemCount equals i on every pass that reaches this point, so either index
                // selects the same frame.
                if (i < masterFrames.Count)
                {
                    masterFrames[itemCount].Data = sorted[i];
                    masterFrames[itemCount].Enable();
                }
                else
                {
                    SocialMasterGuildFrame frame = new SocialMasterGuildFrame(formManager, localizationManager, networkManager);
                    frame.SetItemFrame(Panel.Transform);
                    frame.Data = sorted[i];
                    // Only frames created here subscribe to OnInvite; reused frames keep their
                    // earlier subscription.
                    frame.OnInvite += OnMasterGuildInvite;
                    frame.Enable();
                    masterFrames.Add(frame);
                }

                itemCount++;

                if (itemCount == 50)
                {
                    break;
                }
            }

            //Выключаем не задействованные элменты списка
            for (int i = itemCount; i < masterFrames.Count; i++)
            {
                masterFrames[i].Disable();
            }

            UpdatePanelSize();

            if (formManager != null)
            {
                formManager.ShowIndicator(false);
            }
        }
    }

    /// <summary>
    /// The mirror of AddMasterFrames, with no row cap. It hides master rows, shows the options
    /// button, fills friend rows in the given order, resizes the panel and hides the indicator.
    /// </summary>
    private void AddFrames(List<SocialFriendInfo> friends)
    {
        if (Panel != null)
        {
            for (int i = 0; i < masterFrames.Count; i++)
            {
                masterFrames[i].Disable();
            }

            if (GuildOptionsButton != null)
            {
                GuildOptionsButton.gameObject.SetActive(true);
            }

            int itemCount = 0;

            for (int i = 0; i < friends.Count; i++)
            {
                if (i < friendFrames.Count)
                {
                    friendFrames[itemCount].Data = friends[i];
                    friendFrames[itemCount].Enable();
                }
                else
                {
                    SocialGuildFrame frame = new SocialGuildFrame(formManager, localizationManager, networkManager);
                    frame.SetItemFrame(Panel.Transform);
                    frame.Data = friends[i];
                    // New friend rows route invite, accept and delete clicks to the three handlers
                    // below.
                    frame.OnInvite += OnFriendGuildInvite;
                    frame.OnRecieve += OnFriendGuildRecieve;
                    frame.OnDelete += OnDeleteMember;
                    frame.Enable();
                    friendFrames.Add(frame);
                }

                itemCount++;
            }
            
            //Выключаем не задействованные элменты списка
            for (int i = itemCount; i < friendFrames.Count; i++)
            {
                friendFrames[i].Disable();
            }

            UpdatePanelSize();

            if (formManager != null)
            {
                formManager.ShowIndicator(false);
            }
        }
    }

    private void OnDeleteMember(int id)
    {
        if (networkManager != null)
        {
            networkManager.Lobby.SendRemoveGuildMemberRequest(id);
        }
    }

    /// <summary>
    /// While the guild is full, an invite click shows an info box and sends no request.
    /// </summary>
    private void OnFriendGuildInvite(int loginId)
    {
        if (maxMembersReached)
        {
            ShowInfoMessageBox();
        }
        else
        {
            if (networkManager != null)
            {
                networkManager.Lobby.SendFriendGuildInvite(loginId);
            }
        }
    }

    private void OnMasterGuildInvite(int loginId)
    {
        if (networkManager != null)
        {
            networkManager.Lobby.SendGuildMasterInviteRequest(loginId);
        }
    }

    /// <summary>
    /// isRequestForMaster comes from the row data and picks which accept request the server gets.
    /// </summary>
    private void OnFriendGuildRecieve(int loginId, bool isRequestForMaster)
    {
        if (networkManager != null)
        {
            if (isRequestForMaster)
            {
                networkManager.Lobby.SendGuildMasterInviteAccept(loginId);
            }
            else
            {
                networkManager.Lobby.SendFriendGuildInviteRecieve(loginId);
            }
        }
    }

    //Обновляем размер Панели друзей
    public void UpdatePanelSize()
    {
        // Height is the sum of padding, cells and gaps for the active children only. For example,
        // padding 10 and 10, cell height 100, spacing 5 and 3 active rows give 20 + 300 + 10 =
        // 330. With no active rows the gap term is negative: 20 + 0 - 5 = 15.
        if (Panel == null || Grid == null)
        {
            return;
        }

        int itemCount = Panel.Transform.childCount;

        int offCount = 0;

        for (int i = 0; i < itemCount; i++)
        {
            if (!Panel.Transform.GetChild(i).gameObject.activeSelf)
            {
                offCount++;
            }
        }

        itemCount -= offCount;
        float height = Grid.padding.top + Grid.padding.bottom;
        height += Grid.cellSize.y * itemCount + Grid.spacing.y * (itemCount - 1);

        Panel.GetComponent<RectTransform>().sizeDelta = new Vector2(Panel.GetComponent<RectTransform>().sizeDelta.x, height);
    }

    //Обновляем размер Панели членов гильдии
    public void UpdateMemberPanelSize()
    {
        if (MemberPanel == null || MemberGrid == null)
        {
            return;
        }

        int itemCount = MemberPanel.Transform.childCount;

        int offCount = 0;

        for (int i = 0; i < itemCount; i++)
        {
            if (!MemberPanel.Transform.GetChild(i).gameObject.activeSelf)
            {
                offCount++;
            }
        }

        itemCount -= offCount;
        float height = MemberGrid.padding.top + MemberGrid.padding.bottom;
        height += MemberGrid.cellSize.y * itemCount + MemberGrid.spacing.y * (itemCount - 1);

        MemberPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(MemberPanel.GetComponent<RectTransform>().sizeDelta.x, height);
    }

    //Обновляем размер Панели кнопок настроек
    public void UpdateOptionsPanelSize()
    {
        // The panel is moved back to its original position before it is resized, using the same
        // formula as UpdatePanelSize.
        if (ButtonOptionsPanel == null || ButtonOptionsGrid == null)
        {
            return;
        }

        ButtonOptionsPanel.Transform.localPosition = ButtonOptionsPanelOriginalPosition;

        int itemCount = ButtonOptionsPanel.Transform.childCount;

        int offCount = 0;

        for (int i = 0; i < itemCount; i++)
        {
            if (!ButtonOptionsPanel.Transform.GetChild(i).gameObject.activeSelf)
            {
                offCount++;
            }
        }

        itemCount -= offCount;
        float height = ButtonOptionsGrid.padding.top + ButtonOptionsGrid.padding.bottom;
        height += ButtonOptionsGrid.cellSize.y * itemCount + ButtonOptionsGrid.spacing.y * (itemCount - 1);

        ButtonOptionsPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(ButtonOptionsPanel.GetComponent<RectTransform>().sizeDelta.x, height);
    }

    /// <summary>
    /// Any id other than -1 counts as having a guild; the id is stored after the layout is
    /// switched.
    /// </summary>
    public void SetGuildForm(int guildId)
    {
        SetGuildForm(guildId != -1);

        this.guildId = guildId;
    }

    /// <summary>
    /// Without a guild, the info area and the create button are shown and the stats panel is
    /// hidden; with a guild, the reverse. The top-right title changes to match. Only the friends
    /// form does this.
    /// </summary>
    public void SetGuildForm(bool hasGuild)
    {
        if (Type == FormType.GuildForm)
        {
            if (!hasGuild)
            {
                if (GuildInfo != null)
                {
                    GuildInfo.gameObject.SetActive(true);
                }

                if (InfoPanel != null)
                {
                    InfoPanel.gameObject.SetActive(false);
                }

                if (NewGuildButton != null)
                {
                    NewGuildButton.gameObject.SetActive(true);
                }

                if (TopRightText != null && localizationManager != null)
                {
                    TopRightText.text = localizationManager.Translate("lobby_guild_information");
                }
            }
            else
            {
                if (GuildInfo != null)
                {
                    GuildInfo.gameObject.SetActive(false);
                }

                if (InfoPanel != null)
                {
                    InfoPanel.gameObject.SetActive(true);
                }

                if (NewGuildButton != null)
                {
                    NewGuildButton.gameObject.SetActive(false);
                }

                if (TopRightText != null && localizationManager != null)
                {
                    TopRightText.text = localizationManager.Translate("lobby_guild_members_online");
                }
            }
        }
    }

    /// <summary>
    /// Shows a two-button box with a cancel button; accept is the handler passed with it.
    /// </summary>
    private void ShowConfirmMessageBox(FormManager.MessageBoxAcceptHandler accept, string okText, string titleText, string text)
    {
        if (formManager != null)
        {
            formManager.ShowMessageBox(MessageBoxType.TwoButtonsMessage, okText, "lobby_mbox_button_cancel", titleText, text, accept);
        }
    }

    private void ShowInfoMessageBox()
    {
        if (formManager != null)
        {
            formManager.ShowMessageBox(MessageBoxType.OneButtonMessage, "lobby_continue", null, "lobby_create_guild_info", "lobby_guild_max_members_error");
        }
    }

    /// <summary>
    /// Goes back a form first, then asks the server to leave; the local state changes only when
    /// OnLeaveGuildRecieved arrives.
    /// </summary>
    private void MessageBoxLeaveAccept()
    {
        if (formManager != null)
        {
            formManager.OnFormBack();
        }

        if (networkManager != null)
        {
            networkManager.Lobby.SendLeaveGuild();
        }
    }

    private void MessageBoxDissolveAccept()
    {
        if (formManager != null)
        {
            formManager.OnFormBack();
        }

        if (networkManager != null)
        {
            networkManager.Lobby.SendDissolveGuild();
        }
    }

    /// <summary>
    /// Acts only while guild wars are running and Type is GuildOptionsForm. A player without a
    /// guild gets a message. Otherwise a check request is sent once, and the reply handler is
    /// attached and the wait flag raised until onCheckGuildModeButton clears them.
    /// </summary>
    private void OnGuildWarsClick()
    {
        if (guildWarState != TournamentState.Run)
            return;
        if (Type == FormType.GuildOptionsForm && playerData != null)
        {
            if (playerData.GuildId < 0)
            {
                string translation = localizationManager.Translate("lobby_guild_wars_no_guild");
                formManager.ShowMessageBox(MessageBoxType.TournamentMessageContinue, "lobby_continue", null, "lobby_guild_wars", translation);
                return;
            }
            if (networkManager != null && networkManager.Lobby != null && !waitCheckButtonAnswer)
            {
                networkManager.Lobby.SendCheckGuildModeButtonRequest();
                networkManager.Lobby.OnCheckGuildModeButton += onCheckGuildModeButton;
                waitCheckButtonAnswer = true;
            }
        }
    }

    /// <summary>
    /// A nonzero errorCode is shown as the "not enough gold" message with the gold amount. If the
    /// form is closed on arrival, the handler is detached and the wait flag cleared without acting.
    /// </summary>
    private void onCheckGuildModeButton(int errorCode, int gold)
    {
        if (Type == FormType.GuildOptionsForm)
        {
            if (!IsOpen)
            {
                waitCheckButtonAnswer = false;
                networkManager.Lobby.OnCheckGuildModeButton -= onCheckGuildModeButton;
                return;
            }

            if (errorCode == 0)
            {
                // An errorCode of 0 starts a group search for the guild mode.
                formManager.SearchForGroup(GameType.GuildMode, false, false);
            }
            else
            {
                string translation = localizationManager.Translate("lobby_guild_wars_no_gold");
                // The translated template is formatted with the gold amount as its first argument.
                string message = string.Format(translation, gold);
                formManager.ShowMessageBox(MessageBoxType.TournamentMessageContinue, "lobby_continue", null, "lobby_guild_wars", message);
            }
            waitCheckButtonAnswer = false;
            networkManager.Lobby.OnCheckGuildModeButton -= onCheckGuildModeButton;
        }
    }

    #endregion

    #region IGuiForm implementation

    public override void Show()
    {
        // Restarts the refresh countdown, so the first automatic poll comes UPDATE_FREQ after the
        // form opens.
        updateTime = -1.0f;

        base.Show();

        if (Type == FormType.GuildForm)
        {
            networkManager.Lobby.SendGuildInfoRequest();

            // On the web platform the friend list comes from the social network, and a loading
            // indicator shows until AddFrames hides it. On other platforms an empty id list is
            // sent to the lobby instead. In master mode neither is sent, because the masters list
            // has already been requested.
            if (config.Platform == TargetPlatform.Web)
            {
                if (!isMasterMode)
                {
                    ISocialNetwork social = SocialNetworkManager.Instance.GetSocial();
                    social.GetGuildFriends(string.Empty);

                    formManager.ShowIndicator(true, IndicatorAlign.Left);
                }
            }
            else
            {
                if (!isMasterMode)
                {
                    networkManager.Lobby.SendFriendGuildInfoRequest(new List<int>());  
                }
            }

            if (localizationManager != null && TopLeftText != null)
            {
                TopLeftText.text = isMasterMode ? localizationManager.Translate("lobby_guild_masters") : localizationManager.Translate("lobby_guild_my_friends");
            }
        }
    }

    public override void Hide()
    {
        // Hiding resets the rows, the poll timer, master mode, the list position and the title, so
        // the next Show starts in friends mode. Frames are disabled, not destroyed, so they are
        // reused on the next open.
        formManager.SignsUpdated = false;

        formManager.ShowIndicator(false);

        for (int i = 0; i < friendFrames.Count; i++)
        {
            friendFrames[i].Disable();   
        }

        for (int i = 0; i < masterFrames.Count; i++)
        {
            masterFrames[i].Disable();
        }

        updateTime = -1.0f;
        isMasterMode = false;

        UpdatePanelSize();

        // Возвращаем панель друзей в начальное положение
        if (Panel != null)
        {
            Panel.Transform.localPosition = PanelOriginalPosition;
        }

        if (localizationManager != null && TopLeftText != null)
        {
            TopLeftText.text = localizationManager.Translate("lobby_guild_my_friends");
        }

        base.Hide();
    }

    /// <summary>
    /// Per-frame handler. The first frame after a reset only records the time; once UPDATE_FREQ
    /// seconds have passed, the refresh runs and resets updateTime itself. The guild wars timer
    /// ticks on every frame.
    /// </summary>
    private void OnUpdate(object sender, EventArgs e)
    {
        if (updateTime == -1.0F)
        {
            updateTime = Time.time;
        }
        else
        {
            if (Time.time - updateTime >= UPDATE_FREQ)
            {
                OnGuildUpdateInfoRecieved();
            }
        }
        UpdateGuildWarTimer();
    }

    /// <summary>
    /// Mirrors Init: removes the same event handlers and disposes the friend and member frames. It
    /// then drops references to the controls before the base cleanup.
    /// </summary>
    public override void Dispose()
    {
        if (Type == FormType.GuildForm)
        {
            ISocialNetwork social = SocialNetworkManager.Instance.GetSocial();
            social.OnFriendListReceived -= OnFriendsRequest;
        }

        networkManager.Lobby.OnFriendGuildInfo -= OnFriendGuildInfo;
        networkManager.Lobby.OnGuildInfo -= OnGuildInfo;
        networkManager.Lobby.OnLeaveGuildRecieved -= OnLeaveGuildRecieved;
        networkManager.Lobby.OnFriendGuildStatusChange -= OnFriendGuildStatusChange;
        networkManager.Lobby.OnGuildUpdateInfoRecieved -= OnGuildUpdateInfoRecieved;
        networkManager.Lobby.OnGuildMastersResponse -= OnGuildMastersResponse;
        networkManager.Lobby.OnLobbyInfo -= OnLobbyInfoRecieved;
        networkManager.Lobby.OnEnabledGameTypesResponse -= OnEnabledGameTypesResponse;

        for (int i = 0; i < friendFrames.Count; i++)
        {
            if (friendFrames[i] == null)
            {
                continue;
            }

            // Invite and accept handlers are detached before each frame is disposed.
            friendFrames[i].OnInvite -= OnFriendGuildInvite;
            friendFrames[i].OnRecieve -= OnFriendGuildRecieve;
            friendFrames[i].Dispose();
        }

        for (int i = 0; i < memberFrames.Count; i++)
        {
            if (memberFrames[i] == null)
            {
                continue;
            }

            memberFrames[i].Dispose();
        }

        friendFrames.Clear();
        memberFrames.Clear();

        FriendsPanel = null;
        GuildPanel = null;
        GuildInfo = null;
        OptionsPanel = null;
        InfoPanel = null;

        NewGuildButton = null;

        GuildOptionsButton = null;

        /*
         Options panel
        */
        GuildRanks = null;
        GuildRating = null;
        GuildWarsButton = null;
        GuildWarsTimer = null;
        LeaveGuild = null;
        DissolveGuild = null;

        GuildNameText = null;
        GuildRankText = null;
        GuildMembersText = null;

        DissolveGuildAnimator = null;
        GuildRanksAnimator = null;

        TopRightText = null;

        Panel = null;
        MemberPanel = null;
        ButtonOptionsPanel = null;
        Grid = null;
        MemberGrid = null;
        ButtonOptionsGrid = null;

        config = null;
        javaScript = null;

        base.Dispose();
    }
    #endregion
}
