/*
 * Drives the loading of a game location as a per-frame state machine. LoadLocation resets
 * per-location data and sets the state to TutorialInit. Update then moves through optional
 * tutorial loading, preloading, instantiation, level loading, connecting and playing. Lobby events
 * give OnEnterGameReceived the address and ticket and make it ask the form manager to load the
 * location; Loading cannot move on until a ticket is stored. Camera and occlusion behaviours are
 * created when preloading ends, run only while Playing, and are cleared by Dispose. On reaching
 * Playing, unused assets are unloaded and a garbage collection runs once per loaded location.
 */
using Jboy;
using System;
using System.Collections.Generic;
using UnityEngine;


class LevelManager : IGameManager
{
    /// <summary>
    /// Update moves forward through these values, apart from TryReenterGame, which jumps straight
    /// to Connect, and Dispose, which sets Idle again.
    /// </summary>
    protected enum State
    {
        Idle,
        TutorialInit,
        TutorialLoading,
        Preloading,
        Loading,
        Instantiate,
        Connect,
        Playing
    }

    protected IResourceManager resourceManager;
    protected EntityManager entityManager;
    protected LevelLoadingManager loader;
    protected IPathBuilder pathBuilder;
    protected FormManager formManager;
    protected ClientTransportManager transportManager;
    protected AppConfig config;
    protected NetworkManager networkManager;

    private CursorManager cursorManager;
    private PlayerPersistentData playerData;
    private LocalizationManager localizationManager;
    private PreloadManager preloadManager;
    private TutorialManager tutorialManager;

	/// <summary>
	/// Filled when the Preloading step finishes, searched by type through FindBehaviour, and
	/// late-updated only while the state is Playing.
	/// </summary>
	protected List<IBehaviour> behaviours = new List<IBehaviour>();

    /// <summary>
    /// ip, port and ticket are stored only by a successful OnEnterGameReceived; a non-empty ticket
    /// is what lets the Loading state move on.
    /// </summary>
    private string ip = string.Empty;
    private int port;
    private string ticket = string.Empty;
	protected string levelName = string.Empty;
    /// <summary>
    /// Reference time for the five-second "waiting" log in the Connect state; it is reset each time
    /// that log is written.
    /// </summary>
    private float updatePersonTime;
    /// <summary>
    /// Starts true and is set false on the first Playing frame, and nothing here sets it back, so
    /// the first-time analytics event goes out once per LevelManager.
    /// </summary>
    private bool isFirstGamePerSession = true;
    /// <summary>
    /// Set by LoadLocation; the first Playing frame starts the asset unload once and clears this
    /// flag.
    /// </summary>
    private bool unloadUnusedAssets;
    /// <summary>
    /// Cleared for each location, registered with the network manager for the Location stage, and
    /// then passed to the loader.
    /// </summary>
    private List<string> assetsToUnload = new List<string>();
    private AsyncOperation unloadOp;
    /// <summary>
    /// False until the unload has finished and the collection has run; while false, the Playing
    /// state keeps polling and showing system info.
    /// </summary>
    private bool gcCollected;
    private Profiler profiler;
    private GameAnalytics gameAnalytics;
    private bool isFirstGameSession;
    /// <summary>
    /// While true, the cursor's level-entry call is skipped at the end of Preloading; it is cleared
    /// once the game connects.
    /// </summary>
    private bool activateTutorialCursor;
    private bool createCamera;

	protected State state = State.Idle;

