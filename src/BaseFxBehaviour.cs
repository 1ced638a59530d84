/*
 * Spawns a pooled visual effect described by an FxConfig entry, keeps it alive for a configured
 * time and hands it back to the pool. Create(FxDescInstance) gets the prefab in one of two ways:
 * from an asset bundle loaded asynchronously, or from a pack through the network manager. Both
 * ways end in Create(prefab, fxDesc, cfg), which pops an instance, sets up sound, camera shake,
 * placement and rotation, and announces the spawn over uLink. Update must then be called every
 * frame: it drives the Animator's born, end and upgrade parameters and returns false once the
 * lifetime and the end animation are over. Dispose sends the destroy RPC, silences audio and
 * pushes the object back to the pool under the prefab name captured in Create.
 */
using System.Reflection;
using UnityEngine;

/// <summary>
/// Per-spawn request data. As a struct it is copied on every pass, and stored boxed in the
/// resource's CustomData while an asset bundle loads, then unboxed in OnPrefabReady.
/// </summary>
struct FxDescInstance
{
	public string Name { get; set; }

	public Transform Owner { get; set; }

	public float Time { get; set; }

	public uLink.NetworkViewID CastorID { get; set; }

	public Vector3 Position { get; set; }

	public Vector3 Normal { get; set; }

	public bool IsBuffered { get; set; }

	public int ServerId { get; set; }

	public int BoneId { get; set; }

	public bool IsLobby { get; set; }

	public FxBehaviour Behaviour { get; set; }

	public float BirdDamageArea { get; set; }

	public int FxId { get; set; }

	public Entity Attacker { get; set; }

	public Quaternion Rotation { get; set; }

	public int ClientId { get; set; }

	public string SoundObj { get; set; }

	public int UpgradeId { get; set; }
}

[Obfuscation(Exclude = true, ApplyToMembers = false)]
class CameraShake : MonoBehaviour
{
    /// <summary>
    /// Inspector defaults only; Create overwrites every field from FxDesc.CameraShake and enables
    /// the component whenever that descriptor is present.
    /// </summary>
    public float shakeDelay = 0;
    public float shakeAmplitude = 0.8f;
    public float decreasePersentage = 0.5f;
    public float shakeSpeed = 50;
    public int numberOfShakes = 10;
    public float shakeRadius = 5;
    public bool shakeCamera = false;
}

class BaseFxBehaviour
{
    /// <summary>
    /// Animator parameter names; the prefab's controller must define bools "end" and "born" and a
    /// float "upgrade" for the lifecycle to animate.
    /// </summary>
    const string endState = "end";
    const string bornState = "born";
    const string upgradeState = "upgrade";

    private IResourceManager resourceManager;
    private IPathBuilder pathBuilder;
    private FxConfig config;
	private AppConfig appConfig;
	
	private GameObject realObject;
	
    protected float startTime;
	/// <summary>
	/// A negative lifetime makes Update keep the effect alive forever; -1 holds until Create copies
	/// FxDescInstance.Time.
	/// </summary>
	private float timeToLive = -1.0f;
	private FxPool fxPool;
	
	/// <summary>
	/// Prefab name, used as the pool key in Dispose; it stays empty if Create never found a
	/// registered prefab.
	/// </summary>
	private string name = string.Empty;
	
	private bool isReady;
	protected Animator animator;
	
	protected float destroyTimeElapsed;
	protected float destroyTime;
    private int serverId;
    private int clientId;
    private Vector3 position;

    /// <summary>
    /// Parameters captured in Create and used by PlayAnimation and Dispose.
    /// </summary>
    private float upgradeCoef;
    private bool hasUpgrade;
    private bool saveParentHack;
	
    public BaseFxBehaviour(IResourceManager resourceManager, IPathBuilder pathBuilder, FxConfig config, AppConfig appConfig, FxPool fxPool)
    {
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.config = config;
		this.fxPool = fxPool;
		this.appConfig = appConfig;
    }

