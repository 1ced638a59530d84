/*
 * Builds and runs the lobby screen: it wires the menu buttons that open other forms, keeps red
 * sign badges on some buttons in step with the server, shows a daily-medal panel and progress
 * counters, and runs a countdown on the friends button. InitControls is the single setup step,
 * called from Init once the base form has a root; it looks up child controls by name, subscribes
 * to the root's update and render events and to the lobby listener's sign event, and attaches a
 * ScrollHelper. Show and Hide drive the shared timer state (resume and pause) and load or destroy
 * the lobby bird. Dispose unsubscribes and releases what InitControls set up.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

internal class LobbyMenuForm : PersonGuiForm
{
    /// <summary>
    /// Show loads the lobby bird and Hide destroys it under this same id, so the two calls pair up.
    /// </summary>
    private const int LOBBY_BIRD_ID = 0;
    
    private Button playButton;
    private Button guildButton;
    private Button bonusButton;
    private Button ratingButton;
    private Button achievementButton;
    private Button friendsButton;
    private Button rankButton;
    private Button settingsButton;

    private Button leftArrow;
    private Button rightArrow;

    private Text FriendTimer;
    private Text achievementProgressText;
    private Text rankProgressText;
    
    /// <summary>
    /// Measured and resized by UpdatePanelSize; both stay null if "Left/Panel" or its grid is
    /// missing, and then resizing is skipped.
    /// </summary>
    private GuiControl buttonsPanel;
    private GridLayoutGroup buttonsPanelGrid;

    /// <summary>
    /// Anchors for sign badges, one per SignedButtonType that GetGuiByType maps; a null anchor
    /// means that type never gets a badge.
    /// </summary>
    private GuiControl achievementSignGui;
    private GuiControl rankSignGui;
    private GuiControl bonusSignGui;
    private GuiControl friendsSignGui;
    private GuiControl guildSignGui;
    
    private GuiControl birdContainer;
    private ScrollRect scroller;

    private DailyQuestMedalFrame dailyMedalFrame;

    /// <summary>
    /// signFrames holds the live badges; remaining is scratch space that OnSignsReceived fills with
    /// the badges to keep, and it is empty between calls.
    /// </summary>
    private List<BaseSignFrame> signFrames = new List<BaseSignFrame>();
    private List<BaseSignFrame> remaining = new List<BaseSignFrame>();

    /// <summary>
    /// Filled by InitScrollItems from the buttons panel and exposed by GetFrame and GetFramesCount.
    /// </summary>
    private List<GuiElement> elements = new List<GuiElement>();

    public LobbyMenuForm(FormManager formManager, EntityManager entityManager, NetworkManager networkManager, AppConfig config, Profiler profiler, PlayerPersistentData playerData)
        : base(formManager, networkManager, entityManager, config, profiler, playerData) { }
    
    /// <summary>
    /// Timer state: isTimerStarted is true from StartTimer until StopTimer, and a paused timer
    /// keeps isTimerStarted true. The two times are -1 while no countdown runs; finishInitGameTime
    /// is an absolute Time.time value, and startInitGameTime follows the current time while the
    /// countdown ticks.
    /// </summary>
    private bool isTimerStarted;
    private bool isTimerPaused;
    private float startInitGameTime = -1f;
    private float finishInitGameTime = -1f;
    /// <summary>
    /// Gates the one-time little-scroll hint in OnUpdate; Dispose turns it off and
    /// EnableLittleScroll turns it back on.
    /// </summary>
    private bool littleScrollEnabled = true;

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "LobbyMenuForm"; }
    }

    /// <summary>
    /// Reads playButton, so this needs InitControls to have assigned a button first.
    /// </summary>
    protected override GameObject GetDefaultGuiControl()
    {
        return playButton.gameObject;
    }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        // Without a loaded root there is nothing to look up, so the form stays without controls.
        if (Root == null || RootControl == null)
            return;
        InitControls();
    }

    /// <summary>
    /// Each lookup is by child name and each block is skipped when its control is missing, so a
    /// prefab without a given button leaves that field null rather than failing.
    /// </summary>
    public void InitControls()
    {
        GuiControl left = RootControl.Find("Left");
        if(left != null)
        {
            buttonsPanel = left.Find("Panel");
            if(buttonsPanel != null)
            {
                buttonsPanelGrid = buttonsPanel.GetComponent<GridLayoutGroup>();
            }
            GuiControl view = left.Find("ScrollView");
            if(view != null)
            {
                scroller = view.GetComponent<ScrollRect>();
            }
        }
        
        GuiControl bonusButtonGui = RootControl.Find("BonusButton");
        if (bonusButtonGui != null)
        {
            bonusSignGui = bonusButtonGui.Find("Sign");
            GuiControl Body = bonusButtonGui.Find("Body");
            if (Body != null)
            {
                playButton = Body.GetComponent<Button>();
                if (playButton != null)
				{
					playButton.onClick.AddListener(() =>
					{
                        DestroySign(SignedButtonType.Bonus);
					});
				}
            }
            // The bonus button is wired and then hidden right away.
            bonusButtonGui.gameObject.SetActive(false);
        }

        GuiControl playButtonGui = RootControl.Find("PlayButton");
        if(playButtonGui != null)
        {
            playButton = playButtonGui.GetComponent<Button>();
            if (playButton != null)
            {
                playButton.onClick.AddListener(() =>
                {
                    FormOpenButtonClick(FormType.SelectGameMode);
                });
            }
            // The bird container is looked up only when PlayButton exists, and
            // GetBirdParentTransform depends on it.
            birdContainer = RootControl.Find("BirdContainer");
        }

        GuiControl guildButtonGui = RootControl.Find("GuildButton");
        if (guildButtonGui != null)
        {
            guildSignGui = guildButtonGui.Find("Sign");
            GuiControl Body = guildButtonGui.Find("Body");
            if (Body != null)
            {
                guildButton = Body.GetComponent<Button>();
                if (guildButton != null)
                {
                    guildButton.onClick.AddListener(() =>
                    {
                        FormOpenButtonClick(FormType.GuildForm);
                    });
                }
                // The guild button starts hidden, and ActivateGuilds shows it.
                guildButton.gameObject.SetActive(false);
            }
        }

        GuiControl ratingButtonGui = RootControl.Find("RatingButton");
        if (ratingButtonGui != null)
        {
            GuiControl Body = ratingButtonGui.Find("Body");
            if (Body != null)
            {
                ratingButton = Body.GetComponent<Button>();
                if (ratingButton != null)
                {
                    ratingButton.onClick.AddListener(() =>
                    {
                        FormOpenButtonClick(FormType.Rating);
                    });
                }
            }
        }

        GuiControl friendsButtonGui = RootControl.Find("FriendsButton");

        if (friendsButtonGui != null)
        {
            friendsSignGui = friendsButtonGui.Find("Sign");
            GuiControl Body = friendsButtonGui.Find("Body");
            if(Body != null)
            {
                friendsButton = Body.GetComponent<Button>();
                if(friendsButton != null)
                {
                    friendsButton.onClick.AddListener(() =>
                    {
                        FormOpenButtonClick(FormType.LobbyFriendsForm);
                    });
                }
            }
            // Target of the friends countdown written by StartTimer, ResumeTimer and
            // OnTimerUpdate.
            GuiControl timerSource = friendsButtonGui.Find("Timer");
            if(timerSource != null)
            {
                FriendTimer = timerSource.GetComponent<Text>();
            }
        }

        GuiControl achievementButtonGui = RootControl.Find("AchievementsButton");
        if(achievementButtonGui != null)
        {
            achievementSignGui = achievementButtonGui.Find("Sign");
            GuiControl Body = achievementButtonGui.Find("Body");
            if(Body != null)
            {
                achievementButton = Body.GetComponent<Button>();
                if (achievementButton != null)
                {
                    achievementButton.onClick.AddListener(() =>
                    {
                        // Clears the badge, both locally and on the server, before the
                        // achievements form opens.
                        DestroySign(SignedButtonType.Achievement);
                        FormOpenButtonClick(FormType.Achievements);
                    });
                }

                GuiControl progress = Body.Find("ProgressText");
                if (progress != null)
                {
                    achievementProgressText = progress.GetComponent<Text>();
                }
            }
        }

        GuiControl rankButtonGui = RootControl.Find("RankButton");
        if (rankButtonGui != null)
        {
            rankSignGui = rankButtonGui.Find("Sign");
            GuiControl Body = rankButtonGui.Find("Body");
            if (Body != null)
            {
                rankButton = Body.GetComponent<Button>();
                if (rankButton != null)
                {
                    rankButton.onClick.AddListener(() =>
                    {
                        DestroySign(SignedButtonType.Rank);
                        FormOpenButtonClick(FormType.Rank);
                    });
                }

                GuiControl progress = Body.Find("ProgressText");
                if (progress != null)
                {
                    rankProgressText = progress.GetComponent<Text>();
                }
            }
        }

        GuiControl settingsButtonGui = RootControl.Find("SetingsButton");
        if (settingsButtonGui != null)
        {
            settingsButton = settingsButtonGui.GetComponent<Button>();
            if (settingsButton != null)
            {
                settingsButton.onClick.AddListener(() =>
                {
                    FormOpenButtonClick(FormType.Settings);
                });
            }
        }

        GuiControl leftArrowGui = RootControl.Find("LeftArrow");
        if(leftArrowGui != null)
        {
            leftArrow = leftArrowGui.GetComponent<Button>();
            if(leftArrow != null)
            {
                leftArrow.onClick.AddListener(MoveToPrevPerson);
            }
        }

        GuiControl rightArrowGui = RootControl.Find("RightArrow");
        if(rightArrowGui != null)
        {
            rightArrow = rightArrowGui.GetComponent<Button>();
            if(rightArrow != null)
            {
                rightArrow.onClick.AddListener(MoveToNextPerson);
            }
        }
        GuiControl person = RootControl.Find("PersonFrame");
        if(person != null)
        {
            personFrame = new PersonFrame(person, entityManager, localizationManager, playerData, formManager, RootControl.Find("VagonPanel"));
        }
        
        // Scroll items are collected before UpdatePanelSize measures the panel, so the height uses
        // the children as they are at this point, including the hidden guild button.
        InitScrollItems(elements, buttonsPanel);
        UpdatePanelSize();
        CreateDailyMedalFrame();
        // These handlers are removed again in Dispose.
        RootControl.OnUpdate += OnUpdate;
        RootControl.OnRender += OnRender;

        LobbyRpcListener lobbyListener = networkManager.Lobby;
        // Dispose removes this handler as well, provided networkManager and its Lobby are still
        // present.
        lobbyListener.OnSignsInfo += OnSignsReceived;

        ScrollHelper helper = Root.AddComponent<ScrollHelper>();
        helper.Initialize(this, ScrollRect, false, scroller, false);
    }

    /// <summary>
    /// Indexes elements directly, so index must lie in 0 to GetFramesCount() - 1.
    /// </summary>
    public override GuiElement GetFrame(int index)
    {
        return elements[index];
    }

    public override int GetFramesCount()
    {
        return elements.Count;
    }

    /// <summary>
    /// Reconciles badges with a server snapshot: each entry whose sign is not None and whose type
    /// has an anchor either reuses a matching existing frame or gets a new one, and the result is
    /// collected in remaining. Then every other frame is disposed and signFrames is rebuilt from
    /// remaining. A type that is absent or None therefore loses its badge.
    /// </summary>
    private void OnSignsReceived(Dictionary<SignedButtonType, SignType> signs)
    {
        // Поиск тех, что нужно удалить.
        remaining.Clear();

        foreach (var kv in signs)
        {
            if (kv.Value == SignType.None)
                continue;

            GuiControl gui = GetGuiByType(kv.Key);
            if (gui != null)
            {
                // A matching existing frame is reused, so repeating the same snapshot disposes
                // nothing and creates nothing.
                BaseSignFrame frame = Utils.FindSign(signFrames, gui, kv.Value);
                if (frame == null)
                {
                    frame = Utils.CreateSign(signFrames, gui, kv.Value, formManager);
                }

                remaining.Add(frame);
            }
        }

        // This must run after remaining is filled, because DestroyAllSignFrames spares exactly the
        // frames found in remaining.
        DestroyAllSignFrames();
        signFrames.AddRange(remaining);
        remaining.Clear();
    }

    /// <summary>
    /// Types not listed here return null, and callers then skip them.
    /// </summary>
    private GuiControl GetGuiByType(SignedButtonType type)
    {
        switch (type)
        {
            case SignedButtonType.Achievement: return achievementSignGui;
            case SignedButtonType.Bonus: return bonusSignGui;
            case SignedButtonType.Rank: return rankSignGui;
            case SignedButtonType.Friends: return friendsSignGui;
            case SignedButtonType.Guild: return guildSignGui;
        }

        return null;
    }

    /// <summary>
    /// Asks the server to clear the sign via SendClearSign and removes the local badge; it does
    /// nothing when the type has no anchor.
    /// </summary>
    private void DestroySign(SignedButtonType type)
    {
        GuiControl gui = GetGuiByType(type);
        if (gui != null)
        {
            if (networkManager != null)
            {
                LobbyRpcListener lobbyListener = networkManager.Lobby;
                if (lobbyListener != null)
                {
                    lobbyListener.SendClearSign(type);
                }
            }
            Utils.DestroySign(signFrames, gui, false);
        }
    }

    /// <summary>
    /// Disposes each non-null frame that is not in remaining, then empties signFrames. When
    /// remaining is empty, as it is in Dispose, every frame is disposed.
    /// </summary>
    private void DestroyAllSignFrames()
    {
        for (int i = 0; i < signFrames.Count; i++)
        {
            var frame = signFrames[i];
            if (frame == null)
                continue;

            if (remaining.Contains(frame))
                continue;

            frame.Dispose();
        }

        signFrames.Clear();
    }

    public override void Show()
    {
        // Resumed once the form is open, so a countdown restarted here keeps running while it
        // shows.
        base.Show();
        ResumeTimer();
        
        // Signs are requested only while the form manager's SignsUpdated flag is false; the flag
        // is then set, so later Shows skip the request.
        if(!formManager.SignsUpdated)
		{
            networkManager.Lobby.GetSigns();
            formManager.SignsUpdated = true;
        }
        SetDailyMedalCount();
        // Progress counters are refreshed through the form manager; SetProgress is where they get
        // written.
        formManager.FillProgressInfo();

        formManager.BirdLoad("bird03", LOBBY_BIRD_ID);
    }

    /// <summary>
    /// The bird is destroyed before the base hide, and the countdown is paused so that ResumeTimer
    /// can continue it on the next Show.
    /// </summary>
    public override void Hide()
    {
        if(formManager != null)
        {
            formManager.DestroyBird(LOBBY_BIRD_ID);
        }
        PauseTimer();
        base.Hide();
    }

    /// <summary>
    /// Undoes InitControls: it unsubscribes the root and lobby events, removes the button
    /// listeners, disposes all badges and drops the control references. The timer is stopped before
    /// base.Dispose, because StopTimer needs RootControl to unsubscribe its tick.
    /// </summary>
    public override void Dispose()
    {
        if(RootControl != null)
        {
            RootControl.OnUpdate -= OnUpdate;
            RootControl.OnRender -= OnRender;
        }
        RemoveLobbyPersons();
        if (playButton != null && playButton.onClick != null) playButton.onClick.RemoveAllListeners();
        if (ratingButton != null && ratingButton.onClick != null) ratingButton.onClick.RemoveAllListeners();
        if (friendsButton != null && friendsButton.onClick != null) friendsButton.onClick.RemoveAllListeners();
        if (achievementButton != null && achievementButton.onClick != null) achievementButton.onClick.RemoveAllListeners();
        if (settingsButton != null && settingsButton.onClick != null) settingsButton.onClick.RemoveAllListeners();
        if (leftArrow != null && leftArrow.onClick != null) leftArrow.onClick.RemoveAllListeners();
        if (rightArrow != null && rightArrow.onClick != null) rightArrow.onClick.RemoveAllListeners();

        if (networkManager != null)
        {
            LobbyRpcListener lobbyListener = networkManager.Lobby;
            if (lobbyListener != null)
                lobbyListener.OnSignsInfo -= OnSignsReceived;
        }

        DestroyAllSignFrames();

        playButton = null;
        guildButton = null;
        ratingButton = null;
        achievementButton = null;
        settingsButton = null;
        leftArrow = null;
        rightArrow = null;
        achievementSignGui = null;
        rankSignGui = null;
        bonusSignGui = null;
        friendsSignGui = null;
        guildSignGui = null;
        birdContainer = null;
        buttonsPanel = null;
        buttonsPanelGrid = null;
        littleScrollEnabled = false;
        StopTimer();
        base.Dispose();
    }

    /// <summary>
    /// Runs every frame through RootControl.OnUpdate.
    /// </summary>
    private void OnUpdate(object sender, System.EventArgs e)
    {
        SwipePerson();

        // The hint runs at most once per settings flag: slot 0 is set to true and saved before the
        // hint starts, so later frames fail this check. Nothing happens until the settings report
        // Ready.
        if (littleScrollEnabled && config != null && config.Settings.Ready && !config.Settings.GetLittleScroll(0))
        {
            config.Settings.SetLittleScroll(0, true);
            if (networkManager != null)
            {
                networkManager.SaveSettings();
            }
            LittleScrollPanel.StartLittleScroll(Root);
        }
    }

    /// <summary>
    /// The id is ignored; every bird gets the same container.
    /// </summary>
    public override Transform GetBirdParentTransform(int id)
    {
        return birdContainer.gameObject.transform;
    }

    /// <summary>
    /// Устанавливает таймер обратнного отсчёта до сброса ежедневных подарков у друзей
    /// </summary>
    /// <param name="timer">Количество секунд</param>
    public void StartTimer(float timer)
    {
        // Negative durations are ignored, and nothing starts without a root or a form manager.
        if (RootControl == null || formManager == null || timer < 0f)
            return;
        
        // An earlier countdown is stopped first, so its tick handler is never subscribed twice.
        if (isTimerStarted)
        {
            StopTimer();
        }
        if(FriendTimer != null)
        {
            var localizable = FriendTimer.gameObject.GetComponent<TextControl>();
            if(localizable != null)
            {
                localizable.Unlocalizable = true;
            }
        }
        // A zero duration only clears the text and leaves the timer stopped.
        if(timer == 0f)
        {
            if(FriendTimer != null)
            {
                FriendTimer.text = string.Empty;
            }
        }
        else
        {
            // The deadline is absolute game time. For example, starting at Time.time 100 with 3600
            // s gives a finish of 3700.
            RootControl.OnUpdate += OnTimerUpdate;
            startInitGameTime = Time.time;
            finishInitGameTime = startInitGameTime + timer;
            if(FriendTimer != null)
            {
                FriendTimer.text = Utils.getDateTime((int)timer, false, true, true, true, true, true);
            }
			isTimerStarted = true;

            // If the form is hidden, the countdown is armed but paused at once; its deadline is
            // kept for ResumeTimer.
            if (!IsOpen)
            {
                PauseTimer();
            }
        }
    }

    /// <summary>
    /// Acts only on a started timer. It resets both times to -1 and clears the text, and it also
    /// clears the paused flag so that ResumeTimer ignores it.
    /// </summary>
    private void StopTimer()
    {
        if (RootControl != null && isTimerStarted)
        {
            RootControl.OnUpdate -= OnTimerUpdate;
            isTimerStarted = false;
            isTimerPaused = false;
            startInitGameTime = -1f;
            finishInitGameTime = -1f;
			if(FriendTimer != null)
			{
                FriendTimer.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Only the tick and the start time are dropped; finishInitGameTime is kept, so time spent
    /// hidden still counts against the deadline.
    /// </summary>
    private void PauseTimer()
    {
        if (RootControl != null && isTimerStarted)
        {
            RootControl.OnUpdate -= OnTimerUpdate;
            startInitGameTime = -1f;
            isTimerPaused = true;
        }
    }

    /// <summary>
    /// Continues a paused countdown from the current time. For example, with finish 3700 and a Show
    /// at Time.time 1000, the limit is 2700 s. isTimerStarted stays true from before the pause.
    /// </summary>
    private void ResumeTimer()
    {
        if (RootControl == null || formManager == null || !isTimerPaused)
            return;
        // If the limit turns out negative, StartTimer below calls StopTimer (the timer is still
        // marked started), which removes this handler before adding it again.
        RootControl.OnUpdate += OnTimerUpdate;
        startInitGameTime = Time.time;
        float timerLimit = finishInitGameTime - startInitGameTime;
        
        if(FriendTimer != null)
        {
            FriendTimer.text = Utils.getDateTime((int)timerLimit, false, true, true, true, true, true);
        }
        isTimerPaused = false;
        // A negative limit restarts a 24-hour (86400 s) cycle. Because limit is negative, 86400 +
        // limit is 85100 s for -1300, the time left in the new day.
        if (timerLimit < 0)
            StartTimer(86400f + timerLimit);
    }

    /// <summary>
    /// Per-frame tick: it advances the running time, shows the whole seconds left, and starts a new
    /// full day once the deadline is reached.
    /// </summary>
    private void OnTimerUpdate(object sender, System.EventArgs args)
    {
        // Accumulating deltaTime keeps startInitGameTime close to Time.time without reading it
        // again.
        startInitGameTime += Time.deltaTime;
        int remainTime = (int)(finishInitGameTime - startInitGameTime);
        if(FriendTimer != null)
        {
            FriendTimer.text = Utils.getDateTime(remainTime, false, true, true, true, true, true);
        }
        
        // Once the deadline passes, StartTimer stops this countdown and begins a fresh 86400 s one
        // from now.
        if(startInitGameTime >= finishInitGameTime)
        {
            StartTimer(86400f);
        }
    }

    public void EnableLittleScroll()
    {
        littleScrollEnabled = true;
    }

    /// <summary>
    /// Does nothing if the guild button was never found; otherwise it toggles the button and
    /// re-measures the panel.
    /// </summary>
    public void ActivateGuilds(bool isActive)
    {
        if(guildButton != null)
        {
            guildButton.gameObject.SetActive(isActive);
            UpdatePanelSize();
        }
    }

    /// <summary>
    /// Sets the panel height to fit its active children. For example, with padding 10 top and 10
    /// bottom, cell height 100, spacing 20 and 4 active children, the height is 20 + 400 + 60 =
    /// 480. The width is left unchanged.
    /// </summary>
    private void UpdatePanelSize()
    {
        if(buttonsPanel == null || buttonsPanelGrid == null)
        {
            return;
        }

        int childCount = buttonsPanel.Transform.childCount;
        int deactivatedChildCount = 0;
        for(int i = 0; i < childCount; i++)
        {
            if(buttonsPanel.Transform.GetChild(i).gameObject.activeSelf == false)
            {
                deactivatedChildCount++;
            }
        }
        // Only children whose own activeSelf is true are counted, so hidden buttons take no space.
        childCount -= deactivatedChildCount;

        float requiredHeight = buttonsPanelGrid.padding.top + buttonsPanelGrid.padding.bottom;

        requiredHeight += buttonsPanelGrid.cellSize.y * childCount + buttonsPanelGrid.spacing.y * (childCount - 1);

        buttonsPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(buttonsPanel.GetComponent<RectTransform>().sizeDelta.x, requiredHeight);
    }

    /// <summary>
    /// Only created when "MedalFrameHolder" exists; SetDailyMedalCount then skips a null frame.
    /// </summary>
    private void CreateDailyMedalFrame()
    {
        GuiControl medalsControl = RootControl.Find("MedalFrameHolder");
        if(medalsControl != null)
        {
            dailyMedalFrame = new DailyQuestMedalFrame(formManager, localizationManager, config);
            dailyMedalFrame.SetItemFrame(medalsControl.transform);
            dailyMedalFrame.Enable();
        }
    }

    private void SetDailyMedalCount()
    {
        if (dailyMedalFrame != null && playerData != null)
        {
            // Medal counts are read from player data on each Show, in gold, silver, bronze order.
            dailyMedalFrame.SetData(playerData.DailyQuestGoldMedal, playerData.DailyQuestSilverMedal, playerData.DailyQuestBronzeMedal);
        }
    }

    /// <summary>
    /// Switching person refreshes the progress counters.
    /// </summary>
    protected override void OnPersonChanged(object sender, INetworkManager networkManager)
    {
        base.OnPersonChanged(sender, networkManager);

        if (formManager != null)
        {
            formManager.FillProgressInfo();
        }
    }

    /// <summary>
    /// Writes "current / total", for example "3 / 10"; missing text fields are skipped.
    /// </summary>
    public void SetProgress(int curAch, int allAch, int curRank, int allRank)
    {
        if (achievementProgressText != null)
        {
            achievementProgressText.text = string.Format("{0} / {1}", curAch, allAch);
        }

        if (rankProgressText != null)
        {
            rankProgressText.text = string.Format("{0} / {1}", curRank, allRank);
        }
    }

    /// <summary>
    /// The scroll area is the full screen minus 200 units scaled by ScreenCoef. For example, a
    /// height of 1080 with a coefficient of 1.5 gives 780.
    /// </summary>
    protected override Rect ScrollRect
    {
        get { return new Rect(0, 0, Screen.width, Screen.height - 200 * config.ScreenCoef); }
    }
}