	public LevelManager(IResourceManager resourceManager, EntityManager entityManager,
        FormManager formManager, ClientTransportManager transportManager, NetworkManager networkManager, IPathBuilder pathBuilder, 
        ILogger logger, AppConfig config, CursorManager cursorManager, Profiler profiler, bool createCamera,
        GameAnalytics gameAnalytics, PlayerPersistentData playerData, LocalizationManager localizationManager,
        PreloadManager preloadManager, TutorialManager tutorialManager)
        : base(logger)
    {
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.entityManager = entityManager;
        this.formManager = formManager;
        this.transportManager = transportManager;
        this.config = config;
        this.networkManager = networkManager;
        this.cursorManager = cursorManager;
        this.profiler = profiler;
        this.gameAnalytics = gameAnalytics;
        this.playerData = playerData;
        this.localizationManager = localizationManager;
        this.preloadManager = preloadManager;
        this.tutorialManager = tutorialManager;
        this.createCamera = createCamera;

        // The handler unsubscribes itself the first time it runs; Dispose also removes it.
        if (transportManager != null)
        {
            transportManager.OnConnectedSil += transportManagerOnConnectedToSil;
        }
    }

	/// <summary>
	/// Linear search that returns the first behaviour of the given type, or null. Callers cast the
	/// result with "as", so a mismatched type also gives null.
	/// </summary>
	protected IBehaviour FindBehaviour(BehaviourType type)
	{
		for (int i = 0; i < behaviours.Count; i++)
		{
			if (behaviours[i].Type == type)
				return behaviours[i];
		}

		return null;
	}

    /// <summary>
    /// Detaching first means repeated Start calls leave a single subscription, because removing a
    /// handler that was never added does nothing for C# events.
    /// </summary>
    private void AttachTransport()
    {
        DetachTransport();

        if (networkManager != null)
        {
            var client = networkManager.Client;

            if (client != null)
            {
                client.OnAnimateMapObj += OnAnimateMapObjReceived;
                client.OnPlaySound += OnPlaySoundReceived;
            }

            var lobby = networkManager.Lobby;

            if (lobby != null)
            {
                lobby.OnEnterGame += OnEnterGameReceived;
            }
        }
    }

    private void DetachTransport()
    {
        if (networkManager != null)
        {
            var client = networkManager.Client;

            if (client != null)
            {
                client.OnAnimateMapObj -= OnAnimateMapObjReceived;
                client.OnPlaySound -= OnPlaySoundReceived;
            }

            var lobby = networkManager.Lobby;

            if (lobby != null)
            {
                lobby.OnEnterGame -= OnEnterGameReceived;
            }
        }
    }

    /// <summary>
    /// An error code of 0 means success. It stores the address and ticket and asks the form manager
    /// to load the named location. Any other code is only logged. Analytics are sent in both cases,
    /// with the code shown as its Errors name.
    /// </summary>
    protected virtual void OnEnterGameReceived(int errorCode, string ip, int port, string ticket, string levelName)
    {
        if (errorCode != 0)
        {
            if (Logger != null)
            {
                Logger.Send("EnterGameReceived instance start error", "Error code = " + (Errors)errorCode +
                    "; ip = " + ip + "; port = " + port + "; levelName = " + levelName, ErrorLevel.error);
            }
        }
        else
        {
            if (Logger != null)
            {
                Logger.Send("Enter game: ip = " + ip + ", port = " + port);
            }

            this.ip = ip;
            this.port = port;
            this.ticket = ticket;

            if (formManager != null)
            {
                formManager.LoadLocation(levelName);
            }
        }

        if (gameAnalytics != null)
        {
            var eventParams = new Dictionary<string, string>();
            eventParams.Add("ErrorCode", ((Errors)errorCode).ToString());
            eventParams.Add("ip", ip);
            eventParams.Add("port", port.ToString());
            eventParams.Add("levelName", levelName);

            gameAnalytics.SendEvent("EnterGameReceived", eventParams);
        }
    }

    /// <summary>
    /// Repeats the steps that end the Loading state (show forms, start the instance, restart the
    /// wait timer) and goes straight to Connect without loading anything.
    /// </summary>
    public void TryReenterGame()
    {
        if (formManager != null)
        {
            formManager.ShowLocationForms();
        }

        StartLevel();

        updatePersonTime = Time.time;
        state = State.Connect;
    }