    /// <summary>
    /// When the network manager reports a pack for the name, isPacked is set and the pack's path is
    /// returned. Otherwise the path points to the effect's own folder, and the caller must load it
    /// as a separate bundle.
    /// </summary>
    private string GetPath(string folder, string name, out bool isPacked)
    {
        string pack = INetworkManager.Instance.GetPack(name);
        isPacked = !string.IsNullOrEmpty(pack);

        if (!isPacked)
        {
            return pathBuilder.GetFxPath(folder, name);
        }
        else
        {
            return pathBuilder.GetAssetPackPath(pack, EntityType.Effect);
        }
    }
    
    /// <summary>
    /// Does nothing unless all three dependencies were supplied and the config has an entry with
    /// fxDesc.Name. In the unpacked case the effect only appears later, in OnPrefabReady.
    /// </summary>
    public void Create(FxDescInstance fxDesc)
	{
        if (pathBuilder != null && resourceManager != null && config != null)
        {
            FxDesc desc = config.Get(fxDesc.Name);
            if(desc != null)
            {
                // Stored before any loading, so the Position property is valid even while the
                // bundle is still loading.
                position = fxDesc.Position;
                bool packed;
                string resourcePath = GetPath(desc.Folder, desc.Name, out packed);
                if (!packed)
                {
                    IResource asset = resourceManager.GetAssetBundle(resourcePath);
                    // Handlers and CustomData are attached before Load, so a completion raised
                    // during Load still finds them and the request data.
                    asset.OnReady += OnPrefabReady;
                    asset.OnError += OnPrefabError;
                    asset.CustomData = fxDesc;
                    asset.Load();
                }
                else
                {
                    // Packed prefabs are already in memory, so creation is synchronous; if the
                    // prefab is not found, nothing is created and isReady stays false.
                    GameObject prefab = INetworkManager.Instance.FindPrefab(desc.Name);
                    if (prefab != null)
                    {
                        Create(prefab, fxDesc, desc);
                    }
                }
            }
        }
	}

    /// <summary>
    /// Unsubscribes both handlers first, so one load produces at most one creation, then builds the
    /// effect from the loaded prefab.
    /// </summary>
    private void OnPrefabReady(object sender, System.EventArgs e)
	{
		AssetBundleResource res = sender as AssetBundleResource;
		if(res == null)
			return;
		
		res.OnReady -= OnPrefabReady;
		res.OnError -= OnPrefabError;
		
		GameObject prefab = res.Data as GameObject;
		if(prefab != null)
		{
            FxDescInstance fxDesc = (FxDescInstance)res.CustomData;
            if (!string.IsNullOrEmpty(fxDesc.Name))
            {
                // Here the descriptor is looked up by FxId, not by name as in the first Create, so
                // the request's FxId must match the config entry's id.
                FxDesc desc = config.Get(fxDesc.FxId);
                if(desc != null)
                    Create(prefab, fxDesc, desc);
            }
		}
	}
	
	/// <summary>
	/// A failed load only detaches the handlers; isReady stays false, so Update keeps returning
	/// true for this instance.
	/// </summary>
	private void OnPrefabError(object sender, System.EventArgs e)
	{
		IResource res = sender as IResource;
		if(res != null)
		{
			res.OnReady -= OnPrefabReady;
			res.OnError -= OnPrefabError;
		}
	}

