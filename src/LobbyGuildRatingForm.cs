/*
 * Runs the lobby screen that lists guild ratings. Toggles choose a measure (score, efficiency,
 * kills, deaths or guild wars) and a period (today, week or tournament). Each new choice sends a
 * request through the lobby RPC listener, and the answer arrives in OnGuildRatingListReceived.
 * That handler rebuilds the row frames under Panel, adds two pinned copies of the player's own
 * guild and hands them to the scroll controller. InitControls must run first, from Init, because
 * it finds the controls, wires the listeners and subscribes to the lobby events that Dispose
 * removes. Three countdowns hook RootControl.OnUpdate while the form is shown, and Hide and Show
 * pause and resume them.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.CommonServerData.Entries;

/// <summary>
/// Форма Рейтинга гильдий
/// </summary>
internal class LobbyGuildRatingForm : GuiForm
{
	#region Fields

	/// <summary>
	/// Панель данных
	/// </summary>
	GuiControl Panel;
	/// <summary>
	/// Layout of Panel, found in InitControls; UpdatePanelSize reads its padding, cell size and
	/// spacing to compute the panel height.
	/// </summary>
	GridLayoutGroup Grid;
	
	/// <summary>
	/// Заголовок
	/// </summary>
	Text Title;
	/// <summary>
	/// Таймер обратного отсчета до обновления дневного рейтинга
	/// </summary>
	Text TodayTimer;
	/// <summary>
	/// Таймер обратного отсчета до обновления недельного рейтинга
	/// </summary>
	Text WeekTimer;
	/// <summary>
	/// Таймер обратного отсчёта до окончания текущего турнира
	/// </summary>
	Text TournamentTimer;
	
	/// <summary>
	/// Parents for the two pinned copies of the player's guild row; the list is only rebuilt when
	/// both of these are set.
	/// </summary>
	Transform topPanel;
	Transform botPanel;
	/// <summary>
	/// Scroll controller that receives the pinned top and bottom frames and the in-list frame of
	/// the player's guild, and is reset and animated after each rebuild.
	/// </summary>
	RatingScrollController scrlCtrl;

	/// <summary>
	/// 1-based position of the player's guild, or -1 until a list containing that guild arrives;
	/// UpdatePanelSize reserves one extra row when this lies past the rows on the panel.
	/// </summary>
	private int MyPersonPlace = -1;

	/// <summary>
	/// Row frames owned by this form; DestroyAllFrames disposes and clears them before each rebuild
	/// and on Dispose.
	/// </summary>
	List<GuiFrame> frames = new List<GuiFrame>();
	
	/// <summary>
	/// Measure toggles followed by period toggles; each handler acts only when its toggle turns on
	/// and its value differs from the current one.
	/// </summary>
	Toggle scoreButton;
	Toggle efficiencyButton;
	Toggle killsButton;
	Toggle deathButton;
	Toggle guildWarsButton;
	Toggle weekButton;
	Toggle todayButton;
	Toggle tournamentButton;
	Button ratingButton;
	/// <summary>
	/// DarkMask child of the tournament toggle, found in InitControls and cleared on Dispose.
	/// </summary>
	GuiControl tournamentMaskGui;
	/// <summary>
	/// Header panels: the guild-wars one is shown only for the GuildWars measure, the other one for
	/// every other measure.
	/// </summary>
	GuiControl topRatingPanel;
	GuiControl topGuildWarsPanel;

	/// <summary>
	/// Pinned copies of the player's guild row under topPanel and botPanel, disposed together with
	/// the list frames.
	/// </summary>
	GuildRatingFrame frt;
	GuildRatingFrame frb;

	ILogger logger;

	// оставшееся время до обновления дневного рейтинга
	bool isTimerStarted = false;
	/// <summary>
	/// Set by PauseTimer while a started timer is unhooked, so ResumeTimer knows to hook it back;
	/// the started flag stays true meanwhile.
	/// </summary>
	bool isTimerPaused = false;
	/// <summary>
	/// Seconds in a day (24 * 3600); the today countdown restarts with this length each time it
	/// runs out.
	/// </summary>
	private const float DAY_SEC = 86400;

	// оставшееся время до обновления недельного рейтинга
	bool isWeekTimerStarted = false;
	bool isWeekTimerPaused = false;
	/// <summary>
	/// Seconds in seven days (7 * 86400); the week countdown restarts with this length.
	/// </summary>
	private const float WEEK_SEC = 604800;

	// оставшееся время до окончания турнира
	bool isTournamentTimerStarted = false;
	/// <summary>
	/// Paused flag for the tournament countdown, with the same role as the day and week flags.
	/// </summary>
	bool isTournamentTimerPaused = false;

	/// <summary>
	/// Current choices used for every request; their defaults match what AskDefaultRating selects.
	/// </summary>
	private RatingPeriodType period = RatingPeriodType.Today;
	private RatingMeasureType measure = RatingMeasureType.Efficiency;

	/// <summary>
	/// Own-guild entries from the last rating answer; only the first entry is read.
	/// </summary>
	private List<PlayerGuildRatingInfo> players = new List<PlayerGuildRatingInfo>();

	#endregion

	#region .ctor

	/// <summary>
	/// Only the logger is kept here; the other services are passed to the base form.
	/// </summary>
	public LobbyGuildRatingForm(FormManager formManager, EntityManager entityManager, NetworkManager networkManager, AppConfig cfg, Profiler profiler, ILogger logger, PlayerPersistentData playerData)
		: base(formManager, networkManager, entityManager, playerData)
	{
		this.logger = logger;
	}
	#endregion

	protected override UnityEngine.GameObject GetDefaultGuiControl()
	{
		// The score toggle is the control selected by default.
		return scoreButton.gameObject;
	}

	#region Properties

	/// <summary>
	/// Тип сцены
	/// </summary>
	public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
	/// <summary>
	/// Тип формы
	/// </summary>
	public override FormType Type { get { return FormType.GuildRatingForm; } }
	/// <summary>
	/// Префаб формы
	/// </summary>
	public override string PrefabName { get { return "LobbyGuildRatingForm"; } }

	#endregion	
	
	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);
		// Without a loaded root there are no controls to find, so setup stops before InitControls.
		if (Root == null || RootControl == null) return;

		InitControls();
	}

	#region Init Controls

	/// <summary>
	/// Looks up each control by child name and skips any that is missing. A period toggle found
	/// without its Timer child leaves that countdown text unset, and the timer methods then skip
	/// their text updates.
	/// </summary>
	public void InitControls()
	{
		
		GuiControl cntr = RootControl.Find("Center");
		if (cntr != null)
		{
			Panel = cntr.Find("Panel");
		}
		if (Panel != null)
		{
			Grid = Panel.gameObject.GetComponent<GridLayoutGroup>();
		}

		GuiControl scrlView = RootControl.Find("ScrollView");
		if (scrlView != null)
		{
			scrlCtrl = scrlView.gameObject.GetComponent<RatingScrollController>();
		}

		GuiControl topPan = RootControl.Find("TopFrame");
		if (topPan != null)
		{
			topPanel = topPan.Transform;
		}

		GuiControl botPan = RootControl.Find("BotFrame");
		if (botPan != null)
		{
			botPanel = botPan.Transform;
		}
		
		GuiControl rBtn = RootControl.Find("RatingButton");
		if (rBtn != null)
		{
			ratingButton = rBtn.gameObject.GetComponent<Button>();
			if (ratingButton != null)
			{
				// Leaves this form before opening the general rating form.
				ratingButton.onClick.AddListener(() =>
				{
					formManager.OnFormBack();
					FormOpenButtonClick(FormType.Rating);
				});
			}
		}
		
		GuiControl toggle = RootControl.Find("ScoreButton");
		if (toggle != null)
		{
			scoreButton = toggle.gameObject.GetComponent<Toggle>();
			if (scoreButton != null)
			{
				// onValueChanged fires both when a toggle turns on and when it turns off. Only
				// turning on counts, and reselecting the current measure sends nothing, so each
				// new choice sends exactly one request, with the click sound.
				scoreButton.onValueChanged.AddListener((bool flag) =>
				{
					if (flag)
					{
						if (measure != RatingMeasureType.Score)
						{
							measure = RatingMeasureType.Score;
							SendGuildRatingRequest(period, measure, true);
						}
					}
				});
			}
		}
		GuiControl toggle1 = RootControl.Find("EfficiencyButton");
		if (toggle1 != null)
		{
			efficiencyButton = toggle1.gameObject.GetComponent<Toggle>();
			if (efficiencyButton != null)
			{
				efficiencyButton.onValueChanged.AddListener((bool flag) =>
				{
					if (flag)
					{
						if (measure != RatingMeasureType.Efficiency)
						{
							measure = RatingMeasureType.Efficiency;
							SendGuildRatingRequest(period, measure, true);
						}
					}
				});
			}
		}
		GuiControl toggle2 = RootControl.Find("KillsButton");
		if (toggle2 != null)
		{
			killsButton = toggle2.gameObject.GetComponent<Toggle>();
			if (killsButton != null)
			{
				killsButton.onValueChanged.AddListener((bool flag) =>
				{
					if (flag)
					{
						if (measure != RatingMeasureType.Kills)
						{
							measure = RatingMeasureType.Kills;
							SendGuildRatingRequest(period, measure, true);
						}
					}
				});
			}
		}
		GuiControl toggle3 = RootControl.Find("DeathsButton");
		if (toggle3 != null)
		{
			deathButton = toggle3.gameObject.GetComponent<Toggle>();
			if (deathButton != null)
			{
				deathButton.onValueChanged.AddListener((bool flag) =>
				{
					if (flag)
					{
						if (measure != RatingMeasureType.Deaths)
						{
							measure = RatingMeasureType.Deaths;
							SendGuildRatingRequest(period, measure, true);
						}
					}
				});
			}
		}
		GuiControl toggle4 = RootControl.Find("GuildWarsButton");
		if (toggle4 != null)
		{
			guildWarsButton = toggle4.gameObject.GetComponent<Toggle>();
			if (guildWarsButton != null)
			{
				guildWarsButton.onValueChanged.AddListener((bool flag) =>
					{
						if (flag)
						{
							if (measure != RatingMeasureType.GuildWars)
							{
								measure = RatingMeasureType.GuildWars;
								SendGuildRatingRequest(period, measure, true);
							}
						}
					});
			}
		}		
		
		GuiControl tglW = RootControl.Find("WeekButton");
		if (tglW != null)
		{
			weekButton = tglW.gameObject.GetComponent<Toggle>();
			if (weekButton != null)
			{
				// Same pattern for periods: a request goes out only when the chosen period
				// actually changes.
				weekButton.onValueChanged.AddListener((bool flag) =>
				{
					if (flag)
					{
						if (period != RatingPeriodType.Week)
						{
							period = RatingPeriodType.Week;
							SendGuildRatingRequest(period, measure, true);
						}
					}
				});
			}

			// The countdown text sits on a Timer child of each period toggle.
			GuiControl wt = tglW.Find("Timer");
			if (wt != null)
			{
				WeekTimer = wt.gameObject.GetComponent<Text>();
			}
		}
		GuiControl tglT = RootControl.Find("TodayButton");
		if (tglT != null)
		{
			todayButton = tglT.gameObject.GetComponent<Toggle>();
			if (todayButton != null)
			{
				todayButton.onValueChanged.AddListener((bool flag) =>
				{
					if (flag)
					{
						if (period != RatingPeriodType.Today)
						{
							period = RatingPeriodType.Today;
							SendGuildRatingRequest(period, measure, true);
						}
					}
				});
			}

			GuiControl t = tglT.Find("Timer");
			if (t != null)
			{
				TodayTimer = t.gameObject.GetComponent<Text>();
			}
		}
		
		GuiControl tournament = RootControl.Find("TournamentButton");
		if (tournament != null)
		{
			tournamentButton = tournament.gameObject.GetComponent<Toggle>();
			if (tournamentButton != null)
			{
				tournamentButton.onValueChanged.AddListener((bool flag) =>
				{
					if (flag)
					{
						if (period != RatingPeriodType.Tournament)
						{
							period = RatingPeriodType.Tournament;
							SendGuildRatingRequest(period, measure, true);
						}
					}
				});
			}

			// The tournament toggle carries both the dark mask and its own countdown text.
			tournamentMaskGui = tournament.Find("DarkMask");
			GuiControl gui = tournament.Find("Timer");
			if (gui != null)
			{
				TournamentTimer = gui.gameObject.GetComponent<Text>();
			}
		}

		topRatingPanel = RootControl.Find("RatingTop");
		topGuildWarsPanel = RootControl.Find("RatingTopGuildWars");
		// Starts hidden; SendGuildRatingRequest shows it when the GuildWars measure is requested.
		if (topGuildWarsPanel != null)
			topGuildWarsPanel.gameObject.SetActive(false);
		
		// подписываемся на необходимые события
		if (networkManager != null)
		{
			LobbyRpcListener lobby = networkManager.Lobby;
			if (lobby != null)
			{
				// Both subscriptions are undone in Dispose.
				lobby.OnGuildRatingList += OnGuildRatingListReceived;
				lobby.OnTournamentMenuInfoAnswer += TournamentMenuInfoAnswer;
			}
		}
	}

	/// <summary>
	/// Turning the toggles on fires their handlers. These send a request only if the measure or
	/// period had been set to something else, so after another choice a request can go out both
	/// from a handler and from the explicit call here, which plays no sound.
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
		
		SendGuildRatingRequest(RatingPeriodType.Today, RatingMeasureType.Efficiency, false);
	}
	
	/// <summary>
	/// Disposes every list frame and both pinned frames and nulls the pinned ones, so a repeated
	/// call finds nothing left to dispose.
	/// </summary>
	private void DestroyAllFrames()
	{
		for (int i = 0; i < frames.Count; ++i)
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
	/// Returns the first own-guild entry, or null when the list is null or empty; a null result
	/// means no own-guild rows are built.
	/// </summary>
	private PlayerGuildRatingInfo GetPlayerGuildInfo()
	{
		if (players != null && players.Count > 0)
		{
			return players[0];
		}

		return null;
	}

	/// <summary>
	/// None of the answer's values are read: any tournament answer stops the tournament countdown,
	/// disables the tournament toggle and clears its text.
	/// </summary>
	private void TournamentMenuInfoAnswer(TournamentState state, bool isBuy, float timer, int itemId, int emeraldPrice, int goldPrice, int duration, int lifeLimit, bool isPremium, int minRank, int errorCode)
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
	#endregion

	#region Guild Rating

	/// <summary>
	/// The rebuild runs only when Panel, the scroll controller and both pinned parents exist;
	/// ShowFrames, UpdatePanelSize and the scroll reset run in either case.
	/// </summary>
	private void OnGuildRatingListReceived(List<GuildRatingInfo> rating, List<PlayerGuildRatingInfo> playerGuildList)
	{
		GuildRatingFrame sameFrame = null;
		// удаляем все старые
		if (Panel != null && scrlCtrl != null && topPanel != null && botPanel != null)
		{
			// The own guild is the first entry of the second list; its position is 1-based,
			// matching i + 1 for row i.
			players = playerGuildList;
			PlayerGuildRatingInfo player = GetPlayerGuildInfo();
			
			DestroyAllFrames();

			// создаем и заполняем новые
			for (int i = 0; i < rating.Count; ++i)
			{
				// Example: position 3 marks row i = 2 as the player's guild, and that frame is
				// later handed to the scroll controller.
				bool sameData = false;
				if (player != null && player.position == i + 1)
				{
					sameData = true;
				}

				GuildRatingFrame frame = new GuildRatingFrame(formManager, localizationManager);
				frame.SetItemFrame(Panel.Transform);

				// GuildWars rows carry wins, losses, draws and the guild-wars efficiency plus an
				// extra true flag; all other measures carry score, efficiency, kills and deaths.
				GuildRatingData s;
				if (measure == RatingMeasureType.GuildWars)
				{
					s = new GuildRatingData(i + 1, rating[i].rank, rating[i].name, rating[i].wins, rating[i].looses, rating[i].draw, rating[i].gwEfficiency, sameData, true);
				}
				else
				{
					s = new GuildRatingData(i + 1, rating[i].rank, rating[i].name, rating[i].score, rating[i].efficiency, rating[i].kill, rating[i].death, sameData);
				}
				frame.SetData(s, measure);
				// Frames are created disabled and are enabled together by ShowFrames once the list
				// is complete.
				frame.Disable();

				frames.Add(frame);

				if (sameData)
				{
					sameFrame = frame;
				}
			}

			// если с сервера пришла информация о тек гильдии, то добавляем данные ее кадров
			if (player != null)
			{
				// если таки не было нужной информации в рейтинге
				if (sameFrame == null && playerGuildList.Count > 0)
				{
					PlayerGuildRatingInfo first = playerGuildList[0];
					if (first != null)
					{
						GuildRatingFrame frame = new GuildRatingFrame(formManager, localizationManager);
						frame.SetItemFrame(Panel.Transform);

						GuildRatingData s;
						if (measure == RatingMeasureType.GuildWars)
						{
							s = new GuildRatingData(first.position, first.rank, first.name, first.wins, first.looses, first.draw, first.gwEfficiency, true, true);
						}
						else
						{
							s = new GuildRatingData(first.position, first.rank, first.name, first.score, first.efficiency, first.kill, first.death, true);
						}
						frame.SetData(s, measure);
						frame.Disable();

						frames.Add(frame);
						sameFrame = frame;
					}
				}

				// The pinned top and bottom rows show the same own-guild data, and their item
				// frames become the scroll controller's top and bottom.
				frt = new GuildRatingFrame(formManager, localizationManager);
				var tempFrame = frt.SetItemFrame(topPanel);
				scrlCtrl.top = tempFrame;
				GuildRatingData info;
				if (measure == RatingMeasureType.GuildWars)
				{
					info = new GuildRatingData(player.position, player.rank, player.name, player.wins, player.looses, player.draw, player.gwEfficiency, true, true);
				}
				else
				{
					info = new GuildRatingData(player.position, player.rank, player.name, player.score, player.efficiency, player.kill, player.death, true);
				}

				frt.SetData(info, measure);
				frt.Disable();

				frb = new GuildRatingFrame(formManager, localizationManager);
				var tempFrame1 = frb.SetItemFrame(botPanel);
				scrlCtrl.bottom = tempFrame1;
				GuildRatingData info1;
				if (measure == RatingMeasureType.GuildWars)
				{
					info1 = new GuildRatingData(player.position, player.rank, player.name, player.wins, player.looses, player.draw, player.gwEfficiency, true, true);
				}
				else
				{
					info1 = new GuildRatingData(player.position, player.rank, player.name, player.score, player.efficiency, player.kill, player.death, true);
				}
				
				frb.SetData(info1, measure);
				frb.Disable();
				
				scrlCtrl.GuildPlayerFrame = sameFrame;

				// Kept so UpdatePanelSize can add a row for a guild placed beyond the list.
				MyPersonPlace = player.position;
			}
		}
		
		// Runs even when no rebuild happened, so the existing frames are enabled and the panel
		// size is recomputed.
		ShowFrames();
		UpdatePanelSize();
		if (scrlCtrl != null)
		{
			scrlCtrl.ResetPosition();
			scrlCtrl.Animate();
		}
	}

	/// <summary>
	/// Добавить кадры в скролл вью
	/// </summary>
	public void AddFrames()
	{
		// Fills the list with generated rows instead of server data, choosing one of two layouts
		// at random; Random.Range with int bounds excludes the upper bound, so rnd is 0 or 1.
		if (Panel != null && scrlCtrl != null && topPanel != null && botPanel != null)
		{
			int rnd = UnityEngine.Random.Range(0, 2);
			if (rnd == 0)
			{
				// много тестовых данных
				for (int i = 0; i < 101; ++i)
				{
					GuildRatingFrame frame = new GuildRatingFrame(formManager, localizationManager);
					frame.SetItemFrame(Panel.Transform);
					// Layout 0 has 101 rows. Rows 0 to 99 are scored (100 - i) * 100, from 10000
					// down to 100. The last row is the player, with position 1200 and score (101 -
					// 100) * 100 = 100, and MyPersonPlace becomes 101.
					if (i != 100)
					{
						GuildRatingData gInfo = new GuildRatingData(i + 1, 2, "Player " + (i + 1), (100 - i) * 100, 0, 0, 0, false);
						frame.SetData(gInfo, measure);
					}
					else
					{
						GuildRatingData gInfo = new GuildRatingData(1200, 2, "My Player", (101 - i) * 100, 0, 0, 0, true);
						frame.SetData(gInfo, measure);
						
						GuildRatingFrame topFrame = new GuildRatingFrame(formManager, localizationManager);
						var tempFrame = topFrame.SetItemFrame(topPanel);
						scrlCtrl.top = tempFrame;
						gInfo = new GuildRatingData(1200, 2, "My Player", (101 - i) * 100, 0, 0, 0, true);
						topFrame.SetData(gInfo, measure);
						// Unlike in the server path, these pinned frames are enabled at once and
						// are not stored in frt or frb.
						topFrame.Enable();

						GuildRatingFrame bottomFrame = new GuildRatingFrame(formManager, localizationManager);
						var tempFrame1 = bottomFrame.SetItemFrame(botPanel);
						scrlCtrl.bottom = tempFrame1;
						gInfo = new GuildRatingData(1200, 2, "My Player", (101 - i) * 100, 0, 0, 0, true);
						bottomFrame.SetData(gInfo, measure);
						bottomFrame.Enable();
						
						scrlCtrl.GuildPlayerFrame = frame;

						MyPersonPlace = i + 1;
					}
					frame.Disable();
					frames.Add(frame);
				}
			}
			else
			{
				// на тестировании оно более удобно
				for (int i = 0; i < 100; ++i)
				{
					GuildRatingFrame frame = new GuildRatingFrame(formManager, localizationManager);
					frame.SetItemFrame(Panel.Transform);
					// Layout 1 has 100 rows, with row 20 marked as the player at position 21 and
					// score (100 - 20) * 100 = 8000.
					if (i != 20)
					{
						GuildRatingData gInfo = new GuildRatingData(i + 1, 2, "Player " + (i + 1), (100 - i) * 100, 0, 0, 0, false);
						frame.SetData(gInfo, measure);
					}
					else
					{
						GuildRatingData gInfo = new GuildRatingData(i + 1, 2, "My Player", (100 - i) * 100, 0, 0, 0, true);
						frame.SetData(gInfo, measure);
						
						GuildRatingFrame topFrame = new GuildRatingFrame(formManager, localizationManager);
						var tempFrame = topFrame.SetItemFrame(topPanel);
						scrlCtrl.top = tempFrame;
						gInfo = new GuildRatingData(i + 1, 2, "My Player", (100 - i) * 100, 0, 0, 0, true);
						topFrame.SetData(gInfo, measure);
						topFrame.Enable();

						GuildRatingFrame bottomFrame = new GuildRatingFrame(formManager, localizationManager);
						var tempFrame1 = bottomFrame.SetItemFrame(botPanel);
						scrlCtrl.bottom = tempFrame1;
						gInfo = new GuildRatingData(i + 1, 2, "My Player", (100 - i) * 100, 0, 0, 0, true);
						bottomFrame.SetData(gInfo, measure);
						bottomFrame.Enable();
						
						scrlCtrl.GuildPlayerFrame = frame;

						MyPersonPlace = i + 1;
					}
					frame.Disable();
					frames.Add(frame);
				}
			}
		}
	}

	/// <summary>
	/// Установить размер панели исходя из количества кадров
	/// </summary>
	public void UpdatePanelSize()
	{
		// Height is the top and bottom padding plus one cell per item and one spacing between
		// neighbours. Example: padding 10 and 10, cell 50, spacing 5 and 3 items give 20 + 150 +
		// 10 = 180.
		if (Panel == null || Grid == null) return;
		
		int itemCount = Panel.Transform.childCount;
		// Adds a row whenever MyPersonPlace is larger than the child count; for example 101
		// children and place 250 give 102 rows.
		if (MyPersonPlace > itemCount)
		{
			itemCount += 1;
		}
		
		// нужно пересчитать все размеры
		float panelSizeY = Grid.padding.top + Grid.padding.bottom;
		panelSizeY += Grid.cellSize.y * itemCount + Grid.spacing.y * (itemCount - 1);

		// Only the height changes; the RectTransform keeps its width.
		Panel.gameObject.GetComponent<RectTransform>().sizeDelta = 
			new Vector2(Panel.gameObject.GetComponent<RectTransform>().sizeDelta.x, panelSizeY);
	}

	/// <summary>
	/// Отобразить кадры
	/// </summary>
	public void ShowFrames()
	{
		// Enables each frame in the owned list; the pinned frames are not in that list.
		if (Panel != null)
		{
			for (int i = 0; i < frames.Count; ++i)
			{
				frames[i].Enable();
			}
		}
	}

	/// <summary>
	/// Sends the numeric period and measure together with the given person type, a true flag and
	/// the login and guild identity from playerData; without a network manager or lobby listener
	/// nothing is sent.
	/// </summary>
	private void SendGuildRatingRequest(PersonType type, RatingPeriodType ratingId, RatingMeasureType fieldId)
	{
		if (networkManager != null)
		{
			LobbyRpcListener lobby = networkManager.Lobby;
			if (lobby != null)
			{
				lobby.SendGuildRatingRequest(type, (int)ratingId, (int)fieldId,
					true, playerData.LoginId, playerData.GuildId, playerData.GuildRank, playerData.GuildName);
			}
		}
	}

	/// <summary>
	/// Plays the click sound only for toggle-driven calls and switches the header panel by the
	/// fieldId argument. It then builds the request from the period and measure fields and the
	/// hero's person type, and skips the request when there is no hero or no RPG data.
	/// </summary>
	private void SendGuildRatingRequest(RatingPeriodType ratingId, RatingMeasureType fieldId, bool playSound)
	{
		if (playSound && formManager != null)
			formManager.PlaySound("btn_click");

		if (topGuildWarsPanel != null)
			topGuildWarsPanel.gameObject.SetActive(fieldId == RatingMeasureType.GuildWars);

		if (topRatingPanel != null)
			topRatingPanel.gameObject.SetActive(fieldId != RatingMeasureType.GuildWars);

		var entity = entityManager.Hero;
		if (entity != null && entity.RpgData != null)
		{
			SendGuildRatingRequest(entity.RpgData.PersonType, period, measure);
		}
	}

	#endregion

	#region Timer

	public void GetTournamentMenuInfoRequest()
	{
		if (networkManager != null)
		{
		}
	}

	#endregion

	#region Form SFM Methods

	/// <summary>
	/// Timers are resumed before the base Show, and the default rating is requested on every
	/// opening.
	/// </summary>
	public override void Show()
	{
		ResumeTimer();
		ResumeWeekTimer();
		ResumeTournamentTimer();
		GetTournamentMenuInfoRequest();
		base.Show();

		AskDefaultRating();
	}

	/// <summary>
	/// Pausing unhooks the countdowns so they do not tick while hidden; their end times stay, so
	/// time spent hidden is counted on resume.
	/// </summary>
	public override void Hide()
	{
		PauseTimer();
		PauseWeekTimer();
		PauseTournamentTimer();
		base.Hide();
	}

	/// <summary>
	/// Frames are disposed and lobby events removed before the references are cleared and the base
	/// form is disposed.
	/// </summary>
	public override void Dispose()
	{
		DestroyAllFrames();

		if (networkManager != null)
		{
			LobbyRpcListener lobby = networkManager.Lobby;
			if (lobby != null)
			{
				lobby.OnGuildRatingList -= OnGuildRatingListReceived;
				
				lobby.OnTournamentMenuInfoAnswer -= TournamentMenuInfoAnswer;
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
		efficiencyButton = null;
		killsButton = null;
		deathButton = null;
		guildWarsButton = null;
		weekButton = null;
		todayButton = null;
		tournamentButton = null;
		tournamentMaskGui = null;

		topRatingPanel = null;
		topGuildWarsPanel = null;

		base.Dispose();
	}
	#endregion

	#region Rating Today Timer Methods

	/// <summary>
	/// startInitGameTime advances each update toward finishInitGameTime; both are -1 when stopped,
	/// and only the start is reset to -1 on pause.
	/// </summary>
	private float startInitGameTime = -1;
	private float finishInitGameTime = -1;

	/// <summary>
	/// Запускает таймер
	/// </summary>
	/// <param name="timer">Время таймера для отсчета</param>
	public void StartTimer(float timer)
	{
		// Negative values are rejected. Zero clears the text without hooking updates, and a
		// positive value sets the end time to Time.time + timer. If the form is closed, the timer
		// is paused at once so that the next Show resumes it.
		if (RootControl == null || formManager == null || timer < 0) return;

		// если таймер уже запущен - останавливаем его
		if (isTimerStarted)
		{
			StopTimer();
		}

		if (TodayTimer != null)
		{
			TextControl textControl = TodayTimer.gameObject.GetComponent<TextControl>();
			if (textControl != null) { textControl.Unlocalizable = true; }
		}

		// если время равно нулю - не будем ничего отслеживать
		if (timer == 0)
		{
			if (TodayTimer != null)
			{
				TodayTimer.text = string.Empty;
			}
			return;
		}

		RootControl.OnUpdate += OnTimerUpdate;

		startInitGameTime = Time.time;
		finishInitGameTime = startInitGameTime + timer;

		if (TodayTimer != null)
		{
			TodayTimer.text = Utils.getDateTime((int)timer);
		}

		isTimerStarted = true;
		
		if (!IsOpen)
		{
			PauseTimer();
		}
	}

	/// <summary>
	/// Останавливает таймер (в конец текущей сессии)
	/// </summary>
	private void StopTimer()
	{
		// Unhooks the update handler, clears both times and the text, and marks the timer as not
		// started.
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
	/// Приостанавливает таймер (в конец текущей сессии)
	/// </summary>
	private void PauseTimer()
	{
		// если уже запущен то останавливаем процесс
		if (RootControl != null && isTimerStarted)
		{
			RootControl.OnUpdate -= OnTimerUpdate;
			startInitGameTime = -1;

			isTimerPaused = true;
		}
	}
	/// <summary>
	/// Возобновляем таймер (в конец текущей сессии)
	/// </summary>
	private void ResumeTimer()
	{
		// Remaining time comes from the saved end time: an end of 1000 and Time.time 400 give 600
		// seconds. On the overdue path this handler is added, and StartTimer's call to StopTimer
		// removes it before adding it again, so one subscription remains.
		if (RootControl == null || formManager == null || !isTimerPaused)
		{
			return;
		}

		RootControl.OnUpdate += OnTimerUpdate;

		startInitGameTime = Time.time;
		float sec = finishInitGameTime - startInitGameTime;
		if (TodayTimer != null)
		{
			TodayTimer.text = Utils.getDateTime((int)sec);
		}
		isTimerPaused = false;

		if (sec < 0)
		{
			// sec is negative here, so DAY_SEC + sec is a day minus the overdue time. With 100
			// seconds overdue it restarts at 86400 - 100 = 86300.
			StartTimer(DAY_SEC + sec);
			return;
		}
	}

	/// <summary>
	/// Если событие срабатывает - значит еще не вышло время таймера
	/// </summary>
	void OnTimerUpdate(object sender, EventArgs args)
	{
		// Accumulates frame time instead of reading Time.time. Once the running value reaches the
		// end time, the countdown restarts for a full day.
		startInitGameTime += Time.deltaTime;

		int sec = (int)(finishInitGameTime - startInitGameTime);

		if (TodayTimer != null)
		{
			TodayTimer.text = Utils.getDateTime(sec);
		}

		if (startInitGameTime >= finishInitGameTime)
		{
			StartTimer(DAY_SEC);
		}
	}

	#endregion

	#region Rating Week Timer Methods

	/// <summary>
	/// Current and end times for the week countdown, -1 when stopped; only the current time is
	/// reset on pause.
	/// </summary>
	private float startInitWeekGameTime = -1;
	private float finishInitWeekGameTime = -1;

	/// <summary>
	/// Запускает таймер
	/// </summary>
	/// <param name="timer">Время таймера для отсчета</param>
	public void StartWeekTimer(float timer)
	{
		// Same flow as StartTimer, with the week text formatted through getDateTime with its
		// second argument set to true.
		if (RootControl == null || formManager == null || timer < 0) return;

		// если таймер уже запущен - останавливаем его
		if (isWeekTimerStarted)
		{
			StopWeekTimer();
		}

		if (WeekTimer != null)
		{
			TextControl textControl = WeekTimer.gameObject.GetComponent<TextControl>();
			if (textControl != null) { textControl.Unlocalizable = true; }
		}

		// если время равно нулю - не будем ничего отслеживать
		if (timer == 0)
		{
			if (WeekTimer != null)
			{
				WeekTimer.text = string.Empty;
			}
			return;
		}

		RootControl.OnUpdate += OnWeekTimerUpdate;

		startInitWeekGameTime = Time.time;
		finishInitWeekGameTime = startInitWeekGameTime + timer;

		if (WeekTimer != null)
		{
			WeekTimer.text = Utils.getDateTime((int)timer, true);
		}

		isWeekTimerStarted = true;

		if (!IsOpen)
		{
			PauseWeekTimer();
		}
	}

	/// <summary>
	/// Останавливает таймер (в конец текущей сессии)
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
	/// Приостанавливает таймер (в конец текущей сессии)
	/// </summary>
	private void PauseWeekTimer()
	{
		// если уже запущен то останавливаем процесс
		if (RootControl != null && isWeekTimerStarted)
		{
			RootControl.OnUpdate -= OnWeekTimerUpdate;
			startInitWeekGameTime = -1;

			isWeekTimerPaused = true;
		}
	}
	/// <summary>
	/// Возобновляем таймер (в конец текущей сессии)
	/// </summary>
	private void ResumeWeekTimer()
	{
		if (RootControl == null || formManager == null || !isWeekTimerPaused)
		{
			return;
		}

		// Hooked before the overdue check; StartWeekTimer's stop step removes it again, so the
		// handler stays subscribed once.
		RootControl.OnUpdate += OnWeekTimerUpdate;

		startInitWeekGameTime = Time.time;
		float sec = finishInitWeekGameTime - startInitWeekGameTime;
		if (WeekTimer != null)
		{
			WeekTimer.text = Utils.getDateTime((int)sec, true);
		}
		isWeekTimerPaused = false;

		if (sec < 0)
		{
			// sec is negative, so WEEK_SEC + sec subtracts the overdue time. With 50 seconds overdue
			// the new countdown is 604800 - 50 = 604750.
			StartWeekTimer(WEEK_SEC + sec);
			return;
		}
	}

	/// <summary>
	/// Если событие срабатывает - значит еще не вышло время таймера
	/// </summary>
	void OnWeekTimerUpdate(object sender, EventArgs args)
	{
		// Frame time is accumulated here; reaching the end restarts the countdown at WEEK_SEC.
		startInitWeekGameTime += Time.deltaTime;

		int sec = (int)(finishInitWeekGameTime - startInitWeekGameTime);

		if (WeekTimer != null)
		{
			WeekTimer.text = Utils.getDateTime(sec, true);
		}

		if (startInitWeekGameTime >= finishInitWeekGameTime)
		{
			StartWeekTimer(WEEK_SEC);
		}
	}

	#endregion

	#region Tournament Timer Methods

	/// <summary>
	/// Current and end times for the tournament countdown, -1 when stopped.
	/// </summary>
	private float startInitTournamentGameTime = -1;
	private float finishInitTournamentGameTime = -1;

	/// <summary>
	/// Запускает таймер
	/// </summary>
	/// <param name="timer">Время таймера для отсчета</param>
	public void StartTournamentTimer(float timer)
	{
		if (RootControl == null || formManager == null || timer < 0) return;

		// если таймер уже запущен - останавливаем его
		if (isTournamentTimerStarted)
		{
			StopTournamentTimer();
		}

		if (TournamentTimer != null)
		{
			TextControl textControl = TournamentTimer.gameObject.GetComponent<TextControl>();
			if (textControl != null) { textControl.Unlocalizable = true; }
		}

		// если время равно нулю - не будем ничего отслеживать
		if (timer == 0)
		{
			// For the tournament, a zero length shows the translated results label instead of
			// empty text.
			if (TournamentTimer != null && localizationManager != null)
			{
				TournamentTimer.text = localizationManager.Translate("lobby_rating_results");
			}
			return;
		}

		RootControl.OnUpdate += OnTournamentTimerUpdate;

		startInitTournamentGameTime = Time.time;
		finishInitTournamentGameTime = startInitTournamentGameTime + timer;

		if (TournamentTimer != null)
		{
			TournamentTimer.text = Utils.getDateTime((int)timer, true);
		}

		isTournamentTimerStarted = true;

		if (!IsOpen)
		{
			PauseTournamentTimer();
		}
	}

	/// <summary>
	/// Останавливает таймер (в конец текущей сессии)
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
	/// Приостанавливает таймер (в конец текущей сессии)
	/// </summary>
	private void PauseTournamentTimer()
	{
		// если уже запущен то останавливаем процесс
		if (RootControl != null && isTournamentTimerStarted)
		{
			RootControl.OnUpdate -= OnTournamentTimerUpdate;
			startInitTournamentGameTime = -1;

			isTournamentTimerPaused = true;
		}
	}
	/// <summary>
	/// Возобновляем таймер (в конец текущей сессии)
	/// </summary>
	private void ResumeTournamentTimer()
	{
		if (RootControl == null || formManager == null || !isTournamentTimerPaused)
		{
			return;
		}

		// Unlike the day and week resumes, the update handler is hooked only when time remains; an
		// overdue tournament goes straight to the results label and is not restarted.
		startInitTournamentGameTime = Time.time;
		float sec = finishInitTournamentGameTime - startInitTournamentGameTime;
		if (TournamentTimer != null)
		{
			TournamentTimer.text = Utils.getDateTime((int)sec, true);
		}
		isTournamentTimerPaused = false;

		if (sec < 0)
		{
			StartTournamentTimer(0);
			return;
		}
		else
		{
			RootControl.OnUpdate += OnTournamentTimerUpdate;
		}
	}

	/// <summary>
	/// Если событие срабатывает - значит еще не вышло время таймера
	/// </summary>
	void OnTournamentTimerUpdate(object sender, EventArgs args)
	{
		startInitTournamentGameTime += Time.deltaTime;

		int sec = (int)(finishInitTournamentGameTime - startInitTournamentGameTime);

		if (TournamentTimer != null)
		{
			TournamentTimer.text = Utils.getDateTime(sec, true);
		}

		if (startInitTournamentGameTime >= finishInitTournamentGameTime)
		{
			// Reaching the end does not restart the tournament: StartTournamentTimer(0) stops the
			// countdown, which unhooks this handler, and then shows the results label.
			StartTournamentTimer(0);
		}
	}

	#endregion
}
