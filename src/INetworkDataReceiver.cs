/*
 * Base for networked behaviours. It caches the NetworkView and transform and fetches shared
 * configs lazily from the SharedGameData component on the scene object "SharedData". On uLink
 * instantiation it activates the object and reparents it, and it wraps RPC sending and logging.
 * Each config property keeps the first non-null value it finds; while SharedData is missing it
 * returns null and tries again on the next access. Subclasses change behaviour through
 * ActivateActor, GetStateSyncMode, OnInstantiate and Attach.
 */
using UnityEngine;
using System.Text;
using uLink;

class INetworkDataReceiver : uLink.MonoBehaviour
{

    /// <summary>
    /// Filled in Start, or on demand by View and SendRpc if they run first.
    /// </summary>
    protected uLink.NetworkView view;

    AppConfig mainConfig;
    ILogger logger;
    PersonsConfig personConfig;
    FxConfig fxConfig;
    ServerDatabaseManager database;
    uLink.NetworkView listener;
    ServerBirdManager birdManager;

    /// <summary>
    /// Static cache of the "NetworkInstances" object, shared by every subclass.
    /// </summary>
    private static GameObject instances = null;

    protected Transform cachedTransform;

    protected virtual void Start()
    {
        view = GetComponent<uLink.NetworkView>();
        cachedTransform = transform;

        // The result is discarded; the call only primes the static cache of the SharedData object.
        SharedData();
    }

    /// <summary>
    /// Fills cachedTransform on first use if Start has not run yet.
    /// </summary>
    protected Transform Transform
    {
        get
        {
            if (cachedTransform == null)
                cachedTransform = transform;

            return cachedTransform;
        }
    }

    public uLink.NetworkView View
    {
        get
        {
            if (view == null)
            {
                view = GetComponent<uLink.NetworkView>();
            }
            return view;
        }
    }

    /// <summary>
    /// Every lazy property follows this pattern: fetch from SharedGameData once, then reuse the
    /// stored reference.
    /// </summary>
    protected ILogger Logger
    {
        get
        {
            if (logger == null)
            {
                SharedGameData sharedData = SharedData();
                if (sharedData != null)
                    logger = sharedData.Logger;
            }
            return logger;
        }
    }

    protected AppConfig MainConfig
    {
        get
        {
            if (mainConfig == null)
            {
                SharedGameData sharedData = SharedData();
                if (sharedData != null)
                    mainConfig = sharedData.MainConfig;
            }
            return mainConfig;
        }
    }

    protected PersonsConfig PersonConfig
    {
        get
        {
            if (personConfig == null)
            {
                SharedGameData sharedData = SharedData();
                if (sharedData != null)
                    personConfig = sharedData.PersonConfig;
            }
            return personConfig;
        }
    }

    protected FxConfig FxConfig
    {
        get
        {
            if (fxConfig == null)
            {
                SharedGameData sharedData = SharedData();
                if (sharedData != null)
                    fxConfig = sharedData.FxConfig;
            }
            return fxConfig;
        }
    }

    protected ServerDatabaseManager Database
    {
        get
        {
            if (database == null)
            {
                SharedGameData sharedData = SharedData();
                if (sharedData != null)
                    database = sharedData.Database;
            }
            return database;
        }
    }

    protected uLink.NetworkView Listener
    {
        get
        {
            if (listener == null)
            {
                SharedGameData sharedData = SharedData();
                if (sharedData != null)
                    listener = sharedData.Listener;
            }
            return listener;
        }
    }

    protected ServerBirdManager BirdManager
    {
        get
        {
            if (birdManager == null)
            {
                SharedGameData sharedData = SharedData();
                if (sharedData!= null)
                    birdManager = sharedData.BirdManager;
            }
            return birdManager;
        }
    }

    /// <summary>
    /// GameObject.Find sees only active objects. A destroyed cached object compares equal to null
    /// in Unity, so a new search runs after it is gone.
    /// </summary>
    protected static GameObject FindInstances()
    {
        if (instances == null)
            instances = GameObject.Find("NetworkInstances");

        return instances;
    }

    private static GameObject sharedData;
    /// <summary>
    /// Only the game object is cached; GetComponent runs on every call. It returns null when the
    /// object is not found.
    /// </summary>
    protected static SharedGameData SharedData()
    {
        if (sharedData == null)
        {
            sharedData = GameObject.Find("SharedData");
        }

        if (sharedData != null)
        {
            return sharedData.GetComponent<SharedGameData>();
        }

        return null;
    }

    /// <summary>
    /// uLink calls this on every copy. Every copy is activated, but only copies instantiated by
    /// another player go through OnInstantiate and get reparented.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    protected void uLink_OnNetworkInstantiate(uLink.NetworkMessageInfo info)
    {
        ActivateActor();

        if (info.sender != uLink.Network.player)
        {
            OnInstantiate(info);
        }
    }

