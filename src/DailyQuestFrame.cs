/*
 * Shows one daily quest card in the lobby. InitFormControls looks up the title, description,
 * progress, reward and button controls once. Assigning Data then fills those controls, or blanks
 * them when the value is null. Filling picks a reward layout from the reward count, puts the
 * parameters into the localized description, and chooses one of three progress backgrounds. A
 * click on the take button raises OnTakeReward with the bound quest id. AlphaShow fades every
 * graphic under the root in or out by hooking TransitionUpdate to the root's update event until
 * the duration has passed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

internal class DailyQuestFrame : GuiFrame
{
    public delegate void TakeRewardHandler(int questId);

    /// <summary>
    /// Fixed item ids that replace a reward's own icon for gold and diamond rewards.
    /// </summary>
    private const int EMERALD_ITEM_ID = 214;
    private const int GOLD_ITEM_ID = 203;

    private Text titleText;
    private Text descriptionText;
    private Text progressText;
    private Image progressBgGreen;
    private Image progressBgYellow;
    private Image progressBgRed;
    private Button TakeButton;
    private GuiControl plusImageGui;

    private AppConfig config;
    private bool inTransition = false;
    private DailyQuest data;
    /// <summary>
    /// Reward slots in panel order rewardPanel0..2. SetData indexes slots 0 to 2 directly, so the
    /// prefab must provide all three panels.
    /// </summary>
    private List<DailyQuestPrize> dailyQuestPrizeList = new List<DailyQuestPrize>();
    /// <summary>
    /// Fade state: startTime advances by frame time until it reaches finishTime. transitionState is
    /// +1 for fade-in and -1 for fade-out, and transitionTime is the fade length in seconds.
    /// </summary>
    private float startTime = -1;
    private float finishTime = -1;
    private int transitionState = 1;
    private float transitionTime = 1f;

    public DailyQuestFrame(FormManager formManager, LocalizationManager localizationManager, AppConfig config) : base(formManager)
    {
        this.localizationManager = localizationManager;
        this.config = config;
    }

    public event TakeRewardHandler OnTakeReward;

    public DailyQuest Data
    {
        get
        {
            return data;
        }

        set
        {
            // The field is stored before the refresh, so reading Data returns the new value even
            // when it is null.
            data = value;
            if (value == null)
                ResetData();
            else
                SetData(value);
        }
    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "DailyQuestFrame";
        }
    }

    protected override void InitFormControls()
    {
        // A missing panel is skipped, so the list can hold fewer than three slots.
        for (int i = 0; i < 3; i++)
        {
            GuiControl panel = RootControl.Find("rewardPanel" + i);

            if (panel != null)
            {
                DailyQuestPrize prizeData = new DailyQuestPrize(formManager, panel);

                dailyQuestPrizeList.Add(prizeData); 
            }
        }

        GuiControl sum = RootControl.Find("Title");
        if (sum != null)
            titleText = sum.GetComponent<Text>();

        GuiControl desc = RootControl.Find("Description");
        if (desc != null)
            descriptionText = desc.GetComponent<Text>();

        GuiControl progressText = RootControl.Find("progressText");
        if (progressText != null)
            this.progressText = progressText.GetComponent<Text>();

        GuiControl greenProgBg = RootControl.Find("backgroundGreen");
        if (greenProgBg != null)
            progressBgGreen = greenProgBg.GetComponent<Image>();

        GuiControl yellowProgBg = RootControl.Find("backgroundYellow");
        if (yellowProgBg != null)
            progressBgYellow = yellowProgBg.GetComponent<Image>();

        GuiControl redProgBg = RootControl.Find("backgroundRed");
        if (redProgBg != null)
            progressBgRed = redProgBg.GetComponent<Image>();

        GuiControl take = RootControl.Find("TakeButton");
        if (take != null)
        {
            TakeButton = take.GetComponent<Button>();
            TakeButton.onClick.AddListener(() =>
            {
                TakeRewardClick();
            });
            TakeButton.gameObject.SetActive(false);
        }

        plusImageGui = RootControl.Find("Plus");
    }

    /// <summary>
    /// Blanks the title, the description and each reward slot. The progress backgrounds, the
    /// progress text and the plus sign keep their current state.
    /// </summary>
    private void ResetData()
    {
        titleText.text = string.Empty;
        descriptionText.text = string.Empty;

        for (int i = 0; i < dailyQuestPrizeList.Count; i++)
            dailyQuestPrizeList[i].Clear();
    }

    private void SetData(DailyQuest data)
    {
        if (titleText != null)
        {
            switch (data.Type)
            {
                case QuestType.Easy:
                    titleText.text = localizationManager.Translate("daily_quest_easy");
                    break;
                case QuestType.Hard:
                    titleText.text = localizationManager.Translate("daily_quest_hard");
                    break;
                case QuestType.Impossible:
                    titleText.text = localizationManager.Translate("daily_quest_impossible");
                    break;
                default:
                    titleText.text = string.Empty;
                    break;                    
            }
        }

        if (descriptionText != null)
        {
            // The template is placed in the text first, because ApplyDescriptionParameters
            // rewrites whatever descriptionText holds at that moment.
            descriptionText.text = localizationManager.MessageTemplatesStorage.getDailyQuest((uint)data.QuestId);
            if (data.parameters != null)
            {
                ApplyDescriptionParameters(data.parameters);
            }
        }

        // Layout by reward count. None hides all slots. One uses slot 0 alone and hides the plus
        // sign. Two or more use slots 1 and 2 joined by the plus sign, and any reward after the
        // second is not shown.
        if (data.RewardList.Count <= 0)
        {
            dailyQuestPrizeList[0].Active = false;
            dailyQuestPrizeList[1].Active = false;
            dailyQuestPrizeList[2].Active = false;
        }
        else if (data.RewardList.Count == 1)
        {
            dailyQuestPrizeList[0].Active = true;
            dailyQuestPrizeList[1].Active = false;
            dailyQuestPrizeList[2].Active = false;
            plusImageGui.gameObject.SetActive(false);

            // The icon id is the reward's IconId unless that is -1, in which case its ItemId is
            // used. Gold and diamond rewards override either id; for example IconId -1, ItemId 42
            // and type Gold give GOLD_ITEM_ID.
            int id = data.RewardList[0].IconId != -1 ? data.RewardList[0].IconId : data.RewardList[0].ItemId;
            if (data.RewardList[0].Type == RewardType.Gold)
                id = GOLD_ITEM_ID;
            else if (data.RewardList[0].Type == RewardType.Diamonds)
                id = EMERALD_ITEM_ID;

            dailyQuestPrizeList[0].SetData(id, data.RewardList[0].Count);
        }
        else if (data.RewardList.Count > 1)
        {
            dailyQuestPrizeList[0].Active = false;
            dailyQuestPrizeList[1].Active = true;
            dailyQuestPrizeList[2].Active = true;
            plusImageGui.gameObject.SetActive(true);

            int id = data.RewardList[0].IconId != -1 ? data.RewardList[0].IconId : data.RewardList[0].ItemId;
            if (data.RewardList[0].Type == RewardType.Gold)
                id = GOLD_ITEM_ID;
            else if (data.RewardList[0].Type == RewardType.Diamonds)
                id = EMERALD_ITEM_ID;

            dailyQuestPrizeList[1].SetData(id, data.RewardList[0].Count);

            id = data.RewardList[1].IconId != -1 ? data.RewardList[1].IconId : data.RewardList[1].ItemId;
            if (data.RewardList[1].Type == RewardType.Gold)
                id = GOLD_ITEM_ID;
            else if (data.RewardList[1].Type == RewardType.Diamonds)
                id = EMERALD_ITEM_ID;

            dailyQuestPrizeList[2].SetData(id, data.RewardList[1].Count);
        }

        // Progress bands: 0 or below shows red with the uncomplete label, 100 or above shows green
        // with the complete label, and any value between shows yellow. For 45 the text is the
        // complete label, a space and 45%.
        if (data.Progress <= 0)
        {
            progressBgRed.gameObject.SetActive(true);
            progressBgGreen.gameObject.SetActive(false);
            progressBgYellow.gameObject.SetActive(false);
            progressText.text = localizationManager.Translate("daily_quest_uncomplete");
           
        }
        else if (data.Progress >= 100)
        {
            progressBgRed.gameObject.SetActive(false);
            progressBgGreen.gameObject.SetActive(true);
            progressBgYellow.gameObject.SetActive(false);
            progressText.text = localizationManager.Translate("daily_quest_complete");
        }
        else
        {
            progressBgRed.gameObject.SetActive(false);
            progressBgGreen.gameObject.SetActive(false);
            progressBgYellow.gameObject.SetActive(true);
            progressText.text = localizationManager.Translate("daily_quest_complete") + " " + data.Progress + "%";
        }
    }

    /// <summary>
    /// Replaces each [name] placeholder in the current description with parameters[name]. A
    /// placeholder without a matching key stays as written, and a null or empty dictionary changes
    /// nothing. For example "Win [n] battles" with n = "3" becomes "Win 3 battles".
    /// </summary>
    public void ApplyDescriptionParameters(Dictionary<string, string> parameters)
    {
        if(parameters != null && parameters.Count > 0)
        {
            string message = descriptionText.text;
            string[] bindings = ExtractFromString(message, "[", "]");

            for(int i = 0; i < bindings.Length; i++)
            {
                if(parameters.ContainsKey(bindings[i]))
                {
                    message = message.Replace("[" + bindings[i] + "]", parameters[bindings[i]]);
                }
            }

            descriptionText.text = message;
        }
    }

    /// <summary>
    /// Scans left to right and returns the text between each pair of markers. Each pass takes the
    /// first start and the first end in the remaining text, keeps what lies between them, and then
    /// drops everything up to the end marker. "a [x] b [y]" yields x then y, and the loop stops
    /// once either marker is missing.
    /// </summary>
    private string[] ExtractFromString(string text, string start, string end)
    {
        var matched = new List<string>();

        var indexStart = 0;
        var indexEnd = 0;

        bool exit = false;
        while (!exit)
        {
            indexStart = text.IndexOf(start);
            indexEnd = text.IndexOf(end);

            if (indexStart != -1 && indexEnd != -1)
            {
                matched.Add(text.Substring(indexStart + start.Length, indexEnd - indexStart - start.Length));
                text = text.Substring(indexEnd + end.Length);
            }
            else
            {
                exit = true;
            }
        }

        return matched.ToArray();
    }

    private void TakeRewardClick()
    {
        if (OnTakeReward != null)
        {
            OnTakeReward.Invoke(data.QuestId);
        }
    }


    /// <summary>
    /// Sets the alpha of every Graphic under the root, including inactive ones, and keeps each
    /// colour's RGB.
    /// </summary>
    public void SetAlpha(float alpha)
    {
        if (RootControl != null)
        {
            var graph = RootControl.GetComponentsInChildren<Graphic>(true);

            for (int i = 0; i < graph.Length; i++)
                graph[i].color = new Color(graph[i].color.r, graph[i].color.g, graph[i].color.b, alpha);
        }
    }

    /// <summary>
    /// Adds a delta to each Graphic's current alpha, so repeated calls from TransitionUpdate
    /// accumulate toward the target.
    /// </summary>
    private void AddAlpha(float alpha)
    {
        if (RootControl != null)
        {
            var graph = RootControl.GetComponentsInChildren<Graphic>(true);

            for (int i = 0; i < graph.Length; i++)
                graph[i].color = new Color(graph[i].color.r, graph[i].color.g, graph[i].color.b, graph[i].color.a + alpha);
        }
    }

    /// <summary>
    /// Snaps to the opposite end first (alpha 0 when showing, 1 when hiding) and then fades over
    /// the given number of seconds.
    /// </summary>
    public void AlphaShow(bool show, float time)
    {

        transitionTime = time;

        // A running fade is unhooked before the handler is hooked again below, so TransitionUpdate
        // is never subscribed twice.
        if (inTransition)
            RootControl.OnUpdate -= TransitionUpdate;

        transitionState = show ? 1 : -1;

        SetAlpha(show ? 0f : 1f);

        startTime = Time.time;
        finishTime = Time.time + transitionTime;
        RootControl.OnUpdate += TransitionUpdate;
        inTransition = true;
    }

    /// <summary>
    /// Each frame moves alpha by transitionState * deltaTime / transitionTime: with a time of 0.5
    /// and a 0.02 s frame, a fade-in adds 0.04. Once the counter reaches finishTime, alpha snaps to
    /// exactly 1 or 0 and the handler unhooks itself. A zero duration therefore ends on the first
    /// update without a division.
    /// </summary>
    private void TransitionUpdate(object sender, System.EventArgs e)
    {
        startTime += Time.deltaTime;
        if (startTime >= finishTime)
        {
            if (transitionState == 1)
            {
                SetAlpha(1f);
                RootControl.OnUpdate -= TransitionUpdate;
                inTransition = false;
            }
            else
            {
                SetAlpha(0f);
                RootControl.OnUpdate -= TransitionUpdate;
                inTransition = false;
            }
        }
        else
            AddAlpha((float)transitionState * Time.deltaTime / transitionTime);
    }


    /// <summary>
    /// Disposes the reward slots, removes the button listeners and the OnTakeReward subscribers,
    /// then hides and detaches the root before the base disposal.
    /// </summary>
    public override void Dispose()
    {
        for (int i = 0; i < dailyQuestPrizeList.Count; i++)
            dailyQuestPrizeList[i].Dispose();

        if(TakeButton != null && TakeButton.onClick != null)
        {
            TakeButton.onClick.RemoveAllListeners();
        }

        if(OnTakeReward != null)
        {
            OnTakeReward = null;
        }

        if (Root != null)
        {
            Root.SetActive(false);
            Root.transform.SetParent(null);
        }

        base.Dispose();
    }
}