	/// <summary>
	/// Subscribes to the connected event before starting the instance so the connection is reported
	/// to analytics. The handler removes itself after it first runs.
	/// </summary>
	protected virtual void StartLevel()
    {
        if (transportManager != null)
        {
            if (gameAnalytics != null)
            {
                gameAnalytics.SendEvent("StartConnectToSil");
            }
            transportManager.OnConnectedSil += transportManagerOnConnectedToSil;

            transportManager.StartInstance();
        }
    }

    /// <summary>
    /// Runs once per subscription: it unsubscribes itself and then reports the connection.
    /// </summary>
    private void transportManagerOnConnectedToSil(object sender, EventArgs e)
    {
        transportManager.OnConnectedSil -= transportManagerOnConnectedToSil;

        if (gameAnalytics != null)
        {
            gameAnalytics.SendEvent("ConnectedToSil");
        }
    }
    

	/// <summary>
	/// Only hooks up network events; loading starts later, through LoadLocation.
	/// </summary>
	public override void Start()
    {
        AttachTransport();
	}

	/// <summary>
	/// The Location stage is unregistered before it is registered so it is not registered twice. It
	/// is then registered with the freshly cleared asset list. The flags arm the one-time unload
	/// and collection for the new location, and TutorialInit hands control to Update.
	/// </summary>
	public void LoadLocation(string name)
	{
		levelName = name;
        assetsToUnload.Clear();

        if (networkManager != null)
        {
            networkManager.UnregisterStage(LoadingStage.Location);
            networkManager.RegisterStage(LoadingStage.Location, assetsToUnload);
        }

        unloadUnusedAssets = true;
        gcCollected = false;

        state = State.TutorialInit;
	}

