/*
 * Runs a level on the server through preload, load and start, using the base class's state field
 * as a state machine that Update advances. Start loads the network configuration and waits for the
 * network manager's ready or error event. On ready, the handler registers the Server loading
 * stage, which Update polls through OnPreloaded. After that, Update loads the level with a
 * server-mode loader and starts the network server once loading reports completion.
 */
using System;

class ServerLevelManager : LevelManager
{
	private ServerDatabaseManager database;
    private InstanceGameManager instGameManager;

    public ServerLevelManager(IResourceManager resourceManager, EntityManager entityManager, NetworkManager networkManager, IPathBuilder pathBuilder,
        ILogger logger, AppConfig config, ServerDatabaseManager database, InstanceGameManager instManager, string levelName, CursorManager cursorManager, Profiler profiler, PlayerPersistentData playerData)
        : base(resourceManager, entityManager, null, null, networkManager, pathBuilder, logger, config, cursorManager, profiler, false, null, playerData, null, null, null)
	{
		this.database = database;
		this.levelName = levelName;
        this.instGameManager = instManager;
	}

	public override void Start()
	{
		base.Start();
		
		if ( this.networkManager != null ) {
			// Handlers are attached before Init so a ready or error raised during Init is still
			// seen.
			this.networkManager.OnReady += OnConfigReady;
			this.networkManager.OnError += OnConfigError;
			this.networkManager.Init( this.pathBuilder.GetNetworkXml( true ) );
		}

		this.state = State.Preloading;
	}

	/// <summary>
	/// Both handlers are detached, so whichever event fires first is the only one handled. The
	/// Server stage registered here is the one Update waits for in the Preloading state.
	/// </summary>
	private void OnConfigReady(object sender, EventArgs e)
	{
		var net = sender as NetworkManager;
		if ( net == null ) return;
		net.OnReady -= OnConfigReady;
		net.OnError -= OnConfigError;

		net.RegisterStage(LoadingStage.Server, null);
	}

	/// <summary>
	/// Only detaches the handlers. This path registers no Server stage.
	/// </summary>
	private void OnConfigError(object sender, EventArgs e)
	{
		var net = sender as NetworkManager;
		if ( net == null ) return;
		net.OnReady -= OnConfigReady;
		net.OnError -= OnConfigError;
	}
	
	protected override void LoadLevel(string levelName)
    {
		this.loader = new LevelLoadingManager(this.resourceManager, 
			this.formManager, 
			this.entityManager,
			this.pathBuilder,
			true,
			database,
            this.instGameManager,
            this.networkManager, null, this.Logger, null, this.config);

		// StartLoading runs before the camera is switched to server mode.
		this.loader.StartLoading(levelName, false, null);

		var cameraBehaviour = FindBehaviour(BehaviourType.Camera) as CameraBehaviour;
		if ( cameraBehaviour != null )
			cameraBehaviour.StartServer();
	}
	
	protected override void StartLevel()
	{
		if ( this.networkManager != null ) {
			var ss = this.networkManager.Server;
			if ( ss != null )
				ss.StartServer();
		}
	}
	
	/// <summary>
	/// Each transition fires once, when its check first returns true: Preloading leads to LoadLevel
	/// and Loading, and Loading leads to StartLevel and Playing. Idle and Playing do nothing.
	/// </summary>
	public override void Update()
	{
		switch (this.state)
		{
			case State.Idle:
				break;
			
			case State.Preloading:
				if (this.OnPreloaded(LoadingStage.Server))
				{
                    LoadLevel(this.levelName);
					this.state = State.Loading;
				}
				break;
			
			case State.Loading:
				if (this.OnLoading())
				{
					this.StartLevel();
					this.state = State.Playing;
				}
				break;
			
			case State.Playing:
				break;
		}
	}
}
