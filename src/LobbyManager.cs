/*
 * Drives the lobby through a state machine that Update polls each frame. Start loads the network
 * configuration and enters Preloading. Once the lobby network stage is ready, LoadLobby creates a
 * LobbyLoadingManager and enters Loading. When the loader is ready and login data exists,
 * StartLobby connects to the lobby and the state becomes Playing, where unused assets are unloaded
 * and a garbage collection runs once. On mobile without login data, it switches to Login and waits
 * for LoginSuccess (Authorized) or LoginError (back to Loading). A static instance marks the main
 * lobby, and a static flag lets the lobby ticket be replaced only once per process.
 */
using UnityEngine;

internal class LobbyManager : IGameManager
{
	// LobbyManager.Instance - _main_ lobby 
	// Like sington only for main lobby
	static LobbyManager instance = null;

	private IResourceManager resourceManager = null;
	private EntityManager entityManager = null;
	private LobbyLoadingManager loader = null;
	private IPathBuilder pathBuilder = null;
	private FormManager formManager = null;
	private ClientTransportManager transportManager = null;
	private AppConfig config = null;
	private NetworkManager networkManager = null;
	private CursorManager cursorManager = null;
	private Profiler profiler = null;
	private GameAnalytics gameAnalytics = null;
	private PlayerPersistentData playerData = null;
	private IFyberIntegration fyber = null;

	private bool isFirstGameSession = true;
	private bool unloadUnusedAssets = false;
	private AsyncOperation unloadOp = null;
	private bool gcCollected = false;
	private State state;
	/// <summary>
	/// Static, so it is shared by every LobbyManager; once a ticket has been replaced, later
	/// connections skip SetupTicket.
	/// </summary>
	private static bool ticketChanged;

	public LobbyManager(
		IResourceManager resourceManager, 
		EntityManager entityManager, 
		FormManager formManager, 
		IPathBuilder pathBuilder,
		ClientTransportManager transportManager, 
		NetworkManager networkManager, 
		ILogger logger, 
		AppConfig config, 
		CursorManager cursorManager, 
		Profiler profiler,
		PlayerPersistentData playerData,
		GameAnalytics gameAnalytics,
		IFyberIntegration fyber) : base(logger)
	{
		this.resourceManager = resourceManager;
		this.pathBuilder = pathBuilder;
		this.entityManager = entityManager;
		this.formManager = formManager;
		this.transportManager = transportManager;
		this.networkManager = networkManager;
		this.config = config;
		this.cursorManager = cursorManager;
		this.profiler = profiler;
		this.gameAnalytics = gameAnalytics;
		this.playerData = playerData;
		this.fyber = fyber;
	}

	public static LobbyManager Instance 
	{
		get 
		{			
			return instance; 
		}
	}

	/// <summary>
	/// The constructor does not register itself; the caller must call this to make an instance the
	/// main lobby.
	/// </summary>
	public static void SetInstance(LobbyManager theInstance) 
	{
		instance = theInstance;
	}

	public override void Start()
	{
		base.Start ();

		if (profiler != null)
			profiler.AddTimer("Load Lobby");
		
		if (networkManager != null)
		{
			networkManager.OnReady += OnConfigReady;
			networkManager.OnError += OnConfigError;
			networkManager.Init(pathBuilder.GetNetworkXml(false));
		}
		
		state = State.Preloading;
	}
	
	private void OnConfigReady(object sender, System.EventArgs e)
	{
		NetworkManager manager = sender as NetworkManager;
		if (manager == null) 
			return;
		
		manager.OnReady -= OnConfigReady;
		manager.OnError -= OnConfigError;
	
		// OnPreloaded polls IsReady for this same stage, so registering it here is what lets
		// Preloading advance.
		manager.RegisterStage(LoadingStage.Lobby, null);
	}
	