	public override void Update()
	{
		switch (state)
		{
			case State.Idle:
				break;

            // Decided once per location: when a tutorial is needed, a TutorialLoading step is
            // added before Preloading.
            case State.TutorialInit:
                if (tutorialManager != null && tutorialManager.NeedShowTutorial())
                {
                    if (formManager != null)
                    {
                        formManager.StartLoadingGuiTutorial();
                    }

                    activateTutorialCursor = true;
                    state = State.TutorialLoading;
                }
                else state = State.Preloading;

                break;

            // Polled every frame until both the network Location stage and the tutorial manager
            // report ready.
            case State.TutorialLoading:
                if (OnTutorialReady(LoadingStage.Location))
                {
                    if (gameAnalytics != null)
                    {
                        gameAnalytics.SendEvent("FirstMapTutorialLoad");
                    }

                    state = State.Preloading;
                }

                break;

			// The occlusion behaviour is always added; the camera behaviour is added only when
			// createCamera was passed in. The occlusion behaviour gets no hero until Connect.
			case State.Preloading:
				if (OnPreloaded(LoadingStage.Location))
				{
                    if (createCamera)
                    {
                        behaviours.Add(new CameraBehaviour(entityManager, Logger, config));
                    }
                    behaviours.Add(new OcclusionBehaviour(Logger));

                    if (config.Settings.IsFirstGameSession)
                    {
                        if (gameAnalytics != null)
                        {
                            gameAnalytics.SendEvent("FirstMapStartedToLoad");
                        }
                        isFirstGameSession = true;
                    }
                    if (preloadManager != null)
                    {
                        preloadManager.Instantiate();
                    }
                    // When a tutorial is being loaded, the normal cursor level entry is skipped.
                    if (!activateTutorialCursor && cursorManager != null)
                    {
                        cursorManager.OnEnterLevel();
                    }
                    state = State.Instantiate;
				}
				break;

            // LoadLevel runs only once per location, when preloaded objects are ready. The loader
            // it creates is polled in the next state.
            case State.Instantiate:
                if (OnInstantiated())
                {
                    LoadLevel(levelName);
                    state = State.Loading;
                }

                break;

			// Stays here until the loader is ready and a ticket is known. Whichever of the two
			// comes last lets the state machine move on to Connect.
			case State.Loading:
				if (OnLoading())
				{
                    if (preloadManager != null)
                    {
                        preloadManager.ClearPreloadQueue();
                    }

					if (!string.IsNullOrEmpty(ticket))
					{
						if (formManager != null)
                        {
                            formManager.ShowLocationForms();
                        }						

						StartLevel();

                        updatePersonTime = Time.time;
                        state = State.Connect;

                        activateTutorialCursor = false;
					}
				}
				break;

			// Waits until the hero's person data has arrived. Only then does the occlusion
			// behaviour get the hero and the loading image get hidden.
			case State.Connect:
				if (entityManager != null && entityManager.Hero != null && entityManager.Hero.RpgData != null)
				{
					if (entityManager.Hero.RpgData.IsPersonDataReceived)
					{
                        OcclusionBehaviour behaviour = FindBehaviour(BehaviourType.Occlusion) as OcclusionBehaviour;
                        if (behaviour != null)
						{
							behaviour.SetPlayer(entityManager.Hero);
						}
						
						if (formManager != null)
                        {
							formManager.SetLoadingImageVisible(false);
                            formManager.ShowMessage(string.Empty);
                        }
                        state = State.Playing;

                        if (gameAnalytics != null)
                        {
                            var eventParams = new Dictionary<string, string>();
                            eventParams.Add("GameType", formManager.GameType.ToString());
                            eventParams.Add("PersonType", networkManager.Lobby.SelectedPerson.ToString());
                            eventParams.Add("Map", levelName);

                            gameAnalytics.SendEvent("LevelLoadStartPlaying", eventParams);
                        }
					}
                    else if (Time.time - updatePersonTime > 5.0f)
                    {
                        if (Logger != null)
                        {
                            Logger.Send("Waiting for UpdatePersonData too long...");
                        }
                        updatePersonTime = Time.time;
                    }
				}
				break;

			case State.Playing:
                if (isFirstGamePerSession)
                {
                    if (gameAnalytics != null)
                    {
                        var eventParams = new Dictionary<string, string>();
                        eventParams.Add("GameType", formManager.GameType.ToString());
                        eventParams.Add("PersonType", networkManager.Lobby.SelectedPerson.ToString());
                        eventParams.Add("Map", levelName);
                        eventParams.Add("isFirstGame", isFirstGameSession.ToString());

                        gameAnalytics.SendEvent("LevelEnteredFirstTimePerSession", eventParams);
                    }

                    isFirstGamePerSession = false;
                }

                // The unload is started on the first Playing frame and polled on later frames.
                // Once it is done, the collection runs and gcCollected stops further polling.
                if (!gcCollected)
                {
                    if (unloadUnusedAssets)
                    {
                        unloadOp = Resources.UnloadUnusedAssets();
                        
                        unloadUnusedAssets = false;
                    }

                    //check status
                    if (unloadOp != null && unloadOp.isDone)
                    {
                        //free up old memory                        
                        if (Logger != null)
                        {
                            Logger.Send("GC.Collect()");
                        }

                        // The second collection reclaims objects whose finalizers ran during
                        // WaitForPendingFinalizers.
                        System.GC.Collect();
                        System.GC.WaitForPendingFinalizers();
                        System.GC.Collect();

                        gcCollected = true;

                        if (profiler != null)
                        {
                            profiler.SampleTextures();
                        }
                    }

                    if (profiler != null)
                    {
                        profiler.DisplaySystemInfo();
                    }
                }

            	break;
		}
	}
	/// <summary>
	/// Each unregistered prefab is logged as an error. If any exist, no new loader is created and a
	/// localized error message is shown instead.
	/// </summary>
	protected virtual void LoadLevel(string name)
	{
        if (networkManager.Unregistered.Count > 0 && Logger != null)
        {
            for (int i = 0; i < networkManager.Unregistered.Count; i++)
            {
                var prefabName = networkManager.Unregistered[i];
                Logger.Send("ATTENTION. Prefab " + prefabName + " is unregistered. That means you cannot instantiate it. You must fix it immediately otherwise multiplayer will work wrong", ErrorLevel.error);
            }
        }

        if (networkManager.Unregistered.Count == 0)
        {
            var behaviour = FindBehaviour(BehaviourType.Occlusion);
            var occlusion = behaviour as OcclusionBehaviour;
            // The loader gets the occlusion behaviour created in Preloading and the asset list
            // registered in LoadLocation.
            loader = new LevelLoadingManager(resourceManager, formManager, entityManager, pathBuilder, false, null, null, networkManager, preloadManager, Logger, occlusion, config);
            loader.StartLoading(name, true, assetsToUnload);
            
            behaviour = FindBehaviour(BehaviourType.Camera);
            var cameraBehaviour = behaviour as CameraBehaviour;
            if (cameraBehaviour != null)
            {
                cameraBehaviour.StartClient();
            }

            GameObject lightObject = Utils3D.FindLight();

            if (lightObject != null)
            {
                lightObject.transform.position = new Vector3(-20.67348f, 2.571265f, -22.76412f);
                lightObject.transform.rotation = Quaternion.Euler(50, -30, 0);
            }
        }
        else if (formManager != null && localizationManager != null)
        {
            formManager.ShowMessage(localizationManager.Translate("error_failed_to_load_resource"));
        }
	}

