/*
 * Drives the lobby guild war screen: a team area with up to three member slots and the guild's
 * battle settings, and a list of groups that can be challenged. When the server sends team info,
 * the labels and team slots are filled and the form opens if it is closed. When it sends a group
 * list, list frames are reused or created and the panel is resized. While RootControl updates, a
 * timer asks for a fresh group list every five seconds. leaderLoginId, taken from team info,
 * decides whether the local player sees the invite and accept buttons.
 */
using UnityEngine;

using UnityEngine.UI;


using System.Collections.Generic;




class LobbyGuildWarForm : GuiForm
{
    /// <summary>
    /// Seconds between group-list refresh requests, measured against Time.time in OnUpdate.
    /// </summary>
    const float UPDATE_FREQ = 5.0f;
    AppConfig config;
    
    
    Text TimeLimit;
    Text ScoreLimit;
    Text BetValue;
    Text WinValue;
    Text GuildName;
    Text GuildRank;
    Text MembersValue;
    Text TreasuryValue;
    /// <summary>
    /// Slot 0 is the MyPerson panel, and slots 1 and 2 are the GroupPerson panels. frames holds the
    /// team frame for each slot, created the first time the slot is used.
    /// </summary>
    GuiControl[] team = new GuiControl[3];
    GuildWarTeamFrame[] frames = new GuildWarTeamFrame[3];

    GuiControl Panel;
    GridLayoutGroup Grid;
    /// <summary>
    /// Frames for the group list, in server order. They are reused across replies and the list only
    /// grows; unused frames are disabled.
    /// </summary>
    List<GuildWarFrame> guildFrames = new List<GuildWarFrame>();
    /// <summary>
    /// Login id of the team leader from the last team info; -1 until the first one arrives.
    /// </summary>
    int leaderLoginId = -1;

    /// <summary>
    /// -1 means the timer has not started; OnUpdate records the current time on its next tick.
    /// </summary>
    float updateTime = -1f;

    public LobbyGuildWarForm(FormManager formManager,
        EntityManager entityManager,
        NetworkManager networkManager,
        AppConfig config,
        PlayerPersistentData playerData)
        : base(formManager, networkManager, entityManager, playerData)
    {
        this.config = config;
    }
    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
    protected override GameObject GetDefaultGuiControl()
    {
        return null;
    }
    public override FormType Type { get { return FormType.GuildWarForm; } }
    public override string PrefabName { get { return "LobbyGuildWarForm"; } }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        if (Root == null || RootControl == null)
            return;

        InitControls();

