/*
 * Runs the lobby's free-reward screen. It has a top row of social filter frames built from the
 * config settings and a column of menu toggles, where each toggle opens one right-hand panel
 * showing a prize. Init wires the toggles to ShowInfoPanel, subscribes to lobby network events
 * and, in the web player, registers page callbacks. Show requests the friend bonus and the free
 * awards for the current filter's ExternMod, and OnFreeAwardsAnswer stores the prizes and rebuilds
 * the menu through SetMenuButtons. Like and group clicks call the page script, whose callbacks
 * send the reward claim. The shared state is currentFilterId plus the dictionaries keyed by
 * (int)FreeButtonType.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Server;

class FreeAwardForm : GuiForm
{
    private const int RANK_CONST = 2;
    
    /// <summary>
    /// Item id given to the prize frame for the Friends panel, paired with
    /// formManager.SocialFriendBonusGold as the count.
    /// </summary>
    private const int GOLD_ITEM_ID = 203;
    /// <summary>
    /// Item id given to the prize frame for the FreeEmeralds panel, paired with the count of the
    /// first reward in that group.
    /// </summary>
    private const int EMERALD_ID = 213;
    /// <summary>
    /// Seconds after which OnUpdate sets updateTime back to -1.
    /// </summary>
    private const float UPDATE_FREQ = 10.0f;

    /// <summary>
    /// Menu toggles keyed by (int)FreeButtonType. A key exists only if InitControls found that
    /// GameObject, but its value can be null if the object has no Toggle component.
    /// </summary>
    private Dictionary<int, Toggle> freeToggleList = new Dictionary<int, Toggle>();
    /// <summary>
    /// Animators stored under the same keys as freeToggleList; an entry can be null when the toggle
    /// object has no Animator.
    /// </summary>
    private Dictionary<int, Animator> freeToggleAnimatorList = new Dictionary<int, Animator>();
    /// <summary>
    /// Right-hand panels keyed by (int)FreeButtonType. InitControls writes all six keys even when a
    /// panel is missing, because the loops over 0 through (int)FreeButtonType.Advertisement index
    /// every key directly.
    /// </summary>
    private Dictionary<int, GuiControl> freeRightPanelList = new Dictionary<int, GuiControl>();
    /// <summary>
    /// Prize groups from the latest awards answer, keyed by RewardGroup.Id. That id is looked up as
    /// (int)FreeButtonType in ShowInfoPanel and SetMenuButtons, so the server's ids must use the
    /// same numbering.
    /// </summary>
    private Dictionary<int, RewardGroup> freeRightPanelPrizeList = new Dictionary<int, RewardGroup>();

    private GuiControl BonusPanel;
    private Button SendGiftButton;
    private Button InviteFriendsButton;
    private Button LikeButtonGreen;
    private Button EnterGroupButton;
    private Button GetEmeraldsButton;
    private Button WatchButton;
    private Text awardTitleText;
    private Text sendCountText;
    private Text recieveCountText;
    private Image sendImage;
    private Image recieveImage;
    private Image watchRewardImage;
    private Text inviteFriendText;

    /// <summary>
    /// Receive item and count from the last friend-bonus response. They stay -1 until one arrives,
    /// and ShowInfoPanel passes them unchanged to the Gifts prize frame.
    /// </summary>
    private int giftFromFriendsItemId = -1;
    private int giftFromFriendsItemCount = -1;

    /// <summary>
    /// Type of the last panel opened by ShowInfoPanel; stays None until a toggle switches on.
    /// </summary>
    private FreeButtonType currentPanelType = FreeButtonType.None;

    /// <summary>
    /// Index into filters of the selected social filter, or -1 for none. The three filter getters
    /// below return an empty string in that case.
    /// </summary>
    private int currentFilterId = -1;

    private GuiControl Panel;
    private GridLayoutGroup Grid;
    private ToggleGroup ToggleGroup;

    private GuiControl PanelTop;
    private GridLayoutGroup GridTop;
    private ToggleGroup ToggleGroupTop;

    /// <summary>
    /// Filter frames are built once, in the first Show, in config order, so each frame's list index
    /// equals its FilterId.
    /// </summary>
    private List<SocialFilterFrame> filters = new List<SocialFilterFrame>();

    /// <summary>
    /// Shows the single item and count that ShowInfoPanel picks for the open panel.
    /// </summary>
    private DailyQuestPrize prizeFrame;

    private IFyberIntegration fyber;
    private AppConfig config;

    private ExternalInterface javaScript;
    private ILogger logger;

    private ClientTransportManager transport;

    /// <summary>
    /// Time.time at which OnUpdate began its current period, or -1 while idle. Hide resets it.
    /// </summary>
    private float updateTime = -1.0f;

    /// <summary>
    /// Only stores dependencies; no scene lookups happen until Init calls InitControls.
    /// </summary>
    public FreeAwardForm(FormManager formManager, EntityManager entityManager, NetworkManager networkManager, AppConfig config, ExternalInterface javaScript, ILogger logger, PlayerPersistentData playerData, IFyberIntegration fyber, ClientTransportManager transport)
        : base(formManager, networkManager, entityManager, playerData)
    {
        this.config = config;
        this.javaScript = javaScript;
        this.logger = logger;
        this.fyber = fyber;

        this.transport = transport;
    }

    /// <summary>
    /// Returns the GameObject of whichever toggle the dictionary enumerates first, or null if none
    /// were found. Dictionary enumeration order is not specified, so this is not necessarily the
    /// Friends toggle.
    /// </summary>
    protected override GameObject GetDefaultGuiControl()
    {
        if (freeToggleList.Count > 0)
        {
            foreach(Toggle tg in freeToggleList.Values)
            {
                return tg.gameObject;
            }
        }
        return null;
    }

    private bool IsInviteMod { get { return true; } }

    /// <summary>
    /// Count formats for the bonus info; for example, a count of 5 becomes "x5".
    /// </summary>
    private string sendTemp { get { return "x{0}"; } }
    private string recieveTemp { get { return "x{0}"; } }

    /// <summary>
    /// ExternMod of the selected filter. The guard rejects -1 and any index at or past
    /// filters.Count; for example, with two filters an id of 2 yields an empty string.
    /// </summary>
    private string ExternModText
    {
        get
        {
            if (filters.Count > currentFilterId && currentFilterId != -1)
            {
                return filters[currentFilterId].Data.ExternMod;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Filter string of the selected filter, guarded the same way as ExternModText.
    /// </summary>
    private string FilterText
    {
        get
        {
            if (filters.Count > currentFilterId && currentFilterId != -1)
            {
                return filters[currentFilterId].Data.Filter;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// URL of the selected filter. When it is non-empty, the like and group buttons open it
    /// directly instead of calling the page script.
    /// </summary>
    private string FilterUrl
    {
        get
        {
            if (filters.Count > currentFilterId && currentFilterId != -1)
            {
                return filters[currentFilterId].Data.Url;
            }
            return string.Empty;
        }
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.FreeAwardForm; }
    }

    public override string PrefabName
    {
        get { return "FreeAwardForm"; }

    }

    /// <summary>
    /// base.Init is expected to provide Root and RootControl; if either is missing, the form keeps
    /// no controls and InitControls is skipped.
    /// </summary>
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
            return;

        InitControls();
    }

    /// <summary>
    /// Looks up every control by name under RootControl. A missing object leaves its field null,
    /// and later code checks for null before use. Calling this again would add a second set of
    /// listeners, network handlers and page callbacks.
    /// </summary>
    public void InitControls()
    {
        // Holds the send and receive icons and counts that OnFriendBonusResponse fills in.
        BonusPanel = RootControl.Find("BonusInfo");
        if (BonusPanel != null)
        {
            GuiControl sc = BonusPanel.Find("SendCount");
            if (sc != null)
            {
                sendCountText = sc.GetComponent<Text>();
            }

            GuiControl rc = BonusPanel.Find("RecieveCount");
            if (rc != null)
            {
                recieveCountText = rc.GetComponent<Text>();
            }

            GuiControl si = BonusPanel.Find("SendImage");
            if (si != null)
            {
                sendImage = si.GetComponent<Image>();
            }

            GuiControl ri = BonusPanel.Find("RecieveImage");
            if (ri != null)
            {
                recieveImage = ri.GetComponent<Image>();
            }
        }

        // All six menu toggles follow this pattern: switching one on calls ShowInfoPanel for its
        // type, while switching off is ignored there. The toggle and animator are stored whenever
        // the GameObject exists, even if either component is null.
        GuiControl freeMenuToggleFriends = RootControl.Find("FriendsButton");
        if (freeMenuToggleFriends != null)
        {
            Toggle toggle = freeMenuToggleFriends.GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.onValueChanged.AddListener(
                    (bool flag) => ShowInfoPanel(FreeButtonType.Friends, flag));
            }
            Animator anim = freeMenuToggleFriends.GetComponent<Animator>();

            freeToggleList[(int)FreeButtonType.Friends] = toggle;
            freeToggleAnimatorList[(int)FreeButtonType.Friends] = anim;
        }

        GuiControl freeMenuToggleGifts = RootControl.Find("GiftsButton");
        if (freeMenuToggleGifts != null)
        {
            Toggle toggle = freeMenuToggleGifts.GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.onValueChanged.AddListener(
                    (bool flag) => ShowInfoPanel(FreeButtonType.Gifts, flag));
            }
            Animator anim = freeMenuToggleGifts.GetComponent<Animator>();

            freeToggleList[(int)FreeButtonType.Gifts] = toggle;
            freeToggleAnimatorList[(int)FreeButtonType.Gifts] = anim;
        }

        GuiControl freeMenuToggleLike = RootControl.Find("LikeButton");
        if (freeMenuToggleLike != null)
        {
            Toggle toggle = freeMenuToggleLike.GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.onValueChanged.AddListener(
                    (bool flag) => ShowInfoPanel(FreeButtonType.Like, flag));
            }
            Animator anim = freeMenuToggleLike.GetComponent<Animator>();

            freeToggleList[(int)FreeButtonType.Like] = toggle;
            freeToggleAnimatorList[(int)FreeButtonType.Like] = anim;
        }

        GuiControl freeMenuToggleGameGroup = RootControl.Find("GameGroupButton");
        if (freeMenuToggleGameGroup != null)
        {
            Toggle toggle = freeMenuToggleGameGroup.GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.onValueChanged.AddListener(
                    (bool flag) => ShowInfoPanel(FreeButtonType.GameGroup, flag));
            }
            Animator anim = freeMenuToggleGameGroup.GetComponent<Animator>();

            freeToggleList[(int)FreeButtonType.GameGroup] = toggle;
            freeToggleAnimatorList[(int)FreeButtonType.GameGroup] = anim;
        }

        GuiControl freeMenuToggleElergells = RootControl.Find("FreeEmeraldsButton");
        if (freeMenuToggleElergells != null)
        {
            Toggle toggle = freeMenuToggleElergells.GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.onValueChanged.AddListener(
                    (bool flag) => ShowInfoPanel(FreeButtonType.FreeEmeralds, flag));
            }
            Animator anim = freeMenuToggleElergells.GetComponent<Animator>();

            freeToggleList[(int)FreeButtonType.FreeEmeralds] = toggle;
            freeToggleAnimatorList[(int)FreeButtonType.FreeEmeralds] = anim;
        }

        GuiControl freeMenuToggleAdvertisement = RootControl.Find("AdvertisementButton");
        if (freeMenuToggleAdvertisement != null)
        {
            Toggle toggle = freeMenuToggleAdvertisement.GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.onValueChanged.AddListener(
                    (bool flag) => ShowInfoPanel(FreeButtonType.Advertisement, flag));
            }
            Animator anim = freeMenuToggleAdvertisement.GetComponent<Animator>();

            freeToggleList[(int)FreeButtonType.Advertisement] = toggle;
            freeToggleAnimatorList[(int)FreeButtonType.Advertisement] = anim;
        }

        // Panels map one to one to button types; WatchPanel belongs to the Advertisement toggle.
        GuiControl freeRightPanel1 = RootControl.Find("FriendsPanel");
        GuiControl freeRightPanel2 = RootControl.Find("GiftsPanel");
        GuiControl freeRightPanel3 = RootControl.Find("LikePanel");
        GuiControl freeRightPanel4 = RootControl.Find("GameGroupPanel");
        GuiControl freeRightPanel5 = RootControl.Find("FreeEmeraldsPanel");
        GuiControl freeRightPanel6 = RootControl.Find("WatchPanel");
        freeRightPanelList[(int)FreeButtonType.Friends] = freeRightPanel1;
        freeRightPanelList[(int)FreeButtonType.Gifts] = freeRightPanel2;
        freeRightPanelList[(int)FreeButtonType.Like] = freeRightPanel3;
        freeRightPanelList[(int)FreeButtonType.GameGroup] = freeRightPanel4;
        freeRightPanelList[(int)FreeButtonType.FreeEmeralds] = freeRightPanel5;
        freeRightPanelList[(int)FreeButtonType.Advertisement] = freeRightPanel6;
        

        // The invite button opens the ShareWithFriends form. Its child Text receives the bonus
        // label that Show writes.
        GuiControl IB = RootControl.Find("InviteFriendsButton");
        if (IB != null)
        {
            InviteFriendsButton = IB.GetComponent<Button>();
            if (InviteFriendsButton != null)
            {
                InviteFriendsButton.onClick.AddListener(() => { this.FormOpenButtonClick(FormType.ShareWithFriends); });
            }

            GuiControl it = IB.Find("Text");
            if (it != null)
            {
                inviteFriendText = it.GetComponent<Text>();
            }
        }


        // Opens the lobby friends form so gifts can be sent.
        GuiControl SGB = RootControl.Find("SendGiftsButton");
        if (SGB != null)
        {
            SendGiftButton = SGB.GetComponent<Button>();
            if (SendGiftButton != null)
            {
                SendGiftButton.onClick.AddListener(() => { this.FormOpenButtonClick(FormType.LobbyFriendsForm); });
            }
        }

        GuiControl LBG = RootControl.Find("LikeButtonGreen");
        if (LBG != null)
        {
            LikeButtonGreen = LBG.GetComponent<Button>();
            if (LikeButtonGreen != null)
            {
                LikeButtonGreen.onClick.AddListener(() => { this.OnLikeButtonGreenClick(); });
            }
        }

        GuiControl EGB = RootControl.Find("EnterGroupButton");
        if (EGB != null)
        {
            EnterGroupButton = EGB.GetComponent<Button>();
            if (EnterGroupButton != null)
            {
                EnterGroupButton.onClick.AddListener(() => { this.OnEnterGroupButtonClick(); });
            }
        }

        GuiControl GEB = RootControl.Find("GetEmeraldsButton");
        if (GEB != null)
        {
            GetEmeraldsButton = GEB.GetComponent<Button>();
            if (GetEmeraldsButton != null)
            {
                GetEmeraldsButton.onClick.AddListener(() => { this.OnGetEmeraldsButtonClick(); });
            }
        }


        // The watch button asks the IFyberIntegration instance to display a video offer. Its Icon
        // image shows the Advertisement reward item once ShowInfoPanel opens that panel.
        GuiControl WB = RootControl.Find("WatchButton");
        if (WB != null)
        {
            WatchButton = WB.GetComponent<Button>();
            if (WatchButton != null)
            {
                WatchButton.onClick.AddListener(() => { IFyberIntegration.Instance.DisplayVideoOffer(); });
            }

            GuiControl img = WB.Find("Icon");
            watchRewardImage = img.GetComponent<Image>();
        }

        // Title above the prize, set per panel type in ShowInfoPanel.
        GuiControl YellowPanel = RootControl.Find("YellowPanel");
        if (YellowPanel != null)
        {
            GuiControl bt = YellowPanel.Find("Text");
            if (bt != null)
            {
                awardTitleText = bt.GetComponent<Text>();
            }
        }

        GuiControl prizeControl = RootControl.Find("rewardPanel");
        if (prizeControl != null)
        {
            prizeFrame = new DailyQuestPrize(formManager, prizeControl);
        }

        // The center panel's grid is resized by UpdatePanelSize. The top panel and its toggle
        // group host the filter frames that Show creates.
        GuiControl center = RootControl.Find("Center");
        if (center != null)
        {
            Panel = center.Find("Panel");
            if (Panel != null)
            {
                ToggleGroup = Panel.GetComponent<ToggleGroup>();
                Grid = Panel.GetComponent<GridLayoutGroup>();
            }
        }

        GuiControl top = RootControl.Find("Top");
        if (top != null)
        {
            PanelTop = top.Find("Panel");
            if (PanelTop != null)
            {
                ToggleGroupTop = PanelTop.GetComponent<ToggleGroup>();
                GridTop = PanelTop.GetComponent<GridLayoutGroup>();
            }
        }


        // Only web player builds register these page callbacks. Each name matches a prefix passed
        // to clientAction or an event raised by the page, and each handler claims a reward for the
        // current filter. Dispose unregisters the same names under the same platform check.
        if (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
        {
            if (javaScript != null)
            {
                javaScript.RegisterCallback("onLike", new ExternalInterface.ExternalInterfaceCallback(this.OnLikeRequest));
                javaScript.RegisterCallback("onGameGroup", new ExternalInterface.ExternalInterfaceCallback(this.OnGameGroupRequest));
                javaScript.RegisterCallback("onFreeEmeralds", new ExternalInterface.ExternalInterfaceCallback(this.OnFreeEmeraldsRequest));
            }
        }

        // Both handlers are removed again in Dispose.
        if (networkManager != null)
        {
            networkManager.Lobby.OnFreeAwardsAnswer += OnFreeAwardsAnswer;
            networkManager.Lobby.OnFriendBonus += OnFriendBonusResponse;
        }

        // Every right panel starts hidden; ShowInfoPanel reveals one of them when a toggle
        // switches on.
        for(int i = 0; i < (int)FreeButtonType.Advertisement + 1; i++)
        {
            if (freeRightPanelList[i] != null)
            {
                freeRightPanelList[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Raised by a SocialFilterFrame with its FilterId. Reselecting the current filter does
    /// nothing. Otherwise the new index is stored and the server is asked for that filter's free
    /// awards; the answer arrives in OnFreeAwardsAnswer and rebuilds the menu.
    /// </summary>
    private void FilterValueChange(int id, GuiControl sign)
    {
        if(currentFilterId == id)
        {
            return;
        }

        currentFilterId = id;

        if (filters != null && filters.Count > 0 && currentFilterId >= 0 && currentFilterId < filters.Count && filters[currentFilterId].Data != null)
        {
            if (networkManager != null)
            {
                networkManager.Lobby.SendFreeAwardsRequest(filters[currentFilterId].Data.ExternMod);
            }
        }
    }
    
    /// <summary>
    /// Page callback whose first argument is a JSON string. The decoded value must be a Hashtable,
    /// otherwise nothing happens. A string "result" of "error" aborts; any other or missing result
    /// sends a claim for reward id 2 under the current filter's ExternMod. For example,
    /// {"result":"ok"} sends the claim and {"result":"error"} does not.
    /// </summary>
    private void OnLikeRequest(params object[] args)
    {
        if (args.Length > 0)
        {
            // parse args

            object parsedJson = JSON.JsonDecode(args[0].ToString());
            Hashtable hashtable = parsedJson as Hashtable;
            if (hashtable == null)
            {
                return;
            }

            if (hashtable.ContainsKey("result"))
            {
                object resultValue = hashtable["result"];
                if (resultValue is string)
                {
                    string result = resultValue.ToString();
                    if(result == "error")
                    {
                        return;
                    }
                }
            }
            
            if (networkManager != null && networkManager.Lobby != null)
            {
                if (filters != null && filters.Count > 0 && currentFilterId >= 0 && currentFilterId < filters.Count && filters[currentFilterId].Data != null)
                {
                    const int SOCIAL_LIKE_REWARD_ID = 2;
                    networkManager.Lobby.SendGetFreeRewardRequest(filters[currentFilterId].Data.ExternMod, SOCIAL_LIKE_REWARD_ID);
                }
            }
        }
    }

    /// <summary>
    /// Same flow as OnLikeRequest, but claims reward id 3. It is reached through the "onGameGroup"
    /// prefix that OnEnterGroupButtonClick passes to the page.
    /// </summary>
    private void OnGameGroupRequest(params object[] args)
    {
        if (args.Length > 0)
        {
            // parse args

            object parsedJson = JSON.JsonDecode(args[0].ToString());
            Hashtable hashtable = parsedJson as Hashtable;
            if (hashtable == null)
            {
                return;
            }

            if (hashtable.ContainsKey("result"))
            {
                object resultValue = hashtable["result"];
                if (resultValue is string)
                {
                    string result = resultValue.ToString();
                    if (result == "error")
                    {
                        return;
                    }
                }
            }
            
            if (networkManager != null && networkManager.Lobby != null)
            {
                if (filters != null && filters.Count > 0 && currentFilterId >= 0 && currentFilterId < filters.Count && filters[currentFilterId].Data != null)
                {
                    const int SOCIAL_GROUP_REWARD_ID = 3;
                    networkManager.Lobby.SendGetFreeRewardRequest(filters[currentFilterId].Data.ExternMod, SOCIAL_GROUP_REWARD_ID);
                }
            }
        }
    }

    /// <summary>
    /// Same flow as OnLikeRequest, but claims reward id 4 and is registered under "onFreeEmeralds".
    /// </summary>
    private void OnFreeEmeraldsRequest(params object[] args)
    {
        if (args.Length > 0)
        {
            // parse args

            object parsedJson = JSON.JsonDecode(args[0].ToString());
            Hashtable hashtable = parsedJson as Hashtable;
            if (hashtable == null)
            {
                return;
            }

            if (hashtable.ContainsKey("result"))
            {
                object resultValue = hashtable["result"];
                if (resultValue is string)
                {
                    string result = resultValue.ToString();
                    if (result == "error")
                    {
                        return;
                    }
                }
            }

            if (networkManager != null && networkManager.Lobby != null)
            {
                if (filters != null && filters.Count > 0 && currentFilterId >= 0 && currentFilterId < filters.Count && filters[currentFilterId].Data != null)
                {
                    const int FREE_EMERALDS_ID = 4;
                    networkManager.Lobby.SendGetFreeRewardRequest(filters[currentFilterId].Data.ExternMod, FREE_EMERALDS_ID);
                }
            }
        }
    }

    /// <summary>
    /// Sizes the center panel to fit its active children laid out two per row. Rows are
    /// ceil(active/2), and the height is top plus bottom padding plus rows times the cell height
    /// plus (rows-1) times the vertical spacing. For example, 5 active, a cell height of 100,
    /// spacing of 10 and padding of 20+20 give 3 rows and a height of 40+300+20 = 360.
    /// </summary>
    public void UpdatePanelSize()
    {
        if (Panel == null || Grid == null)
            return;
        int count = Panel.Transform.childCount;
        
        // Hidden toggles are left out so they reserve no rows.
        int inActiveObj = 0;
        for(int i = 0; i < count; i++)
        {
            if(!Panel.Transform.GetChild(i).gameObject.activeSelf)
            {
                inActiveObj++;
            }
        }
        count -= inActiveObj;

        
        // Rounds the row count up; for example, 4 children give 2 rows and 5 give 3.
        if(count % 2 == 0)
        {
            count = count / 2;
        }
        else
        {
            count = count / 2 + 1;
        }
        
        // Width is left as is; only the height is recomputed.
        float sizeY = Grid.padding.top + Grid.padding.bottom;

        sizeY += Grid.cellSize.y * count + Grid.spacing.y *(count - 1);

        Panel.GetComponent<RectTransform>().sizeDelta = new Vector2(
                Panel.GetComponent<RectTransform>().sizeDelta.x,
                sizeY);
    }

    /// <summary>
    /// Switches an animator between its "Normal" and "Disabled" triggers. The opposite trigger is
    /// reset first so a still-pending one cannot fire after the new state. A null animator is
    /// ignored.
    /// </summary>
    private void SetButtonEnabled(bool value, Animator buttonAnimator)
    {
        if (buttonAnimator == null)
        {
            return;
        }

        if (value)
        {
            buttonAnimator.ResetTrigger("Disabled");
            buttonAnimator.SetTrigger("Normal");
        }
        else
        {
            buttonAnimator.ResetTrigger("Normal");
            buttonAnimator.SetTrigger("Disabled");
        }
    }

    /// <summary>
    /// Fills the bonus info with the send and receive item icons and "xN" counts. It also remembers
    /// the receive item and count so the Gifts panel can show them; these are stored even when
    /// formManager is null.
    /// </summary>
    private void OnFriendBonusResponse(int sendItemId, int sendCount, int recieveItemId, int recieveCount, int eventId)
    {
        if (formManager != null)
        {
            if (sendImage != null)
            {
                formManager.UpdateItemIcon(sendImage, sendItemId);
            }
            if (sendCountText != null)
            {
                sendCountText.text = string.Format(sendTemp, sendCount);
            }

            if (recieveImage != null)
            {
                formManager.UpdateItemIcon(recieveImage, recieveItemId);
            }
            if (recieveCountText != null)
            {
                recieveCountText.text = string.Format(recieveTemp, recieveCount);
            }
        }

        giftFromFriendsItemId = recieveItemId;
        giftFromFriendsItemCount = recieveCount;
    }

    /// <summary>
    /// Answers arriving while the form is closed are dropped. Otherwise the prize map is replaced
    /// wholesale, so a later group with a duplicate Id overwrites an earlier one. The menu is then
    /// rebuilt from the current filter's FreeButtons and the default control reselected.
    /// </summary>
    private void OnFreeAwardsAnswer(List<RewardGroup> prizeList)
    {
        if (!IsOpen)
            return;
        freeRightPanelPrizeList.Clear();
        for(int i = 0; i < prizeList.Count; i++)
        {
            int id = prizeList[i].Id;
            freeRightPanelPrizeList[id] = prizeList[i];
        }
        if (filters != null && filters.Count > 0 && currentFilterId >= 0 && currentFilterId < filters.Count && filters[currentFilterId].Data != null)
        {
            SetMenuButtons(filters[currentFilterId].Data.FreeButtons);
        }
        
       SelectDefaultGuiControl();
    }

    /// <summary>
    /// Simple timer: the first call records Time.time, and once UPDATE_FREQ seconds have passed the
    /// next call resets it to -1, so the following call starts a new period. For example, a start
    /// at 3.0 is reset on the first call at time 13.0 or later.
    /// </summary>
    private void OnUpdate(object sender, EventArgs e)
    {
        if (updateTime == -1.0f)
        {
            updateTime = Time.time;
        }
        else if (Time.time - updateTime >= UPDATE_FREQ)
        {
            updateTime = -1.0f;
        }
    }

    /// <summary>
    /// Acts only in the web player while the form is open. A filter URL is opened directly.
    /// Otherwise, if the current filter lists a Like button, the page's clientAction is called with
    /// "like", that button's UrlParams and the "onLike" prefix, so the page reports back through
    /// OnLikeRequest.
    /// </summary>
    private void OnLikeButtonGreenClick()
    {
        if (!IsOpen)
            return;
        if (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
        {
            if (FilterUrl != string.Empty)
            {
                Application.OpenURL(FilterUrl);
            }
            else
            {
                if (javaScript != null && filters != null && filters.Count > 0 && currentFilterId >= 0 && currentFilterId < filters.Count
                && filters[currentFilterId].Data != null && filters[currentFilterId].Data.FreeButtons != null
                && filters[currentFilterId].Data.FreeButtons.ContainsKey((int)FreeButtonType.Like))
                {
                    string urlParams = filters[currentFilterId].Data.FreeButtons[(int)FreeButtonType.Like].UrlParams;
                    javaScript.CallExternalFunction("clientAction", "like", urlParams, "{\"prefix\":\"onLike\"}");
                }
            }
        }
    }

    /// <summary>
    /// Same as the like click, but uses the GameGroup button's UrlParams, the "group" action and
    /// the "onGameGroup" prefix, so the page answers through OnGameGroupRequest.
    /// </summary>
    private void OnEnterGroupButtonClick()
    {
        if (!IsOpen)
            return;
        if (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
        {
            if (FilterUrl != string.Empty)
            {
                Application.OpenURL(FilterUrl);
            }
            else
            {
                if (javaScript != null && filters != null && filters.Count > 0 && currentFilterId >= 0 && currentFilterId < filters.Count
                && filters[currentFilterId].Data != null && filters[currentFilterId].Data.FreeButtons != null 
                && filters[currentFilterId].Data.FreeButtons.ContainsKey((int)FreeButtonType.GameGroup))
                {
                    string urlParams = filters[currentFilterId].Data.FreeButtons[(int)FreeButtonType.GameGroup].UrlParams;
                    javaScript.CallExternalFunction("clientAction", "group", urlParams, "{\"prefix\":\"onGameGroup\"}");
                }
            }
        }
    }

    /// <summary>
    /// While the form is open, asks the IFyberIntegration instance to display its offers.
    /// </summary>
    private void OnGetEmeraldsButtonClick()
    {
        if (!IsOpen)
            return;
        IFyberIntegration.Instance.DisplayOffer();
    }


    /// <summary>
    /// Called by the toggle listeners with the new state; only switching on acts. It shows the
    /// matching right panel and hides the others, records the type, picks the item and count for
    /// the prize frame, sets the localized title and reselects the default control.
    /// </summary>
    private void ShowInfoPanel(FreeButtonType panelType, bool show)
    {
        if (!show)
            return;

        currentPanelType = panelType;
        for (int i = 0; i < (int)FreeButtonType.Advertisement + 1; i++)
        {
            bool isPanel = (panelType == (FreeButtonType)(i));
            if (freeRightPanelList[i] != null)
            {
                freeRightPanelList[i].gameObject.SetActive(isPanel);
            }
        }


        
        // Without a prize group for this type, either because no answer has arrived yet or because
        // the answer lacked it, the prize frame keeps its previous content.
        if (prizeFrame != null && freeRightPanelPrizeList.ContainsKey((int)panelType))
        {
            RewardGroup reward = freeRightPanelPrizeList[(int)panelType];
            if (reward.RewardList != null)
            {
                int itemId = -1;
                int itemCount = 0;
                // Gifts use the remembered friend-bonus item, Friends use the fixed gold id with
                // the bonus gold, and FreeEmeralds use the fixed emerald id. Other types show the
                // first reward, preferring IconId unless it is -1; for example, IconId -1 with
                // ItemId 50 shows 50, and IconId 7 shows 7.
                if (panelType == FreeButtonType.Gifts)
                {
                    itemId = giftFromFriendsItemId;
                    itemCount = giftFromFriendsItemCount;
                }
                else if (panelType == FreeButtonType.Friends)
                {
                    itemId = GOLD_ITEM_ID;
                    itemCount = formManager.SocialFriendBonusGold;
                }
                else if (panelType == FreeButtonType.FreeEmeralds)
                {
                    itemId = EMERALD_ID;
                    itemCount = reward.RewardList[0].Count;
                }
                else
                {
                    if (reward.RewardList.Count > 0)
                    {
                        itemId = (reward.RewardList[0].IconId == -1)
                                ? reward.RewardList[0].ItemId
                                : reward.RewardList[0].IconId;
                        itemCount = reward.RewardList[0].Count;
                    }
                    
                    // Advertisement also mirrors the chosen item on the watch button's icon.
                    if (panelType == FreeButtonType.Advertisement)
                    {
                        formManager.UpdateItemIcon(watchRewardImage, itemId);
                    }
                }
                
                prizeFrame.SetData(itemId, itemCount);
            }
        }

        switch (panelType)
        {
            case FreeButtonType.Friends:
                if (awardTitleText != null)
                {
                    // The Friends title is a format string that receives
                    // formManager.SocialFriendBonusRank.
                    string tmp = localizationManager.Translate("lobby_award_corporal_friend");
                    awardTitleText.text = string.Format(tmp, formManager.SocialFriendBonusRank);
                }
                break;
            case FreeButtonType.Gifts:
                if (awardTitleText != null)
                {
                    awardTitleText.text = localizationManager.Translate("lobby_award_friend_gift"); ;
                }
                break;
            case FreeButtonType.Like:
            case FreeButtonType.GameGroup:
            case FreeButtonType.FreeEmeralds:
            case FreeButtonType.Advertisement:
                if (awardTitleText != null)
                {
                    awardTitleText.text = localizationManager.Translate("lobby_award");
                }
                break;
            default:
                break;
        }
        
        

        SelectDefaultGuiControl();
    }

    /// <summary>
    /// Rebuilds the menu from the current filter's FreeButtons after each awards answer. An empty
    /// map shows every toggle, switches on Friends only and opens its panel. Otherwise each listed
    /// type is shown only if it is enabled and its prize is not yet taken, and the first visible
    /// type is switched on and opened. The grid is then resized to match.
    /// </summary>
    private void SetMenuButtons(Dictionary<int, FreeButtonInfo> buttonList)
    {
        // when button menu info is absent - show all buttons and select the friends one
        if (buttonList.Count == 0)
        {
            foreach (int i in freeToggleList.Keys)
            {
                freeToggleList[i].gameObject.SetActive(true);
                freeToggleList[i].isOn = (i == (int)FreeButtonType.Friends);
            }
            ShowInfoPanel(FreeButtonType.Friends, true);
            return;
        }
        bool isFirstVisibleShow = false;
        foreach (int i in buttonList.Keys)
        {
            // Every key in buttonList needs a prize group from the same answer, because the prize
            // map is indexed without a check.
            bool isActive = buttonList[i].Enable && !freeRightPanelPrizeList[i].Taken;
            if (freeToggleList.ContainsKey(i))
            {
                freeToggleList[i].gameObject.SetActive(isActive);
                freeToggleList[i].isOn = false;
            }
            
            // Until a visible type is found, each type is switched on in turn. Setting isOn raises
            // onValueChanged, which calls ShowInfoPanel whenever the value changes, and the
            // explicit call then opens the first visible type.
            if (!isFirstVisibleShow)
            {
                freeToggleList[i].isOn = true;
                isFirstVisibleShow = isActive;
                if(isFirstVisibleShow)
                    ShowInfoPanel((FreeButtonType)i, true);
            }
        }
        UpdatePanelSize();
    }

    #region Form_Events
    /// <summary>
    /// The first call creates one filter frame per config entry under the top panel and marks the
    /// first enabled entry as current; later calls only re-enable the existing frames. It then
    /// requests the friend bonus, writes the invite label, shows the base form and requests the
    /// awards for the current filter. If no filter is enabled, currentFilterId stays -1 and no
    /// awards request is sent.
    /// </summary>
    public override void Show()
    {
        if (filters.Count == 0)
        {
            if (config != null)
            {
                SocialFilterInfo[] filtersData = config.Settings.GetSocialFilterInfos();
                if (filtersData.Length > 0)
                {
                    bool isFirst = false;
                    for (int i = 0; i < filtersData.Length; i++)
                    {
                        SocialFilterFrame sf = new SocialFilterFrame(formManager, localizationManager);
                        sf.SetItemFrame(this.PanelTop.Transform);
                        
                        sf.Data = filtersData[i];
                        sf.FilterId = i;
                        sf.ToggleGroup = this.ToggleGroupTop;
                        // Only the first enabled filter starts switched on. For example, Enable
                        // flags [false, true, true] make index 1 both on and current.
                        sf.Toggle.isOn = filtersData[i].Enable && !isFirst;
                        sf.ValueChange += new SocialFilterFrame.ValueChangeHandler(this.FilterValueChange);
                        if (!isFirst)
                        {
                            isFirst = filtersData[i].Enable;
                            if (isFirst)
                            {
                                currentFilterId = i;
                            }
                        }
                        sf.Enable();
                        filters.Add(sf);
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < filters.Count; i++)
            {
                filters[i].Enable();
            }
        }
        if (networkManager != null)
        {
            networkManager.Lobby.SendFriendBonusRequest();
        }

        if (inviteFriendText != null && localizationManager != null)
        {
            // Rich text: the localized label followed by "+N" bonus gold in a smaller, colored
            // span.
            inviteFriendText.text = string.Format("{0} <size=75><color=#ffad00ff>+{1}</color></size>", localizationManager.Translate("lobby_friend_bonus_invite_friends"), formManager.SocialFriendBonusGold);
        }
        // The awards request follows base.Show because OnFreeAwardsAnswer drops answers while
        // IsOpen is false.
        base.Show();
        if (filters.Count > 0 && currentFilterId >= 0 && currentFilterId < filters.Count && filters[currentFilterId].Data != null)
        {
            if (networkManager != null)
            {
                networkManager.Lobby.SendFreeAwardsRequest(filters[currentFilterId].Data.ExternMod);
            }
        }
    }
    /// <summary>
    /// Disables the filter frames and resets the timer; the frames are kept for the next Show.
    /// </summary>
    public override void Hide()
    {
        for (int i = 0; i < filters.Count; i++)
        {
            filters[i].Disable();
        }
        updateTime = -1f;

        base.Hide();
    }
    /// <summary>
    /// Undoes InitControls: it unregisters the page callbacks and network handlers, removes the
    /// toggle listeners, clears the dictionaries, disposes the prize frame and drops control
    /// references before base.Dispose.
    /// </summary>
    public override void Dispose()
    {
        if (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
        {
            if (javaScript != null)
            {
                javaScript.UnRegisterCallback("onLike");
                javaScript.UnRegisterCallback("onGameGroup");
                javaScript.UnRegisterCallback("onFreeEmeralds");
            }
        }

        if (networkManager != null)
        {
            networkManager.Lobby.OnFriendBonus -= OnFriendBonusResponse;            
            networkManager.Lobby.OnFreeAwardsAnswer -= OnFreeAwardsAnswer;
        }

        if (freeToggleList != null)
        {

            // RemoveAllListeners removes every runtime-added listener on each toggle, including
            // the ShowInfoPanel lambdas.
            foreach (int i in freeToggleList.Keys)
            {
                if (freeToggleList[i] != null)
                {
                    freeToggleList[i].onValueChanged.RemoveAllListeners();
                }
            }
            freeToggleList.Clear();
            
        }

        if (freeToggleList != null)
        {
            freeToggleAnimatorList.Clear();
        }

        if (freeRightPanelList != null)
        {            
            freeRightPanelList.Clear();            
        }


        if (freeRightPanelPrizeList != null)
        {
            freeRightPanelPrizeList.Clear();
        }

        if (prizeFrame != null)
        {
            prizeFrame.Dispose();
        }

        BonusPanel = null;

        SendGiftButton = null;
        InviteFriendsButton = null;
        LikeButtonGreen = null;
        EnterGroupButton = null;
        GetEmeraldsButton = null;


        awardTitleText = null;

        Panel = null;
        Grid = null;
        ToggleGroup = null;

        PanelTop = null;
        GridTop = null;
        ToggleGroupTop = null;


        sendCountText = null;
        recieveCountText = null;
        sendImage = null;
        recieveImage = null;

        base.Dispose();
    }
    #endregion
}
