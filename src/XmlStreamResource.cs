/*
 * A streamed asset-bundle resource that treats the download as XML text. On completion it parses
 * the text, releases the loader and sets Ready or ErrorLoad before raising the matching event; Xml
 * exposes the parsed document.
 */
using System;
using UnityEngine;
using System.Xml;

internal class XmlStreamResource : AssetBundleResource
{
    private XmlDocument xml;

    public XmlStreamResource(string url, ResourceManager resourceManager, ILogger logger, LoadingScheduler scheduler, AppConfig cfg, Profiler profiler)
        : base(url, resourceManager, logger, scheduler, cfg, profiler, true)
    {
    }

    public override XmlDocument Xml
    {
        get
        {
            return xml;
        }
    }

    protected override void OnComplete(object sender, EventArgs e)
    {
        AssetBundleLoader loader = sender as AssetBundleLoader;
        // Empty text counts as failure; so does a parse exception from LoadXml.
        if (loader != null && loader.WWW != null && !string.IsNullOrEmpty(loader.WWW.text))
        {
            // Assigned before parsing, so after a parse error Xml returns an empty or partial
            // document rather than null.
            xml = new XmlDocument();
            // A null resolver keeps the parser from fetching external entities or DTDs.
            xml.XmlResolver = null;
            try
            {
                xml.LoadXml(loader.WWW.text);
            }
            catch (XmlException)
            {
                // Each path releases the loader and sets the state before raising the event, so
                // the state is final when subscribers are notified.
                ReleaseLoaderObject(loader);
                SetState(ResourceState.ErrorLoad);
                base.FireOnError();
                return;
            }
            ReleaseLoaderObject(loader);
            SetState(ResourceState.Ready);
            base.FireOnReady();
        }
        else
        {
            ReleaseLoaderObject(loader);
            SetState(ResourceState.ErrorLoad);
            base.FireOnError();
        }
    }
}
