/*
 * Runs the lobby server as one uLink MonoBehaviour. Start registers JSON and bit-stream codecs and
 * loads the lobby XML config. When that config arrives, OnConfigReady builds the server data,
 * creates the game managers, wires the analytics and auth-server callbacks and loads the shooter
 * XML. When the shooter data is ready, OnServerDataReady opens the uLink server, and from then on
 * client RPCs (NetworkMessageInfo) and instance-server P2P RPCs (NetworkP2PMessageInfo) drive
 * logins, friend groups, guilds, shop, tournaments and matchmaking through SubscribeManager. The
 * managers list is shared state that Update, LateUpdate and OnApplicationQuit walk every frame,
 * and logins are found through static LoginCollections lookups. Outgoing traffic goes to clients
 * through the SendRpc helpers, to instances through networkP2P, and to the auth server through the
 * SystemAuthServer on the transport's TCP manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using uLink;
using UnityEngine;
using uGameDB;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using uZone;
using System.Reflection;
using Shooter.Transport;
using Shooter.Transport.Protocol;
using Jalvivio.Client.Utils.Transport;
using Assets.Scripts.InstanceServer;
using MonoBehaviour = uLink.MonoBehaviour;
using Network = uLink.Network;
using NetworkView = uLink.NetworkView;
using NetworkPlayer = uLink.NetworkPlayer;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using RPC = UnityEngine.RPC;

[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
class ServerLobbyManager : MonoBehaviour
{
    /// <summary>
    /// Start assigns this to Application.targetFrameRate, which caps how often Update and
    /// LateUpdate tick the managers.
    /// </summary>
    private const int SERVER_FRAME_RATE = 30;
    /// <summary>
    /// uLink_OnPlayerApproval denies with this code when any of the four loginData fields (ticket,
    /// loginId, language, client version) cannot be read.
    /// </summary>
    private const uLink.NetworkConnectionError ERROR_CLIENT_APPROVE_FAILED = (uLink.NetworkConnectionError)(-3);
    /// <summary>
    /// Denial used when the login is in memory but the ticket sent in the approval data differs
    /// from login.ticket, which SetupTicket and OnLoginKick replace with new values.
    /// </summary>
    private const uLink.NetworkConnectionError ERROR_DIFFERENT_TICKETS = (uLink.NetworkConnectionError)22;
    /// <summary>
    /// Denial used when LoginCollections has no login for the approval's loginId; the lobby admits
    /// only logins that are already in memory.
    /// </summary>
    private const uLink.NetworkConnectionError ERROR_LOGIN_NOT_FOUND = (uLink.NetworkConnectionError)129;
    #region managers
    /// <summary>
    /// Every IGameManager added here is started by OnStart and then updated, late-updated and
    /// disposed in list order. The resource manager is added first in Start, and the rest in
    /// CreateManagers.
    /// </summary>
    protected List<IGameManager> managers = new List<IGameManager>();
    private NodeManager nodeManager = null;
    /// <summary>
    /// Created in CreateManagers but never added to managers, so it gets no Update ticks; only the
    /// friend-group RPCs and LeaveGroup act on it.
    /// </summary>
    private GroupManager groupManager = null;
    /// <summary>
    /// Not in managers either; only the guild war RPCs and OnAllPersonsReady act on it.
    /// </summary>
    private GuildWarsManager guildWarsManager = null;
    private SubscribeManager subscribeManager = null;
    private LobbyUnloadManager lobbyUnloadManager = null;
    private OnlineStatisticManager onlineStatisticManager = null;
    private LobbyServerStatistics lobbyServerStatManager = null;
    private PerformanceStatisticsManager performanceStatisticsManager = null;
    /// <summary>
    /// Stays null unless cfg.GraphiteEnable is set; PerformanceStatistic checks for null before it
    /// forwards data.
    /// </summary>
    private GraphiteDataAgregator graphiteDataAgregator = null;
    /// <summary>
    /// Source of the TCP manager whose SystemAuthServer carries all auth-server traffic; it is null
    /// until CreateManagers runs, which is why every lookup checks it.
    /// </summary>
    private LobbyTransportManager transportManager = null;
    
    #endregion
    
    /// <summary>
    /// Created in Start and filled by cfg.Read once the lobby XML loads; the handlers below rely on
    /// values that exist only after OnConfigReady.
    /// </summary>
    private AppConfig cfg = null;
    private ILogger logger = null;
    public static ServerLobbyManager Instance = null;
    
    // CheatMode
    private bool AllowCheat = false;
    #region logins
    /// <summary>
    /// Built in CreateManagers. This instance is used to save and load logins (SaveLogin,
    /// GetOrLoadLoginById), while lookups of logins in memory go through static LoginCollections
    /// members.
    /// </summary>
    private LoginCollections loginCollections = null;
    #endregion
    #region serverdatacollections
    /// <summary>
    /// Created in OnConfigReady before CreateManagers, because NodeManager, LoginCollections and
    /// TournamentManager take it in their constructors.
    /// </summary>
    private Assets.Scripts.CommonServerData.ServerDataCollections serverDataCollection = null;
    #endregion
    /// <summary>
    /// Created after the managers in OnConfigReady and handed to LobbyLogin, the online statistics
    /// manager, the login collections and the server data collection.
    /// </summary>
    private GameAnalyticsHelper gameAnalyticsHelper = null;
    /// <summary>
    /// Its OnCompleteEvent is forwarded to the owning client through OnPartnerEventComplete.
    /// </summary>
    private GameEventManager gameEventManager = null;
    
    /// <summary>
    /// Looked up lazily by the SendRpc helpers on first use and then reused.
    /// </summary>
    private NetworkView view = null;
    /// <summary>
    /// Sent instead of a null friend list in GetLobbyInfo, so the client always receives an array.
    /// </summary>
    private readonly int[] emptyArray = new int[0];
    
    // Use this for initialization
    private EventHandler OnConfigReadyTemp = null;
    /// <summary>
    /// The order here matters. cfg gets its version and the logger before anything logs, and every
    /// codec is registered before OnServerDataReady opens the uLink server, so RPCs carrying these
    /// types can be serialized from the first connection on.
    /// </summary>
    private void Start()
    {
        cfg = new AppConfig();
        // Marks the config as belonging to the lobby server before the lobby XML is read into it.
        cfg.IsLobbyServer = true;
        
        cfg.EnableUlink = true;
        
        // PathBuilder derives the lobby and shooter XML paths from cfg; it is passed on through
        // StartLobby to OnConfigReady.
        PathBuilder pathBuilder = new PathBuilder(cfg);
        
        BuildVersionReader versionReader = new BuildVersionReader(pathBuilder);
        // uLink_OnPlayerApproval compares this build version with each client's version, and
        // OnConfigReady logs it at startup.
        cfg.Version = versionReader.Read();
        // The logger is created now but only initialised and tagged in OnConfigReady, after the
        // config file has been read.
        this.logger = new CommonLogger(cfg, gameObject);
        
        Application.targetFrameRate = SERVER_FRAME_RATE;
        
        // load lobby json
        LobbyLogin.LobbyLoginRegisterJSONCodec();
        Guild.LobbyLoginRegisterJSONCodec();
        #region add managers
        // The resource manager loads both XML files. It goes into managers first, so it is started
        // and updated before every manager created later.
        ResourceManager rm = new ResourceManager(this.logger, null, cfg, null);
        managers.Add(rm);
        #endregion
        
        
        #region bitstreams
        // Subscribe Manager
        SubscribeManager.RegisterBitStreamCodecs();
        
        //LobbyServer
        LobbyLogin.RegisterBitStreamCodecs();
        LobbyLogin.LoginBonusInfo.RegisterBitStreamCodecs();
        personItemInfos.RegisterBitStreamCodecs();
        LobbyLoginInfo.RegisterBitStreamCodecs();
        GameStatistics.Instance.RegisterBitStreamCodecs();
        PerformanceStatisticInfo.RegisterBitStreamCodecs();
        ClientTournamentPrize.RegisterBitStreamCodecs();
        GameTypeInfo.RegisterBitStreamCodecs();
        
        // ShopItem
        uLink.BitStreamCodec.Add<ShopItem>(ShopItem.DeSerialize, ShopItem.Serialize);
        // List codecs are built from the element codec through BitStreamHelper, so a List<T> can
        // be sent as a single RPC argument. The same pattern repeats below for LoginGuild,
        // DailyQuest, Reward and RewardGroup.
        uLink.BitStreamCodec.Add<List<ShopItem>>(BitStreamHelper.GetListDeserializer<ShopItem>(ShopItem.DeSerialize),
            BitStreamHelper.GetListSerializer<ShopItem>(ShopItem.Serialize));
        uLink.BitStreamCodec.Add<ShopItems>(ShopItems.DeSerialize, ShopItems.Serialize);
        
        uLink.BitStreamCodec.Add<BagIcons>(BagIcons.DeSerialize, BagIcons.Serialize);
        
        uLink.BitStreamCodec.Add<PricePointInfos>(PricePointInfos.DeSerialize, PricePointInfos.Serialize);
        
        uLink.BitStreamCodec.Add<LoginsInfoData>(LoginsInfoData.DeSerialize, LoginsInfoData.Serialize);
        
        // SocialFilter
        uLink.BitStreamCodec.Add<FilterInfo>(FilterInfo.DeSerialize, FilterInfo.Serialize);
        uLink.BitStreamCodec.Add<FilterInfos>(FilterInfos.DeSerialize, FilterInfos.Serialize);
        uLink.BitStreamCodec.Add<RankInfo>(RankInfo.DeSerialize, RankInfo.Serialize);
        uLink.BitStreamCodec.Add<RankList>(RankList.DeSerialize, RankList.Serialize);
        
        // FriendGift
        uLink.BitStreamCodec.Add<FriendGiftStatus>(FriendGiftStatus.DeSerialize, FriendGiftStatus.Serialize);
        uLink.BitStreamCodec.Add<FriendGiftStatuses>(FriendGiftStatuses.DeSerialize, FriendGiftStatuses.Serialize);
        
        // FriendGroup
        uLink.BitStreamCodec.Add<FriendGuildInfo>(FriendGuildInfo.DeSerialize, FriendGuildInfo.Serialize);
        uLink.BitStreamCodec.Add<FriendGuildInfos>(FriendGuildInfos.DeSerialize, FriendGuildInfos.Serialize);
        uLink.BitStreamCodec.Add<FriendGroupInfo>(FriendGroupInfo.DeSerialize, FriendGroupInfo.Serialize);
        uLink.BitStreamCodec.Add<FriendGroupInfos>(FriendGroupInfos.DeSerialize, FriendGroupInfos.Serialize);
        // WeaponUpgrades
        uLink.BitStreamCodec.Add<WeaponInfoCollection>(WeaponInfoCollection.DeSerialize, WeaponInfoCollection.Serialize);
        uLink.BitStreamCodec.Add<PersonsGroupInfo>(PersonsGroupInfo.DeSerialize, PersonsGroupInfo.Serialize);
        uLink.BitStreamCodec.Add<Guild>(Guild.DeSerialize, Guild.Serialize);
        uLink.BitStreamCodec.Add<LoginGuild>(LoginGuild.DeSerialize, LoginGuild.Serialize);
        uLink.BitStreamCodec.Add<List<LoginGuild>>(BitStreamHelper.GetListDeserializer<LoginGuild>(LoginGuild.DeSerialize),
                                                    BitStreamHelper.GetListSerializer<LoginGuild>(LoginGuild.Serialize));

        uLink.BitStreamCodec.Add<DORRENIXFriendList>(DORRENIXFriendList.DeSerialize, DORRENIXFriendList.Serialize);

        uLink.BitStreamCodec.Add<DailyQuest>(DailyQuest.DeSerialize, DailyQuest.Serialize);
        uLink.BitStreamCodec.Add<List<DailyQuest>>(BitStreamHelper.GetListDeserializer<DailyQuest>(DailyQuest.DeSerialize),
            BitStreamHelper.GetListSerializer<DailyQuest>(DailyQuest.Serialize));
        uLink.BitStreamCodec.Add<DailyBonuses>(DailyBonuses.DeSerialize, DailyBonuses.Serialize);

        uLink.BitStreamCodec.Add<GuildWarTeamInfo>(GuildWarTeamInfo.DeSerialize, GuildWarTeamInfo.Serialize);
        uLink.BitStreamCodec.Add<GuildWarGroupsInfos>(GuildWarGroupsInfos.DeSerialize, GuildWarGroupsInfos.Serialize);

        uLink.BitStreamCodec.Add<Reward>(Reward.DeSerialize, Reward.Serialize);
        uLink.BitStreamCodec.Add<List<Reward>>(BitStreamHelper.GetListDeserializer<Reward>(Reward.DeSerialize),
                                                   BitStreamHelper.GetListSerializer<Reward>(Reward.Serialize));
        uLink.BitStreamCodec.Add<RewardGroup>(RewardGroup.DeSerialize, RewardGroup.Serialize);
        uLink.BitStreamCodec.Add<List<RewardGroup>>(BitStreamHelper.GetListDeserializer<RewardGroup>(RewardGroup.DeSerialize),
                                                   BitStreamHelper.GetListSerializer<RewardGroup>(RewardGroup.Serialize));
        uLink.BitStreamCodec.Add<ClientSocialInfo>(ClientSocialInfo.DeSerialize, ClientSocialInfo.Serialize);

        RatingList.RegisterBitStreamCodecs();
        PlayerRatingList.RegisterBitStreamCodecs();
        
        // lobby rpc listener
        LobbyRpcListener.RegisterBitStreamCodecs();
        
        #endregion
        // Starts the asynchronous config load; the rest of the setup continues in OnConfigReady
        // when the resource is ready.
        StartLobby(rm, pathBuilder);
    }
    
    /// <summary>
    /// Called once from OnConfigReady, after serverDataCollection exists. The construction order
    /// follows the dependencies: the transport first, because LoginCollections and the
    /// SystemAuthServer lookup need it; NodeManager before the subscribe and statistics managers
    /// that take it; and the Graphite aggregator last, because it reads the online, performance and
    /// instance collections built before it.
    /// </summary>
    private void CreateManagers()
    {
        transportManager = new LobbyTransportManager(null, cfg);
        managers.Add(transportManager);
        
        // NodeManager gets the server data collection here, so this line must stay after its
        // creation in OnConfigReady.
        nodeManager = new NodeManager(cfg, serverDataCollection, logger);
        managers.Add(nodeManager);
        
        
        groupManager = new GroupManager(logger);
        guildWarsManager = new GuildWarsManager(logger);
        
        // SubscribeManager gets the node manager and this behaviour, which it uses for matchmaking
        // and to call back into the RPC senders here.
        subscribeManager = new SubscribeManager(this.logger, nodeManager, this, cfg);
        managers.Add(subscribeManager);
        
        // The login collections get the transport and this behaviour; its static lookups are used
        // by nearly every RPC below.
        this.loginCollections = new LoginCollections(this.logger, this.cfg, transportManager, this, serverDataCollection);
        
        
        // The SystemAuthServer is taken from the TCP manager once here and shared by the unload
        // and online-statistics managers.
        TcpConnectionManager connectionManager = transportManager.TcpManager;
        SystemAuthServer systemAuthServer = connectionManager.GetSystem<SystemAuthServer>();
        // Receives the login collections, subscribe and group managers and the auth system, so
        // this manager works across all of them, even though the group manager itself is not
        // ticked.
        lobbyUnloadManager = new LobbyUnloadManager(this.logger, 60.0f, loginCollections,
            subscribeManager, groupManager, systemAuthServer);
        managers.Add(lobbyUnloadManager);
        
        onlineStatisticManager = new OnlineStatisticManager(this.logger, 1f, systemAuthServer);
        managers.Add(onlineStatisticManager);
        
        // The statistics manager reads the login, node, group and subscribe managers, so it must
        // be created after all of them.
        lobbyServerStatManager = new LobbyServerStatistics(this.logger, 300f, this.loginCollections,
            this.nodeManager, this.groupManager, this.subscribeManager);
        managers.Add(lobbyServerStatManager);
        
        performanceStatisticsManager = new PerformanceStatisticsManager(this.logger);
        managers.Add(performanceStatisticsManager);
        
        var tournamentManager = new TournamentManager(serverDataCollection, logger);
        managers.Add(tournamentManager);
        
        GuildCollection guildCollection = new GuildCollection(this.logger, cfg, this);
        // GuildCollection.Instance is static. OnConfigReady, InitRatingCallback, WaitConnectDB and
        // the guild RPCs all reach the guilds through it, so it must be set before any of them
        // run.
        GuildCollection.Instance = guildCollection;
        managers.Add(guildCollection);
        
        // creation of DataAgregator should be at the end
        if (cfg.GraphiteEnable)
        {
            // Built from the online and performance statistics and the node's instance collection,
            // plus the prefix, host and port for StatsD taken from cfg.
            graphiteDataAgregator = new GraphiteDataAgregator(
                this.logger,
                this.onlineStatisticManager,
                this.performanceStatisticsManager,
                this.nodeManager.instanceCollection,
                this.cfg.GraphitePrefix,
                this.cfg.StatsDHost,
                cfg.StatsDPort);
            managers.Add(graphiteDataAgregator);
        }
    }
    
    /// <summary>
    /// Reads a key from a uGameDB bucket and reports through the given callbacks. With a null
    /// bucket no request is made, neither callback runs, and only a log line is written.
    /// uint.MaxValue - 4 is passed through unchanged as the numeric read argument.
    /// </summary>
    public void GetData(uGameDB.Bucket bucket, string key, OnResponseCallback<GetRequest> onGetSuccess,
        OnResponseCallback<GetRequest> onGetError)
    {
        if (bucket != null)
        {
            bucket.Get(key, uint.MaxValue - 4, onGetSuccess, onGetError);
        }
        else
        {
            if (logger != null)
            {
                logger.Send("Call GetData with bucket == null");
            }
        }
    }
    
    /// <summary>
    /// Same read as the public GetData, but it first builds the Bucket from its name, so there is
    /// no null check.
    /// </summary>
    private void GetData(string bucketname, string key, OnResponseCallback<GetRequest> onGetSuccess,
        OnResponseCallback<GetRequest> onGetError)
    {
        uGameDB.Bucket bucket = new Bucket(bucketname);
        bucket.Get(key, uint.MaxValue - 4, onGetSuccess, onGetError);
    }
    
    // save data in DB
    public void SaveData(uGameDB.Bucket bucket, string key, string value,
        OnResponseCallback<SetRequest<string>> onSaveSuccess,
        OnResponseCallback<SetRequest<string>> onSaveError)
    {
        // Writes the string value as JSON with WriteMode.Normal. The null-bucket rule of GetData
        // applies here too, so with a null bucket neither save callback is ever called.
        if (bucket != null)
        {
            bucket.Set<string>(
                key,
                value,
                uGameDB.Encoding.Json,
                null,
                uGameDB.WriteMode.Normal,
                uint.MaxValue - 4,
                uint.MaxValue - 4,
                onSaveSuccess,
                onSaveError
            );
        }
        else
        {
            if (logger != null)
            {
                logger.Send("Call SaveData with bucket == null");
            }
        }
    }
    
    /// <summary>
    /// Subscribes to the resource before calling Load, so a load that completes at once still
    /// reaches the handlers.
    /// </summary>
    protected void StartLobby(IResourceManager resourceManager, IPathBuilder pathBuilder)
    {
        string lobbyPath = pathBuilder.GetLobbyXml();
        // The lambda is kept in a field so that OnConfigReady and OnConfigError can remove exactly
        // this delegate; a newly built lambda would not match, and -= would leave the handler
        // attached.
        OnConfigReadyTemp = (sender, e) => { OnConfigReady(sender, e, resourceManager, pathBuilder); };
        IResource resource = resourceManager.GetStreamXml(lobbyPath);
        resource.OnReady += OnConfigReadyTemp;
        resource.OnError += OnConfigError;
        resource.Load();
    }
    
    /// <summary>
    /// The lobby starts here. It reads the config, builds the shared data and managers, wires the
    /// static collaborators and callbacks, starts the shooter XML load, and finally adds the P2P
    /// and database components. If cfg is null, nothing happens and the lobby never starts.
    /// </summary>
    private void OnConfigReady(object sender, EventArgs e, IResourceManager resourceManager, IPathBuilder pathBuilder)
    {
        // Unsubscribing first means a second OnReady or OnError from the same resource cannot run
        // this setup again.
        IResource resource = sender as IResource;
        if (resource != null)
        {
            resource.OnReady -= OnConfigReadyTemp;
            resource.OnError -= OnConfigError;
        }
        
        if (cfg != null)
        {
            // cfg.Read must come before everything below, because the logger init, the friend-gift
            // limit, AllowCheat and every manager constructor read values it sets.
            cfg.Read(resource);
            
            if (logger != null)
            {
                logger.Init();
                logger.AddTag("srvType", "Lobby");
            }
            
            if (cfg != null)
            {
                // The limit is a static on GiftCollections, so it applies to the gift logic of
                // every login.
                GiftCollections.FriendGiftLimit = cfg.FriendGiftLimit;
            }
            
            gameEventManager = new GameEventManager();
            gameEventManager.OnCompleteEvent += OnPartnerEventComplete;
            
            // The server data collection takes the event manager, so the partner-event hook above
            // is in place before any data is loaded.
            serverDataCollection = new ServerDataCollections(cfg, gameEventManager);
            AllowCheat = cfg.AllowCheat;
            
            // CreateManagers needs serverDataCollection, so it runs after the line above. OnStart
            // then starts all managers, including the resource manager added in Start.
            CreateManagers();
            
            this.OnStart();
            
            // The transport manager exists only after CreateManagers, so the analytics helper can
            // only be built here.
            gameAnalyticsHelper = new GameAnalyticsHelper(transportManager, logger);
            
            LobbyLogin.SetGameAnalytics(gameAnalyticsHelper);
            onlineStatisticManager.SetGameAnalytics(gameAnalyticsHelper);
            loginCollections.SetGameAnalytics(gameAnalyticsHelper);
            // The server data collection gets this behaviour, the transport, analytics and logger
            // after construction, because they were created after it.
            serverDataCollection.SetServerLobbyManager(this);
            
            serverDataCollection.SetTransportManager(transportManager);
            serverDataCollection.SetGameAnalytics(gameAnalyticsHelper);
            serverDataCollection.SetLogger(logger);
            
            // These static setters hand shared collaborators to nested types of SubscribeManager
            // and NodeManager, so they apply to every group and instance in the process.
            SubscribeManager.GroupInfo.SetServerDataCollections(serverDataCollection);
            NodeManager.InstanceCollection.SetLogger(logger);
            NodeManager.InstanceCollection.SetSubscribeManager(subscribeManager);
            
            // The LobbyLogin offer events are static, so a new offer on any login is pushed to
            // that login's client through SendOfferResponse or SendItemOfferResponse.
            LobbyLogin.OnGiveOffer += OnGiveOffer;
            LobbyLogin.OnGiveItemOffer += OnGiveItemOffer;
            
            GuildCollection.Instance.OnRemoveMember += OnRemoveFromGuild;
            // The guild collection calls this delegate to ask the auth server for guild ratings;
            // the answers come back through OnGuildRatingReceived, which InitRatingCallback wires.
            GuildCollection.Instance.guildRatingRequest = guildRatingRequest;

            //Init Callback for Rating
            InitRatingCallback(transportManager);
            
            string shooterPath = pathBuilder.GetShooterXml();
            // The shooter XML loads asynchronously. On success OnServerDataReady opens the network
            // server; on failure OnServerDataError only logs, so the lobby never starts listening
            // for clients.
            serverDataCollection.Load(resourceManager, shooterPath, (_sender, _e) =>
            {
                this.OnServerDataReady();
            }, (_sender, _e) =>
            {
                this.OnServerDataError();
            });
            
            logger.Send(string.Format("Lobby server v{0}", cfg.Version));
            logger.Send(string.Format("dispatcher ip = {0}, port = {1}",
                cfg.DispatcherIP, cfg.DispatcherPort));
            logger.Send(string.Format("lobby_udp_info ip = {0}, port = {1}", cfg.LobbySelfUdpIP, cfg.LobbySelfUdpPort));
            logger.Send(string.Format("master_server ip = {0}, port = {1}", cfg.MasterServerIP, cfg.MasterServerPort));
            // The P2P listener for instance servers is added now, while the database component
            // waits one second before it loads guilds.
            AddP2PNetworkComponent(cfg);
            AddDBConnectionComponent(cfg);

            // Set last, so Instance is non-null only once the whole setup above has run.
            Instance = this;
        }
    }
    
    /// <summary>
    /// Builds one uGameDBConnection.RiakNode per configured node, copying host, PBC port, pool size
    /// and id in list order. If cfg.RiakNodeInfos is null, no database component is added and
    /// WaitConnectDB never runs, so guilds are never loaded.
    /// </summary>
    private void AddDBConnectionComponent(AppConfig cfg)
    {
        var DR = cfg.RiakNodeInfos;
        if (DR != null)
        {
            var rc = gameObject.AddComponent<uGameDBConnection>();
            rc.RiakNodes = new uGameDBConnection.RiakNode[DR.Count];
            for (int i = 0; i < DR.Count; i++)
            {
                var ri = new uGameDBConnection.RiakNode();
                ri.HostName = DR[i].hostName;
                ri.RiakPbcPort = DR[i].pbcPort;
                ri.SocketPoolSize = DR[i].poolSize;
                ri.UniqueId = DR[i].uniqueId;
                rc.RiakNodes[i] = ri;
            }

            // The coroutine runs on the new connection component rather than on this behaviour.
            rc.StartCoroutine(WaitConnectDB());
        }
    }
    
    /// <summary>
    /// Loads guilds one second after the database component is added; that wait is the only
    /// ordering between the two.
    /// </summary>
    private IEnumerator WaitConnectDB()
    {
        yield return new WaitForSeconds(1);
        
        GuildCollection.Instance.LoadGuilds();
    }
    
    /// <summary>
    /// Configures the uLink P2P listener that instance servers connect to. One config string serves
    /// as peer type, name and comment, and RPCReceiver.ThisGameObject routes incoming P2P RPCs to
    /// the [RPC] methods of this object, such as PeerAuth and SyncGameStats.
    /// </summary>
    private void AddP2PNetworkComponent(AppConfig cfg)
    {
        
        var nw_p2p = gameObject.AddComponent<uLinkNetworkP2P>();
        nw_p2p.peerType = cfg.P2PLobbyConnect_type;
        nw_p2p.peerName = cfg.P2PLobbyConnect_type;
        nw_p2p.comment = cfg.P2PLobbyConnect_type;
        nw_p2p.incomingPassword = cfg.P2PLobbyConnect_pwd;
        nw_p2p.listenPort = cfg.P2PLobbyConnect_port;
        nw_p2p.maxConnections = cfg.P2PLobbyConnect_maxConnections;
        nw_p2p.rpcReceiver = RPCReceiver.ThisGameObject;
    }
    
#region Init ServerDataCollection
    // call this when we have ServerDataCollection
    private void OnServerDataReady()
    {
        // The static LobbyPerson, LobbyLogin and AchievementManager setups run before the server
        // opens, so no client request can reach them unset; Reset clears any earlier achievement
        // state before Init.
        if (cfg != null)
        {
            LobbyPerson.SetServerDataCollection(serverDataCollection);
            LobbyLogin.SetServerDataCollection(serverDataCollection);
            LobbyPerson.SetLogger(logger);
            LobbyLogin.SetLogger(logger);

            AchievementManager.Reset();
            AchievementManager.Init(serverDataCollection);

            // The uLink server opens only after all data has loaded, so uLink_OnPlayerApproval and
            // client RPCs cannot arrive before the data collections are ready.
            Network.InitializeServer(cfg.LobbyMaxConnections, cfg.LobbySelfUdpPort, cfg.LobbyUseNat);
            
            if (nodeManager != null)
            {
                nodeManager.InitUZoneClient(cfg);
            }
            
            if (transportManager != null)
            {
                // The transport is switched to ConnectDispatcherBehaviour only once the lobby is
                // able to serve clients.
                transportManager.SetBehaviour(new ConnectDispatcherBehaviour(logger,cfg,transportManager));
            }
            
        }
        
    }
    
    /// <summary>
    /// There is no retry; after a shooter XML failure the lobby stays without an open client
    /// server.
    /// </summary>
    private void OnServerDataError()
    {
        if (logger != null)
        {
            logger.Send("call OnServerDataError... ");
        }
    }
#endregion
    
#region P2P stuff
    
    /// <summary>
    /// Every newly connected instance peer gets a test RPC with a fixed string.
    /// </summary>
    void uLink_OnPeerConnected(NetworkPeer peer)
    {
        networkP2P.RPC("TestPeerConnectRPC", peer, "qwerty");
    }
    
    /// <summary>
    /// Pushes a login's current data with its game and team ids to the instance that hosts the
    /// game; when info is null, nothing is sent.
    /// </summary>
    internal void UpdateLogin(NodeManager.OneInstanceInfo info, int gameid, int teamid, LobbyLogin login)
    {
        if (info != null)
        {
            networkP2P.RPC("UpdateLogin", info.peer, gameid, teamid, login);
        }
    }
    
    /// <summary>
    /// Asks the instance to add the login to game gameid on team teamid, with replaceId forwarded
    /// as it is. The instance answers through AddPersonToGameConfirm.
    /// </summary>
    internal void AddPersonToGame(NodeManager.OneInstanceInfo info, int gameid, int teamid, LobbyLogin login,int replaceId)
    {
        if (info != null)
        {
            networkP2P.RPC("AddPersonToGame", info.peer, gameid, teamid, login,replaceId);
        }
    }
    
    [RPC]
    void AddPersonToGameConfirm(int gameId, int loginId, NetworkP2PMessageInfo info)
    {
        // The instance's confirmation is recorded by SubscribeManager for that game and login.
        subscribeManager.ConfirmAddPersonToGame(gameId, loginId);
    }
    
    public void SendLoginListToPeer(SubscribeManager.GroupInfo group, NetworkPeer peer)
    {
        // The instance answers with InitLoginListAnswer, which starts the game through
        // SubscribeManager.StartGame.
        networkP2P.RPC("InitLoginList", peer, group, group.GameTime);
    }
    
    /// <summary>
    /// Diamonds are granted through the auth server rather than locally. If the transport, TCP
    /// manager or auth system is missing, the reward is dropped without a log.
    /// </summary>
    private void AddGameRewardInDiamonds(LobbyLogin login, int count, GetCurrencySource source)
    {
        if (transportManager != null)
        {
            TcpConnectionManager cm = transportManager.TcpManager;
            if (cm != null)
            {
                SystemAuthServer systemAuthServer = cm.GetSystem<SystemAuthServer>();
                if (systemAuthServer != null)
                {
                    systemAuthServer.AddGameRewardInDiamonds(login, count, source);
                }
            }
        }
    }
    
    /// <summary>
    /// Call from Instance
    /// used to report the result of a guild war
    /// </summary>
    [RPC]
    void GuildWarResult(int guild1, int guild2, int result, NetworkP2PMessageInfo info)
    {
        // Both guilds must be in memory; if either is missing, neither war is stopped and the auth
        // server is not told.
        Guild firstGuild = GuildCollection.Instance.GetGuildById(guild1);
        Guild secondGuild = GuildCollection.Instance.GetGuildById(guild2);
        if (firstGuild == null || secondGuild == null)
        {
            return;
        }
        
        // result is seen from guild1's side: 1 passes true and false to StopWar, -1 passes false
        // and true, and 0 passes null to both. Any other value stops neither war but is still
        // forwarded to the auth server below.
        if (result == 1)
        {
            firstGuild.StopWar(true);
            secondGuild.StopWar(false);
        }
        else if (result == -1)
        {
            firstGuild.StopWar(false);
            secondGuild.StopWar(true);
        }
        else if (result == 0)
        {
            firstGuild.StopWar(null);
            secondGuild.StopWar(null);
        }
        
        SystemAuthServer systemAuthServer = GetSystemAuthServer();
        if (systemAuthServer != null)
        {
            systemAuthServer.SendWarResult(guild1, guild2, result);
        }
    }
    
    //
    /// <summary>
    /// Call from Instance
    /// Game was done online
    /// </summary>
    /// <param name="gs">
    /// <see cref="GameStatistics"/>
    /// </param>
    [RPC]
    void SyncGameStats(GameStatistics gs, int forLoginId, GameType gameType, NetworkP2PMessageInfo info)
    {
        // The first pass collects the ids of every person flagged online in this game; the second
        // pass uses the list to count friends who played together.
        List<int> onlinePersons = new List<int>();
        foreach (int id in gs.Statistics.Keys)
        {
            PersonStatistics person = gs.Statistics[id];
            if (person != null && person.bOnline)
            {
                onlinePersons.Add(id);
            }
        }
        
        // forLoginId -1 applies the statistics to every login in the game; any other value limits
        // the pass to that single login.
        foreach (int loginId in gs.Statistics.Keys)
        {
            if (forLoginId != -1 && loginId != forLoginId)
            {
                continue;
            }
            
            // Only logins in memory are rewarded; an entry whose login is not found is skipped
            // without a log.
            LobbyLogin login = LoginCollections.GetLoginById(loginId);
            PersonStatistics personStat = gs.Statistics[loginId];
            
            if (login != null && personStat != null)
            {
                // Game types that RemoteXmlConfig ignores in rating send no finished-game rating
                // event.
                if (!RemoteXmlConfig.IgnorInRating(gameType))
                {
                    SendRatingInfoToRatingService(login, (int)personStat.personType, personStat.Name, false, 0, false, false, XPSource.KillPerson, gameType, login.Person.SkillId, false, true);
                }
                
                login.lastAccess = Time.time;
                // MaxPersonSkill is read before and after AddXp so a level-up can be detected; for
                // example 5 before and 6 after sends one level-up track.
                int oldSkill = login.MaxPersonSkill;
                LobbyPerson person = login.persons[personStat.personType];
                
                person.AddXp(personStat.TotalScore);
                // The medal reward becomes this person's number of mini-game tries and the used
                // count goes back to zero; SendMinigameGetInfo later spends these tries.
                person.MiniGameMaxTryCount = personStat.medalReward;
                person.MiniGameTryCount = 0;
                
                int newSkill = login.MaxPersonSkill;
                if (oldSkill < newSkill && gameAnalyticsHelper != null)
                {
                    gameAnalyticsHelper.SendLevelUpTrack(login);
                }
                
                // Track for playedGames
                login.PlayedGamesCount++;
                gameAnalyticsHelper.SendPlayedGamesTrack(login);
                
                OnLoginLeveLChange(login);
                
                //Calculate friends
                int friendCount = 0;
                // Friends are counted only for a person who was online, and only among the other
                // online persons. For example, three online friends with FriendGameBonus 10 add 30
                // gold below.
                if (personStat.bOnline)
                {
                    for (int i = 0; i < onlinePersons.Count; i++)
                    {
                        if (loginId != onlinePersons[i])
                        {
                            if (login.HaveFriend(onlinePersons[i]))
                            {
                                friendCount++;
                            }
                        }
                    }
                }
                
                // Each payout is added with its own currency source, and amounts of zero or less
                // are skipped.
                if (personStat.goldReward > 0)
                {
                    login.AddGold(personStat.goldReward, GetCurrencySource.MatchReward);
                }
                
                if (personStat.realtimeGoldBonus > 0)
                {
                    login.AddGold(personStat.realtimeGoldBonus, GetCurrencySource.SurvivleTimeBonus);
                }
                
                if (friendCount > 0 && RemoteXmlConfig.FriendGameBonus > 0)
                {
                    login.AddGold(friendCount * RemoteXmlConfig.FriendGameBonus, GetCurrencySource.GameWithFriendReward);
                }
                
                if (personStat.diamondReward > 0)
                {
                    // Diamonds go through the auth server via AddGameRewardInDiamonds, not through
                    // the login like gold.
                    AddGameRewardInDiamonds(login, personStat.diamondReward, GetCurrencySource.MatchReward);
                }
                
                // One OnMoneyChange after all gold and diamond changes, so the client refreshes
                // its balances once per game.
                OnMoneyChange(login);
                
                //bonus
                if (personStat.bOnline && (loginId == gs.winnerLoginId))
                {
                    // The winner bonus needs both the match on gs.winnerLoginId and the online
                    // flag.
                    serverDataCollection.AddWinnerGameBonus(login, personStat.personType);
                }
            }
        }
    }
    
    /// <summary>
    /// Forwards one rating event to the auth server; it does nothing when the transport, TCP
    /// manager or auth system is missing. The last flag tells whether the event comes from a
    /// finished game (SyncGameStats) or from a single kill or death.
    /// </summary>
    void SendRatingInfoToRatingService(LobbyLogin login, int personType, string personName, bool bKiller, int xp, bool bDead, bool needAnswer, XPSource source, GameType gameType, int rank, bool sameGuild, bool bFinishGame)
    {
        if (transportManager != null)
        {
            TcpConnectionManager cm = transportManager.TcpManager;
            if (cm != null)
            {
                SystemAuthServer systemAuthServer = cm.GetSystem<SystemAuthServer>();
                if (systemAuthServer != null)
                {
                    systemAuthServer.UpdateRatingInfo(login, personType, personName, bKiller, xp, bDead, needAnswer, source, gameType, rank, sameGuild, bFinishGame);
                }
            }
        }
    }
    
    //New Style
    [RPC]
    void UpdateRatingInfo(int loginId, int targetLoginId, int personType, string personName, bool bKiller, int xp, bool bDead, int xp_source, int gameType, int rank, bool updatePersonGlobalstat, NetworkP2PMessageInfo info)
    {
        // Reports a single kill or death event from an instance; logins not in memory are ignored
        // entirely.
        LobbyLogin login = LoginCollections.GetLoginById(loginId);
        
        if (login != null)
        {
            // Kill and death totals are updated before the rating filter below, so game types
            // ignored in rating still count toward a person's global statistics.
            if (updatePersonGlobalstat)
            {
                LobbyPerson person = login.persons[(Assets.Scripts.CommonServerData.Entries.PersonType)personType];
                
                if (person != null)
                {
                    if (bKiller)
                    {
                        person.TotalKillCount += 1;
                    }
                    if (bDead)
                    {
                        person.TotalDeathCount += 1;
                    }
                }
            }
            
            // For game types ignored in rating, the kill and death flags are cleared, but the xp
            // is still sent.
            if (RemoteXmlConfig.IgnorInRating((GameType)gameType))
            {
                bKiller = false;
                bDead = false;
            }
            
            bool sameGuild = false;
            
            // sameGuild stays false unless there is a target and the login has a guild. It becomes
            // true when the target has no guild (-1) or shares the login's guild: login guild 7
            // and target guild 7 give true, target guild 3 gives false.
            if ((targetLoginId != -1) && (login.GuildId != -1))
            {
                int targetGuildId = GuildCollection.Instance.GetGuildIdByLoginId(targetLoginId);
                sameGuild = (targetGuildId == -1 || targetGuildId == login.GuildId);
            }
            
            // needAnswer is true here, unlike the finished-game call in SyncGameStats.
            SendRatingInfoToRatingService(login, personType, personName, bKiller, xp, bDead, true, (XPSource)xp_source, (GameType)gameType, rank, sameGuild, false);
        }
    }
    
    
    /// <summary>
    /// Call from Instance
    /// used to notify about instance stopping
    /// </summary>
    [RPC]

    void InstanceStopping(string ticket, NetworkP2PMessageInfo info)
    {
        // The instance is identified by its ticket in the node's instance collection.
        nodeManager.instanceCollection.OnInstanceStopping(ticket);
    }
    
    /// <summary>
    /// Call from Instance
    /// used to sync achievements on Lobbby
    /// </summary>
    [RPC]

    void AchievementSync(int loginId, int personType, int achievementId, bool bComplete, int progress, NetworkP2PMessageInfo info)
    {
        // Unknown logins are ignored; lastAccess is refreshed on each instance sync, as in the
        // other sync handlers.
        LobbyLogin login = LoginCollections.GetLoginById(loginId);
        if (login != null)
        {
            login.lastAccess = Time.time;
            PersonType type = (PersonType)personType;
            LobbyPerson p = login.persons[type];
            // The achievement is updated on the person of the type the instance reports, not on
            // the login's currently selected person.
            p.UpdateAchievement(login, achievementId, bComplete, progress);
        }
    }
    
    /// <summary>
    /// Call from Instance
    /// used to sync partner events on Lobbby
    /// </summary>
    [RPC]

    void PartnerEventSync(int loginId, int eventId)
    {
        LobbyLogin login = LoginCollections.GetLoginById(loginId);
        if (login != null)
        {
            login.lastAccess = Time.time;
            
            // The partner event is recorded on the login; completion is reported back through the
            // game event manager and OnPartnerEventComplete.
            login.AddEvent(eventId);
        }
    }
    
    
    /// <summary>
    /// Call from Instance
    /// used to sync quest on Lobbby
    /// </summary>
    [RPC]
    void QuestSync(int loginId, int progress, int questId, NetworkP2PMessageInfo info)
    {
        // The instance's progress overwrites the lobby's value; unknown logins or quest ids are
        // ignored.
        LobbyLogin login = LoginCollections.GetLoginById(loginId);
        if (login != null)
        {
            IQuest quest = login.quests.GetQuestById(questId);
            if (quest != null)
            {
                quest.progress = progress;
            }
        }
    }
    
    /// <summary>
    /// Call from Instance
    /// used to sync item counts on Lobbby
    /// </summary>
    [RPC]
    void SyncPerson(personItemInfos pii, NetworkP2PMessageInfo info)
    {
        // Each count is reconciled with Math.Min of the lobby's and the instance's values, so a
        // sync can only lower counts, never raise them. With 5 elixirs in the lobby, an instance
        // report of 3 gives 3, and a report of 8 leaves 5.
        LobbyLogin login = LoginCollections.GetLoginById(pii.loginid);
        if (login != null)
        {
            login.lastAccess = Time.time;
            // An id of -1 means this slot was not reported and is left alone; the same holds for
            // the energy elixir, equipment and bird rank below.
            if (pii.hp_elixir_id != -1)
            {
                int c = login.elixirCount(pii.hp_elixir_id);
                login.SetElixirCount(pii.hp_elixir_id, Math.Min(c, pii.hp_elixir_count));
            }
            
            if (pii.energy_elixir_id != -1)
            {
                int c = login.elixirCount(pii.energy_elixir_id);
                login.SetElixirCount(pii.energy_elixir_id, Math.Min(c, pii.energy_elixir_count));
            }
            
            if (pii.equip_id != -1)
            {
                int c = login.EquipCount(pii.equip_id);
                login.SetEquipCount(pii.equip_id, Math.Min(c, pii.equip_count));
            }
            // Ammo and birds are kept per person, so the person of the reported type is updated,
            // and its selected ammo is taken from the instance as it is.
            LobbyPerson person = login.persons[pii.personType];
            person.selectedAmmoId = pii.selected_ammo_id;
            
            foreach (KeyValuePair<int, int> kvp in pii.ammos)
            {
                int c = person.GetAmmoCount(kvp.Key);
                person.SetAmmoCount(kvp.Key, Math.Min(c, kvp.Value));
            }
            
            if (pii.bird_rank != -1)
            {
                int c = person.GetBirdCount(pii.bird_rank);
                person.SetBirdCount(pii.bird_rank, Math.Min(c, pii.bird_count));
            }
            
            // Tournament lives are taken from the instance as they are, without the Math.Min rule.
            if (login.loginTournamentInfo != null)
            {
                login.loginTournamentInfo.SetLifes(person.Type, pii.tournamentLives);
            }
            
            // Survival bests are replaced only when strictly better; CheckSurvivalResult runs
            // before the comparison.
            if ((int)pii.gameType == (int)GameType.Survival)
            {
                person.CheckSurvivalResult();
                if (pii.survivalTime > person.SurvivalBestTime)
                {
                    person.SurvivalBestTime = pii.survivalTime;
                }
                
                if (pii.survivalGold > person.SurvivalBestGoldReward)
                {
                    person.SurvivalBestGoldReward = pii.survivalGold;
                }
            }
        }
    }
    
    /// <summary>
    /// Call from Instance
    /// used to sync changed person settings on Lobbby
    /// </summary>
    [RPC]
    void InstanceSettingsSave(int loginId, string settings, NetworkP2PMessageInfo info)
    {
        // Unlike the client SettingsSave RPC, this path saves the login at once through the login
        // collections.
        LobbyLogin login = LoginCollections.GetLoginById(loginId);
        if (login != null)
        {
            login.lastAccess = Time.time;
            login.settings = settings;
            if (loginCollections != null)
            {
                loginCollections.SaveLogin(login);
            }
        }
    }
    
    /// <summary>
    /// Call from Instance
    /// used to confirm that the login list was received and the game can start
    /// </summary>
    [RPC]
    void InitLoginListAnswer(int gameId, NetworkP2PMessageInfo info)
    {
        // Reply to the login list sent by SendLoginListToPeer; SubscribeManager starts the game
        // with this id.
        subscribeManager.StartGame(gameId);
    }
    
    /// <summary>
    /// Call from Instance
    /// used to notify about  kill action in first session
    /// </summary>
    [RPC]

    void KillActionInFirstSession(bool bKill, int killerLoginId, int killerType, int victimLoginId, int victimType, string levelName, int itemId, Vector3 victimPosition, Vector3 killerPosition, bool isFirstSession, NetworkP2PMessageInfo info)
    {
        // bKill selects the track: a kill is reported for the killer's login, otherwise a death
        // for the victim's. Nothing is sent without an analytics helper, or when the chosen login
        // is not in memory.
        if (gameAnalyticsHelper != null)
        {
            if (bKill)
            {
                LobbyLogin killerLogin = LoginCollections.GetLoginById(killerLoginId);
                
                if (killerLogin != null)
                {
                    gameAnalyticsHelper.SendKillTrack(killerLogin, killerType, victimType, levelName, itemId, victimPosition, killerPosition, isFirstSession);
                }
            }
            else
            {
                LobbyLogin victimLogin = LoginCollections.GetLoginById(victimLoginId);
                
                if (victimLogin != null)
                {
                    gameAnalyticsHelper.SendDeathTrack(victimLogin, killerType, victimType, levelName, itemId, victimPosition, killerPosition, isFirstSession);
                }
            }
        }
    }
    
    /// <summary>
    /// The answer comes back asynchronously through OnLoginParamsStringReceived, which
    /// InitRatingCallback wires.
    /// </summary>
    private void RequestLoginParamsString(LobbyLogin login, int refType, string externMod)
    {
        if (transportManager != null)
        {
            TcpConnectionManager cm = transportManager.TcpManager;
            if (cm != null)
            {
                SystemAuthServer systemAuthServer = cm.GetSystem<SystemAuthServer>();
                
                if (systemAuthServer != null)
                {
                    systemAuthServer.RequestLoginParams(login.loginId, refType, externMod);
                }
            }
        }
    }
    
    /// <summary>
    /// The answer is dropped when the login has left memory or has no assigned client player.
    /// </summary>
    private void OnLoginParamsStringReceived(int loginId, string refString, string externMod)
    {
        LobbyLogin login = LoginCollections.GetLoginById(loginId);
        
        if (login == null)
        {
            return;
        }
        
        if (!login.player.Equals(NetworkPlayer.unassigned))
        {
            SendRpc("LoginParamsResponse", login.player, refString, externMod);
        }
    }
    
    [RPC]
    void LoginParamsRequest(int id, string externMod, NetworkMessageInfo info)
    {
        // Client RPCs find the caller through its NetworkPlayer, so a client can only ask for its
        // own login's params.
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            RequestLoginParamsString(login, id, externMod);
        }
    }
    
    [RPC]
    void WeaponInfoRequest(NetworkMessageInfo info)
    {
        // Sends the weapon upgrade table to any caller; no login is needed.
        SendRpc("WeaponInfoResponse", info.sender, serverDataCollection.weaponUpgradeInfos);
    }
    
    [RPC]
    void FriendBonusRequest(NetworkMessageInfo info)
    {
        int bonusInfo1;
        int bonusInfo2;
        int bonusInfo3;
        int bonusInfo4;
        int bonusInfo5;
        // The five values for today's friend bonus come out as out parameters and are sent in the
        // same order.
        serverDataCollection.GetTodayFriendBonusInfo(out bonusInfo1, out bonusInfo2, out bonusInfo3, out bonusInfo4, out bonusInfo5);
        SendRpc("FriendBonusResponse", info.sender, bonusInfo1, bonusInfo2, bonusInfo3, bonusInfo4, bonusInfo5);
    }
    
    /// <summary>
    /// GameEventManager.OnCompleteEvent calls this; first tells the client whether this is the
    /// first completion of the event.
    /// </summary>
    private void OnPartnerEventComplete(LobbyLogin login, int eventId, bool first)
    {
        if (login != null)
        {
            SendRpc("OnPartnerEventCompleted", login.player, eventId, first);
        }
    }
    
    [RPC]
    void FriendsGiftStatusRequest(int[] loginIds, NetworkMessageInfo info)
    {
        // The gift statuses are computed by the caller's login for the requested ids.
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            SendRpc("FriendsGiftStatusResponse", info.sender, login.GetFriendGiftStatuses(loginIds));
        }
    }
    
    /// <summary>
    /// Passed to LoginsLoader as its second callback to send the sender's gift statuses for the
    /// processed ids.
    /// </summary>
    private void SendGiftStatuses(LobbyLogin login, List<int> loginIds)
    {
        if (login != null)
        {
            SendRpc("FriendsGiftStatusResponse", login.player, login.GetFriendGiftStatuses(loginIds));
        }
    }
    
    /// <summary>
    /// Passed to LoginsLoader as its per-login action; the gift rules themselves live in
    /// LobbyLogin.
    /// </summary>
    private void SendGift(LobbyLogin sender, LobbyLogin receiver)
    {
        sender.SendGift(receiver);
    }
    
    private void ReceiveGift(LobbyLogin sender, LobbyLogin receiver)
    {
        sender.ReceiveGift(receiver);
    }
    
    [RPC]
    void SendGiftFor(int[] loginIds, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            // GetLoginIdsForGifts filters the requested ids; an empty result skips the loader
            // entirely, so no status answer is sent.
            List<int> giftLoginIds = login.GetLoginIdsForGifts(loginIds);
            if (giftLoginIds.Count > 0)
            {
                // The loader gets the login collections to find the target logins before it
                // applies SendGift.
                LoginsLoader loader = new LoginsLoader(login, giftLoginIds, SendGift, SendGiftStatuses);
                loader.Load(loginCollections);
            }
        }
    }
    
    [RPC]
    void ReceiveGiftFrom(int targetLoginId, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            // The single target is wrapped in a list so that the same LoginsLoader path as
            // SendGiftFor handles receiving.
            List<int> giftLoginIds = new List<int>() { targetLoginId };
            if (giftLoginIds.Count > 0)
            {
                LoginsLoader loader = new LoginsLoader(login, giftLoginIds, ReceiveGift, SendGiftStatuses);
                loader.Load(loginCollections);
            }
        }
    }
    
    [RPC]
    void FriendGroupInfoRequest(int[] loginIds, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        // Answers with the friend group infos and then the caller's ready state; a caller outside
        // any group is shown as a group of one with nobody ready.
        if (groupManager != null && login != null)
        {
            SendRpc("FriendGroupInfoResponse", info.sender, groupManager.GetFriendGroupInfos(login, loginIds));
            
            GroupManager.FriendGroup group = groupManager.GetGroupByLoginId(login.loginId);
            
            if (group != null)
            {
                SendRpc("FriendGroupReadyStatus", info.sender, new PersonsGroupInfo(group.loginIds, group.readyIds), false);
            }
            else
            {
                SendRpc("FriendGroupReadyStatus", info.sender, new PersonsGroupInfo(new List<int>() { login.loginId }, new List<int>()), false);
            }
        }
    }
    
    [RPC]
    void FriendGroupInvite(int loginId, string json, GameType gameType, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        LobbyLogin invitedLogin = LoginCollections.GetLoginById(loginId);
        
        // An invite needs a known online target other than the caller; CanAddRequest then applies
        // the group rules for the game type.
        if (groupManager != null && login != null && invitedLogin != null && invitedLogin.bOnline && invitedLogin.loginId != login.loginId)
        {
            if (groupManager.CanAddRequest(login, invitedLogin, gameType))
            {
                GroupManager.FriendGroup group = groupManager.AddRequest(login, invitedLogin, gameType);
                SendRpc("FriendGroupInfoChange", info.sender, loginId, groupManager.GetFriendInfo(login, invitedLogin));
                
                // A target connected to the lobby gets a client RPC. Otherwise, if it is in a
                // game, the invite goes to its instance over P2P; with neither, only the sender
                // sees the change.
                if (invitedLogin.player.isConnected && !invitedLogin.player.isUnassigned)
                {
                    SendRpc("FriendGroupInviteRecieve", invitedLogin.player, login.loginId, group.GroupId, json, gameType);
                }
                else
                {
                    NetworkPeer peer = subscribeManager.GetLoginPeer(invitedLogin);
                    if (!peer.Equals(NetworkPeer.unassigned))
                    {
                        networkP2P.RPC("FriendGroupInvite", peer, loginId, group.GroupId, json, gameType);
                    }
                }
            }
            else if (logger != null)
            {
                logger.Send("FriendGroupInvite from " + login.loginId + " to " + invitedLogin.loginId + " failed");
            }
        }
    }
    
    [RPC]
    void FriendGroupInviteAccept(int loginId, int groupId, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        LobbyLogin inviterLogin = LoginCollections.GetLoginById(loginId);
        
        if (login != null && inviterLogin != null)
        {
            GroupManager.FriendGroup group;
            // CanAcceptInvite receives LeaveGroup as a callback and returns the group through its
            // out parameter.
            if (groupManager != null && groupManager.CanAcceptInvite(login, inviterLogin, groupId, LeaveGroup, out group))
            {
                // Once the group is full, the remaining pending invites for it are withdrawn.
                if (group.IsFull)
                {
                    groupManager.RemoveAllInvites(group);
                }
                
                SendRpc("FriendGroupInfoChange", info.sender, loginId, groupManager.GetFriendInfo(login, inviterLogin));
                SendRpc("FriendGroupInviteAcceptSuccess", info.sender, group.gameType);
                // Each side gets FriendGroupInfoChange built from its own point of view, and then
                // every member gets the new ready state.
                SendRpc("FriendGroupInfoChange", inviterLogin.player, login.loginId, groupManager.GetFriendInfo(inviterLogin, login));
                
                SendGroupReadyStatusForAll(group, true);
            }
            else if (logger != null)
            {
                logger.Send("FriendGroupInviteAccept CanAcceptInvite = false");
            }
        }
    }
    
    /// <summary>
    /// Guild mode does not search at once: the group is registered with the guild wars manager as a
    /// challenge team, and its members are sent the team and the current groups. Other modes go
    /// straight to matchmaking.
    /// </summary>
    private void OnAllPersonsReady(GroupManager.FriendGroup group)
    {
        if (group.gameType != GameType.GuildMode)
        {
            OnStartSearchGroup(group, group.gameType);
        }
        else
        {
            Guild guild = GuildCollection.Instance.GetGuildById(group.guildId);
            GuildWarsManager.GuildWarGroup guildWarGroup = new GuildWarsManager.GuildWarGroup(group, guild);
            guildWarsManager.AddGroup(guildWarGroup);
            SendGuildWarTotalInfo(guildWarGroup);
        }
    }
    
    [RPC]
    void MakeGuildChallenge(int groupId, NetworkMessageInfo info)
    {
        // Both groups are told the new challenge state only if CanMakeGuildChallenge allows it; a
        // missing own or target group is left to that check.
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            GuildWarsManager.GuildWarGroup ownGroup = guildWarsManager.GetGroupByLoginId(login.loginId);
            GuildWarsManager.GuildWarGroup targetGroup = guildWarsManager.GetGroupById(groupId);
            
            if (guildWarsManager.CanMakeGuildChallenge(login, ownGroup, targetGroup))
            {
                guildWarsManager.MakeGuildChallenge(ownGroup, targetGroup);
                SendGuildWarGroupsInfo(ownGroup);
                SendGuildWarGroupsInfo(targetGroup);
            }
        }
    }
    
    [RPC]
    void AcceptGuildChallenge(int groupId, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            GuildWarsManager.GuildWarGroup ownGroup = guildWarsManager.GetGroupByLoginId(login.loginId);
            GuildWarsManager.GuildWarGroup targetGroup = guildWarsManager.GetGroupById(groupId);
            if (ownGroup == null || targetGroup == null)
            {
                return;
            }
            
            Guild ownGuild = GuildCollection.Instance.GetGuildById(ownGroup.GuildId);
            // Both guilds must still be able to rate. If the caller's guild cannot, its invites
            // are dropped and the client gets the guild-mode answer with code 1 and the rate; if
            // the target's guild cannot, only the target's invites are dropped.
            if (ownGuild == null || !ownGuild.CanDoRate())
            {
                guildWarsManager.RemoveInvites(ownGroup.GroupId);
                SendRpc("CheckGuildModeButtonAnswer", info.sender, 1, RemoteXmlConfig.GuildWarRate);
                return;
            }
            
            Guild targetGuild = GuildCollection.Instance.GetGuildById(targetGroup.GuildId);
            if (targetGuild == null || !targetGuild.CanDoRate())
            {
                guildWarsManager.RemoveInvites(targetGroup.GroupId);
                return;
            }
            
            if (guildWarsManager.CanAcceptGuildChallenge(login, ownGroup, targetGroup))
            {
                // Accepting starts the matchmaking search for both groups together.
                guildWarsManager.AcceptGuildChallenge(login, ownGroup, targetGroup);
                OnStartSearchGuildGroup(ownGroup, targetGroup);
            }
        }
    }
    
    [RPC]
    void GuildWarGroupsInfoRequest(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            GuildWarsManager.GuildWarGroup group = guildWarsManager.GetGroupByLoginId(login.loginId);
            if (group != null)
            {
                SendGuildWarGroupsInfo(group, login);
            }
        }
    }
    
    /// <summary>
    /// Only members whose client is connected are addressed; with none left, nothing is sent.
    /// </summary>
    private void SendGuildWarGroupsInfo(GuildWarsManager.GuildWarGroup group)
    {
        if (group == null)
        {
            return;
        }
        
        List<NetworkPlayer> playerList = new List<NetworkPlayer>();
        for (int i = 0; i < group.loginIds.Count; i++)
        {
            LobbyLogin login = LoginCollections.GetLoginById(group.loginIds[i]);
            if (login != null && login.player.isConnected)
            {
                playerList.Add(login.player);
            }
        }
        
        if (playerList.Count == 0)
        {
            return;
        }
        
        SendRpc("GuildWarGroupsInfoResponse", playerList, new GuildWarGroupsInfos(guildWarsManager, group));
    }
    
    /// <summary>
    /// Team info is sent before the groups list, so the client has its team when the list arrives.
    /// </summary>
    private void SendGuildWarTotalInfo(GuildWarsManager.GuildWarGroup group)
    {
        if (group == null)
        {
            return;
        }
        
        List<NetworkPlayer> playerList = new List<NetworkPlayer>();
        for (int i = 0; i < group.loginIds.Count; i++)
        {
            LobbyLogin login = LoginCollections.GetLoginById(group.loginIds[i]);
            if (login != null && login.player.isConnected)
            {
                playerList.Add(login.player);
            }
        }
        
        if (playerList.Count == 0)
        {
            return;
        }
        
        SendRpc("GuildWarTeamInfo", playerList, new GuildWarTeamInfo(group));
        SendRpc("GuildWarGroupsInfoResponse", playerList, new GuildWarGroupsInfos(guildWarsManager, group));
    }
    
    /// <summary>
    /// Single-client variant, used when one member asks for the groups list.
    /// </summary>
    private void SendGuildWarGroupsInfo(GuildWarsManager.GuildWarGroup group, LobbyLogin login)
    {
        if (login != null)
        {
            SendRpc("GuildWarGroupsInfoResponse", login.player, new GuildWarGroupsInfos(guildWarsManager, group));
        }
    }
    
    [RPC]
    void CancelGuildChallenge(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        DisbandGuildWarsGroupIfExist(login);
    }
    
    /// <summary>
    /// A login removed from its guild also leaves a guild-mode friend group, with its invites
    /// withdrawn, and any guild war group it belongs to is disbanded.
    /// </summary>
    private void OnRemoveFromGuild(LobbyLogin login)
    {
        GroupManager.FriendGroup group = groupManager.GetGroupByLoginId(login.loginId);
        if (group != null && group.gameType == GameType.GuildMode)
        {
            LeaveGroup(login, true);
        }
        
        DisbandGuildWarsGroupIfExist(login);
    }
    
    private void DisbandGuildWarsGroupIfExist(LobbyLogin login)
    {
        if (login == null)
        {
            return;
        }
        
        // Logins outside any guild war group pass through without an effect.
        GuildWarsManager.GuildWarGroup group = guildWarsManager.GetGroupByLoginId(login.loginId);
        if (group != null)
        {
            DisbandGuildWarsGroup(group, login);
        }
    }
    
    /// <summary>
    /// The group is removed from the guild wars manager first, and then each member in memory is
    /// sent ExitGuildChallenge with the group id.
    /// </summary>
    private void DisbandGuildWarsGroup(GuildWarsManager.GuildWarGroup group, LobbyLogin login)
    {
        if (group != null)
        {
            guildWarsManager.RemoveGroup(group);
            for (int i = 0; i < group.loginIds.Count; i++)
            {
                LobbyLogin member = LoginCollections.GetLoginById(group.loginIds[i]);
                if (member != null)
                {
                    SendRpc("ExitGuildChallenge", member.player, group.GroupId);
                }
            }
        }
    }
    
    /// <summary>
    /// removeInvites true also withdraws the login's pending invites; disconnect and guild removal
    /// pass true, the LeaveFriendGroup RPC false. The leaver gets a one-person state, and the
    /// members who stay either start searching, if everyone left is ready, or get the new ready
    /// state.
    /// </summary>
    private void LeaveGroup(LobbyLogin login, bool removeInvites)
    {
        if (login != null)
        {
            if (removeInvites)
            {
                groupManager.RemoveAllInvites(login.loginId);
            }
            
            GroupManager.FriendGroup group = groupManager.GetGroupByLoginId(login.loginId);
            if (group != null)
            {
                groupManager.RemovePersonFromGroup(login, group);
                SendRpc("FriendGroupReadyStatus", login.player, new PersonsGroupInfo(new List<int>() { login.loginId }, new List<int>()), true);
                
                if (group.Count > 0)
                {
                    // A leave can make a group all-ready: with two ready members and one unready
                    // member who leaves, the group searches at once and is removed.
                    if (group.AllPersonsReady)
                    {
                        OnAllPersonsReady(group);
                        groupManager.RemoveGroup(group);
                    }
                    else
                    {
                        SendGroupReadyStatusForAll(group, true);
                    }
                }
            }
        }
    }
    
    [RPC]
    void LeaveFriendGroup(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        LeaveGroup(login, false);
    }
    
    [RPC]
    void SetFriendGroupReadyStatus(bool ready, GameType gameType, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            GroupManager.FriendGroup group = groupManager.GetGroupByLoginId(login.loginId);
            // In guild mode a player without a group gets a new one-person group bound to its
            // guild, so guild war matchmaking always goes through a group.
            if (group == null && gameType == GameType.GuildMode)
            {
                group = new GroupManager.FriendGroup(login.loginId, GameType.GuildMode);
                group.guildId = login.GuildId;
                groupManager.AddGroupToCollection(login, group);
            }
            
            if (group != null)
            {
                group.SetReadyStatus(login.loginId, ready);
                // Marking the last member ready starts the search and removes the group; otherwise
                // all members see the new state.
                if (group.AllPersonsReady)
                {
                    OnAllPersonsReady(group);
                    groupManager.RemoveGroup(group);
                }
                else
                {
                    SendGroupReadyStatusForAll(group, false);
                }
            }
            else if (ready)
            {
                // A solo player outside any group searches directly when it marks ready; unmarking
                // without a group does nothing.
                OnStartSearchGroup(gameType, login);
            }
        }
    }
    
    /// <summary>
    /// needrefreshleftpart is passed on to the clients unchanged.
    /// </summary>
    private void SendGroupReadyStatusForAll(GroupManager.FriendGroup group, bool needrefreshleftpart)
    {
        if (group == null)
        {
            return;
        }
        
        List<NetworkPlayer> playerList = new List<NetworkPlayer>();
        foreach (int loginId in group.loginIds)
        {
            LobbyLogin login = LoginCollections.GetLoginById(loginId);
            // Members whose player is disconnected or unassigned are skipped before the list send.
            if (login != null && login.player.isConnected && !login.player.isUnassigned)
            {
                playerList.Add(login.player);
            }
        }
        
        if (playerList.Count > 0)
        {
            SendRpc("FriendGroupReadyStatus", playerList, new PersonsGroupInfo(group.loginIds, group.readyIds), needrefreshleftpart);
        }
    }
    
    [RPC]
    void FriendGuildInfoRequest(int[] loginIds, NetworkMessageInfo info)
    {
        // The id list is the requested ids plus every friend in memory who is neither requested
        // nor already in the caller's guild; the Contains check keeps requested ids from being
        // added twice.
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login == null)
        {
            return;
        }
        
        Guild guild = login.Guild;
        List<int> requestedIds = new List<int>(loginIds);
        List<int> friends = login.GetFriendList();
        if (friends != null)
        {
            foreach (int friendId in friends)
            {
                if (guild != null && guild.loginGuilds.ContainsKey(friendId))
                {
                    continue;
                }
                
                if (loginIds.Contains(friendId))
                {
                    continue;
                }
                
                LobbyLogin friendLogin = LoginCollections.GetLoginById(friendId);
                if (friendLogin != null)
                {
                    requestedIds.Add(friendId);
                }
            }
        }
        
        FriendGuildInfos friendInfos = GuildCollection.Instance.GetFriendGuildInfos(login, requestedIds);
        FriendGuildInfos selfInviteInfos;
        List<LoginGuild> otherMembers = new List<LoginGuild>();
        
        // Only the guild master also gets the members missing from the request and the
        // self-invites, which are then queued for removal through AddForRemoveSelfInvites.
        if (guild != null && guild.MasterLoginId == login.loginId)
        {
            foreach (LoginGuild member in guild.loginGuilds.Values)
            {
                if (member.loginId == login.loginId)
                {
                    continue;
                }
                
                bool requested = false;
                for (int i = 0; i < loginIds.Length; i++)
                {
                    if (loginIds[i] == member.loginId)
                    {
                        requested = true;
                        break;
                    }
                }
                
                if (!requested)
                {
                    otherMembers.Add(member);
                }
            }
            
            selfInviteInfos = GuildCollection.Instance.GetFriendGuildInfos(login, new List<int>(guild.selfInvites.Keys));
            GuildCollection.Instance.AddForRemoveSelfInvites(guild.selfInvites);
        }
        else
        {
            // Everyone else gets an empty self-invite list and no other members.
            selfInviteInfos = new FriendGuildInfos();
        }
        
        SendRpc("FriendGuildInfoResponse", info.sender, friendInfos, selfInviteInfos, otherMembers);
    }
    
    [RPC]
    void FriendGuildInvite(int loginId, NetworkMessageInfo info)
    {
        // The invite is recorded on the guild before delivery is tried, so it stands even when the
        // target is offline.
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login == null)
        {
            return;
        }
        
        Guild guild = login.Guild;
        if (guild == null)
        {
            return;
        }
        
        guild.InviteMember(loginId);
        
        LobbyLogin targetLogin = LoginCollections.GetLoginById(loginId);
        if (targetLogin != null)
        {
            // Delivery works as in FriendGroupInvite: a client RPC when the target is connected to
            // the lobby, otherwise its instance over P2P, otherwise nothing.
            if (targetLogin.player.isConnected && !targetLogin.player.isUnassigned)
            {
                SendRpc("OnGuildInviteRecieve", targetLogin.player, login.loginId, login.FullPersonName, login.personType, false, guild.Name);
            }
            else
            {
                NetworkPeer peer = subscribeManager.GetLoginPeer(targetLogin);
                if (!peer.Equals(NetworkPeer.unassigned))
                {
                    networkP2P.RPC("OnGuildInviteRecieveToInstance", peer, loginId, login.loginId, login.FullPersonName, login.personType, guild.Name);
                }
            }
        }
        
        // The caller is always told to refresh its guild info, whether or not the target was
        // reached.
        SendRpc("GuildUpdateInfoRecieved", info.sender);
    }
    
    [RPC]
    void GuildMasterInviteAccept(int loginId, NetworkMessageInfo info)
    {
        // Only the master can accept a self-invite, and only one present in guild.selfInvites.
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login == null)
        {
            return;
        }
        
        Guild guild = login.Guild;
        if (guild == null || guild.MasterLoginId != login.loginId)
        {
            return;
        }
        
        LoginGuild loginGuild;
        if (guild.selfInvites.TryGetValue(loginId, out loginGuild))
        {
            // The joining login may not be in memory, so it is fetched or loaded first;
            // CanInvitable is read when the login is available, not when the request arrives.
            loginCollections.GetOrLoadLoginById(loginId, (x) =>
                {
                    if (guild.CanInvitable)
                    {
                        guild.AddMember(x, loginGuild);
                        SendRpc("GuildUpdateInfoRecieved", login.player);
                        SendRpc("GuildUpdateInfoRecieved", x.player);
                    }
                });
        }
    }
    
    [RPC]
    void FriendGuildInviteRecieve(int loginId, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login == null)
        {
            return;
        }
        
        LobbyLogin inviterLogin = LoginCollections.GetLoginById(loginId);
        if (GuildCollection.Instance != null)
        {
            // The guild joined is the inviter's current guild, looked up by the inviter's login
            // id.
            int guildId = GuildCollection.Instance.GetGuildIdByLoginId(loginId);
            Guild guild = GuildCollection.Instance.GetGuildById(guildId);
            if (guild == null || !guild.CanInvitable)
            {
                return;
            }
            
            guild.AddMember(login);
            SendRpc("GuildUpdateInfoRecieved", info.sender);
            SendRpc("GuildInviteAccepted", info.sender);
            
            if (inviterLogin != null)
            {
                SendRpc("GuildUpdateInfoRecieved", inviterLogin.player);
            }
        }
    }
    
    [RPC]
    void FreeAwardsRequest(string socialFilterName, NetworkMessageInfo info)
    {
        // An unknown social filter name gets no answer.
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login == null)
        {
            return;
        }
        
        SocialNetwork socialNetworkData;
        if (serverDataCollection.name_socialNetworkPrizes.TryGetValue(socialFilterName, out socialNetworkData))
        {
            List<RewardGroup> rewardGroups = socialNetworkData.GetListRewardGroup(login, serverDataCollection);
            SendRpc("FreeAwardsAnswer", info.sender, rewardGroups);
        }
    }
    
    [RPC]
    void LeaveGuildRequest(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login == null)
        {
            return;
        }
        
        Guild guild = login.Guild;
        // The master cannot leave this way; DissolveGuildRequest is its path.
        if (guild == null || guild.MasterLoginId == login.loginId)
        {
            return;
        }
        
        if (GuildCollection.Instance != null)
        {
            GuildCollection.Instance.RemoveMember(guild, login);
        }
        
        SendRpc("LeaveGuildRecieved", info.sender);
    }
    
    [RPC]
    void DissolveGuildRequest(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login == null)
        {
            return;
        }
        
        Guild guild = login.Guild;
        if (guild == null || guild.MasterLoginId != login.loginId)
        {
            return;
        }
        
        // Members in memory are told first; then the guild is deleted and the auth server is sent
        // its id.
        foreach (int memberId in guild.loginGuilds.Keys)
        {
            LobbyLogin member = LoginCollections.GetLoginById(memberId);
            if (member != null)
            {
                SendRpc("LeaveGuildRecieved", member.player);
            }
        }
        
        if (GuildCollection.Instance != null)
        {
            GuildCollection.Instance.DeleteGuild(guild);
            SystemAuthServer systemAuthServer = GetSystemAuthServer();
            if (systemAuthServer != null)
            {
                systemAuthServer.SendDissolveGuild(guild.GuildId);
            }
        }
    }
    
    private void guildRatingRequest()
    {
        // Called through the guildRatingRequest delegate set on GuildCollection; answers arrive
        // through OnGuildRatingReceived.
        SystemAuthServer systemAuthServer = GetSystemAuthServer();
        if (systemAuthServer != null)
        {
            systemAuthServer.SendGuildRatingsRequest();
        }
    }
    
    /// <summary>
    /// Returns null when the transport manager or its TCP manager is missing; several methods below
    /// do the same lookup inline.
    /// </summary>
    private SystemAuthServer GetSystemAuthServer()
    {
        if (transportManager != null)
        {
            TcpConnectionManager cm = transportManager.TcpManager;
            if (cm != null)
            {
                return cm.GetSystem<SystemAuthServer>();
            }
        }
        
        return null;
    }
    
    [RPC]
    void MinigameSelectSpecialItem(bool like, NetworkMessageInfo info)
    {
    }
    
    [RPC]
    void MinigameGetInfo(int selected, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        SendMinigameGetInfo(login, selected);
    }
    
    /// <summary>
    /// selected -1 only queries the state; any other value spends one try if tries remain. With a
    /// maximum of 3 and 1 used, one hit is made and 1 try is left.
    /// </summary>
    public void SendMinigameGetInfo(LobbyLogin login, int selected)
    {
        if (serverDataCollection == null)
        {
            return;
        }
        
        if (login == null)
        {
            return;
        }
        
        LobbyPerson person = login.Person;
        Reward reward = null;
        if (selected != -1 && person.MiniGameTryCount < person.MiniGameMaxTryCount)
        {
            // The hit index is the number of tries used so far.
            reward = serverDataCollection.miniGame.Hit(serverDataCollection, login, person.MiniGameTryCount);
            person.MiniGameTryCount++;
        }
        
        int iconId = -1;
        int itemCount = -1;
        int goldCount = -1;
        int diamondCount = -1;
        // Only the field matching the reward type is set; the others stay -1, as they all do when
        // no hit happened.
        if (reward != null)
        {
            if (reward.Type == RewardType.Gold)
            {
                goldCount = reward.Count;
            }
            else if (reward.Type == RewardType.Diamonds)
            {
                diamondCount = reward.Count;
            }
            else if (reward.Type == RewardType.Item)
            {
                itemCount = reward.Count;
                iconId = reward.IconId;
            }
        }
        
        Item tryItem = null;
        // The next try's prices come from MiniGameTryItems, indexed by the current maximum; from 9
        // tries on no try item is offered and -1 prices are sent.
        if (person.MiniGameMaxTryCount < 9)
        {
            tryItem = serverDataCollection.MiniGameTryItems[person.MiniGameMaxTryCount];
        }
        
        int triesLeft = person.MiniGameMaxTryCount - person.MiniGameTryCount;
        if (tryItem != null)
        {
            SendRpc("MinigameResponse", login.player, selected, iconId, itemCount, goldCount, diamondCount, triesLeft,
                tryItem.GoldPrice, tryItem.DiamondPrice, tryItem.ItemId, false);
        }
        else
        {
            SendRpc("MinigameResponse", login.player, selected, iconId, itemCount, goldCount, diamondCount, triesLeft,
                -1, -1, -1, false);
        }
    }
    
    /// <summary>
    /// Call from Instance
    /// used to sync connected instance
    /// </summary>
    [RPC]

    void PeerAuth(string text, NetworkP2PMessageInfo info)
    {
        // Registers the instance under its sender peer, then, if remote XML is loaded, sends it
        // the XML set and payment data, so a newly connected instance starts with the lobby's
        // current config.
        nodeManager.instanceCollection.OnRPCAuth(text, info.sender);
        
        if (!string.IsNullOrEmpty(serverDataCollection.sRemoteXMLConfig))
        {
            networkP2P.RPC("RemoteXml", info.sender,
                serverDataCollection.sRemoteXMLConfig,
                serverDataCollection.sShopxml,
                serverDataCollection.sQuests,
                serverDataCollection.sPromotion);
            
            networkP2P.RPC("PaymentXml", info.sender,
                serverDataCollection.GetPricePointInfos());
        }
    }
    
    /// <summary>
    /// Sends an updated XML set to instances with PeerMode.Chain; it is the same payload PeerAuth
    /// sends to a single new instance.
    /// </summary>
    internal void SendXmlToAllInstances(string remotexml,
                                        string shopxml,
                                        string questxml,
                                        string promotionxml)
    {
        networkP2P.RPC("RemoteXml", PeerMode.Chain, remotexml, shopxml, questxml, promotionxml);
    }
    
    internal void SendPaymentXmlToAllInstances()
    {
        // Payment data alone, sent the same way as the XML set.
        networkP2P.RPC("PaymentXml", PeerMode.Chain, serverDataCollection.GetPricePointInfos());
    }
    
    /// <summary>
    /// Call from Instance
    /// used to clear subscribe groups on Lobbby
    /// </summary>
    [RPC]

    void InstanceClear(string text, NetworkP2PMessageInfo info)
    {
        // here sender - is Instance peer
        nodeManager.instanceCollection.OnInstanceClear(text);
    }
    
    /// <summary>
    /// Reports the purchase result with the login's updated gold and diamonds to the instance the
    /// login plays on; a login not in a game gets nothing.
    /// </summary>
    internal void OnBuyItemForInst(LobbyLogin login, int itemId, int count, bool autoTake, Errors result)
    {
        if (login == null)
        {
            return;
        }
        
        NetworkPeer peer = subscribeManager.GetLoginPeer(login);
        
        if (!peer.Equals(NetworkPeer.unassigned))
        {
            networkP2P.RPC("ByItemOnInstanceAnswer", peer, login.loginId, itemId, count, autoTake, login.Gold, login.Diamonds, (int)result);
        }
    }
    
    /// <summary>
    /// Call from instance.
    /// used to request item from lobby storage
    /// </summary>
    [RPC]

    void ByItemOnInstance(int loginId,
                          int itemId,
                          bool isGold,
                          bool autoTake,
                          bool isTutorial,
                          bool isLocation,
                          NetworkP2PMessageInfo info)
    {
        // Only ammo, second ammo, free resurrect and elixir items can be bought from an instance;
        // other ids return without an answer.
        LobbyLogin login = LoginCollections.GetLoginById(loginId);
        if (login != null)
        {
            login.lastAccess = Time.time;
            LobbyPerson lp = login.Person;
            if (lp != null)
            {
                Item item = serverDataCollection.GetItemById(itemId);
                if(item==null ||
                    (item.itemType != ItemType.Ammo && item.itemType != ItemType.SecondAmmo && item.itemType != ItemType.FreeResurrect && item.itemType != ItemType.Elixir))
                    return;

                int tempCount = item.Count;
                // The source follows the flags: tutorial wins over location, and otherwise the
                // in-game shop is used.
                bool result = serverDataCollection.BuyItem(itemId,
                                                           isGold,
                                                           login,
                                                           autoTake,
                                                           true,
                                                           isTutorial ? BuyItemSource.TutorialShop : isLocation ? BuyItemSource.OnLevelShop : BuyItemSource.InGameShop, string.Empty);
            }
        }
    }
    
    [RPC]
    public void PerformanceStatistic(PerformanceStatisticInfo statInfo, string ticket)
    {
        // Dropped when Graphite is disabled, because the aggregator is then null.
        if (graphiteDataAgregator != null)
        {
            graphiteDataAgregator.SetPerformanceStatisticInfo(statInfo, ticket);
        }
    }
#endregion
    
#region EventHandler for manager completed
    /// <summary>
    /// Only unsubscribes; the lobby does not start and nothing is logged.
    /// </summary>
    void OnConfigError(object sender, EventArgs e)
    {
        IResource resource = sender as IResource;
        if (resource != null)
        {
            resource.OnReady -= OnConfigReadyTemp;
            resource.OnError -= OnConfigError;
        }
    }
#endregion
    
#region Main Loop Methods
    /// <summary>
    /// Starts the managers in list order; OnConfigReady calls it once, after all managers exist.
    /// </summary>
    void OnStart()
    {
        for (int i = 0; i < managers.Count; ++i)
        {
            IGameManager manager = managers[i];
            
            if (manager != null)
            {
                manager.Start();
            }
        }
    }
    
    /// <summary>
    /// Each manager runs in its own try block, so an exception from one is logged at exception
    /// level and the rest still update this frame.
    /// </summary>
    void Update()
    {
        for (int i = 0; i < managers.Count; ++i)
        {
            try
            {
                IGameManager manager = managers[i];
                
                if (manager != null)
                {
                    manager.Update();
                }
            }
            catch (Exception e)
            {
                if (logger != null)
                {
                    logger.Send(e.ToString(), ErrorLevel.exception);
                }
            }
        }
    }
    
    /// <summary>
    /// There is no try block here, so an exception from one manager stops the later managers'
    /// LateUpdate for this frame.
    /// </summary>
    void LateUpdate()
    {
        for (int i = 0; i < managers.Count; ++i)
        {
            IGameManager manager = managers[i];
            
            if (manager != null)
            {
                manager.LateUpdate();
            }
        }
    }
    
    /// <summary>
    /// Disposes every manager in list order when the application quits.
    /// </summary>
    void UnloadAll()
    {
        for (int i = 0; i < managers.Count; ++i)
        {
            IGameManager manager = managers[i];
            
            if (manager != null)
            {
                manager.Dispose();
            }
        }
    }
    
    void OnApplicationQuit()
    {
        UnloadAll();
    }
    
#endregion
    
#region login poll
    /// <summary>
    /// Reads the loginData fields in a fixed order: ticket, loginId, language, client version. The
    /// client must write them in that order. A version mismatch is only logged; admission depends
    /// on the login being in memory with the same ticket.
    /// </summary>
    void uLink_OnPlayerApproval(NetworkPlayerApproval approval)
    {
        string ticket;
        if (!approval.loginData.TryRead(out ticket))
        {
            if (logger != null)
            {
                logger.Send("Client connection attempt was denied, no ticket", ErrorLevel.warning);
            }
            
            approval.Deny(ERROR_CLIENT_APPROVE_FAILED);
            return;
        }
        
        int loginId;
        if (!approval.loginData.TryRead(out loginId))
        {
            if (logger != null)
            {
                logger.Send("Client connection attempt was denied, no loginId", ErrorLevel.warning);
            }
            
            approval.Deny(ERROR_CLIENT_APPROVE_FAILED);
            return;
        }
        
        string loginLanguage;
        if (!approval.loginData.TryRead(out loginLanguage))
        {
            if (logger != null)
            {
                logger.Send("Client connection attempt was denied, no loginLanguage", ErrorLevel.warning);
            }
            
            approval.Deny(ERROR_CLIENT_APPROVE_FAILED);
            return;
        }
        
        string clientVer;
        if (!approval.loginData.TryRead(out clientVer))
        {
            if (logger != null)
            {
                logger.Send("Client connection attempt was denied, no clientVer", ErrorLevel.warning);
            }
            
            approval.Deny(ERROR_CLIENT_APPROVE_FAILED);
            return;
        }
        
        if (cfg != null && BuildVersionReader.easyVersionCompare(cfg.Version, clientVer) != 0)
        {
            logger.Send("ClientLogin client and lobby have different version !!!",
                string.Format("Client v{0}, Lobby v{1}", clientVer, cfg.Version),
                ErrorLevel.warning);
        }
        
        LobbyLogin login = LoginCollections.GetLoginById(loginId);
        
        if (login != null)
        {
            if (ticket != login.ticket)
            {
                approval.Deny(ERROR_DIFFERENT_TICKETS);
                return;
            }
        }
        else
        {
            approval.Deny(ERROR_LOGIN_NOT_FOUND);
            return;
        }
        
        
        if (logger != null)
        {
            logger.Send("Client is approved.");
        }
        
        // The login id is stored as localData so that uLink_OnPlayerConnected can find the login
        // without reading the approval data again.
        approval.localData = loginId;
        approval.Approve();
    }
    
    // called when a player connects:
    void uLink_OnPlayerConnected(NetworkPlayer player)
    {
        // Any earlier NetworkPlayer of this login is unregistered first, so a reconnect replaces
        // the old mapping instead of adding a second one.
        int loginId = (int)player.localData;
        
        LobbyLogin login = LoginCollections.GetLoginById(loginId);
        
        if (!login.player.Equals(NetworkPlayer.unassigned))
        {
            LoginCollections.RemoveNetworkPlayerInfo(login.player);
        }
        
        login.player = player;
        login.lastAccess = Time.time;
        LoginCollections.RegisterLoginInGame(player, loginId);
    }
    
    /// <summary>
    /// Buffered RPCs are never replayed on the lobby; each one is marked not to execute and logged
    /// as an error.
    /// </summary>
    void uLink_OnPreBufferedRPCs(NetworkBufferedRPC[] bufferedArray)
    {
        foreach (NetworkBufferedRPC bufferedRPC in bufferedArray)
        {
            bufferedRPC.DontExecuteOnConnected();
            
            if (logger != null)
            {
                logger.Send("uLink_OnPreBufferedRPCs rpc (name = " + bufferedRPC.rpcName
                                + ") on Lobby from " + bufferedRPC.sender.id, ErrorLevel.error);
            }
        }
    }
    
    // called when a player disconnects:
    void uLink_OnPlayerDisconnected(NetworkPlayer player)
    {
        // uLink cleanup of the player's RPCs, objects and instantiates runs first, before the
        // login is looked up.
        Network.RemoveRPCs(player);
        Network.DestroyPlayerObjects(player);
        Network.RemoveInstantiates(player);
        
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(player);
        
        if (login != null)
        {
            login.lastAccess = Time.time;

            if (loginCollections != null)
            {
                // The login is saved on every disconnect, before any group changes.
                loginCollections.SaveLogin(login);
            }
            
            // The group is left only when this player is still the login's current one, so the
            // disconnect of an older player after a reconnect does not pull the new session out of
            // its group.
            if (login.player.Equals(player))
            {
                LeaveGroup(login, true);
            }
            DisbandGuildWarsGroupIfExist(login);
            LoginCollections.RemoveNetworkPlayerInfo(player);
            if (subscribeManager != null)
            {
                // false is passed here, where the search start paths pass true.
                subscribeManager.UnSubscribe(login, false);
            }
            
        }
    }
    
    /// <summary>
    /// Sends the instance's public address, port, ticket and level to every member with an assigned
    /// player; a null instance is sent as GameServerIsDisable with an empty address and port 0.
    /// </summary>
    public void SendEnterGameResult(List<SubscribeManager.GroupPerson> obj, InstanceProcess instance, string ticket, string levelName)
    {
        List<SubscribeManager.GroupPerson> disabled = obj;
        List<NetworkPlayer> playerList = new List<NetworkPlayer>();
        foreach (var login in disabled)
        {
            if (!login.login.player.Equals(NetworkPlayer.unassigned))
            {
                playerList.Add(login.login.player);
            }
        }
        
        string ip = (instance == null ? string.Empty : instance.node.publicAddress);
        int port = (instance == null ? 0 : instance.port);
        Errors error = Errors.Success;
        if (instance == null)
        {
            error = Errors.GameServerIsDisable;
        }
        if (playerList.Count > 0)
        {
            SendRpc("EnterGameResult", playerList, (int)error, ip, port, ticket, levelName);
        }
    }
    
    [RPC]
    void SelectPerson(int personType, NetworkMessageInfo info)
    {
        // Always answers, with LoginNotFound when the caller has no login.
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login == null && logger != null)
        {
            logger.Send("SelectPerson login not found");
        }
        
        Errors result = Errors.Success;
        if (login != null)
        {
            login.personType = (PersonType)personType;
        }
        else
        {
            result = Errors.LoginNotFound;
        }
        SendRpc("SelectPersonReceived", info.sender, (int)result);
    }
    
    /// <summary>
    /// On entry the login's signs, gifts, quests and tournament rewards are reset or checked before
    /// LobbyLoginInfo is built, so the info sent includes those updates. Offers, ratings and
    /// achievement notices go out along the way.
    /// </summary>
    [RPC]
    void GetLobbyInfo(bool firstEnter, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login == null)
        {
            if (logger != null)
            {
                logger.Send("GetLobbyInfo login not found");
            }
            return;
        }
        
        login.SignsReset();
        login.CheckGifts();
        login.CheckQuest();
        
        login.ApplyTournamentRewards();
        
        SendOfferResponse(login.LoginOffers, login, false);
        SendItemOfferResponse(login.LoginOffers2, login, false);
        
        RequestLoginRatings(login);
        
        NotifyAchievements(login);
        
        login.CheckFirstItems();
        
        LobbyLoginInfo loginInfo = new LobbyLoginInfo(login, serverDataCollection);
        
        SendRpc("SettingsGet", info.sender, login.settings);
        SendRpc("LobbyInfo", info.sender, loginInfo);
        
        // The rate-app prompt is tried only on later entries, never on the first.
        if (!firstEnter)
        {
            bool result = TryDisplayRateApp(login);
        }
        
        var friends = login.GetFriendList();
        SendRpc("DorrenixFriendsListRecieved", info.sender, friends == null ? emptyArray : friends.ToArray());
    }
    
    /// <summary>
    /// While mini-game tries remain, the prompt is held back; only with all tries used does the
    /// praise check run.
    /// </summary>
    bool TryDisplayRateApp(LobbyLogin login)
    {
        LobbyPerson person = login.Person;
        
        if (person.MiniGameTryCount < person.MiniGameMaxTryCount)
        {
            return false;
        }
        
        return TryStartDisplayPraised(login);
    }
    
    /// <summary>
    /// The prompt is shown at most once per login: DisplayPraised is set when it is sent, and
    /// Praised when the client reports a rating. With DisplayPraisedNum 5, the fifth instance entry
    /// makes a login eligible.
    /// </summary>
    bool TryStartDisplayPraised(LobbyLogin login)
    {
        if (login.EnterInstanceCount >= RemoteXmlConfig.DisplayPraisedNum && !login.DisplayPraised && !login.Praised)
        {
            login.DisplayPraised = true;
            SendRpc("RateApp", login.player);
            return true;
        }
        return false;
    }

    [RPC]
    void MinigameFinished(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        
        if (login != null)
        {
            TryStartDisplayPraised(login);
        }
    }

    [RPC]
    void AppRated(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        
        if (login != null)
        {
            login.Praised = true;
        }
    }

    
    [RPC]
    
    void SocialNetworkRequest(int affiliateId, string gameMod, NetworkMessageInfo info)
    {
        // A null social info for the game mod is only logged.
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login == null)
        {
            return;
        }
        
        ClientSocialInfo socialInfo = serverDataCollection.GetClientSocialInfo(login, gameMod);
        if(socialInfo != null)
        SendRpc("SocialNetworkResponse", login.player, socialInfo);
        else if (logger != null)
        {
            logger.Send("socialInfo == null for gameMod "+ gameMod);
        }
    }
#endregion
    

    
    #region LobbyLogic
    
    /// <summary>
    /// Sends the six persons' ratings, index i holding person type i+1, together with the guild's
    /// rating position, or -1 without a guild; logins without a connected player are skipped.
    /// </summary>
    internal void UpdateLoginRating(LobbyLogin login)
    {
        if(login!=null && login.player.isConnected)
        {
            var guild = login.Guild;
            int guildPosition = -1;
            if (guild != null)
            {
                guildPosition = guild.RatingPosition;
            }
            
            var ratings = new int[6];
            for (int i = 0; i < ratings.Length; i++)
            {
                ratings[i] = login.persons[((PersonType)(i+1))].CurrentRating;
            }
            SendRpc("UpdateLobbyRating", login.player, ratings, guildPosition);
        }
    }
    
    /// <summary>
    /// The answer arrives through OnLoginRatingReceived, which calls UpdateLoginRating.
    /// </summary>
    private void RequestLoginRatings(LobbyLogin login)
    {
        if (transportManager!=null && login != null)
        {
            TcpConnectionManager cm = transportManager.TcpManager;
            if (cm != null)
            {
                SystemAuthServer system = cm.GetSystem<SystemAuthServer>();
                if (system != null)
                {
                    system.LoginRatingRequest(login.loginId);
                }
            }
        }
    }
    
    /// <summary>
    /// Walks person types 1 to 6; a collection is visited only when flagged with new achievements,
    /// and every item flagged needNotify is cleared even if its achievement is not found, so each
    /// notice is sent at most once.
    /// </summary>
    private void NotifyAchievements(LobbyLogin login)
    {
        for (int i = 1; i <= 6; i++)
        {
            LobbyPerson lP = login.persons[(PersonType)i];

            if (lP != null)
            {
                AchievementCollection achCollection = lP.achievements;

                if (achCollection != null)
                {
                    if (achCollection.haveNewAchievements)
                    {
                        if (achCollection.personAchievements != null)
                        {
                            foreach (var item in achCollection.personAchievements.Values)
                            {
                                if (item.needNotify)
                                {
                                    var ach = serverDataCollection.GetAchievementById(item.AchId);
                                    if (ach != null)
                                    {
                                        // The last argument tells the client whether the
                                        // achievement was done more than once.
                                        SendRpc("UpdateAchievementLobby", login.player, item.AchId, ach.bPublic, item.ExecCount > 1);
                                    }
                                    item.needNotify = false;
                                }
                            }
                        }
                        achCollection.haveNewAchievements = false;
                    }
                }
            }
        }

    }
    
    /// <summary>
    /// Two one-time reward sets are given in order: the first request gets Game1Rewards, the next
    /// one Game2Rewards, and later ones nothing. The unique bonus ids record what has been given.
    /// </summary>
    [RPC]
    void NewPlayerRewardRequest(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        
        if (login == null)
        {
            if (logger != null)
            {
                logger.Send("NewPlayerRewardRequest login not found");
            }
            
            return;
        }
        
        List<Reward> rewards = null;
        
        if (!login.HaveUniqBonus(serverDataCollection.Game1RewardsUniqId))
        {
            rewards = GamePrize.GetRewards(serverDataCollection.Game1Rewards,
                serverDataCollection,
                login,
                login.Person);
            login.AddUniqBonus(serverDataCollection.Game1RewardsUniqId);
        }
        else if (!login.HaveUniqBonus(serverDataCollection.Game2RewardsUniqId))
        {
            rewards = GamePrize.GetRewards(serverDataCollection.Game2Rewards,
                serverDataCollection,
                login,
                login.Person);
            login.AddUniqBonus(serverDataCollection.Game2RewardsUniqId);
        }
        
        if (rewards != null)
        {
            foreach (Reward reward in rewards)
            {
                // Every reward is booked as a match reward.
                serverDataCollection.AddGameBonus(login, reward, GetCurrencySource.MatchReward);
            }
        }
    }
#endregion
    
#region Tournaments
    
    [RPC]
    void TournamentMenuInfo(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        
        if (login == null)
        {
            if (logger != null)
            {
                logger.Send("TournamentMenuInfo login not found");
            }
            
            return;
        }
        
        Item itemTournamentTicket = ItemTournamentTicket.instance;
        
        if (itemTournamentTicket == null)
        {
            return;
        }
        
        // A login whose tournament info is missing or belongs to another tournament gets a fresh
        // one before any check.
        if (login.loginTournamentInfo == null || login.loginTournamentInfo.TournamentId != TournamentInfo.TournamentId)
        {
            login.GetNewLoginTournamentInfo();
        }
        
        // When the ticket costs nothing and has not been bought, it is bought automatically, but
        // for premium tournaments only for logins whose premium has not ended.
        if (itemTournamentTicket.GoldPrice <= 0 && itemTournamentTicket.DiamondPrice <= 0 &&
            !login.loginTournamentInfo.BuyTicket)
        {
            if (!TournamentInfo.Premium || login.PremiumEndTime > DateTime.Now)
            {
                itemTournamentTicket.OnBuyItem(login, null, null);
            }
        }
        
        // Check sets the base error; a time error and then an empty life count for a ticket holder
        // override it in that order, so lives win over time.
        Errors errorCode;
        TournamentInfo.Check(login, out errorCode);
        
        if (TournamentInfo.IsTimeError())
        {
            errorCode = Errors.NotEnoughTournamentTime;
        }
        
        if (login.loginTournamentInfo.GetLifes(login.personType) <= 0 && login.loginTournamentInfo.BuyTicket)
        {
            errorCode = Errors.NotEnoughTournamentLifes;
        }
        
        SendRpc("TournamentMenuInfoAnswer",
            info.sender,
            TournamentInfo.GetState(),
            login.loginTournamentInfo.BuyTicket,
            TournamentInfo.GetButtonTime(),
            itemTournamentTicket.ItemId,
            itemTournamentTicket.DiamondPrice,
            itemTournamentTicket.GoldPrice,
            TournamentInfo.GetTotalTime(),
            TournamentInfo.LiveCount,
            TournamentInfo.Premium,
            TournamentInfo.PersonRank,
            errorCode);
    }
    
    [RPC]
    void TournamentItemsRequest(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        
        if (login == null)
        {
            if (logger != null)
            {
                logger.Send("TournamentItemsRequest login not found");
            }
            
            return;
        }
        
        // prizes is indexed at 0 and 1, so GetClientPrizes has to return at least two entries.
        List<ClientTournamentPrize> prizes = TournamentInfo.GetClientPrizes(login, serverDataCollection);
        
        SendRpc("TournamentItemsAnswer", info.sender, prizes[0], prizes[1]);
    }
#endregion
    
#region GM
    
    [RPC]
    void RenamePersonRequest(string name, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login == null && logger != null)
        {
            logger.Send("RenamePersonRequest login not found");
        }
        
        Errors result = Errors.Success;
        if (login != null)
        {
            // For cheat-enabled servers or admin logins, recognised lowercase commands act and
            // answer 0 without renaming; any other name, and any name from other logins, renames
            // the current person.
            if (AllowCheat || RemoteXmlConfig.IsAdmin(login.loginId))
            {
                string nameL = name.ToLower();
                if (nameL == "newlogin")
                {
                    login.Reset();
                    SendRpc("RenamePersonAnswer", info.sender, 0);
                    return;
                }
                else if (nameL == "gold")
                {
                    login.AddGold(100000, GetCurrencySource.Cheat);
                    SendRpc("RenamePersonAnswer", info.sender, 0);
                    OnMoneyChange(login);
                    return;
                }
                else if (nameL == "bonusdate")
                {
                    login.MoveBonusDate();
                    SendRpc("RenamePersonAnswer", info.sender, 0);
                    return;
                }
                else if (nameL.StartsWith("kill "))
                {
                    // Prefix commands parse the rest as an int; a parse failure still answers 0
                    // with nothing changed. "kill 5" adds 5 kills.
                    string arg0 = nameL.Substring(5);
                    int val = 0;
                    if (Int32.TryParse(arg0, out val))
                    {
                        login.Person.TotalKillCount += val;
                    }
                    SendRpc("RenamePersonAnswer", info.sender, 0);
                    return;
                }
                else if (nameL.StartsWith("death "))
                {
                    string arg0 = nameL.Substring(6);
                    int val = 0;
                    if (Int32.TryParse(arg0, out val))
                    {
                        login.Person.TotalDeathCount += val;
                    }
                    SendRpc("RenamePersonAnswer", info.sender, 0);
                    return;
                }
                else if (nameL.StartsWith("xp "))
                {
                    string arg0 = nameL.Substring(3);
                    int val = 1;
                    if (Int32.TryParse(arg0, out val))
                    {
                        int oldSkill = login.MaxPersonSkill;
                        login.Person.AddXp(val);
                        int newSkill = login.MaxPersonSkill;
                        if (oldSkill < newSkill && gameAnalyticsHelper != null)
                        {
                            gameAnalyticsHelper.SendLevelUpTrack(login);
                        }
                    }
                    SendRpc("RenamePersonAnswer", info.sender, 0);
                    return;
                }
                else if (nameL.StartsWith("pts "))
                {
                    string arg0 = nameL.Substring(4);
                    int val = 1;
                    
                    if (Int32.TryParse(arg0, out val))
                    {
                        SendRatingInfoToRatingService(login, (int)login.personType, login.personName, false, val, false, false, XPSource.KillPerson, GameType.Deathmatch, login.Person.SkillId, false, false);
                    }
                    
                    SendRpc("RenamePersonAnswer", info.sender, 0);
                    return;
                }
                else if (nameL.StartsWith("rank "))
                {
                    string rankStr = nameL.Substring(5);
                    int rank = 1;
                    if (Int32.TryParse(rankStr, out rank))
                    {
                        int xp = 0;
                        if (serverDataCollection != null)
                        {
                            // rank N is turned into the total XP for that skill, and the login is
                            // cleared for test with it; without server data the XP is 0.
                            xp = serverDataCollection.TotalXPForSkill(rank);
                        }
                        
                        login.ClearForTest(xp);
                    }
                    SendRpc("RenamePersonAnswer", info.sender, 0);
                    return;
                }
                else if (nameL.StartsWith("bl"))
                {
                    // Anything starting with "bl" takes the rest as a login id: "bl123" blocks
                    // login 123 for AutoBanHours * 60 minutes.
                    string idstring = nameL.Substring(2);
                    int loginId = 1;
                    if (Int32.TryParse(idstring, out loginId))
                    {
                        LoginBlock(loginId, LoginBlockReason.AdminBlock, RemoteXmlConfig.AutoBanHours * 60);
                    }
                    SendRpc("RenamePersonAnswer", info.sender, 0);
                    return;
                }
                else if (nameL == "signs")
                {
                    login.Person.AddSign(SignedButtonType.Achievement, SignType.Exclamation);
                    login.Person.AddSign(SignedButtonType.Rank, SignType.Exclamation);
                    SendRpc("RenamePersonAnswer", info.sender, 0);
                    return;
                }
                else if (nameL == "premiumres")
                {
                    login.PremiumReset();
                    SendRpc("RenamePersonAnswer", info.sender, 0);
                    return;
                }
                else if (nameL == "premiumadd")
                {
                    login.PremiumAddDay();
                    SendRpc("RenamePersonAnswer", info.sender, 0);
                    return;
                }
                else if (nameL.StartsWith("lvl "))
                {
                  
                    string arg0 = nameL.Substring(4);
                 
                    // The level argument is stored on the server data collection and affects every
                    // later game this lobby starts.
                    serverDataCollection.cheatLevel = arg0;
                    
                    SendRpc("RenamePersonAnswer", info.sender, 0);
                    return;
                }
                else if (nameL == "questreset")
                {
                    login.quests = LoginQuestCollection.GetNewQuests(serverDataCollection, System.DateTime.Now);
                    SendRpc("RenamePersonAnswer", info.sender, 0);
                    return;
                }
                
            }
        }
        
        if (login != null)
        {
            // The auth server is told about the new name before the name is changed here.
            OnRenamePerson(login);
            login.personName = name;
        }
        else
        {
            result = Errors.LoginNotFound;
        }
        
        SendRpc("RenamePersonAnswer", info.sender, (int)result);
        
    }
#endregion
    
    /// <summary>
    /// Only the login in memory is updated; no save is triggered here, unlike InstanceSettingsSave.
    /// </summary>
    [RPC]
    void SettingsSave(string settings, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login == null && logger != null)
        {
            logger.Send("SettingsSave login not found");
        }
        if (login != null)
        {
            login.settings = settings;
        }
    }
    
    [RPC]
    void SurvivalInfoRequest(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        
        if (login == null)
        {
            if (logger != null)
            {
                logger.Send("SurvivalInfoRequest login not found");
            }
            
            return;
        }
        
        // Uses the NetworkView directly instead of SendRpc; the queue length is sent even when the
        // person is null.
        NetworkView networkView = GetComponent<NetworkView>();
        if (networkView != null)
        {
            LobbyPerson lp = login.Person;
            if (lp != null)
            {
                lp.CheckSurvivalResult();
                
                networkView.RPC("SurvivalInfoAnswer",
                    info.sender,
                    lp.SurvivalBestTime,
                    lp.SurvivalBestGoldReward);
            }
            
            int queue = 0;
            if (subscribeManager.SurvivalGroupInfo != null)
            {
                queue = subscribeManager.SurvivalGroupInfo.queue.Count;
            }
            
            networkView.RPC<int>("SurvivalPersonQueueAnswer", info.sender, queue);
        }
    }
    
    /// <summary>
    /// Survival has its own queue path. For other types a login already in a game of this type is
    /// sent straight back to it; otherwise it is unsubscribed from any search and placed by
    /// SearchGameAndAddPerson.
    /// </summary>
    private void OnStartSearchGroup(GameType type, LobbyLogin login)
    {
        if (login == null)
        {
            if (logger != null)
            {
                logger.Send("OnStartSearchGroup login not found");
            }
            return;
        }
        if (type == GameType.Survival)
        {
            OnStartSearchGroupForSurvival(login);
        }
        else
        {
            InstanceProcess process;
            string ticket;
            SubscribeManager.GroupInfo groupServer;
            if (subscribeManager.haveGameWithLogin(login, type, out groupServer, out process, out ticket))
            {
                subscribeManager.updateGroupInfo(groupServer, login);
                subscribeManager.updateLogin(groupServer, login);
                
                SendEnterGameResult(new List<SubscribeManager.GroupPerson>() { new SubscribeManager.GroupPerson(login) }, process, ticket, groupServer.LevelName);
            }
            else
            {
                subscribeManager.UnSubscribe(login, true);
                
                int teamId = -1;
                string desiredLevelName = string.Empty;
                bool takeDesiredLevelName = false;
                
                // A first-session login searching the configured newcomer game type is sent to
                // NoobMapName.
                if (type == serverDataCollection.NoobGameType && login.isFirstSession)
                {
                    takeDesiredLevelName = true;
                    desiredLevelName = serverDataCollection.NoobMapName;
                }
                groupServer = subscribeManager.SearchGameAndAddPerson(login, type, desiredLevelName, takeDesiredLevelName, out teamId);
                
                // A started game, or one that is starting, gets the login on its instance at once;
                // a waiting group only sends GroupInfo.
                if (groupServer.bStarted)
                {
                    subscribeManager.AddPersonOnInstance(groupServer, login, teamId);
                }
                else if (groupServer.bStartInProgress)
                {
                    subscribeManager.AddPersonOnInstance(groupServer, login, teamId);
                }
                else
                {
                    SendRpc("GroupInfo", login.player, groupServer);
                }
            }
        }
    }
    
    /// <summary>
    /// There is one shared survival group, created on first use and kept in
    /// SubscribeManager.SurvivalGroupInfo. A login joins the queue only once, TryEnterPerson is
    /// then called, and every queued login is updated with its position.
    /// </summary>
    private void OnStartSearchGroupForSurvival(LobbyLogin login)
    {
        subscribeManager.UnSubscribe(login, true);
        
        int teamId = -1;
        string levelName = string.Empty;
        bool setDesiredLevelName = false;
        SubscribeManager.GroupInfo groupInfo = subscribeManager.SurvivalGroupInfo;
        
        if (groupInfo == null)
        {
            groupInfo = subscribeManager.SurvivalGroupInfo = subscribeManager.SearchGame(login,
                GameType.Survival,
                levelName,
                setDesiredLevelName,
                out teamId);
        }
        if (groupInfo.queue != null && !groupInfo.queue.Contains(login))
        {
            groupInfo.AddInQueue(login);
            groupInfo.TryEnterPerson(this.subscribeManager);
        }
        
        UpdateGroupInfo(groupInfo, null, login);
    }
    
    private void OnStartSearchGuildGroup(GuildWarsManager.GuildWarGroup group, GuildWarsManager.GuildWarGroup group2)
    {
        SubscribeManager.GroupInfo groupServer = subscribeManager.SearchGame(group, group2);
    }
    
    /// <summary>
    /// Groups of one go through the solo path; larger groups search as a whole using the highest
    /// rank and the mean efficiency of the members found in memory.
    /// </summary>
    private void OnStartSearchGroup(GroupManager.FriendGroup group, GameType type)
    {
        if (group.loginIds.Count == 0)
        {
            return;
        }
        if (group.loginIds.Count == 1)
        {
            LobbyLogin login = LoginCollections.GetLoginById(group.loginIds[0]);
            if (login != null)
            {
                OnStartSearchGroup(type, login);
            }
            return;
        }
        int teamId = -1;
        
        bool takeDesiredLevelName = false;
        int maxSkill = 1;
        int efficiency = 0;
        for (int i = 0; i < group.loginIds.Count; i++)
        {
            LobbyLogin login = LoginCollections.GetLoginById(group.loginIds[i]);
            if (login != null)
            {
                subscribeManager.UnSubscribe(login, true);
                LobbyPerson person = login.Person;
                int skillId = person.Rank;
                if (skillId > maxSkill)
                {
                    maxSkill = skillId;
                }
                efficiency += person.GetEfficiency();
            }
        }
        // The sum is divided by all ids, including logins not found: efficiencies 40 and 60 with
        // one missing member give 100 / 3 = 33 by integer division.
        efficiency /= group.loginIds.Count;
        
        string desiredLevelName = string.Empty;
        SubscribeManager.GroupInfo groupServer = subscribeManager.SearchGame(group, type, maxSkill, efficiency, desiredLevelName, takeDesiredLevelName);
        
        // teamId stays -1 for every member, so the team choice is left to AddPersonOnInstance.
        if (groupServer.bStarted)
        {
            for (int i = 0; i < group.loginIds.Count; i++)
            {
                LobbyLogin login = LoginCollections.GetLoginById(group.loginIds[i]);
                if (login != null && login.player.isConnected && !login.player.isUnassigned)
                {
                    subscribeManager.AddPersonOnInstance(groupServer, login, teamId);
                }
            }
        }
        else if (groupServer.bStartInProgress)
        {
            for (int i = 0; i < group.loginIds.Count; i++)
            {
                LobbyLogin login = LoginCollections.GetLoginById(group.loginIds[i]);
                if (login != null && login.player.isConnected && !login.player.isUnassigned)
                {
                    subscribeManager.AddPersonOnInstance(groupServer, login, teamId);
                }
            }
        }
        else
        {
            for (int i = 0; i < group.loginIds.Count; i++)
            {
                LobbyLogin login = LoginCollections.GetLoginById(group.loginIds[i]);
                if (login != null && login.player.isConnected && !login.player.isUnassigned)
                {
                    SendRpc("GroupInfo", login.player, groupServer);
                }
            }
        }
    }
    
    [RPC]
    void OnUnsubscribeGroup(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login == null)
        {
            if (logger != null)
            {
                logger.Send("OnUnsubscribeGroup login not found");
            }
            return;
        }
        subscribeManager.UnSubscribe(login, false);
    }
    
    /// <summary>
    /// Before start, every member except withoutLogin gets GroupInfo; after start, only the
    /// initiator gets it, either a single login or every member of a friend group. Queued logins
    /// always get GroupInfo and their 1-based queue position.
    /// </summary>
    public void UpdateGroupInfo(SubscribeManager.GroupInfo group, LobbyLogin withoutLogin, object initiator)
    {
        NetworkView networkView = GetComponent<NetworkView>();
        if (networkView != null)
        {
            if (!group.bStarted)
            {
                for (int i = 0; i < group.groupPersons.Count; i++)
                {
                    if (group.groupPersons[i].login != withoutLogin)
                    {
                        SendRpc("GroupInfo", group.groupPersons[i].login.player, group);
                    }
                }
            }
            else
            {
                if (initiator is LobbyLogin)
                {
                    LobbyLogin initiatorLogin = initiator as LobbyLogin;
                    
                    if (initiatorLogin != null && initiatorLogin != withoutLogin && initiatorLogin.player.isConnected)
                    {
                        SendRpc("GroupInfo", initiatorLogin.player, group);
                    }
                }
                else if (initiator is GroupManager.FriendGroup)
                {
                    GroupManager.FriendGroup friendGroup = initiator as GroupManager.FriendGroup;
                    for (int i = 0; i < friendGroup.loginIds.Count; i++)
                    {
                        LobbyLogin login = LoginCollections.GetLoginById(friendGroup.loginIds[i]);
                        if (login != null && login != withoutLogin && login.player.isConnected)
                        {
                            SendRpc("GroupInfo", login.player, group);
                        }
                    }
                }
            }
            if (group.queue != null)
            {
                int i = 1;
                foreach (LobbyLogin login in group.queue)
                {
                    if (login != withoutLogin)
                    {
                        SendRpc("GroupInfo", login.player, group);
                        // The position counts only the queued logins actually sent to, so skipping
                        // withoutLogin leaves no gap: queue A, B, C without B gives A 1 and C 2.
                        SendRpc("SurvivalPersonQueueAnswer", login.player, new object[] { i++ });
                    }
                }
            }
        }
    }
    
    [RPC]
    void ShopFilterRequest(NetworkMessageInfo info)
    {
        NetworkView networkView = GetComponent<NetworkView>();
        
        if (networkView != null)
        {
            LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
            LobbyPerson person = (login != null) ? login.Person : null;
            // The filters are personalised only when both login and person exist; otherwise the
            // generic filters are sent.
            FilterInfos infos = serverDataCollection.GetShopFilters();
            if (login != null && person != null)
            {
                infos.update(serverDataCollection,login,person);
            }
            networkView.RPC<FilterInfos>("ShopFilterAnswer", info.sender, infos);
        }
    }
    
    [RPC]
    void RewardShopItemRequest(NetworkMessageInfo info)
    {
        {
            LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
            if (login != null)
            {
                LobbyPerson Person = login.Person;
                if (Person != null)
                {
                    List<ShopItem> shopItems = serverDataCollection.GetRewardShopFilters(login);
                    
                    // -1, -1 marks the reward shop list as not tied to a person type or filter id.
                    ShopItems items = new ShopItems(-1, -1);
                    items.Items = shopItems;
                    SendRpc("RewardShopItemAnswer", info.sender, items);
                }
            }
        }
    }
    
    [RPC]
    void ShopItemsRequest(int id, string priceType, string currency, NetworkMessageInfo info)
    {
        {
            LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
            if (login != null)
            {
                LobbyPerson Person = login.Person;
                if (Person != null)
                {
                    List<ShopItem> shopItems = serverDataCollection.GetShopItemsByFilterId(id, priceType, currency, login);
                    // Opening a filter clears its sign for this login.
                    serverDataCollection.TryResetFilterSign(id, login);
                    ShopItems items = new ShopItems((int)login.personType, id);
                    items.Items = shopItems;
                    SendRpc("ShopItemsAnswer", info.sender, items);
                }
            }
        }
    }
    
    
    [RPC]
    void ProductListRequest(string priceType, string currency, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        
        if (login != null)
        {
            LobbyPerson Person = login.Person;
            
            if (Person != null)
            {
                // 6 - product filter id
                // 7 - buying products filter id
                List<ShopItem> shopItems = serverDataCollection.GetShopItemsByFilterId(6, priceType, currency, login);
                List<ShopItem> shopItems2 = serverDataCollection.GetShopItemsByFilterId(7, priceType, currency, login);
                
                shopItems.AddRange(shopItems2);
                
                ShopItems items = new ShopItems((int)login.personType, -1);
                items.Items = shopItems;
                SendRpc("ProductListResponse", info.sender, items);
            }
        }
    }
    
    [RPC]
    void ShowConfirmRequest(int id, string priceType, string currency, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        
        if (login != null)
        {
            LobbyPerson Person = login.Person;
            
            if (Person != null)
            {
                // Same list as ShopItemsRequest, including the sign reset, answered under a
                // different RPC name.
                List<ShopItem> shopItems = serverDataCollection.GetShopItemsByFilterId(id, priceType, currency, login);
                serverDataCollection.TryResetFilterSign(id, login);
                
                ShopItems items = new ShopItems((int)login.personType, id);
                items.Items = shopItems;
                SendRpc("ShowConfirmResponse", info.sender, items);
            }
        }
    }
    
    [RPC]
    void BuyItemRequest(int id, bool isGold, bool autoTake, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        
        if (login != null)
        {
            LobbyPerson Person = login.Person;
            
            if (Person != null)
            {
                // Nothing is sent from this method; any answer to the client has to come from
                // BuyItem, for example through OnBuyItem.
                bool result = serverDataCollection.BuyItem(id, isGold, login, autoTake, false, BuyItemSource.LobbyShop, null);
            }
        }
    }
    
    internal void NotifyAboutWeaponUpgradeChange(LobbyLogin login, LobbyPerson person)
    {
        SendRpc("UpgradeWeaponAnswer", login.player, person.WeaponUpgrade, person.Type);
    }
    
    internal void NotifyAboutBuyPremium(LobbyLogin login)
    {
        bool isNew;
        // Only the remaining premium seconds are sent; isNew is read but not forwarded.
        long seconds = login.PremiumSeconds(out isNew);
        SendRpc("BuyPremium", login.player, seconds);
    }
    
    [RPC]
    void ResetPremiumNotify(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            login.ResetPremiumNotification();
        }
    }
    
    internal void OnMoneyChange(LobbyLogin login)
    {
        // InitRatingCallback also subscribes this method to the auth server's OnMoneyChange, so
        // balance changes made there reach the client.
        SendRpc("OnMoneyChange", login.player, login.Gold, login.Diamonds);
    }
    
    internal void OnBuyItem(LobbyLogin login, Errors result, int itemId)
    {
        SendRpc("BuyItemAnswer", login.player, (int)result, itemId);
    }
    
    [RPC]
    void OnMoneyRequest(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        
        if (login != null)
        {
            SendRpc("OnMoneyChange", info.sender, login.Gold, login.Diamonds);
        }
    }
    
    [RPC]
    void OnTakeItem(int itemId, NetworkMessageInfo info)
    {
        NetworkView networkView = GetComponent<NetworkView>();
        if (networkView != null)
        {
            LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
            if (login != null)
            {
                // The server data collection applies the take; the client gets an empty
                // acknowledgement.
                serverDataCollection.OnTakeItem(itemId, login);
                SendRpc("TakeItemResponse", info.sender);
            }
        }
    }
    
    public void SendShowMessageBox(LobbyLogin login, MessageBoxContent content)
    {
        SendRpc("ShowMessageBox", login.player, content);
    }
    
    public void SendTakeAccessory(LobbyLogin login, int id)
    {
        SendRpc("TakeAccessory", login.player, id);
    }
    
    [RPC]
    void OnLanguageChanged(string code, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        
        if (transportManager != null && login != null)
        {
            TcpConnectionManager cm = transportManager.TcpManager;
            if (cm != null)
            {
                SystemAuthServer systemAuthServer = cm.GetSystem<SystemAuthServer>();
                
                if (systemAuthServer != null)
                {
                    systemAuthServer.SendLoginLanguage(login.loginId, code);
                }
            }
        }
    }
    
    /// <summary>
    /// Sends the login's highest person skill to the auth server; SyncGameStats calls it after
    /// every game.
    /// </summary>
    public void OnLoginLeveLChange(LobbyLogin login)
    {
        if (transportManager != null && login != null)
        {
            TcpConnectionManager cm = transportManager.TcpManager;
            if (cm != null)
            {
                SystemAuthServer systemAuthServer = cm.GetSystem<SystemAuthServer>();
                
                if (systemAuthServer != null)
                {
                    int skill = login.MaxPersonSkill;

                    systemAuthServer.SendLoginLevel(login.loginId, skill);
                }
            }
        }
    }
    
    private void OnRenamePerson(LobbyLogin login)
    {
        if (transportManager != null && login != null)
        {
            TcpConnectionManager cm = transportManager.TcpManager;
            if (cm != null)
            {
                SystemAuthServer systemAuthServer = cm.GetSystem<SystemAuthServer>();
                if (systemAuthServer != null)
                {
                    systemAuthServer.SendLoginNew(login.loginId, false);
                }
            }
        }
    }
    
    [RPC]
    void OnGameEntered(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null && gameAnalyticsHelper != null)
        {
            gameAnalyticsHelper.SendHighClassTrack(login);
        }
    }
    
    [RPC]
    void SocialFriendReferersRequest(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (transportManager != null && login != null)
        {
            TcpConnectionManager cm = transportManager.TcpManager;
            if (cm != null)
            {
                SystemAuthServer system = cm.GetSystem<SystemAuthServer>();
                if (system != null)
                {
                    system.GetFriendReferersInfo(login.loginId);
                }
            }
        }
    }
    
    /// <summary>
    /// Auth-server callback for a login's referred friends; logins no longer in memory get nothing.
    /// </summary>
    private void SendFriendReferesInfo(int loginId, int friendCount, int friendBigRankCount)
    {
        LobbyLogin login = LoginCollections.GetLoginById(loginId);
        
        if (login == null)
        {
            return;
        }
        
        SendRpc("SocialFriendReferersResponse", login.player, friendCount, friendBigRankCount);
        
    }
    
#region Rating & Guilds
    [RPC]
    void OnFirstEnter(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        // The enter-game event and onEnterGame run for each call, and the daily achievement bonus
        // is sent when there is one.
        if (login != null && serverDataCollection != null)
        {
            serverDataCollection.OnEventComplete(login, GameEventType.EnterGame);
            serverDataCollection.onEnterGame(login);
            
            if (AchievementManager.DailyAchievementsBonus != null)
            {
                SendRpc("TopRatingGiftsRecieved", info.sender, AchievementManager.DailyAchievementsBonus);
            }
        }
    }
    
    /// <summary>
    /// Sends only while the uLink server is connected, and only to an assigned, connected player;
    /// otherwise the message is dropped without a log.
    /// </summary>
    private void SendRpc(string name, NetworkPlayer player, params object[] param)
    {
        if (Network.status == NetworkStatus.Connected)
        {
            if (view == null)
            {
                view = GetComponent<NetworkView>();
                
            }
            if (view != null && !player.isUnassigned && player.isConnected)
            {
                view.RPC(name, player, param);
            }
        }
    }
    
    /// <summary>
    /// The list version skips the per-player checks, so callers filter disconnected players
    /// themselves.
    /// </summary>
    private void SendRpc(string name, List<NetworkPlayer> playerList, params object[] param)
    {
        if (Network.status == NetworkStatus.Connected)
        {
            if (view == null)
            {
                view = GetComponent<NetworkView>();
            }
            if (view != null)
            {
                view.RPC(name, playerList, param);
            }
        }
    }
    
    private void LogSendMessage(string name, params object[] param)
    {
    }
    
    /// <summary>
    /// Logs the RPC name with its parameters joined by ", ", using a pooled StringBuilder that is
    /// returned after use.
    /// </summary>
    private void LogCommand(string name, params object[] param)
    {
        if (logger != null)
        {
            if (param.Length > 0)
            {
                StringBuilder sb = ObjectPoolSB.GetObject();
                for (int i = 0; i < param.Length; i++)
                {
                    if (i < (param.Length - 1))
                    {
                        sb.AppendFormat("{0}, ", param[i].ToString());
                    }
                    else
                    {
                        sb.Append(param[i].ToString());
                    }
                }
                
                logger.Send("[->] " + name + ": " + sb.ToString(), ErrorLevel.info);
                ObjectPoolSB.Back(sb);
            }
            else
            {
                logger.Send("[->] " + name, ErrorLevel.info);
            }
        }
    }
    
    [RPC]
    
    void GetSignsRequest(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            // Login-level signs are filled first, then the current person's, into one
            // ButtonSignsInfo.
            ButtonSignsInfo bonusSigns = new ButtonSignsInfo();
            login.FillBonusSignsInfo(bonusSigns);
            
            LobbyPerson Person = login.Person;
            Person.FillBonusSignsInfo(bonusSigns);
            
            SendRpc("GetSignsResponse", info.sender, bonusSigns);
        }
    }

    [RPC]
    
    void ClearSign(SignedButtonType button, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            login.ResetButton(button);
        }
        
    }
    
    [RPC]
    
    void RankListRequest(NetworkMessageInfo info)
    {
        SendRpc("RankListResponse", info.sender, serverDataCollection.GetRankList());
    }
    
    /// <summary>
    /// Every auth-server push about ratings, money, login params, friends, guild ratings, kicks,
    /// tournaments or rating achievements reaches this class through these events.
    /// GuildCollection.Instance must already be set, which CreateManagers does.
    /// </summary>
    internal void InitRatingCallback(TransportManager transportManager)
    {
        if (transportManager != null)
        {
            TcpConnectionManager cm = transportManager.TcpManager;
            
            if (cm != null)
            {
                SystemAuthServer systemAuthServer = cm.GetSystem<SystemAuthServer>();
                
                if (systemAuthServer != null)
                {
                    systemAuthServer.OnRatingPositionReceived += OnReceiveRatingPosition;
                    systemAuthServer.OnLoginParamsStringReceived += OnLoginParamsStringReceived;
                    systemAuthServer.OnMoneyChange += OnMoneyChange;
                    systemAuthServer.OnLoginRatingReceived += UpdateLoginRating;
                    
                    systemAuthServer.OnFriendReferesInfoReceived += SendFriendReferesInfo;
                    
                    systemAuthServer.OnLoginsInfoReceived += SendFriendLoginNameResponse;
                    
                    systemAuthServer.OnGuildRatingReceived += GuildCollection.Instance.OnGuildRatingsReceived;
                    
                    systemAuthServer.LoginKick += OnLoginKick;
                    
                    systemAuthServer.OnResultTournamentReceived += OnResultTournament;
                    systemAuthServer.OnRaitingAchievementReceived += OnRaitingAchievement;
                }
            }
        }
    }
    
    [RPC]

    void GetFreeRewardRequest(string socialFilterName, int type, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login == null)
        {
            return;
        }
        SocialNetwork socialNetworkData;
        if (serverDataCollection.name_socialNetworkPrizes.TryGetValue(socialFilterName, out socialNetworkData))
        {
            // The free prize is given according to the button type; an unknown filter name is
            // ignored.
            socialNetworkData.GivePrize((FreeButtonType)type, login, serverDataCollection);
        }
    }
    
    /// <summary>
    /// position or personType -1 leaves the stored rating as it is; the client is updated only
    /// while it is in the lobby, and the instance, if any, always gets the values over P2P.
    /// </summary>
    public void OnReceiveRatingPosition(int loginId, int personType, int position, int guild_position)
    {
        LobbyLogin login = LoginCollections.GetLoginById(loginId);
        
        if (login == null)
        {
            return;
        }
        
        Guild guild = login.Guild;
        
        if (position != -1 && personType != -1)
        {
            login.persons[(PersonType)personType].CurrentRating = position;
        }
        
        if (login.bOnline && login.gameType == GameType.Lobby)
        {
            UpdateLoginRating(login);
        }
        
        NetworkPeer peer = subscribeManager.GetLoginPeer(login);
        if (!peer.Equals(NetworkPeer.unassigned))
        {
            networkP2P.RPC("RatingPosition", peer, loginId, personType, position, guild_position);
        }
    }
    
    /// <summary>
    /// The tournament's results: the logins in the order of their places, first place first. Each
    /// gets its place's prizes for the person it plays, loaded when it is not in memory.
    /// </summary>
    private void OnResultTournament(List<int> loginIds)
    {
        // position is a new variable on each iteration, so each asynchronous callback keeps its
        // own place; the third id gets position 3 even if its login loads after the loop has
        // ended.
        for (int i = 0; i < loginIds.Count; i++)
        {
            int position = i + 1;
            loginCollections.GetOrLoadLoginById(loginIds[i], (x) =>
            {
                if (x != null)
                {
                    TournamentInfo.AddReward(serverDataCollection, x, x.personType, position);
                }
            });
        }
    }
    
    /// <summary>
    /// A day's (reached) or a week's rating closed: nums are its persons in the order of their
    /// places, a login id and a person type each, and numsold its guilds' ids in that order. Place
    /// 1 is the first rating achievement, up to 10 the second and up to 100 the third (the tiers
    /// the rating tutorial shows); a guild's members get the first guild achievement for place 1
    /// and the second up to place 10.
    /// </summary>
    private void OnRaitingAchievement(List<int> nums, List<int> numsold, bool reached)
    {
        // Entries are read two at a time, up to 100 persons (i below 200), and the tier follows i:
        // i 0 is place 1, i 18 is place 10 and still tier 2, i 20 is place 11 and tier 3. typeAch
        // and personType are per iteration, so each callback keeps its own.
        for (int i = 0; i + 1 < nums.Count && i < 200; i += 2)
        {
            int personType = nums[i + 1];
            int typeAch = i == 0 ? 1 : (i < 20 ? 2 : 3);
            loginCollections.GetOrLoadLoginById(nums[i], (x) =>
            {
                AchievementManager.OnInRaiting(x, personType, typeAch, reached);
                NotifyRaitingAchievement(x);
            });
        }
        // Only the first ten guilds are handled; every member gets the guild achievement, loaded
        // first when not in memory.
        for (int i = 0; i < numsold.Count && i < 10; i++)
        {
            Guild guild = GuildCollection.Instance.GetGuildById(numsold[i]);
            if (guild == null)
            {
                continue;
            }
            int typeAch = i == 0 ? 1 : 2;
            foreach (int loginId in guild.loginGuilds.Keys)
            {
                loginCollections.GetOrLoadLoginById(loginId, (x) =>
                {
                    AchievementManager.OnInGuildRaiting(x, typeAch, reached);
                    NotifyRaitingAchievement(x);
                });
            }
        }
    }
    
    /// <summary>
    /// The login is saved with its new achievement, which a login in the lobby hears of at once
    /// and any other at its next entry (GetLobbyInfo).
    /// </summary>
    private void NotifyRaitingAchievement(LobbyLogin login)
    {
        if (login == null)
        {
            return;
        }
        login.bChange = true;
        // Only a login in the lobby is notified now; GetLobbyInfo sends any pending notices later.
        if (login.bOnline && login.gameType == GameType.Lobby)
        {
            NotifyAchievements(login);
        }
    }
#endregion
    
#region P2P Logic
    /// <summary>
    /// The auth server's kick ("LK"): the login leaves its instance and the lobby.
    /// </summary>
    private void OnLoginKick(int loginId)
    {
        LobbyLogin login = LoginCollections.GetLoginById(loginId);
        if (login == null)
        {
            return;
        }
        
        KickLoginFromInstance(login);
        // The new random ticket makes the old one fail approval with ERROR_DIFFERENT_TICKETS, so
        // the client cannot reconnect with it.
        login.ticket = Guid.NewGuid().ToString();
        Network.CloseConnection(login.player, true);
    }
    
    /// <summary>
    /// Only a login that is in a game has an instance peer; otherwise nothing is sent.
    /// </summary>
    public void KickLoginFromInstance(LobbyLogin login)
    {
        if (login == null)
        {
            return;
        }
        
        NetworkPeer peer = subscribeManager.GetLoginPeer(login);
        if (!peer.Equals(NetworkPeer.unassigned))
        {
            networkP2P.RPC("LoginKick", peer, login.loginId);
        }
    }
    
    [RPC]

    void ping(int id, GameType gametype)
    {
        // Every ping is forwarded to the auth server, even when the login is not in memory.
        if (transportManager != null)
        {
            TcpConnectionManager cm = transportManager.TcpManager;
            if (cm != null)
            {
                SystemAuthServer systemAuthServer = cm.GetSystem<SystemAuthServer>();
                
                if (systemAuthServer != null)
                {
                    systemAuthServer.LoginPing(id, gametype);
                }
            }
        }
        
        LobbyLogin login = LoginCollections.GetLoginById(id);
        if (login == null)
        {
            return;
        }
        
        login.lastAccess = Time.time;
        login.lastPing = Time.time;
        
        // A change of game type is stored and reported to the online statistics; the same type
        // only refreshes the timestamps.
        if (login.gameType != gametype)
        {
            login.gameType = gametype;
            onlineStatisticManager.OnLoginChange(login, gametype);
        }
    }
    
    
    [RPC]

    void InstancePing(int id, int pingId, float time, NetworkMessageInfo info)
    {
        // A lobby client's ping counts its login as being in the lobby; Pong echoes pingId and
        // time back to the sender.
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            ping(login.loginId, GameType.Lobby);
        }
        SendRpc("Pong", info.sender, pingId, time);
    }
    
    [RPC]

    void PingLoginFromInstance(int id, int gameType, NetworkP2PMessageInfo info)
    {
        ping(id, (GameType)gameType);
    }
    
    [RPC]

    void CanRemoveNotify(string ticket, int loginId, bool canRemove, NetworkP2PMessageInfo info)
    {
        // Marks whether a person in the instance's group, found by ticket, can be removed; an
        // unknown ticket is ignored.
        SubscribeManager.GroupInfo groupInfo = nodeManager.instanceCollection.getInstanceGroup(ticket);
        if (groupInfo != null)
        {
            if (canRemove)
            {
                SubscribeManager.GroupPerson person = groupInfo.getGroupPerson(loginId);
                if (person != null)
                {
                    groupInfo.setAsCanRemove(person);
                }
            }
            else
            {
                groupInfo.setAsNotCanRemove(loginId);
            }
        }
    }
    
    [RPC]
    
    void CheaterBusted(int loginId, int _reason, int minutes, NetworkP2PMessageInfo info)
    {
        LoginBlockReason reason = (LoginBlockReason)_reason;
        LoginBlock(loginId, reason, minutes);
    }
    
    /// <summary>
    /// Forwards the block to the auth server; speed-hack blocks are logged with the login id as
    /// well.
    /// </summary>
    private void LoginBlock(int loginId, LoginBlockReason reason, int minutes)
    {
        if (logger != null)
        {
            logger.Send("CheaterBusted(int loginId, int reason, uLink.NetworkP2PMessageInfo info)");
        }
        
        if (transportManager != null)
        {
            TcpConnectionManager cm = transportManager.TcpManager;
            
            if (cm != null)
            {
                SystemAuthServer systemAuthServer = cm.GetSystem<SystemAuthServer>();
                
                if (systemAuthServer != null)
                {
                    if (logger != null && reason == LoginBlockReason.SpeedHack)
                    {
                        logger.Send("AntiSpeedHack -> busted block",
                            string.Format("loginId = {0}", loginId),
                            ErrorLevel.warning);
                    }
                    
                    systemAuthServer.SendLoginBlock(loginId, reason, minutes);
                }
            }
        }
    }
    
    [RPC]
    
    void LoginEnterInstance(int loginId, NetworkP2PMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginById(loginId);
        if (login == null)
        {
            if (logger != null)
            {
                logger.Send("LoginEnterInstance, GetLoginById not found, loginId = " + loginId);
            }
            return;
        }
        
        // The entry count feeds the rate-app threshold in TryStartDisplayPraised.
        login.EnterInstanceCount++;
        
        gameAnalyticsHelper.SendEnterInstanceTrack(login);
    }
    
#endregion
    
    #region Guild
    [RPC]
    void GuildInfoRequest(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            var guild = login.Guild;
            if (guild == null)
                return;
            SendRpc("GuildInfoResponse", info.sender, guild);

        }
    }
    [RPC]
    void CreateGuildInfoRequest(NetworkMessageInfo info)
    {
        if (logger != null)
        {
            logger.Send("CreateGuildInfoRequest");
        }
        ItemCreateGuild item = ItemCreateGuild.instance;
        if (item != null)
        {
            // The price sent is the larger of the two, and the currency is gold whenever a gold
            // price is set: gold 0 and diamonds 50 sends 50 with isGold false.
            int missingMoney = Math.Max(item.DiamondPrice, item.GoldPrice);
            bool isGold = item.GoldPrice > 0;
            SendRpc("CreateGuildInfoAnswer", info.sender, missingMoney, item.ItemId, isGold);
        }
    }
    [RPC]
    void RemoveGuildMemberRequest(int loginId, NetworkMessageInfo info)
    {
        if (logger != null)
        {
            logger.Send("RemoveGuildMemberRequest");
        }
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login == null)
            return;
        var guild = login.Guild;
        if (guild == null || guild.MasterLoginId != login.loginId)
            return;
        // A target not in memory is removed by id only; a loaded target is removed and told it
        // left.
        LobbyLogin target = LoginCollections.GetLoginById(loginId);
        if (GuildCollection.Instance != null)
        {
            if (target == null)
                GuildCollection.Instance.RemoveMember(guild, loginId);
            else
            {
                GuildCollection.Instance.RemoveMember(guild, target);
                SendRpc("LeaveGuildRecieved", target.player);
            }
        }
        
        SendRpc("GuildUpdateInfoRecieved", info.sender);
        
    }
    [RPC]
    void CheckGuildNameRequest(string name, bool isName, NetworkMessageInfo info)
    {
        if (GuildCollection.Instance == null)
            return;
        Guild guild = null;
        if (isName)
            guild = GuildCollection.Instance.GetGuildByName(name);
        else
            guild = GuildCollection.Instance.GetGuildByAbbreviation(name);
        
        // Answers 1 when a guild with that name, or that abbreviation when isName is false,
        // already exists, and 0 otherwise.
        SendRpc("CheckGuildNameAnswer", info.sender, guild == null ? 0 : 1, isName);
        
    }
    [RPC]
    void CreateGuildRequest(string name, string abbreviation, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            LobbyPerson Person = login.Person;
            if (Person != null)
            {
                ItemCreateGuild item = ItemCreateGuild.instance;
                bool isGold = item.GoldPrice > 0;
                // The guild is created as a purchase; name and abbreviation reach BuyItem joined
                // by an underscore, so "Wolves" and "WLF" give "Wolves_WLF".
                serverDataCollection.BuyItem(item.ItemId, isGold, login, false, false, BuyItemSource.LobbyShop, name + "_" + abbreviation);
            }
        }
    }
    [RPC]
    void CheckInviteRequest(int loginId, int invitedLoginId, NetworkP2PMessageInfo info)
    {
        bool result = false;
        if (loginId != invitedLoginId)
        {
            LobbyLogin login = LoginCollections.GetLoginById(loginId);
            LobbyLogin invitedLogin = LoginCollections.GetLoginById(invitedLoginId);
            if (login != null && invitedLogin != null)
            {
                // The result is true when both logins are in memory, differ, and are not yet
                // friends on both sides.
                result = !login.HaveFriend(invitedLoginId) ||
                    !invitedLogin.HaveFriend(loginId);
            }
            else
            {
                result = false;
            }
        }
        networkP2P.RPC("CheckInviteAnswer", info.sender, loginId, invitedLoginId, result);
    }

    [RPC]
    void GuildMastersRequest(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login == null)
            return;
        FriendGuildInfos infos = GuildCollection.Instance.GetGuildMastersInfos(login);
        
        SendRpc("GuildMastersResponse", info.sender, infos);
    }

    [RPC]
    void GuildMasterInviteRequest(int loginId, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login == null)
            return;
        int ggid = GuildCollection.Instance.GetGuildIdByLoginId(loginId);
        var guild = GuildCollection.Instance.GetGuildById(ggid);
        if (guild == null || !guild.CanInvitable)
            return;
        // The caller asks to join the guild of the given login; its self-invite replaces earlier
        // ones through ReplaceGuildSelfInvites, and the caller gets the refreshed masters list
        // before the target is notified.
        GuildCollection.Instance.ReplaceGuildSelfInvites(new LoginGuild(login), ggid);
        
        FriendGuildInfos infos = GuildCollection.Instance.GetGuildMastersInfos(login);
        SendRpc("GuildMastersResponse", info.sender, infos);
        
        LobbyLogin targetLogin = LoginCollections.GetLoginById(loginId);
        if (targetLogin != null)
        {
            if (targetLogin.player.isConnected && !targetLogin.player.isUnassigned)
            {
                SendRpc("OnGuildInviteRequestRecieve", targetLogin.player, login.loginId, login.FullPersonName, login.personType, false);
            }
            else
            {
                NetworkPeer peer = subscribeManager.GetLoginPeer(targetLogin);
                if (!peer.Equals(NetworkPeer.unassigned))
                {
                    networkP2P.RPC("OnGuildInviteRequestRecieveToInstance", peer, loginId, login.loginId, login.FullPersonName, login.personType);
                }
            }
        }
    }

    [RPC]
    void MakeFriends(int loginId, int invitedLoginId, NetworkP2PMessageInfo info)
    {
        // Friendship is added on each side in memory on its own; a login not in memory is left
        // unchanged.
        if (loginId != invitedLoginId)
        {
            LobbyLogin login = LoginCollections.GetLoginById(loginId);
            if (login != null)
            {
                login.AddFriend(invitedLoginId);
                login.lastAccess = Time.time;
            }
            LobbyLogin invitedLogin = LoginCollections.GetLoginById(invitedLoginId);
            if (invitedLogin != null)
            {
                invitedLogin.AddFriend(loginId);
                invitedLogin.lastAccess = Time.time;
            }
        }
    }
    
    [RPC]
    void SetupTicket(string ticket, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        
        // The ticket is replaced only when the caller presents the current one; the new value goes
        // back to the client for its next connection.
        if (login != null && login.player == info.sender && login.ticket == ticket)
        {
            login.ticket = Guid.NewGuid().ToString();
            SendRpc("SetupTicketResponse", info.sender, login.ticket);
        }
    }
    [RPC]

    void DorrenixFriendsListRequest(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {

            SendRpc("DorrenixFriendsListResponse", info.sender, new DORRENIXFriendList(login));
        }
    }

    [RPC]
    void DorrenixFriendDelete(int loginId, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            if (loginId != login.loginId && login.HaveFriend(loginId))
            {
                if (loginCollections != null)
                {
                    // The other side may be offline, so it is loaded first; the caller's own list
                    // changes inside the callback, and the refreshed list is sent after both sides
                    // have changed.
                    loginCollections.GetOrLoadLoginById(loginId, (x) =>
                        {
                            login.RemoveFriend(loginId);

                            if (x != null)
                            {
                                x.RemoveFriend(login.loginId);
                                x.lastAccess = Time.time;
                            }

                            SendRpc("DorrenixFriendsListResponse", info.sender, new DORRENIXFriendList(login));
                        });
                }
            }
            else
            {
                SendRpc("DorrenixFriendsListResponse", info.sender, new DORRENIXFriendList(login));
            }
        }
    }
    [RPC]
    void BagItemsIconRequest(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            SendRpc("BagItemsIconResponse", info.sender, new BagIcons(login, serverDataCollection));
        }
    }
    
    [RPC]
    void DailyQuestRequest(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        
        if (login == null)
        {
            return;
        }
        
        // Seconds left until the daily quests are a day old: 86400 minus their age, plus one;
        // quests created 23 hours ago give 3600 + 1 = 3601.
        int seconds = 86400
                      - (int)(DateTime.Now - login.quests.CreateTime).TotalSeconds;
        
        SendRpc("DailyQuestAnswer",
            info.sender,
            seconds + 1,
            login.quests.GetDailyQuestList(login, serverDataCollection));
    }
    
    private void OnGiveOffer(LobbyLogin.LoginOffer offers, LobbyLogin login)
    {
        SendOfferResponse(offers, login, false);
    }
    
    private void OnGiveItemOffer(LobbyLogin.LoginOffer offers, LobbyLogin login)
    {
        SendItemOfferResponse(offers, login, false);
    }
    
    /// <summary>
    /// Answers (available, active, seconds). An active offer reports its remaining time; otherwise
    /// a current promotion the login can take is activated only when activate is true, which is the
    /// client's SpecialOfferRequest, and is only announced on lobby entry or offer events.
    /// </summary>
    private void SendOfferResponse(LobbyLogin.LoginOffer offers, LobbyLogin login, bool activate)
    {
        int seconds;
        if (login.GetActiveOfferInfo(offers, out seconds))
        {
            SendRpc("SpecialOfferResponse", login.player, true, true, seconds);
        }
        else
        {
            OfferPromotion promotion = serverDataCollection.CurrentPaymentPromotion;
            
            if (promotion != null && login.CanActivateNewOffer(offers, promotion.OfferId))
            {
                if (activate)
                {
                    login.AddOffer(promotion);
                    // A new offer's time is DurationHours * 3600, so 24 hours gives 86400 seconds.
                    SendRpc("SpecialOfferResponse", login.player, true, true, promotion.DurationHours * 3600);
                }
                else
                {
                    SendRpc("SpecialOfferResponse", login.player, true, false, -1);
                }
            }
            else
            {
                SendRpc("SpecialOfferResponse", login.player, false, false, -1);
            }
        }
    }
    
    /// <summary>
    /// Makes the same decision as SendOfferResponse for the second offer slot, adding price and
    /// rewards; without an ItemOffer instance nothing is sent.
    /// </summary>
    private void SendItemOfferResponse(LobbyLogin.LoginOffer offers, LobbyLogin login, bool activate)
    {
        if (ItemOffer.instance == null)
        {
            return;
        }
        
        int seconds;
        if (login.GetActiveOfferInfo(offers, out seconds))
        {
            List<Reward> rewards = GamePrize.GetRewards(ItemOffer.instance.prizes,
                serverDataCollection,
                login,
                login.Person);
            SendRpc("SpecialItemOfferResponse", login.player, true, true, seconds,
                ItemOffer.instance.DiamondPrice,
                rewards);
        }
        else
        {
            OfferPromotion promotion = serverDataCollection.CurrentItemOfferPromotion;
            
            if (promotion != null && login.CanActivateNewOffer(offers, promotion.OfferId))
            {
                List<Reward> rewards = GamePrize.GetRewards(ItemOffer.instance.prizes,
                    serverDataCollection,
                    login,
                    login.Person);
                if (activate)
                {
                    login.AddOffer2(promotion);
                    SendRpc("SpecialItemOfferResponse", login.player, true, true, promotion.DurationHours * 3600,
                        ItemOffer.instance.DiamondPrice, rewards);
                }
                else
                {
                    SendRpc("SpecialItemOfferResponse", login.player, true, false, -1, -1,
                        new List<Reward>());
                }
            }
            else
            {
                SendRpc("SpecialItemOfferResponse", login.player, false, false, -1, -1,
                new List<Reward>());
            }
        }
    }

    [RPC]
    void SurvivalPersonQueueRequest(NetworkMessageInfo info)
    {
        int queue = 0;
        if (subscribeManager.SurvivalGroupInfo != null)
        {
            queue = subscribeManager.SurvivalGroupInfo.queue.Count;
        }
        
        SendRpc("SurvivalPersonQueueAnswer", info.sender, queue);
    }

    [RPC]
    void SpecialOfferRequest(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        
        if (login == null)
        {
            return;
        }
        
        SendOfferResponse(login.LoginOffers, login, true);
    }
    
    [RPC]
    void SpecialItemOfferRequest(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
            
        if (login == null)
        {
            return;
        }
        
        SendItemOfferResponse(login.LoginOffers2, login, true);
    }

    [RPC]
    void GuildGroupRequest(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        {
            if (groupManager != null && login != null)
            {
                // Like FriendGroupInfoRequest, but the infos come from the caller's guild.
                SendRpc("FriendGroupInfoResponse", info.sender, groupManager.GetGuildFriendGroupInfos(login));
                
                GroupManager.FriendGroup group = groupManager.GetGroupByLoginId(login.loginId);
                
                if (group != null)
                {
                    SendRpc("FriendGroupReadyStatus", info.sender, new PersonsGroupInfo(group.loginIds, group.readyIds), false);
                }
                else
                {
                    SendRpc("FriendGroupReadyStatus", info.sender, new PersonsGroupInfo(new List<int>() { login.loginId}, new List<int>()), false);
                }

            }
        }
    }
    [RPC]
    private void GuildWarGameEnterTry(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            InstanceProcess process;
            string ticket;
            SubscribeManager.GroupInfo groupServer;
            // A login already placed in a guild mode game is sent back to it with its game id
            // updated.
            if (subscribeManager.CheckGuildModeGame(login, out groupServer, out process, out ticket))
            {
                login.GameId = groupServer.gameId;
                subscribeManager.updateLogin(groupServer, login);
                
                SendEnterGameResult(new List<SubscribeManager.GroupPerson>() { new SubscribeManager.GroupPerson(login) }, process, ticket, groupServer.LevelName);
            }
        }
    }
    [RPC]
    private void CheckGuildModeButton(NetworkMessageInfo info)
    {
        Errors error = Errors.LogicError;
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            var guild = login.Guild;
            if (guild == null)
            {
                error = Errors.LogicError;
            }
            else
            {
                InstanceProcess process;
                string ticket;
                SubscribeManager.GroupInfo groupServer;
                // Success when the guild can still rate, or when it cannot but the login already
                // has a guild mode game; a caller with no login or no guild gets LogicError.
                if (!guild.CanDoRate() && !subscribeManager.CheckGuildModeGame(login, out groupServer, out process, out ticket))
                {
                    error = Errors.LogicError;
                }
                else
                {
                    error = Errors.Success;
                }
            }
        }
        
        SendRpc("CheckGuildModeButtonAnswer", info.sender, (int)error, RemoteXmlConfig.GuildWarRate);
    }
    private void SendFriendLoginNameRequestToAuthServer(int loginId, string prefix,string[] loginNames)
    {
        if (transportManager != null)
        {
            TcpConnectionManager cm = transportManager.TcpManager;
            if (cm != null)
            {
                SystemAuthServer systemAuthServer = cm.GetSystem<SystemAuthServer>();
                if (systemAuthServer != null)
                {
                    
                    systemAuthServer.SendFriendLoginNameRequest(loginId, prefix, loginNames);
                }
            }
        }
    }
    
    private void SendFriendLoginNameRequestToAuthServerForNotification(int loginId, string[] loginNames)
    {
        if (transportManager != null)
        {
            TcpConnectionManager cm = transportManager.TcpManager;
            if (cm != null)
            {
                SystemAuthServer systemAuthServer = cm.GetSystem<SystemAuthServer>();
                if (systemAuthServer != null)
                {

                    systemAuthServer.SendFriendLoginNameRequestForNotification(loginId, loginNames);
                }
            }
        }
    }

    private void SendFriendLoginNameResponse(int loginId, string prefix, LoginsInfoData data)
    {
        LobbyLogin login = LoginCollections.GetLoginById(loginId);
        if (login != null)
        {
            SendRpc("FriendLoginNameResponse", login.player, prefix, data);
        }
    }
    [RPC]
    void FriendLoginNameRequest(string[] loginNames, string prefix, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        if (login != null)
        {
            SendFriendLoginNameRequestToAuthServer(login.loginId, prefix, loginNames);
        }
    }

    [RPC]
    void SocialFriends(string[] loginNames, int temp, NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        // The notification request is sent once per login, because FirstNotification is cleared
        // before it.
        if (login != null && login.FirstNotification)
        {
            login.FirstNotification = false;
            SendFriendLoginNameRequestToAuthServerForNotification(login.loginId, loginNames);
        }
    }
    #endregion
    #region newRPCFromGameEngine
    
    [RPC]
    void EnabledGameTypesRequest(NetworkMessageInfo info)
    {
        LobbyLogin login = LoginCollections.GetLoginByNetworkPlayer(info.sender);
        
        if (login == null)
        {
            return;
        }

        // Sends every game type listed in the remote config to the client.
        List<GameTypeInfo> gameTypes = new List<GameTypeInfo>(RemoteXmlConfig.gameTypeInfos.Values);

        SendRpc("EnabledGameTypesResponse", login.player, gameTypes);
    }

    #endregion
}
