/*
 * Lists the rank frames, ids 2 to 30, under a scrollable panel and marks as active the ones the
 * current person's SkillId reaches. Init finds the controls and then builds the frames, and Show
 * refreshes activity, panel height, medal counts and frame text before the base show. The arrow
 * buttons switch person and then recompute which frames are active.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;


//Форма, отображающая список мешков, к которым будет иметь доступ игрок.
internal class LobbyRankForm : PersonGuiForm
{
    //Кнопки прокручивания мешков вправо и влево.
    private Button leftArrow;
    private Button rightArrow;

    //Группа, куда будут располагаться объекты всех мешков

    private GuiControl Panel;
    private GridLayoutGroup Grid;

    private DailyQuestMedalFrame dailyMedalFrame;
    /// <summary>
    /// Built once by AddFrames and exposed to scrolling through GetFrame and GetFramesCount.
    /// </summary>
    private List<RankFrame> frames = new List<RankFrame>();
    private ScrollRect scroller;

    public LobbyRankForm(FormManager formManager, EntityManager entityManager, PlayerPersistentData playerData, AppConfig config, Profiler profiler, NetworkManager networkManager)
        : base(formManager, networkManager, entityManager, config, profiler, playerData) { }

	/// <summary>
	/// Needs InitControls to have found the left arrow.
	/// </summary>
	protected override GameObject GetDefaultGuiControl()
	{
		return leftArrow.gameObject;
	}

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.Rank; }
    }

    public override string PrefabName
    {
        get { return "LobbyRankForm"; }
    }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        if (Root == null || RootControl == null)
            return;
        // AddFrames runs after InitControls because it needs the Panel found there; without a
        // panel no frames are made.
        InitControls();
        AddFrames();
    }

    public void InitControls()
    {
        GuiControl left = RootControl.Find("Left");
        if(left != null)
        {
            Panel = left.Find("Panel");
            GuiControl view = left.Find("ScrollView");
            if (view != null)
            {
                scroller = view.GetComponent<ScrollRect>();
            }
        }
        
        if(Panel != null)
        {
            Grid = Panel.GetComponent<GridLayoutGroup>();
        }

        GuiControl person = RootControl.Find("PersonFrame");
        if(person != null)
        {
            personFrame = new PersonFrame(person, entityManager, localizationManager, playerData, formManager, RootControl.Find("VagonPanel"));
        }

        GuiControl leftArrowGui = RootControl.Find("LeftArrow");
        if(leftArrowGui != null)
        {
            leftArrow = leftArrowGui.GetComponent<Button>();
            if(leftArrow != null)
            {
                // Activity is recomputed right after the person switch, so the frames follow the
                // newly selected person.
                leftArrow.onClick.AddListener(() =>
                {
                    MoveToPrevPerson();
                    UpdatePerson();
                });
            }
        }

        GuiControl rightArrowGui = RootControl.Find("RightArrow");
        if(rightArrowGui != null)
        {
            rightArrow = rightArrowGui.GetComponent<Button>();
            if(rightArrow != null)
            {
                rightArrow.onClick.AddListener(() =>
                {
                    MoveToNextPerson();
                    UpdatePerson();
                });
            }
        }
        CreateDailyMedalFrame();
        RootControl.OnUpdate += OnUpdate;

        ScrollHelper helper = Root.AddComponent<ScrollHelper>();
        helper.Initialize(this, ScrollRect, true, scroller, true);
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
        if (Panel != null)
        {
            // Ids run from 2 to 30, which gives 29 frames, all created inactive.
            for (int i = 2; i < 31; i++)
            {
                RankFrame frame = new RankFrame(formManager, localizationManager);
                frame.SetItemFrame(Panel.Transform);
                frame.Id = i;
                frame.Active = false;
                frame.Enable();
                frames.Add(frame);
            }
        }
    }

    /// <summary>
    /// Writes each frame's Id back through its setter with the same value, so the setter runs again
    /// for every frame.
    /// </summary>
    public void ReInitText()
    {
        if(frames != null)
        {
	        for (int i = 0; i < frames.Count; i++)
	        {
	        	frames[i].Id = frames[i].Id;
	        }
		}
    }

    /// <summary>
    /// Unlike the lobby panel, every child is counted, active or not. For example, 29 frames with
    /// cell height 120, spacing 10 and padding 20 + 20 give 40 + 3480 + 280 = 3800.
    /// </summary>
    public void UpdatePanelSize()
    {
        if(Panel == null || Grid == null)
        {
            return;
        }

        int childCount = Panel.Transform.childCount;

        float requiredHeight = Grid.padding.top + Grid.padding.bottom;

        requiredHeight += Grid.cellSize.y * childCount + Grid.spacing.y * (childCount - 1);

        Panel.GetComponent<RectTransform>().sizeDelta = new Vector2(Panel.GetComponent<RectTransform>().sizeDelta.x, requiredHeight);
    }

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
            dailyMedalFrame.SetData(playerData.DailyQuestGoldMedal, playerData.DailyQuestSilverMedal, playerData.DailyQuestBronzeMedal);
        }
    }

    /// <summary>
    /// The frames and panel are refreshed before base.Show, so the form opens already up to date.
    /// </summary>
    public override void Show()
    {
        UpdatePerson();
		UpdatePanelSize();
        SetDailyMedalCount();
        ReInitText();
        base.Show();
    }

    /// <summary>
    /// Делает вагоны, полностью или частично приобретённые данным пользователем, активными.
    /// </summary>
    private void UpdatePerson()
    {
        if(playerData != null)
        {
            LobbyPersonInfo info = playerData.GetPerson();
            if(info != null)
            {
                for(int i = 0; i < frames.Count; i++)
                {
                    // A frame is active when SkillId is at least its Id. For example, SkillId 5
                    // activates ids 2 to 5 (four frames), and any SkillId below 2 activates none.
                    frames[i].Active = info.SkillId >= frames[i].Id;
                }
            }
        }
    }

    /// <summary>
    /// Only the panel references are dropped here before the base dispose.
    /// </summary>
    public override void Dispose()
    {
        Panel = null;
        Grid = null;
        base.Dispose();
    }

    private void OnUpdate(object sender, System.EventArgs e)
    {
        SwipePerson();
    }

    protected override void OnPersonChanged(object sender, INetworkManager networkManager)
    {
        base.OnPersonChanged(sender, networkManager);
    }

    /// <summary>
    /// The scroll area is the full screen minus 300 units scaled by ScreenCoef. For example, a
    /// height of 1080 with a coefficient of 1.5 gives 630.
    /// </summary>
    protected override Rect ScrollRect
    {
        get { return new Rect(0, 0, Screen.width, Screen.height - 300 * config.ScreenCoef); }
    }
}
