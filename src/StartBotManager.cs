/*
 * Boots a headless bot client in Unity. On Start it builds the config, logger, profiler and
 * resource manager, registers uLink bit-stream codecs, and then loads the main XML config
 * asynchronously. Only when that config arrives are command-line options parsed, the transport
 * component initialised, and the remaining managers created and started. All managers share one
 * list, which Update, LateUpdate and quit-time disposal walk in insertion order. The bot saves its
 * statistics and quits when the AI manager reports completion; in lobby-only mode it also saves on
 * a timer.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
using Assets.Scripts.InstanceServer;
using ICSharpCode.SharpZipLib.Zip;
using System.Timers;
using uLink;
using MonoBehaviour = UnityEngine.MonoBehaviour;



[Obfuscation(Exclude = true, ApplyToMembers = false)]
class StartBotManager : MonoBehaviour
{
	protected ILogger logger = null;
	protected AppConfig cfg = null;

	private NetworkManager networkManager = null;
	protected ResourceManager resourceManager = null;
	protected PathBuilder pathBuilder = null;

	/// <summary>
	/// Every subsystem is driven through this list. Its insertion order is the order of the Start,
	/// Update, LateUpdate and Dispose calls, so the profiler and resource manager added in Start
	/// run before the managers added later in CreateManagers.
	/// </summary>
	protected List<IGameManager> managers = new List<IGameManager>();
	private Profiler profiler = null;

	private BotStatistic botStatistic = null;
	private string resultFileName = string.Empty;

	private bool onlyLobby = false;
	/// <summary>
	/// Seconds between statistic saves in lobby-only mode, overridden by the -saveinterval option.
	/// </summary>
	private float saveStatisiticInterval = 60;
	/// <summary>
	/// Time.time of the last save. It is seeded with the interval itself, so the first save waits
	/// two intervals (see Update).
	/// </summary>
	private float prevSaveStatisiticTime = 0;
	
	// Клиенты ТПС
	private ClientTransportManager clientTransportManager;
	
	/// <summary>
	/// Registers a deserializer and serializer pair for each custom type sent over uLink. A generic
	/// list needs its own Add, built from the element's codec through BitStreamHelper, next to the
	/// element type's Add.
	/// </summary>
	private void uLinkCodecsRegister()
	{
		SubscribeManager.RegisterBitStreamCodecs();
		Assets.Scripts.InstanceServer.GameStatistics.Instance.RegisterBitStreamCodecs();
		PersonDataReceiver.RegisterBitStreamCodecs();
		LobbyLoginInfo.RegisterBitStreamCodecs();
		LobbyLogin.LoginBonusInfo.RegisterBitStreamCodecs();
		ClientTournamentPrize.RegisterBitStreamCodecs();
		GameTypeInfo.RegisterBitStreamCodecs();

		BitStreamCodec.Add<ShopItem>(ShopItem.DeSerialize, ShopItem.Serialize);
		BitStreamCodec.Add<ShopItems>(ShopItems.DeSerialize, ShopItems.Serialize);
		BitStreamCodec.Add<List<ShopItem>>(BitStreamHelper.GetListDeserializer<ShopItem>(ShopItem.DeSerialize), BitStreamHelper.GetListSerializer<ShopItem>(ShopItem.Serialize));
		BitStreamCodec.Add<FilterInfo>(FilterInfo.DeSerialize, FilterInfo.Serialize);
		BitStreamCodec.Add<FilterInfos>(FilterInfos.DeSerialize, FilterInfos.Serialize);
		BitStreamCodec.Add<RankInfo>(RankInfo.DeSerialize, RankInfo.Serialize);
		BitStreamCodec.Add<RankList>(RankList.DeSerialize, RankList.Serialize);
		BitStreamCodec.Add<FriendGiftStatus>(FriendGiftStatus.DeSerialize, FriendGiftStatus.Serialize);
		BitStreamCodec.Add<FriendGiftStatuses>(FriendGiftStatuses.DeSerialize, FriendGiftStatuses.Serialize);
				
		BitStreamCodec.Add<WeaponInfoCollection>(WeaponInfoCollection.DeSerialize, WeaponInfoCollection.Serialize);

		BitStreamCodec.Add<FriendGuildInfo>(FriendGuildInfo.DeSerialize, FriendGuildInfo.Serialize);
		BitStreamCodec.Add<FriendGuildInfos>(FriendGuildInfos.DeSerialize, FriendGuildInfos.Serialize);
		
		BitStreamCodec.Add<Guild>(Guild.DeSerialize, Guild.Serialize);

		BitStreamCodec.Add<LoginGuild>(LoginGuild.DeSerialize, LoginGuild.Serialize);
		BitStreamCodec.Add<List<LoginGuild>>(BitStreamHelper.GetListDeserializer<LoginGuild>(LoginGuild.DeSerialize), BitStreamHelper.GetListSerializer<LoginGuild>(LoginGuild.Serialize));

		BitStreamCodec.Add<DailyQuest>(DailyQuest.DeSerialize, DailyQuest.Serialize);
		BitStreamCodec.Add<List<DailyQuest>>(BitStreamHelper.GetListDeserializer<DailyQuest>(DailyQuest.DeSerialize), BitStreamHelper.GetListSerializer<DailyQuest>(DailyQuest.Serialize));
		BitStreamCodec.Add<DailyBonuses>(DailyBonuses.DeSerialize, DailyBonuses.Serialize);
		BitStreamCodec.Add<Reward>(Reward.DeSerialize, Reward.Serialize);
		BitStreamCodec.Add<List<Reward>>(BitStreamHelper.GetListDeserializer<Reward>(Reward.DeSerialize), BitStreamHelper.GetListSerializer<Reward>(Reward.Serialize));
		BitStreamCodec.Add<RewardGroup>(RewardGroup.DeSerialize, RewardGroup.Serialize);
		BitStreamCodec.Add<List<RewardGroup>>(BitStreamHelper.GetListDeserializer<RewardGroup>(RewardGroup.DeSerialize), BitStreamHelper.GetListSerializer<RewardGroup>(RewardGroup.Serialize));

		BitStreamCodec.Add<ClientSocialInfo>(ClientSocialInfo.DeSerialize, ClientSocialInfo.Serialize);

		RatingList.RegisterBitStreamCodecs();
		PlayerRatingList.RegisterBitStreamCodecs();

		ClientRpcListener.RegisterBitStreamCodecs();
		LobbyRpcListener.RegisterBitStreamCodecs();
	}

	protected virtual void Start ()
	{
		Application.targetFrameRate = 30;
		cfg = new AppConfig();
		cfg.EnableUlink = true;
		AppConfig.Set(cfg);

		pathBuilder = new PathBuilder(cfg);
		BuildVersionReader buildVersionReader = new BuildVersionReader(pathBuilder);
		cfg.Version = buildVersionReader.Read();
		logger = new CommonLogger(cfg, gameObject);
		prevSaveStatisiticTime = saveStatisiticInterval;

        profiler = new Profiler(logger);
        // Set before the ResourceManager below is constructed with this cfg.
        cfg.DecryptStreamingAssets = false;
		managers.Add(profiler);

        // Runs before any resource loading starts and before the network manager exists.
        uLinkCodecsRegister();

		LoadingScheduler loadingScheduler = new LoadingScheduler(cfg, logger);
		resourceManager = new ResourceManager(logger, loadingScheduler, cfg, profiler);
		managers.Add(resourceManager);

		// Added as a component, so Unity drives it directly rather than through managers. It is
		// only initialised later, in OnConfigReady.
		clientTransportManager = gameObject.AddComponent<ClientTransportManager>();
		StartGame(resourceManager, pathBuilder);
    }

	/// <summary>
	/// Builds the remaining managers in dependency order: each constructor receives managers
	/// created before it, and the SetInstance calls publish them globally. It runs after argument
	/// parsing, because resultFileName and onlyLobby are passed by value into BotStatistic and
	/// BotLobbyManager here.
	/// </summary>
	void CreateManagers()
	{
		BehavioursPool behavioursPool = new BehavioursPool();

		FxManager fxManager = new FxManager(resourceManager, pathBuilder, cfg, logger);
		managers.Add(fxManager);
		IFxManager.SetInstance(fxManager);

		EntityManager entityManager = new EntityManager(resourceManager, behavioursPool, pathBuilder, logger, cfg);
		managers.Add(entityManager);
		IEntityManager.SetInstance(entityManager);

		AmmoManager ammoManager = new AmmoManager(entityManager, logger, fxManager, cfg);
		managers.Add(ammoManager);
		IAmmoManager.SetInstance(ammoManager);

		PlayerPersistentData playerPersistentData = new PlayerPersistentData();
		

		networkManager = new NetworkManager( logger, entityManager, resourceManager, pathBuilder, cfg, fxManager,
			null,  ammoManager, null, null, playerPersistentData,
			null, null, null, null);

		managers.Add(networkManager);
		INetworkManager.SetInstance(networkManager);
		// Hands instance-entry data from the lobby to the transport component, so
		// clientTransportManager must already exist when this line runs.
		networkManager.Lobby.OnEnterGame += clientTransportManager.OnReciveEnterToInstanceData;

		botStatistic = new BotStatistic(networkManager, logger, resultFileName);
		managers.Add(botStatistic);

		BotLevelManager botLevelManager = new BotLevelManager(resourceManager, entityManager, clientTransportManager, networkManager, 
		                                                      pathBuilder, logger, cfg, botStatistic, playerPersistentData);
		managers.Add(botLevelManager);

		BotAiManager botAiManager = new BotAiManager(logger, entityManager, networkManager);
		// When the AI manager finishes, the bot saves its statistics and quits.
		botAiManager.Complete += botAiManagerComplete;
		managers.Add(botAiManager);

		BotLobbyManager botLobbyManager = new BotLobbyManager(resourceManager, entityManager, pathBuilder, clientTransportManager, 
		                                                      networkManager, logger, cfg, botAiManager, playerPersistentData, botStatistic, onlyLobby);
		managers.Add(botLobbyManager);

		VibrationManager.SetInstance(new VibrationManager());
	}

	/// <summary>
	/// Statistics are saved before Application.Quit; the managers are then disposed through
	/// OnApplicationQuit.
	/// </summary>
	private void botAiManagerComplete(object sender, EventArgs e)
	{
		botStatistic.SaveStatistic();

		Application.Quit();
	}

	/// <summary>
	/// Only starts the asynchronous load. Setup continues in OnConfigReady or OnConfigError,
	/// whichever the resource raises.
	/// </summary>
	protected virtual void StartGame(IResourceManager resourceManager, IPathBuilder pathBuilder)
	{
		string mainConfigUrl = pathBuilder.GetMainXml();
		IResource mainConfigRes = resourceManager.GetStreamXml(mainConfigUrl);
		mainConfigRes.OnReady += OnConfigReady;
		mainConfigRes.OnError += OnConfigError;
		mainConfigRes.Load();
	}

	void OnConfigReady(object sender, EventArgs e)
	{
		IResource configResource = sender as IResource;
		
		// Both handlers are detached, so a resource that fires again cannot rerun setup.
		if(configResource != null)
		{
			configResource.OnReady -= OnConfigReady;
			configResource.OnError -= OnConfigError;
		}
		
		if(cfg != null)
		{
			cfg.Read(configResource);

			logger.Init();

			string[] args = System.Environment.GetCommandLineArgs();
			
			// A manual index loop lets an option consume the following argument. Options match
			// case-insensitively, and unknown arguments, including the executable path in args[0],
			// are skipped. A value option with nothing after it is ignored. Example:
			// "-saveinterval 30" sets the interval to 30, so the first save happens once Time.time
			// passes 60.
			for(int i = 0; i < args.Length;)
			{
				string arg = args[i++];
				
				switch(arg.ToLower())
				{
					case "-resultfile":
						if(i < args.Length)
						{
							resultFileName = args[i++];
						}
						break;
						
					case "-onlylobby":
						onlyLobby = true;
						break;

					case "-saveinterval":
						if(i < args.Length)
						{
							// The value must be an integer. int.Parse throws on anything else,
							// which ends this handler before the transport and managers are set
							// up.
							saveStatisiticInterval = int.Parse(args[i++]);
							prevSaveStatisiticTime = saveStatisiticInterval;
						}
						break;
				}    
			}

			logger.Send("Start info: resultFileName - " + resultFileName 
			            + "; onlyLobby - " + onlyLobby + "; saveInterval - " + saveStatisiticInterval + "; ver - " + cfg.Version, ErrorLevel.info);

			// Each launch passes a fresh GUID string.
			clientTransportManager.Init(logger, cfg, Guid.NewGuid().ToString());
			CreateManagers();
			// Managers are started only after all of them exist, so their Start calls can rely on
			// the others being constructed.
			OnStart();
		}
	}

	/// <summary>
	/// On failure the handlers are only detached. No arguments are parsed, and CreateManagers and
	/// OnStart never run, so Update keeps ticking just the profiler and resource manager.
	/// </summary>
	void OnConfigError(object sender, EventArgs e)
	{
		IResource configResource = sender as IResource;
		
		if(configResource != null)
		{
			configResource.OnReady -= OnConfigReady;
			configResource.OnError -= OnConfigError;
		}
	}

	protected void OnStart()
	{
		for(int i = 0; i < managers.Count; ++i)
		{
			IGameManager man = managers[i];
			
			if(man != null)
			{
				man.Start();
			}
		}

	}

	void Update ()
	{
		for(int i = 0; i < managers.Count; ++i)
		{
			IGameManager man = managers[i];
			
			if(man != null)
			{
				man.Update();
			}
		}

		if(onlyLobby)
		{
			// Equivalent to Time.time > prev + interval. With the default 60, the first save
			// happens once Time.time passes 120. If that save sets prev to 120.5, the next one
			// comes after 180.5.
			if (Time.time - saveStatisiticInterval > prevSaveStatisiticTime)
			{
				// Save errors are logged instead of propagating out of Update. prev is updated
				// before saving, so a failed save is retried only after a full interval.
				try
				{
					logger.Send("botStatistic.SaveStatistic()");
					prevSaveStatisiticTime = Time.time;
					botStatistic.SaveStatistic();
				}
				catch (Exception ex)
				{
					logger.Send(ex.ToString(), ErrorLevel.exception);
				}
			}
		}
	}
	
	void LateUpdate()
	{
		for(int i = 0; i < managers.Count; ++i)
		{
			IGameManager man = managers[i];
			
			if(man != null)
			{
				man.LateUpdate();
			}
		}
	}

	/// <summary>
	/// Disposal follows the same insertion order as startup, not the reverse.
	/// </summary>
	void UnloadAll()
	{
		for(int i = 0; i < managers.Count; ++i)
		{
			IGameManager man = managers[i];
			
			if(man != null)
			{
				man.Dispose();
			}
		}
	}
	
	/// <summary>
	/// Unity calls this on quit, including after Application.Quit in botAiManagerComplete.
	/// </summary>
	void OnApplicationQuit()
	{
        UnloadAll();
	}

	private static Dictionary<string, int> tm = null;
}
