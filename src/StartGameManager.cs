/*
 * Bootstraps the Unity client from one scene component. Start builds the platform-specific config,
 * path builder, logger, profiler, resource and localization managers and registers network codecs,
 * then loads the config either from the web page through a script callback or from the main XML
 * stream. Callbacks carry the chain on: through a version loader on web, directly on desktop, or
 * through a client version check and data update on mobile, each reaching InitTransportManager and
 * authentication, after which CreateManagers builds the remaining managers and OnStart starts
 * them. Most managers go into the managers list, which the Unity frame, pause, focus and quit
 * callbacks walk in insertion order, and several are also published as static singletons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;
using Assets.Scripts.Utils;


[Obfuscation(Exclude = true, ApplyToMembers = false)]
class StartGameManager : MonoBehaviour
{
	protected ILogger logger;
	protected AppConfig cfg;
	protected ResourceManager resourceManager;
	protected PathBuilder pathBuilder;
	private GameObject versionLoader;
	private Profiler profiler;
	private ExternalInterface javaScript;
	protected GameAnalytics gameAnalytics;

	private FormManager formManager;
	private LoadingScreenControl loadingScreenControl;
	private PlayerPersistentData persistentData;
	private FxManager fxManager;
	private IAchievementNotifier achievementNotifier;
	private MobileUpdateManager updateManager;
	private YandexMetrica metrica;
	private AndroidPayWebRequest webRequest;
	private AndroidHttpsHelper httpsHelper;
    private IRateAppManager rateApp;
	private FyberMobileIntegration fyber;
	private AndroidPushNotificationManager pushManager; 

	/// <summary>
	/// Every per-frame and lifecycle dispatch walks this list in insertion order, so managers added
	/// first are started, updated and disposed first; entries may be null and are skipped.
	/// </summary>
	protected List<IGameManager> managers = new List<IGameManager>();
	
	/// <summary>
	/// Display string built in Start as "v" plus cfg.Version, for example "v1.2" for version "1.2",
	/// and pushed to the Version label by Update.
	/// </summary>
	private String version = String.Empty;

	#region Fps
	Text fpsText;
	Text verText;
	Text patchText;
	private int frameCount; 
	private float dt; 
	private float fps; 
	/// <summary>
	/// Number of FPS samples per second; with 4 the measuring window is 1/4 = 0.25 s.
	/// </summary>
	private float updateRate = 4f;
	private float fpsTime;
	#endregion
	
	/// <summary>
	/// Registers serializer and deserializer pairs with uLink for every type sent over the network,
	/// and must run before any transport or network manager is created. Each closed generic list,
	/// such as List&lt;ShopItem&gt;, is a distinct type from its element, so it gets its own entry
	/// built by BitStreamHelper from the element's functions.
	/// </summary>
	void uLinkCodecsRegister()
	{
		SubscribeManager.RegisterBitStreamCodecs();
		Assets.Scripts.InstanceServer.GameStatistics.Instance.RegisterBitStreamCodecs();
		PersonDataReceiver.RegisterBitStreamCodecs();		
		LobbyLoginInfo.RegisterBitStreamCodecs();
		LobbyLogin.LoginBonusInfo.RegisterBitStreamCodecs();
		ClientTournamentPrize.RegisterBitStreamCodecs();
		GameTypeInfo.RegisterBitStreamCodecs();

		uLink.BitStreamCodec.Add<ShopItem>(ShopItem.DeSerialize, ShopItem.Serialize);
		uLink.BitStreamCodec.Add<ShopItems>(ShopItems.DeSerialize, ShopItems.Serialize);
		uLink.BitStreamCodec.Add<System.Collections.Generic.List<ShopItem>>(BitStreamHelper.GetListDeserializer<ShopItem>(ShopItem.DeSerialize), BitStreamHelper.GetListSerializer<ShopItem>(ShopItem.Serialize));
		uLink.BitStreamCodec.Add<BagIcons>(BagIcons.DeSerialize, BagIcons.Serialize);
		uLink.BitStreamCodec.Add<FilterInfo>(FilterInfo.DeSerialize, FilterInfo.Serialize);
		uLink.BitStreamCodec.Add<FilterInfos>(FilterInfos.DeSerialize, FilterInfos.Serialize);
		uLink.BitStreamCodec.Add<RankInfo>(RankInfo.DeSerialize, RankInfo.Serialize);
		uLink.BitStreamCodec.Add<RankList>(RankList.DeSerialize, RankList.Serialize);
		uLink.BitStreamCodec.Add<LoginsInfoData>(LoginsInfoData.DeSerialize, LoginsInfoData.Serialize);

		uLink.BitStreamCodec.Add<FriendGiftStatus>(FriendGiftStatus.DeSerialize, FriendGiftStatus.Serialize);
		uLink.BitStreamCodec.Add<FriendGiftStatuses>(FriendGiftStatuses.DeSerialize, FriendGiftStatuses.Serialize);
		uLink.BitStreamCodec.Add<FriendGroupInfo>(FriendGroupInfo.DeSerialize, FriendGroupInfo.Serialize);
		uLink.BitStreamCodec.Add<FriendGroupInfos>(FriendGroupInfos.DeSerialize, FriendGroupInfos.Serialize);
		uLink.BitStreamCodec.Add<WeaponInfoCollection>(WeaponInfoCollection.DeSerialize, WeaponInfoCollection.Serialize);

		uLink.BitStreamCodec.Add<PersonsGroupInfo>(PersonsGroupInfo.DeSerialize, PersonsGroupInfo.Serialize);

		uLink.BitStreamCodec.Add<FriendGuildInfo>(FriendGuildInfo.DeSerialize, FriendGuildInfo.Serialize);
		uLink.BitStreamCodec.Add<FriendGuildInfos>(FriendGuildInfos.DeSerialize, FriendGuildInfos.Serialize);
		uLink.BitStreamCodec.Add<Guild>(Guild.DeSerialize, Guild.Serialize);

		uLink.BitStreamCodec.Add<LoginGuild>(LoginGuild.DeSerialize, LoginGuild.Serialize);
		uLink.BitStreamCodec.Add<List<LoginGuild>>(BitStreamHelper.GetListDeserializer<LoginGuild>(LoginGuild.DeSerialize), BitStreamHelper.GetListSerializer<LoginGuild>(LoginGuild.Serialize));

		uLink.BitStreamCodec.Add<DORRENIXFriendList>(DORRENIXFriendList.DeSerialize, DORRENIXFriendList.Serialize);
		uLink.BitStreamCodec.Add<DailyQuest>(DailyQuest.DeSerialize, DailyQuest.Serialize);
		uLink.BitStreamCodec.Add<List<DailyQuest>>(BitStreamHelper.GetListDeserializer<DailyQuest>(DailyQuest.DeSerialize), BitStreamHelper.GetListSerializer<DailyQuest>(DailyQuest.Serialize));
		uLink.BitStreamCodec.Add<DailyBonuses>(DailyBonuses.DeSerialize, DailyBonuses.Serialize);

		uLink.BitStreamCodec.Add<GuildWarTeamInfo>(GuildWarTeamInfo.DeSerialize, GuildWarTeamInfo.Serialize);
		uLink.BitStreamCodec.Add<GuildWarGroupsInfos>(GuildWarGroupsInfos.DeSerialize, GuildWarGroupsInfos.Serialize);

		uLink.BitStreamCodec.Add<Reward>(Reward.DeSerialize, Reward.Serialize);
		uLink.BitStreamCodec.Add<List<Reward>>(BitStreamHelper.GetListDeserializer<Reward>(Reward.DeSerialize), BitStreamHelper.GetListSerializer<Reward>(Reward.Serialize));
		uLink.BitStreamCodec.Add<RewardGroup>(RewardGroup.DeSerialize, RewardGroup.Serialize);
		uLink.BitStreamCodec.Add<List<RewardGroup>>(BitStreamHelper.GetListDeserializer<RewardGroup>(RewardGroup.DeSerialize), BitStreamHelper.GetListSerializer<RewardGroup>(RewardGroup.Serialize));

		uLink.BitStreamCodec.Add<ClientSocialInfo>(ClientSocialInfo.DeSerialize, ClientSocialInfo.Serialize);

		RatingList.RegisterBitStreamCodecs();
		PlayerRatingList.RegisterBitStreamCodecs();
		ClientRpcListener.RegisterBitStreamCodecs();
        LobbyRpcListener.RegisterBitStreamCodecs();
	}

	private static StartGameManager instance = null;
	private void Awake()
	{
		// Awake runs before any Start, so Instance is available to other components from their
		// Start onward; if several instances awake, the last one wins.
		instance = this;
	}

	public static StartGameManager Instance
	{
		get { return instance; }
	}

	/// <summary>
	/// Builds the core services in dependency order and ends by calling StartGame, which begins the
	/// asynchronous config load. On web, WebAppConfig and WebPathBuilder are used; otherwise
	/// cfg.Mobile is read straight after construction, before any config file is read, so its value
	/// comes from the AppConfig constructor, and it selects a persistent-path builder on mobile.
	/// </summary>
	protected virtual void Start() 
	{
        if (AppConfig.GetCurrentPlatform() == TargetPlatform.Web)
        {
            cfg = new WebAppConfig();
            pathBuilder = new WebPathBuilder(cfg);
        }
        else
        {
            cfg = new AppConfig();

            if (cfg.Mobile)
            {
                pathBuilder = new PersistentPathBuilder(cfg);
            }
            else
            {
                pathBuilder = new PathBuilder(cfg);
            }
        }

		AppConfig.Set(cfg);

        // Set before the version reader, resource manager and localization manager below are built
        // from cfg.
        cfg.DecryptStreamingAssets = true;
		
		// read build version and set this version to global config
		var versionReader = new BuildVersionReader(pathBuilder);
		cfg.Version = versionReader.Read();
		
		version = "v" + cfg.Version;
		
		logger = new CommonLogger(cfg, this.gameObject);
		// Published globally because later callbacks, such as the client version handlers, log
		// through ILogger.Instance rather than the field.
		ILogger.SetInstance(logger);

		profiler = new Profiler(logger);
		managers.Add(profiler);

		// Codecs are registered here, ahead of the resource manager and every network-facing
		// manager created later.
		uLinkCodecsRegister();

		var loadingScheduler = new LoadingScheduler(cfg, logger);
		resourceManager = new ResourceManager(logger, loadingScheduler, cfg, profiler);
		managers.Add(resourceManager);

        GameObject fpsObj = GameObject.Find("Fps");
		if (fpsObj != null) fpsText = fpsObj.GetComponent<Text>();
		
		GameObject verObj = GameObject.Find("Version");
		if (verObj != null) verText = verObj.GetComponent<Text>();

		GameObject patchObj = GameObject.Find("Patch");
		if (patchObj != null) patchText = patchObj.GetComponent<Text>();
		
		persistentData = new PlayerPersistentData();
		
		loadingScreenControl = gameObject.AddComponent<LoadingScreenControl>();
		loadingScreenControl.Init(logger);

		var localizationManager = new LocalizationManager(logger, pathBuilder, resourceManager, cfg);
		LocalizationManager.SetInstance(localizationManager);
		managers.Add(localizationManager);
		
		// Runs last so the localization manager is already registered when config loading begins.
		StartGame(resourceManager, pathBuilder);
	}

	/// <summary>
	/// Builds every gameplay and network manager after authentication (desktop and web) or after
	/// the data update (mobile). Order matters: each constructor receives managers created above
	/// it, for example AmmoManager takes the entity and fx managers, and each singleton is set
	/// right after construction so later code can reach it through Instance.
	/// </summary>
	private void CreateManagers()
	{
		var behavioursPool = new BehavioursPool();

		fxManager = new FxManager(resourceManager, pathBuilder, cfg, logger);
		IFxManager.SetInstance(fxManager);
		managers.Add(fxManager);

        var entityManager = new EntityManager(resourceManager, behavioursPool, pathBuilder, logger, cfg);
		IEntityManager.SetInstance(entityManager);
		managers.Add(entityManager);

        var ammoManager = new AmmoManager(entityManager, logger, fxManager, cfg);
		IAmmoManager.SetInstance(ammoManager);
		managers.Add(ammoManager);

		var localizationManager = LocalizationManager.Instance;


        metrica = new AndroidYandexMetrica (logger, cfg);
		managers.Add(metrica);

        httpsHelper = new AndroidHttpsHelper( logger);
        managers.Add( httpsHelper);
		// Added as a component, not to managers, so Unity drives it directly rather than the
		// dispatch loops.
		webRequest = gameObject.AddComponent<AndroidPayWebRequest>();

        
        pushManager = new AndroidPushNotificationManager ( logger, cfg);
        managers.Add (pushManager);

        rateApp = new AndroidRateAppManager ( logger);
        managers.Add ( rateApp);

        var trackReferrerService = new TrackReferrerService(logger, cfg);
        managers.Add(trackReferrerService);
        
        var nicknameVerificator = new NicknameVerificator(localizationManager, resourceManager, pathBuilder);

	
		achievementNotifier = new AndroidAchievementNotifier( logger, pushManager, cfg);
		if (achievementNotifier != null)
		{
			managers.Add(achievementNotifier);
		}
		// The null arguments are left unset.
		var networkManager = new NetworkManager(logger, entityManager, resourceManager, pathBuilder, 
			cfg, fxManager, null, 
			ammoManager, null, null,
			persistentData, 
			null, // social manager
			achievementNotifier,
			localizationManager,
			metrica
			);
		managers.Add(networkManager);
		INetworkManager.SetInstance(networkManager);

		
		// javaScript is assigned only in the web branch of StartGame, so on other platforms this
		// and FormManager receive null.
		var socialNetworkManager = new SocialNetworkManager(logger, javaScript, cfg, networkManager);
		managers.Add(socialNetworkManager);
		SocialNetworkManager.SetInstance(socialNetworkManager);

		// ClientTransportManager must sit on this same GameObject; the lobby and transport are
		// wired both ways here, entering a game instance and connecting to the lobby.
		ClientTransportManager transportManager = GetComponent<ClientTransportManager>();
		networkManager.Lobby.OnEnterGame += transportManager.OnReciveEnterToInstanceData;
		
		transportManager.OnConnectedLobby += networkManager.Lobby.OnConnectedToLobby;
		
		// Keyboard configurations get the web input variant; the chosen instance is published as
		// the UserInputManager singleton.
		UserInputManager userInputManager = null;
		if (cfg.UseKeyboard)
		{
			userInputManager = new WebUserInputManager(entityManager, behavioursPool, logger, cfg, fxManager);
		}
		else
		{
			userInputManager = new UserInputManager(entityManager, behavioursPool, logger, cfg, fxManager);
		}
		
		UserInputManager.SetInstance(userInputManager);
		managers.Add(userInputManager);

		var preloadManager = new PreloadManager(resourceManager, pathBuilder, logger); 
	
		fyber = new FyberMobileIntegration(logger, transportManager);
		IFyberIntegration.SetInstance(fyber);
		managers.Add(fyber);

		
		formManager = new FormManager( resourceManager, userInputManager, pathBuilder, logger, cfg,
			entityManager, networkManager, ammoManager, fxManager, 
			localizationManager, profiler, javaScript, gameAnalytics,
			persistentData, nicknameVerificator,
			preloadManager, loadingScreenControl, transportManager,
			achievementNotifier, fyber, metrica, webRequest, socialNetworkManager ,rateApp);
		managers.Add(formManager);
		FormManager.SetInstance(formManager);
        
		// Stays null without keyboard input and is passed as null to SetCursorManager and to the
		// level and lobby managers.
		CursorManager cursorManager = null; 
		if (cfg.UseKeyboard)
		{
			cursorManager = new CursorManager(logger, formManager, resourceManager, pathBuilder);
			managers.Add(cursorManager);
		}
        
		formManager.SetCursorManager(cursorManager);

		TutorialManager tutorialManager = null;

		var levelManager = new LevelManager(resourceManager, entityManager, formManager, transportManager, networkManager, pathBuilder, logger, cfg, cursorManager, profiler, true, gameAnalytics, persistentData, localizationManager, preloadManager,tutorialManager);
		managers.Add(levelManager);

		var lobbyManager = new LobbyManager(resourceManager, entityManager, formManager, pathBuilder, transportManager, networkManager, logger, cfg, cursorManager, profiler, persistentData, gameAnalytics,fyber);
		managers.Add(lobbyManager);
		LobbyManager.SetInstance(lobbyManager);
		
        AntiSpeedHack antiSpeedHack = new AntiSpeedHack(logger,networkManager, entityManager);
		// When the speed check asks to kick the user, the handler below disconnects through the
		// transport manager.
		antiSpeedHack.OnKickUser += new EventHandler(antiSpeedHackOnKickUser);
		managers.Add(antiSpeedHack);

		LoginManager.SetInstance(new LoginManager());

		VibrationManager.SetInstance(new VibrationManager());
		
		// Assigned after construction because LevelManager is built after FormManager;
		// tutorialManager is null at this point.
		formManager.levelManager = levelManager;
		formManager.tutorialManager = tutorialManager;
		networkManager.tutorialManager = tutorialManager;

	}
    
    void antiSpeedHackOnKickUser(object sender, EventArgs e)
    {
        ClientTransportManager transportManager = GetComponent<ClientTransportManager>();
        transportManager.KickUser();
    }

	/// <summary>
	/// Web asks the hosting page for its config: the callback is registered before the call, and
	/// the prefix in the JSON options names that same callback so the reply reaches
	/// OnWebConfigReady. Other platforms load the main XML as a stream resource, with handlers
	/// attached before Load is called.
	/// </summary>
	protected virtual void StartGame(IResourceManager resourceManager, IPathBuilder pathBuilder)
	{
		if (AppConfig.GetCurrentPlatform() == TargetPlatform.Web)
		{
			var camera = Utils3D.FindCamera();
			javaScript = camera.GetComponent<ExternalInterface>();
			javaScript.Init(logger);
			
			javaScript.RegisterCallback("onGetAppConfig", OnWebConfigReady);	
			javaScript.CallExternalFunction("clientAction", "config", "{}", "{\"prefix\":\"onGetAppConfig\"}");
		}
		else
		{
			var configResource = resourceManager.GetStreamXml(pathBuilder.GetMainXml());
			configResource.OnReady += OnConfigReady;
			configResource.OnError += OnConfigError;
			configResource.Load();
		}
	}

	/// <summary>
	/// args[0] holds the page's config as JSON text; the logger is initialized only after cfg has
	/// been read, then analytics, then a temporary VersionLoader GameObject whose outcome decides
	/// whether the transport starts.
	/// </summary>
	private void OnWebConfigReady(params object[] args)
	{
		cfg.Read(new JsonResource(logger, args[0].ToString()));
		if(logger != null)
			logger.Init();
		
		initAnalytics();
		
		versionLoader = new GameObject("VersionLoader");
		VersionLoader vl = versionLoader.AddComponent<VersionLoader>();
		vl.Init(pathBuilder, logger);
		vl.OnReady += new EventHandler(OnVersionReady);
		vl.OnError += new EventHandler(OnVersionError);

	}
	
	/// <summary>
	/// Analytics needs a GameAnalytics component on the camera; if it is disabled or missing,
	/// gameAnalytics stays null and every later analytics call is skipped by its null check.
	/// </summary>
	private void initAnalytics()
	{
		if (cfg.AnalyticsEnable)
		{
			var camera = Utils3D.FindCamera();
			gameAnalytics = camera.GetComponent<GameAnalytics>();
			
			if (gameAnalytics != null)
				gameAnalytics.Init(cfg, logger, null);
		}
		else
		{
            if (logger != null)
            {
                logger.Send("Analytics is disabled");
            }
		}
	}

	/// <summary>
	/// Detaches both handlers, destroys the temporary loader object and starts the transport using
	/// the device identifier as login id.
	/// </summary>
	private void OnVersionReady(object sender, EventArgs e)
	{
		VersionLoader vl = sender as VersionLoader;
		if (vl != null)
		{
			vl.OnReady -= OnVersionReady;
			vl.OnError -= OnVersionError;
		} 
		
		Destroy(versionLoader);
		versionLoader = null;
		
		InitTransportManager(SystemInfo.deviceUniqueIdentifier);
		
	}

	/// <summary>
	/// Logs and cleans up like OnVersionReady, but does not start the transport.
	/// </summary>
	private void OnVersionError(object sender, EventArgs e)
	{
		VersionLoader vl = sender as VersionLoader;
		if (vl != null)
		{
			vl.OnReady -= OnVersionReady;
			vl.OnError -= OnVersionError;
		} 
		
		if (logger != null)
		{
			logger.Send("Can't read version");
		}
		
		Destroy(versionLoader);
		versionLoader = null;
	}
	
	/// <summary>
	/// Applies the main XML to cfg. Desktop goes straight to transport setup; mobile first
	/// registers the system helper (needed by OnClientVersionFailure's update dialog) and runs a
	/// client version check, whose success leads to the data update.
	/// </summary>
	private void OnConfigReady(object sender, EventArgs e) 
	{
		IResource stream = sender as IResource;
		if (stream != null)
		{
			stream.OnReady -= OnConfigReady;
			stream.OnError -= OnConfigError;
		}
		
		if (cfg != null)
		{
			cfg.Read(stream);
			if(logger != null)
				logger.Init();
			
			initAnalytics();
			
			if (!cfg.Mobile)
			{
				InitTransportManager(SystemInfo.deviceUniqueIdentifier);
			}
			else
			{
				ISystemHelper systemHelper = new AndroidSystemHelper(logger, cfg);
				ISystemHelper.SetInstance(systemHelper);
				managers.Add(systemHelper);
				
				CheckClientVersion clientVersionChecker = gameObject.AddComponent<CheckClientVersion>();
				clientVersionChecker.init(logger, cfg, SystemInfo.deviceUniqueIdentifier);
				clientVersionChecker.OnSuccess += OnClientVersionSuccess;
				clientVersionChecker.OnFailure += OnClientVersionFailure;
			}
		}
	}

	/// <summary>
	/// A valid client version starts the data download; OnUpdateReady then creates and starts the
	/// managers.
	/// </summary>
	private void OnClientVersionSuccess(object sender, EventArgs e)
	{
        ILogger.Instance.Send("OnClientVersionSuccess");
		updateManager = new MobileUpdateManager(logger, cfg, resourceManager, pathBuilder, loadingScreenControl);
		updateManager.OnReady += OnUpdateReady;
		updateManager.OnError += OnUpdateError;
		managers.Add(updateManager);
		updateManager.Download();
	}

	/// <summary>
	/// Chooses the response from LastError: OldVersion and VersionNotAvailable show the update
	/// dialog, ServiceNotAvailable is handled as a network problem, and the rest map to a
	/// localization key shown on the loading screen, for example MaxLobbyOnline becoming the
	/// translation of "max_lobby_online".
	/// </summary>
	private void OnClientVersionFailure(object sender, EventArgs e)
	{
        ILogger.Instance.Send("OnClientVersionFailure", ErrorLevel.error);

		CheckClientVersion clientVersionChecker = sender as CheckClientVersion;
		if (clientVersionChecker.LastError == AuthServerConnector.Errors.OldVersion || 
			clientVersionChecker.LastError == AuthServerConnector.Errors.VersionNotAvailable)
		{
			ISystemHelper.Instance.ShowUpdateMessageBox(LocalizationManager.Instance.Translate("google_play_update_title"), LocalizationManager.Instance.Translate("google_play_update_text"), LocalizationManager.Instance.Translate("lobby_yes"), LocalizationManager.Instance.Translate("lobby_no"));
		}
		else if (clientVersionChecker.LastError == AuthServerConnector.Errors.ServiceNotAvailable)
		{
			onNetworkProblems(sender, e);
		}
		else {
			
			string errorKey = string.Empty;
			switch (clientVersionChecker.LastError)
			{
			case AuthServerConnector.Errors.MaxLobbyOnline:
				errorKey = "max_lobby_online";
				break;
			case AuthServerConnector.Errors.NoGameServersAvailable:
				errorKey = "error_servers";
				break;
			case AuthServerConnector.Errors.BadRersponce:
			case AuthServerConnector.Errors.OldVersion:
			default:
				errorKey = "auth_server_logic_error";
				break;
			}
			
			onConnectionError(ClientTransportManager.Translate(errorKey));
		}
	}	
	
	/// <summary>
	/// Only detaches the handlers; nothing further happens after a config load error.
	/// </summary>
	private void OnConfigError(object sender, EventArgs e) 
	{
		IResource stream = sender as IResource;
		if (stream != null)
		{
			stream.OnReady -= OnConfigReady;
			stream.OnError -= OnConfigError;
		}
	}
	
	/// <summary>
	/// Subscribes the connection-state handlers, then authenticates. On web and standalone without
	/// FakeAuth, login data is built from cfg.GameToken and onAuthReady is called at once with the
	/// transport as sender; otherwise authentication runs with loginId and onAuthReady fires when
	/// it completes.
	/// </summary>
	private void InitTransportManager(String loginId)
    {        
        ClientTransportManager transportManager = GetComponent<ClientTransportManager>();
		transportManager.OnConnectionError += onConnectionError;
		transportManager.OnConnectedSil += onNetworkOk;
		transportManager.OnConnectedLobby += onNetworkOk;
		transportManager.OnNetworkProblems += onNetworkProblems;
		transportManager.OnReturnToLobby += onReturnToLobby;
				
        // Cleared first; onAuthReady reads LoginData.LoginId, so Init or the auth flow must have
        // filled it by then.
        transportManager.LoginData = null;

        if (logger != null)
            logger.Send("InitTransportManager. Login id = " + loginId);

		if (AppConfig.GetCurrentPlatform() == TargetPlatform.Web || AppConfig.GetCurrentPlatform() == TargetPlatform.Standalone)	
        {		
			if (!cfg.FakeAuth)
			{
	            PlayerLoginData loginData = new PlayerLoginData(cfg.GameToken, String.Empty);
				persistentData.LoginId = loginData.LoginId;
	
	            transportManager.Init(logger, cfg, loginData);
	            onAuthReady(transportManager, EventArgs.Empty);
			}
			else
			{
				// start authentication
				transportManager.OnAuthReady += onAuthReady;
		        transportManager.Init(logger, cfg, loginId);
				transportManager.StartAuth();
			}
        }
		else
		{
			// start authentication
			transportManager.OnAuthReady += onAuthReady;
	        transportManager.Init(logger, cfg, loginId);
			transportManager.StartAuth();
		}
    }
	
	/// <summary>
	/// Shows the loading image and reloads the lobby; ignored before CreateManagers has built the
	/// form manager.
	/// </summary>
	void onReturnToLobby(object sender, EventArgs e)
	{
		if (formManager != null)
		{
			formManager.SetLoadingImageVisible(true);
			formManager.LoadLobby();
		}
	}
	
	/// <summary>
	/// Shows the message on the loading screen and flags the connection error; onNetworkOk clears
	/// the flag.
	/// </summary>
	void onConnectionError(string message)
	{
		loadingScreenControl.SetLoadingImageVisible(true);
		loadingScreenControl.ShowMessage(message);
		loadingScreenControl.SetConnectError(true);
	}

	void onNetworkProblems(object sender, EventArgs e)
	{
		loadingScreenControl.SetConnectError(true);
		// IAmmoManager.Instance exists only after CreateManagers has run; a network problem during
		// the version check comes before that.
		if (IAmmoManager.Instance != null)
		{
			IAmmoManager.Instance.DestroyAmmoPool();
		}
		// The fxManager field is likewise assigned only in CreateManagers.
		if (fxManager != null)
		{
			fxManager.DestroyFxPool();
		}
	}
	
	void onNetworkOk(object sender, EventArgs e)
	{
		loadingScreenControl.SetConnectError(false);
	}
	
	/// <summary>
	/// Unsubscribing also covers the direct call from InitTransportManager, where no handler was
	/// attached; removing an absent handler is a no-op. Mobile skips manager creation here because
	/// OnUpdateReady does it.
	/// </summary>
	void onAuthReady(object sender, EventArgs e)
    {        
        ClientTransportManager transportManager = GetComponent<ClientTransportManager>();
        transportManager.OnAuthReady -= onAuthReady;   
        
		persistentData.LoginId = transportManager.LoginData.LoginId;
		
		IFyberIntegration.Instance.Initialize(persistentData.LoginId.ToString());
		
		if (gameAnalytics != null)
			gameAnalytics.Init(cfg, logger, persistentData.LoginId.ToString());
		
		if (!cfg.Mobile)
		{
			CreateManagers();
        	OnStart();
		}
    }

	/// <summary>
	/// Reached only on mobile, after the data download finishes.
	/// </summary>
	private void OnUpdateReady(object sender, EventArgs e)
	{   
		if (logger != null)
		{
			logger.Send("Game data is updated successfully");
		}
		
		// if update is OK. Then create managers
		CreateManagers();
		OnStart();
	}

	/// <summary>
	/// Public entry for starting authentication with an explicit login id.
	/// </summary>
	public void Login(string loginId)
	{
		InitTransportManager(loginId);
	}
	
	private void OnUpdateError(object sender, EventArgs e)
	{
		if (logger != null)
		{
			logger.Send("Couldn't update game data", ErrorLevel.error);
		}
	}
	
	/// <summary>
	/// Starts each manager present in the list at this moment, in insertion order, then sends the
	/// InitClient analytics event if analytics was set up.
	/// </summary>
	protected void OnStart()
	{
		for (int i = 0; i < managers.Count; i++) 
		{
			var mgr = managers[i];
			if (mgr != null)
				mgr.Start();
		}
		
		if (gameAnalytics != null)
		{
			var parameters = GameAnalytics.GetInitParams(cfg.AnalyticsProjectKey, cfg.Version, null);
			gameAnalytics.SendEvent("InitClient", parameters);
		}
	}

	// Update is called once per frame
	void Update () 
	{
		for (int i = 0; i < managers.Count; i++) 
		{
			var mgr = managers[i];
			if (mgr != null)
				mgr.Update();
		}
		
		// The Version and Patch labels are written only when their text differs.
		if (AppConfig.GetCurrentPlatform() != TargetPlatform.Editor)
		{
			if (verText != null && verText.text != version)
			{
				verText.text = version;
			}
			
			if (patchText != null && patchText.text != cfg.PatchVersion)
			{
				patchText.text = cfg.PatchVersion;
			}
			
			// Counts frames until more than 0.25 s has passed; for example 15 frames over 0.26 s
			// give fps = 15 / 0.26 ≈ 57.7, the count resets and dt keeps the 0.01 s overshoot.
			++frameCount;
			dt += Time.deltaTime;
			
			if (dt > 1.0f/updateRate)
			{
				fps = frameCount / dt ;
				frameCount = 0;
				dt -= 1.0f/updateRate;
			}
			
			// The label is refreshed at most once per second with the latest sample.
			if (Time.time - fpsTime > 1)
			{
				if (fpsText != null)
				{
					fpsText.text = string.Format("fps = {0:0.0}", fps);
				}
				fpsTime = Time.time;
			}
		}
	}
	
	void LateUpdate() 
	{
		for (int i = 0; i < managers.Count; i++) 
		{
			var mgr = managers[i];
			if (mgr != null)
				mgr.LateUpdate();
		}
	}
	
	/// <summary>
	/// Disposes each manager in insertion order when the application quits.
	/// </summary>
	void UnloadAll()
	{ 
		for (int i = 0; i < managers.Count; i++) 
		{
			var mgr = managers[i];
			if (mgr != null)
				mgr.Dispose();
		}
	}
	
	void OnApplicationQuit() 
	{
		UnloadAll();
	}
	
	/// <summary>
	/// paused true calls OnPause and false calls OnResume on every non-null manager.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		for (int i = 0; i < managers.Count; i++) 
		{
			var mgr = managers[i];
			if (mgr != null)
			{
				if (!paused)
				{
					mgr.OnResume();	
				}
				else
				{
					mgr.OnPause();
				}
			}
		}
	}
	
	/// <summary>
	/// Logs the new focus state, then forwards it to each non-null manager.
	/// </summary>
	void OnApplicationFocus(bool focusStatus)
	{
		if (logger != null)
		{
			logger.Send("OnApplicationFocus: " + focusStatus);
		}
		
		for (int i = 0; i < managers.Count; i++) 
		{
			var mgr = managers[i];
			if (mgr != null)
			{
				mgr.OnFocus(focusStatus);
			}
		}
	}
}
