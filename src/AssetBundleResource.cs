/*
 * Loads an asset bundle by creating a "Loader" GameObject under the scene's LoadingRoot and
 * attaching an AssetBundleLoader component to it. StartLoadingObject subscribes OnComplete and
 * OnFailure to that loader. Each failure releases the loader and starts a new one, until the retry
 * limit is reached and the state becomes ErrorLoad. Instantiate builds the AssetBundle in one of
 * two ways: it takes it straight from the loader's WWW, or it XORs the bytes with an MD5 of a
 * fixed key and builds the bundle from memory. It then releases the loader and sets Ready. Dispose
 * unloads the bundle and destroys any loader still alive.
 */
using UnityEngine;
using System;
using System.Text;
using System.Security.Cryptography;

internal class AssetBundleResource : IBaseResource
{
	public AssetBundleResource (string url, ResourceManager resourceManager, ILogger logger, LoadingScheduler scheduler, AppConfig cfg, Profiler profiler, bool instantiate) : base(url, resourceManager, logger)
	{
		this.scheduler = scheduler;
		this.cfg = cfg;
		this.profiler = profiler;
		this.instantiate = instantiate;
	}

	private const string DECRYPT_KEY = "DECRYPT_KEY_PLACEHOLDER";
	protected const string LoadingRootName = "LoadingRoot";	
	protected const string LoaderName = "Loader";
	protected GameObject loaderObj;
	protected AssetBundle download;
	/// <summary>
	/// Shared by every instance; once Find succeeds the object is cached, so later loaders skip the
	/// scene search.
	/// </summary>
	protected static GameObject root = null;
	protected LoadingScheduler scheduler;
	protected AppConfig cfg;
	protected Profiler profiler;
	protected AssetBundleLoader assetLoader;
	protected const int MAX_LOADING_ATTEMPT = 5;
	/// <summary>
	/// Counts restarts made so far. OnFailure allows up to MAX_LOADING_ATTEMPT of them, so with 5 a
	/// resource is tried six times before it reaches ErrorLoad.
	/// </summary>
	protected int loadingAttemptId;
	
	protected bool instantiate = true;
	
	private static Encoding enc = new ASCIIEncoding();
	protected static int totalBytesDownloaded = 0;
	public static int TotalBytesDownloaded {
		get {return totalBytesDownloaded; }
		set { totalBytesDownloaded = value; }
	}
	
	// Return a LoadingRoot object
	protected static GameObject FindRoot ()
	{
		if (root == null) {
			// If no object named LoadingRoot exists, root stays null and the search runs again on
			// the next call.
			root = GameObject.Find (LoadingRootName);
		}
		return root;
	}
	
	// Create a empty game object with name "Loader"
	// This GameObject contains commonent AssetBundleLoader
	protected GameObject CreateLoader ()
	{
		GameObject root = FindRoot ();
		// Kept in loaderObj so DestroyLoader can remove it later; a second call overwrites the
		// field.
		loaderObj = new GameObject (LoaderName);
		loaderObj.transform.parent = root.transform;
		return loaderObj;
	}
	
	public override void StartLoadingObject ()
	{
		GameObject loader = CreateLoader ();
		if (loader != null) {
			AssetBundleLoader ctrl = loaderObj.AddComponent<AssetBundleLoader> ();
			// Add a handlers for OnComplete and OnFailure event.
			ctrl.OnComplete += OnComplete;
			ctrl.OnFailure += OnFailure;
			// call Load method.
			ctrl.Load (this, Logger, scheduler, profiler, instantiate);
		}
	}
		
	public override System.Object Data {
		get {
			if (download != null) {
				return download.mainAsset;
			}
			return null;
		}
	}
	
	public AssetBundle Bundle {
		get { return download; }
	}
	
