/*
 * Updates the mobile game's data before it starts. An update XML lists a base bundle and an
 * optional patch bundle. Their zip names are compared with marker files written after the last
 * successful apply, to choose between downloading the base, only the patch, or nothing. Each
 * chosen zip is downloaded, extracted, and confirmed by fetching its check XML, after which the
 * marker is written and the zip deleted. Update then runs Clean and StartGame, which raises
 * OnReady; any download error raises OnError.
 */
using UnityEngine;
using System.IO;
using System.Xml;
using System;
using System.Text;

// This class used to download data for mobile version.
internal class MobileUpdateManager : IGameManager
{
    public EventHandler OnReady;
	public EventHandler OnError;
	
		
	/// <summary>
	/// One bundle entry from the update XML: the zip file name, its crc and the name of its check
	/// XML, filled by ParseBundleInfo.
	/// </summary>
	private class BundleInfo
	{
		public string zipName;
	 	public string crc;
		public string xmlName;
	}
	
	public MobileUpdateManager (ILogger logger, AppConfig cfg, ResourceManager resourceManager
		, PathBuilder pathBuilder, LoadingScreenControl loadingScreen) : 
		base (logger)
	{
		this.cfg = cfg;
		this.resourceManager = resourceManager;
		this.pathBuilder = pathBuilder;
		this.loadingScreen = loadingScreen;
	}

	/// <summary>
	/// Marker files holding the zip name of the last fully applied base or patch bundle; a missing
	/// file means nothing has been applied.
	/// </summary>
	private const string LastAppliedBaseBundleName = "baseBundle.dat";
	private const string LastAppliedPatchBundleName = "patchBundle.dat";
	private string LastAppliedBaseBundle;
	private string LastAppliedPatchBundle;
	private AppConfig cfg;
	private ResourceManager resourceManager;
	private PathBuilder pathBuilder;
	
	private BundleInfo baseBundleInfo;
	private BundleInfo patchBundleInfo;
	
	/// <summary>
	/// The bundle currently being downloaded or extracted. OnBundleXmlReady compares it by
	/// reference with baseBundleInfo to choose which marker to write.
	/// </summary>
	private BundleInfo currentBundleInfo;
	
	private LoadingScreenControl loadingScreen;
	
	private bool unloadUnusedAssets = false;
	
	public void Download ()
	{
		// Keeps the app in the foreground for the whole update; StartGame turns this off again.
		ISystemHelper.Instance.KeepForeground (true);
		state = State.Load;
		CreateLoader (pathBuilder.GetCrcXmlUrl (), OnUpdateXmlReady, OnUpdateXmlError);
	}
	
	/// <summary>
	/// Only the most recent downloader is kept, so OnPause can destroy only that one.
	/// </summary>
	GameObject downloader = null;
	
	private void CreateLoader (string url, EventHandler onSuccess, EventHandler onFail)
	{
		downloader = new GameObject ("Downloader");
		var req = downloader.AddComponent<DownloadRequest> ();
		req.OnSuccess += onSuccess;
		req.OnFailure += onFail;
		req.onProgress += onDownloadProgress;
		if (Logger != null)
			Logger.Send ("Start loading " + url);
		req.Init (url, Logger);
	}
	
		/// <summary>
		/// This overload uses StreamDownloadRequest and passes a file path, used for bundle zips.
		/// The other overload keeps the response in memory, used for the XML files.
		/// </summary>
		private void CreateLoader (string url, EventHandler onSuccess, EventHandler onFail, string filename)
	{
		downloader = new GameObject ("Downloader");
		var req = downloader.AddComponent<StreamDownloadRequest> ();
		req.OnSuccess += onSuccess;
		req.OnFailure += onFail;
		req.onProgress += onDownloadProgress;
		if (Logger != null)
			Logger.Send ("Start loading " + url);
		req.Init (url, Logger, filename);
	}
	
