/*
 * Shows the current tournament for the selected person: a countdown, duration, lives limit, entry
 * price, premium and rank requirements, and prizes. Showing the form or changing person sends two
 * lobby requests. Their answers come back through events subscribed in InitControls:
 * TournamentMenuInfoAnswer fills the text fields and AddFrames builds the reward frames. A
 * per-frame handler advances the countdown. When it reaches zero, the handler sets needStartGame
 * and asks for menu info again, so the next answer goes to ActivateTournament, which may ask to
 * buy entry, start a group search or show an error message.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal class LobbyTournamentForm : PersonGuiForm
{
    /// <summary>
    /// Passed to Utils.HexToColor to tint the price text when a gold price is shown;
    /// PRICE_COLOR_EMERALD is used the same way for emerald prices.
    /// </summary>
    public const uint PRICE_COLOR_GOLD = 0xFFFFAD00;
    public const uint PRICE_COLOR_EMERALD = 0xFF35F9B4;

    private Button leftArrow;
    private Button rightArrow;
    private Text StartText;
    private Text StartValueText;
    private Text DurationValueText;
    private Text LivesLimitValueText;
    private Text CostValueText;
    private Text PremiumOnlyValueText;
    private Text MinRankValueText;
    /// <summary>
    /// ActivateTournament builds this from the latest answer, and MessageBoxAccept reads its item,
    /// currency and IsBuyRequested flag when the player confirms the purchase.
    /// </summary>
    private TournamentMenuInfo tournamentMenuInfo;

    private Image CostImageGold;
    private Image CostImageEmerald;

    private GuiControl Panel;
    private GridLayoutGroup Grid;
    private Text Title;

    /// <summary>
    /// Reward frames are reused across answers: index 0 holds the information frame and the reward
    /// at list position k is shown by frames[k + 1]. Frames past the current reward count are
    /// disabled, not removed.
    /// </summary>
    private List<TournamentRewardFrame> frames = new List<TournamentRewardFrame>();

    /// <summary>
    /// Countdown state: startInitGameTime is advanced each frame toward finishInitGameTime, and the
    /// shown value is their difference. Both are -1 when no timer runs.
    /// </summary>
    private float startInitGameTime = -1;
    private float finishInitGameTime = -1;
    private bool isTimerStarted = false;
    private bool isTimerPaused = false;
    /// <summary>
    /// Set when the countdown ends, so the next menu-info answer starts the tournament flow instead
    /// of refreshing the display; Show clears it.
    /// </summary>
    private bool needStartGame = false;

    private DailyQuestMedalFrame dailyMedalFrame;

    public LobbyTournamentForm(FormManager formManager, EntityManager entityManager, PlayerPersistentData playerData,
                  AppConfig config, Profiler profiler, NetworkManager networkManager)
        : base(formManager, networkManager, entityManager, config, profiler, playerData)
    {

    }

    protected override GameObject GetDefaultGuiControl()
    {
        return null;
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
        get { return FormType.TournamentInfoForm; }
    }

    public override string PrefabName
    {
        get
        {
            return "LobbyTournamentForm";
        }
    }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        // Without a root the controls cannot be looked up, so the form is left with no controls
        // and no event subscriptions.
        if (Root == null || RootControl == null)
        {
            return;
        }

        InitControls();
    }

    /// <summary>
    /// Each child is looked up by name, and a missing one leaves its field null. The lobby answer
    /// events and the per-frame OnUpdate are subscribed here, so each call adds another
    /// subscription.
    /// </summary>
    public void InitControls()
    {
        GuiControl left = RootControl.Find("Left");
        if (left != null)
        {
            Panel = left.Find("Panel");
        }

        GuiControl personFrameControl = RootControl.Find("PersonFrame");
        if (personFrameControl != null)
        {
            personFrame = new PersonFrame(personFrameControl, entityManager, localizationManager, playerData, formManager, null);
        }

        GuiControl leftArrowControl = RootControl.Find("LeftArrow");
        if (leftArrowControl != null)
        {
            leftArrow = leftArrowControl.GetComponent<Button>();
            if (leftArrow != null)
            {
                leftArrow.onClick.AddListener(() =>
                {
                    MoveToPrevPerson();
                });
            }
        }

        GuiControl rightArrowControl = RootControl.Find("RightArrow");
        if (rightArrowControl != null)
        {
            rightArrow = rightArrowControl.GetComponent<Button>();
            if (rightArrow != null)
            {
                rightArrow.onClick.AddListener(() =>
                {
                    MoveToNextPerson();
                });
            }
        }

        GuiControl start = RootControl.Find("StartText");
        if (start)
        {
            StartText = start.GetComponent<Text>();
        }

        GuiControl startValue = RootControl.Find("StartValueText");
        if (startValue)
        {
            StartValueText = startValue.GetComponent<Text>();
        }
            
        GuiControl durationValue = RootControl.Find("DurationValueText");
        if (durationValue)
        {
            DurationValueText = durationValue.GetComponent<Text>();
        }

        GuiControl livesLimitValue = RootControl.Find("LivesLimitValueText");
        if (livesLimitValue)
        {
            LivesLimitValueText = livesLimitValue.GetComponent<Text>();
        }
            
        GuiControl costValue = RootControl.Find("CostValueText");
        if (costValue)
        {
            CostValueText = costValue.GetComponent<Text>();
        }
            
        GuiControl premiumOnlyValue = RootControl.Find("PremiumOnlyValueText");
        if (premiumOnlyValue)
        {
            PremiumOnlyValueText = premiumOnlyValue.GetComponent<Text>();
        }

        GuiControl minRankValue = RootControl.Find("MinRankValueText");
        if (minRankValue)
        {
            MinRankValueText = minRankValue.GetComponent<Text>();
        }

        GuiControl costImageGold = RootControl.Find("CostImageGold");
        if (costImageGold)
        {
            CostImageGold = costImageGold.GetComponent<Image>();
        }

        GuiControl costImageEmerald = RootControl.Find("CostImageEmerald");
        if (costImageEmerald)
        {
            CostImageEmerald = costImageEmerald.GetComponent<Image>();
        }

        // Answers can arrive at any time after this. TournamentMenuInfoAnswer ignores them while
        // the form is closed; AddFrames has no such check.
        if (networkManager != null && networkManager.Lobby != null)
        {
            networkManager.Lobby.OnTournamentMenuInfoAnswer += TournamentMenuInfoAnswer;
            networkManager.Lobby.OnTournamentItemsAnswer += AddFrames;
        }
        // Runs OnUpdate, and so SwipePerson, on every update of the root control.
        RootControl.OnUpdate += OnUpdate;       

    }

    /// <summary>
    /// Rebuilds the prize list from two prize answers. It shows an information frame first, then
    /// every item of firstPrize, then every item of secondPrize; the first item of each prize is
    /// tagged place 1 or 2 and the rest -1. Example: two items in firstPrize and one in secondPrize
    /// give tags [1, -1, 2] in frames[1..3], and any frames[4] onward from an earlier, longer
    /// answer are disabled. Nothing happens if Panel, playerData or formManager is null.
    /// </summary>
    public void AddFrames(ClientTournamentPrize firstPrize, ClientTournamentPrize secondPrize)
    {
        if (Panel != null && playerData != null && formManager != null)
        {
            bool firstPlaceSet = false;
            bool secondPlaceSet = false;

            string title = localizationManager.Translate("lobby_tournament_attention");
            string descr = localizationManager.Translate("lobby_tournament_info");
            // Uses the same argument order as the reward entries below, so item, icon, place and
            // count are all -1 here, and the last flag is false where rewards pass true.
            TournamentRewardInfo infoFrameData = new TournamentRewardInfo(title, descr, null, -1, -1, -1, -1, string.Empty, false);
           
            // The first answer creates the information frame; later answers reuse frames[0].
            if (frames.Count == 0)
            {
                TournamentRewardFrame frame = new TournamentRewardFrame(formManager, localizationManager, config);
                frame.SetItemFrame(Panel.Transform);
                frame.SetData(infoFrameData);
                frame.Enable();
                frames.Add(frame);
            }
            else
            {
                frames[0].SetData(infoFrameData);
                frames[0].Enable();
            }

            List<TournamentRewardInfo> tournamentRewardInfo = new List<TournamentRewardInfo>();

            for (int i = 0; i < firstPrize.list.Count; i++)
            {
                title = localizationManager.MessageTemplatesStorage.getItemTitle((uint)firstPrize.list[i].ItemId);
                descr = localizationManager.MessageTemplatesStorage.getItemDescription((uint)firstPrize.list[i].ItemId);
                // Only a prize's first item gets a place marker, so each prize contributes at most
                // one marked frame.
                int placeId = (i == 0) ? 1 : -1;
                TournamentRewardInfo frameData = new TournamentRewardInfo(title, descr, firstPrize.list[i].Parameters, 
                    firstPrize.list[i].ItemId, firstPrize.list[i].IconId, placeId, firstPrize.list[i].Count, 
                    firstPrize.list[i].Type, true);
                tournamentRewardInfo.Add(frameData);
            }
            for (int i = 0; i < secondPrize.list.Count; i++)
            {
                title = localizationManager.MessageTemplatesStorage.getItemTitle((uint)secondPrize.list[i].ItemId);
                descr = localizationManager.MessageTemplatesStorage.getItemDescription((uint)secondPrize.list[i].ItemId);
                int placeId = (i == 0) ? 2 : -1;
                TournamentRewardInfo frameData = new TournamentRewardInfo(title, descr, secondPrize.list[i].Parameters, 
                    secondPrize.list[i].ItemId, secondPrize.list[i].IconId, placeId, secondPrize.list[i].Count,
                    secondPrize.list[i].Type, true);
                tournamentRewardInfo.Add(frameData);
            }

            // j is declared outside the loop because the disabling loop below starts from its
            // final value, which equals the reward count.
            int j = 0;
            for (j = 0; j < tournamentRewardInfo.Count; j++)
            {
                // Demotes any repeat of place 1 or 2 to -1, so at most one frame carries each
                // place marker.
                if (tournamentRewardInfo[j].placeId == 1)
                {
                    if (firstPlaceSet)
                    {
                        tournamentRewardInfo[j].placeId = -1;
                    }
                    firstPlaceSet = true;
                }
                if (tournamentRewardInfo[j].placeId == 2)
                {
                    if (secondPlaceSet)
                    {
                        tournamentRewardInfo[j].placeId = -1;
                    }
                    secondPlaceSet = true;
                }

                // frames[0] is the information frame, so reward j maps to frames[j + 1]. A frame
                // is appended only when that index does not exist yet, which keeps the index and
                // the list position in step.
                if (j < frames.Count - 1)
                {
                    frames[j + 1].SetData(tournamentRewardInfo[j]);
                    frames[j + 1].Enable();
                }
                else
                {
                    TournamentRewardFrame frame = new TournamentRewardFrame(formManager, localizationManager, config);
                    frame.SetItemFrame(Panel.Transform);
                    frame.SetData(tournamentRewardInfo[j]);
                    frame.Enable();
                    frames.Add(frame);
                }
            }

            // The loop left j equal to the reward count, so frames from j + 1 on are left over
            // from a longer earlier answer and are hidden.
            for (int i = j + 1; i < frames.Count; i++)
            {
                frames[i].Disable();
            }           

            // Grid is first assigned here, so UpdatePanelSize does nothing until a prize answer
            // has arrived.
            Grid = Panel.GetComponent<GridLayoutGroup>();

            UpdatePanelSize();
        }
    }

    /// <summary>
    /// Sets the panel height to fit its children in the grid: padding, plus one cell height per
    /// child, plus spacing between them; the width stays the same. Example: padding 10 and 10, cell
    /// height 100, spacing 5 and 3 children give 20 + 300 + 10 = 330.
    /// </summary>
    public void UpdatePanelSize()
    {
        if (Panel == null || Grid == null)
        {
            return;
        }

        int childCount = Panel.Transform.childCount;

        float height = Grid.padding.top + Grid.padding.bottom;
        height += Grid.cellSize.y * childCount + Grid.spacing.y * (childCount - 1);
        Panel.GetComponent<RectTransform>().sizeDelta = new Vector2(Panel.GetComponent<RectTransform>().sizeDelta.x, height);
    }

    /// <summary>
    /// Both requests go out together, and their answers arrive separately through the events
    /// subscribed in InitControls, in no order this code enforces.
    /// </summary>
    private void RefreshInfo()
    {
        GetTournamentMenuInfoRequest();
        GetTournamentItemsRequest();
    }

    public void GetTournamentMenuInfoRequest()
    {
        if (networkManager != null)
        {
            networkManager.Lobby.OnTournamentMenuInfoRequest();
        }
    }

    public void GetTournamentItemsRequest()
    {
        if (networkManager != null)
        {
            networkManager.Lobby.OnTournamentItemsRequest();
        }
    }

    /// <summary>
    /// Handles the menu-info answer and does nothing while the form is closed. In PreStart the
    /// label reads as a start countdown. In any other state it reads as a finish countdown, unless
    /// needStartGame was set by an expired countdown; then the answer goes to ActivateTournament
    /// and the display is not updated. timer is in seconds, because StartTimer adds it to
    /// Time.time.
    /// </summary>
    private void TournamentMenuInfoAnswer(TournamentState state, bool isBuy, float timer, 
                                          int itemId, int emeraldPrice, int goldPrice,
                                          int duration, int lifeLimit, bool isPremium, int minRank,
                                          int errorCode)
    {
        if (!IsOpen)
        {
            return;
        }

        if (state == TournamentState.PreStart)
        {
            StartText.text = localizationManager.Translate("lobby_tournament_start");
        }
        else
        {
            if (needStartGame)
            {
                ActivateTournament(state, isBuy, timer, itemId, emeraldPrice, goldPrice, minRank, errorCode);
                return;
            }
            else
            {
                StartText.text = localizationManager.Translate("lobby_tournament_finish");
            }
        }
        
        // A negative timer leaves the countdown as it was; zero clears it.
        StartTimer(timer);

        DurationValueText.text =  Utils.getDateTime(duration);
        LivesLimitValueText.text = lifeLimit.ToString();

        // A goldPrice of -1 selects the emerald price; any other value shows gold, even if
        // emeraldPrice is set too. Example: goldPrice -1 and emeraldPrice 50 show 50 with the
        // emerald icon and color.
        int priceToShow = -1;
        if (goldPrice != -1)
        {
            CostImageGold.enabled = true;
            CostImageEmerald.enabled = false;
            
            CostValueText.color = Utils.HexToColor(PRICE_COLOR_GOLD);

            priceToShow = goldPrice;
        }
        else
        {
            CostImageGold.enabled = false;
            CostImageEmerald.enabled = true;

            CostValueText.color = Utils.HexToColor(PRICE_COLOR_EMERALD);

            priceToShow = emeraldPrice;
        }
        CostValueText.text = priceToShow.ToString();

        string boolText = null;

        if (isPremium)
        {
            boolText = localizationManager.Translate("lobby_yes");
        }
        else
        {
            boolText = localizationManager.Translate("lobby_no");
        }
        PremiumOnlyValueText.text = boolText;

        // -1 means no rank requirement and shows the translated "no". Otherwise the rank title is
        // shown: red when the current person's rank is below minRank, green otherwise. With no
        // person, the color is left unchanged.
        if (minRank == -1)
        {
            MinRankValueText.text = boolText = localizationManager.Translate("lobby_no");
        }
        else
        {
            MinRankValueText.text = localizationManager.MessageTemplatesStorage.getRankTitle((uint)minRank);
            if (playerData != null && localizationManager != null)
            { 
                var person = playerData.GetPerson();
                if (person != null)
                {
                    if (person.Rank < minRank)
                    {
                        MinRankValueText.color = Color.red;
                    }
                    else
                    {
                        MinRankValueText.color = Color.green;
                    }
                }
            }     
        }
    }

    /// <summary>
    /// Acts only in the Run state. Error code 0 allows entry: if IsBuyReady is false, the player is
    /// asked to pay in the currency IsGold selects; otherwise a tournament group search starts.
    /// Codes 126 to 129 each show their own translated message, and 126 also formats in the
    /// required rank title. Any other code shows nothing.
    /// </summary>
    public void ActivateTournament(TournamentState state, bool isBuy, float timer,
                                          int itemId, int emeraldPrice, int goldPrice,
                                          int minRank, int errorCode)
    {
        if (state != TournamentState.Run)
        {
            return;
        }

        // MessageBoxAccept reads this object when the player confirms, so it uses whichever answer
        // was stored last.
        tournamentMenuInfo = new TournamentMenuInfo(itemId, emeraldPrice, goldPrice, minRank, isBuy, state, errorCode);
        if (tournamentMenuInfo.ErrorCode == 0)
        {
            if (!tournamentMenuInfo.IsBuyReady)
            {
                int price = tournamentMenuInfo.IsGold ? tournamentMenuInfo.GoldPrice : tournamentMenuInfo.EmeraldPrice;
                ShowConfirmMessageBox(price, tournamentMenuInfo.IsGold);
            }
            else
            {
                if (formManager != null)
                {
                    formManager.SearchForGroup(GameType.Tournament, true, true);
                }
            }
        }
        else if (tournamentMenuInfo.ErrorCode == 127)
        {
            if (formManager != null)
            {
                string text = localizationManager.Translate("lobby_tournament_error_premium");
                formManager.ShowMessageBox(MessageBoxType.TournamentMessageContinue, "lobby_continue", null, "lobby_tournament_title", text);
            }
        }
        else if (tournamentMenuInfo.ErrorCode == 128)
        {
            if (formManager != null)
            {
                string text = localizationManager.Translate("lobby_tournament_error_life");
                formManager.ShowMessageBox(MessageBoxType.TournamentMessageContinue, "lobby_continue", null, "lobby_tournament_title", text);
            }
        }
        else if (tournamentMenuInfo.ErrorCode == 129)
        {
            if (formManager != null)
            {
                string text = localizationManager.Translate("lobby_tournament_error_complete");
                formManager.ShowMessageBox(MessageBoxType.TournamentMessageContinue, "lobby_continue", null, "lobby_tournament_title", text);
            }
        }
        else if (tournamentMenuInfo.ErrorCode == 126)
        {
            if (formManager != null)
            {
                string text = localizationManager.Translate("lobby_tournament_error_rank");
                string rank = localizationManager.MessageTemplatesStorage.getRankTitle((uint)tournamentMenuInfo.MinRank);
                string info = string.Format(text, rank);
                formManager.ShowMessageBox(MessageBoxType.TournamentMessageContinue, "lobby_continue", null, "lobby_tournament_title", info);
            }
        }
    }

    /// <summary>
    /// The translated question is a format string whose {0} gets the price; for example, a price of
    /// 100 is filled in as 100. Accepting calls MessageBoxAccept, and cancel has no callback here.
    /// </summary>
    private void ShowConfirmMessageBox(int price, bool isGold)
    {
        string question = string.Empty;
        if (isGold)
        {
            question = localizationManager.Translate("lobby_tournament_question_gold");
        }
        else
        {
            question = localizationManager.Translate("lobby_tournament_question_emerald");
        }

        string priceText = string.Format(question, price);
        if (formManager != null)
        {
            formManager.ShowMessageBox(MessageBoxType.TournamentMessage, "lobby_continue", "lobby_mbox_button_cancel", "lobby_tournament_title", priceText, MessageBoxAccept);
        }
    }

    /// <summary>
    /// IsBuyRequested stops a second buy request for the same tournament info if accept fires
    /// again. It is set only after the request has been sent.
    /// </summary>
    private void MessageBoxAccept()
    {
        if (networkManager != null && networkManager.Lobby != null && !tournamentMenuInfo.IsBuyRequested)
        {
            networkManager.Lobby.OnBuyItemRequest(tournamentMenuInfo.ItemId, tournamentMenuInfo.IsGold);
            tournamentMenuInfo.IsBuyRequested = true;
        }
    }

    /// <summary>
    /// Switching person sends both requests again, so the shown requirements, such as the rank
    /// check, match the new person.
    /// </summary>
    protected override void OnPersonChanged(object sender, INetworkManager networkManager)
    {
        base.OnPersonChanged(sender, networkManager);

        RefreshInfo();
    }

    /// <summary>
    /// Starts a countdown of timer seconds and stops any running countdown first. A negative timer,
    /// or a missing root or form manager, changes nothing. Zero only clears the text and leaves no
    /// countdown running. Otherwise the end is fixed at Time.time + timer and the text shows whole
    /// seconds left; for example, 90.7 shows getDateTime(90).
    /// </summary>
    private void StartTimer(float timer)
    {
        if (RootControl == null || formManager == null || timer < 0)
        {
            return;
        }
        if (isTimerStarted)
        {
            StopTimer();
        }
        // Разлочиваем текст таймера от локализации.
        if (StartValueText != null)
        {
            TextControl textControl = StartValueText.gameObject.GetComponent<TextControl>();
            if (textControl != null)
            {
                textControl.Unlocalizable = true;
            }
        }
        if (timer == 0)
        {
            if (StartValueText != null)
            {
                StartValueText.text = string.Empty;
            }
        }
        else
        {
            // Removing the handler before adding it keeps a single subscription even when
            // StartTimer runs while the handler is still attached.
            RootControl.OnUpdate -= OnTimerUpdate;
            RootControl.OnUpdate += OnTimerUpdate;
            startInitGameTime = Time.time;
            finishInitGameTime = startInitGameTime + timer;
            if (StartValueText != null)
            {
                StartValueText.text = Utils.getDateTime((int)timer);
            }
            isTimerStarted = true;
        }
    }

    /// <summary>
    /// Detaches the per-frame handler, resets both times to -1 and clears the text; isTimerPaused
    /// is not changed.
    /// </summary>
    private void StopTimer()
    {
        if (RootControl != null)
        {
            RootControl.OnUpdate -= OnTimerUpdate;
            isTimerStarted = false;
            startInitGameTime = -1;
            finishInitGameTime = -1;

            if (StartValueText != null)
            {
                StartValueText.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Detaches the handler but keeps finishInitGameTime so ResumeTimer can compute what is left;
    /// isTimerStarted stays true.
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
    /// Reattaches the handler and counts from now toward the kept end time, so time spent paused
    /// still counts down. Example: with the end at 100, resuming at Time.time 70 shows 30 seconds.
    /// </summary>
    private void ResumeTimer()
    {
        if (RootControl == null || formManager == null || !isTimerPaused)
        {
            return;
        }
        RootControl.OnUpdate += OnTimerUpdate;
        startInitGameTime = Time.time;
        float initSec = finishInitGameTime - startInitGameTime;
        if (StartValueText != null)
        {
            StartValueText.text = Utils.getDateTime((int)initSec);
        }
        isTimerPaused = false;
    }

    /// <summary>
    /// Adds the frame time to the start time instead of reading Time.time, and shows the gap to the
    /// end truncated to whole seconds. At the end it stops the countdown, sets needStartGame and
    /// asks for menu info again, so a non-PreStart answer goes to ActivateTournament.
    /// </summary>
    private void OnTimerUpdate(object sender, System.EventArgs args)
    {
        startInitGameTime += Time.deltaTime;

        int countSeconds = (int)(finishInitGameTime - startInitGameTime);
        if (StartValueText != null)
        {
            StartValueText.text = Utils.getDateTime(countSeconds);
        }
        if (startInitGameTime >= finishInitGameTime)
        {
            StopTimer();
            needStartGame = true;
            GetTournamentMenuInfoRequest();
        }
    }

    /// <summary>
    /// Puts a daily medal frame in the MedalFrameHolder child when that child exists;
    /// SetDailyMedalCount then fills it with the gold, silver and bronze counts from playerData.
    /// </summary>
    private void CreateDailyMedalFrame()
    {
        GuiControl holder = RootControl.Find("MedalFrameHolder");

        if (holder != null)
        {
            dailyMedalFrame = new DailyQuestMedalFrame(formManager, localizationManager, config);
            dailyMedalFrame.SetItemFrame(holder.transform);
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
    /// needStartGame is cleared before the requests go out, so the answer refreshes the display
    /// instead of starting the tournament flow left over from an earlier countdown. The panel size
    /// is recomputed from the frames kept since the last showing.
    /// </summary>
    public override void Show()
    {
        needStartGame = false;
        UpdatePanelSize();
        RefreshInfo();
        base.Show();        
    }

    /// <summary>
    /// Drops the control references and unsubscribes the lobby answer handlers so they no longer
    /// reach this form; base.Dispose runs last.
    /// </summary>
    public override void Dispose()
    {
        leftArrow = null;
        rightArrow = null;
        Panel = null;
        Grid = null;
        Title = null;
        StartText = null;
        StartValueText = null;
        DurationValueText = null;
        LivesLimitValueText = null;
        CostValueText = null;
        PremiumOnlyValueText = null;
        MinRankValueText = null;
        CostImageGold = null;
        CostImageEmerald = null;
        tournamentMenuInfo = null;

        if (networkManager != null && networkManager.Lobby)
        {
            networkManager.Lobby.OnTournamentMenuInfoAnswer -= TournamentMenuInfoAnswer;
            networkManager.Lobby.OnTournamentItemsAnswer -= AddFrames;
        }
        base.Dispose();
    }

    private void OnUpdate(object sender, System.EventArgs e)
    {
        SwipePerson();
    }
}
