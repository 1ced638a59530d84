/*
 * Drives the lobby screen where the player picks a game mode. It binds the mode buttons found
 * under the form's root, keeps a countdown for each mode, and turns clicks into group searches,
 * purchase prompts or message boxes. InitControls wires the buttons and subscribes to lobby
 * network events. The server's replies then come back through TournamentMenuInfoAnswer,
 * OnBuyItemAnswer, OnSignsReceived and the guild check callback, which update tournamentMenuInfo,
 * the StartGameButtons records and the sign frames. Show calls ResumeTimer on each record and asks
 * for tournament data again, Hide pauses the countdowns, and a countdown reaching zero can send a
 * fresh server request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal class SelectGameModeForm : PersonGuiForm
{
    /// <summary>
    /// Record for one mode: its button, labels, minimum rank and state, plus a countdown driven by
    /// the parent form's RootControl.OnUpdate. The countdown works on the Time.time scale:
    /// StartTimer sets a start and a finish, each update advances the start by Time.deltaTime, and
    /// the label shows their difference until the start catches up, when OnStopTimer fires.
    /// </summary>
    internal class GameModButton
    {
        private SelectGameModeForm form;
        public UnityEngine.UI.Button Button;
        public UnityEngine.UI.Text Message;
        public UnityEngine.UI.Text TimerText;
        public UnityEngine.UI.Text RatingText;
        /// <summary>
        /// Required rank copied from the server's game type info in ActivateButtons;
        /// OnGameModeClick refuses the mode when the player's rank is lower.
        /// </summary>
        public int MinRank;
        /// <summary>
        /// Chooses the label prefix in SetTournamentTimerText: PreStart gives the till-start text,
        /// Run the till-end text, and any other state no prefix. OnGuildWarsClick also reads it and
        /// accepts clicks only while it is Run.
        /// </summary>
        public TournamentState state;

        private bool isTimerStarted;
        private bool isTimerPaused;
        /// <summary>
        /// Advanced by Time.deltaTime on each update so it tracks Time.time; set to -1 on stop and
        /// pause, and reset to Time.time on resume.
        /// </summary>
        private float startInitGameTime;
        /// <summary>
        /// Time.time value at which the countdown ends; a pause keeps it, so time spent while the
        /// form is hidden still counts down.
        /// </summary>
        private float finishInitGameTime;
        /// <summary>
        /// Translated prefixes are cached on first use once localization has loaded; while a prefix
        /// is still empty the lookup is tried again on the next call.
        /// </summary>
        private string tillTornamentStartText = string.Empty;
        private string tillTornamentFinishText = string.Empty;

        public GameModButton(SelectGameModeForm form)
        {
            this.form = form;
        }

        /// <summary>
        /// Raised once when an update finds the countdown has run out, after StopTimer has already
        /// cleared the label and the update subscription.
        /// </summary>
        public event Action OnStopTimer;

        /// <summary>
        /// Ignores a zero or negative duration and a form without RootControl or formManager.
        /// Example: at Time.time 100 with timer 60 the finish is 160 and the label first shows
        /// Utils.getDateTime(60). A running countdown is stopped first. If the form is closed the
        /// countdown is paused at once, so it only ticks after Show resumes it.
        /// </summary>
        public void StartTimer(float timer)
        {
            if (form.RootControl == null || form.formManager == null || timer <= 0)
            {
                return;
            }

            if (isTimerStarted)
            {
                StopTimer();
            }

            if (TimerText != null)
            {
                // The label's TextControl is flagged unlocalizable before raw countdown text is
                // written into it.
                var textControl = TimerText.gameObject.GetComponent<TextControl>();

                if (textControl != null)
                {
                    textControl.Unlocalizable = true;
                }
            }

            // Removing before adding leaves exactly one OnTimerUpdate subscription, even when
            // StartTimer is called again.
            form.RootControl.OnUpdate -= OnTimerUpdate;
            form.RootControl.OnUpdate += OnTimerUpdate;
            startInitGameTime = Time.time;
            finishInitGameTime = startInitGameTime + timer;
            // Utils.getDateTime receives whole seconds; the cast drops the fraction of timer.
            SetTournamentTimerText(Utils.getDateTime((int)timer));
            isTimerStarted = true;

            if (!form.IsOpen)
            {
                PauseTimer();
            }
        }

        /// <summary>
        /// Remaining seconds are truncated toward zero, so 2.7 s left shows as 2. Once the
        /// accumulated start reaches the finish, StopTimer runs before OnStopTimer, so listeners
        /// find the label cleared and no update subscription left.
        /// </summary>
        private void OnTimerUpdate(object sender, EventArgs args)
        {
            startInitGameTime += Time.deltaTime;
            int timer = (int)(finishInitGameTime - startInitGameTime);

            SetTournamentTimerText(Utils.getDateTime(timer));

            if (startInitGameTime >= finishInitGameTime)
            {
                StopTimer();

                if (OnStopTimer != null)
                {
                    OnStopTimer();
                }
            }
        }

        /// <summary>
        /// Removes the update subscription, clears the running flag, marks both times with -1 and
        /// empties the label; it does nothing without RootControl.
        /// </summary>
        public void StopTimer()
        {
            if (form.RootControl != null)
            {
                form.RootControl.OnUpdate -= OnTimerUpdate;
                isTimerStarted = false;
                startInitGameTime = -1f;
                finishInitGameTime = -1f;

                SetTournamentTimerText(string.Empty);
            }
        }

        /// <summary>
        /// Only a started countdown can be paused. Unsubscribing stops the per-frame updates, while
        /// finishInitGameTime is kept so ResumeTimer can work out what is left.
        /// </summary>
        public void PauseTimer()
        {
            if (form.RootControl != null && isTimerStarted)
            {
                form.RootControl.OnUpdate -= OnTimerUpdate;
                startInitGameTime = -1f;
                isTimerPaused = true;
            }
        }

        /// <summary>
        /// Acts only after PauseTimer. Setting the start to the current Time.time and keeping the
        /// old finish makes hidden time count: a countdown started at 100 for 60 s, paused at 120
        /// and resumed at 150 shows 10 s.
        /// </summary>
        public void ResumeTimer()
        {
            if (form.RootControl == null || form.formManager == null || !isTimerPaused)
            {
                return;
            }

            form.RootControl.OnUpdate += OnTimerUpdate;
            startInitGameTime = Time.time;
            float timer = finishInitGameTime - startInitGameTime;

            SetTournamentTimerText(Utils.getDateTime((int)timer));
            isTimerPaused = false;
        }

        /// <summary>
        /// Writes "prefix time" to TimerText, or clears it when text is null or empty. Before
        /// localization has loaded the prefixes stay empty, so the label then starts with a space
        /// followed by the time.
        /// </summary>
        private void SetTournamentTimerText(string text)
        {
            if (form.localizationManager != null && form.localizationManager.MessageTemplatesStorage.InitLocalization)
            {
                if (string.IsNullOrEmpty(tillTornamentStartText))
                {
                    tillTornamentStartText = form.localizationManager.Translate("lobby_tournament_timer_till_start");
                }

                if (string.IsNullOrEmpty(tillTornamentFinishText))
                {
                    tillTornamentFinishText = form.localizationManager.Translate("lobby_tournament_timer_till_end");
                }
            }

            string message = string.Empty;

            switch (state)
            {
                case TournamentState.PreStart:
                message = tillTornamentStartText;
                break;

                case TournamentState.Run:
                message = tillTornamentFinishText;
                break;
            }

            if (TimerText != null)
            {
                if (string.IsNullOrEmpty(text))
                {
                    TimerText.text = string.Empty;
                }
                else
                {
                    TimerText.text = string.Format("{0} {1}", message, text);
                }
            }
        }
    }

    /// <summary>
    /// Packed colour passed to Utils.HexToColor to tint the tournament timer label while the
    /// tournament state is Run.
    /// </summary>
    public const uint PRICE_COLOR_GOLD = 0xffffad00u;
    public const uint PRICE_COLOR_EMERALD = 0xff35f9b4u;

    /// <summary>
    /// Keyed by the integer value of GameType, since ActivateButtons and OnGameModeClick cast the
    /// enum to look records up. Key 5 is the tournament record and key 3 the guild wars record;
    /// ActivateTournament and OnGuildWarsClick index them directly. The whole dictionary is
    /// replaced at the end of InitControls.
    /// </summary>
    private Dictionary<int, GameModButton> StartGameButtons = new Dictionary<int, GameModButton>();
    private Button CampaignButton;
    private Button DailyQuestButton;
    private Button GuildWarsButton;
    private Button SurvivalButton;
    private Button TeammodeButton;
    private Button DeathmatchButton;
    private Button DuelButton;
    private Button TournamentButton;
    private GuiControl DailyQuestButtonGui;
    private Button FriendsButton;

    private GuiControl Panel;
    private GridLayoutGroup Grid;
    private GuiControl buttonsPanel;
    private GridLayoutGroup buttonsPanelGrid;

    private Text tournamentMessage;
    private Text tournamentTimerText;
    private Text dailyProgressText;
    private Text inviteFriendText;

    private Button leftArrow;
    private Button rightArrow;

    /// <summary>
    /// Sign frames currently shown; OnSignsReceived rebuilds this list so it matches the latest
    /// list from the server.
    /// </summary>
    private List<BaseSignFrame> signFrames = new List<BaseSignFrame>();
    /// <summary>
    /// Scratch list used inside OnSignsReceived to hold the frames to keep, which
    /// DestroyAllSignFrames skips when disposing.
    /// </summary>
    private List<BaseSignFrame> remaining = new List<BaseSignFrame>();

    private GuiControl inviteFriendsSignGui;
    private GuiControl dailyQuestSignGui;
    private GuiControl acceptFriendsSignGui;

    private GameAnalytics gameAnalytics;

    // Контейнеры для миниатюрных птичек.
    private GuiControl birdDeathMatchContainer;
    private GuiControl birdDuelContainer;
    private GuiControl birdTeamModeContainer;
    private GuiControl birdTournamentContainer;
    private GuiControl birdSurvivalContainer;
    private GuiControl birdGuildWarsContainer;

    // Контейнер для кнопок в режиме прокрутки.
    private GuiControl buttonsContainer;

    private GuiControl FriendsButtonGui;

    /// <summary>
    /// Last tournament data from the server, built in ActivateTournament. The click handler, the
    /// purchase confirmation and the buy answer all read it, and its IsBuyRequested flag stops a
    /// second buy request.
    /// </summary>
    private TournamentMenuInfo tournamentMenuInfo;

    private DailyQuestMedalFrame dailyMedalFrame;

    /// <summary>
    /// Set when the server's list of enabled game types marks the tournament as disabled; while it
    /// is true, ActivateTournament ignores every tournament answer, so the button stays hidden.
    /// </summary>
    private bool tournamentForceDisable;

    /// <summary>
    /// True between sending the guild mode check and getting its answer, so repeated clicks send no
    /// extra request.
    /// </summary>
    private bool waitCheckButtonAnswer;

    /// <summary>
    /// Scroll items served by GetFrame and GetFramesCount and filled in ActivateButtons.
    /// </summary>
    private List<GuiElement> elements = new List<GuiElement>();

    private ScrollRect scroller;


    public SelectGameModeForm(FormManager formManager, EntityManager entityManager, NetworkManager networkManager,
        AppConfig config, Profiler profiler, GameAnalytics gameAnalytics, PlayerPersistentData playerData)
        : base(formManager, networkManager, entityManager, config, profiler, playerData)
    {
        this.gameAnalytics = gameAnalytics;
    }

    /// <summary>
    /// The deathmatch button is the default control, so InitControls must have found it before this
    /// is called.
    /// </summary>
    protected override GameObject GetDefaultGuiControl()
    {
        return DeathmatchButton.gameObject;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.SelectGameMode; }
    }

    public override string PrefabName
    {
        get { return "SelectGameModeForm"; }
    }

    /// <summary>
    /// Controls are bound only when the base class produced both Root and RootControl; otherwise
    /// every control field stays null.
    /// </summary>
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
        {
            return;
        }

        InitControls();
    }

    /// <summary>
    /// Looks up each named child under RootControl and hooks up its click handler. A GameModButton
    /// record is created for every mode even when its object is missing, and then its fields stay
    /// null. The tournament button starts hidden until ActivateTournament decides. The method ends
    /// by subscribing to lobby events and the per-frame update and by attaching a ScrollHelper.
    /// </summary>
    public void InitControls()
    {
        var campaignButton = RootControl.Find("CampaignButton");

        if (campaignButton != null)
        {
            CampaignButton = campaignButton.GetComponent<Button>();
        }

        DailyQuestButtonGui = RootControl.Find("DailyQuestButton");

        if (DailyQuestButtonGui != null)
        {
            var dailyQuestBody = DailyQuestButtonGui.Find("Body");

            if (dailyQuestBody != null)
            {
                dailyQuestSignGui = DailyQuestButtonGui.Find("Sign");
                DailyQuestButton = dailyQuestBody.GetComponent<Button>();

                if (DailyQuestButton != null)
                {
                    // Clicking clears the daily quest sign on the server and locally before it
                    // opens the daily quest form.
                    DailyQuestButton.onClick.AddListener(() =>
                    {
                        DestroySign(SignedButtonType.DailyQuest);
                        FormOpenButtonClick(FormType.DailyQuestForm);
                    });
                }

                var progressText = dailyQuestBody.Find("ProgressText");

                if (progressText != null)
                {
                    dailyProgressText = progressText.GetComponent<Text>();
                }
            }
        }

        var guildWarsButtonDef = new GameModButton(this);
        var guildWars = RootControl.Find("GuildWarsButton");

        if (guildWars != null)
        {
            GuildWarsButton = guildWars.GetComponent<Button>();

            if (GuildWarsButton != null)
            {
                GuildWarsButton.onClick.AddListener(OnGuildWarsClick);
            }

            guildWarsButtonDef.Button = GuildWarsButton;

            Text message = guildWars.Find("Message").GetComponent<Text>();
            guildWarsButtonDef.Message = message;

            Text timerText = guildWars.Find("Timer").GetComponent<Text>();
            guildWarsButtonDef.TimerText = timerText;

            Text ratingText = guildWars.Find("RatingText").GetComponent<Text>();
            guildWarsButtonDef.RatingText = ratingText;

            // When the guild wars countdown ends, the enabled game types are requested again from
            // the lobby.
            guildWarsButtonDef.OnStopTimer += GetEnabledGameTypesRequest;
            birdGuildWarsContainer = guildWars.Find("BirdContainer");
        }

        var survivalButtonDef = new GameModButton(this);
        var survivalButton = RootControl.Find("SurvivalButton");

        if (survivalButton != null)
        {
            SurvivalButton = survivalButton.GetComponent<Button>();

            if (SurvivalButton != null)
            {
                SurvivalButton.onClick.AddListener(() => OnGameModeClick(GameType.Survival));
            }

            survivalButtonDef.Button = SurvivalButton;

            Text ratingText = survivalButton.Find("RatingText").GetComponent<Text>();
            survivalButtonDef.RatingText = ratingText;
            birdSurvivalContainer = survivalButton.Find("BirdContainer");
        }

        var teammodeButtonDef = new GameModButton(this);
        var teammodeButton = RootControl.Find("TeammodeButton");

        if (teammodeButton != null)
        {
            TeammodeButton = teammodeButton.GetComponent<Button>();

            if (TeammodeButton != null)
            {
                TeammodeButton.onClick.AddListener(() => OnGameModeClick(GameType.TeamMode));
            }

            teammodeButtonDef.Button = TeammodeButton;

            Text ratingText = teammodeButton.Find("RatingText").GetComponent<Text>();
            teammodeButtonDef.RatingText = ratingText;
            birdTeamModeContainer = teammodeButton.Find("BirdContainer");
        }

        var deathmatchButtonDef = new GameModButton(this);
        var deathmatchButton = RootControl.Find("DeathmatchButton");

        if (deathmatchButton != null)
        {
            DeathmatchButton = deathmatchButton.GetComponent<Button>();

            if (DeathmatchButton != null)
            {
                DeathmatchButton.onClick.AddListener(() => OnGameModeClick(GameType.Deathmatch));
            }

            deathmatchButtonDef.Button = DeathmatchButton;

            Text ratingText = deathmatchButton.Find("RatingText").GetComponent<Text>();
            deathmatchButtonDef.RatingText = ratingText;
            birdDeathMatchContainer = deathmatchButton.Find("BirdContainer");
        }

        var duelButtonDef = new GameModButton(this);
        var duelButton = RootControl.Find("DuelButton");

        if (duelButton != null)
        {
            DuelButton = duelButton.GetComponent<Button>();

            if (DuelButton != null)
            {
                DuelButton.onClick.AddListener(() => OnGameModeClick(GameType.DuelMode));
            }

            duelButtonDef.Button = DuelButton;

            Text ratingText = duelButton.Find("RatingText").GetComponent<Text>();
            duelButtonDef.RatingText = ratingText;
            birdDuelContainer = duelButton.Find("BirdContainer");
        }

        var tournamentButtonDef = new GameModButton(this);
        var tounamentButton = RootControl.Find("TournamentButton");

        if (tounamentButton != null)
        {
            TournamentButton = tounamentButton.GetComponent<Button>();

            if (TournamentButton != null)
            {
                TournamentButton.onClick.AddListener(OnTournamentButtonClick);
            }

            // When the tournament countdown ends, fresh tournament menu info is requested; its
            // answer goes through ActivateTournament, which can start the countdown again.
            tournamentButtonDef.OnStopTimer += GetTournamentMenuInfoRequest;

            tournamentButtonDef.Button = TournamentButton;

            tournamentMessage = tounamentButton.Find("Message").GetComponent<Text>();
            tournamentButtonDef.Message = tournamentMessage;

            tournamentTimerText = tounamentButton.Find("Timer").GetComponent<Text>();
            tournamentButtonDef.TimerText = tournamentTimerText;

            Text ratingText = tounamentButton.Find("RatingText").GetComponent<Text>();
            tournamentButtonDef.RatingText = ratingText;
            birdTournamentContainer = tounamentButton.Find("BirdContainer");

            // Hidden until a tournament answer with state PreStart or Run arrives.
            TournamentButton.gameObject.SetActive(false);
        }

        FriendsButtonGui = RootControl.Find("FriendButton");

        if (FriendsButtonGui != null)
        {
            var friendsButtonBody = FriendsButtonGui.Find("Body");

            if (friendsButtonBody != null)
            {
                inviteFriendsSignGui = FriendsButtonGui.Find("Sign");
                FriendsButton = friendsButtonBody.GetComponent<Button>();

                if (FriendsButton != null)
                {
                    FriendsButton.onClick.AddListener(() => { FormOpenButtonClick(FormType.ShareWithFriends); });
                }

                var textFriends = friendsButtonBody.Find("Text");

                if (textFriends != null)
                {
                    inviteFriendText = textFriends.GetComponent<Text>();
                }
            }
        }

        buttonsContainer = RootControl.Find("ButtonsContainer");

        var right = RootControl.Find("Right");

        if (right != null)
        {
            Panel = right.Find("Panel");

            if (Panel != null)
            {
                Grid = Panel.GetComponent<GridLayoutGroup>();
            }
        }

        var left = RootControl.Find("Left");

        if (left != null)
        {
            buttonsPanel = left.Find("Panel");

            if (buttonsPanel != null)
            {
                buttonsPanelGrid = buttonsPanel.GetComponent<GridLayoutGroup>();
            }

            GuiControl scrollView = left.Find("ScrollView");
            if (scrollView != null)
            {
                scroller = scrollView.GetComponent<ScrollRect>();
            }
        }

        var left_arrow = RootControl.Find("LeftArrow");

        if (left_arrow != null)
        {
            leftArrow = left_arrow.GetComponent<Button>();

            if (leftArrow != null)
            {
                // Each arrow first switches the selected person and then asks for tournament info
                // again; the listeners run in the order they were added.
                leftArrow.onClick.AddListener(MoveToPrevPerson);
                leftArrow.onClick.AddListener(GetTournamentMenuInfoRequest);
            }
        }

        var right_arrow = RootControl.Find("RightArrow");

        if (right_arrow != null)
        {
            rightArrow = right_arrow.GetComponent<Button>();

            if (rightArrow != null)
            {
                rightArrow.onClick.AddListener(MoveToNextPerson);
                rightArrow.onClick.AddListener(GetTournamentMenuInfoRequest);
            }
        }

        var perfilPersonFrame = RootControl.Find("PersonFrame");

        if (perfilPersonFrame != null)
        {
            personFrame = new PersonFrame(perfilPersonFrame, entityManager, localizationManager,
                playerData, formManager, RootControl.Find("VagonPanel"));
        }

        // These two handlers are removed again in Dispose.
        networkManager.Lobby.OnTournamentMenuInfoAnswer += TournamentMenuInfoAnswer;
        networkManager.Lobby.OnBuyItemAnswer += OnBuyItemAnswer;

        CreateDailyMedalFrame();

        RootControl.OnUpdate += Update;

        networkManager.Lobby.OnSignsInfo += OnSignsReceived;

        // Keys are GameType integer values. The records were built above, so a mode whose object
        // was not found still has an entry, with a null Button.
        StartGameButtons = new Dictionary<int, GameModButton> {
            { 1, deathmatchButtonDef },
            { 2, teammodeButtonDef },
            { 5, tournamentButtonDef },
            { 6, duelButtonDef },
            { 7, survivalButtonDef },
            { 3, guildWarsButtonDef }
        };

        // Attaches scrolling to the root, using the area from the ScrollRect property and the
        // ScrollView found under Left.
        ScrollHelper sh = Root.AddComponent<ScrollHelper>();
        sh.Initialize(this, ScrollRect, false, scroller, false);
    }

    /// <summary>
    /// Rebuilds signFrames to match the server's list. Entries with SignType.None, and types
    /// without a mapped control, are skipped. A frame already shown for the same control and type
    /// is reused, a new one is created otherwise, and every other frame is disposed. Example: if a
    /// frame is shown and the server now sends None for it, it never enters remaining, so
    /// DestroyAllSignFrames disposes it.
    /// </summary>
    private void OnSignsReceived(Dictionary<SignedButtonType, SignType> signs)
    {
        remaining.Clear();

        foreach (KeyValuePair<SignedButtonType, SignType> pair in signs)
        {
            if (pair.Value == SignType.None)
            {
                continue;
            }

            GuiControl buttonGui = GetGuiByType(pair.Key);

            if (buttonGui != null)
            {
                var sign = Utils.FindSign(signFrames, buttonGui, pair.Value);

                if (sign == null)
                {
                    sign = Utils.CreateSign(signFrames, buttonGui, pair.Value, formManager);
                }

                remaining.Add(sign);
            }
        }

        // This runs while remaining is filled, so only frames missing from the new list are
        // disposed; the kept frames are then put back.
        DestroyAllSignFrames();

        signFrames.AddRange(remaining);
        remaining.Clear();
    }

    /// <summary>
    /// Only the daily quest button has a sign control; every other type gives null, and callers
    /// then skip it.
    /// </summary>
    private GuiControl GetGuiByType(SignedButtonType type)
    {
        switch (type)
        {
            case SignedButtonType.DailyQuest:
                return dailyQuestSignGui;
            default:
                return null;
        }
    }

    /// <summary>
    /// Tells the server to clear the sign, then removes the local frame; nothing happens for a type
    /// without a sign control.
    /// </summary>
    private void DestroySign(SignedButtonType type)
    {
        GuiControl sign = GetGuiByType(type);

        if (sign != null)
        {
            if (networkManager != null)
            {
                LobbyRpcListener lobby = networkManager.Lobby;

                if (lobby != null)
                {
                    lobby.SendClearSign(type);
                }
            }

            Utils.DestroySign(signFrames, sign, false);
        }
    }

    /// <summary>
    /// Disposes each frame that is not in remaining, then empties the list. Outside OnSignsReceived
    /// remaining is empty, so every frame is disposed, which Dispose relies on.
    /// </summary>
    private void DestroyAllSignFrames()
    {
        for (int i = 0; i < signFrames.Count; i++)
        {
            BaseSignFrame sign = signFrames[i];

            if (sign == null)
            {
                continue;
            }

            if (remaining.Contains(sign))
            {
                continue;
            }

            sign.Dispose();
        }

        signFrames.Clear();
    }

    public void PlayButtonClick()
    {
        if (formManager != null)
        {
            formManager.LoadLocation("zone01");
        }
    }

    /// <summary>
    /// Stores the answer and shows the tournament button only for PreStart or Run, then recomputes
    /// the panel height because the number of active children may have changed. A shown button's
    /// timer gets the gold colour while the tournament runs and white before it starts, and its
    /// countdown is started with the server's timer when that value is positive.
    /// </summary>
    private void ActivateTournament(TournamentState state, bool isBuy, float timer, int itemId, int emeraldPrice,
        int goldPrice, int minRank, int errorCode)
    {
        if (tournamentForceDisable)
        {
            return;
        }

        // Only these two states show the button; any other state hides it and starts no countdown.
        bool isActive = state == TournamentState.PreStart || state == TournamentState.Run;

        tournamentMenuInfo = new TournamentMenuInfo(itemId, emeraldPrice, goldPrice, minRank, isBuy, state, errorCode);
        StartGameButtons[5].state = state;
        TournamentButton.gameObject.SetActive(isActive);
        UpdatePanelSize();

        if (isActive)
        {
            if (tournamentTimerText != null)
            {
                if (state == TournamentState.Run)
                {
                    tournamentTimerText.color = Utils.HexToColor(PRICE_COLOR_GOLD);
                }
                else
                {
                    tournamentTimerText.color = Color.white;
                }
            }

            StartGameButtons[5].StartTimer(timer);
        }
    }

    /// <summary>
    /// Sizes the left panel as if each active child takes its own grid row. Example: padding of 10
    /// and 10, cell height 100, spacing 20 and four active children give 20 + 400 + 60 = 480. With
    /// no active child the spacing term turns negative, giving the padding minus one spacing. Only
    /// the height changes; the width is kept.
    /// </summary>
    private void UpdatePanelSize()
    {
        if (buttonsPanel == null || buttonsPanelGrid == null)
        {
            return;
        }

        int itemsCount = buttonsPanel.Transform.childCount;
        int inactiveCount = 0;

        for (int i = 0; i < itemsCount; i++)
        {
            if (!buttonsPanel.Transform.GetChild(i).gameObject.activeSelf)
            {
                inactiveCount++;
            }
        }

        itemsCount = itemsCount - inactiveCount;

        float height = buttonsPanelGrid.padding.top + buttonsPanelGrid.padding.bottom;

        height += (buttonsPanelGrid.cellSize.y * itemsCount) + (buttonsPanelGrid.spacing.y * (itemsCount - 1));

        buttonsPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(
            buttonsPanel.GetComponent<RectTransform>().sizeDelta.x, height);
    }

    /// <summary>
    /// The checks run in order. PreStart opens the tournament info form whatever the error code.
    /// Otherwise error 0 either asks the player to pay or, once bought, starts a tournament group
    /// search. Error codes 127, 128, 129 and 126 each show a message under their own localization
    /// key, and 126 fills in the title of MinRank. Any other code does nothing.
    /// </summary>
    private void OnTournamentButtonClick()
    {
        if (tournamentMenuInfo.State == TournamentState.PreStart)
        {
            FormOpenButtonClick(FormType.TournamentInfoForm);
        }
        else if (tournamentMenuInfo.ErrorCode == 0)
        {
            if (tournamentMenuInfo.IsBuyReady == false)
            {
                // The price shown matches the currency of the purchase, because MessageBoxAccept
                // sends the same IsGold flag.
                int price = tournamentMenuInfo.IsGold
                    ? tournamentMenuInfo.GoldPrice
                    : tournamentMenuInfo.EmeraldPrice;

                ShowConfirmMessageBox(price, tournamentMenuInfo.IsGold);
            }
            else
            {
                if (formManager != null)
                {
                    formManager.SearchForGroup(GameType.Tournament, true, true);
                }
            }
        }
        else if (tournamentMenuInfo.ErrorCode == 127)
        {
            string text = localizationManager.Translate("lobby_tournament_error_premium");

            if (formManager != null)
            {
                formManager.ShowMessageBox(MessageBoxType.TournamentMessageContinue, "lobby_continue", null,
                    "lobby_tournament_title", text, null, null, false);
            }
        }
        else if (tournamentMenuInfo.ErrorCode == 128)
        {
            string text = localizationManager.Translate("lobby_tournament_error_life");

            if (formManager != null)
            {
                formManager.ShowMessageBox(MessageBoxType.TournamentMessageContinue, "lobby_continue", null,
                    "lobby_tournament_title", text, null, null, false);
            }
        }
        else if (tournamentMenuInfo.ErrorCode == 129)
        {
            string text = localizationManager.Translate("lobby_tournament_error_complete");

            if (formManager != null)
            {
                formManager.ShowMessageBox(MessageBoxType.TournamentMessageContinue, "lobby_continue", null,
                    "lobby_tournament_title", text, null, null, false);
            }
        }
        else if (tournamentMenuInfo.ErrorCode == 126)
        {
            if (formManager != null)
            {
                string text = localizationManager.Translate("lobby_tournament_error_rank");
                string rankTitle = localizationManager.MessageTemplatesStorage.getRankTitle((uint)tournamentMenuInfo.MinRank);
                string message = string.Format(text, rankTitle);

                formManager.ShowMessageBox(MessageBoxType.TournamentMessageContinue, "lobby_continue", null,
                    "lobby_tournament_title", message, null, null, false);
            }
        }
    }

    /// <summary>
    /// Only sends the request; the answer arrives through TournamentMenuInfoAnswer.
    /// </summary>
    public void GetTournamentMenuInfoRequest()
    {
        if (networkManager != null)
        {
            networkManager.Lobby.OnTournamentMenuInfoRequest();
        }
    }

    public void GetEnabledGameTypesRequest()
    {
        if (networkManager != null)
        {
            networkManager.Lobby.OnEnabledGameTypesRequest();
        }
    }

    private void TournamentMenuInfoAnswer(TournamentState state, bool isBuy, float timer, int itemId, int emeraldPrice,
        int goldPrice,
        int duration, int lifeLimit, bool isPremium, int minRank, int errorCode)
    {
        ActivateTournament(state, isBuy, timer, itemId, emeraldPrice, goldPrice, minRank, errorCode);
    }

    /// <summary>
    /// Acts only on answers for the item in the current tournament info. Success starts the
    /// tournament group search at once. An error plays a sound, reports the error through
    /// OnBuyError with both prices, and resets IsBuyRequested so the player can try again.
    /// </summary>
    private void OnBuyItemAnswer(int errorCode, int itemId)
    {
        if (tournamentMenuInfo == null)
        {
            return;
        }

        if (tournamentMenuInfo.ItemId != itemId)
        {
            return;
        }

        if (networkManager != null)
        {
            if (errorCode == 0)
            {
                if (formManager != null)
                {
                    formManager.SearchForGroup(GameType.Tournament, true, true);
                }
            }
            else
            {
                if (formManager != null)
                {
                    formManager.PlaySound("wrong_click");
                }

                formManager.OnBuyError(errorCode, false, tournamentMenuInfo.IsGold, tournamentMenuInfo.GoldPrice, tournamentMenuInfo.EmeraldPrice, false);
                tournamentMenuInfo.IsBuyRequested = false;
            }
        }
    }

    /// <summary>
    /// The translated question is formatted with the price as {0}. Accepting calls
    /// MessageBoxAccept; this method passes no cancel handler.
    /// </summary>
    private void ShowConfirmMessageBox(int price, bool isGold)
    {
        string text = string.Empty;

        if (isGold)
        {
            text = localizationManager.Translate("lobby_tournament_question_gold");
        }
        else
        {
            text = localizationManager.Translate("lobby_tournament_question_emerald");
        }

        string message = string.Format(text, price);

        if (formManager != null)
        {
            formManager.ShowMessageBox(MessageBoxType.TournamentMessage, "lobby_continue", "lobby_mbox_button_cancel", "lobby_tournament_title",
                message, MessageBoxAccept, null, false);
        }
    }

    /// <summary>
    /// IsBuyRequested blocks a second request until OnBuyItemAnswer reports an error and resets it;
    /// after a success it stays set.
    /// </summary>
    private void MessageBoxAccept()
    {
        if (networkManager != null && networkManager.Lobby != null)
        {
            if (!tournamentMenuInfo.IsBuyRequested)
            {
                networkManager.Lobby.OnBuyItemRequest(tournamentMenuInfo.ItemId, tournamentMenuInfo.IsGold);
                tournamentMenuInfo.IsBuyRequested = true;
            }
        }
    }

    /// <summary>
    /// Removes click listeners and lobby handlers, disposes the sign frames and drops control
    /// references before base.Dispose. tournamentForceDisable is reset together with the other
    /// state.
    /// </summary>
    public override void Dispose()
    {
        if (CampaignButton != null && CampaignButton.onClick != null)
        {
            CampaignButton.onClick.RemoveAllListeners();
        }

        if (DailyQuestButton != null && DailyQuestButton.onClick != null)
        {
            DailyQuestButton.onClick.RemoveAllListeners();
        }

        if (TeammodeButton != null && TeammodeButton.onClick != null)
        {
            TeammodeButton.onClick.RemoveAllListeners();
        }

        if (DeathmatchButton != null && DeathmatchButton.onClick != null)
        {
            DeathmatchButton.onClick.RemoveAllListeners();
        }

        if (TournamentButton != null && TournamentButton.onClick != null)
        {
            TournamentButton.onClick.RemoveAllListeners();
        }

        if (FriendsButton != null && FriendsButton.onClick != null)
        {
            FriendsButton.onClick.RemoveAllListeners();
        }

        if (RootControl != null)
        {
            RootControl.OnUpdate -= Update;
        }

        if (networkManager != null)
        {
            if (networkManager.Lobby)
            {
                networkManager.Lobby.OnTournamentMenuInfoAnswer -= TournamentMenuInfoAnswer;
                networkManager.Lobby.OnBuyItemAnswer -= OnBuyItemAnswer;
            }
        }

        tournamentForceDisable = false;
        DestroyAllSignFrames();
        CampaignButton = null;
        DailyQuestButton = null;
        GuildWarsButton = null;
        SurvivalButton = null;
        TeammodeButton = null;
        DeathmatchButton = null;
        DuelButton = null;
        TournamentButton = null;
        FriendsButton = null;
        inviteFriendsSignGui = null;
        acceptFriendsSignGui = null;
        tournamentMessage = null;
        tournamentTimerText = null;
        tournamentMenuInfo = null;
        buttonsPanel = null;
        buttonsPanelGrid = null;
        birdDeathMatchContainer = null;
        birdDuelContainer = null;
        birdTeamModeContainer = null;
        birdTournamentContainer = null;
        birdSurvivalContainer = null;
        birdGuildWarsContainer = null;
        buttonsContainer = null;
        DailyQuestButtonGui = null;
        StartGameButtons.Clear();

        base.Dispose();
    }

    /// <summary>
    /// Runs every frame through RootControl.OnUpdate, which InitControls subscribed, to call
    /// SwipePerson.
    /// </summary>
    private void Update(object sender, EventArgs e)
    {
        SwipePerson();
    }

    /// <summary>
    /// The medal frame exists only when MedalFrameHolder is found; SetDailyMedalCount then fills it
    /// on each Show.
    /// </summary>
    private void CreateDailyMedalFrame()
    {
        GuiControl medalFrame = RootControl.Find("MedalFrameHolder");

        if (medalFrame != null)
        {
            dailyMedalFrame = new DailyQuestMedalFrame(formManager, localizationManager, config);
            dailyMedalFrame.SetItemFrame(medalFrame.transform);
            dailyMedalFrame.Enable();
        }
    }

    private void SetDailyMedalCount()
    {
        if (dailyMedalFrame != null && playerData != null)
        {
            dailyMedalFrame.SetData(
                playerData.DailyQuestGoldMedal,
                playerData.DailyQuestSilverMedal,
                playerData.DailyQuestBronzeMedal);
        }
    }

    /// <summary>
    /// Sets the invite text with the friend bonus. It asks the server for signs only while
    /// formManager.SignsUpdated is false, then sets that flag so later shows skip the request. It
    /// also loads birds for ids 1, 14, 2, 17 and 18 and refreshes the medal counts. Paused
    /// countdowns are resumed before new tournament info is requested, so the answer can later
    /// restart the tournament timer.
    /// </summary>
    public override void Show()
    {
        if (inviteFriendText != null && localizationManager != null)
        {
            // Rich text puts the bonus gold after a plus sign at size 80 in a fixed colour; for
            // example a bonus of 50 appends +50.
            inviteFriendText.text = string.Format("{0} <size=80><color=#ffad00ff>+{1}</color></size>",
                localizationManager.Translate("lobby_invite_friends"), formManager.SocialFriendBonusGold);
        }

        base.Show();

        personId = playerData.PersonId;

        if (formManager != null)
        {
            if (!formManager.SignsUpdated)
            {
                if (networkManager != null)
                {
                    LobbyRpcListener lorpc = networkManager.Lobby;

                    if (lorpc != null)
                    {
                        lorpc.GetSigns();
                        formManager.SignsUpdated = true;
                    }
                }
            }
        }

        if (formManager != null)
        {
            formManager.BirdLoad("bird02", 1);
            formManager.BirdLoad("bird02", 14);
            formManager.BirdLoad("bird_duble", 2);
            formManager.BirdLoad("bird02", 17);
            formManager.BirdLoad("bird_duble", 18);
        }

        SetDailyMedalCount();

        foreach (var buttonDef in StartGameButtons.Values)
        {
            buttonDef.ResumeTimer();
        }

        GetTournamentMenuInfoRequest();
    }

    /// <summary>
    /// Destroys the same five birds Show loaded and pauses every countdown so none ticks while the
    /// form is hidden; ResumeTimer in Show then counts the time that passed.
    /// </summary>
    public override void Hide()
    {
        if (formManager != null)
        {
            formManager.DestroyBird(1);
            formManager.DestroyBird(14);
            formManager.DestroyBird(2);
            formManager.DestroyBird(17);
            formManager.DestroyBird(18);
        }

        foreach (var buttonDef in StartGameButtons.Values)
        {
            buttonDef.PauseTimer();
        }

        base.Hide();
    }

    /// <summary>
    /// Maps bird ids to the containers found in InitControls: 1 to deathmatch, 14 to duel, 2 to
    /// team mode, 13 to tournament, 17 to survival and 18 to guild wars; any other id gives null.
    /// Show loads no bird with id 13.
    /// </summary>
    public override Transform GetBirdParentTransform(int id)
    {
        if (id == 1)
        {
            return birdDeathMatchContainer.gameObject.transform;
        }

        if (id == 14)
        {
            return birdDuelContainer.gameObject.transform;
        }

        if (id == 2)
        {
            return birdTeamModeContainer.gameObject.transform;
        }

        if (id == 13)
        {
            return birdTournamentContainer.gameObject.transform;
        }

        if (id == 17)
        {
            return birdSurvivalContainer.gameObject.transform;
        }

        if (id == 18)
        {
            return birdGuildWarsContainer.gameObject.transform;
        }

        return null;
    }

    /// <summary>
    /// Builds the left panel from the server's list of game types. The campaign and daily quest
    /// buttons go into buttonsPanel. Each listed mode with a record is shown or hidden and is
    /// placed in the panel or in buttonsContainer. The friends button is parked in buttonsContainer
    /// and moved back into the panel at the end, so it comes after the mode buttons. The panel
    /// height is then recomputed from the active children.
    /// </summary>
    public void ActivateButtons(List<GameTypeInfo> enabledGameTypes)
    {
        CampaignButton.transform.parent = buttonsPanel.transform;
        DailyQuestButtonGui.transform.parent = buttonsPanel.transform;
        FriendsButtonGui.transform.parent = buttonsContainer.transform;

        for (int i = 0; i < enabledGameTypes.Count; i++)
        {
            GameTypeInfo gameType = enabledGameTypes[i];

            GameModButton buttonDef;

            if (StartGameButtons.TryGetValue((int)gameType.GameType, out buttonDef))
            {
                // The tournament button's visibility is left to ActivateTournament; here the flag
                // only stops later tournament answers from showing it.
                if (gameType.GameType == GameType.Tournament)
                {
                    tournamentForceDisable = !gameType.Enabled;
                    buttonDef.RatingText.gameObject.SetActive(false);
                }
                else
                {
                    buttonDef.Button.gameObject.SetActive(gameType.Enabled);
                }

                if (gameType.Enabled)
                {
                    // Enabled modes go into the visible panel; disabled ones are parked in
                    // buttonsContainer, outside the panel's layout and its height count.
                    buttonDef.Button.transform.parent = buttonsPanel.transform;
                }
                else
                {
                    buttonDef.Button.transform.parent = buttonsContainer.transform;
                }

                buttonDef.MinRank = gameType.MinRank;

                if (gameType.GameType != GameType.Tournament)
                {
                    buttonDef.RatingText.gameObject.SetActive(gameType.inRating);
                    buttonDef.state = gameType.state;

                    if (gameType.state == TournamentState.Run)
                    {
                        tournamentTimerText.color = Utils.HexToColor(PRICE_COLOR_GOLD);
                    }
                    else if (gameType.state == TournamentState.PreStart)
                    {
                        tournamentTimerText.color = Color.white;
                    }

                    // Two seconds are added to the server's seconds before the countdown starts,
                    // so 58 gives 60. A value of -2 or less starts no countdown, because
                    // StartTimer rejects durations of zero or less.
                    buttonDef.StartTimer(gameType.timeSec + 2);
                }
            }
        }

        InitScrollItems(elements, buttonsPanel);
        // The friends button is added as the last scroll item, after whatever InitScrollItems
        // collected from the panel.
        elements.Add(new GuiElement(FriendsButtonGui));

        FriendsButtonGui.transform.parent = buttonsPanel.transform;

        UpdatePanelSize();
    }

    /// <summary>
    /// The index must lie between 0 and GetFramesCount() - 1; the list is filled only by
    /// ActivateButtons.
    /// </summary>
    public override GuiElement GetFrame(int index)
    {
        return elements[index];
    }

    public override int GetFramesCount()
    {
        return elements.Count;
    }

    protected override void OnPersonChanged(object sender, INetworkManager networkManager)
    {
        base.OnPersonChanged(sender, networkManager);
    }

    /// <summary>
    /// Ignores modes without a record. When there is no person record, the rank check passes. When
    /// MinRank is above the player's rank, it shows a message built from the player's coloured rank
    /// title, the login name, and the translated text with {0} as the mode name and {1} as the
    /// required rank's title. Otherwise the four plain modes start a group search.
    /// </summary>
    private void OnGameModeClick(GameType gameType)
    {
        GameModButton buttonDef;

        if (!StartGameButtons.TryGetValue((int)gameType, out buttonDef))
        {
            return;
        }

        Errors error = Errors.Success;

        LobbyPersonInfo person = playerData.GetPerson();

        if (person != null)
        {
            // The comparison is strict, so a player exactly at MinRank may play.
            if (buttonDef.MinRank > person.Rank)
            {
                error = Errors.NotEnoughRank;
            }
        }

        if (error == Errors.NotEnoughRank)
        {
            if (formManager != null)
            {
                string text = localizationManager.Translate("lobby_game_mode_error_rank");
                string gameMode = localizationManager.MessageTemplatesStorage.getRankTitle((uint)buttonDef.MinRank);
                string rankTitle = string.Empty;

                if (person != null)
                {
                    rankTitle = "<color=#ffad00ff>" + localizationManager.MessageTemplatesStorage.getRankTitle((uint)person.Rank) + "</color> ";
                }

                if (playerData != null)
                {
                    // The login name follows the rank title and ends with "!" and two line breaks,
                    // before the explanation text.
                    rankTitle = rankTitle + playerData.LoginInfo.Name + "! \n\n";
                }

                string gameModeName = string.Empty;

                switch (gameType)
                {
                    case GameType.Deathmatch:
                        gameModeName = localizationManager.Translate("lobby_deathmatch_title");
                        break;

                    case GameType.DuelMode:
                        gameModeName = localizationManager.Translate("lobby_duel_title");
                        break;

                    case GameType.Survival:
                        gameModeName = localizationManager.Translate("lobby_survival");
                        break;

                    case GameType.TeamMode:
                        gameModeName = localizationManager.Translate("lobby_teammode_title");
                        break;
                }

                // gameMode holds the required rank's title, not a mode name; the mode name is in
                // gameModeName.
                string message = rankTitle + string.Format(text, gameModeName, gameMode);

                formManager.ShowMessageBox(MessageBoxType.TournamentMessageContinue, "lobby_continue", null,
                    "lobby_mbox_notenough_rank_top",
                    message, null, null, false);
            }

            return;
        }

        switch (gameType)
        {
            case GameType.Deathmatch:
            case GameType.TeamMode:
            case GameType.DuelMode:
            case GameType.Survival:
                formManager.SearchForGroup(gameType, false, false);
                break;
        }
    }

    /// <summary>
    /// Clicks count only while the guild wars record is in state Run. A negative GuildId shows the
    /// no-guild message. Otherwise a check request goes out once, and the answer handler is
    /// subscribed for that single reply.
    /// </summary>
    private void OnGuildWarsClick()
    {
        if (StartGameButtons[3].state != TournamentState.Run)
        {
            return;
        }


        if (playerData != null)
        {
            if (playerData.GuildId < 0)
            {
                string text = localizationManager.Translate("lobby_guild_wars_no_guild");

                formManager.ShowMessageBox(MessageBoxType.TournamentMessageContinue, "lobby_continue", null,
                    "lobby_guild_wars",
                    text, null, null, false);
            }
            else
            {
                if (networkManager != null && networkManager.Lobby != null && !waitCheckButtonAnswer)
                {
                    networkManager.Lobby.SendCheckGuildModeButtonRequest();
                    networkManager.Lobby.OnCheckGuildModeButton += onCheckGuildModeButton;

                    waitCheckButtonAnswer = true;
                }
            }
        }
    }

    /// <summary>
    /// One-shot handler: every path clears waitCheckButtonAnswer and unsubscribes. If the form was
    /// closed in the meantime, the answer is dropped. Error 0 starts the guild mode search, and any
    /// other code shows the gold message with gold as {0}.
    /// </summary>
    private void onCheckGuildModeButton(int errorCode, int gold)
    {
        if (!IsOpen)
        {
            waitCheckButtonAnswer = false;
            networkManager.Lobby.OnCheckGuildModeButton -= onCheckGuildModeButton;
            return;
        }

        if (errorCode == 0)
        {
            formManager.SearchForGroup(GameType.GuildMode, false, false);
        }
        else
        {
            string text = localizationManager.Translate("lobby_guild_wars_no_gold");
            string mesasge = string.Format(text, gold);

            formManager.ShowMessageBox(MessageBoxType.TournamentMessageContinue, "lobby_continue", null,
                "lobby_guild_wars", mesasge, null, null, false);
        }

        waitCheckButtonAnswer = false;

        networkManager.Lobby.OnCheckGuildModeButton -= onCheckGuildModeButton;
    }

    /// <summary>
    /// Writes the daily quest progress as "current / total"; for example 3 and 5 give "3 / 5".
    /// </summary>
    public void SetProgress(int curDaily, int allDaily)
    {
        if (dailyProgressText != null)
        {
            dailyProgressText.text = string.Format("{0} / {1}", curDaily, allDaily);
        }
    }

    /// <summary>
    /// The scroll area spans the screen width and the screen height minus 300 scaled by
    /// config.ScreenCoef; a 1080-pixel-high screen with a coefficient of 1 gives 780.
    /// </summary>
    protected override Rect ScrollRect
    {
        get { return new Rect(0, 0, UnityEngine.Screen.width, Screen.height - 300 * config.ScreenCoef); }
    }

    public override float ScrollSpeed
    {
        get { return 1.5f; }
    }
}