	private void OnConfigError(object sender, System.EventArgs e)
	{
		NetworkManager manager = sender as NetworkManager;
		if (manager == null) 
			return;
		
		manager.OnReady -= OnConfigReady;
		manager.OnError -= OnConfigError;

		// The state stays Preloading, so Update keeps polling OnPreloaded.
		if (Logger != null)
			Logger.Send("Network configuration failed to load. Lobby cannot be loaded.", ErrorLevel.error);
	}

	/// <summary>
	/// Reloads the lobby directly and skips the Preloading network stage check.
	/// </summary>
	public void ReturnToMenu()
	{
		LoadLobby();
		state = State.Loading;
	}

	private void LoadLobby()
	{
		if (networkManager != null && networkManager.Unregistered.Count > 0 && Logger != null)
		{
			for (int i = 0; i < networkManager.Unregistered.Count; i++)
			{
				string unregistered = networkManager.Unregistered[i];
				Logger.Send("ATTENTION. Prefab "+unregistered+" is unregistered. That means you cannot instantiate it. You must fix it immediately otherwise multiplayer will work wrong", ErrorLevel.error);
			}
		}

		if (formManager != null)
		{	
			formManager.SetLoadingImageVisible(true);
			formManager.ShowMessage(FormManager.GetRealMessage("load_lobby"));
		}

		// The first-session flag is always passed as false, so the loader loads the lobby GUI
		// regardless of this manager's own flag.
		loader = new LobbyLoadingManager(resourceManager, formManager, entityManager, pathBuilder, config, false, Logger);
		loader.StartLoading();

		GameObject camera = Utils3D.FindCamera();
		if (camera != null)
		{
			camera.transform.position = Utils.GetLobbyHackPosition(new Vector3(0.653f, 2.256f, 3.825f));
			camera.transform.rotation = Quaternion.Euler(7.71528f, 173.4988f, 0);
		}
		
		GameObject light = Utils3D.FindLight();
		if (light != null)
		{
			light.transform.position = Utils.GetLobbyHackPosition(new Vector3(0f, 8.119875f, -1.722129f));
			light.transform.rotation = Quaternion.Euler(58.68518f, 133.7087f, -177.264f);
		}

		if (cursorManager != null)
			cursorManager.OnEnterLobby();

		// Resetting these flags makes the Playing state run its unload and collection once for
		// each lobby load.
		unloadUnusedAssets = true;
		gcCollected = false;
		state = State.Loading;
	}
	
	private bool OnPreloaded()
	{
		// Without a network manager, preloading counts as done at once.
		if (networkManager == null)
			return true;

		return networkManager.IsReady(LoadingStage.Lobby);
	}
	
	public override void Update() 
	{
		switch (state)
		{
			case State.Idle:
			// Do nothing
			break;
			
			case State.Preloading:
			// Prepare your assets here
			if (OnPreloaded())
				LoadLobby();
			break;
			
			case State.Loading:
			case State.Authorized:
			// Loading and Authorized both wait for the loader. For example, on mobile in Loading
			// with no LoginData and localization ready, the state becomes Login and Login is
			// requested once, since the Login state does nothing.
			if (OnLoading())
			{
				if (transportManager.LoginData != null)
				{
					if (profiler != null)
						profiler.PrintTime("Load Lobby");
					
					StartLobby();
					state = State.Playing;
				}
				else
				{
					if (config.Mobile && state != State.Authorized && LocalizationManager.Instance.Ready)
					{
						state = State.Login;
						LoginManager.Instance.Login();
					}
				}
			}
			break;
			
			case State.Login:
			// Do nothing
			break;

			case State.Playing:
			// The first Playing frame starts the asset unload, later frames poll isDone, and
			// gcCollected then stops further work.
			if (!gcCollected)
			{
				if (unloadUnusedAssets)
				{
					unloadOp = Resources.UnloadUnusedAssets();
					unloadUnusedAssets = false;
				}

				if (unloadOp != null && unloadOp.isDone)
				{
					if (Logger != null)
						Logger.Send("GC.Collect()");
					
					// Collecting again after the finalizers run also frees objects that became
					// unreachable during finalization.
					System.GC.Collect();
					System.GC.WaitForPendingFinalizers();
					System.GC.Collect();
					gcCollected = true;
					if (profiler != null)
						profiler.SampleTextures();
				}
				
				if (profiler != null)
					profiler.DisplaySystemInfo();
			}
			// Do smth on playing lobby
			break;
		}
	}

