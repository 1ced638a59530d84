/*
 * Fetches any download as plain bytes through the asset-bundle loading path, with instantiate on.
 * On completion it keeps the loader's bytes, releases the loader and reports ready; a missing
 * loader, request or byte array reports an error instead.
 */
using System;
using UnityEngine;

/// <summary>
/// Use resource manager for loading any data (file, json, web request, etc).
/// </summary>
internal class RawDataResource : AssetBundleResource
{
    private byte[] bytes;
    
    public RawDataResource(string url, ResourceManager resourceManager, ILogger logger, LoadingScheduler scheduler, AppConfig cfg, Profiler profiler)
        : base(url, resourceManager, logger, scheduler, cfg, profiler, true)
    {
    }

    public override byte[] Bytes
    {
        get
        {
            // Null until a download has completed successfully.
            return bytes;
        }
    }

    protected override void OnComplete(object sender, EventArgs e)
    {
        AssetBundleLoader loader = sender as AssetBundleLoader;
        if (loader != null && loader.WWW != null && loader.WWW.bytes != null)
        {
            bytes = loader.WWW.bytes;
            ReleaseLoaderObject(loader);
            FireOnReady();
        }
        else
        {
            FireOnError();
        }
    }
}
