/*
 * Starts up the instance game server. Awake runs before Start and, when uZone launched the
 * process, copies the command-line arguments into static fields. Start sets the frame rate, builds
 * the config and logger, warns on a lobby version mismatch and registers the uLink codecs, then
 * StartGame loads the instance XML through the resource manager. When that load succeeds,
 * OnConfigReady reads the config, starts loading server data, hands that data to the static
 * helpers and builds the managers before calling OnStart. A failed config load, or the stopping
 * signal, ends the process after a one-second delay.
 */
namespace soldalio.raldedor.PlayServer
{
    using Assets.Scripts.InstanceServer;
    using Assets.Scripts.CommonServerData;
    using Assets.Scripts.Server;
    using uLink;
    using System;
    using System.Collections;
	using System.Collections.Generic;
    using UnityEngine;
    using uZone;


[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
internal class ServerStartGameManager : StartGameManager
{
    /// <summary>
    /// The server loop targets 30 frames per second.
    /// </summary>
    private const int SERVER_FRAME_RATE = 30;     // FPS
    private ServerDatabaseManager dataBaseManager;
    private GameEventManager gameEventManager;
    private InstanceGameManager instanceGameManager;
    /// <summary>
    /// Holds the exact delegate attached to OnReady so the same instance can be detached later; a
    /// fresh lambda would not match in a -= call.
    /// </summary>
    private EventHandler OnConfigReadyTemp;
    /// <summary>
    /// These are static so that the static checkTicket can read ticket; Awake fills all three
    /// before Start runs.
    /// </summary>
    public static string ticket = string.Empty;
    public static string levelName = string.Empty;
    public static string lobbyVersion = string.Empty;
    /// <summary>
    /// Set only from the -gameType argument, so outside uZone it keeps the enum's default value.
    /// </summary>
    private GameType gameType;

    protected override void Start()
    {
        // Unity applies this cap to the whole application.
        Application.targetFrameRate = SERVER_FRAME_RATE;

        cfg = new AppConfig() { DecryptStreamingAssets = false, EnableUlink = true };
        pathBuilder = new PathBuilder(cfg);
        var bvReader = new BuildVersionReader(pathBuilder);
        cfg.Version = bvReader.Read();
        
        logger = new CommonLogger(cfg, gameObject);
        // check server on lobby is same
        if (BuildVersionReader.strongVersionCompare(lobbyVersion, cfg.Version) != 0)
        {
            // The mismatch is only logged, and startup continues anyway.
            logger.Send("Lobby and Instace have different versions !!!",
                String.Format("Instance v{0}, Lobby v{1}", cfg.Version, lobbyVersion), ErrorLevel.error);
        }

        // All codecs are registered here, before CreateManagers builds NetworkManager.
        SubscribeManager.RegisterBitStreamCodecs();
        GameStatistics.Instance.RegisterBitStreamCodecs();
        LobbyLogin.RegisterBitStreamCodecs();
        personItemInfos.RegisterBitStreamCodecs();
        PersonDataReceiver.RegisterBitStreamCodecs();
        ClientRpcListener.RegisterBitStreamCodecs();
        PerformanceStatisticInfo.RegisterBitStreamCodecs();
        GameTypeInfo.RegisterBitStreamCodecs();

        // Register shop bitstream codecs
        BitStreamCodec.Add<ShopItem>(ShopItem.DeSerialize, ShopItem.Serialize);
        BitStreamCodec.Add<ShopItems>(ShopItems.DeSerialize, ShopItems.Serialize);
        // The list codecs are composed from the element's own serializers through BitStreamHelper.
        BitStreamCodec.Add<List<ShopItem>>(BitStreamHelper.GetListDeserializer<ShopItem>(ShopItem.DeSerialize), BitStreamHelper.GetListSerializer<ShopItem>(ShopItem.Serialize));
        //gift
        BitStreamCodec.Add<FilterInfo>(FilterInfo.DeSerialize, FilterInfo.Serialize);
        BitStreamCodec.Add<FilterInfos>(FilterInfos.DeSerialize, FilterInfos.Serialize);
        BitStreamCodec.Add<PricePointInfos>(PricePointInfos.DeSerialize, PricePointInfos.Serialize);
        BitStreamCodec.Add<FriendGiftStatus>(FriendGiftStatus.DeSerialize, FriendGiftStatus.Serialize);
        BitStreamCodec.Add<FriendGiftStatuses>(FriendGiftStatuses.DeSerialize, FriendGiftStatuses.Serialize);
        BitStreamCodec.Add<FriendGroupInfo>(FriendGroupInfo.DeSerialize, FriendGroupInfo.Serialize);
        BitStreamCodec.Add<FriendGroupInfos>(FriendGroupInfos.DeSerialize, FriendGroupInfos.Serialize);
		BitStreamCodec.Add<FriendGuildInfo>(FriendGuildInfo.DeSerialize, FriendGuildInfo.Serialize);
		BitStreamCodec.Add<FriendGuildInfos>(FriendGuildInfos.DeSerialize, FriendGuildInfos.Serialize);

        //guild
        BitStreamCodec.Add<Guild>(Guild.DeSerialize, Guild.Serialize);
        BitStreamCodec.Add<LoginGuild>(LoginGuild.DeSerialize, LoginGuild.Serialize);
        BitStreamCodec.Add<List<LoginGuild>>(BitStreamHelper.GetListDeserializer<LoginGuild>(LoginGuild.DeSerialize), BitStreamHelper.GetListSerializer<LoginGuild>(LoginGuild.Serialize));
        BitStreamCodec.Add<DORRENIXFriendList>(DORRENIXFriendList.DeSerialize, DORRENIXFriendList.Serialize);

        BitStreamCodec.Add<DailyQuest>(DailyQuest.DeSerialize, DailyQuest.Serialize);
        BitStreamCodec.Add<List<DailyQuest>>(BitStreamHelper.GetListDeserializer<DailyQuest>(DailyQuest.DeSerialize), BitStreamHelper.GetListSerializer<DailyQuest>(DailyQuest.Serialize));
        BitStreamCodec.Add<DailyBonuses>(DailyBonuses.DeSerialize, DailyBonuses.Serialize);

        BitStreamCodec.Add<Reward>(Reward.DeSerialize, Reward.Serialize);
        BitStreamCodec.Add<List<Reward>>(BitStreamHelper.GetListDeserializer<Reward>(Reward.DeSerialize), BitStreamHelper.GetListSerializer<Reward>(Reward.Serialize));
        BitStreamCodec.Add<RewardGroup>(RewardGroup.DeSerialize, RewardGroup.Serialize);
        BitStreamCodec.Add<List<RewardGroup>>(BitStreamHelper.GetListDeserializer<RewardGroup>(RewardGroup.DeSerialize), BitStreamHelper.GetListSerializer<RewardGroup>(RewardGroup.Serialize));

        BitStreamCodec.Add<ClientSocialInfo>(ClientSocialInfo.DeSerialize, ClientSocialInfo.Serialize);


        // The resource manager must exist first, because StartGame loads the config through it.
        // The database manager is created now because OnConfigReady hands it the data collection.
        resourceManager = new ResourceManager(logger, null, cfg, null);
        managers.Add(resourceManager);
        dataBaseManager = new ServerDatabaseManager(logger);
        StartGame(resourceManager, pathBuilder);
    }

    /// <summary>
    /// The order of construction matters, because later managers take earlier ones as constructor
    /// arguments. EntityManager feeds AmmoManager and the bird manager, instanceGameManager feeds
    /// the booster, game type, bird, network and level managers, and NetworkManager feeds the level
    /// manager. Each manager is appended to managers in this order.
    /// </summary>
    private void CreateManagers()
    {
        var behavioursPool = new BehavioursPool();

        var poolManager = new FxManager(resourceManager, pathBuilder, cfg, logger);
        managers.Add(poolManager);

        var entityManager = new EntityManager(resourceManager, behavioursPool,
            pathBuilder, logger, cfg);
        managers.Add(entityManager);

        var ammoManager = new AmmoManager(entityManager, logger, null, cfg);
        managers.Add(ammoManager);

        // This reads dataBaseManager.dataCollections, which is why OnConfigReady calls
        // SetDataCollection before CreateManagers.
        instanceGameManager = new InstanceGameManager(logger, dataBaseManager.dataCollections);
        managers.Add(instanceGameManager);


        var boosterManager = new ServerBoosterManager(logger, dataBaseManager, cfg, instanceGameManager);
        managers.Add(boosterManager);

       


        // The static GameTypeManager state is set before Init runs, so Init and any code it calls
        // can already see intance and CurrentGameType.
        InstanceEvents.Init();
        GameTypeManager gameTypeManager = GameTypeManager.GetGameTypeManager(gameType, logger, instanceGameManager);
        GameTypeManager.intance = gameTypeManager;
        GameTypeManager.CurrentGameType = gameType;

        gameTypeManager.Init();
        managers.Add(gameTypeManager);


        GameStatistics.Instance.SetInstanceGameManager(instanceGameManager);
        GameStatistics.Instance.setLogger(logger);

        var birdManager = new ServerBirdManager(logger, entityManager, instanceGameManager);
        managers.Add(birdManager);


		PerformanceStatisticsManager performaceStatisticsManager = new PerformanceStatisticsManager(logger); 
		managers.Add(performaceStatisticsManager);

        var networkManager = new NetworkManager(logger, entityManager, resourceManager, pathBuilder, cfg, poolManager, dataBaseManager, ammoManager, birdManager, instanceGameManager, null, performaceStatisticsManager, null, null, null);
        managers.Add(networkManager);

        // levelName comes from the -level argument read in Awake.
        var levelManager = new ServerLevelManager(resourceManager, entityManager, networkManager,
            pathBuilder, logger, cfg, dataBaseManager, instanceGameManager, levelName, null, null, null);
        managers.Add(levelManager);
    }

    protected override void StartGame(IResourceManager resourceManager, IPathBuilder pathBuilder)
    {
        var instancePath = pathBuilder.GetInstanceXml();

        // The lambda captures the resource manager and path builder that OnConfigReady needs
        // later.
        OnConfigReadyTemp = (sender, e) => OnConfigReady(sender, e, resourceManager, pathBuilder);
        var resource = resourceManager.GetStreamXml(instancePath);
        resource.OnReady += OnConfigReadyTemp;
        resource.OnError += OnConfigError;
        // Both handlers are attached before Load, so a result reported during Load itself is still
        // handled.
        resource.Load();
    }

    private void OnConfigReady(object sender, EventArgs e, IResourceManager resourceManager,
        IPathBuilder pathBuilder)
    {
        var resource = sender as IResource;
        if (resource != null)
        {
            // Both handlers are detached so that either outcome fires only once. OnConfigError
            // does the same, then logs the failure and quits, since the server cannot run without
            // managers.
            resource.OnReady -= OnConfigReadyTemp;
            resource.OnError -= OnConfigError;
        }
        // With no config object, the method does nothing, so no managers are created and OnStart
        // is not called.
        if (cfg != null)
        {
            cfg.Read(resource);

			// The logger was created in Start but is initialized only now, after cfg.Read has
			// filled in the config it was built with.
			if( logger != null )
			{
				logger.Init();
				logger.AddTag("srvType", "Instance");
			}
            // The stats overlay depends on values that only cfg.Read provides, so it is set up
            // here and not in Start.
            InitUlinkStatsComponent(cfg);

            gameEventManager = new GameEventManager();
            var serverDataCollection = new ServerDataCollections(cfg, gameEventManager);
            
            var shooterPath = pathBuilder.GetShooterXml();
            // OnServerDataReady runs when this load reports ready. The collection is passed on
            // below in any case.
            serverDataCollection.Load(resourceManager, shooterPath,
                (_sender, _e) => OnServerDataReady(serverDataCollection), null);
            // This must come before CreateManagers, which reads dataBaseManager.dataCollections.
            dataBaseManager.SetDataCollection(serverDataCollection);
            LobbyPerson.SetServerDataCollection(serverDataCollection);
            LobbyLogin.SetServerDataCollection(serverDataCollection);
            Assets.Scripts.InstanceServer.PersonStatistics.SetServerDataCollections(serverDataCollection);
            GameStatistics.Instance.SetServerDataCollections(serverDataCollection);
            LobbyPerson.SetLogger(logger);
            AchievementManager.SetLogger(logger);
            serverDataCollection.SetLogger(logger);
            CreateManagers();


            // OnStart comes only after every manager has been added to managers.
            OnStart();

            logger.Send(String.Format("Instance server v{0}", cfg.Version));
        }
    }

    private void InitUlinkStatsComponent(AppConfig cfg)
    {
        // This step is skipped without a complaint if there is no camera or no uLinkStatisticsGUI
        // component.
        GameObject go = Utils3D.FindCamera();
        if (null != go)
        {
            uLinkStatisticsGUI statComponent = go.GetComponent<uLinkStatisticsGUI>();
            if (null != statComponent)
            {
                // All three conditions must hold. With uLinkStats_Enable true but an interval of
                // 0, the component is never initialized.
                if (cfg != null && cfg.uLinkStats_Enable && cfg.uLinkStats_Interval > 0)
                {
                    statComponent.Init(LogMessage, cfg.uLinkStats_Interval);
                }
            }
        }
    }

    /// <summary>
    /// Callback handed to the stats component, which routes its text to the logger when one exists.
    /// </summary>
    private void LogMessage(string str)
    {
        if (logger != null)
        {
            logger.Send(str);
        }
    }

    /// <summary>
    /// Reset comes before Init, so the achievement state is rebuilt only from the collection that
    /// just loaded.
    /// </summary>
    private void OnServerDataReady(ServerDataCollections serverDataCollection)
    {
        AchievementManager.Reset();
        AchievementManager.Init(serverDataCollection);
    }

    /// <summary>
    /// Without its config, the server cannot create managers, so it detaches both handlers, logs
    /// the failure and quits.
    /// </summary>
    private void OnConfigError(object sender, EventArgs e)
    {
        var resource = sender as IResource;
        if (resource != null)
        {
            resource.OnReady -= OnConfigReadyTemp;
            resource.OnError -= OnConfigError;
        }
        Debug.LogError("Instance config failed to load, quitting...");
        if (logger != null)
        {
            logger.Send("Instance config failed to load, quitting...");
        }
        StartCoroutine(AsynchronousQuit());
    }

    /// <summary>
    /// Outside uZone, every ticket is accepted. Under uZone, the user's ticket must exactly equal
    /// the -ticket command-line value.
    /// </summary>
    public static bool checkTicket(string userTicket)
    {
        if (uZone.Instance.wasStartedByuZone)
            return userTicket == ticket;
        return true;
    }

    void Awake()
    {
        // If the instance was started by the uZone daemon, initialize uZone's instance
        if (uZone.Instance.wasStartedByuZone)
        {
            var uZoneEvents = new uZone.Instance.GlobalEvents();
            uZoneEvents.onInitialized = OnInitialized;

            Debug.Log("Initializing the instance...");
            uZone.Instance.Initialize(uZoneEvents);
            String[] args = Environment.GetCommandLineArgs();
            // The loop stops one element early so that args[i + 1] is always in range. A flag
            // given as the last argument is ignored.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "-ticket")
                {
                    ticket = args[i + 1];
                }
                else if (args[i] == "-level")
                {
                    levelName = args[i + 1];

                }
                else if (args[i] == "-ver")
                {
                    lobbyVersion = args[i + 1];
                }
                else if (args[i] == "-gameType")
                {
                    // int.Parse throws a FormatException here if the value after -gameType is not
                    // an integer.
                    gameType = (GameType)int.Parse(args[i + 1]);
                }
            }
            Debug.Log(("ticket = " + ticket + " zone = " + levelName));
        }
    }

    /// <summary>
    /// uLink calls this once the peer is up. It only logs the event.
    /// </summary>
    public void uLink_OnPeerInitialized()
    {
        if (logger != null)
        {
            logger.Send("uLink_OnPeerInitialized()");
        }
    }

    //###### uZone callbacks below ######
    void OnInitialized(uZone.InstanceID assignedId)
    {
        if (logger != null)
        {
            logger.Send("Instance successfully initialized and connected to its parent node, id=" + assignedId);
        }
        Debug.Log("Instance successfully initialized and connected to its parent node, id=" + assignedId);

    }

    /*
     * Called when this instance receives a signal to kill itself (when the zone is scaling down)
     * You should save your changes at once and quit as soon as possible to make downscaling faster.
     */
    void OnStoppingSignal()
    {
        if (logger != null)
        {
            logger.Send("Stopping signal received, quitting...");
        }

        StartCoroutine(AsynchronousQuit());
    }

    IEnumerator AsynchronousQuit()
    {
        // Application.Quit runs one second of scaled game time after this coroutine starts.
        yield return new WaitForSeconds(1f);

        Quit();
    }

    /// <summary>
    /// This is reached through AsynchronousQuit, from both the config-error path and the stopping
    /// signal.
    /// </summary>
    void Quit()
    {
        Application.Quit();
    }

}
}