	private void OnUpdateXmlReady (System.Object sender, EventArgs e)
	{
		var assetRef = e as DownloadEventArgs;
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(System.Text.Encoding.UTF8.GetString (assetRef.data));
		if (Logger != null)
			Logger.Send ("dorrenix-update.xml is downloaded successfully");
		// Only children of a root element named update are read; a later base or patch element
		// overwrites an earlier one.
		foreach (XmlNode root in doc.ChildNodes) {
			if (root.Name == "update") {
				foreach (XmlNode update in root.ChildNodes) {
					if (update.Name == "base") {
						baseBundleInfo = ParseBundleInfo (update);
						if (Logger != null)
							Logger.Send ("Base bundle: " + baseBundleInfo.zipName);
					} else if (update.Name == "patch") {
						patchBundleInfo = ParseBundleInfo (update);
						if (Logger != null)
							Logger.Send ("Patch bundle: " + patchBundleInfo.zipName);
					}
				}
			}
		}
		
		string lastBaseBundlePath = pathBuilder.GetCrcXmlPath (LastAppliedBaseBundleName);
		
		if (File.Exists (lastBaseBundlePath)) {
			LastAppliedBaseBundle = ReadTextFile (lastBaseBundlePath);
			if (Logger != null)
				Logger.Send ("LastAppliedBaseBundle = " + LastAppliedBaseBundle);
		}
		
		string lastPatchBundlePath = pathBuilder.GetCrcXmlPath (LastAppliedPatchBundleName);
		
		if (File.Exists (lastPatchBundlePath)) {
			LastAppliedPatchBundle = ReadTextFile (lastPatchBundlePath);
			if (Logger != null)
				Logger.Send ("LastAppliedPatchBundle = " + LastAppliedPatchBundle);
		}
		
		bool loadBaseBundle = false;
		bool loadPatchBundle = false;
		bool useOldBundles = false;
		
		// If the base name differs from its marker, both markers are wiped and the base is loaded,
		// followed by the patch. If the base matches and a patch is listed, a differing patch is
		// loaded alone and a matching one means reuse. If the base matches, no patch is listed,
		// but one was applied before, everything is wiped and the base reinstalled. Example: base
		// marker b1, XML base b1, patch p2, patch marker p1 gives a p2-only download.
		if (baseBundleInfo.zipName == LastAppliedBaseBundle) {
			if (Logger != null)
				Logger.Send ("baseBundleInfo.zipName == LastAppliedBaseBundle");
			if (patchBundleInfo != null && !string.IsNullOrEmpty (patchBundleInfo.zipName)) {
				if (patchBundleInfo.zipName != LastAppliedPatchBundle) {
					if (File.Exists (lastPatchBundlePath)) {
						File.Delete (lastPatchBundlePath);
					}
					loadPatchBundle = true;
				} else {
						useOldBundles = true;
				}
			} else if (!string.IsNullOrEmpty (LastAppliedPatchBundle)) {
				if (File.Exists (lastBaseBundlePath)) {
					File.Delete (lastBaseBundlePath);
				}
				if (File.Exists (lastPatchBundlePath)) {
					File.Delete (lastPatchBundlePath);
				}
				LastAppliedPatchBundle = null;
				LastAppliedBaseBundle = null;
				loadBaseBundle = true;
			} else {
				useOldBundles = true;
			}
		} else {
			if (Logger != null)
				Logger.Send ("baseBundleInfo.zipName != LastAppliedBaseBundle");
			if (File.Exists (lastBaseBundlePath)) {
				File.Delete (lastBaseBundlePath);
			}
			if (File.Exists (lastPatchBundlePath)) {
				File.Delete (lastPatchBundlePath);
			}
			LastAppliedPatchBundle = null;
			LastAppliedBaseBundle = null;
			loadBaseBundle = true;
		}
		
		if (loadBaseBundle) {
			LoadBundle (baseBundleInfo, true);
		} else if (loadPatchBundle) {
			LoadBundle (patchBundleInfo, false);
		} else if (useOldBundles) {
			// Reusing existing data still passes through Clean before StartGame.
			unloadUnusedAssets = true;
			state = State.Clean;
		}
	}
	
	private void OnUpdateXmlError (System.Object sender, EventArgs e)
	{
		if (Logger != null)
			Logger.Send ("Couldn't load dorrenix-update.xml", ErrorLevel.error);
		if (OnError != null)
			OnError (this, EventArgs.Empty);
	}
		
