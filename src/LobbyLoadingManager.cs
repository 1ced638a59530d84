/*
 * Loads the lobby scene asset bundle and the lobby GUI forms, then reports readiness by polling.
 * StartLoading fixes the level name, records the scene path for later unloading and starts the
 * bundle load. It also loads the GUI: the start GUI on a first session, otherwise persistent items
 * plus the lobby GUI. OnLobbyReady looks up the scene root by level name and, if it is absent,
 * instantiates the prefab and waits for the event again. IsReady becomes true only after that root
 * exists and, when there is a form manager, its GUI and lobby items are ready.
 */
using UnityEngine; 
using System.Collections.Generic; 
using System; 

internal class LobbyLoadingManager
{
	private const string guiLobby = "GuiLobby";
	private const string guiStart = "GuiStart";

	private IResourceManager resourceManager = null;
	private IPathBuilder pathBuilder = null;
	private FormManager formManager = null;
	private EntityManager entityManager = null;
	private AppConfig config = null;
	private ILogger logger = null;

	private string levelName = string.Empty;
	private GameObject lobby = null;
	private List<string> resources = new List<string>();
	private bool isFirstGameSession = false;

	public LobbyLoadingManager(IResourceManager resourceManager, FormManager formManager, EntityManager entityManager, IPathBuilder pathBuilder,  
	                           AppConfig config, bool isFirstGameSession, ILogger logger)
	{
		this.resourceManager = resourceManager;
		this.pathBuilder = pathBuilder;
		this.formManager = formManager;
		this.entityManager = entityManager;
		this.config = config;
		this.isFirstGameSession = isFirstGameSession;
		this.logger = logger;
	}

	public string LevelName
	{
		get { return levelName; }
	}

	/// <summary>
	/// The same choice is used in StartLoading and CheckReady, so readiness is checked against the
	/// GUI scene that was actually loaded.
	/// </summary>
	private string GuiName
	{
		get { return (isFirstGameSession) ? guiStart : guiLobby; }
	}

	public bool IsReady
	{
		get { return CheckReady(); }
	}

	public void StartLoading()
	{
		// Must be set before the path is built, because OnLobbyReady later looks up the scene root
		// by this same name.
		levelName = "lobby";
		string levelPath = pathBuilder.GetScenePath(this.LevelName);
		// Recorded so Dispose can unload it; each StartLoading call appends another entry.
		resources.Add(levelPath);

		var resource = resourceManager.GetSceneAssetBundle(levelPath, levelName);
		// Handlers are attached before Load, so they are in place whenever the resource raises its
		// events.
		resource.OnReady += OnLobbyReady;
		resource.OnError += OnLobbyError;
		resource.Load();

		if (formManager != null)
		{
			formManager.ClearSprites();
			formManager.LoadLobbyItems();
			
			if (!isFirstGameSession)
			{
				if (logger != null)
					logger.Send("Load Lobby GUI");
				
				formManager.LoadPersistentItems();
				formManager.LoadScene(GuiName, GuiSceneType.Lobby);
			}
			else
			{
				if (logger != null)
					logger.Send("Load Start GUI");
				
				formManager.LoadScene(GuiName, GuiSceneType.Start);
			}
		}
	}

	private bool CheckReady()
	{
		// Without a form manager, the found scene root alone counts as ready.
		if (lobby != null)
		{
			if (formManager == null)
				return true;
			
			if (formManager.IsReady(GuiName) && 
			    formManager.AreLobbyItemsReady())
				return true;
		}

		return false;
	}

	public void Dispose()
	{
		if (formManager != null)
			formManager.UnloadAll();
		
		if (lobby != null)
		{
			GameObject.Destroy(lobby);
			lobby = null;
		}
		
		if (resourceManager != null)
		{
			for (int i = 0; i < resources.Count; i++)
				resourceManager.Unload(resources[i]);
		}
		
		resources.Clear();
	}

	private void OnLobbyReady(object sender, EventArgs e)
	{
		SceneAssetBundleResource resource = sender as SceneAssetBundleResource;
		// Handlers are detached first so a later event cannot run this twice; they are reattached
		// only on the instantiate path below.
		resource.OnReady -= OnLobbyReady;
		resource.OnError -= OnLobbyError;

		lobby = GameObject.Find(LevelName);
		if (lobby != null)
		{
			lobby.transform.position = Utils.GetLobbyHackPosition(Vector3.zero);
		}
		else
		{
			// No object is named after the level yet, so the prefab is instantiated; when OnReady
			// fires again, Find is retried.
			resource.OnReady += OnLobbyReady;
			resource.OnError += OnLobbyError;
			resource.InstantiatePrefab();
		}
	}

	private void OnLobbyError(object sender, EventArgs e)
	{
		IResource resource = sender as IResource;
		// Only logs; lobby stays null, so IsReady never becomes true for this load.
		resource.OnReady -= OnLobbyReady;
		resource.OnError -= OnLobbyError;

		if (logger != null)
			logger.Send("Lobby scene failed to load: " + LevelName);
	}
}
