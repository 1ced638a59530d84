/*
 * Loads a scene's bundle and then the scene itself, by name, through a SceneAsyncLoader. When the
 * bundle arrives it either goes straight on or, with instantiate off, stops at Loaded until
 * Instantiate is called. Instantiate takes the bundle (decrypted when configured), releases the
 * bundle loader and starts the scene load. Scene completion sets Ready and scene failure sets
 * ErrorLoad.
 */
using System;
using UnityEngine;

internal class SceneAssetBundleResource : AssetBundleResource
{
    /// <summary>
    /// Scene name passed to SceneAsyncLoader; the url only locates the bundle.
    /// </summary>
    private string actualName = string.Empty;
    public SceneAssetBundleResource(string url, string actualName, ResourceManager resourceManager, ILogger logger, LoadingScheduler sheduler, AppConfig cfg, Profiler profiler, bool instantiate)
     : base(url, resourceManager, logger, sheduler, cfg, profiler, instantiate)
    {
        this.actualName = actualName;
    }

    public string Name
    {
        get
        {
            return actualName;
        }
    }

    /// <summary>
    /// A scene resource hands out no object, because the scene is added to the running game
    /// instead.
    /// </summary>
    public override object Data
    {
        get
        {
            return null;
        }
    }

    protected override void OnComplete(object sender, EventArgs e)
    {
        AssetBundleLoader loader = sender as AssetBundleLoader;
        // Kept so that Instantiate can read the downloaded bytes later.
        assetLoader = loader;

        if (instantiate)
        {
            Instantiate();
        }
        else
        {
            if (Logger != null)
                Logger.Send("Loading ~ Will instantiate " + this.Url, ErrorLevel.trace);

            SetState(ResourceState.Loaded);
        }
    }

    protected virtual void OnSceneFailure(object sender, EventArgs e)
    {
        SetState(ResourceState.ErrorLoad);

        SceneAsyncLoader loader = sender as SceneAsyncLoader;
        if (loader != null)
        {
            ReleaseLoaderObject(loader);
        }
    }

    protected virtual void OnSceneComplete(object sender, EventArgs e)
    {
        SceneAsyncLoader loader = sender as SceneAsyncLoader;
        if (loader != null)
        {
            ReleaseLoaderObject(loader);
        }
        SetState(ResourceState.Ready);
    }

    protected void ReleaseLoaderObject(SceneAsyncLoader sceneLoader)
    {
        if (sceneLoader != null)
        {
            sceneLoader.OnComplete -= OnComplete;
            sceneLoader.OnFailure -= OnFailure;
            sceneLoader.Dispose();
        }
        DestroyLoader();
    }

    public override void Instantiate()
    {
        if (cfg.DecryptStreamingAssets)
        {
            // Only the decrypted result is kept in download.
            download = Decrypt(assetLoader.WWW.bytes);     // finished decryption. Now loading scene binary.
            
            // The shared total counts the encrypted bytes. The log divides by 1024 using integer
            // division, so 1,536,000 bytes shows as 1500 KB.
            AssetBundleResource.totalBytesDownloaded += assetLoader.WWW.bytes.Length;
            if (Logger != null)
                Logger.Send("Downloaded: " + AssetBundleResource.totalBytesDownloaded / 1024 + " KB", ErrorLevel.trace);
        }
        else
        {
            download = assetLoader.WWW.assetBundle;
        }

        ReleaseLoaderObject(assetLoader);
        InstantiatePrefab();
    }

    public void InstantiatePrefab()
    {
        if (Logger != null)
            Logger.Send("Instantiate prefab " + Name,  ErrorLevel.trace);

        // The field is assigned directly while the scene loads. OnSceneComplete or OnSceneFailure
        // then sets the final state.
        state = ResourceState.Disposed;

        // A fresh loader object hosts the SceneAsyncLoader coroutine, and ReleaseLoaderObject ends
        // with DestroyLoader.
        GameObject loader = CreateLoader();

        SceneAsyncLoader sceneLoader = loader.AddComponent<SceneAsyncLoader>();
        sceneLoader.OnComplete += OnSceneComplete;
        sceneLoader.OnFailure += OnSceneFailure;
        sceneLoader.Load(Name, Logger);
    }

}
