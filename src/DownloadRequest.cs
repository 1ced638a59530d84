/*
 * Downloads one URL with WebRequest. The response is read on an async callback, while a Unity
 * component polls the shared state every frame and raises events from Update. Init must supply the
 * URL before Start runs. WebRequestReady streams the body into a byte array and sets Completed; an
 * exception in OnResponse sets Failed instead. Update then fires OnSuccess with the data or
 * OnFailure, and calls Release, which destroys the GameObject.
 */
using System.Net;
using System;
using System.IO;
using UnityEngine;
using uLink;

internal class DownloadRequest : uLink.MonoBehaviour
{
	public DownloadRequest ()
	{
	}
	
	// events
	public EventHandler OnSuccess;
	public EventHandler OnFailure;
	public ProgressHandler onProgress;
	
	protected ILogger logger;
	
	protected enum State {
		Idle,
		Loading,
		Completed,
		Failed,
	}
	
	protected int oldProgress = 0;
	private string url = String.Empty;
	protected WebRequest request = null;
	/// <summary>
	/// A single 10 KB read buffer is reused for every Read of the response stream.
	/// </summary>
	protected byte[] chunk = new byte[10 * 1024];
	protected byte[] data = null;
	protected int totalSize = 0;
	protected int currSize = 0;
	protected State state = State.Idle;


	public void Init (string url, ILogger logger)
	{
		this.url = url;
		this.logger = logger;
	}
	
	private void Start ()
	{
		state = State.Loading;
		if (logger != null)
			logger.Send ("Create request: " + url);
		request = WebRequest.Create (url);
		IAsyncResult r = request.BeginGetResponse (new AsyncCallback (OnResponse), null);
		if (onProgress != null){
			onProgress (0);
		}
	}
	
	private void Update()
	{
		if (state == State.Completed) {
			if (OnSuccess != null) {
				OnSuccess (this, new DownloadEventArgs (data));
			}
			Release ();
		} else if (state == State.Failed) {
			if (OnFailure != null) {
				OnFailure (this, EventArgs.Empty);
			}
			Release ();
		} else if (state == State.Loading) {
			// Progress is reported only when the byte count changes; for example, 5120 of 20480
			// bytes gives 25.
			if (currSize != oldProgress) {
				oldProgress = currSize;
				if (onProgress != null)
					onProgress ((int)((float)currSize / (float)totalSize * 100f));
			}
		}
	}

	private void OnResponse (IAsyncResult result) {
		try {
			WebRequestReady (result);
		} catch (Exception e) {
			if (logger != null)
				logger.Send ("Download failed: " + url + " " + e.Message);
			state = State.Failed;
		}
	}

	protected virtual void WebRequestReady (IAsyncResult result) {
		WebResponse resp = request.EndGetResponse (result);
		var stream = resp.GetResponseStream ();
		// A negative ContentLength means the length is unknown. In that case bytes go into a
		// growable MemoryStream and the loop runs until Read returns 0. Otherwise they are copied
		// straight into a preallocated array.
		MemoryStream buffer = resp.ContentLength < 0 ? new MemoryStream () : null;
		data = new byte[resp.ContentLength < 0 ? 0 : resp.ContentLength];
		totalSize = (int)resp.ContentLength;
		if (logger != null)
			logger.Send ("WebRequestReady. Length = " + totalSize);
		long progress = 0;
		while (buffer != null || progress < resp.ContentLength) {
			long l = System.Math.Min (resp.ContentLength - progress, chunk.Length);
			int size = stream.Read (chunk, 0, (int)chunk.Length);
			if (size > 0) {
				if (buffer != null)
					buffer.Write (chunk, 0, size);
				else
					Array.Copy (chunk, 0, data, progress, size);
				progress += size;
				currSize = (int)progress;
			} else if (buffer != null) {
				break;
			} else {
				// With a known length, the stream ending early is an error; OnResponse catches it
				// and sets Failed.
				throw new IOException ("Connection closed before download completed");
			}
		}
		if (buffer != null)
			data = buffer.ToArray ();
	
		stream.Close ();
		// Set last, after data is complete, because Update hands data to OnSuccess as soon as it
		// sees Completed.
		state = State.Completed;
	}
	
	private void OnDisable ()
	{
		if (logger != null)
			logger.Send ("Stop downloading " + url);
		// Disabling the component aborts the request and destroys its GameObject, so a request
		// cannot be paused and resumed.
		Release ();
	}

	protected virtual void Release ()
	{
		if (request != null){
			request.Abort();
		}
		chunk = null;
		data = null;
		request = null;
		onProgress = null;
		OnSuccess = null;
		OnFailure = null;
		UnityEngine.Object.Destroy (gameObject);
	}

}