	protected virtual void OnFailure (System.Object sender, System.EventArgs e)
	{
		// The failed loader's handlers are removed and its object destroyed before the retry, so
		// only the new loader created by StartLoadingObject can raise events.
		AssetBundleLoader assetLoader = sender as AssetBundleLoader;
		if (assetLoader != null) {
			ReleaseLoaderObject (assetLoader);
		}
		if (loadingAttemptId >= MAX_LOADING_ATTEMPT) {
			SetState (ResourceState.ErrorLoad);
		} else {
			loadingAttemptId++;
			if (Logger != null) 
				Logger.Send ("Loading ~ Loading was failed. Try again.", "attempt id = " + loadingAttemptId + ". resource = " + url, ErrorLevel.warning);
			StartLoadingObject ();
		}
	}
	
	protected virtual void OnComplete (System.Object sender, System.EventArgs e)
	{
		AssetBundleLoader assetLoader = sender as AssetBundleLoader;
		
		// Stored so Instantiate can read the loader's WWW data after this handler returns,
		// including when Instantiate is called later from outside.
		this.assetLoader = assetLoader;
		if (instantiate) {
						
			Instantiate ();
		} else {
			if (Logger != null) 
				Logger.Send ("Loading ~ Will instantiate " + url, ErrorLevel.trace);
			
			// Loaded means the bytes have arrived but no bundle has been built yet; the loader
			// stays alive until Instantiate runs and moves the state to Ready.
			SetState (ResourceState.Loaded);
		}
	}
	
	protected AssetBundle Decrypt (byte[] encrypted)
	{
		// xor overwrites the array it is given and returns that same array, so the decrypted bytes
		// take the place of the input bytes.
		var decrypted = xor (encrypted, md5Hash (DECRYPT_KEY));
		return AssetBundle.CreateFromMemoryImmediate (decrypted);
	}
	
	/// <summary>
	/// XORs each byte with the hash, cycling through it. With a 16-byte hash, index 16 uses hash[0]
	/// again. Applying it twice with the same hash restores the input.
	/// </summary>
	private static byte[] xor (byte[] array, byte[] hash)
	{
		int i = 0, j = 0;
		while (i < array.Length) {
			array [i] = (byte)(array [i] ^ hash [j]);
			++i;
			j = (j + 1) % hash.Length;
		}
		return array;
	}
	
	public static byte[] md5Hash (string str)
	{
		// MD5 always yields 16 bytes, so the key stream in xor repeats every 16 bytes; the key
		// text is turned into bytes as ASCII.
		var md5 = new MD5CryptoServiceProvider ();
		return md5.ComputeHash (enc.GetBytes (str));
	}
	
	public override void Dispose ()
	{
		if (download != null) {
			// Unload(true) also destroys objects already loaded from the bundle, so values earlier
			// returned by Data stop being usable.
			download.Unload (true);
			download = null;
		}
		DestroyLoader ();
		// The base Dispose resets the state to WaitCreation, so a later Load goes through
		// ResourceManager again.
		base.Dispose ();
	}
	
	protected void DestroyLoader ()
	{
		if (loaderObj != null) {
			UnityEngine.Object.Destroy (loaderObj);
			loaderObj = null;
		}
		assetLoader = null;
	}
	
	protected void ReleaseLoaderObject (AssetBundleLoader assetLoader)
	{
		if (assetLoader != null) {
			assetLoader.OnComplete -= OnComplete;
			assetLoader.OnFailure -= OnFailure;
			assetLoader.Dispose ();
		}
		DestroyLoader ();
	}
	
	public virtual void Instantiate ()
	{
		if (cfg.DecryptStreamingAssets) {
			download = Decrypt (assetLoader.WWW.bytes);
			// The running total grows only here, on the decrypting path, and is shared by all
			// instances; xor keeps the length, so this equals the downloaded size.
			totalBytesDownloaded += assetLoader.WWW.bytes.Length;
			if (Logger != null)
				Logger.Send ("Downloaded: " + totalBytesDownloaded / 1024 + " KB", ErrorLevel.trace);
		} else {
			download = assetLoader.WWW.assetBundle;
		}
		// The loader is released before SetState, so Ready listeners run with no live loader left.
		ReleaseLoaderObject (assetLoader);
		SetState (ResourceState.Ready);
	}
}
