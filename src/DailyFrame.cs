/*
 * Shows one day of the daily bonus calendar, or a titled reward, in the lobby. InitFormControls
 * gathers up to three DailyQuestPrize slots, the text fields, three colored backgrounds, a plus
 * sign and a completion stamp. Either SetData overload fills the titles and passes the reward list
 * to SetReward, which shows one reward in the first slot, or two rewards in the other two slots
 * with the plus sign between them. For the current day, the stamp appears one second later with an
 * animation trigger and a sound, driven by the root control's OnUpdate event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

class DailyFrame : GuiFrame
{
    /// <summary>
    /// Icon ids used for gold and diamond rewards in place of the reward's own icon.
    /// </summary>
    private const int EMERALD_ITEM_ID = 214;
    private const int GOLD_ITEM_ID = 203;
    /// <summary>
    /// Every day whose one-based number is a multiple of this value gets the green background.
    /// </summary>
    private const int WEEK = 7;
    private const float WAIT_GET_REWARD_TIME = 1f;
    
    private Text dayText;
    private Text titleText;
    private Text descriptionText;
    private GuiControl plusImageGui;
    private GuiControl backgroundBlue;
    private GuiControl backgroundGreen;
    private GuiControl backgroundRed;
    private Image completeImage;
    private Animator completeImageAnimator;
    
    
    /// <summary>
    /// Filled in order from rewardPanel0 to rewardPanel2; SetReward indexes slots 0, 1 and 2
    /// directly.
    /// </summary>
    private List<DailyQuestPrize> dailyBonusPrizeList = new List<DailyQuestPrize>();
    
    private string[] days = new string[] { "lobby_today", "lobby_tomorrow", "lobby_after_tomorrow" };
    
    private float getRewardTime;
    
    public DailyFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager)
    {
        this.localizationManager = localizationManager;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "DailyFrame"; }
    }

    protected override void InitFormControls()
    {
        // getting prizes
        for (int i = 0; i < 3; i++)
        {
            // Only panels that are found get added, so a missing panel shifts the later ones to
            // lower indexes.
            GuiControl rewardPanelGui = RootControl.Find("rewardPanel" + i);
            if (rewardPanelGui != null)
            {
                DailyQuestPrize questPrize = new DailyQuestPrize(formManager, rewardPanelGui);
                dailyBonusPrizeList.Add(questPrize);
            }
        }

        // description
        GuiControl descriptionGui = RootControl.Find("Description");
        if (descriptionGui != null)
        {
            descriptionText = descriptionGui.GetComponent<Text>();
        }

        GuiControl dayTextGui = RootControl.Find("DayText");
        if (dayTextGui != null)
        {
            dayText = dayTextGui.GetComponent<Text>();
        }

        GuiControl titleTextGui = RootControl.Find("Title");
        if (titleTextGui != null)
        {
            titleText = titleTextGui.GetComponent<Text>();
        }

        backgroundBlue = RootControl.Find("BackgroundBlue");
        backgroundGreen = RootControl.Find("BackgroundGreen");
        backgroundRed = RootControl.Find("BackgroundRed");

        plusImageGui = RootControl.Find("Plus");

        GuiControl completeImageTextGui = RootControl.Find("CompleteImage");
        if (completeImageTextGui != null)
        {

            completeImage = completeImageTextGui.GetComponent<Image>();
            completeImageAnimator = completeImageTextGui.GetComponent<Animator>();
        }

        // The stamp and the green and red backgrounds start hidden; SetData decides which of them
        // to show.
        completeImage.gameObject.SetActive(false);
        backgroundGreen.gameObject.SetActive(false);
        backgroundRed.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs each frame until getRewardTime has passed. It then removes itself, reveals the stamp in
    /// opaque white, fires its getReward trigger and plays the buy sound once.
    /// </summary>
    private void PlayAnimUpdate(object sender, EventArgs e)
    {
        if (Time.time > getRewardTime)
        {
            RootControl.OnUpdate -= PlayAnimUpdate;
            
            if (completeImage != null)
            {
                completeImage.color = Color.white;
                completeImage.gameObject.SetActive(true);
            }

            if (completeImageAnimator != null)
            {
                completeImageAnimator.ResetTrigger("getReward");
                completeImageAnimator.SetTrigger("getReward");
            }

            if (formManager != null)
            {
                formManager.PlaySound("buy");
            }
        }
    }

    /// <summary>
    /// index and currentDay are zero-based day positions; an index of -1 means no day label is
    /// shown.
    /// </summary>
    public void SetData(int index, int currentDay, OneDailyBonus rewardInfo, bool isFriend, bool isReminder)
    {
        if (titleText != null)
        {
            if (isFriend)
            {
                titleText.text = localizationManager.Translate("lobby_daily_friend");
            }
            else
            {
                titleText.text = localizationManager.Translate("lobby_daily_reward_frame_title");
            }
        }

        if (dayText != null)
        {
            if (index == -1)
            {
                dayText.text = string.Empty;
            }
            else
            {
                // Days up to two ahead of today get relative labels. Other days use the translated
                // day word plus the one-based number, so index 9 with currentDay 3 reads as day
                // 10.
                if (index == currentDay)
                {
                    dayText.text = localizationManager.Translate("lobby_today");
                }
                else
                {
                    if (index == currentDay + 1)
                    {
                        dayText.text = localizationManager.Translate("lobby_tomorrow");
                    }
                    else
                    {
                        if (index == currentDay + 2)
                        {
                            dayText.text = localizationManager.Translate("lobby_after_tomorrow");
                        }
                        else
                        {
                            dayText.text = localizationManager.Translate("lobby_day") + " " + (index + 1);
                        }
                    }
                }
            }
        }

        SetReward(rewardInfo);
        // A day counts as missed when it lies before today and its reward was not taken; missed
        // days turn red whatever their position in the week.
        bool isPast = index < currentDay && (!rewardInfo.taken);
        // Example: index 6 and index 13 give 7 and 14, which are multiples of WEEK, so those days
        // show green when not missed; all other days show blue.
        if ((index + 1) % WEEK == 0)
        {
            backgroundRed.gameObject.SetActive(isPast);
            backgroundGreen.gameObject.SetActive(!isPast);
            backgroundBlue.gameObject.SetActive(false);
        }
        else
        {
            backgroundRed.gameObject.SetActive(isPast);
            backgroundGreen.gameObject.SetActive(false);
            backgroundBlue.gameObject.SetActive(!isPast);
        }

        // Reminder mode overrides the colors chosen above and always shows blue.
        if (isReminder)
        {
            backgroundRed.gameObject.SetActive(false);
            backgroundGreen.gameObject.SetActive(false);
            backgroundBlue.gameObject.SetActive(true);
        }
        
        // Friend and reminder views leave the stamp as it is. For today, the stamp is made
        // transparent and revealed later by PlayAnimUpdate; other days show it only when their
        // reward was taken.
        if (!isFriend && !isReminder)
        {
            if (index == currentDay)
            {
                completeImage.color = Color.clear;
                RootControl.OnUpdate += PlayAnimUpdate;
                getRewardTime = Time.time + WAIT_GET_REWARD_TIME;
            }
            else
            {
                completeImage.color = Color.white;
                completeImage.gameObject.SetActive(rewardInfo.taken);
            }
        }
        
        if (isFriend)
        {
            if (descriptionText != null)
            {
                // A friend with no rewards sees the no_reward_for_friends text formatted with the
                // form manager's SocialFriendBonusRank; otherwise the description stays blank.
                descriptionText.text = rewardInfo.rewards.Count == 0 ? string.Format(localizationManager.Translate("no_reward_for_friends"), formManager.SocialFriendBonusRank) : string.Empty;
            }
        }
        else
        {
            if (descriptionText != null)
            {
                descriptionText.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Translates the given key as the title and blanks the day and description texts; when
    /// localization is missing, it returns early and the rewards are not updated.
    /// </summary>
    public void SetData(string title, OneDailyBonus rewardInfo)
    {
        if (descriptionText != null)
        {
            descriptionText.text = string.Empty;
        }

        if (localizationManager == null)
        {
            return;
        }

        if (dayText != null)
        {
            dayText.text = string.Empty;
        }

        if (titleText != null)
        {
            titleText.text = localizationManager.Translate(title);
        }

        SetReward(rewardInfo);
    }
    
    private void SetReward(OneDailyBonus rewardInfo)
    {
        // Exactly one reward uses slot 0. Two or more use slots 1 and 2 with the plus sign shown,
        // and only the first two rewards are displayed. With none, every slot and the plus sign
        // are hidden.
        if (rewardInfo.rewards.Count == 1)
        {
            dailyBonusPrizeList[0].Active = true;
            dailyBonusPrizeList[1].Active = false;
            dailyBonusPrizeList[2].Active = false;
            
            plusImageGui.gameObject.SetActive(false);

            // The reward's IconId is used unless it is -1, in which case its ItemId is used; gold
            // and diamond rewards always use GOLD_ITEM_ID and EMERALD_ITEM_ID instead.
            int iconId = rewardInfo.rewards[0].IconId != -1 ? rewardInfo.rewards[0].IconId : rewardInfo.rewards[0].ItemId;
            if (rewardInfo.rewards[0].Type == RewardType.Gold)
            {
                iconId = GOLD_ITEM_ID;
            }
            else if (rewardInfo.rewards[0].Type == RewardType.Diamonds)
            {
                iconId = EMERALD_ITEM_ID;
            }
            
            dailyBonusPrizeList[0].SetData(iconId, rewardInfo.rewards[0].Count);
        }
        else if (rewardInfo.rewards.Count > 1)
        {
            dailyBonusPrizeList[0].Active = false;
            dailyBonusPrizeList[1].Active = true;
            dailyBonusPrizeList[2].Active = true;
            
            plusImageGui.gameObject.SetActive(true);

            // prize before the plus sign
            int iconId2 = rewardInfo.rewards[0].IconId != -1 ? rewardInfo.rewards[0].IconId : rewardInfo.rewards[0].ItemId;
            if (rewardInfo.rewards[0].Type == RewardType.Gold)
            {
                iconId2 = GOLD_ITEM_ID;
            }
            else if (rewardInfo.rewards[0].Type == RewardType.Diamonds)
            {
                iconId2 = EMERALD_ITEM_ID;
            }
            dailyBonusPrizeList[1].SetData(iconId2, rewardInfo.rewards[0].Count);

            // prize after the plus sign
            int iconId3 = rewardInfo.rewards[1].IconId != -1 ? rewardInfo.rewards[1].IconId : rewardInfo.rewards[1].ItemId;
            if (rewardInfo.rewards[1].Type == RewardType.Gold)
            {
                iconId3 = GOLD_ITEM_ID;
            }
            else if (rewardInfo.rewards[1].Type == RewardType.Diamonds)
            {
                iconId3 = EMERALD_ITEM_ID;
            }
            dailyBonusPrizeList[2].SetData(iconId3, rewardInfo.rewards[1].Count);
        }
        else if (rewardInfo.rewards.Count == 0)
        {
            for (int i = 0; i < dailyBonusPrizeList.Count; i++)
            {
                dailyBonusPrizeList[i].Active = false;
            }

            if (plusImageGui != null)
            {
                plusImageGui.gameObject.SetActive(false);                
            }
        }
    }

    public override void Dispose()
    {
        // Each prize drops its references before the list is cleared, and base.Dispose runs last.
        if (dailyBonusPrizeList != null)
        {
            for (int i = 0; i < dailyBonusPrizeList.Count; i++)
            {
                if(dailyBonusPrizeList[i] != null)
                    dailyBonusPrizeList[i].Dispose();
            }
            dailyBonusPrizeList.Clear();
        }

        dayText = null;
        titleText = null;
        descriptionText = null;
        plusImageGui = null;
        backgroundBlue = null;
        backgroundGreen = null;
        backgroundRed = null;
        completeImage = null;
        completeImageAnimator = null;
        
        base.Dispose();
    }
}
