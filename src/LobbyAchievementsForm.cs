/*
 * Lobby screen that lists the selected person's achievements in a vertically scrolling grid, next
 * to a person frame and a daily quest medal counter. Init looks up the controls once. Show and
 * each arrow click rebuild the list through AddFrames, which reuses existing AchievementFrame
 * objects, creates only the extra ones it needs and disables leftovers. After filling the list,
 * AddFrames re-registers the scroll items and resizes the panel to fit the rows. A per-update hook
 * lets the player switch person by swiping, and ScrollHelper limits scrolling to a screen area
 * that leaves out a bottom strip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal class LobbyAchievementsForm : PersonGuiForm
{
	private Button leftArrow;

	private Button rightArrow;

	private GuiControl Panel;

	private GridLayoutGroup Grid;

	private Text Title;

	private DailyQuestMedalFrame dailyMedalFrame;

	/// <summary>
	/// Pool of frames kept across refreshes; entries beyond the current achievement count stay in
	/// the list but disabled.
	/// </summary>
	private List<AchievementFrame> frames = new List<AchievementFrame>();

	private ScrollRect scroller;

	/// <summary>
	/// Scroll items are rebuilt from Panel on every AddFrames call and cleared first, so old
	/// entries do not pile up.
	/// </summary>
	private List<GuiElement> elements = new List<GuiElement>();

	public LobbyAchievementsForm(FormManager formManager, EntityManager entityManager, PlayerPersistentData playerData, AppConfig config, Profiler profiler, NetworkManager networkManager)
		: base(formManager, networkManager, entityManager, config, profiler, playerData)
	{
	}

	public override GuiSceneType Scene
	{
		get
		{
			return GuiSceneType.Lobby;
		}
	}

	protected override GameObject GetDefaultGuiControl()
	{
		return leftArrow.gameObject;
	}

	public override FormType Type
	{
		get
		{
			return FormType.Achievements;
		}
	}

	public override string PrefabName
	{
		get
		{
			return "LobbyAchievementsForm";
		}
	}

	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);
		// Controls are looked up only when the prefab root exists; otherwise the form stays
		// without them.
		if (Root == null || RootControl == null)
		{
			return;
		}
		InitControls();
	}

	public void InitControls()
	{
		GuiControl guiControl = RootControl.Find("Left");
		if (guiControl != null)
		{
			Panel = guiControl.Find("Panel");
			GuiControl guiControl2 = guiControl.Find("ScrollView");
			if (guiControl2 != null)
			{
				scroller = guiControl2.GetComponent<ScrollRect>();
			}
		}
		GuiControl guiControl3 = RootControl.Find("PersonFrame");
		if (guiControl3 != null)
		{
			personFrame = new PersonFrame(guiControl3, entityManager, localizationManager, playerData, formManager, RootControl.Find("VagonPanel"));
		}
		GuiControl guiControl4 = RootControl.Find("LeftArrow");
		if (guiControl4 != null)
		{
			leftArrow = guiControl4.GetComponent<Button>();
			if (leftArrow != null)
			{
				// The person is switched first and the frames rebuilt afterwards, so they show the
				// newly selected person's achievements.
				leftArrow.onClick.AddListener(delegate
				{
					MoveToPrevPerson();
					AddFrames();
				});
			}
		}
		GuiControl guiControl5 = RootControl.Find("RightArrow");
		if (guiControl5 != null)
		{
			rightArrow = guiControl5.GetComponent<Button>();
			if (rightArrow != null)
			{
				rightArrow.onClick.AddListener(delegate
				{
					MoveToNextPerson();
					AddFrames();
				});
			}
		}
		CreateDailyMedalFrame();
		// Runs on every update so SwipePerson can react to swipe input while the form exists.
		RootControl.OnUpdate += OnUpdate;
		ScrollHelper scrollHelper = Root.AddComponent<ScrollHelper>();
		scrollHelper.Initialize(this, ScrollRect, true, scroller, true);
	}

	public override GuiElement GetFrame(int index)
	{
		return frames[index];
	}

	public override int GetFramesCount()
	{
		return frames.Count;
	}

	public void AddFrames()
	{
		if (!(Panel == null) && playerData != null)
		{
			AchievementCollection achievements = playerData.GetPerson().Achievements;
			int num = 0;
			foreach (PersonAchievement p in achievements.personAchievements.Values)
			{
				// Frame num is reused when it exists; otherwise a new one is created under Panel.
				// Example: 5 achievements with 3 pooled frames updates 3 and adds 2.
				if (num < frames.Count)
				{
					frames[num].Id = p.AchId;
					frames[num].IconId = p.AchIconId;
					frames[num].Complete = p.bComplete;
					// Progress is stored as a fraction, e.g. 3 of 4 gives 0.75.
					frames[num].Progress = (float)p.Progress / (float)p.MaxProgress;
					frames[num].SetRewardValue(p.rewards);
					frames[num].Enable();
				}
				else
				{
					AchievementFrame achievementFrame = new AchievementFrame(formManager, localizationManager);
					achievementFrame.SetItemFrame(Panel.Transform);
					achievementFrame.Id = p.AchId;
					achievementFrame.IconId = p.AchIconId;
					achievementFrame.Complete = p.bComplete;
					achievementFrame.Progress = (float)p.Progress / (float)p.MaxProgress;
					achievementFrame.SetRewardValue(p.rewards);
					achievementFrame.Enable();
					frames.Add(achievementFrame);
				}
				num++;
			}
			// Frames left over from a person with more achievements are hidden rather than
			// destroyed.
			for (int j = num; j < frames.Count; j++)
			{
				frames[j].Disable();
			}
			// Grid is fetched here, so UpdatePanelSize does nothing until AddFrames has run once
			// with a Panel.
			Grid = Panel.GetComponent<GridLayoutGroup>();
			elements.Clear();
			InitScrollItems(elements, Panel);
			UpdatePanelSize();
		}
	}

	public void UpdatePanelSize()
	{
		if (!(Panel == null) && !(Grid == null))
		{
			// Height is the vertical padding plus childCount cells plus the spacing between them;
			// e.g. padding 10+10, cell 100, spacing 5 and 3 children give 20+300+10 = 330.
			int childCount = Panel.Transform.childCount;
			float num = Grid.padding.top + Grid.padding.bottom;
			num += Grid.cellSize.y * (float)childCount + Grid.spacing.y * (float)(childCount - 1);
			// Only the height changes; the current width is kept.
			Panel.GetComponent<RectTransform>().sizeDelta = new Vector2(Panel.GetComponent<RectTransform>().sizeDelta.x, num);
		}
	}

	private void CreateDailyMedalFrame()
	{
		GuiControl guiControl = RootControl.Find("MedalFrameHolder");
		if (guiControl != null)
		{
			dailyMedalFrame = new DailyQuestMedalFrame(formManager, localizationManager, config);
			dailyMedalFrame.SetItemFrame(guiControl.transform);
			dailyMedalFrame.Enable();
		}
	}

	private void SetDailyMedalCount()
	{
		if (dailyMedalFrame != null && playerData != null)
		{
			// Medal counts are read from player data each time the form is shown.
			dailyMedalFrame.SetData(playerData.DailyQuestGoldMedal, playerData.DailyQuestSilverMedal, playerData.DailyQuestBronzeMedal);
		}
	}

	public override void Show()
	{
		// Rebuilds from the current player data before the base form is shown.
		AddFrames();
		UpdatePanelSize();
		SetDailyMedalCount();
		base.Show();
	}

	public override void Dispose()
	{
		Panel = null;
		Grid = null;
		base.Dispose();
	}

	private void OnUpdate(object sender, EventArgs e)
	{
		SwipePerson();
	}

	protected override void OnPersonChanged(object sender, INetworkManager networkManager)
	{
		base.OnPersonChanged(sender, networkManager);
	}

	protected override Rect ScrollRect
	{
		get
		{
			// The scroll area covers the full width and the screen height minus 300 units scaled
			// by ScreenCoef; e.g. a height of 1080 with coefficient 1 gives 780.
			return new Rect(0f, 0f, Screen.width, (float)Screen.height - 300f * config.ScreenCoef);
		}
	}
}
