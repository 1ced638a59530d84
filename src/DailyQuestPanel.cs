/*
 * Keeps a daily-quest widget in step with the player's daily quest data. The constructor looks up
 * the child Text and Image controls under the root. Each Update call reads the current quest
 * values and rewrites only the parts that differ from the cached last* fields. ResetLastData sets
 * those caches back to -1 so the next Update redraws everything, and Dispose drops every
 * reference.
 */
using UnityEngine;
using UnityEngine.UI;

class DailyQuestPanel
{
    private Text rewardText;
    private Text questText;
    private Text percentText;
    private Text timerText;

    private Image questIcon;
    private Image rewardIcon;

    private Image progressSprite;

    private FormManager formManager;
    private GuiControl dailyRoot;
    private PlayerPersistentData playerData;
    private LocalizationManager localMan;

    /// <summary>
    /// Values last drawn. The -1 sentinel means nothing has been drawn yet, so the first Update
    /// repaints every part whose fresh value is not also -1.
    /// </summary>
    private int lastQuestId = -1;
    private int lastItemsTotal = -1;
    private int lastItemsToComplete = -1;
    private int lastAwardId = -1;
    private int lastAwardCount = -1;

    public DailyQuestPanel(FormManager formManager, GuiControl dailyRoot, PlayerPersistentData playerData, LocalizationManager localMan)
    {
        this.formManager = formManager;
        this.dailyRoot = dailyRoot;
        this.playerData = playerData;
        this.localMan = localMan;
        // With no root the controls stay null, and each Update step that touches them is skipped
        // by its null check.
        if (dailyRoot != null)
        {
            rewardText = dailyRoot.Find("rewardText").GetComponent<Text>();
            questText = dailyRoot.Find("Text").GetComponent<Text>();
            percentText = dailyRoot.Find("Percent").GetComponent<Text>();
            timerText = dailyRoot.Find("Timer").GetComponent<Text>();
            questIcon = dailyRoot.Find("QuestIcon").GetComponent<Image>();
            rewardIcon = dailyRoot.Find("RewardIcon").GetComponent<Image>();
            progressSprite = dailyRoot.Find("GreenMask").GetComponent<Image>();
        }
        ResetLastData();
    }
    public void ResetLastData()
    {
        lastQuestId = -1;
        lastItemsTotal = -1;
        lastItemsToComplete = -1;
        lastAwardId = -1;
        lastAwardCount = -1;
    }
    public void Dispose()
    {
        rewardText = null;
        questText = null;
        percentText = null;
        timerText = null;
        questIcon = null;
        rewardIcon = null;
        progressSprite = null;
        formManager = null;
        dailyRoot = null;
        playerData = null;
        localMan = null;
    }

    public void Update()
    {
        int questId = -1;
        string remainingTime = string.Empty;
        int itemsTotal = -1;
        int itemsToComplete = -1;
        int awardId = -1;
        int awardCount = -1;

        int languageCode = localMan.currentLanguageCode;
        playerData.DailyInfo.GetData(out questId, out remainingTime, out itemsTotal, out itemsToComplete, out awardId, out awardCount);

        // lastQuestId changes only inside this branch, so a quest seen while localMan is not Ready
        // is drawn on a later Update once it is. A negative id keeps the old text and icon.
        if (questId >= 0 && questId != lastQuestId && localMan.Ready)
        {
            lastQuestId = questId;
            if (questText != null)
            { 
                questText.text = localMan.MessageTemplatesStorage.getDailyQuest((uint)questId);
            }
            if (questIcon != null)
            {
                questIcon.sprite = formManager.GetDailyIcon(questId);
            }
        }
        // The percent is the done share. With itemsTotal 10 and itemsToComplete 3 it prints
        // (10-3)/10*100 = 70%, and the int cast truncates, so 2 of 3 gives 66%. A total of 0 or
        // less clears the text, leaves the fill untouched and avoids dividing by zero.
        if (itemsTotal != lastItemsTotal || itemsToComplete != lastItemsToComplete)
        {
            lastItemsTotal = itemsTotal;
            lastItemsToComplete = itemsToComplete;

            if (percentText != null)
            {
                if (itemsTotal > 0)
                    percentText.text = string.Format("{0}%", (int)(((float)(itemsTotal - itemsToComplete) / (float)itemsTotal) * 100.0f));
                else
                    percentText.text = string.Empty;
            }

            if (progressSprite != null)
            {
                // The fill is remaining over total: 3 of 10 left gives 0.3.
                if (itemsTotal > 0)
                    progressSprite.fillAmount = (float)itemsToComplete / (float)itemsTotal;
            }
        }
        // The label's own text serves as the cache, so the timer is rewritten whenever the string
        // changes.
        if (timerText != null)
        {
            if (remainingTime != timerText.text)
                timerText.text = remainingTime;
        }

        if (awardId != lastAwardId)
        {
            lastAwardId = awardId;
            if (rewardIcon != null)
            {
                formManager.UpdateItemIcon(rewardIcon, awardId);
            }
        }
        // A count of 0 or below clears the label instead of showing a number.
        if (awardCount != lastAwardCount)
        {
            lastAwardCount = awardCount;
            if (rewardText != null)
            {
                if (awardCount > 0)
                    rewardText.text = awardCount.ToString();
                else
                    rewardText.text = string.Empty;
            }
        }


    }

}
