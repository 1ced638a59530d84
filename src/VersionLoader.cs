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


    void Start()
    {
        StartCoroutine(LoadVersions());
    }

    IEnumerator LoadVersions()
    {
        string versions_url = pathBuilder.GetVersionUrl();

        WWW download = new WWW(versions_url);

        yield return download;

        // Only a transport error raises OnError; a missing bundle or text asset still raises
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
            AssetBundle ab = download.assetBundle;
            if (ab != null)
            {
                TextAsset textAsset = ab.mainAsset as TextAsset;
                if (textAsset != null)
                {
                    VersionBase.ImportFromText(textAsset.text);
                    if (logger != null)
                        logger.Send("versions - ok");
                }
            }            
            if (OnReady != null)
            {
                OnReady(this, System.EventArgs.Empty);
            }
        }
        download.Dispose();
    }
}