	public void LoginSuccess(string loginId)
	{
		config.IsFirstEnter = true;
		StartGameManager.Instance.Login(loginId);
		// Authorized keeps the loading branch running but blocks a repeat login request while
		// LoginData is still null.
		state = State.Authorized;
	}

	public void LoginError()
	{
		// Back in Loading, the next ready frame may request login again.
		state = State.Loading;
	}

	public bool Ready()
	{
		if (state == State.Playing)
			return true;
		
		return false;
	}
	
	enum State 
	{
		Idle,
		Connecting,
		Preloading,
		Loading,
		Playing,
		Login,
		Authorized 
	};

	private void StartLobby()
	{
		if (isFirstGameSession && gameAnalytics != null)
			gameAnalytics.SendEvent("LobbyLoadedStartAuth");
		
		if (transportManager != null)
		{
			transportManager.OnConnectedLobby += onLobbyConnected;
			transportManager.StartLobby();
		}
	}
	
	void onLobbyConnected(object sender, System.EventArgs e)
	{
		// One-shot handler, so a later StartLobby call subscribes afresh.
		transportManager.OnConnectedLobby -= onLobbyConnected;

		if (networkManager != null)
		{
			LobbyRpcListener rpcl = networkManager.Lobby;
			if (rpcl != null) 
			{
				rpcl.OnLobbyInfo += OnLobbyInfoRecieved;
				rpcl.GetLobbyInfo();
			}
		}

		// The ticket is set up only when login data exists and no ticket has been replaced yet in
		// this process.
		if (!ticketChanged && networkManager != null && transportManager != null && transportManager.LoginData != null)
		{
			LobbyRpcListener rpcl = networkManager.Lobby;
			if (rpcl != null) 
			{
				rpcl.OnSetupTicketResponse += OnSetupTicket;
				rpcl.SetupTicket(transportManager.LoginData.LobbyTicket);
			}
		}

		if (isFirstGameSession)
		{
			if (gameAnalytics != null)
				gameAnalytics.SendEvent("LobbyAuthorized");
			
			// Cleared after the first connection, so later connections send no first-session
			// analytics event.
			isFirstGameSession = false;
		}
	}
	
	void OnLobbyInfoRecieved(LobbyLoginInfo pi)
	{
		if (Logger != null)
			Logger.Send("OnLobbyInfoRecieved");

		networkManager.Lobby.OnLobbyInfo -= OnLobbyInfoRecieved;

		playerData.LoginInfo = pi;

		networkManager.Lobby.SendSocialNetworkRequest(config.AffilateId, config.GameMod);
		formManager.FillProgressInfo();
		formManager.ShowLobbyForms();
		formManager.HideLoginForm();
	}

	void OnSetupTicket(string ticket)
	{
		if (networkManager != null)
		{
			networkManager.Lobby.OnSetupTicketResponse -= OnSetupTicket;
		}

		// Checked again so that only the first response replaces the ticket.
		if (transportManager != null && transportManager.LoginData != null && !ticketChanged)
		{
			transportManager.LoginData.LobbyTicket = ticket;
			ticketChanged = true;
		}
	}
	
	public override void Dispose()
	{
		if (loader != null)
		{
			loader.Dispose();
		}
	}

	bool OnLoading()
	{
		// Before LoadLobby creates a loader, Loading simply waits.
		if (loader == null)
			return false;
		
		return loader.IsReady;
	}

	protected virtual void UpdateCamera(GameObject camera)
	{}

}
