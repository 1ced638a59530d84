/*
 * Caches one resource per url and decides when each one starts loading. The Get methods build the
 * right resource type on the first request and return the cached object afterwards. Load starts a
 * resource at once when there is no scheduler or the scheduler allows it, and otherwise queues it.
 * Every ready, error or loaded notification from a running resource calls TryToLoadNextAsset,
 * which starts one queued resource. Unload disposes and drops a cached entry, and AddToUnload with
 * UnloadFromQueue does the same in a batch.
 */
using System.Collections.Generic;

internal class ResourceManager : IResourceManager
{
    private LoadingScheduler scheduler;
    private Profiler profiler;

    private AppConfig cfg;
    public ResourceManager(ILogger logger, LoadingScheduler scheduler, AppConfig cfg, Profiler profiler)
        : base(logger)
    {
        this.scheduler = scheduler;
        this.cfg = cfg;
        this.profiler = profiler;
    }

    /// <summary>
    /// The instantiate flag only matters when the resource is first created. After
    /// GetAssetBundle(p, false), a later GetAssetBundle(p) returns that same object, still set not
    /// to instantiate.
    /// </summary>
    public override IResource GetAssetBundle(string url, bool instantiate)
    {
        IBaseResource resource = null;
        // The cache is shared by all Get methods, so a url first requested as one kind returns
        // that same object from any other Get method.
        if (!cache.TryGetValue(url, out resource))
        {
            resource = new AssetBundleResource(url, this, Logger, scheduler, cfg, profiler, instantiate);
            cache.Add(url, resource);
        }
        return resource;
    }

	public override IResource GetAssetBundle(string url)
    {
        return GetAssetBundle(url, true);
    }

    public override IResource GetSceneAssetBundle(string url, string sceneName, bool instantiate)
    {
        IBaseResource resource = null;
        if (!cache.TryGetValue(url, out resource))
        {
            resource = new SceneAssetBundleResource(url, sceneName, this, Logger, scheduler, cfg, profiler, instantiate);
            cache.Add(url, resource);
        }
        return resource;
    }

    public override IResource GetSceneAssetBundle(string url, string sceneName)
    {
        return GetSceneAssetBundle(url, sceneName, true);
    }

    /// <summary>
    /// Built without scheduler, config or profiler, unlike the asset-bundle kinds.
    /// </summary>
    public override IResource GetXML(string url)
    {
        IBaseResource resource = null;
        if (!cache.TryGetValue(url, out resource))
        {
            resource = new XmlResource(url, this, Logger);
            cache.Add(url, resource);
        }
        return resource;
    }

    public override IResource GetStreamXml(string url)
    {
        IBaseResource resource = null;
        if (!cache.TryGetValue(url, out resource))
        {
			resource = new XmlStreamResource(url, this, Logger, scheduler, cfg, profiler);
            cache.Add(url, resource);
        }
        return resource;
    }
    public override IResource GetPrefab(string url)
    {
        IBaseResource resource = null;
        if (!cache.TryGetValue(url, out resource))
        {
            resource = new PrefabResource(url, this, Logger);
            cache.Add(url, resource);
        }
        return resource;
    }

    /// <summary>
    /// A null resource is logged and ignored. A resource that starts now passes through WaitLoading
    /// and then Loading.
    /// </summary>
    public void Load(IBaseResource resource)
    {
        if (resource == null)
        {
            if (Logger != null)
                Logger.Send("Resource ~ resource is null", ErrorLevel.error);

            return;
        }
        
        if ( scheduler == null || scheduler.CanLoad) 
        {
			resource.SetState(ResourceState.WaitLoading);
			runLoadTask(resource);      
        } 
        else 
        {
            scheduler.Enqueue(resource);
        }
    }

    /// <summary>
    /// Handlers are attached before StartLoadingObject, so a completion raised during the start
    /// still frees a slot.
    /// </summary>
    private void runLoadTask(IBaseResource resource)
    {
        if (resource == null)
            return;

        resource.SetState(ResourceState.Loading);

        resource.OnReady += this.OnReady;
        resource.OnError += this.OnError;
        resource.OnLoaded += this.OnLoaded;

        resource.StartLoadingObject();
    }

    private void OnReady(object sender, System.EventArgs e)
    {
        // Ready and error detach all three handlers so that a finished resource is counted once.
        IBaseResource rd = sender as IBaseResource;
        if (rd == null) return;

        rd.OnReady -= this.OnReady;
        rd.OnError -= this.OnError;
        rd.OnLoaded -= this.OnLoaded;

        TryToLoadNextAsset();
    }

    private void OnError(object sender, System.EventArgs e)
    {
        IBaseResource rd = sender as IBaseResource;
        if (rd == null) return;

        rd.OnReady -= this.OnReady;
        rd.OnError -= this.OnError;
        rd.OnLoaded -= this.OnLoaded;

        TryToLoadNextAsset();
    }

    private void OnLoaded(object sender, System.EventArgs e)
    {
        IBaseResource rd = sender as IBaseResource;
        if (rd == null) return;

        // Only the loaded handler is removed here. Ready and error stay attached, so a resource
        // that later reaches Ready calls TryToLoadNextAsset again.
        rd.OnLoaded -= this.OnLoaded;

        TryToLoadNextAsset();
    }

    /// <summary>
    /// Starts at most one queued resource per call, and does nothing when there is no scheduler.
    /// </summary>
    private void TryToLoadNextAsset()
    {
        if (scheduler != null && scheduler.CanLoad)
        {
            IBaseResource assetBundle = scheduler.Dequeue();

            if (assetBundle != null)
            {
				assetBundle.SetState(ResourceState.WaitLoading);
                runLoadTask(assetBundle);
            }
        }
    }

    /// <summary>
    /// Null entries are skipped. The cache is emptied afterwards, so later Get calls create fresh
    /// resources.
    /// </summary>
    public override void Dispose()
    {
        foreach (IBaseResource resource in cache.Values)
        {
            if (resource == null)
                continue;
            resource.Dispose();
        }
        cache.Clear();
    }

    public override void Unload(string name)
    {
        IBaseResource resource = null;
        if (cache.TryGetValue(name, out resource))
        {
            if (Logger != null)
                Logger.Send("Unload resource: " + name, ErrorLevel.trace);

            resource.Dispose();
        }
        // Removing a name that is not in the cache has no effect, so this line runs either way.
        cache.Remove(name);
    }

    /// <summary>
    /// Names waiting for UnloadFromQueue, held without duplicates.
    /// </summary>
    private List<string> toUnload = new List<string>();
    private Dictionary<string, IBaseResource> cache = new Dictionary<string, IBaseResource>();


    public override void AddToUnload(string name)
    {
        if (!toUnload.Contains(name))
        {
            toUnload.Add(name);
        }

    }

    public override void UnloadFromQueue()
    {
        // Names that are no longer cached are skipped, and the list is cleared whether or not each
        // one was found.
        for (int i = 0; i < toUnload.Count; i++)
        {
            IBaseResource tmp = null;
            if (cache.TryGetValue(toUnload[i], out tmp))
            {
                Unload(toUnload[i]);
            }
        }

        toUnload.Clear();
    }
}
