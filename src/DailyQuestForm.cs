/*
 * Shows the player's daily quests in a horizontal row of frames together with a countdown until
 * the quests renew. Depending on Type, InitControls subscribes AddFrames to the daily-quest answer
 * of either the lobby or the client connection. For the lobby type, Show then sends the request.
 * AddFrames starts the countdown and fills frames, reusing old ones and disabling any surplus, and
 * then resizes the panel. The countdown keeps two float timestamps and advances one of them from
 * RootControl.OnUpdate until it reaches the other. TimerSetText puts the text either in the main
 * timer or in the "new quests" line. Hide stops the timer and hides the frames, and Dispose
 * removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

class DailyQuestForm : GuiForm
{
    public const uint PRICE_COLOR_GOLD = 0xFFFFAD00;
    public const uint PRICE_COLOR_EMERALD = 0xFF35F9B4;

    protected Text timerText;
    protected Text completeTimerText;

    protected Button ContinueButton;
    
    protected GuiControl timerBg;
    protected GuiControl framesPanel;
    protected GridLayoutGroup framesPanelGrid;
    protected GuiControl birdContainer;
    protected GameAnalytics gameAnalytics;
    protected AppConfig config;

    protected bool isTimerStarted;
    protected bool isTimerPaused;

    protected bool allQuestsComplete;

    /// <summary>
    /// startInitGameTime and finishInitGameTime are seconds on the Time.time clock, and -1 means no
    /// timer. While running, the start value advances each frame, and the time left is finish minus
    /// start.
    /// </summary>
    protected float startInitGameTime = -1;
    protected float finishInitGameTime = -1;

    /// <summary>
    /// Kept across answers and reused by index; it only grows, and later answers with fewer quests
    /// disable the extra frames.
    /// </summary>
    protected List<DailyQuestFrame> frames = new List<DailyQuestFrame>();

    public DailyQuestForm(FormManager formManager,
                          EntityManager entityManager,
                          NetworkManager networkManager,
                          AppConfig config,
						  Profiler profiler,
                          GameAnalytics gameAnalytics,
                          PlayerPersistentData playerData)
        : base(formManager, networkManager, entityManager, playerData)
    {
        this.gameAnalytics = gameAnalytics;
        this.config = config;
    }

    protected override GameObject GetDefaultGuiControl()
    {
        return ContinueButton.gameObject;
    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    public override FormType Type
    {
        get
        {
            return FormType.DailyQuestForm;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "DailyQuestForm";
        }
    }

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
    /// Each lookup is null-guarded, so missing children leave their fields null.
    /// </summary>
    public void InitControls()
    {
		framesPanel = RootControl.Find ("Panel");
		if (framesPanel != null) 
		{
			framesPanelGrid = framesPanel.GetComponent<GridLayoutGroup>();
		}

        GuiControl control = RootControl.Find("ContinueButton");
        if (control != null)
        {
            ContinueButton = control.GetComponent<Button>();
            if (ContinueButton != null)
            {
                ContinueButton.onClick.AddListener(() =>
                    {
                        if (formManager != null)
                        {
                            formManager.OnFormBack();
                        }
                    });
            }
            birdContainer = control.Find("BirdContainer");
        }

        timerBg = RootControl.Find("TimerBg");

        GuiControl timerControl = RootControl.Find("Timer");
        if (timerControl != null)
        {
            timerText = timerControl.GetComponent<Text>();
        }

        GuiControl completeTimerControl = RootControl.Find("CompleteQuestTimer");
        if (completeTimerControl != null)
        {
            completeTimerText = completeTimerControl.GetComponent<Text>();
            completeTimerText.text = string.Empty;
        }

        // Lobby answers feed the DailyQuestForm type and client answers feed the
        // LocationDailyQuestForm type. Other types subscribe to neither, and Dispose makes the
        // same choice when unsubscribing.
        if (networkManager != null)
        {
            if (Type == FormType.DailyQuestForm)
            {
                networkManager.Lobby.OnDailyQuestAnswer += AddFrames;
            }
            else if (Type == FormType.LocationDailyQuestForm)
            {
                networkManager.Client.OnDailyQuestAnswer += AddFrames;
            }
        }

        RootControl.OnUpdate += Update;
    }

    /// <summary>
    /// A negative timer is ignored. Zero only clears the timer text and starts nothing. Example:
    /// 7321 gives a finish time 7321 seconds after the current Time.time, and the first text is
    /// formatted from 7321.
    /// </summary>
    protected void StartTimer(float timer)
    {
        if (RootControl == null || formManager == null || timer < 0)
        {
            return;
        }

        if (isTimerStarted)
        {
            StopTimer();
        }

        if (timerText != null)
        {
            // The timer text gets formatted time strings rather than translation keys, so its
            // TextControl is marked Unlocalizable.
            TextControl textControl = timerText.gameObject.GetComponent<TextControl>();
            if (textControl != null)
            {
                textControl.Unlocalizable = true;
            }
        }

        if (timer == 0)
        {
            if (timerText != null)
            {
                timerText.text = string.Empty;
            }
        }
        else
        {
            // Removing before adding keeps the per-frame handler attached exactly once, even if
            // StartTimer runs again.
            RootControl.OnUpdate -= OnTimerUpdate;
            RootControl.OnUpdate += OnTimerUpdate;

            startInitGameTime = Time.time;
            finishInitGameTime = startInitGameTime + timer;
            TimerSetText(Utils.getDateTime((int)timer, false, true, true, true, true, true));

            isTimerStarted = true;
        }
    }

    /// <summary>
    /// Clears both timestamps and the text only when a root control exists; otherwise nothing
    /// changes.
    /// </summary>
    protected void StopTimer()
    {
        if (RootControl != null)
        {
            RootControl.OnUpdate -= OnTimerUpdate;
            isTimerStarted = false;
            startInitGameTime = -1;
            finishInitGameTime = -1;
            if (timerText != null)
            {
                timerText.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Keeps finishInitGameTime and drops only the running start time, so ResumeTimer can recompute
    /// the time left.
    /// </summary>
    protected void PauseTimer()
    {
        if (RootControl != null && isTimerStarted)
        {
            RootControl.OnUpdate -= OnTimerUpdate;
            startInitGameTime = -1;
            isTimerPaused = true;
        }
    }

    /// <summary>
    /// Example: a timer started at 100 with 60 seconds ends at 160. Paused at 120 and resumed at
    /// 130, it shows 30, because the finish time is fixed on the Time.time clock and the paused
    /// seconds also count down.
    /// </summary>
    protected void ResumeTimer()
    {
        if (RootControl == null || formManager == null || isTimerPaused == false)
        {
            return;
        }

        RootControl.OnUpdate += OnTimerUpdate;
        startInitGameTime = Time.time;
        float time = finishInitGameTime - startInitGameTime;
        TimerSetText(Utils.getDateTime((int)time, false, true, true, true, true, true));
        isTimerPaused = false;
    }

    /// <summary>
    /// Adding deltaTime each frame tracks elapsed time. The shown value is cut to whole seconds, so
    /// 0.6 seconds left displays as 0. The timer stops once the start time reaches or passes the
    /// finish time.
    /// </summary>
    protected void OnTimerUpdate(System.Object sender, System.EventArgs args)
    {
        startInitGameTime += Time.deltaTime;
        int time = (int)(finishInitGameTime - startInitGameTime);
        TimerSetText(Utils.getDateTime(time, false, true, true, true, true, true));

        if (startInitGameTime >= finishInitGameTime)
        {
            StopTimer();
        }
    }

    /// <summary>
    /// When all quests are complete, the timer background is hidden and the countdown appears in
    /// the completion line with the translated "new_quests_available_in" prefix. Otherwise the
    /// background is shown, the countdown goes into the main timer, and the completion line is
    /// emptied.
    /// </summary>
    protected void TimerSetText(string textTimer)
    {
        if (allQuestsComplete)
        {
            if (timerBg.gameObject.activeSelf)
            {
                timerBg.gameObject.SetActive(false);
            }
            if (timerText != null)
            {
                timerText.text = string.Empty;
            }
            if (completeTimerText != null)
            {
                completeTimerText.text = localizationManager.Translate("new_quests_available_in") + " " + textTimer;
            }
        }
        else
        {
            if (!timerBg.gameObject.activeSelf)
            {
                timerBg.gameObject.SetActive(true);
            }
            if (timerText != null)
            {
                timerText.text = textTimer;
            }
            if (completeTimerText != null)
            {
                completeTimerText.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Only counts active children. Example: padding 10 and 10, cell width 200, spacing 20 and 3
    /// active frames give 20 + 600 + 40 = 660 as the new width. The height is kept.
    /// </summary>
    protected void UpdatePanelSize()
    {
        if (framesPanel == null || framesPanelGrid == null)
        {
            return;
        }

        int childCount = framesPanel.Transform.childCount;
        int disableElements = 0;
        for (int i = 0; i < childCount; i++)
        {
            if (!framesPanel.Transform.GetChild(i).gameObject.activeSelf)
            {
                disableElements++;
            }
        }
        childCount -= disableElements;
        float size = framesPanelGrid.padding.left + framesPanelGrid.padding.right;
        size += framesPanelGrid.cellSize.x * childCount + framesPanelGrid.spacing.x * (childCount - 1);
        framesPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(size, framesPanel.GetComponent<RectTransform>().sizeDelta.y);
    }

    /// <summary>
    /// The answer comes back through the AddFrames subscription made in InitControls for the same
    /// Type.
    /// </summary>
    protected void GetDailyQuestRequest()
    {
        if (networkManager != null)
        {
            if (Type == FormType.DailyQuestForm)
            {
                networkManager.Lobby.SendDailyQuestRequest();
            }
            else if (Type == FormType.LocationDailyQuestForm)
            {
                networkManager.Client.SendDailyQuestRequest();
            }
        }
    }

    /// <summary>
    /// Answers that arrive while the form is closed are dropped. StartTimer runs before
    /// allQuestsComplete is recomputed, so its first TimerSetText call places the text by the
    /// previous value. OnTimerUpdate uses the new value from the next frame on.
    /// </summary>
    protected virtual void AddFrames(int timer, List<DailyQuest> dailyQuestList)
    {
        if (!IsOpen)
        {
            return;
        }

        StartTimer(timer);

        if (framesPanel != null && playerData != null && formManager != null)
        {
            // Starts true and turns false at the first quest below 100 progress; an empty list
            // leaves it true and disables every frame.
            allQuestsComplete = true;
            int i = 0;
            for (i = 0; i < dailyQuestList.Count; i++)
            {
                if (dailyQuestList[i].Progress < 100)
                {
                    allQuestsComplete = false;
                }

                if (i < frames.Count)
                {
                    frames[i].Data = dailyQuestList[i];
                    frames[i].Enable();
                    // Reused frames get 0.35 here, and newly created frames get 0.9.
                    frames[i].AlphaShow(true, 0.35f);
                }
                else
                {
                    DailyQuestFrame frame;
                    // The frame class follows the form type; only the exact DailyQuestForm type
                    // uses the plain frame.
                    if (Type == FormType.DailyQuestForm)
                    {
                        frame = new DailyQuestFrame(formManager, localizationManager, config);
                    }
                    else
                    {
                        frame = new LocationDailyQuestFrame(formManager, localizationManager, config);
                    }
                    frame.SetItemFrame(framesPanel.Transform);
                    frame.Data = dailyQuestList[i];
                    // Only new frames subscribe; reused frames keep the subscription from when
                    // they were created.
                    frame.OnTakeReward += new DailyQuestFrame.TakeRewardHandler(onTakeReward);
                    frame.Enable();
                    frame.AlphaShow(true, 0.9f);
                    frames.Add(frame);
                }
            }
            // i equals the quest count here. Example: 5 frames and 3 quests disable frames 3 and
            // 4.
            for (int j = i; j < frames.Count; j++)
            {
                frames[j].Disable();
            }

            UpdatePanelSize();
        }
    }

    /// <summary>
    /// Only id 16, the bird Show loads, gets the container; any other id gets null.
    /// </summary>
    public override Transform GetBirdParentTransform(int id)
    {
        if (id == 16)
            return birdContainer.gameObject.transform;
        return null;
    }

    protected void Update(System.Object sender, System.EventArgs e)
    {
    }

    protected void onTakeReward(int questId)
    {
        if (networkManager != null)
        {
        }
    }

    /// <summary>
    /// Builds three sample quests with progress 20, 100 and 0, which are not all complete, and
    /// passes them to AddFrames with a 7321-second timer.
    /// </summary>
    protected void ShowFakeQuests()
    {
        List<DailyQuest> dailyQuestList = new List<DailyQuest>();

        List<Reward> rewardsList = new List<Reward>();
        Reward reward = new Reward(RewardType.Item, 1, 97, 122, -1);
        rewardsList.Add(reward);
        Reward reward2 = new Reward(RewardType.Item, 2, 255, 142, -1);
        rewardsList.Add(reward2);
        DailyQuest dailyQuest = new DailyQuest(QuestType.Easy, 1, rewardsList, 20, true);
        dailyQuestList.Add(dailyQuest);

        List<Reward> rewardsList2 = new List<Reward>();
        Reward reward3 = new Reward(RewardType.Item, 3, 1, 213, -1);
        rewardsList2.Add(reward3);
        Reward reward4 = new Reward(RewardType.Item, 4, 575, 170, -1);
        rewardsList2.Add(reward4);
        dailyQuest = new DailyQuest(QuestType.Hard, 1, rewardsList2, 100, true);
        dailyQuestList.Add(dailyQuest);

        List<Reward> rewardsList3 = new List<Reward>();
        Reward reward5 = new Reward(RewardType.Item, 5, 1, 203, -1);
        rewardsList3.Add(reward5);
        Reward reward6 = new Reward(RewardType.Item, 6, 575, 144, -1);
        rewardsList3.Add(reward6);
        dailyQuest = new DailyQuest(QuestType.Impossible, 1, rewardsList3, 0, true);
        dailyQuestList.Add(dailyQuest);

        AddFrames(7321, dailyQuestList);
    }

    public override void Show()
    {
        base.Show();

		// Saves the current person id from the player data each time the form opens.
		personId = playerData.PersonId;

        if (formManager != null)
        {
            formManager.BirdLoad("bird05", 16);
        }

        // Clears any leftover timer before a new answer starts one. Only the lobby type requests
        // quests here; the location type sends no request from Show.
        StopTimer();
        if (Type == FormType.DailyQuestForm)
        {
            GetDailyQuestRequest();
        }
    }

    public override void Hide()
    {
        if (formManager != null)
        {
            formManager.DestroyBird(16);
        }
        StopTimer();
        // Frames are kept for reuse and only made fully transparent.
        for (int i = 0; i < frames.Count; i++)
        {
            frames[i].SetAlpha(0);
        }
        base.Hide();
    }

    public override void Dispose()
    {
        if (ContinueButton != null && ContinueButton.onClick != null)
        {
            ContinueButton.onClick.RemoveAllListeners();
        }

        if (RootControl != null)
        {
            RootControl.OnUpdate -= Update;
        }

        if (frames != null)
        {
            // Emptying the list makes the next AddFrames create new frames.
            frames.Clear();
        }

        if (networkManager != null && networkManager.Lobby != null)
        {
            if (Type == FormType.DailyQuestForm)
            {
                networkManager.Lobby.OnDailyQuestAnswer -= AddFrames;
            }
            else if (Type == FormType.LocationDailyQuestForm)
            {
                networkManager.Client.OnDailyQuestAnswer -= AddFrames;
            }
        }

        allQuestsComplete = false;

        timerText = null;
        completeTimerText = null;
        ContinueButton = null;
        timerBg = null;
        framesPanel = null;
        framesPanelGrid = null;
        birdContainer = null;
        gameAnalytics = null;
        config = null;

        base.Dispose();
    }
}
