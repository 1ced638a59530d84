/*
 * Loads a resource synchronously with Resources.Load, using the URL as its path, and fires the
 * ready or error event at once.
 */
using System;
using UnityEngine;

internal class PrefabResource : IBaseResource
{
	public PrefabResource (string url, ResourceManager resourceManager, ILogger logger) : base (url, resourceManager, logger)
	{
	}

	protected UnityEngine.Object download;
	public override System.Object Data {
		get {
			return download;
		}
	}
	
	public override void StartLoadingObject ()
	{
		download = Resources.Load (Url);
		if (download != null) {
			FireOnReady ();
		} else {
			FireOnError ();
		}
	}
}
