/*
 * Lobby form with a single Next button that either reminds the player to return for tomorrow's
 * daily bonus or presents a new-player reward. Show reads the state left by SetData or
 * SetNewPlayerRewardData: static item lists shared by all instances, plus the
 * showRewardInsteadBonus flag. It then picks localized title and message keys and builds a
 * DailyFrame or TournamentRewardFrame inside the TomorrowFrame control. Next sends the reward
 * request in reward mode, then goes back.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

class DontForgetForm : GuiForm
{
    protected Button nextButton;
    protected Text nextButtonText;
    protected Text Title;
    protected Text Message;
    protected GuiControl nextButtonGui;
    protected GameObject tomorrowFrame;
    protected DailyFrame dailyFrame;
    protected TournamentRewardFrame tournamentFrame;
    /// <summary>
    /// Static, so the bonus or reward picked by the last SetData or SetNewPlayerRewardData call is
    /// seen by every instance of this form.
    /// </summary>
    private static List<OneDailyBonus> items = new List<OneDailyBonus>();
    private static List<ShopItem> rewardItems = new List<ShopItem>();
    /// <summary>
    /// Set by SetNewPlayerRewardData when an item is given. It selects the texts in Show, the frame
    /// built by AddFrames, and whether Next sends a request.
    /// </summary>
    private bool showRewardInsteadBonus = false;

    protected const int MAX_BONUS_COUNT = 28;
    protected AppConfig config;

    public DontForgetForm(FormManager formManager, NetworkManager networkManager, EntityManager entityManager, PlayerPersistentData playerData, AppConfig config, LocalizationManager localizationManager)
        : base(formManager, networkManager, entityManager, playerData)
    {
        this.config = config;
        this.localizationManager = localizationManager;
    }

    /// <summary>
    /// Depends on InitControls having found NextButton; until then nextButton is null.
    /// </summary>
    protected override GameObject GetDefaultGuiControl()
    {
        return nextButton.gameObject;
    }

    public override FormType Type
    {
        get { return FormType.DontForgetForm; }
    }

    public override string PrefabName
    {
        get { return "DontForgetForm"; }
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }
    
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        // Without a root the controls are never looked up and keep their null values.
        if (Root == null || RootControl == null)
        {
            return;
        }
        InitControls();
    }
    /// <summary>
    /// Each lookup is optional: a missing child leaves its field null, and the null checks in Show
    /// and Dispose then skip it.
    /// </summary>
    public void InitControls()
    {
        // Кнопка
        nextButtonGui = RootControl.Find("NextButton");
        if (nextButtonGui != null)
        {
            nextButton = nextButtonGui.GetComponent<Button>();
            if (nextButton != null)
            {
                nextButton.onClick.AddListener(NextBtnClick);
            }
            GuiControl tempText = nextButtonGui.Find("Text"); //Для текста
            if (tempText != null)
            {
                nextButtonText = tempText.GetComponent<Text>();
            }
        }

        //Текст
        GuiControl centerGui = RootControl.Find("Center");
        if (centerGui != null)
        {
            GuiControl temp = centerGui.Find("MessageText");
            if (temp != null)
            {
                Message = temp.GetComponent<Text>();
            }
        }

        //Заголовок
        GuiControl topGui = RootControl.Find("Top");
        if (topGui != null)
        {
            GuiControl temp = topGui.Find("Title");
            if (temp != null)
            {
                Title = temp.GetComponent<Text>();
            }
        }
        // Бонус
        GuiControl bonusControl = RootControl.Find("TomorrowFrame");
        if (bonusControl != null)
        {
            tomorrowFrame = bonusControl.gameObject;
        }
    }
    protected virtual void NextBtnClick()
    {
        // In reward mode the claim request goes to the lobby before the form closes; the bonus
        // reminder only closes.
        if (showRewardInsteadBonus)
        {
            if (networkManager != null && networkManager.Lobby != null)
                networkManager.Lobby.NewPlayerRewardRequest();

        }
        if (formManager != null)
        {
            formManager.OnFormBack();
        }
    }
    /// <summary>
    /// Texts are filled before AddFrames and base.Show, so the form appears with its content set.
    /// Without a localizationManager the texts keep what the prefab holds.
    /// </summary>
    public override void Show()
    {
        if (localizationManager != null)
        {
            if(showRewardInsteadBonus)
            {
                if (Title != null)
                {
                    Title.text = localizationManager.Translate("prize_ammo_title");
                }
                if (Message != null)
                {
                    Message.text = localizationManager.Translate("prize_ammo_text");
                }
            }
            else
            {
                if (Title != null)
                {
                    Title.text = localizationManager.Translate("lobby_tournament_attention");
                }
                if (Message != null)
                {
                    Message.text = localizationManager.Translate("lobby_dont_forget_to_return");
                }
            }
            
            if (nextButtonText != null)
            {
                nextButtonText.text = localizationManager.Translate("lobby_continue");
            }
        }
        AddFrames();
        base.Show();
    }

    public override void Hide()
    {
        base.Hide();
    }

    public override void Dispose()
    {
        // Listeners are removed before the reference is dropped, so the button no longer calls
        // back into this form.
        if (nextButton != null)
        {
            nextButton.onClick.RemoveAllListeners();
            nextButton = null;
        }
        nextButtonGui = null;
        nextButtonText = null;
        Title = null;
        Message = null;
        
        if (dailyFrame != null)
        {
            dailyFrame.Dispose();
            dailyFrame = null;
        }
        tomorrowFrame = null;
        base.Dispose();
    }

    /// <summary>
    /// The bonus shown is the one after bonusInfo.currentDay: day 5 selects bonuses[6], and day 27
    /// wraps to bonuses[0]. A null bonusInfo or bonuses list leaves items null. An index past the
    /// list leaves it empty. In both cases AddFrames builds no daily frame.
    /// </summary>
    public void SetData(DailyBonuses bonusInfo)
    {
        items = null;
        int currentDay = bonusInfo != null ? bonusInfo.currentDay + 1 : 0;
        if (bonusInfo != null && bonusInfo.currentDay == 27)
        {
            currentDay = 0;
        }
        if (bonusInfo != null && bonusInfo.bonuses != null)
        {
            items = new List<OneDailyBonus>();
            if (currentDay >= 0 && currentDay < bonusInfo.bonuses.Count)
            {
                items.Add(bonusInfo.bonuses[currentDay]);
            }
        }
    }
    /// <summary>
    /// A null item switches back to bonus mode and clears rewardItems. The flag is true only when a
    /// non-null list was just built, so the reward branch in AddFrames always has a list to read.
    /// </summary>
    public void SetNewPlayerRewardData(ShopItem item)
    {
        rewardItems = null;
        if (item != null)
        {
            showRewardInsteadBonus = true;
            rewardItems = new List<ShopItem>();

            rewardItems.Add(item);
        }
        else
        {
            showRewardInsteadBonus = false;
        }
    }

    /// <summary>
    /// Frames from an earlier Show are disposed first, so repeated Show calls do not leave old
    /// frames behind. Each call then builds at most one frame.
    /// </summary>
    private void AddFrames()
    {
        if (dailyFrame != null)
        {
            dailyFrame.Dispose();
            dailyFrame = null;
        }
        if (tournamentFrame != null)
        {
            tournamentFrame.Dispose();
            tournamentFrame = null;
        }
        if(showRewardInsteadBonus)
        {
            if(rewardItems.Count > 0)
            {
                // Title and description come from the localized item templates keyed by the
                // reward's ItemId. The other constructor arguments are copied from the shop item,
                // with -1 and true passed as fixed values.
                string name = localizationManager.MessageTemplatesStorage.getItemTitle( (uint)rewardItems[0].ItemId );
                string description = localizationManager.MessageTemplatesStorage.getItemDescription( (uint)rewardItems[0].ItemId );
                TournamentRewardInfo rewd = new TournamentRewardInfo(name, description, rewardItems[0].Parameters, rewardItems[0].ItemId, rewardItems[0].IconId, -1, rewardItems[0].Count, rewardItems[0].Type, true);
                tournamentFrame = new TournamentRewardFrame(formManager, localizationManager, config);
                tournamentFrame.SetItemFrame(tomorrowFrame.transform);
                tournamentFrame.SetData(rewd);
                tournamentFrame.Enable();
            }
        }
        else if (items != null && items.Count > 0)
        {
            dailyFrame = new DailyFrame(formManager, localizationManager);
            dailyFrame.SetItemFrame(tomorrowFrame.transform);
            // Only the first entry is shown; SetData never adds more than one bonus.
            dailyFrame.SetData(1, 2, items[0], false, true);
            dailyFrame.Enable();
        }
    }
}
