/// <summary>
/// Base of the resource managers: hands out one resource object per url and unloads them.
/// </summary>
internal abstract class IResourceManager : IGameManager
{
    public IResourceManager(ILogger logger)
        : base(logger)
    {
    }

    public abstract IResource GetAssetBundle(string url, bool instantiate);
    public abstract IResource GetAssetBundle(string url);
    public abstract IResource GetSceneAssetBundle(string url, string sceneName, bool instantiate);
    public abstract IResource GetSceneAssetBundle(string url, string sceneName);
    public abstract IResource GetXML(string url);
    public abstract IResource GetStreamXml(string url);
    public abstract IResource GetPrefab(string url);

    /// <summary>
    /// Disposes the resource of this url and forgets it.
    /// </summary>
    public abstract void Unload(string name);

    /// <summary>
    /// Queues a url for the next UnloadFromQueue.
    /// </summary>
    public abstract void AddToUnload(string name);
    public abstract void UnloadFromQueue();
}
