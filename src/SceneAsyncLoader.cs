/*
 * Runs a coroutine on its own GameObject that loads a named scene additively and reports the
 * outcome through OnComplete or OnFailure. Load must be called to set the name and logger and
 * start the coroutine. Without a name, nothing happens.
 */
using System;
using System.Collections;
using UnityEngine;

internal class SceneAsyncLoader : MonoBehaviour
{
    private string resourceName;
    private ILogger logger;

    private AsyncOperation operation;
    public AsyncOperation Operation
    {
        get
        {
            return operation;
        }
    }

    public event EventHandler OnComplete;
    public event EventHandler OnFailure;


    public void Load(string resourceName, ILogger logger)
    {
        this.resourceName = resourceName;
        this.logger = logger;
        StartCoroutine(Loading());
    }

    private IEnumerator Loading()
    {
        if (resourceName != null)
        {
            if (logger != null)
                logger.Send("Resource ~ start loading scene: " + resourceName, ErrorLevel.trace);

            // The async operation is created once per component, so a second Load reuses it.
            if (operation == null)
            {
				if (Application.CanStreamedLevelBeLoaded (resourceName))
				{
					operation = Application.LoadLevelAdditiveAsync (resourceName);
				}
				else
				{
					// After this failure the coroutine continues: yielding a null operation waits
					// one frame, and the check below then reports failure as well.
					if (logger != null)
						logger.Send("Problems with scene format Resource ~ loading scene: " + resourceName, ErrorLevel.error);
					FireOnFailure ();
				}
            }

            yield return operation;

            // isDone separates a finished load from an operation that was never created.
            if (operation != null && operation.isDone)
            {
                FireOnComplete();
            }
            else
            {
                FireOnFailure();
            }
        }
    }

    protected void FireOnComplete()
    {
        if (logger != null)
            logger.Send("Resource ~ Scene loaded successfully: " + resourceName, ErrorLevel.trace);

        if (OnComplete != null)
        {
            // The loader itself is passed as the sender, which lets subscribers find and release
            // it.
            OnComplete(this, EventArgs.Empty);
        }
    }
    protected void FireOnFailure()
    {
        // Logged at the logger's default level, unlike the trace-level message on success.
        if (logger != null)
            logger.Send("Resource ~ Failed to load scene: " + resourceName);

        if (OnFailure != null)
        {
            OnFailure(this, EventArgs.Empty);
        }
    }

    public void Dispose()
    {
        StopCoroutine(Loading());
    }
}
