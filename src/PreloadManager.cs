/*
 * Tracks bundles requested ahead of use, keyed by the path PathBuilder produces: one scene, a
 * controller per person type, and named GUI items. Each Load method skips a path that is already
 * tracked, adds a PreloadDesc, takes the resource from ResourceManager, attaches its own ready and
 * error handlers and calls Load. Those handlers detach themselves, mark the entry and forward to
 * the matching public event. State queries ask ResourceManager about each tracked path,
 * Instantiate finishes bundles left in the Loaded state, and ClearPreloadQueue forgets both the
 * entries and the subscribers.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;

internal class PreloadManager
{
    private enum ResourceType
    {
        Map,
        Animation,
        Gui
    }

    /// <summary>
    /// One entry per requested path. Map entries keep the default type, Map, and isReady is set
    /// only by the internal handlers.
    /// </summary>
    private class PreloadDesc
    {
        public ResourceType type;
        public string path;

        public bool isReady;
    }

    private ResourceManager resourceManager;
    private PathBuilder pathBuilder;

    public EventHandler OnMapReady;
    public EventHandler OnMapError;

    public EventHandler OnAnimReady;
    public EventHandler OnAnimError;

    public EventHandler OnGuiReady;
    public EventHandler OnGuiError;

    /// <summary>
    /// Kept in request order with no duplicate paths, because every Load method checks FindDesc
    /// before adding.
    /// </summary>
    private List<PreloadDesc> resources = new List<PreloadDesc>();

    private ILogger logger;

    public PreloadManager(ResourceManager resourceManager, PathBuilder pathBuilder, ILogger logger)
    {
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.logger = logger;
    }

    /// <summary>
    /// Linear scan using string equality. Returns the first match, or null when the path was never
    /// requested or the queue was cleared.
    /// </summary>
    private PreloadDesc FindDesc(string path)
    {
        for (int i = 0; i < resources.Count; i++)
        {
            if (resources[i].path == path)
            {
                return resources[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Unknown paths report false. Animation and GUI entries also turn true after an error, because
    /// their error handlers set the same flag, while a failed map stays false.
    /// </summary>
    public bool IsReady(string path)
    {
        PreloadDesc desc = FindDesc(path);
        if (desc != null)
            return desc.isReady;

        return false;
    }
    /// <summary>
    /// Counts a bundle as done when it is Loaded (fetched but not yet instantiated) or Ready. An
    /// empty queue returns true.
    /// </summary>
    public bool IsLoaded()
    {
        for (int i = 0; i < resources.Count; i++)
        {
			var temp = resourceManager.GetAssetBundle(resources[i].path);
			var desc = temp as AssetBundleResource;
            if (desc.State != ResourceState.Ready && desc.State != ResourceState.Loaded)
            {
                return false;
            }
        }

        return true;
    }
    /// <summary>
    /// Stricter than IsLoaded: every tracked bundle must be Ready. A map requested without
    /// instantiation keeps this false until Instantiate has run and the scene has loaded.
    /// </summary>
    public bool IsReady()
    {
        for (int i = 0; i < resources.Count; i++)
        {
			var temp = resourceManager.GetAssetBundle(resources[i].path);
			var desc = temp as AssetBundleResource;
            if (desc.State != ResourceState.Ready)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// True for any tracked path, whether it is still loading, finished or failed, until
    /// ClearPreloadQueue runs.
    /// </summary>
    public bool IsLoading(string path)
    {
        return FindDesc(path) != null;
    }

    /// <summary>
    /// Builds a new list on each read, so callers may change it without touching the tracked
    /// entries.
    /// </summary>
    public List<string> LoadingQueue
    {
        get
        {
            List<string> result = new List<string>();
            for (int i = 0; i < resources.Count; i++)
            {
                result.Add(resources[i].path);
            }
            return result;
        }
    }

    /// <summary>
    /// Only bundles in the Loaded state are instantiated. The map is requested with instantiate set
    /// to false, so its scene is loaded here.
    /// </summary>
    public void Instantiate()
    {
        for (int i = 0; i < resources.Count; i++)
        {
			var temp = resourceManager.GetAssetBundle(resources[i].path);
			var desc = temp as AssetBundleResource;
            if (desc.State == ResourceState.Loaded)
            {
                if (logger != null)
                    logger.Send("Preloading ~ Instantiate: " + temp.Url, ErrorLevel.trace);
                desc.Instantiate();
            }
        }
    }

    /// <summary>
    /// Internal handlers stay attached to resources still in flight. When one finishes later it
    /// finds no entry and forwards only to handlers added after this call.
    /// </summary>
    public void ClearPreloadQueue()
    {
        OnMapReady = null;
        OnMapError = null;

        OnAnimReady = null;
        OnAnimError = null;

        OnGuiReady = null;
        OnGuiError = null;

        resources.Clear();
    }

    // -------------------------
    // Map preloading
    // -------------------------
    public void LoadMap(string levelName)
    {
        string pathToMap = pathBuilder.GetScenePath(levelName);

        // A repeated request for the same level is ignored, so handlers are never attached twice.
        if (FindDesc(pathToMap) == null)
        {
            if (logger != null)
                logger.Send("Preloading ~ Start preloading of " + levelName, ErrorLevel.trace);

            resources.Add(new PreloadDesc() { path = pathToMap });
			// Requested without instantiation, so the bundle stops at Loaded and the scene loads
			// only when Instantiate is called.
			var resource = resourceManager.GetSceneAssetBundle(pathToMap, levelName, false);
            // Handlers go on before Load so that an event raised during Load is not missed.
            resource.OnReady += OnMapReadyInternal;
            resource.OnError += OnMapErrorInternal;
            resource.Load();
        }
    }
    private void OnMapReadyInternal(object sender, EventArgs e)
    {
        IResource rd = sender as IResource;
        // Detaching here lets the cached resource be requested again without these handlers
        // running twice.
        rd.OnReady -= OnMapReadyInternal;
        rd.OnError -= OnMapErrorInternal;

        // The entry is found through the resource's Url, which is the path given to
        // ResourceManager.
        PreloadDesc desc = FindDesc(rd.Url);
        if (desc != null)
            desc.isReady = true;
        if (logger != null)
            logger.Send("Preloading ~ Level is preloaded successfully", ErrorLevel.trace);

        if (OnMapReady != null)
        {
            OnMapReady(sender, e);
        }
    }
    private void OnMapErrorInternal(object sender, EventArgs e)
    {
        // Unlike the other error handlers, this one leaves isReady false.
        IResource rd = sender as IResource;
        rd.OnReady -= OnMapReadyInternal;
        rd.OnError -= OnMapErrorInternal;

        if (OnMapError != null)
        {
            OnMapError(sender, e);
        }
    }
	
	// -------------------------
	// Person preloading
	// -------------------------
	public void LoadAnimation(PersonType type)
	{
		var controllerPath = pathBuilder.GetControllerPath (Utils3D.GetPersonNameByType (type));
		var personName = Utils3D.GetPersonNameByType (type);
		// An empty person name skips the request, although the controller path is still computed
		// first.
		if(!string.IsNullOrEmpty(personName) && FindDesc(controllerPath) == null)
		{
			resources.Add(new PreloadDesc() { path = controllerPath, type = ResourceType.Animation});
			var resource = resourceManager.GetAssetBundle(controllerPath, false);
			resource.OnReady += OnControllerReadyInternal;
			resource.OnError += OnControllerErrorInternal;
			// The person name rides on the resource so that OnAnimReady and OnAnimError
			// subscribers can tell which controller finished.
			resource.CustomData = personName;
			resource.Load();
		}
	}
	private void OnControllerReadyInternal(object sender, EventArgs e)
	{
		IResource rd = sender as IResource;
		rd.OnReady -= OnControllerReadyInternal;
		rd.OnError -= OnControllerErrorInternal;

		PreloadDesc desc = FindDesc(rd.Url);
		if (desc != null)
			desc.isReady = true;

		if (OnAnimReady != null) 
		{
			OnAnimReady(sender, e);
		}
	}
	private void OnControllerErrorInternal(object sender, EventArgs e)
	{
		IResource rd = sender as IResource;
		rd.OnReady -= OnControllerReadyInternal;
		rd.OnError -= OnControllerErrorInternal;

		// Marks the entry ready even though loading failed, so IsReady(path) cannot tell success
		// from failure for controllers.
		PreloadDesc desc = FindDesc(rd.Url);
		if (desc != null)
			desc.isReady = true;

		if (OnAnimError != null) 
		{
			OnAnimError(sender, e);
		}
	}

    // -------------------------
    // Gui preloading
    // -------------------------

    public void LoadGuiItem(string name)
    {
        string pathToGui = pathBuilder.GetGuiItemsPath(name); 

        if (FindDesc(pathToGui) == null)
        {
            resources.Add(new PreloadDesc() { path = pathToGui, type = ResourceType.Gui });
			// Uses the overload that instantiates on completion, unlike the map and the
			// controllers.
			var resource = resourceManager.GetAssetBundle(pathToGui);
			resource.OnReady += OnGuiItemReadyInternal;
			resource.OnError += OnGuiItemErrorInternal;
			resource.CustomData = name;
			resource.Load();
        }
    }
    private void OnGuiItemReadyInternal(object sender, EventArgs e)
    {
        IResource rd = sender as IResource;
        rd.OnReady -= OnGuiItemReadyInternal;
        rd.OnError -= OnGuiItemErrorInternal;

        PreloadDesc desc = FindDesc(rd.Url);
        if (desc != null)
            desc.isReady = true;

        if (OnGuiReady != null)
        {
            OnGuiReady(sender, e);
        }
    }
    private void OnGuiItemErrorInternal(object sender, EventArgs e)
    {
        IResource rd = sender as IResource;
        rd.OnReady -= OnGuiItemReadyInternal;
        rd.OnError -= OnGuiItemErrorInternal;

        // As with controllers, a failure marks the entry ready.
        PreloadDesc desc = FindDesc(rd.Url);
        if (desc != null)
            desc.isReady = true;

        if (OnGuiError != null)
        {
            OnGuiError(sender, e);
        }
    }
	

    /// <summary>
    /// Requests the map first, then each person's controller in list order, then the three fixed
    /// GUI bundles. Repeated person types are skipped by the duplicate check.
    /// </summary>
    public void PreloadAll(string levelName, List<PersonType> persons)
    {
        LoadMap(levelName);

        for (int i = 0; i < persons.Count; i++)
        {
            PersonType pt = persons[i];
            LoadAnimation (pt);
        }

        LoadGuiItem("Items");
        LoadGuiItem("Ranks");
        LoadGuiItem("Achievements");
    }
}
