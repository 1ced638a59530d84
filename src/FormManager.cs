#if !UNITY_WEBGL && !UNITY_STANDALONE
#endif
using Assets.Scripts.CommonServerData.Entries;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

internal class FormManager : IGameManager
{
    private const string AuthGuiName = "GuiAuth";
    private const string TutorialGuiName = "GuiTutorial";

    private LoadingType loadingType;

    private IResourceManager resourceManager;
    private IPathBuilder pathBuilder;

    protected UserInputManager inputManager;
    protected AppConfig config;
    protected EntityManager entityManager;
    protected NetworkManager networkManager;
    private FxManager fxManager;
    private LocalizationManager localizationManager;
    private ExternalInterface externalInterface;
    private GameAnalytics gameAnalytics;
    private PlayerPersistentData playerData;
    private NicknameVerificator nicknameVerificator;
    private PreloadManager preloadManager;
    private CursorManager cursorManager;
    private LoadingScreenControl loadingScreen;
    private ClientTransportManager transport;
    private IAchievementNotifier achievementNotifier;
    private IFyberIntegration fyber;
    private YandexMetrica metrica;
    private IInAppPurchaseManager inAppPurchase;
    private IRateAppManager rateApp;
    protected AudioSource musicSource;
    protected AudioSource soundSource;
    protected SoundSourceController soundSourceController;
    public LevelManager levelManager = null;
    public TutorialManager tutorialManager = null;

    #region Private Fields
    private Dictionary<FormType, GuiForm> forms = new Dictionary<FormType, GuiForm>();
    public FormStack openedForms = new FormStack();

    private Dictionary<GuiSceneType, List<CreateFormHandler>> factory = null;

    private bool isLobbyFormShown = false;

    public bool IsKeyConfigEditing = false;
    public bool IsShowBonus = false;
    public bool IsShowTournamentInfo = false;
    public bool IsShowNewPlayerReward = false;

    private Profiler profiler;

    private bool isFullScreen = false;

    private int premiumDiscount;
    private float premiumSeconds;

    private bool needGoInstanceRightAway = false;
    private bool isSkipGroupSearch;
    private bool showSalePrices = false;

    private Dictionary<int, Sprite> ItemIcons = new Dictionary<int, Sprite>();

    private Dictionary<int, Sprite> RankIcons = new Dictionary<int, Sprite>();

    private Dictionary<int, Sprite> SmallRankIcons = new Dictionary<int, Sprite>();

    private Dictionary<int, Sprite> AchievementIcons = new Dictionary<int, Sprite>();

    private Dictionary<int, Dictionary<int, Sprite>> WeaponUpgradeIcons = new Dictionary<int, Dictionary<int, Sprite>>();

    private Dictionary<int, Sprite> PersonIcons = new Dictionary<int, Sprite>();

    private Dictionary<int, Sprite> SocialIcons = new Dictionary<int, Sprite>();

    private Dictionary<int, Sprite> DailyIcons = new Dictionary<int, Sprite>();

    private Dictionary<int, Sprite> PersonLocationIcons = new Dictionary<int, Sprite>();

    private Dictionary<int, RankInfo> Ranks = new Dictionary<int, RankInfo>();

    private Dictionary<string, SceneDesc> scenes = new Dictionary<string, SceneDesc>();

    private Dictionary<GuiSceneType, Dictionary<string, GameObject>> frames = new Dictionary<GuiSceneType, Dictionary<string, GameObject>>();

    private Dictionary<string, Material> ItemsAlphaChannel = new Dictionary<string, Material>();

    private Dictionary<string, Material> AchieveRankAlphaChannel = new Dictionary<string, Material>();

    private bool needShowTutorial = false;

    public DailyBonuses TopRatingGifts;
    private int friendBonusGold;
    private int friendBonusRankId = -1;
    private RewardGroup rewardGroup;

    private float lastTimeUpdate;
    private int percentFake;
    private int oldPercent;
    private float percentIncrementTime = 3.0f;
    private bool loadingImageVisible = true;
    private bool isLoading = true;

    private bool showPremExMsg;
    private bool fromLocation;
    private bool isChatActive;
    private bool forceFullScreen;
    private bool isShowTournamentMessage;
    private bool isSpecialOfferActive;
    private bool isSpecialItemOfferActive;

    private float specialOfferTimerFinish = -1.0f;
    private float specialItemOfferTimerFinish = -1.0f;

    private Resolution prev = default(Resolution);

    public List<int> groupMembersIds = new List<int>();
    public List<int> DorrenixFriendIds = new List<int>();

    private int rewardXp = -1;
    private int rewardGold = -1;
    private int rewardGem = -1;

    private int shopFilterFromLocation = -1;
    private int gameSessionCounter = -1;
    private int itemEmeraldPrice = -1;
    private int itemGoldPrice = -1;

    #endregion ~Private Fields

    #region SceneDesc
    private enum SceneState
    {
        WaitLoading = 0,
        Loading = 1,
        Ready = 2,
        Failed = 3
    }

    private class SceneDesc
    {
        public GuiSceneType Type { get; set; }
        public SceneState State { get; set; }
        public GameObject Root { get; set; }

        public SceneDesc()
        {
        }
    }
    #endregion ~SceneDesc

    public FormManager(
        IResourceManager resourceManager,
        UserInputManager inputManager,
        IPathBuilder pathBuilder,
        ILogger logger,
        AppConfig config,
        EntityManager entityManager,
        NetworkManager networkManager,
        AmmoManager bulletManager,
        FxManager fxManager,
        LocalizationManager localizationManager,
        Profiler profiler,
        ExternalInterface externalInterface,
        GameAnalytics gameAnalytics,
        PlayerPersistentData playerData,
        NicknameVerificator nicknameVerificator,
        PreloadManager preloadManager,
        LoadingScreenControl loadingScreen,
        ClientTransportManager transport,
        IAchievementNotifier achievementNotifier,
        IFyberIntegration fyber,
        YandexMetrica metrica,
        AndroidPayWebRequest webRequest,
        SocialNetworkManager socialManager,
        IRateAppManager rateApp)
        : base(logger)
    {
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.inputManager = inputManager;
        this.config = config;
        this.entityManager = entityManager;
        this.networkManager = networkManager;
        this.fxManager = fxManager;
        this.localizationManager = localizationManager;
        this.profiler = profiler;
        this.externalInterface = externalInterface;
        this.gameAnalytics = gameAnalytics;
        this.playerData = playerData;
        this.nicknameVerificator = nicknameVerificator;
        this.preloadManager = preloadManager;
        this.loadingScreen = loadingScreen;
        this.transport = transport;
        this.achievementNotifier = achievementNotifier;
        this.fyber = fyber;
        this.metrica = metrica;

        inAppPurchase = new AndroidInAppPurchaseManager(this, networkManager, transport, webRequest);
        IInAppPurchaseManager.SetInstance(inAppPurchase);

        this.rateApp = rateApp;

        loadingScreen.OnShowLoadingScreen += onShowLoadingScreen;
        loadingScreen.OnHideLoadingScreen += onHideLoadingScreen;


    }

    #region FormManager Field
    private static FormManager instance;

    public bool SignsUpdated { get; set; }

    private List<string> resources = new List<string>();                                    ///< Пакеты ресурсов, которые надо выгружать при перезагрузке уровнях
    private string currentSceneName = string.Empty;

    private string inviteParam = string.Empty;
    private string publicParam = string.Empty;
    private string notifyParam = string.Empty;

    private bool isLocalizatorReiniting = true;
    /// <summary>
    /// При первом инициализации локализации пересоздаем окошки. В дальнейшем надо обновлять лейблы
    /// </summary>
    private bool isLocalizatorIniting = true;
    private static GameObject Canvas = null;

    public bool IsShowTomorrowBonus = true;
    private bool needAnimateFullScreen = true;

    private int goldCount = -1;
    private int gemCount = -1;

    // properties

    public static FormManager Instance
    {
        get
        {
            return instance;
        }
    }

    public static void SetInstance(FormManager theInstance)
    {
        instance = theInstance;
    }
    #endregion ~FormManager Field

    #region FormManager Delegate
    protected delegate GuiForm CreateFormHandler();
    public delegate void FullScreenHandler(bool isFS);
    public delegate void MessageBoxAcceptHandler();
    public delegate void MessageBoxDeclineHandler();
    public delegate void MoneyChangeHandler(int gold, int gem);
    public delegate void RankReceivedHandler();

    public event FullScreenHandler OnFullScreen;
    public event MoneyChangeHandler OnChangeMoney;
    private event MessageBoxAcceptHandler OnAccept;
    private event MessageBoxDeclineHandler OnDecline;
    #endregion ~FormManager Delegate

    #region FormManager Method
    private void onHideLoadingScreen(object sender, EventArgs e)
    {
        if (inputManager != null)
        {
            inputManager.OnShowLoadScreen(false);
        }
    }

    private void onShowLoadingScreen(object sender, EventArgs e)
    {
        if (inputManager != null)
        {
            inputManager.OnShowLoadScreen(true);
        }
    }

    /// <summary>
    /// Аттачим фабрики формам. Фабрика формы создает одну конкретную форму
    /// </summary>
    protected virtual void CreateFactory()
    {
        factory = new Dictionary<GuiSceneType, List<CreateFormHandler>>
                  {
                      {
                          GuiSceneType.Location, new List<CreateFormHandler>()
                                                 {
                                                    () =>{
                                                        return new LocationForm(this, inputManager, config, networkManager, entityManager, playerData, gameAnalytics, nicknameVerificator, tutorialManager, achievementNotifier, metrica);
                                                    },
                                                    () =>{
                                                        return new TopForm(this, networkManager, inputManager, config, needAnimateFullScreen, playerData);
                                                    },
                                                    () =>{
                                                        return new LocationSettingsControlsForm(this, config, networkManager, entityManager, playerData);
                                                    },
                                                    () =>{
                                                        return new LocationSettingsSoundForm(this, config, networkManager, playerData, entityManager);
                                                    },
                                                    () =>{
                                                        return new PauseForm(this, inputManager, networkManager, entityManager, playerData);
                                                    },
                                                    () =>{
                                                        return new LocationRatingForm(this, networkManager, inputManager, playerData);
                                                    },
                                                    () =>{
                                                        return new LocationRankForm(this, networkManager, playerData);
                                                    },
                                                    () =>{
                                                        return new RespawnForm(this, networkManager, entityManager, playerData, config, gameAnalytics);
                                                    },
                                                    () =>{
                                                        return new LocationSettingsKeyConfigForm(this, config, networkManager, entityManager, playerData);
                                                    },
                                                    () =>{
                                                        return new MessageBoxForm(this, networkManager, entityManager, playerData, config);
                                                    },
                                                    () =>{
                                                        return new NotEnoughForm(this, Logger, networkManager, entityManager, playerData, config);
                                                    },
                                                    () =>{
                                                        return new LocationRatingTutorialForm(this, entityManager, networkManager, config, playerData, transport);
                                                    },
                                                    () =>{
                                                        return new LocationDailyQuestForm(this, entityManager, networkManager, config, profiler, gameAnalytics, playerData);
                                                    },
                                                    () =>{
                                                        return new LocationCurrencyShopForm(this, entityManager, networkManager, config, playerData, gameAnalytics, inAppPurchase);
                                                    },
                                                    () =>{
                                                        return new LocationPaymentConfirmForm(this, networkManager, entityManager, playerData, inAppPurchase);
                                                    }
                                                 }
                      },
                      {
                          GuiSceneType.Lobby, new List<CreateFormHandler>()
                                              {
                                                    () =>{
                                                        return new LobbyMenuForm(this, entityManager, networkManager, config, profiler, playerData);
                                                    },
                                                    () =>{
                                                        return new CreatePersonForm(this, entityManager, networkManager, config, inputManager, profiler, gameAnalytics, playerData, nicknameVerificator, null);
                                                    },
                                                    () =>{
                                                        return new TopForm(this, networkManager, inputManager, config, needAnimateFullScreen, playerData);
                                                    },
                                                    () =>{
                                                        return new LobbySettingsForm(this, entityManager, playerData, config);
                                                    },
                                                    () =>{
                                                        return new LobbySettingsControlsForm(this, config, networkManager, entityManager, playerData);
                                                    },
                                                    () =>{
                                                        return new LobbySettingsLanguageForm(this, entityManager, config, playerData);
                                                    },
                                                    () =>{
                                                        return new LobbySettingsSoundForm(this, config, networkManager, playerData, entityManager);
                                                    },
                                                    () =>{
                                                        return new LobbySettingsNameForm(this, entityManager, networkManager, config, inputManager, profiler, playerData, nicknameVerificator);
                                                    },
                                                    () =>{
                                                        return new SelectGameModeForm(this, entityManager, networkManager, config, profiler, gameAnalytics, playerData);
                                                    },
                                                    () =>{
                                                        return new TeamModeGameForm(this, playerData, networkManager, config, entityManager);
                                                    },
                                                    () =>{
                                                        return new DeathMatchGameForm(this, playerData, networkManager, config, entityManager);
                                                    },
                                                    () =>{
                                                        return new DuelGameForm(this, playerData, networkManager, config, entityManager);
                                                    },
                                                    () =>{
                                                        return new SurvivalGameForm(this, playerData, networkManager, config, entityManager);
                                                    },
                                                    () =>{
                                                        return new TournamentGameForm(this, playerData, networkManager, config, entityManager);
                                                    },
                                                    () =>{
                                                        return new ShareWithFriendsForm(this, entityManager, networkManager, config, externalInterface, Logger, playerData);
                                                    },
                                                    () =>{
                                                        return new LobbyRatingForm(this, entityManager, networkManager, config, profiler, Logger, playerData);
                                                    },
                                                    () =>{
                                                        return new LobbyAchievementsForm(this, entityManager, playerData, config, profiler, networkManager);
                                                    },
                                                    () =>{
                                                        return new LobbyRankForm(this, entityManager, playerData, config, profiler, networkManager);
                                                    },
                                                    () =>{
                                                        return new LobbyDailyRewardForm(this, entityManager, networkManager, playerData);
                                                    },
                                                    () =>{
                                                        return new LobbyShopForm(this, entityManager, networkManager, playerData, Logger, config, profiler);
                                                    },
                                                    () =>{
                                                        return new LobbyRewardForm(this, networkManager, entityManager, playerData);
                                                    },
                                                    () =>{
                                                        return new LobbySettingsKeyConfigForm(this, config, networkManager, entityManager, playerData);
                                                    },
                                                    () =>{
                                                        return new LobbyFriendsForm(this, entityManager, config, externalInterface, Logger, networkManager, playerData);
                                                    },
                                                    () =>{
                                                        return new LobbyGroupSearchForm(this, entityManager, config, externalInterface, Logger, playerData, networkManager);
                                                    },
                                                    () =>{
                                                        return new TournamentForm(this, Logger, networkManager, entityManager, playerData, config);
                                                    },
                                                    () =>{
                                                        return new MessageBoxForm(this, networkManager, entityManager, playerData, config);
                                                    },
                                                    () =>{
                                                        return new NotEnoughForm(this, Logger, networkManager, entityManager, playerData, config);
                                                    },
                                                    () =>
                                                    {
                                                        return new MinigameForm(this, Logger, networkManager, entityManager, config, profiler, playerData);
                                                    },
                                                    () =>{
                                                        return new LobbyTournamentForm(this, entityManager, playerData, config, profiler, networkManager);
                                                    },
                                                    () =>{
                                                        return new DontForgetForm(this, networkManager, entityManager, playerData, config, localizationManager);
                                                    },
                                                    () =>{
                                                        return new LobbyCurrencyShopForm(this, entityManager, networkManager, config, playerData, gameAnalytics, inAppPurchase);
                                                    },
                                                    () =>{
                                                        return new LobbyGuildRatingForm(this, entityManager, networkManager, config, profiler, Logger, playerData);
                                                    },
                                                    () =>{
                                                        return new CreateGuildForm(this, entityManager, networkManager, config, inputManager, profiler, gameAnalytics, playerData, nicknameVerificator);
                                                    },
                                                    () =>{
                                                        return new LobbyGuildForm(this, entityManager, networkManager, config, playerData, externalInterface);
                                                    },
                                                    () =>{
                                                        return new LobbyGuildOptionsForm(this, entityManager, networkManager, config, playerData, externalInterface);
                                                    },
                                                    () =>{
                                                        return new DailyQuestForm(this, entityManager, networkManager, config, profiler, gameAnalytics, playerData);
                                                    },
                                                    () =>{
                                                        return new SpecialOfferFofm(this, networkManager, entityManager, playerData);
                                                    },
                                                    () =>{
                                                        return new SpecialItemOfferForm(this, networkManager, entityManager, playerData);
                                                    },
                                                    () =>{
                                                        return new PaymentConfirmForm(this, networkManager, entityManager, playerData, inAppPurchase);
                                                    },
                                                    () =>{
                                                        return new LobbySurvivalForm(this, entityManager, config, Logger, playerData, networkManager);
                                                    },
                                                    () =>{
                                                        return new FreeAwardForm(this, entityManager, networkManager, config, externalInterface, Logger, playerData, fyber, transport);
                                                    },
                                                    () =>{
                                                        return new LobbyGuildTreasureForm(this, entityManager, networkManager, config, playerData);
                                                    },
                                                    () =>{
                                                        return new LobbyGuildWarForm(this, entityManager, networkManager, config, playerData);
                                                    },
                                                    () =>{
                                                        return new GuildWarsGameForm(this, playerData, networkManager, config, entityManager);
                                                    },
                                                    () =>{
                                                        return new LobbyStartGameShopForm(this, networkManager, entityManager, playerData, config, externalInterface);
                                                    },
                                                    () =>{
                                                        return new LoginForm(this, networkManager, entityManager, playerData, loadingScreen);
                                                    },
                                                    () =>{
                                                        return new RateAppForm(this, networkManager, entityManager, playerData, loadingScreen, rateApp);
                                                    },
                                                    () =>{
                                                        return new LobbyWatchVideoForm(this, playerData, networkManager, config, entityManager);
                                                    }
                                              }
                      },
                      {
                          GuiSceneType.Start, new List<CreateFormHandler>()
                                              {
                                                    () =>{
                                                        return new CreatePersonForm(this, entityManager, networkManager, config, inputManager, profiler, gameAnalytics, playerData, nicknameVerificator, preloadManager);
                                                    },
                                                    () =>{
                                                        return new TopForm(this, networkManager, inputManager, config, needAnimateFullScreen, playerData);
                                                    },
                                                    () =>{
                                                        return new SelectGameModeForm(this, entityManager, networkManager, config, profiler, gameAnalytics, playerData);
                                                    },
                                                    () =>{
                                                        return new TeamModeGameForm(this, playerData, networkManager, config, entityManager);
                                                    },
                                                    () =>{
                                                        return new DeathMatchGameForm(this, playerData, networkManager, config, entityManager);
                                                    },
                                                    () =>{
                                                        return new DuelGameForm(this, playerData, networkManager, config, entityManager);
                                                    },
                                                    () =>{
                                                        return new TournamentGameForm(this, playerData, networkManager, config, entityManager);
                                                    },
                                                    () =>{
                                                        return new SurvivalGameForm(this, playerData, networkManager, config, entityManager);
                                                    },
                                                    () =>{
                                                        return new GuildWarsGameForm(this, playerData, networkManager, config, entityManager);
                                                    },
                                                    () =>{
                                                        return new LobbyGroupSearchForm(this, entityManager, config, externalInterface, Logger, playerData, networkManager);
                                                    },
                                                    () =>{
                                                        return new TournamentForm(this, Logger, networkManager, entityManager, playerData, config);
                                                    },
                                                    () =>{
                                                        return new MessageBoxForm(this, networkManager, entityManager, playerData, config);
                                                    },
                                                    () =>{
                                                        return new LoginForm(this, networkManager, entityManager, playerData, loadingScreen);
                                                    }
                                              }
                      },
                      {
                          GuiSceneType.Tutorial, new List<CreateFormHandler>()
                                              {
                                                    () =>{
                                                        return new TutorialForm(this, networkManager, inputManager, entityManager, config, profiler, gameAnalytics, playerData, cursorManager, tutorialManager);
                                                    }
                                              }
                      }
                  };
    }

