using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Downloads the bytes of one resource url through WWW (via a scheduler slot) and reports
/// OnComplete, with the download in WWW, or OnFailure. Lives on a "Loader" object under
/// LoadingRoot; the resource reads WWW and then calls Dispose.
/// </summary>
internal class AssetBundleLoader : MonoBehaviour
{
	public event EventHandler OnComplete;
	public event EventHandler OnFailure;

	private AssetBundleResource resource;
	private ILogger logger;
	private LoadingScheduler scheduler;
	private Profiler profiler;
	private bool instantiate;
	private WWW www;

	public WWW WWW {
		get { return www; }
	}

	public void Load (AssetBundleResource resource, ILogger logger, LoadingScheduler scheduler, Profiler profiler, bool instantiate)
	{
		this.resource = resource;
		this.logger = logger;
		this.scheduler = scheduler;
		this.profiler = profiler;
		this.instantiate = instantiate;
		StartCoroutine (LoadBundle ());
	}

	private IEnumerator LoadBundle ()
	{
		string url = resource.Url;
		LoadingSlot? slot = null;
		if (scheduler != null) {
			slot = scheduler.CreateSlot (url);
			url = slot.Value.url;
		}
		if (logger != null)
			logger.Send ("Loading ~ Start " + url + (instantiate ? string.Empty : " (no instantiate)"), ErrorLevel.trace);
		if (profiler != null)
			profiler.AddTimer (url);

		www = new WWW (url);
		yield return www;

		if (scheduler != null)
			scheduler.DestroySlot (slot);
		if (profiler != null) {
			profiler.PrintTime (url);
			profiler.DelTimer (url);
		}

		if (!string.IsNullOrEmpty (www.error)) {
			if (logger != null)
				logger.Send ("Loading ~ Error " + url, www.error, ErrorLevel.warning);
			if (OnFailure != null)
				OnFailure (this, EventArgs.Empty);
		} else {
			if (OnComplete != null)
				OnComplete (this, EventArgs.Empty);
		}
	}

	public void Dispose ()
	{
		StopAllCoroutines ();
		if (www != null) {
			www.Dispose ();
			www = null;
		}
		resource = null;
	}
}
