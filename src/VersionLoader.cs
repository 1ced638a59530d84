/*
 * Downloads the version bundle from PathBuilder's URL when the component starts, loads its main
 * text asset into VersionBase, and raises OnReady or OnError. Init has to run before Start,
 * because the coroutine reads the path builder right away.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Loads version information.
/// </summary>
class VersionLoader : MonoBehaviour
{
    public event EventHandler OnReady;
    public event EventHandler OnError;

    PathBuilder pathBuilder;
    ILogger logger;

    public void Init(PathBuilder pathBuilder, ILogger logger)
    {
        this.pathBuilder = pathBuilder;
        this.logger = logger;
    }


    /// <summary>
    /// Unity calls Start once, before the component's first update, and that is what begins the
    /// download.
    /// </summary>
    void Start()
    {
        StartCoroutine(LoadVersions());
    }

    IEnumerator LoadVersions()
    {
        string versions_url = pathBuilder.GetVersionUrl();

        WWW download = new WWW(versions_url);

        // Yielding the WWW resumes the coroutine once the request has finished.
        yield return download;

        // A transport error or a failed import raises OnError; a missing bundle or text asset still raises
        // OnReady with the table left as it was.
        if (!string.IsNullOrEmpty(download.error))
        {
            if (OnError != null) 
            {
                OnError(this, System.EventArgs.Empty);
            }
        }
        else
        {
            bool imported = true;
            AssetBundle ab = download.assetBundle;
            if (ab != null)
            {
                TextAsset textAsset = ab.mainAsset as TextAsset;
                if (textAsset != null)
                {
                    try
                    {
                        VersionBase.ImportFromText(textAsset.text);
                    }
                    catch (Exception e)
                    {
                        // Reached on parse failures from ImportFromText, such as a line without
                        // '=' or a repeated key. The table then holds only the lines read before
                        // the failure.
                        imported = false;
                        if (logger != null)
                            logger.Send("versions - " + e.Message);
                    }
                    if (imported && logger != null)
                        logger.Send("versions - ok");
                }
            }            
            if (!imported)
            {
                if (OnError != null)
                {
                    OnError(this, System.EventArgs.Empty);
                }
            }
            else if (OnReady != null)
            {
                OnReady(this, System.EventArgs.Empty);
            }
        }
        // Released after the events have been raised, on both paths.
        download.Dispose();
    }
}
