/*
 * Lobby waiting screen for a team game. It lists the group's players in reusable frames, shows the
 * game time and a score or life limit, and counts down until the game starts. SetGroup is the
 * entry point for each group update: it fills the frames, starts the countdown and writes the info
 * panel. The countdown runs on the root control's per-frame update event and only stops itself.
 * Hiding the form stops it, clears the frames and ends the group subscription, while survival
 * queue answers go to a virtual hook that does nothing here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

class TeamModeGameForm : GuiForm
{
    protected Text Title;
    protected GuiControl Panel;
    protected GridLayoutGroup Grid;

    protected Text TimerMessage;
    protected Text TimerNumber;

    protected Text TimeValue;
    protected Text ScoreValue;
    protected Text ScoreTitle;
    protected Text personQueueCounter;
    protected GuiControl timerPanel;
    protected GuiControl survivalPanel;
    protected Animator queueCounterAnimator;

    private AppConfig config;
    private bool isTimerStarted;
    /// <summary>
    /// Player frames created on demand by SetGroup and reused across updates; the list only grows,
    /// and extra frames are disabled.
    /// </summary>
    private List<TeamFrame> frames = new List<TeamFrame>();

    /// <summary>
    /// Countdown clock: start begins at Time.time and is advanced by each frame's delta, and finish
    /// is start plus the countdown length. Both are -1 when the countdown is stopped.
    /// </summary>
    private float startInitGameTime = -1.0f;
    private float finishInitGameTime = -1.0f;

    /// <summary>
    /// Template of the timer message, read from its TextControl, with a {0} placeholder that the
    /// countdown fills. It is empty when the label or the component is missing.
    /// </summary>
    protected string TimerTemp
    {
        get
        {
            if (TimerMessage != null)
            {
                TextControl tc = TimerMessage.GetComponent<TextControl>();
                if (tc != null)
                {
                    return tc.TemplateText;
                }
            }

            return string.Empty;
        }
    }

    public TeamModeGameForm(FormManager formManager, PlayerPersistentData playerData, NetworkManager networkManager, AppConfig config, EntityManager entityManager)
		: base(formManager, networkManager, entityManager, playerData) {
        this.config = config; }
    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
    public override FormType Type { get { return FormType.TeamModeGame; } }
    public override string PrefabName { get { return "StartGameForm"; } }
    /// <summary>
    /// Localization key for the title, which subclasses replace.
    /// </summary>
    protected virtual string TitleText { get { return "lobby_teammode_title"; } }
    

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        if (Root == null || RootControl == null) { return; }

        InitControls();
    }
	protected override GameObject GetDefaultGuiControl() { return null; }
    public void InitControls()
    {
        GuiControl r0 = RootControl.Find("Center");
        if(r0 != null)
        {
            Panel = r0.Find("Panel");
        }

        if(Panel != null)
        {
            Grid = Panel.GetComponent<GridLayoutGroup>();
        }
        
        GuiControl r1 = RootControl.Find("Top");
        if (r1 != null)
        {
            GuiControl r2 = r1.Find("Text");
            if (r2 != null)
            {
                Title = r2.GetComponent<Text>();
            }
        }

        // The timer and survival panels are kept in fields so subclasses can switch between them;
        // the survival panel starts hidden.
        timerPanel = RootControl.Find("TimerPanel");
        if (timerPanel != null)
        {
            GuiControl r3 = timerPanel.Find("Text");
            if (r3 != null)
            {
                TimerMessage = r3.GetComponent<Text>();
            }

            GuiControl r4 = timerPanel.Find("TimerText");
            if (r4 != null)
            {
                TimerNumber = r4.GetComponent<Text>();
            }
        }

        survivalPanel = RootControl.Find("SurvivalPanel");
        if (survivalPanel != null)
        {
            GuiControl r4 = survivalPanel.Find("personQueueCounter");
            if (r4 != null)
            {
                personQueueCounter = r4.GetComponent<Text>();
                queueCounterAnimator = r4.GetComponent<Animator>();
            }
            survivalPanel.gameObject.SetActive(false);
        }

        GuiControl r5 = RootControl.Find("InfoPanel");
        if (r5 != null)
        {
            GuiControl r6 = r5.Find("Time");
            if (r6 != null)
            {
                TimeValue = r6.GetComponent<Text>();
            }

            GuiControl r7 = r5.Find("Score");
            if (r7 != null)
            {
                ScoreValue = r7.GetComponent<Text>();
            }

            GuiControl r71 = r5.Find("ScoreText");
            if (r71 != null)
            {
                ScoreTitle = r71.GetComponent<Text>();
            }
        }

		// Queue-size answers are routed to the virtual hook, which a subclass can override.
		if (networkManager != null && networkManager.Lobby != null)
		{
			networkManager.Lobby.OnSurvivalPersonQueueAnswer += onSurvivalPersonQueueAnswer;
		}
    }

    /// <summary>
    /// A call while a countdown is already running is ignored rather than restarting it. On the
    /// first game-session creation, a positive length clears the settings flag, saves the settings
    /// through the network manager and calls the form manager's DisableOnFirstSession, so this
    /// happens once.
    /// </summary>
    void StartTimer(float timer)
    {
        if (RootControl == null || isTimerStarted) { return; }
        RootControl.OnUpdate += OnTimerUpdate;
        startInitGameTime = Time.time;
        finishInitGameTime = startInitGameTime + timer;
        if (formManager != null && timer > 0)
        {
            if (config != null && config.Settings.IsFirstCreateGameSession)
            {
                config.Settings.IsFirstCreateGameSession = false;
                if (networkManager != null)
                {
                    networkManager.SaveSettings();
                }
                formManager.DisableOnFirstSession();
            }
        }
        // Before the first tick, the message shows the template with "{0}..." removed, and the
        // number label shows whole seconds, e.g. 15.9 as 15.
        if (TimerMessage != null) { TimerMessage.text = TimerTemp.Replace("{0}...", string.Empty); }
        if (TimerNumber != null) { TimerNumber.text = ((int)timer).ToString(); }      
        isTimerStarted = true;
    }

    void StopTimer()
    {
        if (RootControl != null && isTimerStarted)
        {
            RootControl.OnUpdate -= OnTimerUpdate;
            isTimerStarted = false;
            startInitGameTime = -1.0f;
            finishInitGameTime = -1.0f;
        }
    }

    void OnTimerUpdate(object sender, System.EventArgs args)
    {
        startInitGameTime += Time.deltaTime;
        // The difference is truncated and then negated: with 4.7 s left, start - finish is -4.7,
        // which casts to -4 and shows as 4. After the finish the difference is small and positive
        // and casts to 0, so 0 is the last value shown. Stopping leaves both labels at that value
        // and does not close the form.
        int t = -(int)(startInitGameTime - finishInitGameTime);
        if (TimerMessage != null) { TimerMessage.text = string.Format(TimerTemp, t); }
        if (TimerNumber != null) { TimerNumber.text = t.ToString(); }
        if (startInitGameTime >= finishInitGameTime)
        {
            StopTimer();
        }
    }

	public override void Show ()
    {
        if (Title != null && localizationManager != null) { Title.text = localizationManager.Translate(TitleText); }

        // For survival games the panels are left to the queue-size hook; every other game type
        // shows the timer panel.
        if (formManager != null && formManager.GameType != GameType.Survival)
        {
            if (timerPanel != null) { timerPanel.gameObject.SetActive(true); }
            if (survivalPanel != null) { survivalPanel.gameObject.SetActive(false); }
        }

        base.Show();
	}

	public override void Hide ()
    {
        // Clears each frame's player before hiding; OnUnsubscribeGroup then ends the group
        // subscription on the lobby.
        for (int i = 0; i < frames.Count; ++i)
        {
            frames[i].Person = null;
        }
        StopTimer();
		if (networkManager != null && networkManager.Lobby != null) {
			networkManager.Lobby.OnUnsubscribeGroup();
		}
        base.Hide();
	}

    public void SetGroup(List<SubscribeManager.GroupPerson> logins, int timer, int gameTime, int deathLimit)
    {
        if (Panel == null) { return; }
        int team = -1;
        // Finds the player's own team by matching login ids. The Type check limits this to the
        // plain team mode form, so subclasses leave team at -1. It also stays -1 when the player
        // is not in the list.
        if(networkManager != null && Type == FormType.TeamModeGame)
        {
            for (int i = 0; i < logins.Count; ++i)
            {
                if(logins[i].login.loginId == playerData.LoginId)
                {
                    team = logins[i].teamId;
                    break;
                }
            }            
        }

        // Frames are filled in login order: existing ones are reused, new ones are created under
        // the panel, and any frames beyond the list are disabled. For example, 3 frames and 5
        // logins reuse 3 and add 2; a later update with 2 logins reuses 2 and disables the third.
        int index = 0;
        for(index = 0; index < logins.Count; ++index)
        {
            if(index < frames.Count)
            {
                frames[index].MyId = team;
                frames[index].Person = logins[index];
                frames[index].Enable();
            }
            else
            {
                TeamFrame frame = new TeamFrame(formManager, localizationManager);
                frame.SetItemFrame(Panel.Transform);
                frame.MyId = team;
                frame.Person = logins[index];
                frame.Enable();
                frames.Add(frame);
            }
        }

        for(int i = index; i < frames.Count; ++i)
        {
            frames[i].Disable();
        }

        // The timer value is in milliseconds, so 15000 starts a 15-second countdown. It starts
        // only when the message label has a non-empty template.
        if (TimerMessage != null && !string.IsNullOrEmpty(TimerTemp))
        {
            StartTimer(timer / 1000.0f);
        }

        // The time label, the score title and the score value are all written only when the time
        // label exists.
        if(TimeValue != null)
        {
            if(formManager != null && formManager.GameType == GameType.Survival)
            {
                TimeValue.text = localizationManager.Translate("lobby_no");
            }
            else
            {
                TimeValue.text = Utils.getDateTime(gameTime, false, false, true, true, false);
            }
         
			// Guild mode shows the death limit under a life-limit title; every other mode shows a
			// score-limit title with a translated "no".
			if (formManager != null && formManager.GameType == GameType.GuildMode) {
				ScoreTitle.text = localizationManager.Translate ("lobby_tournament_life_limit");
				ScoreValue.text = deathLimit.ToString ();
			} else {
				ScoreTitle.text = localizationManager.Translate ("lobby_startgame_score_limit");
				ScoreValue.text = localizationManager.Translate ("lobby_no");
			}
		
		}
    }

    protected virtual void onSurvivalPersonQueueAnswer(int personCount) { }

	public override void Dispose()
    {
		if (networkManager != null && networkManager.Lobby != null) { 
			networkManager.Lobby.OnSurvivalPersonQueueAnswer -= onSurvivalPersonQueueAnswer;
		}

        // Detaches the countdown handler even if a countdown is still running, then drops the
        // control references.
        if(RootControl != null)
        {
            RootControl.OnUpdate -= OnTimerUpdate;
        }

        Title = null;
        Panel = null;
        Grid = null;
        TimerMessage = null;
        TimerNumber = null;
        playerData = null;
        timerPanel = null;
        survivalPanel = null;
        personQueueCounter = null;
        queueCounterAnimator = null;
        config = null;
        TimeValue = null;
        ScoreValue = null;
        ScoreTitle = null;
        base.Dispose();
    }
}