	private BundleInfo ParseBundleInfo (XmlNode elem)
	{
		BundleInfo info = new BundleInfo ();
		foreach (XmlAttribute attr in elem.Attributes) {
			switch (attr.Name) {
			case "name":
				info.zipName = attr.Value;
				break;
			case "crc":
				info.crc = attr.Value;
				break;
			case "checkinfo":
				info.xmlName = attr.Value;
				break;
			case "version":
				// Also sets cfg.PatchVersion to "p" plus the trimmed value, so " 7 " becomes "p7";
				// base and patch both carry it, and the last one parsed wins.
				cfg.PatchVersion = string.Format("p{0}", attr.Value.Trim());
				break;
			}
		}
		return info;
	}
	
	
	private void LoadBundle (BundleInfo bundle, bool baseBundle)
	{
		currentBundleInfo = bundle;
		string path = pathBuilder.GetZipBundlePath (currentBundleInfo.zipName);
		string dirPath = Path.GetDirectoryName (path);
		if (!Directory.Exists (dirPath))
			Directory.CreateDirectory (dirPath);
		
		string unzipPath = pathBuilder.GetUnZipBundlePath ();
		string unzipDir = Path.GetDirectoryName (unzipPath);
		
		if (!Directory.Exists (unzipDir))
			Directory.CreateDirectory (unzipDir);

		if (Logger != null)
			Logger.Send ("Check bundle " + pathBuilder.GetZipBundlePath (bundle.zipName));
		// A zip already on disk, such as one left when an earlier extraction was cut short, is
		// extracted without downloading it again.
		if (File.Exists (pathBuilder.GetZipBundlePath (bundle.zipName))) {
			if (Logger != null)
				Logger.Send ("Bundle exists: " + bundle.zipName);
			ExtractBundle ();
			return;
		}

		if (loadingScreen != null) {
			loadingScreen.ShowMessage (FormManager.GetRealMessage(baseBundle ? "download_base_data" : "download_patch_data"));
		}
		// The zip is streamed to its local path; OnBundleReady then extracts it.
		CreateLoader (pathBuilder.GetZipBundleUrl (bundle.zipName), OnBundleReady, OnBundleError, pathBuilder.GetZipBundlePath(currentBundleInfo.zipName));
	}
	
	private void OnBundleReady (System.Object sender, EventArgs e)
	{
		var assetRef = e as DownloadEventArgs;

		if (Logger != null)
			Logger.Send ("Bundle is ready");
		ExtractBundle ();
	}
	
	private void ExtractBundle ()
	{
		if (Logger != null)
			Logger.Send ("Extract bundle");
		// Unzip runs to completion before the check XML request is created; that XML is fetched
		// through GetZipBundleUrl, like the zip.
		FileUtils.Unzip (pathBuilder.GetZipBundlePath (currentBundleInfo.zipName), pathBuilder.GetUnZipBundlePath (), Logger, onZipProgress);
		
		CreateLoader (pathBuilder.GetZipBundleUrl (currentBundleInfo.xmlName), OnBundleXmlReady, OnBundleXmlError);
	}
	
	private void OnBundleError (System.Object sender, EventArgs e)
	{
		if (Logger != null)
			Logger.Send ("Bundle error", ErrorLevel.error);
		if (OnError != null)
			OnError (this, EventArgs.Empty);
	}
	
	private string ReadTextFile (string filename)
	{
		FileStream fs = new FileStream (filename, FileMode.Open, FileAccess.Read);
		StreamReader reader = new StreamReader (fs);
		string result = reader.ReadToEnd ();
		reader.Close ();
		fs.Close ();
		return result;
	}
	
