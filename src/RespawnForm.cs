/*
 * Drives the respawn screen shown while the local player is dead. A death event fills in the
 * killer, starts a respawn countdown and requests the respawn shop items; each statistics event
 * rebuilds the team scoreboard and the rating rows. `Show` switches between the normal and
 * tutorial layouts and starts the countdown ticking, and the tick enables the paid instant-respawn
 * button. Purchases, friend invites and friend-status changes go through the network manager's RPC
 * listeners. Shop item requests and purchase answers subscribe a handler per request, and each
 * answer handler removes its own subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.InstanceServer;

class RespawnForm : GuiForm
{
    /// <summary>
    /// Length of the respawn countdown in seconds, measured from the death event.
    /// </summary>
    private const float RESPAWN_TIME = 10;
    /// <summary>
    /// Seconds after the countdown starts before the instant-respawn button may become clickable.
    /// </summary>
    private const float ENABLE_RESPAWN_TIME = 2;

	/// <summary>
	/// Tutorial death counts on which the tutorial layout is shown. `GetShopItems` also sends them
	/// as the shop category.
	/// </summary>
	private const int FIRST_DEATH = 1;
	private const int THIRD_DEATH = 3;

    private GuiControl rightPanel;
    private GuiControl leftPanel;
    private GuiControl leftPanelTutorial;

    private GuiControl Panel;
    private GuiControl ItemsPanel;

    private GuiControl TeamScore;
    private GuiControl Title;

    private GridLayoutGroup Grid;
    private GridLayoutGroup ItemsGrid;
    private ToggleGroup[] ItemToggles;

    private Text Timer;
    private Text Killer;
    private Button Respawn;
    private Text RespPrice;
    private Animator RespawnAnimator;
    private Image Avatar;
    private Image Ammo;

    private Text BlueText;
    private Text RedText;
    private Image BlueGlow;
    private Image RedGlow;

    private GuiControl ItemsPanelTutorial;
    private GridLayoutGroup ItemsGridTutorial;
    private ToggleGroup[] ItemTogglesTutorial;

    private Text TimerTutorial;
    private Text KillerTutorial;
    private Text MessageTutorial;
    private Image AvatarTutorial;
    private Image AmmoTutorial;

    // фреймы рейтинга
    private List<RatingLocationFrame> frames = new List<RatingLocationFrame>();
    /// <summary>
    /// Shop frames for the normal and tutorial layouts are kept apart because each set is parented
    /// under its own panel. Frames are reused across refreshes and extra ones are disabled rather
    /// than destroyed.
    /// </summary>
    private List<LocationShopItemFrame> shopFrames = new List<LocationShopItemFrame>();
    private List<LocationShopItemFrame> shopFramesTutorial = new List<LocationShopItemFrame>();

    /// <summary>
    /// Last known friend status per login id. It outlives the rating frames' rebinding, so a row
    /// that moves to another frame keeps its status.
    /// </summary>
    private Dictionary<int, LocationFriendStatus> friendStatuses = new Dictionary<int, LocationFriendStatus>();

    private bool isTutorialActive = false;
    /// <summary>
    /// Counts deaths only while the tutorial conditions in `TutorialDeathCounter` hold. The
    /// tutorial layout is used only when it equals `FIRST_DEATH` or `THIRD_DEATH`.
    /// </summary>
    private int tutorialDeathCouner = 0;

    /// <summary>
    /// Set when a tournament hero is on its last life. The button is then hidden, and the lobby is
    /// loaded when the countdown ends.
    /// </summary>
    private bool exitAfterRespawn = false;

    private AppConfig config = null;
    private GameAnalytics gameAnalytics;

    // Таймер
    private float startInitGameTime = -1;
    /// <summary>
    /// Absolute `Time.time` at which the countdown reaches zero. `startInitGameTime` is advanced
    /// each frame toward it, and -1 means no countdown.
    /// </summary>
    private float finishInitGameTime = -1;

    private bool isTimerStarted = false;
    private bool isRespawnEnabled = false;
    private bool isTimerPaused = false;
    /// <summary>
    /// Absolute time at which the respawn button may be enabled, fixed when the timer starts.
    /// </summary>
    private float enableRespawnButtonTime = -1;

    /// <summary>
    /// Last instant-respawn price received. It lets the label be rewritten only on change, and the
    /// tick compares it with the player's gems.
    /// </summary>
    private int currRespPrice = -1;
    /// <summary>
    /// Cached currency balances used to decide whether shop items are affordable. They are set by
    /// the money-change event and by `Show`.
    /// </summary>
    private int tempPlayerGold = -1;
    private int tempPlayerDiamonds = -1;

    private static LocationStatisticInfoComparer locationStatisticInfoComparer = new LocationStatisticInfoComparer();

    /// <summary>
    /// Format template from the killer text's `TextControl`, with the killer's name substituted
    /// into it. The tutorial layout uses the same template. Without a `TextControl` it is empty, so
    /// the killer line is blank.
    /// </summary>
    private string KillerTemp
    {
        get
        {
            if (Killer != null)
            {
                TextControl killerText = Killer.GetComponent<TextControl>();
                if (killerText != null)
                {
                    return killerText.TemplateText;
                }
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Picks the control to focus: the respawn button while it is visible, otherwise the first shop
    /// frame's buy button, otherwise nothing.
    /// </summary>
    protected override GameObject GetDefaultGuiControl()
    {
        if (Respawn.gameObject.activeSelf)
        {
            return Respawn.gameObject;
        }
        else if (shopFrames.Count > 0)
        {
            LocationShopItemFrame instanceFrame = shopFrames[0];
            return instanceFrame.BuyInstance.gameObject;
        }
        return null;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Location; }
    }

    public override FormType Type
    {
        get { return FormType.Respawn; }
    }

    public override string PrefabName
    {
        get { return "RespawnForm"; }
    }

    public RespawnForm(FormManager lobbyManager, NetworkManager networkManager, EntityManager entityManager, PlayerPersistentData playerData, AppConfig config, GameAnalytics gameAnalytics)
        : base(lobbyManager, networkManager, entityManager, playerData)
    {
        this.playerData = playerData;
        this.config = config;
        this.gameAnalytics = gameAnalytics;
    }

    /// <summary>
    /// Controls and event subscriptions are set up only when the base class produced a root. A form
    /// without one stays inert.
    /// </summary>
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
        {
            return;
        }

        InitControls();

        if (formManager != null)
        {
            // Keeps `tempPlayerGold` and `tempPlayerDiamonds` current so shop availability
            // reflects spending made while the form is open.
            formManager.OnChangeMoney += new FormManager.MoneyChangeHandler(ChangeMoney);
        }
    }

    /// <summary>
    /// Looks up the prefab's child controls by name. Every lookup is null-guarded, so a missing
    /// child leaves its field null and the code using it skips that control.
    /// </summary>
    public void InitControls()
    {
        rightPanel = RootControl.Find("Right");
        if (rightPanel != null)
        {
            Panel = rightPanel.Find("Panel");
        }
        if (Panel != null)
        {
            Grid = Panel.GetComponent<GridLayoutGroup>();
        }

        Title = RootControl.Find("Title");

        TeamScore = RootControl.Find("TeamScore");
        if (TeamScore != null)
        {
            GuiControl blue = TeamScore.Find("Blue");
            if (blue != null)
            {
                GuiControl blueText = blue.Find("Text");
                if (blueText != null)
                {
                    BlueText = blueText.GetComponent<Text>();
                }

                GuiControl blueGlow = blue.Find("Glow");
                if (blueGlow != null)
                {
                    BlueGlow = blueGlow.GetComponent<Image>();
                }
            }

            GuiControl red = TeamScore.Find("Red");
            if (red != null)
            {
                GuiControl redText = red.Find("Text");
                if (redText != null)
                {
                    RedText = redText.GetComponent<Text>();
                }

                GuiControl redGlow = red.Find("Glow");
                if (redGlow != null)
                {
                    RedGlow = redGlow.GetComponent<Image>();
                }
            }
        }

        leftPanel = RootControl.Find("Left");
        if (leftPanel != null)
        {
            ItemsPanel = leftPanel.Find("Panel");
            if (ItemsPanel != null)
            {
                ItemsGrid = ItemsPanel.GetComponent<GridLayoutGroup>();
                ItemToggles = ItemsPanel.GetComponents<ToggleGroup>();
            }

            GuiControl respawnInfo = leftPanel.Find("RespawnInfo");
            if (respawnInfo != null)
            {
                GuiControl timer = respawnInfo.Find("Timer");
                if (timer != null)
                {
                    Timer = timer.GetComponent<Text>();
                }

                GuiControl killerText = respawnInfo.Find("Text");
                if (killerText != null)
                {
                    Killer = killerText.GetComponent<Text>();
                }

                GuiControl avatar = respawnInfo.Find("Avatar");
                if (avatar != null)
                {
                    Avatar = avatar.GetComponent<Image>();
                }

                GuiControl ammo = respawnInfo.Find("Ammo");
                if (ammo != null)
                {
                    Ammo = ammo.GetComponent<Image>();
                }
            }
        }

        leftPanelTutorial = RootControl.Find("LeftTutorial");
        if (leftPanelTutorial != null)
        {
            ItemsPanelTutorial = leftPanelTutorial.Find("Panel");
            if (ItemsPanelTutorial != null)
            {
                ItemsGridTutorial = ItemsPanelTutorial.GetComponent<GridLayoutGroup>();
                ItemTogglesTutorial = ItemsPanel.GetComponents<ToggleGroup>();
            }

            GuiControl respawnInfo = leftPanelTutorial.Find("RespawnInfo");
            if (respawnInfo != null)
            {
                GuiControl timer = respawnInfo.Find("Timer");
                if (timer != null)
                {
                    TimerTutorial = timer.GetComponent<Text>();
                }

                GuiControl killerText = respawnInfo.Find("Text");
                if (killerText != null)
                {
                    KillerTutorial = killerText.GetComponent<Text>();
                }

                GuiControl avatar = respawnInfo.Find("Avatar");
                if (avatar != null)
                {
                    AvatarTutorial = avatar.GetComponent<Image>();
                }

                GuiControl ammo = respawnInfo.Find("Ammo");
                if (ammo != null)
                {
                    AmmoTutorial = ammo.GetComponent<Image>();
                }
            }

            GuiControl tutorialInfo = leftPanelTutorial.Find("TutorialInfo");
            if (tutorialInfo)
            {
                GuiControl messageText = tutorialInfo.Find("Text");
                if (messageText)
                {
                    MessageTutorial = messageText.GetComponent<Text>();
                }
            }
        }

        GuiControl respawn = RootControl.Find("RessurectButton");
        if (respawn != null)
        {
            Respawn = respawn.GetComponent<Button>();
            if (Respawn != null)
            {
                // The button only sends the immediate-resurrect request. The form reacts when the
                // server's `OnRessurect` event arrives.
                Respawn.onClick.AddListener(() =>
                {
                    if (networkManager != null)
                    {
                        networkManager.Client.OnImmediateRessurect();
                    }
                });
            }

            RespawnAnimator = respawn.GetComponent<Animator>();

            GuiControl price = respawn.Find("Price");
            if (price != null)
            {
                RespPrice = price.GetComponent<Text>();
            }
        }

        // `ItemsGrid` is read again here after the left panel lookup above.
        if (ItemsPanel != null)
        {
            ItemsGrid = ItemsPanel.GetComponent<GridLayoutGroup>();
        }

        // These subscriptions are removed in `Dispose`. Removal with a new delegate works because
        // delegates to the same method on the same instance compare equal.
        if (networkManager != null)
        {
            networkManager.Form.OnChangeStatistic += new FormRpcListener.OnChangeStatisticHandler(OnChangeStatistic);
            networkManager.Form.OnDeath += new FormRpcListener.OnDeathHandler(OnDeath);
            networkManager.Form.OnRessurect += new FormRpcListener.OnRessurectHandler(OnRessurect);
            networkManager.Client.OnLocationFriendStatusChange += new ClientRpcListener.LocationFriendStatusChangeHandler(FriendStatusChange);
        }
    }

    /// <summary>
    /// Handles the server's death event. The tutorial counter is bumped before
    /// `CheckTutorialActive` because that check depends on the new count. The killer info is
    /// written to whichever layout will be shown.
    /// </summary>
    private void OnDeath(string killer, int killerClass, int ammoType)
    {
        TutorialDeathCounter();
        CheckTutorialActive();

        if (isTutorialActive)
        {
            if (KillerTutorial != null)
            {
                KillerTutorial.text = string.Format(KillerTemp, killer);
            }

            if(AvatarTutorial != null)
            {
                formManager.UpdatePersonLocationIcon(AvatarTutorial, killerClass);
            }

            if(AmmoTutorial != null)
            {
                formManager.UpdateItemIcon(AmmoTutorial, ammoType);
            }
        }
        else
        {
            if (Killer != null)
            {
                Killer.text = string.Format(KillerTemp, killer);
            }

            if(Avatar != null)
            {
                formManager.UpdatePersonLocationIcon(Avatar, killerClass);
            }

            if(Ammo != null)
            {
                formManager.UpdateItemIcon(Ammo, ammoType);
            }

            // Only the normal layout has a respawn button, so the tournament last-life check runs
            // only here.
            CheckTournamentLife();
        }

        // The deadline is fixed now, at death, but the timer is paused at once: no per-frame tick
        // is attached until `Show` calls `ResumeTimer`. Time spent before the form opens still
        // counts against the 10 seconds. `StartTimer` ignores the call if a countdown is already
        // running.
        StartTimer(RESPAWN_TIME);
        PauseTimer();
        GetShopItems();

        FormOpenButtonClick(Type);
    }

    /// <summary>
    /// In tournament games with exactly one life left, hides the respawn button and marks the form
    /// to return to the lobby when the countdown ends.
    /// </summary>
    private void CheckTournamentLife()
    {
        if(formManager != null && formManager.GameType == GameType.Tournament && entityManager != null && entityManager.Hero != null && entityManager.Hero.RpgData != null)
        {
            exitAfterRespawn = entityManager.Hero.RpgData.TournamentLifesLeft == 1;
            Respawn.gameObject.SetActive(!exitAfterRespawn);
        }
    }

    /// <summary>
    /// On the server's resurrect event, lets the form manager react and detaches the countdown
    /// tick.
    /// </summary>
    private void OnRessurect()
    {
        if (formManager != null)
        {
            formManager.OnRessurect();
        }
        StopTimer();
    }

    /// <summary>
    /// Updates the first rating row with that login and records the status, so rows built later
    /// pick it up.
    /// </summary>
    private void FriendStatusChange(int loginId, LocationFriendStatus status)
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

    private void OnDorrenixFriendInvite(int loginId)
    {
        if (networkManager != null)
        {
            networkManager.Client.SendLocationFriendInvite(loginId);
        }
    }

    private void OnDorrenixFriendRecieve(int loginId)
    {
        if (networkManager != null)
        {
            networkManager.Client.SendLocationFriendRecieve(loginId);
        }
    }

    /// <summary>
    /// Rebuilds the scoreboard from a statistics snapshot. Team scores sum kill counters over every
    /// entry, online or not, plus the hidden team points. Only online players get rating rows. It
    /// is ignored while the tutorial layout is active.
    /// </summary>
    private void OnChangeStatistic(GameStatistics gs, int timer, int ressurect_price, int timeTillMidnight)
    {
        if (Panel == null || networkManager == null || isTutorialActive)
        {
            return;
        }

        // The local player's team. It stays -1 when the player has no entry, and then the team
        // score strip is hidden.
        int team_id = -1;
        if (networkManager != null && gs != null && gs.Statistics.ContainsKey(playerData.LoginId))
        {
            team_id = gs.Statistics[playerData.LoginId].TeamId;
        }

        // The label is set only when the price changes and is marked unlocalizable so it keeps the
        // raw number.
        if (RespPrice != null && ressurect_price != currRespPrice)
        {
            RespPrice.text = ressurect_price.ToString();
            TextControl rpTc = RespPrice.gameObject.GetComponent<TextControl>();
            if (rpTc != null)
            {
                rpTc.Unlocalizable = true;
            }
            currRespPrice = ressurect_price;
        }

        int blueScore = 0;
        int redScore = 0;

        List<LocationStatisticInfo> statisticList = new List<LocationStatisticInfo>();
        foreach (int id in gs.Statistics.Keys)
        {
            if (gs.Statistics[id].bOnline)
            {
                LocationStatisticInfo stat = new LocationStatisticInfo();
                PersonStatistics personStatistics = gs.Statistics[id];
                stat.Id = id;
                stat.Name = personStatistics.Name;
                stat.Score = personStatistics.TotalScore;
                stat.KillCount = personStatistics.KillCounter;
                stat.DeathCount = personStatistics.DeathCounter;
                stat.IsMyTeam = personStatistics.TeamId == team_id;
                stat.PersonType = (int)personStatistics.personType;
                stat.TeamId = personStatistics.TeamId;
                statisticList.Add(stat);
            }

            // Team 1 is counted as blue and team 2 as red. Entries with any other team id add to
            // neither score.
            if (gs.Statistics[id].TeamId == 1)
            {
                blueScore += gs.Statistics[id].KillCounter;
            }
            else if(gs.Statistics[id].TeamId == 2)
            {
                redScore += gs.Statistics[id].KillCounter;
            }
        }

        if(gs.hiddenPoints.ContainsKey(1))
        {
            blueScore += gs.hiddenPoints[1];
        }

        if(gs.hiddenPoints.ContainsKey(2))
        {
            redScore += gs.hiddenPoints[2];
        }

        // Without a team the title moves to the top. Otherwise it is pushed down by the team
        // strip's height and the glow marks the player's team.
        if (team_id == -1)
        {
            if (Title != null)
            {
                Title.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
            }
            
            if (TeamScore != null)
            {
                TeamScore.gameObject.SetActive(false);
            }
        }
        else if(Title != null && TeamScore != null)
        {
            Title.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, TeamScore.GetComponent<RectTransform>().sizeDelta.y, 0);
            TeamScore.gameObject.SetActive(true);
            if(BlueText != null)
            {
                BlueText.text = blueScore.ToString();
            }

            if(RedText != null)
            {
                RedText.text = redScore.ToString();
            }

            if(BlueGlow != null)
            {
                BlueGlow.enabled = team_id == 1;
            }

            if(RedGlow != null)
            {
                RedGlow.enabled = team_id == 2;
            }
        }
        
        if (statisticList.Count == 0)
            return;

        var list = statisticList.ToArray();
        Array.Sort(list, locationStatisticInfoComparer);

        // `startComand` is the index of the first row of the current team, so the displayed rank
        // restarts whenever consecutive sorted rows change team. Sorted team ids 1,1,2,2,2 give
        // ranks 1,2,1,2,3.
        int i = 0;
        int startComand = 0;
        int lastTeam = -1;

        for (i = 0; i < list.Length; i++)
        {
            if (list[i].TeamId != lastTeam)
            {
                startComand = i;
                lastTeam = list[i].TeamId;
            }

            // Existing rating frames are rebound in order. New ones are created under the right
            // panel only when there are more online players than frames, and they are wired to the
            // friend invite handlers.
            if (i < frames.Count)
            {
                frames[i].SetData(i - startComand + 1, -1, list[i].Name, list[i].KillCount, list[i].DeathCount, list[i].Score, list[i].Id == playerData.LoginId, list[i].IsMyTeam, list[i].PersonType, list[i].Id, gs.FriendGameBonus, 0);
                frames[i].SetTeamColor(list[i].TeamId);
            }
            else
            {
                RespawnResultFrame frame = new RespawnResultFrame(formManager, localizationManager);
                frame.SetItemFrame(Panel.Transform);
                frame.SetData(i - startComand + 1, -1, list[i].Name, list[i].KillCount, list[i].DeathCount, list[i].Score, list[i].Id == playerData.LoginId, list[i].IsMyTeam, list[i].PersonType, list[i].Id, gs.FriendGameBonus, 0);
                frame.SetTeamColor(list[i].TeamId);
                frame.OnInviteDorrenixFriend += OnDorrenixFriendInvite;
                frame.OnRecieveDorrenixFriend += OnDorrenixFriendRecieve;
                frames.Add(frame);
            }
            // A cached status wins over the frame's own status. For an id not yet cached, the
            // frame's current status seeds the cache.
            if (friendStatuses.ContainsKey(list[i].Id))
            {
                if (frames[i].Status != friendStatuses[list[i].Id])
                {
                    frames[i].SetDorrenixFriensStatus(friendStatuses[list[i].Id]);
                }
            }
            else
            {
                friendStatuses[list[i].Id] = frames[i].Status;
            }
        }

        // `i` equals the number of rows after the loop, so every leftover frame from a larger
        // earlier snapshot is hidden.
        for (int j = i; j < frames.Count; j++)
        {
            frames[j].Disable();
        }
    }

    /// <summary>
    /// Records start, finish and button-enable times without attaching the tick. The respawn button
    /// is marked not yet enabled for this countdown.
    /// </summary>
    private void StartTimer(float timer)
    {
        if (RootControl == null || isTimerStarted)
        {
            return;
        }

        startInitGameTime = Time.time;
        finishInitGameTime = startInitGameTime + timer;
        enableRespawnButtonTime = startInitGameTime + ENABLE_RESPAWN_TIME;
        isTimerStarted = true;
        isRespawnEnabled = false;
    }

    /// <summary>
    /// Detaches the tick and clears the times so a later death can start a new countdown.
    /// </summary>
    private void StopTimer()
    {
        if (RootControl != null && isTimerStarted)
        {
            RootControl.OnUpdate -= new EventHandler(OnTimerUpdate);
            isTimerStarted = false;
            startInitGameTime = -1;
            finishInitGameTime = -1;
        }
    }

    /// <summary>
    /// Detaches the tick but keeps `finishInitGameTime`. Resuming then measures the remaining time
    /// against the original deadline.
    /// </summary>
    private void PauseTimer()
    {
        if (RootControl != null && isTimerStarted)
        {
            RootControl.OnUpdate -= new EventHandler(OnTimerUpdate);
            startInitGameTime = -1;
            isTimerPaused = true;
        }
    }

    /// <summary>
    /// Reattaches the tick, removing it first so the handler is never attached twice. It shows the
    /// remaining whole seconds at once: death at t=100 gives a deadline of 110, and a resume at
    /// t=101.5 shows 8.5 truncated to 8. A passed deadline shows zero.
    /// </summary>
    private void ResumeTimer()
    {
        if (RootControl == null || formManager == null || !isTimerPaused)
        {
            return;
        }

        RootControl.OnUpdate -= new EventHandler(OnTimerUpdate);
        RootControl.OnUpdate += new EventHandler(OnTimerUpdate);
        startInitGameTime = Time.time;
        float timerTime = finishInitGameTime - startInitGameTime;
        if (timerTime < 0)
        {
            timerTime = 0;
        }

        if (isTutorialActive)
        {
            if (TimerTutorial != null)
            {
                TimerTutorial.text = Utils.getDateTime((int)timerTime, false);
            }
        }
        else
        {
            if (Timer != null)
            {
                Timer.text = Utils.getDateTime((int)timerTime, false);
            }
        }
    }

    /// <summary>
    /// Per-frame tick. `startInitGameTime` is advanced by the frame delta, so it tracks the current
    /// time. The label shows the remaining seconds truncated toward zero and never negative.
    /// </summary>
    private void OnTimerUpdate(object sender, EventArgs args)
    {
        startInitGameTime += Time.deltaTime;
        int timerTime = -(int)(startInitGameTime - finishInitGameTime);

        if (timerTime < 0)
        {
            timerTime = 0;
        }

        if (isTutorialActive)
        {
            if (TimerTutorial != null)
            {
                TimerTutorial.text = timerTime.ToString();
            }
        }
        else
        {
            if (Timer != null)
            {
                Timer.text = timerTime.ToString();
            }
        }

        // At the deadline the tick detaches itself. On a tournament last life it then loads the
        // lobby once.
        if (startInitGameTime >= finishInitGameTime)
        {
            StopTimer();
            if (exitAfterRespawn)
            {
                if (formManager != null)
                {
                    formManager.LoadLobby();
                }
                exitAfterRespawn = false;
            }
        }

        // Checked once per countdown. After the enable time the button becomes clickable only if
        // the player has at least the resurrect price in gems; either way `isRespawnEnabled` is
        // set, so a later gem gain does not enable it.
        if (startInitGameTime >= enableRespawnButtonTime && !isRespawnEnabled)
        {
            if (formManager != null && Respawn != null && RespawnAnimator != null && formManager.Gem >= currRespPrice)
            {
                RespawnAnimator.ResetTrigger("Disabled");
                RespawnAnimator.SetTrigger("Normal");
                Respawn.interactable = true;
            }

            isRespawnEnabled = true;
        }
    }

    /// <summary>
    /// Answer handler for the shop request made in `GetShopItems`. It unsubscribes itself, so each
    /// request is answered once. It fills the shop frames of the active layout and resizes the
    /// panel.
    /// </summary>
    public void AddFrames(List<ShopItem> items)
    {
        if (ItemsPanel != null && formManager != null)
        {
            if (networkManager != null)
            {
                networkManager.Form.OnRespawnShopItemsAnswer -= AddFrames;
            }

            // This local list is one of the shop frame lists, not the rating-frame field of the
            // same name.
            List<LocationShopItemFrame> frames = null;

            if (isTutorialActive)
            {
                frames = shopFramesTutorial;
            }
            else
            {
                frames = shopFrames;
            }

            int i = 0;
            string hideItemType = null;
			List<ShopItem> filteredItems = new List<ShopItem>();

            // In the tutorial, items of one type are dropped: "SecondAmmo" on the first counted
            // death and "Ammo" on the third. Other deaths keep the full list.
            if (isTutorialActive)
            {
                if (tutorialDeathCouner == FIRST_DEATH)
                {
                    hideItemType = "SecondAmmo";
                }
                if (tutorialDeathCouner == THIRD_DEATH)
                {
					hideItemType = "Ammo";
                }

				for (i = 0; i < items.Count; i++)
				{
					if (isTutorialActive && hideItemType == items[i].Type)
					{
						continue;
					}
					filteredItems.Add(items[i]);
				}
            }
			else
			{
				filteredItems = items;
			}

            for (i = 0; i < filteredItems.Count; i++)
            {
                // The premium discount applies to every item type except gold packs, diamond packs
                // and premium itself.
                float discount = 1;

                if (filteredItems[i].Type != "GoldPack" && filteredItems[i].Type != "DiamondPack" && filteredItems[i].Type != "Premium")
                {
                    discount = formManager.PremiumDiscount;
                }

                if (i < frames.Count)
                {
					frames[i].Data = filteredItems[i];
                    bool isAvailable = true;

                    // Affordability compares the price with the cached balance, discounted only
                    // for premium players. A gold price of 100 with discount 0.8 and 85 gold is
                    // affordable for premium (80 <= 85) but not otherwise.
                    if (filteredItems[i].GoldPrice > 0)
                    {
                        isAvailable = (formManager.IsPremium && (filteredItems[i].GoldPrice * discount <= tempPlayerGold)) || (!formManager.IsPremium && filteredItems[i].GoldPrice <= tempPlayerGold);
                    }
                    else if (filteredItems[i].DiamondPrice > 0)
                    {
                        isAvailable = (formManager.IsPremium && (filteredItems[i].DiamondPrice * discount <= tempPlayerDiamonds)) || (!formManager.IsPremium && filteredItems[i].DiamondPrice <= tempPlayerDiamonds);
                    }
                    else
                    {
                        isAvailable = true;
                    }

                    // The rank check can only turn an item off, and the weapon check then turns it
                    // back on, so the weapon check wins when both apply.
                    if (!frames[i].IsAvailableByRank())
                    {
                        isAvailable = false;
                    }

                    if (frames[i].IsWeaponAvailable())
                    {
                        isAvailable = true;
                    }

                    frames[i].Active = isAvailable;

					// Items marked unlimited are shown as free or unlimited even when they have a
					// price.
					if (filteredItems[i].GoldPrice > 0 && !filteredItems[i].IsUnlimited)
                    {
                        frames[i].SetGoldPrice();
                    }
					else if (filteredItems[i].DiamondPrice > 0 && !filteredItems[i].IsUnlimited)
                    {
                        frames[i].SetDiamondPrice();
                    }
                    else
                    {
                        frames[i].SetFreeOrUnlimited();
                    }

                    if(isTutorialActive)
                    {
                        if (ItemTogglesTutorial.Length > i)
                        {
                            frames[i].ToggleGroup = ItemTogglesTutorial[i];
                        }
                    }
                    else
                    {
                        if (ItemToggles.Length > i)
                        {
                            frames[i].ToggleGroup = ItemToggles[i];
                        }
                    }

                    frames[i].Enable();
                }
                else
                {
                    // New frames are parented to the active layout's panel and get buy and select
                    // handlers. Availability and price display follow the same rules as reused
                    // frames, but here a price counts when it differs from -1.
                    LocationShopItemFrame frame = new LocationShopItemFrame(formManager, localizationManager);

                    Transform parent = isTutorialActive ? ItemsPanelTutorial.Transform : ItemsPanel.Transform;

                    frame.SetItemFrame(parent);
					frame.Data = filteredItems[i];
                    bool isAvailable = true;

                    frame.OnInstanceBuy += OnBuyItem;
                    frame.ValueChange += OnTakeItem;

                    if (filteredItems[i].GoldPrice != -1)
                    {
                        isAvailable = (formManager.IsPremium && (filteredItems[i].GoldPrice * discount <= tempPlayerGold)) || (!formManager.IsPremium && filteredItems[i].GoldPrice <= tempPlayerGold);
                    }
                    else if (filteredItems[i].DiamondPrice != -1)
                    {
                        isAvailable = (formManager.IsPremium && (filteredItems[i].DiamondPrice * discount <= tempPlayerDiamonds)) || (!formManager.IsPremium && filteredItems[i].DiamondPrice <= tempPlayerDiamonds);
                    }
                    else
                    {
                        isAvailable = true;
                    }

                    if (!frame.IsAvailableByRank())
                    {
                        isAvailable = false;
                    }

                    if (frame.IsWeaponAvailable())
                    {
                        isAvailable = true;
                    }

                    frame.Active = isAvailable;

					if (filteredItems[i].GoldPrice != -1 && !filteredItems[i].IsUnlimited)
                    {
                        frame.SetGoldPrice();
                    }
					else if (filteredItems[i].DiamondPrice != -1 && !filteredItems[i].IsUnlimited)
                    {
                        frame.SetDiamondPrice();
                    }
                    else
                    {
                        frame.SetFreeOrUnlimited();
                    }

                    if (isTutorialActive)
                    {
                        if (ItemTogglesTutorial.Length > i)
                        {
                            frame.ToggleGroup = ItemTogglesTutorial[i];
                        }
                    }

                    if (ItemToggles.Length > i)
                    {
                        frame.ToggleGroup = ItemToggles[i];
                    }

                    frame.Enable();
                    frames.Add(frame);
                }
            }

            // disable extra frames
            for (int j = i; j < frames.Count; j++)
            {
                frames[j].Disable();
            }

            UpdatePanelSize();
            SelectDefaultGuiControl();
        }
    }

    /// <summary>
    /// Subscribes the answer handler for this purchase and sends the request. The answer handler
    /// removes the subscription.
    /// </summary>
    private void OnBuyItem(int id, bool isGold, bool isTutorial)
    {
        if (networkManager != null)
        {
            networkManager.Form.OnBuyItemAnswer += OnBuyItemAnswer;
            networkManager.Client.OnBuyItemRequest(id, isGold, true, isTutorial, false);
        }
    }

    /// <summary>
    /// Selecting an item only plays the click sound.
    /// </summary>
    private void OnTakeItem(int id, bool isAccessory, bool isWeapon)
    {
        if (formManager != null)
        {
            formManager.PlaySound("btn_click");
        }
    }

    /// <summary>
    /// Answers arriving after the form has closed are ignored. A successful purchase re-requests
    /// the shop so prices and availability are rebuilt.
    /// </summary>
    private void OnBuyItemAnswer(int errorCode, int itemId)
    {
        if (!IsOpen)
        {
            return;
        }

        if (networkManager != null)
        {
            networkManager.Form.OnBuyItemAnswer -= OnBuyItemAnswer;

            if (errorCode == 0)
            {
                GetShopItems();
            }
            else
            {
                // On failure the prices of the matching shop frame are passed to the error
                // handler. A positive gold price marks it as a gold purchase, and -1 is passed
                // when no frame matches.
                int p = -1;
                int g = -1;

                for (int i = 0; i < shopFrames.Count; i++)
                {
                    if (shopFrames[i].Data.ItemId == itemId)
                    {
                        p = shopFrames[i].Data.DiamondPrice;
                        g = shopFrames[i].Data.GoldPrice;
                    }
                }

                formManager.OnBuyError(errorCode, true, g > 0, g, p, true);
            }
        }
    }

    /// <summary>
    /// Sets the item panel's height to fit its active children: padding plus cell heights plus the
    /// gaps between them. With top and bottom padding of 10, a cell height of 80, spacing of 5 and
    /// 3 active items, that gives 20 + 240 + 10 = 270.
    /// </summary>
    public void UpdatePanelSize()
    {
        if (ItemsPanel == null || ItemsGrid == null)
            return;

        if (isTutorialActive && ItemsPanelTutorial == null || ItemsGridTutorial == null)
            return;

        int count = isTutorialActive ? ItemsPanelTutorial.Transform.childCount : ItemsPanel.Transform.childCount;
        int inactiveCount = 0;

        for (int i = 0; i < count; i++)
        {
            if (isTutorialActive)
            {
                if (!ItemsPanelTutorial.Transform.GetChild(i).gameObject.activeSelf)
                {
                    inactiveCount++;
                }
            }
            else
            {
                if (!ItemsPanel.Transform.GetChild(i).gameObject.activeSelf)
                {
                    inactiveCount++;
                }
            }
        }

        count -= inactiveCount;

        if (isTutorialActive)
        {
            float height =  ItemsGridTutorial.padding.top + ItemsGridTutorial.padding.bottom;
            height += ItemsGridTutorial.cellSize.y * count + ItemsGridTutorial.spacing.y * (count - 1);

            ItemsPanelTutorial.GetComponent<RectTransform>().sizeDelta = new Vector2(ItemsPanelTutorial.GetComponent<RectTransform>().sizeDelta.x, height);
        }
        else
        {
            float height = ItemsGrid.padding.top + ItemsGrid.padding.bottom;
            height += ItemsGrid.cellSize.y * count + ItemsGrid.spacing.y * (count - 1);
            ItemsPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(ItemsPanel.GetComponent<RectTransform>().sizeDelta.x, height);
        }
    }

    /// <summary>
    /// Requests the respawn shop list: the tutorial death category on tutorial deaths, -1
    /// otherwise. It subscribes `AddFrames`, which removes itself when the answer arrives.
    /// </summary>
    public void GetShopItems()
    {
        if (networkManager != null)
        {
            int category = -1;
            if (isTutorialActive)
            {
                if (tutorialDeathCouner == FIRST_DEATH)
                {
                    category = FIRST_DEATH;
                }
                if (tutorialDeathCouner == THIRD_DEATH)
                {
                    category = THIRD_DEATH;
                }
            }
            networkManager.Client.OnRespawnShopItemsRequest(category);
            networkManager.Form.OnRespawnShopItemsAnswer += AddFrames;
        }
    }

    private void ChangeMoney(int gold, int diamonds)
    {
        tempPlayerGold = gold;
        tempPlayerDiamonds = diamonds;
    }

    /// <summary>
    /// Writes the tutorial hint for the first or third counted death, wrapping the highlighted part
    /// in rich-text color tags, and reports the matching tutorial analytics event.
    /// </summary>
    private void SetTutorialMessage()
    {
        if (MessageTutorial != null)
        {
            if (tutorialDeathCouner == FIRST_DEATH)
            {
                MessageTutorial.text = string.Format(localizationManager.Translate("respawn_tutorial_1"), "<color=#ffff00ff>", "</color>");

                if(gameAnalytics != null)
                {
                    gameAnalytics.SendEvent("FirstDeathShop", new Dictionary<string, string> { { "eventStage", ((int)GameAnalyticsEvent.FirstDeathShop).ToString() }, { "eventGroup", "Tutorial" } });
                }
            }
            else if (tutorialDeathCouner == THIRD_DEATH)
            {
                MessageTutorial.text = string.Format(localizationManager.Translate("respawn_tutorial_2"), "<color=#ffff00ff>", "</color>");

                if (gameAnalytics != null)
                {
                    gameAnalytics.SendEvent("SecondDeathShop", new Dictionary<string, string> { { "eventStage", ((int)GameAnalyticsEvent.SecondDeathShop).ToString() }, { "eventGroup", "Tutorial" } });
                }
            }
        }
    }

    /// <summary>
    /// Counts a death only in the first game session once the tutorial has reached the
    /// respawn-button step.
    /// </summary>
    private void TutorialDeathCounter()
    {
        if (formManager != null && formManager.IsFirstGameSession() && config.Settings.TutorialStep >= Tutorial.TUTORIAL_RESPAWN_BUTTON_USED)
        {
            tutorialDeathCouner++;
        }
    }

    /// <summary>
    /// Turns the tutorial layout on only for the first or third counted death while the
    /// first-session and tutorial-step conditions still hold. When config or form manager is
    /// missing, the flag is left unchanged.
    /// </summary>
    private void CheckTutorialActive()
    {
        if (config != null && formManager != null)
        {
            if (tutorialDeathCouner == FIRST_DEATH || tutorialDeathCouner == THIRD_DEATH)
            {
				bool isFirstSession = formManager.IsFirstGameSession();
                if (isFirstSession && config.Settings.TutorialStep >= Tutorial.TUTORIAL_RESPAWN_BUTTON_USED)
                {
                    isTutorialActive = true;
                    return;
                }
            }

            isTutorialActive = false;
        }
    }

    /// <summary>
    /// Chooses the layout, starts the countdown tick, then opens the form.
    /// </summary>
    public override void Show()
    {
        CheckTutorialActive();

        if (isTutorialActive)
        {
            SetTutorialMessage();
            Respawn.gameObject.SetActive(false);
            leftPanel.gameObject.SetActive(false);
            leftPanelTutorial.gameObject.SetActive(true);
        }
        else
        {
            Respawn.gameObject.SetActive(true);
            leftPanel.gameObject.SetActive(true);
            leftPanelTutorial.gameObject.SetActive(false);
            CheckTournamentLife();
        }

        ResumeTimer();

        base.Show();

        if(formManager != null)
        {
            // The button always opens disabled. `OnTimerUpdate` enables it after
            // `ENABLE_RESPAWN_TIME` if the gems cover the price. Balances are refreshed here for
            // the shop affordability checks.
            if(Respawn != null && RespawnAnimator != null)
            {
                RespawnAnimator.ResetTrigger("Normal");
                RespawnAnimator.SetTrigger("Disabled");
                Respawn.interactable = false;
            
                tempPlayerDiamonds = formManager.Gem;
                tempPlayerGold = formManager.Gold;
            }
        }
    }

    public override void Hide()
    {
        base.Hide();
    }

    /// <summary>
    /// Removes the event subscriptions made in `Init` and `InitControls`, disposes the rating
    /// frames and drops control references before the base cleanup.
    /// </summary>
    public override void Dispose()
    {
        if(networkManager != null)
        {
            networkManager.Form.OnChangeStatistic -= new FormRpcListener.OnChangeStatisticHandler(OnChangeStatistic);
            networkManager.Form.OnDeath -= new FormRpcListener.OnDeathHandler(OnDeath);
            networkManager.Form.OnRessurect -= new FormRpcListener.OnRessurectHandler(OnRessurect);
            networkManager.Client.OnLocationFriendStatusChange -= new ClientRpcListener.LocationFriendStatusChangeHandler(FriendStatusChange);
        }

        if(formManager != null)
        {
            formManager.OnChangeMoney -= ChangeMoney;
        }

        for (int i = 0; i < frames.Count; i++)
        {
            frames[i].Dispose();
        }

        frames.Clear();

		rightPanel = null;
        leftPanel = null;
        leftPanelTutorial = null;
		Panel = null;
		ItemsPanel = null;
		Grid = null;
		ItemsGrid = null;
		ItemToggles = null;
        Timer = null;
		Killer = null;
		Respawn = null;
		RespPrice = null;
        RespawnAnimator = null;
		Avatar = null;
		Ammo = null;

        ItemsPanelTutorial = null;
        ItemsGridTutorial = null;
        ItemTogglesTutorial = null;

        TimerTutorial = null;
        KillerTutorial = null;
        AvatarTutorial = null;
        AmmoTutorial = null;
        MessageTutorial = null;

        playerData = null;
        config = null;
        
        base.Dispose();
    }
}