        if (networkManager != null)
        {
            networkManager.Lobby.OnGuildWarGroupsInfoResponse += new LobbyRpcListener.GuildWarGroupsInfoResponseHandler(OnGuildWarGroupsInfoResponse);
            networkManager.Lobby.OnGuildWarTeamInfo += new LobbyRpcListener.GuildWarTeamInfoHandler(OnGuildWarTeamInfo);
            networkManager.Lobby.OnExitGuildChallenge += new LobbyRpcListener.ExitGuildChallengeHandler(OnExitGuildChallenge);
            networkManager.Lobby.OnCheckGuildModeButton += new LobbyRpcListener.CheckGuildModeButtonHandler(onCheckGuildModeButton);
        }
    }
    public void InitControls()
    {
        GuiControl Center = RootControl.Find("Center");
        if (Center != null)
        {
            GuiControl FriendsGroup = Center.Find("FriendsPanel");
            if (FriendsGroup != null)
            {
                Panel = FriendsGroup.Find("Panel");
                if (Panel != null)
                {
                    Grid = Panel.GetComponent<GridLayoutGroup>();
                }
            }
        }

        GuiControl myPerson = RootControl.Find("MyPerson");
        if (myPerson != null)
        {
            GuiControl panel = myPerson.Find("Panel");
            if (panel != null)
            {
                team[0] = panel;                
            }
        }
        myPerson = RootControl.Find("GroupPerson1");
        if (myPerson != null)
        {
            GuiControl panel = myPerson.Find("Panel");
            if (panel != null)
            {
                team[1] = panel;
            }
        }

        myPerson = RootControl.Find("GroupPerson2");
        if (myPerson != null)
        {
            GuiControl panel = myPerson.Find("Panel");
            if (panel != null)
            {
                team[2] = panel;
            }
        }        
        GuiControl TimeControl = RootControl.Find("TimeValue");
        if (TimeControl != null)
        {
            TimeLimit = TimeControl.GetComponent<Text>();
        }
        GuiControl ScoreControl = RootControl.Find("ScoreValue");
        if (ScoreControl != null)
        {
            ScoreLimit = ScoreControl.GetComponent<Text>();
        }
        GuiControl BetControl = RootControl.Find("BetValue");
        if (BetControl != null)
        {
            BetValue = BetControl.GetComponent<Text>();
        }
        GuiControl WinControl = RootControl.Find("WinnerValue");
        if (WinControl != null)
        {
            WinValue = WinControl.GetComponent<Text>();
        }
        GuiControl NameControl = RootControl.Find("NameValue");
        if (NameControl != null)
        {
            GuildName = NameControl.GetComponent<Text>();
        }
        GuiControl RankControl = RootControl.Find("RankValue");
        if (RankControl != null)
        {
            GuildRank = RankControl.GetComponent<Text>();
        }
        GuiControl MembersControl = RootControl.Find("MembersValue");
        if (MembersControl != null)
        {
            MembersValue = MembersControl.GetComponent<Text>();
        }
        GuiControl TreasuryControl = RootControl.Find("TreasureValue");
        if (TreasuryControl != null)
        {
            TreasuryValue = TreasuryControl.GetComponent<Text>();
        }

        // This handler drives the periodic group refresh; Dispose removes it.
        RootControl.OnUpdate += new System.EventHandler(OnUpdate);        
    }

    void OnGuildWarTeamInfo(GuildWarTeamInfo gwti)
    {
        if(TimeLimit != null)
            TimeLimit.text = Utils.getDateTime(gwti.battletime, false, false, true, true, true);
        if (ScoreLimit != null)
            ScoreLimit.text = gwti.killsLimit.ToString();
        if (BetValue != null)
            BetValue.text = gwti.commandStake.ToString();
        if (WinValue != null)
            WinValue.text = gwti.winnerReward.ToString();
        if (GuildName != null)
            GuildName.text = gwti.guildName;
        // The rank label is always cleared here.
        if (GuildRank != null)
            GuildRank.text = string.Empty;
        if (MembersValue != null)
            MembersValue.text = gwti.guildMembersCount.ToString();
        if (TreasuryValue != null)
            TreasuryValue.text = gwti.guildGold.ToString();

        leaderLoginId = gwti.LeaderId;

        // Moves the leader to the front and keeps the others in order. For members A, B, C with B
        // leading, the list becomes B, A, C, so the leader lands in the MyPerson slot.
        List<GuildWarTeamMember> members = new List<GuildWarTeamMember>();
        for (int i = 0; i < gwti.members.Count; i++)
        {
            if (leaderLoginId == gwti.members[i].LoginId)
                members.Insert(0, gwti.members[i]);
            else
                members.Add(gwti.members[i]);
        }

        // j is declared outside the loop so the next loop knows where the filled slots end.
        int j = 0;
        for (j = 0; j < members.Count; j++)
        {
            if (frames[j] != null)
            {
                frames[j].Data = members[j];
                frames[j].SetLeader(members[j].LoginId == gwti.LeaderId);
                frames[j].Enable();
            }
            else
            {
                // A slot's frame is created on first use and attached under that slot's panel;
                // later replies only rebind its data.
                GuildWarTeamFrame frame = new GuildWarTeamFrame(formManager,localizationManager, playerData);
                frame.SetItemFrame(team[j].Transform);
                frame.Data = members[j];
                frame.SetLeader(members[j].LoginId == gwti.LeaderId);
                frame.Enable();
                frames[j] = frame;
            }
        }

        // Slots past the member count are disabled; two members leave slot 2 hidden.
        for (int i = j; i < frames.Length; i++)
        {
            if (frames[i] != null)
                frames[i].Disable();
        }

        // A team info reply opens the form if it is closed, through the same path as a button
        // click.
        if (!IsOpen)
        {
            FormOpenButtonClick(Type);
        }
    }

    void OnGuildWarGroupsInfoResponse(List<GuildWarGroupinfo> items)
    {        
        if (Panel != null)
        {          
            int i = 0;
            for (i = 0; i < items.Count; i++)
            {
                // Existing frames are rebound in place. Their challenge handlers were attached
                // when they were created, so they are not added again.
                if (i < guildFrames.Count)
                {
                    guildFrames[i].SetData(items[i].GroupId, items[i].GuildName, items[i].status);                    
                    guildFrames[i].Enable();
                    
if (playerData != null)
{
    // The invite and accept buttons are active only when the local player is the leader from the
    // latest team info.
    guildFrames[i].ActivateInviteButton(playerData.LoginId == leaderLoginId);
    guildFrames[i].ActivateReceiveButton(playerData.LoginId == leaderLoginId);
}
                }
                else
                {
                    GuildWarFrame frame = new GuildWarFrame(formManager,localizationManager);
                    frame.SetItemFrame(Panel.Transform);
                    frame.SetData(items[i].GroupId, items[i].GuildName, items[i].status);

                    // Each new frame reports a group id through these events, wired once for the
                    // frame's lifetime.
                    frame.OnRecieveChallenge += new GuildWarFrame.RecieveHandler(OnRecieveChallenge);
                    frame.OnSendChallenge += new GuildWarFrame.InviteHandler(OnSendChallenge);

                    frame.Enable();
                    guildFrames.Add(frame);
                    
if (playerData != null)
{
    frame.ActivateInviteButton(playerData.LoginId == leaderLoginId);
    frame.ActivateReceiveButton(playerData.LoginId == leaderLoginId);
}
                }
            }
            // Frames past the reply's length are hidden, not removed, so a later, longer list can
            // reuse them.
            for (int k = items.Count; k < guildFrames.Count; k++)
            {
                guildFrames[k].Disable();
            }
            // Resizing comes after the enable and disable calls because the height counts only
            // active children.
            UpdatePanelSize();
            

        }
    }
    
    void OnSendChallenge(int groupId)
    {
        if (networkManager != null)
        {
            // The list is requested right after the challenge so group statuses refresh without
            // waiting for the timer.
            networkManager.Lobby.SendMakeGuildChallenge(groupId);
            networkManager.Lobby.SendGuildWarGroupsInfoRequest();
        }
    }
    
    void OnRecieveChallenge(int groupId)
    {
        if (networkManager != null)
        {
            networkManager.Lobby.SendAcceptGuildChallenge(groupId);
            networkManager.Lobby.SendGuildWarGroupsInfoRequest();
        }
    }    

    /// <summary>
    /// Steps back only while open, so an exit notice for a closed form does nothing.
    /// </summary>
    void OnExitGuildChallenge()
    {
        if (formManager != null && IsOpen)
            formManager.OnFormBack();
    }

    public void UpdatePanelSize()
    {
        if (Panel == null || Grid == null)
            return;

        // Counts only children whose own active flag is set, so hidden list frames add no height.
        int childs = Panel.Transform.childCount;
        int inactive = 0;
        for (int i = 0; i < childs; i++)
        {
            if (!Panel.Transform.GetChild(i).gameObject.activeSelf)
                inactive++;
        }
        childs -= inactive;
        
        // Height is the vertical padding plus one cell per active child and one spacing between
        // children, treating each child as a row. Padding 10 and 10, cell 50, spacing 5 and 3
        // active children give 20 + 150 + 10 = 180. The width is kept.
        float height = Grid.padding.top + Grid.padding.bottom;
        height += Grid.cellSize.y * childs + Grid.spacing.y * (childs - 1);
        Panel.GetComponent<RectTransform>().sizeDelta = new Vector2(Panel.GetComponent<RectTransform>().sizeDelta.x,height);
    }



    void OnUpdate(object sender, System.EventArgs e)
    {
        // The first tick after a reset only records the start time. The refresh fires on the first
        // tick at least five seconds later, and resetting to -1 makes the next tick start a new
        // interval, so each cycle is five seconds plus one tick.
        if (updateTime == -1.0f)
            updateTime = Time.time;
        else if (Time.time - updateTime >= UPDATE_FREQ)
        {
            RefreshFriendsList();
            updateTime = -1.0f;
        }
    }

    void RefreshFriendsList()
    {
        if (networkManager != null)
        {
            networkManager.Lobby.SendGuildWarGroupsInfoRequest();
        }
        // Resets the timer as well, so a direct call restarts the interval.
        updateTime = -1.0f;
    }

    void onCheckGuildModeButton(int errorCode,int gold)
    {
        // Replies are ignored while the form is closed. A nonzero error shows a message whose
        // translated text gets the gold value in its placeholder.
        if (!IsOpen) return;
        if (errorCode != 0)
        {
            string msg = localizationManager.Translate("lobby_guild_wars_no_gold");
            msg = string.Format(msg, gold);
            formManager.ShowMessageBox(MessageBoxType.TournamentMessageContinue, "lobby_continue", null, "lobby_guild_wars", msg, null, null, false);
        }
    }

    public override void Show()
    {
        // Resetting the timer makes the first refresh come five seconds after showing, not from an
        // old time stamp.
        updateTime = -1.0f;
        base.Show();
    }

    public override void Hide()
    {
        // Closing the screen cancels the guild challenge on the server before hiding.
        if (networkManager != null)
            networkManager.Lobby.SendCancelGuildChallenge();
        updateTime = -1.0f;
        base.Hide();
    }

    public override void Dispose()
    {
        if (networkManager != null)
        {
            networkManager.Lobby.OnGuildWarGroupsInfoResponse -= new LobbyRpcListener.GuildWarGroupsInfoResponseHandler(OnGuildWarGroupsInfoResponse);
            networkManager.Lobby.OnGuildWarTeamInfo -= new LobbyRpcListener.GuildWarTeamInfoHandler(OnGuildWarTeamInfo);
            networkManager.Lobby.OnExitGuildChallenge -= new LobbyRpcListener.ExitGuildChallengeHandler(OnExitGuildChallenge);
            networkManager.Lobby.OnCheckGuildModeButton -= new LobbyRpcListener.CheckGuildModeButtonHandler(onCheckGuildModeButton);
        }

        if (RootControl != null)
            RootControl.OnUpdate -= new System.EventHandler(OnUpdate);

        // References are dropped and the arrays and list are replaced with empty ones, so a later
        // Init starts with no team or group frames and no leader.
        TimeLimit = null;
        ScoreLimit = null;
        BetValue = null;
        WinValue = null;
        GuildName = null;
        GuildRank = null;
        MembersValue = null;
        TreasuryValue = null;

        Panel = null;
        Grid = null;

        team = new GuiControl[3];
        frames = new GuildWarTeamFrame[3];

        guildFrames = new List<GuildWarFrame>();

        config = null;
        leaderLoginId = -1;
        base.Dispose();
    }
}
