/*
 * Runs the lobby rating screen, which lists players by period (today, week, tournament) and by
 * measure (score, kills, deaths, efficiency). InitControls finds the child controls and wires each
 * toggle so that a change updates the period or measure field and sends a rating request through
 * the lobby network listener. The answer arrives in OnRatingListReceived, which stores both lists
 * and rebuilds every RatingFrame row, plus the top and bottom copies of the current character's
 * row that go to the scroll controller. Three countdowns, for the day, the week and the
 * tournament, run from the root control's update event; Hide pauses them and Show resumes them
 * before asking again for the today and efficiency rating. Dispose unhooks the network events and
 * the toggle listeners.
 */
using System.Collections.Generic;
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;
using UnityEngine.UI;

internal class LobbyRatingForm : PersonGuiForm
{
	/// <summary>
	/// Seconds in one day (86400); the day countdown restarts with this value when it runs out.
	/// </summary>
	private const float DAY_SEC = 60 * 60 * 24;
	/// <summary>
	/// Seconds in one week (604800); used the same way by the week countdown.
	/// </summary>
	private const float WEEK_SEC = 60 * 60 * 24 * 7;

	private GuiControl Panel = null;
	private GridLayoutGroup Grid = null;
	private Text Title = null;
	private Text TodayTimer = null;
	private Text WeekTimer = null;
	private Text TournamentTimer = null;
	private Transform topPanel = null;
	private Transform botPanel = null;
	private RatingScrollController scrlCtrl;
	private Toggle scoreButton = null;
	private Toggle killsButton = null;
	private Toggle deathButton = null;
	private Toggle efficiencyButton = null;
	private Toggle weekButton = null;
	private Toggle todayButton = null;
	private Toggle tournamentButton = null;
	private Button ratingButton = null;
	private GuiControl tournamentMaskGui = null;
	/// <summary>
	/// Row frames built from the last rating answer, in list order; DestroyAllFrames disposes and
	/// clears them before each rebuild.
	/// </summary>
	private List<GuiFrame> frames = new List<GuiFrame>();
	/// <summary>
	/// Copy of the current character's row that is handed to the scroll controller as its top
	/// frame.
	/// </summary>
	private RatingFrame frt;
	/// <summary>
	/// Copy of the current character's row that is handed to the scroll controller as its bottom
	/// frame.
	/// </summary>
	private RatingFrame frb;
	private Button leftArrow = null;
	private Button rightArrow = null;
	private ILogger logger;

	/// <summary>
	/// Current selection. These defaults match the toggles that AskDefaultRating switches on.
	/// </summary>
	private RatingPeriodType period = RatingPeriodType.Today;
	private RatingMeasureType measure = RatingMeasureType.Efficiency;

	private List<PlayerRatingInfo> players = new List<PlayerRatingInfo>();
	/// <summary>
	/// One-based place of the current character in the rating, or -1 when that character was not
	/// found; UpdatePanelSize reads it.
	/// </summary>
	private int MyPersonPlace = -1;

	private List<RatingInfo> ratingList = new List<RatingInfo>();
	private List<PlayerRatingInfo> playerRatingList = new List<PlayerRatingInfo>();

	private DailyQuestMedalFrame dailyMedalFrame = null;

	/// <summary>
	/// Day countdown state in Time.time seconds: finish is the absolute end, and start advances
	/// each frame while running. Both are -1 when stopped; a pause sets only start to -1.
	/// </summary>
	private float startInitGameTime = -1;
	private float finishInitGameTime = -1;
	private bool isTimerStarted = false;
	private bool isTimerPaused = false;

	private float startInitWeekGameTime = -1;
	private float finishInitWeekGameTime = -1;
	private bool isWeekTimerStarted = false;
	private bool isWeekTimerPaused = false;

	private float startInitTournamentGameTime = -1;
	private float finishInitTournamentGameTime = -1;
	private bool isTournamentTimerStarted = false;
	private bool isTournamentTimerPaused = false;

	public LobbyRatingForm(FormManager formManager, EntityManager entityManager, NetworkManager networkManager, AppConfig cfg, Profiler profiler, ILogger logger, PlayerPersistentData playerData)
		: base(formManager, networkManager, entityManager, cfg, profiler, playerData)
	{
		this.logger = logger;
	}

	protected override GameObject GetDefaultGuiControl()
	{
		return efficiencyButton.gameObject;
	}

	public override GuiSceneType Scene
	{
		get { return GuiSceneType.Lobby; }
	}

	public override FormType Type
	{
		get { return FormType.Rating; }
	}