    /// <summary>
    /// Behaviours get their late update only once the level is fully connected and playing.
    /// </summary>
    public override void LateUpdate()
	{
        if (state == State.Playing)
        {
            OnLateUpdate();
        }
    }

    /// <summary>
    /// Clearing the ticket means a later Loading state waits for a new enter-game message. Clearing
    /// the behaviours also clears the ones added in Preloading.
    /// </summary>
    public override void Dispose()
    {
        if (loader != null)
        {
            loader.Dispose();
        }

        ticket = string.Empty;
        levelName = string.Empty;
        behaviours.Clear();
        state = State.Idle;
        if (transportManager != null)
        {
            transportManager.OnConnectedSil -= transportManagerOnConnectedToSil;
        }
	}

	/// <summary>
	/// Reports not ready until LoadLevel has created a loader.
	/// </summary>
	protected bool OnLoading()
	{
		if (loader == null)
        {
            return false;
        }

		return loader.IsReady;
    }

    /// <summary>
    /// With no network manager, this counts as ready. Otherwise the stage must be ready and the
    /// preload manager loaded; a missing preload manager counts as loaded.
    /// </summary>
    protected bool OnPreloaded(LoadingStage stage)
    {
        if (networkManager == null)
        {
            return true;
        }

        if (networkManager.IsReady(stage))
        {
            return preloadManager != null ? preloadManager.IsLoaded() : true;
        }

        return false;
    }

    /// <summary>
    /// A missing preload manager counts as ready.
    /// </summary>
    protected bool OnInstantiated()
    {
        return preloadManager != null ? preloadManager.IsReady() : true;
    }

    /// <summary>
    /// Same rule as OnPreloaded, but checks the tutorial manager instead of the preload manager.
    /// </summary>
    protected bool OnTutorialReady(LoadingStage stage)
    {
        if (networkManager == null)
        {
            return true;
        }

        if (networkManager.IsReady(stage))
        {
            return tutorialManager != null ? tutorialManager.IsReady() : true;
        }

        return false;
    }

    private void OnLateUpdate()
	{
        for (int i = 0; i < behaviours.Count; i++)
        {
            IBehaviour behaviour = behaviours[i];

            if (behaviour != null)
            {
                behaviour.LateUpdate();
            }
        }
    }

	/// <summary>
	/// Network animation and sound events are forwarded to the current loader and dropped before
	/// one exists.
	/// </summary>
	private void OnAnimateMapObjReceived(string name, string condition, float time)
    {
		if (loader != null) loader.AnimateMapObj(name, condition, time);
	}

    /// <summary>
    /// Has no effect until a level loader has been created.
    /// </summary>
    public void SetAmbientVolume(float soundVolume)
    {
        if (loader != null)
        {
            loader.SetAmbientVolume(soundVolume);
        }
    }

    private void OnPlaySoundReceived(string name)
    {
        if (loader != null)
        {
            loader.PlaySound(name);
        }
    }
}
