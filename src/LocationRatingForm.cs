/*
 * Shows the per-player scoreboard for a location match, fed by the network statistics event.
 * OnChangeStatistic builds sorted rows for online players, reuses or creates RatingLocationFrame
 * rows, and updates the team kill totals and the winner's reward panel. An update with timer 0 is
 * final: later updates are ignored, the form opens or restarts its five-second countdown, rewards
 * are reported, and the form switches to quit mode. In quit mode, HideOrQuit leaves the match when
 * the countdown ends. Clicks and input reach it as well, but are ignored while the countdown runs.
 * It goes to the new-rank form if a rank arrived, otherwise to the lobby in survival or the rating
 * tutorial.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.InstanceServer;
using UnityEngine;
using UnityEngine.UI;

internal class LocationRatingForm : GuiForm
{
    private GuiControl Panel;
    private GuiControl TeamScore;
    private GuiControl Title;
    private GuiControl TargetPanel;

    private GridLayoutGroup Grid;
    private Button ClickHandler;
    private Text BlueText;
    private Text RedText;
    private Text TargetCount;
    private Text TargetPersonName;
    private Text TargetText;
    private Text GoldEarnedText;
    private Text DeathsText;
    private Image BlueGlow;
    private Image RedGlow;
    private Image TargetIcon;
    private Image TargetPerson;

    private UserInputManager inputManager;

    /// <summary>
    /// Set by the final update. After that, OnChangeStatistic ignores every update until Dispose
    /// clears the flag.
    /// </summary>
    private bool finalStatisticReady = false;
    private bool isTimerStarted = false;
    /// <summary>
    /// quit switches HideOrQuit from closing the form to leaving the match.
    /// </summary>
    private bool quit = false;
    /// <summary>
    /// quitActive makes HideOrQuit return at once, so clicks and Rating or Back input during the
    /// final countdown are ignored. Only the countdown's end clears it.
    /// </summary>
    private bool quitActive = false;
    
    /// <summary>
    /// One row per index of the sorted statistics. Rows are reused across updates, and when fewer
    /// players are online the extra rows are disabled rather than removed.
    /// </summary>
    private List<RatingLocationFrame> frames = new List<RatingLocationFrame>();
    /// <summary>
    /// Latest known friend status per login id. It lets a row that is reused for another player, or
    /// created later, show the right status.
    /// </summary>
    private Dictionary<int, LocationFriendStatus> friendStatuses = new Dictionary<int, LocationFriendStatus>();

    private float startInitGameTime = -1;
    private float finishInitGameTime = -1;

    /// <summary>
    /// -1 means no rank change. These values come from the player's own statistics and are consumed
    /// and reset by HideOrQuit.
    /// </summary>
    private int newRank = -1;
    private int newStars = -1;

    public LocationRatingForm(FormManager formManager, NetworkManager networkManager, UserInputManager inputManager, PlayerPersistentData playerData)
        : base(formManager, networkManager, null, playerData)
    {
        this.inputManager = inputManager;
    }

    protected override GameObject GetDefaultGuiControl()
    {
        return ClickHandler.gameObject;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Location; }
    }

    public override FormType Type
    {
        get { return FormType.RatingLocation; }
    }

    public override string PrefabName
    {
        get { return "LocationRatingForm"; }
    }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
            return;

        InitControls();
    }

    #region Initialization

    public void InitControls()
    {
        GuiControl top = RootControl.Find("Top");
        if (top != null)
        {
            Panel = top.Find("Panel");
            if (Panel != null)
            {
                // Both the panel's button and ClickHandler route to HideOrQuit.
                Button button = Panel.GetComponent<Button>();
                if (button != null)
                {
                    button.onClick.AddListener(() =>
                    {
                        HideOrQuit();
                    });
                }
            }
        }

        if (Panel != null)
        {
            Grid = Panel.GetComponent<GridLayoutGroup>();
        }

        Title = RootControl.Find("Title");
        TeamScore = RootControl.Find("TeamScore");

        if (TeamScore != null)
        {
            GuiControl ctrl = TeamScore.Find("Blue");
            if (ctrl != null)
            {
                GuiControl text = ctrl.Find("Text");
                if (text != null)
                {
                    BlueText = text.GetComponent<Text>();
                }

                GuiControl glow = ctrl.Find("Glow");
                if (glow != null)
                {
                    BlueGlow = glow.GetComponent<Image>();
                }
            }

            ctrl = TeamScore.Find("Red");
            if (ctrl != null)
            {
                GuiControl text = ctrl.Find("Text");
                if (text != null)
                {
                    RedText = text.GetComponent<Text>();
                }

                GuiControl glow = ctrl.Find("Glow");
                if (glow != null)
                {
                    RedGlow = glow.GetComponent<Image>();
                }
            }
        }

        GuiControl clickHandler = RootControl.Find("ClickHandler");
        if (clickHandler != null)
        {
            ClickHandler = clickHandler.GetComponent<Button>();
            if (ClickHandler != null)
            {
                ClickHandler.onClick.AddListener(() =>
                {
                    HideOrQuit();
                });
            }
        }

        TargetPanel = RootControl.Find("TargetPanel");
        if (TargetPanel != null)
        {
            GuiControl ctrl = TargetPanel.Find("TargetItem");
            if (ctrl != null)
            {
                TargetIcon = ctrl.GetComponent<Image>();
            }

            ctrl = TargetPanel.Find("TargetCountText");
            if (ctrl != null)
            {
                TargetCount = ctrl.GetComponent<Text>();
            }

            ctrl = TargetPanel.Find("Person");
            if (ctrl != null)
            {
                TargetPerson = ctrl.GetComponent<Image>();
            }

            ctrl = TargetPanel.Find("NameText");
            if (ctrl != null)
            {
                TargetPersonName = ctrl.GetComponent<Text>();
            }

            ctrl = TargetPanel.Find("Text");
            if (ctrl != null)
            {
                TargetText = ctrl.GetComponent<Text>();
            }
        }

        GuiControl goldEarned = RootControl.Find("GoldEarned");
        if (goldEarned != null)
        {
            GoldEarnedText = goldEarned.GetComponent<Text>();
        }

        GuiControl deaths = RootControl.Find("Deaths");
        if (deaths != null)
        {
            DeathsText = deaths.GetComponent<Text>();
        }


        // These network subscriptions and the OnUpdate subscription below are removed in Dispose.
        if (networkManager != null)
        {
            networkManager.Form.OnChangeStatistic += OnChangeStatistic;
            networkManager.Client.OnLocationFriendStatusChange += FriendStatusChange;
        }

        RootControl.OnUpdate += OnUpdate;
    }

    #endregion 

    /// <summary>
    /// Polled on every update of the root control. Rating or Back input acts like a click.
    /// </summary>
    void OnUpdate(object sender, EventArgs e)
    {
        if (inputManager != null)
        {
            if (inputManager.Rating || inputManager.Back)
            {
                HideOrQuit();
            }
        }
    }

    /// <summary>
    /// Updates the first row showing this login id, if any. The status is recorded even when no row
    /// shows that player yet, so the next statistics update applies it.
    /// </summary>
    void FriendStatusChange(int loginId, LocationFriendStatus status)
    {
        for (int i = 0; i < frames.Count; i++)
        {
            if (frames[i].LoginId == loginId)
            {
                frames[i].SetDorrenixFriensStatus(status);
                break;
            }
        }

        friendStatuses[loginId] = status;
    }

    /// <summary>
    /// The invite and receive handlers are attached to every frame created in OnChangeStatistic and
    /// forward the login id to the server.
    /// </summary>
    void OnDorrenixFriendInvite(int loginId)
    {
        if (networkManager != null)
        {
            networkManager.Client.SendLocationFriendInvite(loginId);
        }
    }

    void OnDorrenixFriendRecieve(int loginId)
    {
        if (networkManager != null)
        {
            networkManager.Client.SendLocationFriendRecieve(loginId);
        }
    }

    /// <summary>
    /// Comparers shared by all instances. Which one is used depends on the game type.
    /// </summary>
    private static LocationStatisticInfoComparer locationStatisticInfoComparer = new LocationStatisticInfoComparer();
    private static LocationSurvivalInfoComparer locationSurvivalInfoComparer = new LocationSurvivalInfoComparer();

    private void OnChangeStatistic(GameStatistics gs, int timer, int ressurect_price, int timeTillMidnight)
    {
        // Once the final update has been handled, every later update is dropped here.
        if (Panel == null || networkManager == null || formManager == null || finalStatisticReady)
            return;

        if (timer == 0)
        {
            finalStatisticReady = true;
        }

        // These stay -1 unless this is the final update and the player has an entry. The reward
        // report at the end depends on that.
        int totalScore = -1;
        int goldReward = -1;
        int diamondReward = -1;

        int teamId = -1;
        // Reset on every update, so it stays 0 when the player has no entry in the statistics.
        playerData.MedalReward = 0;

        if (networkManager != null && gs != null && gs.Statistics.ContainsKey(playerData.LoginId))
        {
            teamId = gs.Statistics[playerData.LoginId].TeamId;
            newRank = gs.Statistics[playerData.LoginId].newRank;
            playerData.MedalReward = gs.Statistics[playerData.LoginId].medalReward;
            // newStars is read only when a new rank was given. Otherwise it keeps its previous
            // value.
            if (newRank != -1)
            {
                newStars = gs.Statistics[playerData.LoginId].newStarsCount;
            }
            if (timer == 0)
            {
                if (formManager != null)
                {
                    formManager.PlaySound("final_score");
                }

                totalScore = gs.Statistics[playerData.LoginId].TotalScore;
                goldReward = gs.Statistics[playerData.LoginId].goldReward;
                diamondReward = gs.Statistics[playerData.LoginId].diamondReward;
                // In survival, the reported gold includes the realtime bonus, for example 100 + 25
                // = 125.
                if (formManager != null && formManager.GameType == GameType.Survival)
                {
                    goldReward = gs.Statistics[playerData.LoginId].goldReward + gs.Statistics[playerData.LoginId].realtimeGoldBonus;
                }
            }
        }

        // Обновляем кол-во убийств команд
        int team1Kills = 0;
        // The kill totals add up every entry, offline players included, while rows below are built
        // only for online players.
        int team2Kills = 0;

        List<LocationStatisticInfo> statistics = new List<LocationStatisticInfo>();
        foreach (int loginId in gs.Statistics.Keys)
        {
            if (gs.Statistics[loginId].bOnline)
            {
                LocationStatisticInfo info = new LocationStatisticInfo();
                PersonStatistics stat = gs.Statistics[loginId];
                info.Id = loginId;
                info.Name = stat.Name;
                info.Score = stat.TotalScore;
                info.Rank = stat.Rank;
                info.KillCount = stat.KillCounter;
                info.DeathCount = stat.DeathCounter;
                info.TeamId = stat.TeamId;
                // Compared with the player's own team. If the player has no entry, teamId is -1.
                info.IsMyTeam = stat.TeamId == teamId;
                info.PersonType = (int)stat.personType;
                info.GoldReward = stat.goldReward;
                info.TimeGoldBonus = stat.realtimeGoldBonus;
                info.SurvivalModeGold = stat.goldReward + stat.realtimeGoldBonus;
                statistics.Add(info);
            }

            if (gs.Statistics[loginId].TeamId == 1)
                team1Kills += gs.Statistics[loginId].KillCounter;
            else if (gs.Statistics[loginId].TeamId == 2)
                team2Kills += gs.Statistics[loginId].KillCounter;
        }

        // Hidden points are added on top of each team's kills. For example, team 1 with 7 kills
        // and 3 hidden points shows 10.
        if (gs.hiddenPoints.ContainsKey(1))
            team1Kills += gs.hiddenPoints[1];
        if (gs.hiddenPoints.ContainsKey(2))
            team2Kills += gs.hiddenPoints[2];

        // With no team known, the team score is hidden and the title moves to the origin.
        // Otherwise the title is raised by the team score's height and the player's side gets the
        // glow.
        if (teamId == -1)
        {
            if (Title != null)
            {
                Title.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
            }
            if (TeamScore != null)
            {
                TeamScore.gameObject.SetActive(false);
            }
        } else if (Title != null && TeamScore != null)
        {
            Title.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, TeamScore.GetComponent<RectTransform>().sizeDelta.y, 0);
            TeamScore.gameObject.SetActive(true);

            if (BlueText != null)
            {
                BlueText.text = team1Kills.ToString();
            }
            if (RedText != null)
            {
                RedText.text = team2Kills.ToString();
            }

            if (BlueGlow != null)
            {
                BlueGlow.enabled = teamId == 1;
            }
            if (RedGlow != null)
            {
                RedGlow.enabled = teamId == 2;
            }
        }

        if (statistics.Count != 0)
        {
            LocationStatisticInfo[] statArray = statistics.ToArray();
            if (formManager != null && formManager.GameType == GameType.Survival)
            {
                Array.Sort(statArray, locationSurvivalInfoComparer);
            } else
            {
                Array.Sort(statArray, locationStatisticInfoComparer);
            }
            
            // teamTop is the index where the current run of equal TeamId values began, so places
            // restart at 1 whenever TeamId changes between neighbouring rows. For example, with
            // teams [1,1,2,2,2], i = 3 gives teamTop 2 and place 2.
            int teamTop = 0;
            int oldTeamId = -1;
            for (int i = 0; i < statArray.Length; i++)
            {
                if (statArray[i].TeamId != oldTeamId)
                {
                    teamTop = i;
                    oldTeamId = statArray[i].TeamId;
                }

                // Существующий элемент
                if (i < frames.Count)
                {
                    // Reused frames get IsMyTeam, the same as new frames.
                    frames[i].SetData(i + 1 - teamTop, statArray[i].Rank, statArray[i].Name, statArray[i].KillCount, statArray[i].DeathCount, statArray[i].Score,
                                      (statArray[i].Id == playerData.LoginId), statArray[i].IsMyTeam, statArray[i].PersonType, statArray[i].Id, gs.FriendGameBonus, statArray[i].SurvivalModeGold);
                    frames[i].SetTeamColor(statArray[i].TeamId);

                    // A timer of zero or below turns the friend buttons off. A positive timer
                    // leaves them as they were.
                    if (timer <= 0)
                    {
                        frames[i].ActivateInviteButton(false);
                        frames[i].ActivateReceiveButton(false);
                    }

                } else
                // Новый элемент
                {
                    // A new row is placed under the Panel's transform and wired to the invite and
                    // receive handlers before it joins frames at index i.
                    RatingLocationFrame frame = new RatingLocationFrame(formManager, localizationManager);
                    frame.SetItemFrame(Panel.Transform);
                    frame.SetData(i + 1 - teamTop, statArray[i].Rank, statArray[i].Name, statArray[i].KillCount, statArray[i].DeathCount, statArray[i].Score, 
                                  (statArray[i].Id == playerData.LoginId), statArray[i].IsMyTeam, statArray[i].PersonType, statArray[i].Id, gs.FriendGameBonus, statArray[i].SurvivalModeGold);
                    frame.SetTeamColor(statArray[i].TeamId);

                    frame.OnInviteDorrenixFriend += OnDorrenixFriendInvite;
                    frame.OnRecieveDorrenixFriend += OnDorrenixFriendRecieve;

                    if (timer <= 0)
                    {
                        frame.ActivateInviteButton(false);
                        frame.ActivateReceiveButton(false);
                    }

                    frames.Add(frame);
                }

                // A known status is pushed to the row when it differs. For a player not seen
                // before, the row's current status is recorded instead.
                if (friendStatuses.ContainsKey(statArray[i].Id))
                {
                    if (frames[i].Status != friendStatuses[statArray[i].Id])
                    {
                        frames[i].SetDorrenixFriensStatus(friendStatuses[statArray[i].Id]);
                    }
                }
                else
                {
                    friendStatuses[statArray[i].Id] = frames[i].Status;
                }
            }

            // Rows beyond the current player count are disabled so they can be reused later.
            for (int i = statArray.Length; i < frames.Count; i++)
            {
                frames[i].Disable();
            }

        }

        // For the reward shown, gold takes precedence over emeralds, and emeralds over the item.
        // Each branch passes its own icon id and count.
        if (gs.winnerLoginId != -1)
        {
            if (TargetPanel != null)
            {
                TargetPanel.gameObject.SetActive(true);
            }

            if (gs.winnerGoldReward > 0)
            {
                if (TargetIcon != null)
                {
                    formManager.UpdateItemIcon(TargetIcon, 203);
                }

                if (TargetCount != null)
                {
                    TargetCount.text = gs.winnerGoldReward.ToString();
                }
            } else if (gs.winnerEmeraldReward > 0)
            {
                if (TargetIcon != null)
                {
                    formManager.UpdateItemIcon(TargetIcon, 213);
                }

                if (TargetCount != null)
                {
                    TargetCount.text = gs.winnerEmeraldReward.ToString();
                }
            }
            else
            {
                if (TargetIcon != null)
                {
                    formManager.UpdateItemIcon(TargetIcon, gs.winnerItemId);
                }

                if (TargetCount != null)
                {
                    TargetCount.text = gs.winnerItemCount.ToString();
                }
            }

            if (TargetPerson != null)
            {
                formManager.UpdatePersonLocationIcon(TargetPerson, (int)gs.Statistics[gs.winnerLoginId].personType);
            }

            if (TargetPersonName != null)
            {
                TargetPersonName.text = gs.Statistics[gs.winnerLoginId].Name;
            }

            // The winner caption is set only once the timer is at or below zero.
            if (TargetText != null && (localizationManager != null && timer <= 0))
            {
                TargetText.text = localizationManager.Translate("location_target_winner");
            }
        } else
        {
            if (TargetPanel != null)
            {
                TargetPanel.gameObject.SetActive(false);
            }
        }

        // On the final update, a closed form is opened through FormOpenButtonClick, and its Show
        // starts the countdown because quit is already set. An open form restarts its countdown
        // from five seconds. Rewards are reported here just once, since later updates are dropped.
        if (timer == 0)
        {
            quit = true;
            quitActive = true;
            if (!IsOpen)
            {
                FormOpenButtonClick(Type);
            } else
            {
                StopTimer();
                StartTimer(5);
            }

            if (formManager != null && totalScore != -1)
            {
                formManager.RewardRecieved(totalScore, goldReward, diamondReward);
                totalScore = -1;
                goldReward = -1;
                diamondReward = -1;
            }
        }
    }

    private void StartTimer(float timer)
    {
        // Does nothing while a countdown is running.
        if (RootControl == null || isTimerStarted)
            return;

        RootControl.OnUpdate += OnTimerUpdate;
        startInitGameTime = Time.time;
        finishInitGameTime = startInitGameTime + timer;
        isTimerStarted = true;
    }

    private void StopTimer()
    {
        if (RootControl != null && isTimerStarted)
        {
            RootControl.OnUpdate -= OnTimerUpdate;
            isTimerStarted = false;
            startInitGameTime = -1;
            finishInitGameTime = -1;
        }
    }

    private void OnTimerUpdate(object sender, EventArgs args)
    {
        startInitGameTime += Time.deltaTime;

        if (startInitGameTime >= finishInitGameTime)
        {
            // quitActive is cleared before the call so that HideOrQuit is not blocked.
            quitActive = false;
            StopTimer();
            HideOrQuit();
        }
    }

    /// <summary>
    /// Outside quit mode this simply goes back. In quit mode it leaves the match and then clears
    /// newRank and newStars, so a repeated call takes the no-rank path.
    /// </summary>
    public void HideOrQuit()
    {
        if (formManager == null)
            return;

        if (quitActive) 
        { 
            return; 
        }

        if (!quit)
        {
            formManager.OnFormBack();
        } else
        {
            if (newRank == -1)
            {
                if (formManager != null)
                {
                    if (formManager.GameType == GameType.Survival)
                    {
                        formManager.LoadLobby();
                    }
                    else
                    {
                        formManager.ShowRatingTutorialForm();
                    }
                }
            } else
            {
                formManager.NewRankRecieved(newRank, newStars);
            }

            newRank = -1;
            newStars = -1;
        }
    }

    #region Show/Hide/Dispose

    public override void Show()
    {
        // The countdown runs only in quit mode. Because quit stays set, reopening after a Hide
        // restarts it from five seconds.
        if (quit)
        {
            StartTimer(5);
        }

        if (formManager != null)
        {
            // Survival shows gold earned and other modes show deaths. Both text fields are used
            // without a null check.
            GoldEarnedText.gameObject.SetActive(formManager.GameType == GameType.Survival);
            DeathsText.gameObject.SetActive(formManager.GameType != GameType.Survival);
        }

        base.Show();
    }

    public override void Hide()
    {
        // Stopping the countdown keeps it from calling HideOrQuit while the form is closed.
        StopTimer();
        base.Hide();
    }

    public override void Dispose()
    {
        if (networkManager != null)
        {
            // Unsubscribes the events from InitControls. finalStatisticReady is cleared below so
            // that updates are accepted again.
            networkManager.Form.OnChangeStatistic -= OnChangeStatistic;
            networkManager.Client.OnLocationFriendStatusChange -= FriendStatusChange;
        }

        if (ClickHandler != null)
        {
            ClickHandler.onClick.RemoveAllListeners();
        }

        for (int i = 0; i < frames.Count; i++)
        {
            // Each row is disposed before the list is emptied.
            frames[i].Dispose();
        }

        frames.Clear();

        finalStatisticReady = false;

        Panel = null;
        TeamScore = null;
        Title = null;
        TargetPanel = null;

        Grid = null;
        ClickHandler = null;
        BlueText = null;
        RedText = null;
        TargetCount = null;
        TargetPersonName = null;
        TargetText = null;
        GoldEarnedText = null;
        BlueGlow = null;
        RedGlow = null;
        TargetIcon = null;
        TargetPerson = null;

        inputManager = null;

        ClickHandler = null;

        RootControl.OnUpdate -= OnUpdate;

        base.Dispose();
    }

    #endregion
}