	private void OnBundleXmlReady (System.Object sender, EventArgs e)
	{
		var assetRef = e as DownloadEventArgs;
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(System.Text.Encoding.UTF8.GetString (assetRef.data));
		if (Logger != null)
			Logger.Send ("bundle.xml is downloaded successfully");
		
		// Reference comparison: the same object that ParseBundleInfo stored as the base.
		string tag = currentBundleInfo == baseBundleInfo ? LastAppliedBaseBundleName : LastAppliedPatchBundleName;
		if (Logger != null)
			Logger.Send ("Bundle tag = " + tag);
		
		string saveCrcPath = pathBuilder.GetCrcXmlPath (tag);
		string dirPath = Path.GetDirectoryName (saveCrcPath);
		if (!Directory.Exists (dirPath))
			Directory.CreateDirectory (dirPath);

		// The marker is written only after extraction and the check XML have both succeeded, so an
		// interrupted update leaves no marker and is redone on the next start; FileMode.Create
		// overwrites an older marker.
		FileStream fs = new FileStream (saveCrcPath, FileMode.Create, FileAccess.Write);
		StreamWriter writer = new StreamWriter (fs);
		writer.Write (currentBundleInfo.zipName);
		writer.Close ();
		fs.Close ();

		string zipPath = pathBuilder.GetZipBundlePath (currentBundleInfo.zipName);
		if (File.Exists (zipPath)) {
			File.Delete (zipPath);
		}

		if (Logger != null)
			Logger.Send ("Delete bundle: " + zipPath);

		// After the base, the patch follows if the XML listed one; otherwise the flow moves on to
		// Clean.
		if (currentBundleInfo == baseBundleInfo && patchBundleInfo != null && !string.IsNullOrEmpty (patchBundleInfo.zipName)) {
			LoadBundle (patchBundleInfo, false);
		} else {
			unloadUnusedAssets = true;
			state = State.Clean;
		}
	}
	
	private void OnBundleXmlError (System.Object sender, EventArgs e)
	{
		if (Logger != null)
			Logger.Send ("Bundle XML error", ErrorLevel.error);
		if (OnError != null)
			OnError (this, EventArgs.Empty);
	}

	private enum State
	{
		Idle,
		Load,
		Clean,
		Game,
	}

	private State state = State.Idle;

	public override void Update ()
	{
		// Idle and Load wait for callbacks; Clean repeats each frame until unloading finishes;
		// Game runs once and then returns to Idle.
		switch (state) {
		case State.Idle:
		case State.Load:
			break;
		case State.Clean:
			Clean ();
			break;
		case State.Game:
			StartGame ();
			state = State.Idle;
			break;
		}
	}

	private AsyncOperation unloadOp;

	private void Clean ()
	{
		// when bundle was read we can clear unusing resource
		if (unloadUnusedAssets) {
			if (Logger != null)
				Logger.Send ("UnloadUnusedAssets");
			// Started only once; later frames just poll unloadOp until it is done.
			unloadOp = Resources.UnloadUnusedAssets ();
			unloadUnusedAssets = false;
		}

		if (unloadOp != null && unloadOp.isDone) {
			if (Logger != null)
				Logger.Send ("GC.Collect()");
			// Collect, wait for finalizers, then collect again, so objects freed by finalizers are
			// reclaimed in this pass too.
			GC.Collect ();
			GC.WaitForPendingFinalizers ();
			GC.Collect ();
			state = State.Game;
		}
	}
	
	private void StartGame ()
	{
		ISystemHelper.Instance.KeepForeground (false);
		if (Logger != null)
			Logger.Send ("START GAME!!!!!!!!!!!!!!");
        if (OnReady != null) {
			OnReady (this, EventArgs.Empty);
		}
	}

	// Handler for unzip progress
	void onZipProgress (int zipProgress)
	{
		if (loadingScreen != null) {
			loadingScreen.SetLoadingPercent (zipProgress);
		}
	}
	// Handler for download progress
	void onDownloadProgress (int progress)
	{
		if (loadingScreen != null) {
			loadingScreen.SetLoadingPercent (progress);
		}
	}
	
	public override void OnPause ()
	{
		// Acts only while loading; pausing during Clean or later is ignored.
		if (state != State.Load)
			return;
		if (Logger != null)
			Logger.Send ("Application paused. Erase all data were downloaded");
		// erase
		if (currentBundleInfo != null) {
			string path = pathBuilder.GetZipBundlePath (currentBundleInfo.zipName);
			if (File.Exists (path)) {
				if (Logger != null)
					Logger.Send ("Delete bundle: " + path);
				// The partial zip is deleted so that after resume, LoadBundle's existence check
				// cannot extract an incomplete file.
				File.Delete (path);
			}
		}

		if (downloader != null) {
			UnityEngine.Object.Destroy (downloader);
		}
	}

	public override void OnResume ()
	{
		if (state != State.Load)
			return;
		if (Logger != null)
			Logger.Send ("Application resumed. Download data from scratch");
		// Starts again from the update XML and redoes the whole decision, using whatever markers
		// were already written.
		Download ();
	}
}