    /// <summary>
    /// Enables this behaviour, the PlaySoundController (given the config), the Animator and every
    /// AudioSource. It also applies GetStateSyncMode to the NetworkView, so subclass state must be
    /// ready before this call.
    /// </summary>
    public virtual void ActivateActor() 
    {
        enabled = true;

        PlaySoundController sound = GetComponent<PlaySoundController>();
        if (sound != null)
        {
            sound.enabled = true;
            sound.InitConfig(MainConfig);
        }

        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.enabled = true;
        }

        uLink.NetworkView view = GetComponent<uLink.NetworkView>();
        if (view != null)
        {
            view.stateSynchronization = GetStateSyncMode();
        }

        AudioSource[] sources = GetComponents<AudioSource>();
        for (int i = 0; i < sources.Length; i++)
        {
            // Reads the field, not the property, so volumes are set only when MainConfig has
            // already been resolved; the sources are enabled either way.
            if (mainConfig != null)
            {
                sources[i].volume = mainConfig.Settings.SoundValue;
            }
            sources[i].enabled = true;
        }
    }

    protected virtual void OnInstantiate(uLink.NetworkMessageInfo info)
    {
        Attach(info);
    }

    /// <summary>
    /// Parents the object under NetworkInstances; if that object is not found, the parent is left
    /// unchanged.
    /// </summary>
    protected virtual void Attach(uLink.NetworkMessageInfo info)
    {
        GameObject obj = FindInstances();
        if (obj != null)
        {
            transform.parent = obj.transform;
        }
    }

    /// <summary>
    /// Sends to an RPCMode group. Nothing is sent or logged unless the network is connected, and a
    /// missing view skips the send but not the log.
    /// </summary>
    protected void SendRpc(string name, uLink.RPCMode mode, bool log, params object[] param)
    {
        if (uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            if (view == null)
            {
                view = GetComponent<uLink.NetworkView>();
            }
            if (log)
            {
                LogSendMessage(name, param);
            }
            if (view != null)
            {
                view.RPC(name, mode, param);
            }
        }
    }

    /// <summary>
    /// Sends to a single player, with the same connection and view checks.
    /// </summary>
    protected void SendRpc(string name, uLink.NetworkPlayer player, bool log, params object[] param)
    {
        if (uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            if (view == null)
            {
                view = GetComponent<uLink.NetworkView>();
            }
            if (log)
            {
                LogSendMessage(name, param);
            }
            if (view != null)
            {
                view.RPC(name, player, param);
            }
        }
    }

    /// <summary>
    /// Off by default; subclasses that stream state override it.
    /// </summary>
    public virtual uLink.NetworkStateSynchronization GetStateSyncMode()
    {
        return uLink.NetworkStateSynchronization.Off;
    }

    protected void LogCommand(string name, uLink.NetworkMessageInfo info, params object[] param)
    {
        if (Logger != null)
        {
            // Transmission time is the local network clock minus the sender's timestamp; for
            // example, 10250 − 10200 gives 50 ms.
            ulong sendTime = uLink.Network.timeInMillis - info.timestampInMillis;

            if (param.Length > 0)
            {
                StringBuilder sb = ObjectPoolSB.GetObject();
                for (int i = 0; i < param.Length; i++)
                {
                    if (i < param.Length - 1)
                    {
                        sb.AppendFormat("{0}, ", param[i].ToString());
                    }
                    else
                    {
                        sb.Append(param[i].ToString());
                    }
                }
                Logger.Send("[->] " + name + ": " + sb.ToString() + " " + string.Format("[Transmission time = {0}]", sendTime.ToString()), ErrorLevel.info);
                ObjectPoolSB.Back(sb);
            }
            else
            {
                Logger.Send("[->] " + name + " " + string.Format("[Transmission time = {0}]", sendTime.ToString()), ErrorLevel.info);
            }
        }
    }

    /// <summary>
    /// Logs outgoing calls with "[&lt;-]"; "InstancePing" is never logged, and nothing is written
    /// while Logger is null.
    /// </summary>
    protected void LogSendMessage(string name, params object[] param)
    {
        if (name == "InstancePing")
        {
            return;
        }
        if (Logger != null)
        {
            if (param.Length > 0)
            {
                StringBuilder sb = ObjectPoolSB.GetObject();
                for (int i = 0; i < param.Length; i++)
                {
                    if (i < param.Length - 1)
                    {
                        sb.AppendFormat("{0}, ", param[i].ToString());
                    }
                    else
                    {
                        sb.Append(param[i].ToString());
                    }
                }
                Logger.Send("[<-] " + name + ": " + sb.ToString(), ErrorLevel.info);
                ObjectPoolSB.Back(sb);
            }
            else
            {
                Logger.Send("[<-] " + name, ErrorLevel.info);
            }
        }
    }
}