	/// <summary>
	/// Shared end point of both loading paths; subclasses override it and read extra request fields
	/// after calling the base.
	/// </summary>
	public virtual void Create(GameObject prefab, FxDescInstance fxDesc, FxDesc cfg)
	{
		if (prefab == null)
			return;

		if (prefab != null && fxPool != null && cfg != null)
		{
            // On a network-aware setup the registered prefab for the name is used in place of the
            // one passed in, so that the instance matches the prefab registered with the network
            // manager.
            GameObject realPrefab = INetworkManager.Instance.IsNetworkAware(EntityType.Effect) ? INetworkManager.Instance.FindPrefab(fxDesc.Name) : prefab;
            if (realPrefab != null)
            {
                bool hasPrefab = false;				
                // The pool sets hasPrefab; it is later forwarded to the spawn RPC as its
                // "existing" argument and decides whether a single sound gets enabled.
                realObject = fxPool.Pop(realPrefab, ref hasPrefab, cfg);

                // Every AudioSource on the root gets the user's sound volume first; the sound
                // selection below then enables only the chosen source.
                AudioSource[] sounds = realObject != null && appConfig != null ? realObject.GetComponents<AudioSource>() : new AudioSource[0];
                for (int i = 0; i < sounds.Length; i++)
                {
                    sounds[i].volume = appConfig.Settings.SoundValue;
                }

			    if (realObject != null)
			    {
				    realObject.transform.parent = fxDesc.Owner;

                    // Reuses a CameraShake on the camera when there is one and adds it otherwise,
                    // so repeated effects reconfigure a single component.
                    if (cfg.CameraShake != null)
                    {
                        GameObject camera = Utils3D.FindCamera();
                        if (camera != null)
                        {
                            CameraShake script = camera.GetComponent<CameraShake>();
                            if (script == null)
                                script = camera.AddComponent<CameraShake>();

                            if (script != null)
                            {
                                script.shakeAmplitude = cfg.CameraShake.ShakeAmplitude; 
                                script.decreasePersentage = cfg.CameraShake.DecreasePersentage; 
                                script.shakeSpeed = cfg.CameraShake.ShakeSpeed; 
                                script.numberOfShakes = cfg.CameraShake.NumberOfShakes; 
                                script.shakeRadius = cfg.CameraShake.ShakeRadius; 
                                script.shakeCamera = cfg.CameraShake.OnStartTrigger; 
                                script.shakeDelay = cfg.CameraShake.StartTriggerDelay;

                                script.enabled = true;
                            }
                        }
                    }
                    
                    int soundSourceId = -1;
                    if (appConfig != null)
                    {
                        // With random sound off, one source on the SoundObj child is enabled, or
                        // on the root when SoundObj is empty, and only when hasPrefab is set. With
                        // it on, one source on that transform is picked and played.
                        if (!cfg.PlayRandomSound)
                        {
                            if (hasPrefab)
                            {
                                Transform soundTransform = !string.IsNullOrEmpty(fxDesc.SoundObj) ? Utils3D.FindTransformByName(realObject.transform, fxDesc.SoundObj) : realObject.transform;
                                if (soundTransform != null)
                                {
                                    AudioSource sound = soundTransform.GetComponent<AudioSource>();
                                    if (sound != null)
                                    {
                                        sound.volume = appConfig.Settings.SoundValue;
                                        sound.enabled = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            Transform soundTransform = !string.IsNullOrEmpty(fxDesc.SoundObj) ? Utils3D.FindTransformByName(realObject.transform, fxDesc.SoundObj) : realObject.transform;
                            if (soundTransform != null)
                            {
                                AudioSource[] randomSounds = soundTransform.GetComponents<AudioSource>();
                                if (randomSounds.Length > 0)
                                {
                                    // The int overload of Random.Range excludes the upper bound,
                                    // so with 3 sources n is 0, 1 or 2.
                                    int n = UnityEngine.Random.Range(0, randomSounds.Length);
                                    AudioSource randomSnd = randomSounds[n];

                                    randomSnd.volume = appConfig.Settings.SoundValue;
                                    randomSnd.enabled = true;
                                    randomSnd.Play();

                                    // Only the random branch sets this; otherwise -1 is sent, so
                                    // receivers get a sound index just when one was chosen.
                                    soundSourceId = Utils3D.SoundObjNameToIndex(fxDesc.SoundObj);
                                }
                            }
                        }
                    }
                    
                    // Pooled objects may have been rescaled; scale is reset and placement chosen.
                    // Local snaps to the Owner's origin, and World moves the object to the
                    // requested world position.
                    realObject.transform.localScale = Vector3.one;
				    switch(cfg.Placement)
				    {
				    case PlacementType.Local:
					    realObject.transform.localPosition = Vector3.zero;
				    break;
				    case PlacementType.World:
					    realObject.transform.position = fxDesc.Position;
				    break;
				    }
				    
    			    if(cfg.alignNormal)
    			    {
    				    // Builds a rotation whose up axis is the surface normal. When the normal
    				    // is parallel to world up the cross product is zero, so right is used. For
    				    // example, normal (0,1,0) gives vec (1,0,0), v (0,0,1) and the identity
    				    // rotation.
    				    Vector3 vec = Vector3.Cross(fxDesc.Normal, Vector3.up);
    				    if(vec == Vector3.zero)
    					    vec = Vector3.right;
    				    
    				    Vector3 v = Vector3.Cross(vec, fxDesc.Normal);
    				    realObject.transform.rotation = Quaternion.LookRotation(v, fxDesc.Normal);
    			    }
    			    else
                    {    			
        			    switch(cfg.Placement)
        			    {
        			    case PlacementType.Local:
        				    realObject.transform.localRotation = Quaternion.identity;
        			    break;
        			    case PlacementType.World:
        				    realObject.transform.rotation = fxDesc.Rotation;
        			    break;
        			    }
                    }
				    
                    EffectDataReceiver dataReceiver = realObject.GetComponent<EffectDataReceiver>();
                    if (dataReceiver != null)
                    {
                        dataReceiver.Initialize(cfg, null, cfg.SyncAnimation, !fxDesc.IsLobby);

                        // The receiver is initialised even offline but disabled when not
                        // connected, so it does nothing without a session.
                        if (uLink.Network.status != uLink.NetworkStatus.Connected)
                        {
                            dataReceiver.enabled = false;
                        }
                    }
                    
                    animator = realObject.GetComponent<Animator>();
				    uLink.NetworkView view = realObject.GetComponent<uLink.NetworkView>();
                    // Lobby effects and objects without a NetworkView are never announced; CallRpc
                    // also sends nothing unless uLink is connected.
                    if (view != null && !fxDesc.IsLobby)
                    {
                        CallRpc(view, realObject.transform.position, realObject.transform.rotation, cfg, fxDesc.CastorID, hasPrefab, fxDesc.IsBuffered, fxDesc.BoneId, fxDesc.UpgradeId ,soundSourceId);
                    }
                }

                name = realPrefab.name;
            }
            else
            {
                ILogger.Instance.Send("Prefab " + fxDesc.Name + " isn't registered", ErrorLevel.error);
            }
		}
		
        // These run even when the prefab was missing or the pool gave nothing, so Update still
        // times the request and marks it ready.
        timeToLive = fxDesc.Time;
		startTime = Time.time;
		
		destroyTime = cfg.DestroyTime;
		destroyTimeElapsed = 0;
        serverId = fxDesc.ServerId;
        clientId = fxDesc.ClientId;

        // Maps the upgrade level onto 0..1 in quarters and caps it: UpgradeId 2 gives 0.5, and 4
        // or more gives 1.0.
        upgradeCoef = Mathf.Min(1.0f, fxDesc.UpgradeId / 4.0f);
        hasUpgrade = cfg.HasUpgrade;
        saveParentHack = cfg.SaveParentHack;

		isReady = true;
	}

    /// <summary>
    /// Spawn announcement, sent through the client listener only while connected.
    /// </summary>
    private void CallRpc(uLink.NetworkView view, Vector3 position, Quaternion rotation, FxDesc cfg, uLink.NetworkViewID castorId, 
                        bool existing, bool isBuffered, int boneId, int ammoUpgrade, int soundSourceId)
    {
        if (uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            ClientRpcListener listener = INetworkManager.Instance.Client;
            listener.SendSpawnEffect(cfg.Id, castorId, view, existing, position, rotation, isBuffered, boneId, ammoUpgrade, soundSourceId);
        }
    }

    /// <summary>
    /// Destroy announcement for the given view, likewise only while connected.
    /// </summary>
    private void CallRpc(uLink.NetworkView view)
    {
        if (uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            ClientRpcListener listener = INetworkManager.Instance.Client;
            listener.SendDestroyEffect(view);
        }    
    }
    
    /// <summary>
    /// Safe to call twice: realObject is cleared at the end, so a second call does nothing.
    /// </summary>
    public virtual void Dispose()
    {
        if (realObject != null)
        {
            CallRpc(realObject.GetComponent<uLink.NetworkView>());

            if (appConfig != null)
            {
                AudioSource[] sounds = realObject.GetComponents<AudioSource>();
                for (int i = 0; i < sounds.Length; i++)
                {
                    // Sources are disabled before the object returns to the pool, so a reused
                    // instance stays silent until Create enables the chosen sound again.
                    sounds[i].enabled = false;
                }
            }

            if (fxPool != null)
            {
                fxPool.Push(name, realObject, saveParentHack);
            }

            realObject = null;
        }
    }
	
	/// <summary>
	/// A lifetime of zero means the next Update with any elapsed time starts the destroy sequence
	/// rather than ending at once.
	/// </summary>
	public void Destroy()
	{
		timeToLive = 0;
	}
	
	/// <summary>
	/// Returns true when the effect may be removed. Without an animator or with no destroy time,
	/// that happens at once. Otherwise it switches to the end state and only starts counting
	/// destroyTime once the base layer reaches "end".
	/// </summary>
	protected virtual bool BeginDestroy()
	{
		if(animator == null || destroyTime <= 0)
			return true;
		
		animator.SetBool(bornState, false);
		animator.SetBool(endState, true);
		
		// The elapsed time is only counted while the end state is playing, so a slow transition
		// delays removal instead of shortening the outro.
		if(animator.GetCurrentAnimatorStateInfo(0).IsName("Base Layer." + endState))
		{
			if(destroyTimeElapsed > destroyTime)
				return true;
			
			destroyTimeElapsed += Time.deltaTime;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns false once the effect is finished and true otherwise; before Create has completed it
	/// returns true without animating.
	/// </summary>
	public virtual bool Update()
	{
		if(!isReady)
			return true;
		
		PlayAnimation();

        if (timeToLive < 0.0f)
            return true;

        // Until the lifetime expires, born is held true and end false each frame, which counters
        // any earlier end request.
        if (Time.time - startTime > timeToLive)
        {
            if (BeginDestroy())
                return false;
        }
        else if (animator != null && destroyTime > 0)		
        {
            animator.SetBool(bornState, true);
            animator.SetBool(endState, false);			
        }
        
		return true;
	}
	
	/// <summary>
	/// Pushes the upgrade level each frame for effects configured with HasUpgrade.
	/// </summary>
	protected virtual void PlayAnimation()
	{
        if (hasUpgrade)
        {
            if (animator != null)
            {
                animator.SetFloat(upgradeState, upgradeCoef);
            }
        }
	}

    public int ServerId
    {
        get
        {
            return serverId;
        }
    }

    public string Name
	{
		get
		{
			return name;
		}
	}
	
	/// <summary>
	/// Null before creation and after Dispose.
	/// </summary>
	public Transform Transform
	{
		get
		{
			if(realObject == null)
				return null;
			
			return realObject.transform;
		}
	}
    
    public int ClientId
    {
        get
        {
            return clientId;
        }
    }

    public Vector3 Position
    {
        get
        {
            return position;
        }
    }

    /// <summary>
    /// Toggles only the "center_fx" child, not the whole effect, and mirrors the change to peers
    /// while connected.
    /// </summary>
    public void SetActive(bool isActive)
    {
        Transform centerFxTransform = Utils3D.FindTransformByName(Transform, "center_fx");
        if (centerFxTransform != null)
        {
            centerFxTransform.gameObject.SetActive(isActive);
            
            if (uLink.Network.status == uLink.NetworkStatus.Connected)
            {
                ClientRpcListener listener = INetworkManager.Instance.Client;
                uLink.NetworkView view = realObject.GetComponent<uLink.NetworkView>();
                if (view != null)
                {
                    listener.SendActivateFx(view.viewID, isActive);
                }
            }
        }
    }
}