	public override string PrefabName
	{
		get { return "LobbyRatingForm"; }
	}

	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);
		// Without a root the prefab did not load, so no control lookup is attempted.
		if (Root == null || RootControl == null) { return; }

		InitControls();
	}

	public void InitControls()
	{
		GuiControl left = RootControl.Find("Left");
		if (left != null) { Panel = left.Find("Panel"); }

		if (Panel != null) { Grid = Panel.GetComponent<GridLayoutGroup>(); }

		GuiControl scrlCntl = RootControl.Find("ScrollView");
		if (scrlCntl != null) { scrlCtrl = scrlCntl.GetComponent<RatingScrollController>(); }

		GuiControl tp = RootControl.Find("TopFrame");
		if (tp != null) { topPanel = tp.Transform; }

		GuiControl bp = RootControl.Find("BotFrame");
		if (bp != null) { botPanel = bp.Transform; }

		GuiControl pctrl = RootControl.Find("PersonFrame");
		if (pctrl != null) { personFrame = new PersonFrame(pctrl, entityManager, localizationManager, playerData, formManager, RootControl.Find("VagonPanel")); }

		GuiControl rButton = RootControl.Find("RatingButton");
		if (rButton != null)
		{
			ratingButton = rButton.GetComponent<Button>();
			if (ratingButton != null)
				ratingButton.onClick.AddListener(() =>
				{
					formManager.OnFormBack();
					FormOpenButtonClick(FormType.GuildRatingForm);
				});
		}

		GuiControl sc = RootControl.Find("ScoreButton");
		if (sc != null)
		{
			scoreButton = sc.GetComponent<Toggle>();
			if (scoreButton != null)
				scoreButton.onValueChanged.AddListener((bool flag) =>
				{
					// Toggles fire on both on and off; only the one being switched on acts, and
					// only when the measure really changes, so one request is sent per switch.
					if (flag == true && measure != RatingMeasureType.Score)
					{
						measure = RatingMeasureType.Score;
						SendRatingRequest(period, measure, true);
					}
				});
		}

		GuiControl kills = RootControl.Find("KillsButton");
		if (kills != null)
		{
			killsButton = kills.GetComponent<Toggle>();
			if (killsButton != null)
				killsButton.onValueChanged.AddListener((bool flag) =>
				{
					if (flag == true && measure != RatingMeasureType.Kills)
					{
						measure = RatingMeasureType.Kills;
						SendRatingRequest(period, measure, true);
					}
				});
		}

		GuiControl deaths = RootControl.Find("DeathsButton");
		if (deaths != null)
		{
			deathButton = deaths.GetComponent<Toggle>();
			if (deathButton != null)
				deathButton.onValueChanged.AddListener((bool flag) =>
				{
					if (flag == true && measure != RatingMeasureType.Deaths)
					{
						measure = RatingMeasureType.Deaths;
						SendRatingRequest(period, measure, true);
					}
				});
		}

		GuiControl efficiency = RootControl.Find("EfficiencyButton");
		if (efficiency != null)
		{
			efficiencyButton = efficiency.GetComponent<Toggle>();
			if (efficiencyButton != null)
				efficiencyButton.onValueChanged.AddListener((bool flag) =>
				{
					if (flag == true && measure != RatingMeasureType.Efficiency)
					{
						measure = RatingMeasureType.Efficiency;
						SendRatingRequest(period, measure, true);
					}
				});
		}

		GuiControl wb = RootControl.Find("WeekButton");
		if (wb != null)
		{
			weekButton = wb.GetComponent<Toggle>();
			if (weekButton != null)
				weekButton.onValueChanged.AddListener((bool flag) =>
				{
					if (flag == true && period != RatingPeriodType.Week)
					{
						period = RatingPeriodType.Week;
						SendRatingRequest(period, measure, true);
					}
				});

			// The week countdown text lives inside the week toggle.
			GuiControl wt = wb.Find("Timer");
			if (wt != null) { WeekTimer = wt.GetComponent<Text>(); }
		}

		GuiControl td = RootControl.Find("TodayButton");
		if (td != null)
		{
			todayButton = td.GetComponent<Toggle>();
			if (todayButton != null)
				todayButton.onValueChanged.AddListener((bool flag) =>
				{
					if (flag == true && period != RatingPeriodType.Today)
					{
						period = RatingPeriodType.Today;
						SendRatingRequest(period, measure, true);
					}
				});

			GuiControl dt = td.Find("Timer");
			if (dt != null)
				TodayTimer = dt.GetComponent<Text>();
		}

		GuiControl tb = RootControl.Find("TournamentButton");
		if (tb != null)
		{
			tournamentButton = tb.GetComponent<Toggle>();
			if (tournamentButton != null)
				tournamentButton.onValueChanged.AddListener((bool flag) =>
				{
					// Tournament switches always force the Score measure and switch the score
					// toggle on, so the toggle row matches the request that follows.
					if (flag == true && period != RatingPeriodType.Tournament)
					{
						if (scoreButton != null)
						{
							scoreButton.isOn = true;
						}
						measure = RatingMeasureType.Score;
						period = RatingPeriodType.Tournament;
						SendRatingRequest(period, measure, true);
					}
				});

			// Kept in a field; nothing in this class reads it after this lookup.
			tournamentMaskGui = tb.Find("DarkMask");
			GuiControl tt  = tb.Find("Timer");
			if (tt != null)
				TournamentTimer = tt.GetComponent<Text>();
		}

		GuiControl la = RootControl.Find("LeftArrow");
		if (la != null)
		{
			leftArrow = la.GetComponent<Button>();
			if (leftArrow != null)
				leftArrow.onClick.AddListener(() => { MoveToPrevPerson(); });
		}

		GuiControl ra = RootControl.Find("RightArrow");
		if (ra != null)
		{
			rightArrow = ra.GetComponent<Button>();
			if (rightArrow != null)
				rightArrow.onClick.AddListener(() => { MoveToNextPerson(); });
		}

		if (networkManager != null)
		{
			LobbyRpcListener lrpc = networkManager.Lobby;
			if (lrpc != null)
			{
				// These subscriptions are matched by the removals in Dispose.
				lrpc.OnRatingList += OnRatingListReceived;
				lrpc.OnTournamentMenuInfoAnswer += TournamentMenuInfoAnswer;
			}
		}

		CreateDailyMedalFrame();

		//EventHandler only for Update. 
		RootControl.OnUpdate += OnUpdate;
	}

	/// <summary>
	/// Switches the efficiency and today toggles on, then requests that rating without a click
	/// sound. A toggle that really changes also runs its own listener.
	/// </summary>
	private void AskDefaultRating()
	{
		if (efficiencyButton != null)
		{
			efficiencyButton.isOn = true;
		}
		if (todayButton != null)
		{
			todayButton.isOn = true;
		}

		SendRatingRequest(RatingPeriodType.Today, RatingMeasureType.Efficiency, false);
	}

	/// <summary>
	/// Frames come from FindPlayerInfo-driven rebuilds and are owned here; each one is disposed
	/// before the list is cleared, and the two pinned frames are nulled so a later rebuild creates
	/// them again.
	/// </summary>
	private void DestroyAllFrames()
	{
		for(int i = 0; i < frames.Count; ++i)
		{
			frames[i].Dispose();
		}
		frames.Clear();
		if (frb != null)
		{
			frb.Dispose();
			frb = null;
		}
		if (frt != null)
		{
			frt.Dispose();
			frt = null;
		}
	}

	/// <summary>
	/// Linear search by person type; returns the first match or null.
	/// </summary>
	private PlayerRatingInfo FindPlayerInfo(PersonType type)
	{
		for (int i = 0; i < players.Count; ++i)
		{
			if (players[i].personType == type)
				return players[i];
		}
		return null;
	}

	/// <summary>
	/// Returns null for an index outside the list instead of throwing.
	/// </summary>
	private PlayerRatingInfo FindPlayerInfo(int index)
	{
		if (index >= 0 && index < players.Count)
		{
			return players[index];
		}
		return null;
	}
	
	/// <summary>
	/// Only state and timer are read. Run counts down the given seconds, Finished shows the results
	/// text via StartTournamentTimer(0), and any other state stops the countdown, blanks it and
	/// disables the toggle.
	/// </summary>
	private void TournamentMenuInfoAnswer(TournamentState state, bool isBuy, float timer, int itemId, int emeraldPrice, int goldPrice, int duration, int lifeLimit, bool isPremium, int minRank, int errorCode)
	{
		if (state == TournamentState.Run)
		{
			if (tournamentButton != null)
			{
				tournamentButton.interactable = true;
			}
			StartTournamentTimer(timer);
		}
		else if (state == TournamentState.Finished)
		{
			if (tournamentButton != null)
			{
				tournamentButton.interactable = true;
			}
			StartTournamentTimer(0.0f);
		}
		else
		{
			StopTournamentTimer();
			if (tournamentButton != null)
			{
				tournamentButton.interactable = false;
			}
			if (TournamentTimer != null)
			{
				TournamentTimer.text = string.Empty;
			}
		}
	}

	/// <summary>
	/// The lists replace the stored ones as they are, with no copy, and the view is rebuilt from
	/// them at once.
	/// </summary>
	private void OnRatingListReceived(List<RatingInfo> rating, List<PlayerRatingInfo> playerList)
	{
		ratingList = rating;
		playerRatingList = playerList;
		UpdateRatingList();
	}

	/// <summary>
	/// Writes a rank id into each player entry from the login data of the same person type. Then,
	/// when all four view parts exist, it rebuilds all rows, adds an extra row when the current
	/// character is outside the list, fills the pinned frames and resizes the panel.
	/// </summary>
	private void UpdateRatingList()
	{
		if (playerRatingList != null && playerData != null && formManager != null)
		{
			foreach (PlayerRatingInfo ratingPlayer in playerRatingList)
			{
				LobbyPersonInfo info = null;
				if (playerData.LoginInfo.persons.TryGetValue(ratingPlayer.personType, out info))
				{
					ratingPlayer.rank = formManager.GetIdByRankInfo(info.Rank, info.StarsCount);
				}
			}
		}

		RatingFrame FramePlayer = null;

		if (Panel != null && scrlCtrl != null && topPanel != null && botPanel != null)
		{
			// The player list becomes the source for FindPlayerInfo from here on.
			players = playerRatingList;

			PlayerRatingInfo MyPlayerInfo = null;
			// With a hero loaded, the current character is matched by person type; otherwise
			// personId is used as an index into the player list.
			if (entityManager.Hero != null)
			{
				MyPlayerInfo = FindPlayerInfo(entityManager.Hero.RpgData.PersonType);
			}
			else
			{
				MyPlayerInfo = FindPlayerInfo(personId);
			}

			DestroyAllFrames();

			// Positions are one-based, so row i shows place i + 1. A character at place 3
			// highlights the row with i = 2.
			for (int i = 0; i < ratingList.Count; ++i)
			{
				bool Highlight = false;
				// MyPlayerInfo is null when the current character is missing from the player
				// list, and then no row is highlighted.
				if (MyPlayerInfo != null && MyPlayerInfo.position == i + 1)
				{
					Highlight = true;
				}

				RatingFrame fr = new RatingFrame(formManager, localizationManager);
				fr.SetItemFrame(Panel.Transform);
				fr.SetData(i + 1, ratingList[i].name, ratingList[i].score, ratingList[i].rank, Highlight, period, measure);
				// Each row is created disabled; ShowFrames enables all of them after the loop.
				fr.Disable();
				frames.Add(fr);

				if (Highlight)
				{
					FramePlayer = fr;
				}
			}

			// The current character is not in the listed places (for example place 57 in a list of
			// 50), so one highlighted row with that place is appended. UpdatePanelSize leaves room
			// for it.
			if (FramePlayer == null && MyPlayerInfo != null)
			{
				for (int i = 0; i < playerRatingList.Count; ++i)
				{
					PlayerRatingInfo player = playerRatingList[i];
					if (player.personType == MyPlayerInfo.personType)
					{
						RatingFrame fr = new RatingFrame(formManager, localizationManager);
						fr.SetItemFrame(Panel.Transform);
						fr.SetData(player.position, player.name, player.score, player.rank, true, period, measure);
						fr.Disable();
						frames.Add(fr);
						FramePlayer = fr;
					}
				}
			}

			frt = new RatingFrame(formManager, localizationManager);
			// SetItemFrame returns the object the scroll controller keeps as its top element; the
			// bottom one is set the same way.
			scrlCtrl.top = frt.SetItemFrame(topPanel);
			if (MyPlayerInfo != null)
				frt.SetData(MyPlayerInfo.position, MyPlayerInfo.name, MyPlayerInfo.score, MyPlayerInfo.rank, true, period, measure);
			frt.Disable();

			frb = new RatingFrame(formManager, localizationManager);
			scrlCtrl.bottom = frb.SetItemFrame(botPanel);
			if (MyPlayerInfo != null)
				frb.SetData(MyPlayerInfo.position, MyPlayerInfo.name, MyPlayerInfo.score, MyPlayerInfo.rank, true, period, measure);
			frb.Disable();

			// Null when the current character has no row; the scroll controller receives it as it
			// is.
			scrlCtrl.PlayerFrame = FramePlayer;
			MyPersonPlace = MyPlayerInfo != null ? MyPlayerInfo.position : -1;
		}

		ShowFrames();
		UpdatePanelSize();
		// Scrolls back to the start and then runs the controller's animation for the new content.
		if (scrlCtrl != null)
		{
			scrlCtrl.ResetPosition();
			scrlCtrl.Animate();
		}
	}

	/// <summary>
	/// Rebuilds from the stored lists, so no new request is sent for the new person.
	/// </summary>
	public override void OnChangePerson()
	{
		base.OnChangePerson();

		UpdateRatingList();
	}

	/// <summary>
	/// Keeps the existing rows and only re-highlights them: each row is refilled with its own data,
	/// and the highlight is set where the new character's position equals the row's place.
	/// </summary>
	protected override void OnPersonChanged(object sender, INetworkManager networkManager)
	{
		base.OnPersonChanged(sender, networkManager);

		EntityLoader loader = sender as EntityLoader;
		PlayerRatingInfo MyPlayerInfo = FindPlayerInfo(loader.RpgData.PersonType);

		RatingFrame FramePlayer = null;
		for (int i = 0; i < frames.Count; ++i)
		{
			RatingFrame frame = frames[i] as RatingFrame;
			if (frame != null)
			{
				bool Highlight = false;
				if (MyPlayerInfo != null && MyPlayerInfo.position == i + 1)
				{
					Highlight = true;
					FramePlayer = frame;
				}
				frame.SetData(frame.Place, frame.Name, frame.Score, frame.Rank, Highlight, period, measure);
				frame.Visible = true;
				frame.Enable();
			}
		}
		if (frt != null && MyPlayerInfo != null)
		{
			frt.SetData(MyPlayerInfo.position, MyPlayerInfo.name, MyPlayerInfo.score, MyPlayerInfo.rank, true, period, measure);
			frt.Disable();
		}
		if (frb != null && MyPlayerInfo != null)
		{
			frb.SetData(MyPlayerInfo.position, MyPlayerInfo.name, MyPlayerInfo.score, MyPlayerInfo.rank, true, period, measure);
			frb.Disable();
		}

		scrlCtrl.PlayerFrame = FramePlayer;
		MyPersonPlace = MyPlayerInfo != null ? MyPlayerInfo.position : -1;
		if (scrlCtrl != null)
		{
			scrlCtrl.Animate();
		}
		// When no row was highlighted, the controller is given the character's place directly.
		if (FramePlayer == null && MyPlayerInfo != null)
		{
			scrlCtrl.Place = MyPlayerInfo.position;
		}
	}

	/// <summary>
	/// Sizes the panel to fit all rows. Height is the top and bottom padding plus cell height times
	/// rows plus spacing between rows. Example: padding 10 + 10, cell 50, spacing 5 and 3 rows give
	/// 20 + 150 + 10 = 180.
	/// </summary>
	public void UpdatePanelSize()
	{
		if (Panel == null || Grid == null) { return; }

		int countFrames = Panel.Transform.childCount;
		// When the character's place lies past the rows, one more row of space is counted.
		if (MyPersonPlace > countFrames)
		{
			countFrames++;
		}
		float newHeight = Grid.padding.top + Grid.padding.bottom;
		newHeight += Grid.cellSize.y * countFrames + Grid.spacing.y * (countFrames - 1);
		Panel.GetComponent<RectTransform>().sizeDelta = new Vector2(Panel.GetComponent<RectTransform>().sizeDelta.x, newHeight);
	}

	public void ShowFrames()
	{
		if (Panel != null)
		{
			for (int i = 0; i < frames.Count; ++i)
			{
				frames[i].Enable();
			}
		}
	}

	/// <summary>
	/// Empties both lists before sending, so a rebuild that runs before the answer arrives shows no
	/// stale rows.
	/// </summary>
	private void SendRatingRequest(PersonType type, RatingPeriodType ratingId, RatingMeasureType fieldId)
	{
		if (networkManager != null)
		{
			if (networkManager.Lobby != null)
			{
				ratingList = new List<RatingInfo>();
				playerRatingList = new List<PlayerRatingInfo>();

				networkManager.Lobby.SendRatingRequest(type, (int)ratingId, (int)fieldId, true, playerData.LoginId, playerData.LoginInfo.Name);
			}
		}
	}

	/// <summary>
	/// Sends nothing when no hero is loaded. The sent period and measure are read from the fields,
	/// and the request goes out for the hero's person type.
	/// </summary>
	private void SendRatingRequest(RatingPeriodType ratingId, RatingMeasureType fieldId, bool playSound)
	{
		if (playSound && formManager != null) { formManager.PlaySound("btn_click"); }

		Entity entity = entityManager.Hero;
		if (entity != null && entity.RpgData != null)
		{
			SendRatingRequest(entity.RpgData.PersonType, period, measure);
		}
	}

	private void CreateDailyMedalFrame()
	{
		GuiControl dailyMedalFrameTransform = RootControl.Find("MedalFrameHolder");
		if (dailyMedalFrameTransform != null)
		{
			dailyMedalFrame = new DailyQuestMedalFrame(formManager, localizationManager, config);
			dailyMedalFrame.SetItemFrame(dailyMedalFrameTransform.transform);
			dailyMedalFrame.Enable();
		}
	}

	/// <summary>
	/// Copies the gold, silver and bronze medal counts from the player data into the medal frame.
	/// </summary>
	private void SetDailyMedalCount()
	{
		if(dailyMedalFrame != null && playerData != null)
		{
			dailyMedalFrame.SetData(playerData.DailyQuestGoldMedal, playerData.DailyQuestSilverMedal, playerData.DailyQuestBronzeMedal);
		}
	}

	/// <summary>
	/// Timers resume before base.Show runs. The default rating request goes out after it, so every
	/// opening starts from today and efficiency.
	/// </summary>
	public override void Show()
	{
		ResumeTimer();
		ResumeWeekTimer();
		ResumeTournamentTimer();
		SetDailyMedalCount();
		base.Show();
		AskDefaultRating();
	}

	/// <summary>
	/// Pausing stops the update handlers while the finish times are kept, so time spent hidden
	/// still counts when shown again.
	/// </summary>
	public override void Hide()
	{
		PauseTimer();
		PauseWeekTimer();
		PauseTournamentTimer();
		base.Hide();
	}

	/// <summary>
	/// The update handler is removed first, then frames, network events and toggle listeners,
	/// before the base class releases the form.
	/// </summary>
	public override void Dispose()
	{
		RootControl.OnUpdate -= OnUpdate;
		DestroyAllFrames();
		if (networkManager != null)
		{
			LobbyRpcListener lrpc = networkManager.Lobby;
			if (lrpc != null)
			{
				lrpc.OnRatingList -= OnRatingListReceived;
				lrpc.OnTournamentMenuInfoAnswer -= TournamentMenuInfoAnswer;
			}
		}

		if (scoreButton != null)
		{
			scoreButton.onValueChanged.RemoveAllListeners();
		}
		if (killsButton != null)
		{
			killsButton.onValueChanged.RemoveAllListeners();
		}
		if (deathButton != null)
		{
			deathButton.onValueChanged.RemoveAllListeners();
		}
		if (weekButton != null)
		{
			weekButton.onValueChanged.RemoveAllListeners();
		}
		if (todayButton != null)
		{
			todayButton.onValueChanged.RemoveAllListeners();
		}
		if (tournamentButton != null)
		{
			tournamentButton.onValueChanged.RemoveAllListeners();
		}

		Panel = null;
		Grid = null;
		Title = null;
		topPanel = null;
		botPanel = null;
		scoreButton = null;
		killsButton = null;
		deathButton = null;
		weekButton = null;
		todayButton = null;
		tournamentButton = null;
		tournamentMaskGui = null;

		base.Dispose();
	}

	/// <summary>
	/// Swiping between characters is checked once per root control update.
	/// </summary>
	private void OnUpdate(object sender, System.EventArgs e)
	{
		SwipePerson();
	}

	#region Timer methods 

	/// <summary>
	/// Starts or restarts the day countdown for the given seconds. A negative value is ignored, and
	/// zero only blanks the text without starting anything.
	/// </summary>
	public void StartTimer(float timer)
	{
		if (RootControl == null || formManager == null || timer < 0) { return; }
		// Restarting stops the running countdown first, so the update handler is never added
		// twice.
		if (isTimerStarted)
		{
			StopTimer();
		}
		if (TodayTimer != null)
		{
			TextControl timerControl = TodayTimer.gameObject.GetComponent<TextControl>();
			if (timerControl != null)
			{
				// The text gets raw formatted durations, so its TextControl is marked
				// unlocalizable.
				timerControl.Unlocalizable = true;
			}
		}
		if (timer == 0)
		{
			if (TodayTimer != null)
			{
				TodayTimer.text = string.Empty;
			}
		}
		else
		{
			RootControl.OnUpdate += OnTimerUpdate;
			startInitGameTime = Time.time;
			finishInitGameTime = startInitGameTime + timer; ;
			if (TodayTimer != null)
			{
				TodayTimer.text = Utils.getDateTime((int)timer, false, true, true, true, true, true);
			}
			isTimerStarted = true;
			// Started while the form is closed, the countdown is paused at once; its finish time
			// still stands for ResumeTimer.
			if (IsOpen == false)
			{
				PauseTimer();
			}
		}
	}

	/// <summary>
	/// Does nothing unless running. It removes the handler, resets both times to -1 and blanks the
	/// text.
	/// </summary>
	private void StopTimer()
	{
		if (RootControl != null && isTimerStarted)
		{
			RootControl.OnUpdate -= OnTimerUpdate;
			isTimerStarted = false;
			startInitGameTime = -1;
			finishInitGameTime = -1;
			if (TodayTimer != null)
			{
				TodayTimer.text = string.Empty;
			}
		}
	}

	/// <summary>
	/// Keeps finishInitGameTime and the started flag, so ResumeTimer can work out how much is left.
	/// </summary>
	private void PauseTimer()
	{
		if (RootControl != null && isTimerStarted)
		{
			RootControl.OnUpdate -= OnTimerUpdate;
			startInitGameTime = -1;
			isTimerPaused = true;
		}
	}

	/// <summary>
	/// Works only after a pause. The time left is the stored finish time minus the current
	/// Time.time, for example finish 3700 at time 2000 leaves 1700 seconds.
	/// </summary>
	private void ResumeTimer()
	{
		if (RootControl == null || formManager == null || isTimerPaused == false) { return; }

		RootControl.OnUpdate += OnTimerUpdate;
		startInitGameTime = Time.time;
		float time = (float)(finishInitGameTime - startInitGameTime);

		if (TodayTimer != null)
		{
			TodayTimer.text = Utils.getDateTime((int)time, false, true, true, true, true, true);
		}
		isTimerPaused = false;

		// The day rolled over while hidden. A negative time is taken off the next day. Example:
		// time -100 gives 86300.
		if (time < 0)
		{
			StartTimer(DAY_SEC + time);
		}
	}

	/// <summary>
	/// Advances start by the frame time instead of reading Time.time and shows finish minus start
	/// in whole seconds. Once start reaches finish, the countdown restarts for a full day.
	/// </summary>
	private void OnTimerUpdate(object sender, System.EventArgs args)
	{
		startInitGameTime = startInitGameTime + Time.deltaTime;
		int timer = (int)(finishInitGameTime - startInitGameTime);
		if (TodayTimer != null)
		{
			TodayTimer.text = Utils.getDateTime(timer, false, true, true, true, true, true);
		}

		if (startInitGameTime >= finishInitGameTime)
		{
			StartTimer(DAY_SEC);
		}
	}

	#endregion

	#region Week timer methods

	/// <summary>
	/// Same as StartTimer for the week countdown, but with the week text and its own first format
	/// flag.
	/// </summary>
	public void StartWeekTimer(float timer)
	{
		if (RootControl == null || formManager == null || timer < 0) { return; }
		if (isWeekTimerStarted)
		{
			StopWeekTimer();
		}
		if (WeekTimer != null)
		{
			TextControl timerControl = WeekTimer.gameObject.GetComponent<TextControl>();
			if (timerControl != null)
			{
				timerControl.Unlocalizable = true;
			}
		}
		if (timer == 0)
		{
			if (WeekTimer != null)
			{
				WeekTimer.text = string.Empty;
			}
		}
		else
		{
			RootControl.OnUpdate += OnWeekTimerUpdate;
			startInitWeekGameTime = Time.time;
			finishInitWeekGameTime = startInitWeekGameTime + timer; ;
			if (WeekTimer != null)
			{
				WeekTimer.text = Utils.getDateTime((int)timer, true, true, true, true, true, true);
			}
			isWeekTimerStarted = true;
			if (IsOpen == false)
			{
				PauseWeekTimer();
			}
		}
	}

	/// <summary>
	/// Same as StopTimer for the week countdown.
	/// </summary>
	private void StopWeekTimer()
	{
		if (RootControl != null && isWeekTimerStarted)
		{
			RootControl.OnUpdate -= OnWeekTimerUpdate;
			isWeekTimerStarted = false;
			startInitWeekGameTime = -1;
			finishInitWeekGameTime = -1;
			if (WeekTimer != null)
			{
				WeekTimer.text = string.Empty;
			}
		}
	}

	/// <summary>
	/// Same as PauseTimer for the week countdown.
	/// </summary>
	private void PauseWeekTimer()
	{
		if (RootControl != null && isWeekTimerStarted)
		{
			RootControl.OnUpdate -= OnWeekTimerUpdate;
			startInitWeekGameTime = -1;
			isWeekTimerPaused = true;
		}
	}

	/// <summary>
	/// Same as ResumeTimer. A negative time left is taken off a new week, for example -100 gives
	/// 604700.
	/// </summary>
	private void ResumeWeekTimer()
	{
		if (RootControl == null || formManager == null || isWeekTimerPaused == false) { return; }

		RootControl.OnUpdate += OnWeekTimerUpdate;
		startInitWeekGameTime = Time.time;
		float time = (float)(finishInitWeekGameTime - startInitWeekGameTime);

		if (WeekTimer != null)
		{
			WeekTimer.text = Utils.getDateTime((int)time, true, true, true, true, true, true);
		}
		isWeekTimerPaused = false;

		if (time < 0)
		{
			StartWeekTimer(WEEK_SEC + time);
		}
	}

	/// <summary>
	/// When the week runs out, the countdown restarts for a full week.
	/// </summary>
	private void OnWeekTimerUpdate(object sender, System.EventArgs args)
	{
		startInitWeekGameTime = startInitWeekGameTime + Time.deltaTime;
		int timer = (int)(finishInitWeekGameTime - startInitWeekGameTime);
		if (WeekTimer != null)
		{
			WeekTimer.text = Utils.getDateTime(timer, true, true, true, true, true, true);
		}

		if (startInitWeekGameTime >= finishInitWeekGameTime)
		{
			StartWeekTimer(WEEK_SEC);
		}
	}

	#endregion

	#region Tournament timer methods

	/// <summary>
	/// Like StartTimer, but zero shows the translated "lobby_rating_results" text. Only a nonzero
	/// countdown marks the text unlocalizable, so that translated text can still be localized.
	/// </summary>
	public void StartTournamentTimer(float timer)
	{
		if (RootControl == null || formManager == null || timer < 0) { return; }
		if (isTournamentTimerStarted)
		{
			StopTournamentTimer();
		}
		if (TournamentTimer != null)
		{
			TextControl timerControl = TournamentTimer.gameObject.GetComponent<TextControl>();
			if (timerControl != null)
			{
				timerControl.Unlocalizable = timer != 0;
			}
		}
		if (timer == 0)
		{
			if (TournamentTimer != null && localizationManager != null)
			{
				TournamentTimer.text = localizationManager.Translate("lobby_rating_results");
			}
		}
		else
		{
			RootControl.OnUpdate += OnTournamentTimerUpdate;
			startInitTournamentGameTime = Time.time;
			finishInitTournamentGameTime = startInitTournamentGameTime + timer; ;
			if (TournamentTimer != null)
			{
				TournamentTimer.text = Utils.getDateTime((int)timer, true, true, true, true, true, true);
			}
			isTournamentTimerStarted = true;
			if (IsOpen == false)
			{
				PauseTournamentTimer();
			}
		}
	}

	/// <summary>
	/// Same as StopTimer for the tournament countdown.
	/// </summary>
	private void StopTournamentTimer()
	{
		if (RootControl != null && isTournamentTimerStarted)
		{
			RootControl.OnUpdate -= OnTournamentTimerUpdate;
			isTournamentTimerStarted = false;
			startInitTournamentGameTime = -1;
			finishInitTournamentGameTime = -1;
			if (TournamentTimer != null)
			{
				TournamentTimer.text = string.Empty;
			}
		}
	}

	/// <summary>
	/// Same as PauseTimer for the tournament countdown.
	/// </summary>
	private void PauseTournamentTimer()
	{
		if (RootControl != null && isTournamentTimerStarted)
		{
			RootControl.OnUpdate -= OnTournamentTimerUpdate;
			startInitTournamentGameTime = -1;
			isTournamentTimerPaused = true;
		}
	}

	/// <summary>
	/// Unlike the other two resumes, the handler is added only when time is left. An expired
	/// tournament switches to the results text through StartTournamentTimer(0) and does not
	/// restart.
	/// </summary>
	private void ResumeTournamentTimer()
	{
		if (RootControl == null || formManager == null || isTournamentTimerPaused == false) { return; }

		startInitTournamentGameTime = Time.time;
		float time = (float)(finishInitTournamentGameTime - startInitTournamentGameTime);

		if (TournamentTimer != null)
		{
			TournamentTimer.text = Utils.getDateTime((int)time, true, true, true, true, true, true);
		}
		isTournamentTimerPaused = false;

		if (time < 0)
		{
			StartTournamentTimer(0);
		}
		else
		{
			RootControl.OnUpdate += OnTournamentTimerUpdate;
		}
	}

	/// <summary>
	/// On reaching the finish, StartTournamentTimer(0) stops this handler and shows the results
	/// text instead of starting a new period.
	/// </summary>
	private void OnTournamentTimerUpdate(object sender, System.EventArgs args)
	{
		startInitTournamentGameTime = startInitTournamentGameTime + Time.deltaTime;
		int timer = (int)(finishInitTournamentGameTime - startInitTournamentGameTime);
		if (TournamentTimer != null)
		{
			TournamentTimer.text = Utils.getDateTime(timer, true, true, true, true, true, true);
		}

		if (startInitTournamentGameTime >= finishInitTournamentGameTime)
		{
			StartTournamentTimer(0);
		}
	}

	#endregion
}