    private void SetupGlobalParams()
    {
        if (Screen.dpi > 0f)
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.pixelDragThreshold = (int)(Screen.dpi / 3.5f);
            }
        }
        else if (EventSystem.current != null)
        {
            EventSystem.current.pixelDragThreshold = Screen.height / 22;
        }
    }

    public override void Start()
    {
        CreateFactory();
        SetupGlobalParams();

        if (networkManager != null)
        {
            SubscribeLobbyEvents();
        }

        if (externalInterface != null)
        {
            externalInterface.RegisterCallback("doAction", DoActionRequest);
        }

        if (inAppPurchase != null)
        {
            inAppPurchase.Start();
        }
    }

    private void SubscribeLobbyEvents()
    {
        LobbyRpcListener lobby = networkManager.Lobby;
        if (lobby != null)
        {
            lobby.OnGroupInfo += OnGroupInfoRecieved;
            lobby.OnLobbyInfo += OnLobbyInfoRecieved;
            lobby.OnEnabledGameTypesResponse += OnEnabledGameTypesResponse;
            lobby.MoneyChange += ChangeMoneyRecieved;
            lobby.OnRankList += OnRankListRecieved;
            lobby.OnLoginParams += OnLoginParams;
            lobby.OnWeaponInfo += OnWeaponInfoReceived;
            lobby.OnPremiumTimeChanged += OnPremiumTimeChanged;
            lobby.PartnerEventCompleted += PartnerEventCompletedReceived;
            lobby.DailyQuestInfoReceived += OnDailyQuestInfoReceived;
            lobby.OnPong += HandleOnPong;
            lobby.OnGetSettings += OnSettings;
            lobby.OnFriendGroupInviteSuccess += OnFriendGroupInviteSuccess;
            lobby.OnTopRatingGiftsRecieved += OnTopRatingGiftsRecieved;
            lobby.OnDorrenixFriendsListRecieved += DorrenixFriendsListRecieved;
            lobby.OnSpecialOfferResponse += OnSpecialOfferResponse;
            lobby.OnSpecialItemOfferResponse += OnSpecialItemOfferResponse;
            lobby.OnGuildInviteAccepted += OnGuildInviteAccepted;
            lobby.OnShowConfirmResponse += ShowConfirmationForm;
            lobby.OnUpdateLobbyRatingReceived += OnUpdateLobbyRatingReceived;
            lobby.OnFreeAwardsAnswer += OnFreeAwardsAnswer;
            lobby.OnShowVideoFormResponse += OnShowVideoFormResponse;
        }
    }

    private void UnsubscribeLobbyEvents()
    {
        LobbyRpcListener lobby = networkManager.Lobby;
        if (lobby != null)
        {
            lobby.OnGroupInfo -= OnGroupInfoRecieved;
            lobby.OnLobbyInfo -= OnLobbyInfoRecieved;
            lobby.OnEnabledGameTypesResponse -= OnEnabledGameTypesResponse;
            lobby.MoneyChange -= ChangeMoneyRecieved;
            lobby.OnRankList -= OnRankListRecieved;
            lobby.OnLoginParams -= OnLoginParams;
            lobby.OnWeaponInfo -= OnWeaponInfoReceived;
            lobby.OnPremiumTimeChanged -= OnPremiumTimeChanged;
            lobby.PartnerEventCompleted -= PartnerEventCompletedReceived;
            lobby.DailyQuestInfoReceived -= OnDailyQuestInfoReceived;
            lobby.OnPong -= HandleOnPong;
            lobby.OnGetSettings -= OnSettings;
            lobby.OnFriendGroupInviteSuccess -= OnFriendGroupInviteSuccess;
            lobby.OnTopRatingGiftsRecieved -= OnTopRatingGiftsRecieved;
            lobby.OnDorrenixFriendsListRecieved -= DorrenixFriendsListRecieved;
            lobby.OnSpecialOfferResponse -= OnSpecialOfferResponse;
            lobby.OnSpecialItemOfferResponse -= OnSpecialItemOfferResponse;
            lobby.OnGuildInviteAccepted -= OnGuildInviteAccepted;
            lobby.OnShowConfirmResponse -= ShowConfirmationForm;
            lobby.OnUpdateLobbyRatingReceived -= OnUpdateLobbyRatingReceived;
            lobby.OnFreeAwardsAnswer -= OnFreeAwardsAnswer;
            lobby.OnShowVideoFormResponse -= OnShowVideoFormResponse;
        }
    }

    private void SubscribeLocationEvents()
    {
        ClientRpcListener client = networkManager.Client;
        if (client != null)
        {
            client.MoneyChange += ChangeMoneyRecieved;
            client.PartnerEventCompleted += PartnerEventCompletedReceived;
            client.DailyQuestInfoReceived += OnDailyQuestInfoReceived;
            client.OnPong += HandleOnPong;
            client.OnShowConfirmResponse += ShowConfirmationForm;
        }
    }

    private void UnsubscribeLocationEvents()
    {
        ClientRpcListener client = networkManager.Client;
        if (client != null)
        {
            client.MoneyChange -= ChangeMoneyRecieved;
            client.PartnerEventCompleted -= PartnerEventCompletedReceived;
            client.DailyQuestInfoReceived -= OnDailyQuestInfoReceived;
            client.OnPong -= HandleOnPong;
            client.OnShowConfirmResponse -= ShowConfirmationForm;
        }
    }
    #endregion ~Method

    //-----------------------------------------------------------------------------------------------
    // public:
    //-----------------------------------------------------------------------------------------------

    public bool IsSpecialOfferActive
    {
        get { return isSpecialOfferActive; }
    }
    public bool IsSpecialItemOfferActive
    {
        get { return isSpecialItemOfferActive; }
    }

    public float SpecialOfferTimer
    {
        get
        {
            if (Time.time >= specialOfferTimerFinish)
            {
                return -1.0f;
            }

            return specialOfferTimerFinish - Time.time;
        }
    }
    public float SpecialItemOfferTimer
    {
        get
        {
            if (Time.time >= specialItemOfferTimerFinish)
            {
                return -1.0f;
            }

            return specialItemOfferTimerFinish - Time.time;
        }
    }

    public bool IsLoadingImageVisible
    {
        get { return loadingImageVisible; }
    }

    public string SocialFriendBonusRank
    {
        get
        {
            if (localizationManager != null)
                return localizationManager.MessageTemplatesStorage.getRankTitle((uint)friendBonusRankId);

            return string.Empty;
        }
    }

    public int SocialFriendBonusGold { get { return friendBonusGold; } }

    public Hashtable PersonDorrenixInfo
    {
        get
        {
            if (playerData == null)
                return null;

            Hashtable dorrenixParam = new Hashtable();

            dorrenixParam["loginId"] = playerData.LoginId;
            dorrenixParam["externName"] = playerData.LoginInfo.Name;
            dorrenixParam["loginLevel"] = playerData.LoginInfo.persons[(PersonType)playerData.LoginInfo.SelectedPersonType].SkillId;
            dorrenixParam["personType"] = playerData.LoginInfo.SelectedPersonType;
            dorrenixParam["isDorrenix"] = true;
            dorrenixParam["externMod"] = "getthegun";

            return dorrenixParam;
        }
    }

    public GameType GameType { get; private set; }
    public bool FromLocation
    {
        get { return fromLocation; }
    }

    public int MaxGroupPersons
    {
        get { return this.GameType == GameType.DuelMode ? 2 : 3; }
    }

    public int Gold
    {
        get { return goldCount; }
    }

    public int Gem
    {
        get { return gemCount; }
    }
    /// <summary>
    /// Полноэкранный/оконный режим. Применяется в orion_v2
    /// </summary>
    /// <param name="full">True - Включить полноэкранный режим. False - Включить оконный режим</param>    
    public void SwitchFullscreen(bool full)
    {
        if (full) { FullScreenOn(); }
        else
        {
            FullScreenOff();
        }

        if (Screen.currentResolution.width != Screen.width || Screen.currentResolution.height != Screen.height)
        {
            forceFullScreen = false;
        }
    }

    /// <summary>
    /// Полноэкранный/оконный режим. Применяется в orion_webgl
    /// </summary>
    public void SwitchFullscreen()
    {
        needAnimateFullScreen = false;

        if (Screen.fullScreen)
        {
            FullScreenOff();
        }
        else if (isFullScreen && Screen.fullScreen)
        {
            FullScreenOff();
        }
        else
        {
            FullScreenOn();
        }

        if (OnFullScreen != null)
        {
            OnFullScreen(isFullScreen);
        }
    }

    public void WebplayerSwitchToWindowed()
    {
    }

    #region ~Server Methods
    /// <summary>
    /// Вызываем баннер на клиенте
    /// </summary>
    /// <param name="popupImage">Картинка</param>
    /// <param name="text">Текст баннера</param>
    /// <param name="show">Показать</param>
    /// <param name="popupLink">Сссылка</param>
    /// <param name="close">Закрыть</param>
    /// <param name="title">Заголовок</param>
    /// <param name="date">Дата доступности в формате "до 15.02"</param>
    public void CallPopup(string popupImage, string text, string show, string popupLink, string close, string title, string date)
    {
        string showStr = string.Empty;
        string closeStr = string.Empty;
        string textStr = string.Empty;
        string titleStr = string.Empty;
        string dateStr = string.Empty;

        if (localizationManager != null)
        {
            showStr = localizationManager.Translate(show);
            closeStr = localizationManager.Translate(close);
            textStr = localizationManager.Translate(text);
            titleStr = localizationManager.Translate(title);
            dateStr = localizationManager.Translate(date);
        }

        if (externalInterface != null)
        {
            string urlStr = string.Format(
                "\"popupImage\":\"{0}\",\"popupText\":\"{1}\",\"popupShow\":\"{2}\",\"popupLink\":\"{3}\",\"popupClose\":\"{4}\",\"popupTitle\":\"{5}\",\"popupDate\":\"{6}\"",
                popupImage, textStr, showStr, popupLink, closeStr, titleStr, dateStr);

            externalInterface.CallExternalFunction("clientAction", "popup", "{" + urlStr + "}", "{}");
        }
    }

    /// <summary>
    /// Отправляем запрос на купку алмазов для орион_v2
    /// </summary>
    /// <returns>False - в случае если метод вернул ошибку</returns>
    public bool BuyCurrencyFromLobby(int pointId, int pointPrice, int pointBase, int pointSumm, string pointBonus, string pointMaker, string pointCurrency, string pointName, string pointImage, string pointType, string externPoint)
    {
        if (inAppPurchase != null)
        {
            return inAppPurchase.BuyFromLobby(pointId, pointPrice, pointBase, pointSumm, pointBonus, pointMaker, pointCurrency, pointName, pointImage, pointType, externPoint);
        }

        return false;
    }

    /// <summary>
    /// Отправляем запрос на купку алмазов для орион_webgl
    /// </summary>
    public void BuyCurrencyFromLocation(int pointId, int pointPrice, int pointBase, int pointSumm, string pointBonus, string pointMaker, string pointCurrency, string pointName, string pointImage, string pointType, string externPoint)
    {
        if (inAppPurchase != null)
        {
            inAppPurchase.BuyFromLocation(pointId, pointPrice, pointBase, pointSumm, pointBonus, pointMaker, pointCurrency, pointName, pointImage, pointType, externPoint);
        }
    }

    public void SendPersonFriendGift(string id, int eventId, string externMod)
    {
        string titleStr = string.Empty;
        string textStr = string.Empty;
        string imageStr = string.Empty;

        if (localizationManager != null)
        {
            titleStr = localizationManager.MessageTemplatesStorage.getEventTitle((uint)eventId);
            textStr = localizationManager.MessageTemplatesStorage.getEventText((uint)eventId);
            imageStr = localizationManager.MessageTemplatesStorage.getEventImage((uint)eventId);
        }

        notifyParam = string.Format("\"externMod\":\"{0}\",\"externId\":\"{1}\",\"noticeId\":\"{2}\",\"noticeTitle\":\"{3}\",\"noticeText\":\"{4}\",\"noticeImage\":\"{5}\",\"loginLang\":\"{6}\"{7}",
            externMod, id, eventId, titleStr, textStr, imageStr, config.Settings.Language, ",\"loginParams\":\"{0}\"");

        networkManager.Lobby.LoginParamsRequest(eventId, externMod);
    }

    public void SendAllFriendsGifts(int eventId, string externMod)
    {
        string titleStr = string.Empty;
        string textStr = string.Empty;
        string imageStr = string.Empty;

        if (localizationManager != null)
        {
            titleStr = localizationManager.MessageTemplatesStorage.getEventTitle((uint)eventId);
            textStr = localizationManager.MessageTemplatesStorage.getEventText((uint)eventId);
            imageStr = localizationManager.MessageTemplatesStorage.getEventImage((uint)eventId);
        }

        publicParam = string.Format("\"externMod\":\"{0}\",\"publicId\":\"{1}\",\"publicTitle\":\"{2}\",\"publicText\":\"{3}\",\"publicImage\":\"{4}\",\"loginLang\":\"{5}\"{6}",
            externMod, eventId, titleStr, textStr, imageStr, config.Settings.Language, ",\"loginParams\":\"{0}\"");

        networkManager.Lobby.LoginParamsRequest(eventId, externMod);
    }

    public void SendAllFriendsInvite(string externMod)
    {
        int inviteEventId = 1;

        string textStr = string.Empty;
        string imageStr = string.Empty;

        if (localizationManager != null)
        {
            textStr = localizationManager.MessageTemplatesStorage.getEventText((uint)inviteEventId);
            imageStr = localizationManager.MessageTemplatesStorage.getEventImage((uint)inviteEventId);
        }

        inviteParam = string.Format("\"inviteId\":\"{0}\",\"inviteText\":\"{1}\",{2}\"inviteImage\":\"{3}\"",
            "all", textStr, "\"inviteParams\":\"{0}\",", imageStr);

        networkManager.Lobby.LoginParamsRequest(inviteEventId, externMod);
    }

    public void SendFriendInvite(Hashtable friend, string externMod)
    {
        if (friend == null || friend.Values.Count == 0)
            return;

        var friendStr = JSON.JsonEncode(friend);

        if (!String.IsNullOrEmpty(friendStr))
        {
            int inviteEventId = 1;

            string textStr = string.Empty;
            string imageStr = string.Empty;

            if (localizationManager != null)
            {
                textStr = localizationManager.MessageTemplatesStorage.getEventText((uint)inviteEventId);
                imageStr = localizationManager.MessageTemplatesStorage.getEventImage((uint)inviteEventId);
            }

            string externStr = string.Empty;
            if (friend.Contains("externMod") && friend.Contains("externId"))
            {
                externStr = String.Format("{0}:{1}", friend["externMod"].ToString(), friend["externId"].ToString());
            }

            inviteParam = string.Format("\"inviteId\":\"{0}\",\"inviteText\":\"{1}\",{2}\"inviteImage\":\"{3}\",{4}",
                externStr, textStr, "\"inviteParams\":\"{0}\",", imageStr, friendStr.Remove(friendStr.Length - 1, 1).Remove(0, 1));

            networkManager.Lobby.LoginParamsRequest(inviteEventId, externMod);
        }
    }

    private void DoActionRequest(params object[] args)
    {
        if (args.Length > 0)
        {
            object json = JSON.JsonDecode(args[0].ToString());

            Hashtable table = json as Hashtable;

            if (table == null)
                return;

            if (table.ContainsKey("action"))
            {
                object action = table["action"];
                if (action is string)
                {
                    switch (action.ToString())
                    {
                        case "invite":
                            SendAllFriendsInvite(string.Empty);
                            break;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Обновить локализацию по выбранному языку
    /// </summary>
    /// <param name="code">Код выбранного языка</param>
    public void UpdateLocalization(int code)
    {
        if (localizationManager != null)
        {
            localizationManager.ReInit(code);
            isLocalizatorReiniting = true;
        }

        if (config != null)
        {
            config.Settings.Language = code;
            if (networkManager != null)
            {
                networkManager.SaveSettings();
                networkManager.Lobby.OnLanguageChanged(CultureInfo.GetCultureInfo(code).TwoLetterISOLanguageName);
            }
        }
    }
    #endregion

    public override void Update()
    {
        base.Update();

        //Переинитить лабу, если еще не сделали
        if (isLocalizatorIniting && config != null && config.Settings.Ready && IsReady(currentSceneName) && localizationManager != null)
        {
            if (config.Settings.Language == -1)
            {
                config.Settings.Language = config.DefaultLanguage;
            }

            localizationManager.ReInit(config.Settings.Language);
            isLocalizatorReiniting = true;
            isLocalizatorIniting = false;
        }

        //После перезагрузки/инита языка перезапускаем лейблочки
        if (isLocalizatorReiniting && localizationManager != null && localizationManager.Ready)
        {
            if (!string.IsNullOrEmpty(config.TournamentImage) && !fromLocation && config.Platform == TargetPlatform.Web && !isShowTournamentMessage)
            {
                isShowTournamentMessage = true;
                CallPopup(config.TournamentImage, config.TournamentText, "lobby_more", config.TournamentUrl, "lobby_continue", config.TournamentTitle, config.TournamentDate);
            }

            if (Canvas != null)
            {
                TextControl[] children = Canvas.GetComponentsInChildren<TextControl>(true);
                for (int c = 0; c < children.Length; c++)
                {
                    children[c].ApplyLocalization(localizationManager);
                }

                TextImageAligner[] aligners = Canvas.GetComponentsInChildren<TextImageAligner>(true);
                for (int a = 0; a < aligners.Length; a++)
                {
                    aligners[a].Recalculate();
                }
            }
            isLocalizatorReiniting = false;
        }

        //Пока не прогрузили тексты - изображение перезагрузки не убираем
        if (isLobbyFormShown && !isLocalizatorReiniting && isLoading)
        {
            SetLoadingImageVisible(false);
            ShowMessage(string.Empty);
            if (networkManager != null)
            {
                networkManager.Lobby.OnGameEntered();
            }
            if (config != null)
            {
                if (config.IsFirstEnter && gameAnalytics != null)
                {
                    gameAnalytics.SendEvent("ShowLobby");
                }
                config.IsFirstEnter = false;
            }
            isLoading = false;

            UpdateSound();
        }

        LoadingImageUpdate();

        if (premiumSeconds > 0)
        {
            premiumSeconds -= Time.deltaTime;
        }

        if (playerData != null && !string.IsNullOrEmpty(playerData.AuthError) && localizationManager != null)
        {
            ShowMessage(this.localizationManager.Translate(playerData.AuthError));
            playerData.AuthError = null;
        }

        if (config != null && !string.IsNullOrEmpty(config.AuthConnectionError) && localizationManager != null)
        {
            ShowMessage(this.localizationManager.Translate(config.AuthConnectionError));
            config.AuthConnectionError = null;
        }

        UpdateTutorial();

        if (Input.GetKeyDown(KeyCode.Escape) && Application.platform == RuntimePlatform.Android)
        {
            if (!fromLocation)
            {
                if (IsOpened(FormType.Lobby))
                {
                    ShowMessageBox(
                        MessageBoxType.ConfirmExit,
                        "lobby_yes_exit_game",
                        "lobby_no_exit_game",
                        string.Empty,
                        "lobby_exit_game",
                        () =>
                        {
                            Application.Quit();
                        },
                        () =>
                        {
                            OnFormBack(true);
                        },
                        fromLocation,
                        true
                    );
                }
                else
                {
                    OnFormBack(true);
                }
            }
            else if (IsOpened(FormType.Location))
            {
                OnFormOpen(FormType.Pause);
            }
        }
    }

    #region LoadingStuff

    /// <summary>
    /// Показать/убрать дополнительную инфу на loadscreen
    /// </summary>
    /// <param name="message"></param>
    public void ShowMessage(string message)
    {
        if (loadingScreen != null)
        {
            loadingScreen.ShowMessage(message);
        }
    }

    private void LoadingImageUpdate()
    {
        //показ дополнительной инфы
        if (networkManager != null && config != null && loadingScreen != null)
        {
            //connect - частое обновление
            bool ispingBad = networkManager.GetPing() > config.PingWarningThreshold;
            loadingScreen.SetConnectVisible(ispingBad);
        }

        //loading progress - редкое обновление
        int maxBytesToDownload = 1;

        if (loadingType == global::LoadingType.Location)
        {
            // KB of location assets to be downloaded (approximately)
            maxBytesToDownload = 50000;

            // slow progress while loading location
            percentIncrementTime = 3.0f;
        }
        else
        {
            // KB of lobby assets to be downloaded (approximately)
            maxBytesToDownload = 15000;

            // normal progress while loading lobby
            percentIncrementTime = 2.0f;
        }

        int progress = AssetBundleResource.TotalBytesDownloaded / 1024 * 100 / maxBytesToDownload;

        // if progress hasn't been updated last percentIncrementTime - increment percentage
        if (Time.time - lastTimeUpdate > percentIncrementTime)
        {
            lastTimeUpdate = Time.time;

            if (progress + percentFake == oldPercent)
            {
                percentFake++;
            }
        }

        // if actual progress has been updated - turn the progress boost off
        if (progress > oldPercent || oldPercent == 100)
        {
            percentFake = 0;
        }

        progress += percentFake;

        if (progress > 100)
                progress = 100;

        oldPercent = progress;

        if (loadingScreen != null)
        {
            loadingScreen.SetLoadingPercent(progress);
        }
    }

    /// <summary>
    /// Показать/убрать индикатор драконов
    /// </summary>
    /// <param name="isShow">Показать</param>
    public void ShowIndicator(bool isShow)
    {
        ShowIndicator(isShow, IndicatorAlign.None);
    }

    /// <summary>
    /// Показать/убрать индикатор драконов
    /// </summary>
    /// <param name="isShow">Показать</param>
    /// <param name="align">Выравнивание</param>
    public void ShowIndicator(bool isShow, IndicatorAlign align)
    {
        if (loadingScreen != null)
        {
            loadingScreen.ShowIndicator(isShow, align);
        }
    }

    /// <summary>
    /// Включить/выключить лоадскрин. Меняет прозрачность UI, который вешается на спрайт лоадскрина (SetLoadingImageAlpha)
    /// </summary>
    /// <param name="visible">true/false - включить/выключить</param>
    public void SetLoadingImageVisible(bool visible)
    {
        ILogger.Instance.Send("SetLoadingImageVisible = " + visible);

        if (loadingScreen != null)
        {
            loadingScreen.SetLoadingImageVisible(visible);
        }

        loadingImageVisible = visible;
    }

    /// <summary>
    /// Альфа для UI спрайта лоадскрина
    /// </summary>
    /// <param name="alpha">0.0 - 1.0 прозрачность</param>
    public void SetLoadingImageAlpha(float alpha)
    {
        ILogger.Instance.Send("SetLoadingImageAlpha = " + alpha);

        if (loadingScreen != null)
        {
            loadingScreen.SetLoadingImageAlpha(alpha);
        }
    }

    /// <summary>
    /// Альфа для UI индикатора
    /// </summary>
    /// <param name="alpha">0.0 - 1.0 прозрачность</param>
    public void SetLoadingIndicatorAlpha(float alpha)
    {
        if (loadingScreen != null)
        {
            loadingScreen.SetLoadingIndicatorAlpha(alpha);
        }
    }
    #endregion ~LoadStuff

    #region Sound
    public void UpdateSound()
    {
        if (musicSource != null && config != null)
        {
            musicSource.volume = config.Settings.MusicValue;
            if (musicSource.volume > 0 && !musicSource.isPlaying)
            {
                musicSource.Play();
            }
            else if (musicSource.volume == 0 && musicSource.isPlaying)
            {
                musicSource.Stop();
            }
        }

        if (soundSource != null && config != null)
        {
            soundSource.volume = config.Settings.SoundValue;
        }
    }

    public void PlaySound(string name)
    {
        if (soundSourceController != null)
        {
            soundSourceController.PlaySound(name);
        }
    }

    public void PauseLoop(string name)
    {
        if (soundSourceController != null)
        {
            soundSourceController.PauseLoop(name);
        }
    }

    public void StopLoop(string name)
    {
        if (soundSourceController != null)
        {
            soundSourceController.StopLoop(name);
        }
    }

    public void PlayLoop(string name)
    {
        if (soundSourceController != null)
        {
            soundSourceController.PlayLoop(name);
        }
    }
    #endregion ~Sound

    #region Ranks
    public RankInfo GetRankInfo(int id)
    {
        if (Ranks.ContainsKey(id)) { return Ranks[id]; }

        return null;
    }

    public int GetIdByRankInfo(int rank, int stars)
    {
        foreach (var item in Ranks.Values)
        {
            if (item.Rank == rank && item.Stars == stars)
            {
                return item.Id;
            }
        }

        return -1;
    }
    #endregion

    #region GuiForms
    public void ShowLobbyForms()
    {
        GuiForm lobbyForm = Get(FormType.Lobby);
        if (lobbyForm != null) { openedForms.Push(FormType.Lobby); }

        TopForm topForm = Get(FormType.Top) as TopForm;
        MessageBoxForm mboxForm = Get(FormType.MessageBox) as MessageBoxForm;
        FormType showForm = FormType.Lobby;

        if (!string.IsNullOrEmpty(config.TournamentImage) && !fromLocation && config.Platform != TargetPlatform.Web)
        {
            showForm = FormType.TournamentForm;
            openedForms.Push(showForm);
        }

        // if it's the first game session - check for expired premium
        if (topForm != null && config != null)
        {
            if (config.IsFirstEnter && topForm.PremiumSeconds > 0 && topForm.PremiumSeconds < 86400)
            {
                // show premium expire popup (on location entrance)
                if (mboxForm != null)
                {
                    OnAccept = () =>
                    {
                        OpenShopFilter((int)FilterType.Premium);
                    };
                    OnDecline = null;
                    mboxForm.SetData(
                        MessageBoxType.Premium,
                        string.Empty,
                        null,
                        "lobby_attention",
                        "lobby_premium_expired_in",
                        topForm.PremiumSeconds,
                        false,
                        false);
                    openedForms.Push(FormType.MessageBox);
                    showForm = FormType.MessageBox;
                }
            }
            else if (config.IsFirstEnter && showPremExMsg && mboxForm != null)
            {
                // show premium expired popup (on lobby entrance)
                OnAccept = () =>
                {
                    OpenShopFilter((int)FilterType.Premium);
                    if (networkManager != null)
                    {
                        networkManager.Lobby.SendResetPremiumNotify();
                    }
                };

                OnDecline = () =>
                {
                    OnFormBack();
                    if (networkManager != null)
                    {
                        networkManager.Lobby.SendResetPremiumNotify();
                    }
                };

                mboxForm.SetData(MessageBoxType.Premium, string.Empty, null, "lobby_attention", "lobby_premium_expired", false);
                openedForms.Push(FormType.MessageBox);
                showForm = FormType.MessageBox;
            }
        }

        if (playerData != null && playerData.LoginInfo != null && string.IsNullOrEmpty(playerData.LoginInfo.Name))
        {
            openedForms.Push(FormType.SelectGameMode);

            if (!string.IsNullOrEmpty(config.TournamentImage) && !fromLocation && config.Platform != TargetPlatform.Web)
            {
                openedForms.Push(FormType.CreatePersonForm);
                showForm = FormType.TournamentForm;
                OnFormOpen(showForm);
            }
            else
            {
                showForm = FormType.CreatePersonForm;
                OnFormOpen(showForm);
            }
        }
        else if (!fromLocation && IsShowBonus)
        {
            ISocialNetwork socialNetwork = SocialNetworkManager.Instance.GetSocial();
            socialNetwork.GetSilentFriends(string.Empty);
            networkManager.Lobby.SendFriendBonusRequest();

            IsShowBonus = false;
            showForm = FormType.DailyReward;
            OnFormOpen(showForm);
        }
        else if (fromLocation)   // if it's a backroute from location
        {
            fromLocation = false;

            if (shopFilterFromLocation == -1)
            {
                openedForms.Push(FormType.SelectGameMode);

                if (this.GameType == GameType.Survival)
                {
                    showForm = FormType.LobbySurvivalForm;
                }
                else if (this.GameType == GameType.GuildMode)
                {
                    showForm = FormType.SelectGameMode;
                }
                else
                {
                    showForm = FormType.LobbyGroupSearchForm;
                }
            }
            else
            {
                showForm = FormType.Shop;
            }

            if (rewardXp != -1)
            {
                openedForms.Push(showForm);
                if (IsShowNewPlayerReward)
                {
                    IsShowNewPlayerReward = false;
                    openedForms.Push(FormType.DontForgetForm);
                }
                else if (IsShowTomorrowBonus)
                {
                    IsShowTomorrowBonus = false;
                    openedForms.Push(FormType.DontForgetForm);
                }

                if (playerData != null && playerData.MedalReward > 0)
                {
                    GuiForm minigameForm = Get(FormType.Minigame);
                    if (minigameForm != null)
                    {
                        openedForms.Push(FormType.Minigame);
                    }
                }

                GuiForm rewForm = Get(FormType.Reward);
                if (rewForm != null)
                {
                    showForm = FormType.Reward;
                    (rewForm as LobbyRewardForm).SetData(rewardXp, rewardGold, playerData.MedalReward);
                }

                rewardXp = -1;
                rewardGold = -1;
                rewardGem = -1;
            }
            else
            {
                if (IsShowNewPlayerReward)
                {
                    var dontForgetForm = Get(FormType.DontForgetForm) as DontForgetForm;
                    if (dontForgetForm != null)
                    {
                        dontForgetForm.SetNewPlayerRewardData(null);
                    }

                    IsShowNewPlayerReward = false;
                }
                if (IsShowTomorrowBonus)
                {
                    IsShowTomorrowBonus = false;
                    showForm = FormType.DontForgetForm;
                }
            }

            OnFormOpen(showForm);
        }

        #region open forms it to the stack

        if (showForm == FormType.Lobby)
        {
            if (lobbyForm != null)
            {
                lobbyForm.Show();
            }

            var lobbyMenuForm = lobbyForm as LobbyMenuForm;
            if (lobbyMenuForm != null)
            {
                lobbyMenuForm.EnableLittleScroll();
            }
        }
        else if (showForm == FormType.MessageBox || showForm == FormType.LobbyFriendsForm || showForm == FormType.TournamentForm || showForm == FormType.DontForgetForm)
        {
            GuiForm form = Get(showForm);
            if (form != null)
            {
                form.Show();
            }
        }
        else if (showForm == FormType.Shop)
        {
            if (shopFilterFromLocation == (int)FilterType.Gold)
            {
                OnGoldBuyClick();
            }
            else
            {
                OnEmeraldBuyClick();
            }

            SetShopFilterAfterLocation(-1);
        }

        #endregion

        if (topForm != null)
        {
            topForm.Show();
            topForm.SetState(showForm);
        }

        if (config != null && config.Settings.Ready)
        {
            UpdateSound();
        }

        if (externalInterface != null)
        {
            externalInterface.CallExternalFunction("clientAction", "ready", string.Empty, "{}");
        }

        if (loadingScreen != null)
        {
            loadingScreen.CheckFonts();
        }

        if (Logger != null)
        {
            Logger.Send("isLobbyFormShown = true");
        }
        isLobbyFormShown = true;
    }

    public void ShowLocationForms()
    {
        //Если запущено туториал окно - не показываем основные
        GuiForm tutorialGui = Get(FormType.TutorialForm);
        if (tutorialGui != null)
        {
            TutorialForm tutorialForm = tutorialGui as TutorialForm;
            if (tutorialForm != null && tutorialForm.IsTutorialActive())
            {
                tutorialForm.SetLocationReady(true);
                return;
            }
        }

        GuiForm form = Get(FormType.Location);
        if (form != null)
        {
            form.Show();
            openedForms.Push(FormType.Location);
        }

        GuiForm topForm = Get(FormType.Top);
        if (topForm != null)
        {
            TopForm tf = topForm as TopForm;
            if (tf != null)
            {
                tf.SetState(FormType.Location);
                tf.Show();
            }
        }
        UpdateSound();
    }

    public void OnFormBack()
    {
        OnFormBack(false);
    }

    public void OnFormBack(bool playSound)
    {
        if (openedForms.Count < 2)
        {
            return;
        }

        if (playSound)
        {
            PlaySound("btn_click");
        }

        FormType top = openedForms.Peek();

        if (top == FormType.CreatePersonForm)
        {
            var createForm = Get(FormType.CreatePersonForm) as CreatePersonForm;
            if (createForm != null && !createForm.IsCorrectName(false))
            {
                return;
            }
        }

        if (top == FormType.Minigame)
        {
            var minigameForm = Get(FormType.Minigame) as MinigameForm;
            if (minigameForm != null && !minigameForm.CanClose())
            {
                return;
            }
        }

        //костыль, что бы не ломать onDisable
        if (IsReady(GuiSceneType.Start) && top == FormType.DeathmatchGame)
        {
            return;
        }

        top = openedForms.Pop();

        if (top == FormType.DailyReward && IsShowTournamentInfo)
        {
            IsShowTournamentInfo = false;
            openedForms.Push(FormType.TournamentInfoForm);
        }

        FormType popup = openedForms.Peek();

        if (popup == FormType.DeathmatchGame || popup == FormType.TeamModeGame || 
            popup == FormType.DuelGame || popup == FormType.SurvivalGame || popup == FormType.NotEnough ||
            popup == FormType.Reward || popup == FormType.GuildWarForm ||
            popup == FormType.PaymentConfirm)
        {
            if (openedForms.Count > 1)
            {
                popup = openedForms.Pop();
                popup = openedForms.Peek();
            }
        }

        OpenNextForm(top, popup);
    }

    public void OnFormOpen(FormType next)
    {
        if (openedForms.Count == 0)
        {
            return;
        }

        FormType curr = openedForms.Peek();

        // this is a workaround for cannon respawn form
        // on a real respawn event it locks before current(dead) form is disposed
        if (next == FormType.Respawn && curr != FormType.Location)
        {
            openedForms.PushAfter(next, (int)FormType.Location);
            return;
        }

        if (curr == FormType.DailyReward)
        {
            if (openedForms.Count > 1)
            {
                curr = openedForms.Pop();
                GuiForm currForm = Get(curr);
                if (currForm != null)
                {
                    currForm.Hide();
                }
                curr = openedForms.Peek();
            }
        }

        if (curr == next)
        {
            OnFormBack();
        }
        else
        {
            openedForms.Push(next);
            OpenNextForm(curr, next);
        }
    }

    public void OnLocationResume()
    {
        var curr = openedForms.Peek();
        var currForm = Get(curr);
        if (currForm != null)
        {
            currForm.Hide();
        }

        var next = FormType.Location;
        if (openedForms.Contains(FormType.Respawn))
        {
            next = FormType.Respawn;
        }

        var nextForm = Get(next);
        if (nextForm != null)
        {
            nextForm.Show();
        }

        var topForm = Get(FormType.Top) as TopForm;
        if (topForm != null)
        {
            topForm.SetState(next);
        }

        openedForms.Clear();
        openedForms.Push(FormType.Location);
        if (next == FormType.Respawn)
        {
            openedForms.Push(FormType.Respawn);
        }

        if (entityManager != null)
        {
            var hero = entityManager.Hero;
            if (hero != null)
            {
                var behaviours = hero.GetBehaviours();
                for (int i = 0; i < behaviours.Count; ++i)
                {
                    behaviours[i].OnHideForm(curr);
                    behaviours[i].OnShowForm(next);
                }
            }
        }

        if (inputManager != null)
        {
            inputManager.OnHideForm(curr);
            inputManager.OnShowForm(next);
        }
    }

    private void OpenNextForm(FormType curr, FormType next)
    {
        GuiForm currForm = Get(curr);
        if (currForm != null)
        {
            currForm.Hide();
        }
        GuiForm nextForm = Get(next);
        if (nextForm != null)
        {
            nextForm.Show();
        }

        TopForm topForm = Get(FormType.Top) as TopForm;
        if (topForm != null)
        {
            topForm.SetState(next);
        }

        if (entityManager != null)
        {
            Entity hero = entityManager.Hero;
            if (hero != null)
            {
                List<IBehaviour> behaviours = hero.GetBehaviours();
                for (int i = 0; i < behaviours.Count; ++i)
                {
                    behaviours[i].OnHideForm(curr);
                    behaviours[i].OnShowForm(next);
                }
            }
        }

        if (inputManager != null)
        {
            inputManager.OnHideForm(curr);
            inputManager.OnShowForm(next);
        }
    }

    public bool IsOpened(FormType formType)
    {
        if (openedForms.Count == 0)
        {
            return false;
        }

        return (openedForms.Peek() == formType);
    }

    public void OnRessurect()
    {
        if (openedForms.Count > 0)
        {
            if (openedForms.Peek() == FormType.Respawn)
            {
                OnFormBack();
            }
            else
            {
                openedForms.Remove(FormType.Respawn);
            }

            if (openedForms.Peek() == FormType.NotEnough)
            {
                OnFormBack();
            }
            else
            {
                openedForms.Remove(FormType.NotEnough);
            }
        }
    }

    public void ShowConfirmMessage(ShopItem si, LocationItem itemType)
    {
        ShowConfirmMessage(si, itemType, false);
    }

    public void ShowConfirmMessage(ShopItem si, LocationItem itemType, bool isConfirm)
    {
        if (!IsOpened(FormType.PaymentConfirm))
        {
            var confirm = Get(FormType.PaymentConfirm) as PaymentConfirmForm;
            if (confirm != null)
            {
                confirm.IsConfirm = isConfirm;
                confirm.Data = si;
                confirm.ItemType = itemType;

                OnFormOpen(FormType.PaymentConfirm);
            }
        }
    }

    public void SwitchAccessories(bool value)
    {
        LobbyShopForm lsf = Get(FormType.Shop) as LobbyShopForm;
        if (lsf != null && openedForms.Peek() == FormType.Shop)
        {
            lsf.SetShopType(value ? FilterType.Attachments : FilterType.Weapon);
        }
    }

    public void OpenShopFilter(int filterId)
    {
        if (filterId != -1 && !fromLocation)
        {
            var shopForm = Get(FormType.Shop) as LobbyShopForm;
            if (shopForm != null)
            {
                shopForm.SetFilter(filterId, true);
                if (openedForms.Peek() == FormType.Shop)
                {
                    shopForm.GetShopItems();
                }
                else
                {
                    OnFormOpen(FormType.Shop);
                }
            }
        }
    }

    public void OpenCurrencyForm(CurrencyShopType type)
    {
        if (!fromLocation)
        {
            var shopForm = Get(FormType.CurrencyForm) as LobbyCurrencyShopForm;
            if (shopForm != null)
            {
                shopForm.SetFilter(type);
                if (openedForms.Peek() == FormType.CurrencyForm)
                {
                    shopForm.GetShopItems();
                }
                else
                {
                    OnFormOpen(FormType.CurrencyForm);
                }
            }
        }
    }

    public void OpenLocationCurrencyForm(CurrencyShopType type)
    {
        var shopForm = Get(FormType.LocationCurrencyForm) as LocationCurrencyShopForm;
        if (shopForm != null)
        {
            shopForm.SetFilter(type);
            if (openedForms.Peek() == FormType.LocationCurrencyForm)
            {
                shopForm.GetShopItems();
            }
            else
            {
                OnFormOpen(FormType.LocationCurrencyForm);
            }
        }
    }

    public void OnShopButtonClick()
    {
        if (showSalePrices)
        {
            OpenShopFilter((int)FilterType.Discount);
            showSalePrices = false;
        }
        else
        {
            OnFormOpen(FormType.Shop);
        }
    }

    public void OnGoldBuyClick()
    {
        OpenCurrencyForm("gold");
    }

    public void OnEmeraldBuyClick()
    {
        OpenCurrencyForm("emeralds");
    }

    private void OpenCurrencyForm(string pointType)
    {
        if (inAppPurchase != null)
        {
            inAppPurchase.ShowCurrencyForm(pointType);
        }
    }

    public void OnGetEmeraldsButtonClick()
    {
        IFyberIntegration.Instance.DisplayOffer();
    }

    public void CallCurrencyPopup(string pointType)
    {
        if (externalInterface != null)
        {
            string pointStr = string.Format("\"frameUrl\":\"{0}\",\"frameClose\":\"{1}\"", config.PaymentTokenUrl + "&item=" + pointType, localizationManager.Translate("lobby_mbox_button_cancel"));
            ILogger.Instance.Send("Payment frame:" + pointType);
            externalInterface.CallExternalFunction("clientAction", "frame", "{" + pointStr + "}", "{}");
        }
    }

    public void ShowGoldBuyPopup()
    {
        CallCurrencyPopup("gold");
    }

    public void ShowEmeraldBuyPopup()
    {
        CallCurrencyPopup("emeralds");
    }

    public void FillProgressInfo()
    {
        int achievesCompleteCount = 0;
        int achievesAllCount = 0;

        int rankCompleteCount = playerData.LoginInfo.persons[(PersonType)playerData.LoginInfo.SelectedPersonType].Rank - 1;
        int rankToCompleteCount = 10;

        int missionCompleteCount = playerData.LoginInfo.QuestCompleteCount;
        int missionToCompleteCount = 3;

        foreach (var achieve in playerData.LoginInfo.persons[(PersonType)playerData.LoginInfo.SelectedPersonType].Achievements.personAchievements.Values)
        {
            if (achieve.AchId > 47 && achieve.AchId < 52)
            {
                continue;
            }
            if (achieve.bComplete) { achievesCompleteCount++; }
            achievesAllCount++;
        }

        var lobbyForm = Get(FormType.Lobby) as LobbyMenuForm;
        if (lobbyForm != null)
        {
            lobbyForm.SetProgress(achievesCompleteCount, achievesAllCount, rankCompleteCount, rankToCompleteCount);
        }

        var gameModeForm = Get(FormType.SelectGameMode) as SelectGameModeForm;
        if (gameModeForm != null)
        {
            gameModeForm.SetProgress(missionCompleteCount, missionToCompleteCount);
        }
    }
    #endregion ~GuiForms

    private void OnLoginParams(string param, string externMod)
    {
        #region invite friends offline

        ISocialNetwork socialNetwork = SocialNetworkManager.Instance.GetSocial();

        if (inviteParam != string.Empty)
        {
            inviteParam = String.Format(inviteParam, param);
            socialNetwork.Invite(inviteParam, externMod);
            inviteParam = string.Empty;
        }

        if (publicParam != string.Empty)
        {
            publicParam = String.Format(publicParam, param);
            socialNetwork.Public(publicParam, string.Empty, externMod);
            publicParam = string.Empty;
        }

        if (notifyParam != string.Empty)
        {
            notifyParam = String.Format(notifyParam, param);
            socialNetwork.Notice(notifyParam, externMod);
            notifyParam = string.Empty;
        }

        #endregion
    }

    private void ChangeMoneyRecieved(int gold, int diamonds)
    {
        goldCount = gold;
        gemCount = diamonds;

        if (OnChangeMoney != null)
        {
            OnChangeMoney(gold, diamonds);
        }
    }

    private void OnRankListRecieved(List<RankInfo> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            Ranks[list[i].Id] = new RankInfo(list[i].Id, list[i].Rank, list[i].Stars);
        }
    }

    private void OnEnabledGameTypesResponse(List<GameTypeInfo> gtis)
    {
        var selectGameForm = Get(FormType.SelectGameMode) as SelectGameModeForm;
        if (selectGameForm != null)
        {
            selectGameForm.ActivateButtons(gtis);
        }
    }

    private void OnLobbyInfoRecieved(LobbyLoginInfo pi)
    {
        premiumSeconds = pi.PremiumSeconds;
        showSalePrices = pi.bNeedShowAction;
        friendBonusRankId = pi.friendRankForGold;
        friendBonusGold = pi.goldForFriend;

        TopForm topForm = Get(FormType.Top) as TopForm;
        if (topForm != null)
        {
            topForm.StartTimer(pi.PremiumSeconds);
            showPremExMsg = pi.PremiumExpireNotify;
            premiumDiscount = pi.PremiumDiscount;
        }

        LobbyMenuForm lobbyForm = Get(FormType.Lobby) as LobbyMenuForm;
        if (lobbyForm != null)
        {
            lobbyForm.StartTimer(pi.DayServerTime);
            lobbyForm.ActivateGuilds(pi.EnabledGuilds);
        }

        SelectGameModeForm selectGameForm = Get(FormType.SelectGameMode) as SelectGameModeForm;
        if (selectGameForm != null)
        {
            selectGameForm.ActivateButtons(pi.enabledGameTypes);
            if (networkManager != null)
            {
                networkManager.Lobby.OnTournamentMenuInfoRequest();
            }
        }

        LobbyRatingForm lobbyRatingForm = Get(FormType.Rating) as LobbyRatingForm;
        if (lobbyRatingForm != null)
        {
            lobbyRatingForm.StartTimer(pi.DayServerTime);
            lobbyRatingForm.StartWeekTimer(pi.WeekServerTime);
        }

        var lobbyGuildRatingForm = Get(FormType.GuildRatingForm) as LobbyGuildRatingForm;
        if (lobbyGuildRatingForm != null)
        {
            lobbyGuildRatingForm.StartTimer(pi.DayServerTime);
            lobbyGuildRatingForm.StartWeekTimer(pi.WeekServerTime);
        }

        if (pi.loginBonusInfo != null)
        {
            LobbyDailyRewardForm rewardForm = Get(FormType.DailyReward) as LobbyDailyRewardForm;
            if (rewardForm != null)
            {
                rewardForm.AddFrames(pi.loginBonusInfo);
            }

            DontForgetForm dontForgetForm = Get(FormType.DontForgetForm) as DontForgetForm;
            if (dontForgetForm != null)
            {
                dontForgetForm.SetData(pi.loginBonusInfo);
            }

            IsShowBonus = pi.dalyRewardShow;
        }

        if (pi.loginNewPlayerBonus != null && pi.loginNewPlayerBonus.Count > 0)
        {
            if (pi.playedGamesCount > gameSessionCounter)
            {
                gameSessionCounter = pi.playedGamesCount;
            }
            else
            {
                gameSessionCounter = -1;
            }

            if (config != null && config.Settings != null)
            {
                if (gameSessionCounter == 1 || gameSessionCounter == 3)
                {
                    DontForgetForm dontForgetForm = Get(FormType.DontForgetForm) as DontForgetForm;
                    if (dontForgetForm != null)
                    {
                        dontForgetForm.SetNewPlayerRewardData(pi.loginNewPlayerBonus[0]);
                    }

                    IsShowNewPlayerReward = true;
                }
            }
        }

        if (pi != null && pi.isShowTournamentInfo)
        {
            IsShowTournamentInfo = true;
        }

        playerData.GuildId = pi.GuildId;

        LobbyGuildForm guildForm = Get(FormType.GuildForm) as LobbyGuildForm;
        if (guildForm != null)
        {
            guildForm.SetGuildForm(pi.GuildId);
        }

        ClientAdvertInfo advertInfo;

        if (pi.clientAdvertInfo.TryGetValue(config.AffilateId, out advertInfo))
        {
            if(!string.IsNullOrEmpty(advertInfo.AdvertImage))
            {
                config.TournamentImage = advertInfo.AdvertImage;
                config.TournamentUrl = string.IsNullOrEmpty(advertInfo.AdvertURL) ? string.Empty : advertInfo.AdvertURL;
                config.TournamentText = string.IsNullOrEmpty(advertInfo.AdvertText) ? string.Empty : advertInfo.AdvertText;
                config.TournamentTitle = string.IsNullOrEmpty(advertInfo.AdvertTitle) ? string.Empty : advertInfo.AdvertTitle;
                config.TournamentDate = string.IsNullOrEmpty(advertInfo.AdvertDate) ? string.Empty : advertInfo.AdvertDate;

                var tournamentForm = Get(FormType.TournamentForm) as TournamentForm;
                if (tournamentForm != null)
                {
                    tournamentForm.LoadPromotionUrl();
                }
            }
        }

        if (playerData != null)
        {
            playerData.DailyQuestGoldMedal = pi.DailyQuestGoldMedal;
            playerData.DailyQuestSilverMedal = pi.DailyQuestSilverMedal;
            playerData.DailyQuestBronzeMedal = pi.DailyQuestBronzeMedal;
        }

        if (config != null && config.Settings != null)
        {
            if (config.Settings.IsFirstCreateGameSession)
            {
                config.Settings.AimAssist = pi.autoAimMob;
            }
        }

        var videoForm = Get(FormType.WatchVideo) as LobbyWatchVideoForm;
        if (videoForm != null)
        {
            videoForm.SetData(pi.VideoGoldReward);
        }

        if (pi.StartFullScreen && config.IsFirstEnter)
        {
            SwitchFullscreen(true);
        }

        var social = SocialNetworkManager.Instance.GetSocial();
        social.SendFriends();
    }

    private void OnPremiumTimeChanged(long timer)
    {
        premiumSeconds = timer;
        var topForm = Get(FormType.Top) as TopForm;
        if (topForm != null)
        {
            topForm.StartTimer(timer);
        }
    }

    private void OnGroupInfoRecieved(SubscribeManager.GroupInfo groupInfo)
    {
        if (needGoInstanceRightAway && !isSkipGroupSearch)
        {
            OnFormBack();
        }

        switch (groupInfo.gameType)
        {
            case GameType.GuildMode:
                if (openedForms.Count > 0)
                {
                    var curr = openedForms.Peek();
                    if (curr != FormType.GuildWarsGame)
                    {
                        OnFormOpen(FormType.GuildWarsGame);
                    }
                }
                else if (Logger != null)
                {
                    Logger.Send("FormManager.OnGroupInfoRecieved: Stack is empty");
                }
                GuildWarsGameForm guildGameForm = Get(FormType.GuildWarsGame) as GuildWarsGameForm;
                if (guildGameForm != null)
                {
                    guildGameForm.SetGroup(groupInfo.groupPersons, groupInfo.LeftTime, groupInfo.GameTime, groupInfo.deathLimit);
                }
                break;
            
            case GameType.Survival:
                if (openedForms.Count > 0)
                {
                    var curr = openedForms.Peek();
                    if (curr != FormType.SurvivalGame)
                    {
                        OnFormOpen(FormType.SurvivalGame);
                    }
                }
                else if (Logger != null)
                {
                    Logger.Send("FormManager.OnGroupInfoRecieved: Stack is empty");
                }
                var survGameForm = Get(FormType.SurvivalGame) as SurvivalGameForm;
                if (survGameForm != null)
                {
                    survGameForm.SetGroup(groupInfo.groupPersons, groupInfo.LeftTime, groupInfo.GameTime, groupInfo.deathLimit);
                }
                break;

            case GameType.Deathmatch:
                if (openedForms.Count > 0)
                {
                    var curr = openedForms.Peek();
                    if (curr != FormType.DeathmatchGame)
                    {
                        OnFormOpen(FormType.DeathmatchGame);
                    }
                }
                else if (Logger != null)
                {
                    Logger.Send("FormManager.OnGroupInfoRecieved: Stack is empty");
                }
                DeathMatchGameForm deathMatchForm = Get(FormType.DeathmatchGame) as DeathMatchGameForm;
                if (deathMatchForm != null)
                {
                    deathMatchForm.SetGroup(groupInfo.groupPersons, groupInfo.LeftTime, groupInfo.GameTime, groupInfo.deathLimit);
                }
                break;

            case GameType.DuelMode:
                if (openedForms.Count > 0)
                {
                    var curr = openedForms.Peek();
                    if (curr != FormType.DuelGame)
                    {
                        OnFormOpen(FormType.DuelGame);
                    }
                }
                else if (Logger != null)
                {
                    Logger.Send("FormManager.OnGroupInfoRecieved: Stack is empty");
                }

                DuelGameForm duelGameForm = Get(FormType.DuelGame) as DuelGameForm;
                if (duelGameForm != null)
                {
                    duelGameForm.SetGroup(groupInfo.groupPersons, groupInfo.LeftTime, groupInfo.GameTime, groupInfo.deathLimit);
                }
                break;

            case GameType.Tournament:
                if (openedForms.Count > 0)
                {
                    var curr = openedForms.Peek();
                    if (curr != FormType.TournamentGame)
                    {
                        OnFormOpen(FormType.TournamentGame);
                    }
                }
                else if (Logger != null)
                {
                    Logger.Send("FormManager.OnGroupInfoRecieved: Stack is empty");
                }
                TournamentGameForm tournGameForm = Get(FormType.TournamentGame) as TournamentGameForm;
                if (tournGameForm != null)
                {
                    tournGameForm.SetGroup(groupInfo.groupPersons, groupInfo.LeftTime, groupInfo.GameTime, groupInfo.deathLimit);
                }
                break;

            case GameType.TeamMode:
                if (openedForms.Count > 0)
                {
                    var curr = openedForms.Peek();
                    if (curr != FormType.TeamModeGame)
                    {
                        OnFormOpen(FormType.TeamModeGame);
                    }
                }
                else if (Logger != null)
                {
                    Logger.Send("FormManager.OnGroupInfoRecieved: Stack is empty");
                }
                TeamModeGameForm teamGameForm = Get(FormType.TeamModeGame) as TeamModeGameForm;

                var dTable = new Dictionary<int, SubscribeManager.GroupPerson>();

                for (int i = 0; i < groupInfo.groupPersons.Count; i++)
                {
                    dTable[groupInfo.groupPersons[i].login.loginId] = groupInfo.groupPersons[i];
                }

                var list = new List<SubscribeManager.GroupPerson>();

                for (int i = 0; i < 3; i++)
                {
                    if (groupInfo.team1List.Count > i)
                    {
                        list.Add(dTable[groupInfo.team1List[i]]);
                    }
                    else
                    {
                        list.Add(new SubscribeManager.GroupPerson(new LobbyLogin()));
                    }

                    if (groupInfo.team2List.Count > i)
                    {
                        list.Add(dTable[groupInfo.team2List[i]]);
                    }
                    else
                    {
                        list.Add(new SubscribeManager.GroupPerson(new LobbyLogin()));
                    }
                }

                if (teamGameForm != null)
                {
                    teamGameForm.SetGroup(list, groupInfo.LeftTime, groupInfo.GameTime, groupInfo.deathLimit);
                }
                break;
        }
    }

    public void NewRankRecieved(int rank, int stars)
    {
        GuiForm waitform = null;
        if (openedForms.Count > 0)
        {
            waitform = Get(openedForms.Pop());
        }
        else if (Logger != null)
        {
            Logger.Send("FormManager.LoadLocation: Stack is empty");
        }

        if (waitform != null)
        {
            waitform.Hide();
        }
        openedForms.Clear();

        if (rank == 2 && stars == 1 && metrica != null)
        {
            metrica.ReportEvent("Corporal Rank Recieved For " + networkManager.Lobby.SelectedPerson.ToString());
        }

        LocationRankForm rankForm = Get(FormType.RankLocation) as LocationRankForm;
        if (rankForm != null)
        {
            rankForm.SetData(rank, stars);
            rankForm.Show();
            openedForms.Push(FormType.RankLocation);
        }

        TopForm topForm = Get(FormType.Top) as TopForm;
        if (topForm != null)
        {
            topForm.SetState(FormType.RankLocation);
        }
    }

    public void ShowRatingTutorialForm()
    {
        GuiForm waitform = null;
        if (openedForms.Count > 0)
        {
            waitform = Get(openedForms.Pop());
        }
        else if (Logger != null)
        {
            Logger.Send("FormManager.LoadLocation: Stack is empty");
        }

        if (waitform != null)
        {
            waitform.Hide();
        }
        openedForms.Clear();

        LocationRatingTutorialForm tutorialForm = Get(FormType.RatingTutorial) as LocationRatingTutorialForm;
        if (tutorialForm != null)
        {
            tutorialForm.Show();
            openedForms.Push(FormType.RatingTutorial);
        }

        TopForm topForm = Get(FormType.Top) as TopForm;
        if (topForm != null)
        {
            topForm.SetState(FormType.RatingTutorial);
        }
    }

    public void RewardRecieved(int xp, int gold, int gem)
    {
        rewardXp = xp;
        rewardGold = gold;
        rewardGem = gem;
    }

    public void OnBuyError(int error, bool fromLocation, bool isGold, int goldPrice, int diamondPrice, bool showNotEnoughForm)
    {
        if (error == (int)Errors.NotEnoughMoney || error == (int)Errors.NotEnoughEmerald || error == (int)Errors.NotEnoughRank)
        {
            var notForm = Get(FormType.NotEnough) as NotEnoughForm;
            var pcForm = Get(FormType.PaymentConfirm) as PaymentConfirmForm;
            notForm.prevShopFilter = -1;
            notForm.notEnoughFromLocation = fromLocation;
            pcForm.notEnoughFromLocation = fromLocation;
            if (openedForms.Peek() == FormType.Shop)
            {
                var shopForm = Get(FormType.Shop) as LobbyShopForm;
                if (shopForm != null)
                {
                    notForm.prevShopFilter = shopForm.GetCurrentFilter();
                }
                var payForm = Get(FormType.PaymentConfirm) as PaymentConfirmForm;
                if (payForm != null)
                {
                    payForm.prevShopFilter = shopForm.GetCurrentFilter();
                }
            }

            itemEmeraldPrice = diamondPrice;
            itemGoldPrice = goldPrice;
            switch ((Errors)error)
            {
                case Errors.NotEnoughMoney:
                    if (!showNotEnoughForm)
                    {
                        SendConfirmRequest(fromLocation, isGold);
                    }
                    else if (!IsOpened(FormType.NotEnough))
                    {
                        notForm.MessageType = MessageBoxType.NotEnoughGold;
                        OnFormOpen(FormType.NotEnough);
                    }
                    break;
                case Errors.NotEnoughEmerald:
                    if (!showNotEnoughForm)
                    {
                        SendConfirmRequest(fromLocation, isGold);
                    }
                    else if (!IsOpened(FormType.NotEnough))
                    {
                        notForm.MessageType = MessageBoxType.NotEnoughEmeralds;
                        OnFormOpen(FormType.NotEnough);
                    }
                    break;
                case Errors.NotEnoughRank:
                    if (!IsOpened(FormType.NotEnough))
                    {
                        notForm.MessageType = MessageBoxType.NotEnoughRank;
                        OnFormOpen(FormType.NotEnough);
                    }
                    break;
            }
        }
    }

    private void OnFreeAwardsAnswer(List<RewardGroup> prizeList)
    {
        for (int i = 0; i < prizeList.Count; i++)
        {
            int id = prizeList[i].Id;

            if (id == (int)PrizeType.GameAccouns)
            {
                rewardGroup = prizeList[i];
                break;
            }
        }
    }

    private void SendConfirmRequest(bool fromLocation, bool isGold)
    {
        if (!fromLocation)
        {
            networkManager.Lobby.SendShowConfirmRequest(isGold ? 6 : 7, config.PaymentPoint, config.PaymentCurrency);
        }
        else
        {
            networkManager.Client.SendShowConfirmRequest(isGold ? 6 : 7, config.PaymentPoint, config.PaymentCurrency);
        }
    }

    private void OnUpdateLobbyRatingReceived()
    {
        if (openedForms.Count > 0)
        {
            var form = Get(openedForms.Peek()) as PersonGuiForm;
            if (form != null)
            {
                form.RefreshPersonFrame();
            }
        }
    }

    private void ShowConfirmationForm(List<ShopItem> items, bool fromLocation)
    {
        itemEmeraldPrice = (int)(itemEmeraldPrice * PremiumDiscount);
        itemGoldPrice = (int)(itemGoldPrice * PremiumDiscount);

        bool hasConfirmForm = false;

        int maxCount = 0;
        int itemIndex = 0;

        if (itemEmeraldPrice > 0)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Count > maxCount)
                {
                    maxCount = items[i].Count;
                    itemIndex = i;
                }

                if (items[i].Count >= itemEmeraldPrice)
                {
                    ShowConfirmMessage(items[i], LocationItem.None);
                    hasConfirmForm = true;
                    break;
                }
            }
        }
        else if (itemGoldPrice > 0)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Count > maxCount)
                {
                    maxCount = items[i].Count;
                    itemIndex = i;
                }

                if (items[i].Count >= itemGoldPrice)
                {
                    ShowConfirmMessage(items[i], LocationItem.None);
                    hasConfirmForm = true;
                    break;
                }
            }
        }

        if (!hasConfirmForm)
        {
            if (items.Count > 0)
            {
                ShowConfirmMessage(items[itemIndex], LocationItem.None);
            }
            else
            {
                Errors error = (itemGoldPrice > 0 ? Errors.NotEnoughMoney : Errors.NotEnoughEmerald);

                OnBuyError((int)error, fromLocation, error == Errors.NotEnoughMoney,
                    itemGoldPrice, itemEmeraldPrice, true);
            }
        }
    }

    public void OnFriendGroupSearch(GameType type, bool openGroupSearchForm)
    {
        var groupForm = Get(FormType.LobbyGroupSearchForm) as LobbyGroupSearchForm;
        if (groupForm != null)
        {
            this.GameType = type;

            if (type == GameType.Survival)
            {
                OnFormOpen(FormType.LobbySurvivalForm);
            }
            else if (openGroupSearchForm)
            {
                OnFormOpen(FormType.LobbyGroupSearchForm);
            }
        }
    }

    private void OnWeaponInfoReceived(WeaponInfoCollection data)
    {
        playerData.WeaponInfo = data;
    }

    private void PartnerEventCompletedReceived(int eventId, bool isNewEvent)
    {
        if (externalInterface != null)
        {
            var table = new Hashtable();
            table["eventId"] = eventId;
            table["eventNew"] = isNewEvent;

            var json = JSON.JsonEncode(table);

            externalInterface.CallExternalFunction("clientAction", "event", json, "{}");
        }
    }

    private void OnDailyQuestInfoReceived(int questId, int secondsToFinish, int itemsTotal, int itemsToComplete, int awardId, int awardCount)
    {
        playerData.DailyInfo.SetData(questId, secondsToFinish, itemsTotal, itemsToComplete, awardId, awardCount);
    }

    private void OnFriendGroupInviteSuccess(GameType gameType)
    {
        OnFriendGroupSearch(gameType, (openedForms.Count > 0 && openedForms.Peek() != FormType.LobbyGroupSearchForm));
    }

    private void OnTopRatingGiftsRecieved(DailyBonuses bonusInfo)
    {
        if (bonusInfo != null)
        {
            TopRatingGifts = bonusInfo;
        }
    }

    private void DorrenixFriendsListRecieved(int[] loginIds)
    {
        DorrenixFriendIds = new List<int>(loginIds);
    }

    private void OnSpecialOfferResponse(bool hasSpecialOffer, bool isTimerActivated, int seconds)
    {
        isSpecialOfferActive = hasSpecialOffer;

        if (hasSpecialOffer && isTimerActivated)
        {
            specialOfferTimerFinish = Time.time + seconds;
        }

        if (openedForms.Count > 0)
        {
            var form = Get(openedForms.Peek()) as PersonGuiForm;
            if (form != null)
            {
                form.RefreshPersonFrame();
            }
        }
    }

    private void OnSpecialItemOfferResponse(bool hasSpecialOffer, bool isTimerActivated, int seconds, int price, List<Reward> rewards)
    {
        isSpecialItemOfferActive = hasSpecialOffer;

        if (hasSpecialOffer && isTimerActivated)
        {
            specialItemOfferTimerFinish = Time.time + seconds;
        }

        if (openedForms.Count > 0)
        {
            var form = Get(openedForms.Peek()) as PersonGuiForm;
            if (form != null)
            {
                form.RefreshPersonFrame();
            }
        }
    }

    private void OnGuildInviteAccepted()
    {
        var guildForm = Get(FormType.GuildForm) as LobbyGuildForm;
        if (guildForm != null)
        {
            if (openedForms.Peek() != FormType.GuildForm)
            {
                OnFormOpen(FormType.GuildForm);
            }
        }
    }

    private void OnSettings()
    {
        if (isLocalizatorIniting && config != null && config.Settings.Ready && IsReady(currentSceneName))
        {
            if (config.Settings.Language == -1)
            {
                config.Settings.Language = config.DefaultLanguage;
            }

            if (localizationManager != null)
            {
                localizationManager.ReInit(config.Settings.Language);
                isLocalizatorReiniting = true;
                isLocalizatorIniting = false;
            }
        }
    }

    private void HandleOnPong(int pingId, float time)
    {
        if (networkManager != null)
        {
            networkManager.OnReceivePong(pingId, time);
        }
    }

    public bool IsPremium
    {
        get { return premiumSeconds > 0; }
    }

    public float PremiumDiscount
    {
        get { return (100 - premiumDiscount) / 100.0f; }
    }

    public void ShowMessageBox(MessageBoxType type, string buttonOkText, string buttonCancelText, string titleText, string text,
        MessageBoxAcceptHandler accept = null, MessageBoxDeclineHandler decline = null, bool fromLocation = false)
    {
        ShowMessageBox(type, buttonOkText, buttonCancelText, titleText, text, accept, decline, 0f, fromLocation, false);
    }

    public void ShowMessageBox(MessageBoxType type, string buttonOkText, string buttonCancelText, string titleText, string text,
        MessageBoxAcceptHandler accept, MessageBoxDeclineHandler decline, bool fromLocation, bool exit)
    {
        ShowMessageBox(type, buttonOkText, buttonCancelText, titleText, text, accept, decline, 0f, fromLocation, exit);
    }

    public void ShowMessageBox(MessageBoxType type, string buttonOkText, string buttonCancelText, string titleText, string text,
        MessageBoxAcceptHandler accept, MessageBoxDeclineHandler decline, float timer, bool fromLocation, bool exit)
    {
        var mboxForm = Get(FormType.MessageBox) as MessageBoxForm;
        if (mboxForm != null)
        {
            OnAccept = accept;
            OnDecline = decline;
            mboxForm.SetData(type, buttonOkText, buttonCancelText, titleText, text, timer, fromLocation, exit);
            OnFormOpen(FormType.MessageBox);
        }
    }

    public void MessageBoxAccept(bool exitGame)
    {
        if (entityManager != null && !exitGame)
        {
            var hero = entityManager.Hero;
            if (hero != null)
            {
                var behaviours = hero.GetBehaviours();
                for (int i = 0; i < behaviours.Count; ++i)
                {
                    behaviours[i].OnHideForm(FormType.MessageBox);
                }
            }
        }

        if (OnAccept != null)
        {
            if (!exitGame)
            {
                var box = Get(FormType.MessageBox) as MessageBoxForm;

                if (box != null)
                {
                    box.Hide();
                    openedForms.Pop();
                }
            }
            OnAccept();
        }
        else
        {
            OnFormBack();
        }
        OnAccept = null;
        OnDecline = null;
    }

    public void MessageBoxDecline()
    {
        if (OnDecline != null)
        {
            OnDecline();
        }
        else
        {
            OnFormBack();
        }

        if (entityManager != null)
        {
            var hero = entityManager.Hero;
            if (hero != null)
            {
                var behaviours = hero.GetBehaviours();
                for (int i = 0; i < behaviours.Count; ++i)
                {
                    behaviours[i].OnHideForm(FormType.MessageBox);
                }
            }
        }

        OnAccept = null;
        OnDecline = null;
    }

    public void LoadLocation(string levelName)
    {
        if (Logger != null)
        {
            Logger.Send("LoadLocation " + levelName);
        }

        loadingType = LoadingType.Location;
        AssetBundleResource.TotalBytesDownloaded = 0;
        GuiForm waitform = null;
        if (openedForms.Count > 0)
        {
            waitform = Get(openedForms.Pop());
        }
        else if (Logger != null)
        {
            Logger.Send("FormManager.LoadLocation: Stack is empty");
        }
        if (waitform != null)
        {
            waitform.Hide();
        }

        UnsubscribeLobbyEvents();
        SubscribeLocationEvents();

        openedForms.Clear();
        GuiForm topForm = Get(FormType.Top);
        if (topForm != null)
        {
            topForm.Hide();
        }

        fromLocation = true;
        isLobbyFormShown = false;
        needAnimateFullScreen = false;
        SignsUpdated = false;

        SetLoadingImageVisible(true);
        ShowMessage(GetRealMessage("load_location"));

        ClearSprites();

        LobbyManager.Instance.Dispose();
        IAmmoManager.Instance.Dispose();
        if (entityManager != null)
        {
            entityManager.Dispose();
        }
        if (inputManager != null)
        {
            inputManager.Dispose();
        }
        if (fxManager != null)
        {
            fxManager.Dispose();
        }

        if (resourceManager != null)
        {
            resourceManager.UnloadFromQueue();
        }

        if (levelManager != null)
        {
            levelManager.LoadLocation(levelName);
        }
    }

    public void LoadLobby()
    {
        loadingType = LoadingType.Lobby;
        AssetBundleResource.TotalBytesDownloaded = 0;
        GuiForm waitform = null;
        if (openedForms.Count > 0)
        {
            waitform = Get(openedForms.Pop());
        }
        else if (Logger != null)
        {
            Logger.Send("FormManager.LoadLobby: Stack is empty");
        }
        if (waitform != null)
        {
            waitform.Hide();
        }

        UnsubscribeLocationEvents();
        SubscribeLobbyEvents();

        openedForms.Clear();
        GuiForm topForm = Get(FormType.Top);
        if (topForm != null)
        {
            topForm.Hide();
        }

        SignsUpdated = false;

        SetLoadingImageVisible(true);
        ShowMessage(GetRealMessage("load_lobby"));

        if (levelManager != null)
        {
            levelManager.Dispose();
        }
        IAmmoManager.Instance.Dispose();
        if (entityManager != null)
        {
            entityManager.Dispose();
        }
        if (fxManager != null)
        {
            fxManager.Dispose();
        }

        LobbyManager.Instance.ReturnToMenu();
        if (inputManager != null)
        {
            inputManager.Dispose();
        }

        if (resourceManager != null)
        {
            resourceManager.UnloadFromQueue();
        }

        isLoading = true;
    }

    public override void OnFocus(bool focus)
    {
        if (forceFullScreen && focus)
        {
            forceFullScreen = false;
            FullScreenOn();
        }

        if (openedForms.Count == 0)
        {
            return;
        }

        FormType curr = openedForms.Peek();
        GuiForm currForm = Get(curr);
        if (currForm != null)
        {
            currForm.OnFocus(focus);
        }
    }

    public void ShowInfoPanel(string message)
    {
        TopForm topForm = Get(FormType.Top) as TopForm;
        if (topForm != null)
        {
            topForm.SetInfoMessage(message);
        }
    }

    public void BlinkMoney(int gold, int diamonds)
    {
        TopForm topForm = Get(FormType.Top) as TopForm;
        if (topForm != null)
        {
            topForm.BlinkMoney(gold, diamonds);
        }
    }
    
    public bool IsChatActive()
    {
        return isChatActive;
    }

    public void ShowChat()
    {
        isChatActive = true;

        if (entityManager != null)
        {
            var hero = entityManager.Hero;
            if (hero != null)
            {
                var behaviours = hero.GetBehaviours();
                for (int i = 0; i < behaviours.Count; ++i)
                {
                    behaviours[i].OnChatShow();
                }
            }
        }

        inputManager.IsChatActive = isChatActive;
    }

    public void HideChat()
    {
        isChatActive = false;

        if (entityManager != null)
        {
            var hero = entityManager.Hero;
            if (hero != null)
            {
                var behaviours = hero.GetBehaviours();
                for (int i = 0; i < behaviours.Count; ++i)
                {
                    behaviours[i].OnChatHide();
                }
            }
        }

        inputManager.IsChatActive = isChatActive;
    }

    public static string GetRealMessage(string key)
    {
        switch (key)
        {
            case "load_lobby":
                return "Loading Lobby. Please wait...";
            case "load_location":
                return "Loading Map for the game. Please wait...";
            case "download_base_data":
                return "Downloading main pack of data. Please wait...";
            case "download_patch_data":
                return "Downloading extra pack of data. Please wait...";
        }

        return string.Empty;
    }

    public void SearchForGroup(GameType type, bool goToInstanceRightAway, bool skipSearchGroup)
    {
        needGoInstanceRightAway = goToInstanceRightAway;
        isSkipGroupSearch = skipSearchGroup;
        this.GameType = type;
        OnFriendGroupSearch(type, !goToInstanceRightAway);

        if (goToInstanceRightAway)
        {
            SearchForGroup();
        }
    }

    public void SearchForGroup()
    {
        PlaySound("btn_click");
        if (networkManager != null && networkManager.Lobby != null && this.GameType != GameType.None)
        {
            if (gameAnalytics != null)
            {
                gameAnalytics.SendEvent("StartGame", new Dictionary<String, String>() { { "GameType", this.GameType.ToString() }, { "PersonType", networkManager.Lobby.SelectedPerson.ToString() } });
            }
            networkManager.Lobby.SendSetFriendGroupReadyStatus(true, this.GameType);
        }
    }

    public void SetShopFilterAfterLocation(int filterId)
    {
        shopFilterFromLocation = filterId;
    }

    public bool IsFirstGameSession()
    {
        LocationForm form = Get(FormType.Location) as LocationForm;
        if (form != null)
        {
            return form.IsFisrtGameSession();
        }

        return false;
    }

    public void DisableOnFirstSession()
    {
        TopForm form = Get(FormType.Top) as TopForm;
        if (form != null)
        {
            form.DisableOnFirstSession();
        }
    }

    public void BirdLoad(string name, int id)
    {
        PersonsConfig.BirdDesc birdDesc = entityManager.Config.GetBirdDesc(name);
        if (birdDesc != null)
        {
            IAmmoManager.Instance.CreateLobbyBird(id, birdDesc.id, OnGuiBirdReady);
        }
    }

    public void DestroyBird(int birdId)
    {
        IAmmoManager.Instance.DestroyBird(birdId);
    }

    private void OnGuiBirdReady(object sender, INetworkManager networkManager)
    {
        EntityLoader loader = sender as EntityLoader;
        if (loader == null)
        {
            return;
        }

        if (loader.IsReady())
        {
            Entity bird = loader.Entity;
            if (bird != null)
            {
                GuiForm form = null;
                switch ((LobbyBirdId)bird.RpgData.Id)
                {
                    case LobbyBirdId.StartGameButton:
                        form = Get(FormType.Lobby);
                        break;
                    case LobbyBirdId.DeathMatchButton:
                    case LobbyBirdId.TeamModeButton:
                    case LobbyBirdId.TournamentButton:
                    case LobbyBirdId.DuelButton:
                    case LobbyBirdId.SurvivalButton:
                    case LobbyBirdId.GuildWarsButton:
                        form = Get(FormType.SelectGameMode);
                        break;
                    case LobbyBirdId.LobbyReward:
                        form = Get(FormType.Reward);
                        break;
                    case LobbyBirdId.CreatePersonButton:
                        form = Get(FormType.CreatePersonForm);
                        break;
                    case LobbyBirdId.InviteButton:
                    case LobbyBirdId.InviteFriendsButton:
                        form = Get(FormType.ShareWithFriends);
                        break;
                    case LobbyBirdId.ContinueButton:
                        form = Get(FormType.MessageBox);
                        break;
                    case LobbyBirdId.NotEnougthContinue:
                        form = Get(FormType.NotEnough);
                        break;
                    case LobbyBirdId.PauseButton:
                        form = Get(FormType.Pause);
                        break;
                    case LobbyBirdId.DailyRewardButton:
                        form = Get(FormType.DailyReward);
                        break;
                    case LobbyBirdId.SettingsControlContinue:
                        form = Get(FormType.SettingsControlsLocation);
                        break;
                    case LobbyBirdId.SettingsSoundContinue:
                        form = Get(FormType.SettingsSoundLocation);
                        break;
                    case LobbyBirdId.DailyQuestContinue:
                        form = Get(FormType.DailyQuestForm);
                        break;
                }

                if (form != null)
                {
                    Transform parent = form.GetBirdParentTransform(bird.RpgData.Id);
                    if (parent != null)
                    {
                        loader.transform.parent = parent;
                        loader.transform.localPosition = Vector3.zero;
                        loader.transform.localScale = new Vector3(160f, 160f, 160f);
                        bird.PushBehaviour(new LobbyBirdBehaviour());
                    }
                }
            }

            loader.OnViewChanged -= OnGuiBirdReady;
        }
    }

    public void LoadLobbyItems()
    {
        string path = pathBuilder.GetGuiItemsPath("WeaponUpgrade");
        resources.Add(path);

        IResource asset = resourceManager.GetAssetBundle(path);
        asset.OnReady += new EventHandler(OnWeaponUpgradeReady);
        asset.OnError += new EventHandler(OnWeaponUpgradeError);
        asset.Load();

        path = pathBuilder.GetGuiItemsPath("SmallRanks");
        resources.Add(path);

        asset = resourceManager.GetAssetBundle(path);
        asset.OnReady += new EventHandler(OnSmallRanksReady);
        asset.OnError += new EventHandler(OnSmallRanksError);
        asset.Load();
    }

    public void ClearSprites()
    {
        WeaponUpgradeIcons.Clear();
        PersonIcons.Clear();
        DailyIcons.Clear();
        SmallRankIcons.Clear();
    }

    public bool AreLobbyItemsReady()
    {
        if (ItemIcons.Count == 0 || RankIcons.Count == 0 || AchievementIcons.Count == 0)
        {
            return false;
        }

        if (WeaponUpgradeIcons.Count == 0 || PersonIcons.Count == 0 || DailyIcons.Count == 0 || SmallRankIcons.Count == 0)
        {
            return false;
        }

        return true;
    }

    private void OnWeaponUpgradeReady(object sender, EventArgs e)
    {
        var asset = sender as AssetBundleResource;
        if (asset == null)
        {
            return;
        }

        asset.OnReady -= new EventHandler(OnWeaponUpgradeReady);
        asset.OnError -= new EventHandler(OnWeaponUpgradeError);

        AssetBundle bundle = asset.Bundle;
        if (bundle == null)
        {
            return;
        }

        UnityEngine.Object[] items = bundle.LoadAll();

        if (items != null)
        {
            for (int i = 0; i < items.Length; ++i)
            {
                Sprite t = items[i] as Sprite;
                if (t == null) { continue; }

                if (t.name.Contains("Item_"))
                {
                    string[] temp = t.name.Replace("Item_", string.Empty).Split('_');
                    int id = 0;
                    int id1 = 0;

                    if (temp.Length == 2 && int.TryParse(temp[0], out id1) && int.TryParse(temp[1], out id))
                    {
                        Dictionary<int, Sprite> d = new Dictionary<int, Sprite>();
                        if (WeaponUpgradeIcons.ContainsKey(id))
                        {
                            d = WeaponUpgradeIcons[id];
                        }
                        d[id1] = t;
                        WeaponUpgradeIcons[id] = d;
                    }
                }
                else if (t.name.Contains("Person_"))
                {
                    string temp = t.name.Substring(t.name.IndexOf("_") + 1);
                    int tempId = 0;
                    if (int.TryParse(temp, out tempId))
                    {
                        PersonIcons.Add(tempId, t);
                    }
                }
                else if (t.name.Contains("daily_"))
                {
                    string temp = t.name.Substring(t.name.IndexOf("_") + 1);
                    int tempId = 0;
                    if (int.TryParse(temp, out tempId))
                    {
                        DailyIcons.Add(tempId, t);
                    }
                }
            }
        }
    }

    private void OnSmallRanksReady(object sender, EventArgs e)
    {
        var asset = sender as AssetBundleResource;
        if (asset == null)
        {
            return;
        }

        asset.OnReady -= new EventHandler(OnSmallRanksReady);
        asset.OnError -= new EventHandler(OnSmallRanksError);

        AssetBundle bundle = asset.Bundle;

        if (bundle == null)
        {
            return;
        }

        UnityEngine.Object[] items = bundle.LoadAll();
        if (items != null)
        {
            for (int i = 0; i < items.Length; ++i)
            {
                Sprite t = items[i] as Sprite;
                if (t == null)
                {
                    continue;
                }

                if (t.name.Contains("Rank_"))
                {
                    string temp = t.name.Substring(t.name.IndexOf("_") + 1);
                    int tempId = 0;
                    if (int.TryParse(temp, out tempId))
                    {
                        SmallRankIcons.Add(tempId, t);
                    }
                }
            }
        }
    }

    private void OnWeaponUpgradeError(object sender, EventArgs e)
    {
        var asset = sender as AssetBundleResource;
        if (asset == null)
        {
            return;
        }

        asset.OnReady -= new EventHandler(OnWeaponUpgradeReady);
        asset.OnError -= new EventHandler(OnWeaponUpgradeError);

        if (Logger != null)
        {
            Logger.Send("Can't load WeaponUpgrade");
        }
    }

    private void OnSmallRanksError(object sender, EventArgs e)
    {
        var asset = sender as AssetBundleResource;
        if (asset == null)
        {
            return;
        }

        asset.OnReady -= new EventHandler(OnSmallRanksReady);
        asset.OnError -= new EventHandler(OnSmallRanksError);

        if (Logger != null)
        {
            Logger.Send("Can't load SmallRanks");
        }
    }

    public void LoadScene(string sceneName, GuiSceneType type)
    {
        currentSceneName = sceneName;
        if (CanLoad(sceneName))
        {
            string path = pathBuilder.GetGuiPath(sceneName);
            resources.Add(path);
            SetState(sceneName, type, SceneState.Loading);

            IResource asset = resourceManager.GetSceneAssetBundle(path, sceneName);
            asset.OnReady += new EventHandler(OnGuiSceneReady);
            asset.OnError += new EventHandler(OnGuiSceneError);

            asset.Load();
        }
    }

    public bool IsReady(string sceneName)
    {
        SceneDesc item = null;
        if (scenes.TryGetValue(sceneName, out item))
        {
            if (item.State == SceneState.Ready) { return true; }
        }

        return false;
    }

    public bool IsReady(GuiSceneType type)
    {
        foreach (var item in scenes.Values)
        {
            if (item.Type == type && item.State == SceneState.Ready) { return true; }
        }

        return false;
    }

    private bool CanLoad(string sceneName)
    {
        SceneDesc scene = null;
        if (scenes.TryGetValue(sceneName, out scene))
        {
            if (scene.State == SceneState.WaitLoading || scene.State == SceneState.Failed) { return true; }
            return false;
        }

        return true;
    }

    private void SetState(string sceneName, GuiSceneType sceneType, SceneState sceneState)
    {
        SceneDesc sceneDesc = null;
        if (!scenes.TryGetValue(sceneName, out sceneDesc))
        {
            scenes.Add(sceneName, new SceneDesc() { State = sceneState, Type = sceneType });
        }
        else
        {
            sceneDesc.State = sceneState;
        }
    }

    private void SetState(string sceneName, SceneState sceneState)
    {
        SceneDesc sceneDesc = null;
        if (scenes.TryGetValue(sceneName, out sceneDesc))
        {
            sceneDesc.State = sceneState;
        }
    }


    private void OnGuiSceneReady(object sender, EventArgs e)
    {
        var resource = sender as SceneAssetBundleResource;
        resource.OnReady -= new EventHandler(OnGuiSceneReady);
        resource.OnError -= new EventHandler(OnGuiSceneError);
        SceneDesc item = null;
        if (scenes.TryGetValue(resource.Name, out item))
        {
            GameObject root = GameObject.Find(resource.Name);
            if (root == null)
            {
                resource.OnReady += new EventHandler(OnGuiSceneReady);
                resource.OnError += new EventHandler(OnGuiSceneError);
                resource.InstantiatePrefab();
            }
            else
            {
                Initialize(resource, root, item);
                SetState(resource.Name, SceneState.Ready);
            }
        }
    }

    private void Initialize(SceneAssetBundleResource resource, GameObject root, SceneDesc scene)
    {
        if (Logger != null)
        {
            Logger.Send(resource.Name + " loaded successfully");
        }

        UpdateSceneRoot(root);
        scene.Root = root;

        Transform music = Utils3D.FindTransformByName(root.transform, "MusicRoot");
        if (music != null)
        {
            if (scene.Type == GuiSceneType.Lobby || scene.Type == GuiSceneType.Start)
            {
                LobbyMusicSourceController controller = music.GetComponent<LobbyMusicSourceController>();
                if (controller != null)
                {
                    controller.Init(config, scene.Type == GuiSceneType.Start);
                }
            }
            else
            {
                musicSource = music.GetComponent<AudioSource>();
            }
        }


        Transform sound = Utils3D.FindTransformByName(root.transform, "SoundRoot");
        if (sound != null)
        {
            soundSource = sound.GetComponent<AudioSource>();
            soundSourceController = sound.GetComponent<SoundSourceController>();
            if (soundSourceController != null)
            {
                soundSourceController.InitConfig(config);
            }
        }

        Transform frameRoot = Utils3D.FindTransformByName(root.transform, "FrameRoot");
        if (frameRoot != null)
        {
            Dictionary<string, GameObject> list = new Dictionary<string, GameObject>();

            Transform tr = frameRoot.transform;

            int count = tr.childCount;

            for (int i = 0; i < count; i++)
            {
                Transform child = tr.GetChild(i);
                if (child != null)
                {
                    GameObject frameObj = child.gameObject;
                    if (frameObj != null)
                    {
                        frameObj.SetActive(false);
                        list.Add(frameObj.name, frameObj);
                    }
                }
            }

            if (list.Count > 0)
            {
                frames[scene.Type] = list;
            }
            else
            {
                frames.Remove(scene.Type);
            }
        }

        List<CreateFormHandler> handlers = null;
        if (this.factory.TryGetValue(scene.Type, out handlers))
        {
            for (int i = 0; i < handlers.Count; ++i)
            {
                CreateFormHandler handler = handlers[i];
                if (handler == null)
                {
                    continue;
                }

                GuiForm form = handler();
                if (form == null)
                {
                    continue;
                }

                if (forms.ContainsKey(form.Type))
                {
                    continue;
                }

                forms.Add(form.Type, form);
                Transform roots = Utils3D.FindTransformByName(root.transform, form.PrefabName);
                if (roots != null)
                {
                    form.PreInit(roots.gameObject, localizationManager);
                }
            }
        }
    }

    private void OnGuiSceneError(object sender, EventArgs e)
    {
        var resource = sender as SceneAssetBundleResource;
        if (resource == null)
        {
            return;
        }

        resource.OnReady -= new EventHandler(OnGuiSceneReady);
        resource.OnError -= new EventHandler(OnGuiSceneError);
        if (Logger != null)
        {
            Logger.Send("Failed to load " + resource.Name);
        }

        SetState(resource.Name, SceneState.Failed);
    }

    public void Unload(string sceneName)
    {
        SceneDesc scene = null;
        if (scenes.TryGetValue(sceneName, out scene))
        {
            var keysToRemove = new List<FormType>();
            foreach (var form in forms.Values)
            {
                if (form.Scene == scene.Type)
                {
                    form.Dispose();
                    keysToRemove.Add(form.Type);
                }
            }
            for (int i = 0; i < keysToRemove.Count; i++)
            {
                forms.Remove(keysToRemove[i]);
            }
            if (scene.Root != null)
            {
                UnityEngine.Object.Destroy(scene.Root);
                scene.Root = null;
            }
        }

        scenes.Remove(sceneName);
    }

    public void UnloadAll()
    {
        foreach (var form in forms.Values)
        {
            form.Dispose();
        }
        forms.Clear();
        foreach (var scene in scenes.Values)
        {
            if (scene.Root != null)
            {
                UnityEngine.Object.Destroy(scene.Root);
                scene.Root = null;
            }
        }

        if (resourceManager != null)
        {
            for (int i = 0; i < resources.Count; ++i)
            {
                resourceManager.Unload(resources[i]);
            }
        }
        resources.Clear();
        scenes.Clear();
    }

    public GuiForm Get(FormType type)
    {
        GuiForm form = null;
        if (forms.TryGetValue(type, out form))
        {
            return form;
        }

        return null;
    }

    public GameObject GetFrame(GuiSceneType type, string name)
    {
        Dictionary<string, GameObject> list = null;

        if (frames.TryGetValue(type, out list))
        {
            GameObject frame = null;

            if (list.TryGetValue(name, out frame))
            {
                if (frame != null)
                {
                    GameObject newFrame = GameObject.Instantiate(frame, Vector3.zero, Quaternion.identity) as GameObject;
                    if (newFrame != null)
                    {
                        return newFrame;
                    }
                }
                else if (Logger != null)
                {
                    Logger.Send("FormManager.GetFrame ~ Try to pass null into Instantiate()", ErrorLevel.error);
                }
            }
        }

        return null;
    }

    private static GameObject GetCanvas()
    {
        if (Canvas == null)
        {
            Canvas = GameObject.Find("Canvas");
        }

        return Canvas;
    }

    protected virtual void UpdateSceneRoot(GameObject root)
    {
        GameObject canvas = GetCanvas();
        root.transform.SetParent(canvas.transform, false);
        root.transform.localScale = Vector3.one;
        root.transform.localPosition = Vector3.zero;

        RectTransform rectTransform = root.transform as RectTransform;
        if (rectTransform != null)
        {
            rectTransform.anchoredPosition = Vector2.zero;
            rectTransform.sizeDelta = Vector2.zero;
        }
    }
    #region Sprites

    public bool UpdatePersonLocationIcon(Image img, int itemId)
    {
        Sprite r = GetPersonLocationIcon(itemId);

        if (r != null)
        {
            img.sprite = r;
            Material temp = null;
            if (AchieveRankAlphaChannel.TryGetValue(r.texture.name, out temp))
            {
                img.material = temp;
            }
            return true;
        }

        return false;
    }

    public bool UpdateItemIcon(Image img, int itemId)
    {
        Sprite r = GetItemIcon(itemId);

        if (r != null)
        {
            img.sprite = r;
            Material temp = null;
            if (ItemsAlphaChannel.TryGetValue(r.texture.name, out temp))
            {
                img.material = temp;
            }
            return true;
        }

        return false;
    }

    public bool UpdateAchieveIcon(Image img, int itemId)
    {
        Sprite r = GetAchievementIcon(itemId);

        if (r != null)
        {
            img.sprite = r;
            Material temp = null;
            if (AchieveRankAlphaChannel.TryGetValue(r.texture.name, out temp))
            {
                img.material = temp;
            }
            return true;
        }

        return false;
    }

    public bool UpdateRankIcon(Image img, int itemId)
    {
        Sprite r = GetRankIcon(itemId);

        if (r != null)
        {
            img.sprite = r;
            Material temp = null;
            if (AchieveRankAlphaChannel.TryGetValue(r.texture.name, out temp))
            {
                img.material = temp;
            }
            return true;
        }

        return false;
    }

    public bool UpdateWeaponUpgradeIcon(Image img, int wuId)
    {
        Sprite r = GetWeaponUpgradeIcon(wuId);

        if (r != null)
        {
            img.sprite = r;
            img.material = null;
            return true;
        }

        return false;
    }

    public bool UpdateSocialIcon(Image img, int itemId)
    {
        Sprite r = GetSocialIcon(itemId);

        if (r != null)
        {
            img.sprite = r;
            Material temp = null;
            if (AchieveRankAlphaChannel.TryGetValue(r.texture.name, out temp))
            {
                img.material = temp;
            }
            return true;
        }

        return false;
    }

    public bool UpdateSocialIcon(Image img, string scId)
    {
        Sprite r = GetSocialIcon(scId);

        if (r != null)
        {
            img.sprite = r;
            Material temp = null;
            if (AchieveRankAlphaChannel.TryGetValue(r.texture.name, out temp))
            {
                img.material = temp;
            }
            return true;
        }

        return false;
    }

    private Sprite GetPersonLocationIcon(int itemId)
    {
        if (PersonLocationIcons.ContainsKey(itemId)) { return PersonLocationIcons[itemId]; }

        return null;
    }

    public Sprite GetPersonIcon(int itemId)
    {
        if (PersonIcons.ContainsKey(itemId)) { return PersonIcons[itemId]; }

        return null;
    }

    private Sprite GetItemIcon(int itemId)
    {
        if (ItemIcons.ContainsKey(itemId)) { return ItemIcons[itemId]; }

        return null;
    }

    private Sprite GetRankIcon(int rankId)
    {
        if (RankIcons.ContainsKey(rankId)) { return RankIcons[rankId]; }

        return null;
    }

    public Sprite GetSmallRankIcon(int rankId)
    {
        if (SmallRankIcons.ContainsKey(rankId)) { return SmallRankIcons[rankId]; }

        return null;
    }

    private Sprite GetWeaponUpgradeIcon(int wuId)
    {
        if (playerData == null || playerData.LoginInfo == null)
        {
            return null;
        }

        if (WeaponUpgradeIcons.ContainsKey(wuId) && WeaponUpgradeIcons[wuId].ContainsKey(playerData.LoginInfo.SelectedPersonType))
        {
            return WeaponUpgradeIcons[wuId][playerData.LoginInfo.SelectedPersonType];
        }

        return null;
    }

    private Sprite GetSocialIcon(string scId)
    {
        switch (scId)
        {
            case "facebook": // Номер "1"
                return GetSocialIcon(1);
            case "twitter": // Номер "2"
                return GetSocialIcon(2);
            case "vkontakte": // Номер "3"
                return GetSocialIcon(3);
            case "odnoklassniki": // Номер "4"
                return GetSocialIcon(4);
            case "whatsup": // Номер "5"
                return GetSocialIcon(5);
            case "getthegun": // Номер "6"
                return GetSocialIcon(6);
            case "mailru": // Номер "7"
                return GetSocialIcon(7);
            case "miniplay": // Номер "8"
                return GetSocialIcon(8);
            case "rbkgames": // Номер "9"
                return GetSocialIcon(9);
            case "kongregate": // Номер "10"
                return GetSocialIcon(10);
            case "yahoo": // Номер "11"
                return GetSocialIcon(11);
            case "nkpl": // Номер "12"
                return GetSocialIcon(12);
            case "draugiem": // Номер "13"
                return GetSocialIcon(13);
            case "playvis": // Номер "14" 
                return GetSocialIcon(14);
            case "playvision": // Номер "14" 
                return GetSocialIcon(14);
            default:
                return null;
        }
    }

    private Sprite GetSocialIcon(int scId)
    {
        if (SocialIcons.ContainsKey(scId)) { return SocialIcons[scId]; }

        return null;
    }

    public Sprite GetDailyIcon(int scId)
    {
        if (DailyIcons.ContainsKey(scId)) { return DailyIcons[scId]; }

        return null;
    }

    public string GetWeaponUpgradeDescription(int wuId)
    {
        if (localizationManager == null || playerData == null || playerData.LoginInfo == null)
        {
            return string.Empty;
        }

        return localizationManager.MessageTemplatesStorage.getWUDescr((uint)(wuId + playerData.LoginInfo.SelectedPersonType * 10));
    }

    public string GetPersonDosierInfo(int id)
    {
        if (localizationManager == null || playerData == null || playerData.LoginInfo == null)
        {
            return string.Empty;
        }

        return localizationManager.MessageTemplatesStorage.getPersonInfo((uint)(id + playerData.LoginInfo.SelectedPersonType * 10));
    }
    #endregion ~Sprites

    #region Loader for sprites
    private void LoadItems(string name)
    {
        string path = pathBuilder.GetGuiItemsPath(name);

        if (preloadManager == null || !preloadManager.IsLoading(path))
        {
            IResource asset = resourceManager.GetAssetBundle(path);
            asset.OnReady += new EventHandler(OnGuiItemsReady);
            asset.OnError += new EventHandler(OnGuiItemsError);
            asset.CustomData = name;
            asset.Load();
        }
        else if (preloadManager.IsReady(path))
        {
            IResource asset = resourceManager.GetAssetBundle(path);
            AssetBundleResource resource = asset as AssetBundleResource;
            InitGuiItem(resource);
        }
        else if (Logger != null)
        {
            Logger.Send("Loading ~ Asset " + path + " must be ready", ErrorLevel.error);
        }
    }

    private Dictionary<int, Sprite> GetItemsDictionary(string name)
    {
        switch (name)
        {
            case "Achievements_Ranks_Android":
                return AchievementIcons;
            case "Items_Android":
                return ItemIcons;
            case "SmallRanks":
                return SmallRankIcons;
        }

        return null;
    }

    private Dictionary<string, Material> GetItemChannels(string name)
    {
        switch (name)
        {
            case "Items_Android":
                return ItemsAlphaChannel;
            case "Achievements_Ranks_Android":
                return AchieveRankAlphaChannel;
        }

        return null;
    }

    private void InitGuiItem(AssetBundleResource r)
    {
        AssetBundle bundle = r.Bundle;

        if (bundle == null)
        {
            return;
        }
        string name = r.CustomData.ToString();
        Dictionary<int, Sprite> dict = GetItemsDictionary(name);
        if (dict == null)
        {
            return;
        }

        UnityEngine.Object[] items = bundle.LoadAll();
        if (items == null)
        {
            return;
        }

        for (int i = 0; i < items.Length; ++i)
        {
            Material t = items[i] as Material;
            if (t == null)
                continue;

            Dictionary<string, Material> AlphaChannel = GetItemChannels(name);
            if (AlphaChannel != null)
            {
                if (!AlphaChannel.ContainsKey(t.name))
                {
                    ILogger.Instance.Send("Add ETC1 material: " + t.name);
                    AlphaChannel.Add(t.name, t);
                }
            }
        }

        for (int i = 0; i < items.Length; ++i)
        {
            Sprite t = items[i] as Sprite;
            if (t == null) { continue; }

            if (t.name.Contains("Person_"))
            {
                int id = -1;
                if (int.TryParse(t.name.Replace("Person_", string.Empty), out id))
                {
                    if (!PersonLocationIcons.ContainsKey(id))
                    {
                        PersonLocationIcons.Add(id, t);
                    }
                    else
                    {
                        Logger.Send("OnGuiItemsReady key already exists", t.name, ErrorLevel.warning);
                    }
                }

                continue;
            }

            if (t.name.Contains("Social_"))
            {
                int id = -1;
                if (int.TryParse(t.name.Replace("Social_", string.Empty), out id))
                {
                    if (!SocialIcons.ContainsKey(id))
                    {
                        SocialIcons.Add(id, t);
                    }
                    else
                    {
                        Logger.Send("OnGuiItemsReady key already exists", t.name, ErrorLevel.warning);
                    }
                }

                continue;
            }

            if (t.name.Contains("Rank_"))
            {
                int id = -1;
                if (int.TryParse(t.name.Replace("Rank_", string.Empty), out id))
                {
                    if (!RankIcons.ContainsKey(id))
                    {
                        RankIcons.Add(id, t);
                    }
                    else
                    {
                        Logger.Send("OnGuiItemsReady key already exists", t.name, ErrorLevel.warning);
                    }
                }

                continue;
            }

            string temp = t.name.Substring(t.name.IndexOf("_") + 1);

            int tempId = 0;
            if (int.TryParse(temp, out tempId))
            {
                if (!dict.ContainsKey(tempId))
                {
                    dict.Add(tempId, t);
                }
                else
                {
                    Logger.Send("OnGuiItemsReady key already exists", t.name, ErrorLevel.warning);
                }
            }
            else if (Logger != null)
            {
                Logger.Send("Can't add item " + t.name, ErrorLevel.error);
            }
        }
    }

    private void OnGuiItemsReady(object sender, EventArgs e)
    {
        var asset = sender as AssetBundleResource;
        if (asset == null)
        {
            return;
        }

        asset.OnReady -= new EventHandler(OnGuiItemsReady);
        asset.OnError -= new EventHandler(OnGuiItemsError);
        InitGuiItem(asset);
    }

    private void OnGuiItemsError(object sender, EventArgs e)
    {
        var asset = sender as AssetBundleResource;
        if (asset == null)
        {
            return;
        }

        asset.OnReady -= new EventHandler(OnGuiItemsReady);
        asset.OnError -= new EventHandler(OnGuiItemsError);

        if (Logger != null)
        {
            Logger.Send("Can't load " + asset.CustomData.ToString());
        }
    }

    private Sprite GetAchievementIcon(int achId)
    {
        if (AchievementIcons.ContainsKey(achId))
        {
            return AchievementIcons[achId];
        }

        return null;
    }

    public void LoadPersistentItems()
    {
        if (ItemIcons.Count == 0)
        {
            LoadItems("Items_Android");
        }
        if (AchievementIcons.Count == 0)
        {
            LoadItems("Achievements_Ranks_Android");
        }
    }
    #endregion ~Load Sprites

    #region Resolution Control
    private void FullScreenOn()
    {
        prev.width = Screen.width;
        prev.height = Screen.height;

        ILogger.Instance.Send("FullScreenOn: w = " + Screen.currentResolution.width + ", h = " + Screen.currentResolution.height);
        // Set resolution
        Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);

        isFullScreen = true;
    }

    private void FullScreenOff()
    {
        if (prev.width == 0 || prev.height == 0)
        {
            prev.width = Screen.width;
            prev.height = Screen.height;
            if (prev.width == 0 || prev.height == 0)
            {
                prev.width = 1024;
                prev.height = 768;
            }
        }

        ILogger.Instance.Send("FullScreenOff: w = " + prev.width + ", h = " + prev.height);

        Screen.SetResolution(prev.width, prev.height, false);
        isFullScreen = false;
    }
    #endregion ~ResolutionControl

    private void StartLoadingGuiAuth(object sender, EventArgs args)
    {
        LoadScene(AuthGuiName, GuiSceneType.Auth);
    }

    public bool IsAuthGuiReady()
    {
        return IsReady(AuthGuiName);
    }

    public void StartLoadingGuiTutorial()
    {
        if (config != null && config.Settings != null)
        {
            LoadScene(TutorialGuiName, GuiSceneType.Tutorial);
            needShowTutorial = true;
        }
    }

    private void UpdateTutorial()
    {
        if (config != null && needShowTutorial)
        {
            if (IsReady(GuiSceneType.Tutorial))
            {
                //TutorialStart
                GuiForm guiForm = Get(FormType.TutorialForm);
                if (guiForm != null)
                {
                    TutorialForm tutorialForm = guiForm as TutorialForm;
                    if (tutorialForm != null)
                    {
                        tutorialForm.Show();
                    }
                }
                needShowTutorial = false;
            }
        }
    }

    public bool IsTutorialReady()
    {
        return IsReady(GuiSceneType.Tutorial);
    }

    public void SetCursorManager(CursorManager cursorManager)
    {
        this.cursorManager = cursorManager;
    }

    public bool IsTutorialActive()
    {
        GuiForm guiForm = Get(FormType.TutorialForm);
        if (guiForm != null)
        {
            TutorialForm tutorialForm = guiForm as TutorialForm;
            if (tutorialForm != null)
            {
                return tutorialForm.IsTutorialActive();
            }
        }
        return false;
    }

    public void ShowLoginForm()
    {
        if (openedForms.Count > 0)
        {
            GuiForm waitform = Get(openedForms.Pop());

            if (waitform != null)
            {
                waitform.Hide();
            }
        }

        openedForms.Clear();

        GuiForm topForm = Get(FormType.Top);
        if (topForm != null)
        {
            topForm.Hide();
        }

        SetLoadingImageVisible(false);
        ShowMessage(string.Empty);

        LoginForm login = Get(FormType.Login) as LoginForm;
        login.Show();
    }

    public void HideLoginForm()
    {
        LoginForm login = Get(FormType.Login) as LoginForm;
        login.Hide();
    }

    private void OnShowVideoFormResponse(int amount, CurrencyShopType currency)
    {
        
    }
}
