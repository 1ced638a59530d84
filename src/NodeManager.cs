/*
 * Keeps a connection to the uZone master server and asks it to start game server instances for
 * player groups, tracking each instance by a generated ticket. InitUZoneClient registers event
 * handlers and makes the first connect. After that, Update, called every frame, retries the
 * connection every few seconds while it is down and drives the instance collection's cleanup once
 * a minute. GetInstanceForGame first tries to hand a group an idle, authenticated instance with
 * the same level and game type. Otherwise it registers a new ticket and sends a start request, and
 * the request's callbacks attach the process handle to that ticket's record.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.CommonServerData;
using Assets.Scripts;
using System.Linq;


class NodeManager : IGameManager
{
    private ServerDataCollections serverDataCollection;
	private AppConfig cfg;
    /// <summary>
    /// Starts as NotInited and stays there when InitUZoneClient gets a null config, which keeps
    /// Update from ever attempting a reconnect.
    /// </summary>
    private ConnectionState state = ConnectionState.NotInited;
    /// <summary>
    /// Minimum gap in seconds of Time.time between reconnect attempts; with 3, a failure handled at
    /// 10.0 s allows the next try once Time.time passes 13.0.
    /// </summary>
    private int reconnectTimeout = 3; //second
    private float lastReconnectTime = 0;

    /// <summary>
    /// Two clocks used to spot stalls: lastLogTime follows Unity's game time, while dtLastLogTime
    /// follows the wall clock.
    /// </summary>
    private float lastLogTime = 0;
    private DateTime dtLastLogTime = DateTime.Now;
    public override void Update()
    {
        // Runs at most once per second of game time; if more than 2000 ms of wall-clock time
        // passed since the previous check, the loop was stalled and a warning is logged. Example:
        // two checks that are 1.1 s apart in game time but 2500 ms apart on the wall clock produce
        // a warning.
        if (lastLogTime + 1.0f < Time.time)
        {
            lastLogTime = Time.time;
            int ms = (int)DateTime.Now.Subtract(dtLastLogTime).TotalMilliseconds;
            dtLastLogTime = DateTime.Now;
            if (Logger != null && ms > 2000)
                Logger.Send("NodeManager.Update(). Long Update", "time = " + lastLogTime.ToString() + " DateTime.milliseconds = " + ms.ToString(), ErrorLevel.warning);
        }
        // Instance cleanup runs even before the master connection is set up.
        instanceCollection.Update();
        if (state == ConnectionState.NotInited){ return; }
        // Retries only when disconnected, with no attempt in flight, after the gap has elapsed and
        // with an address known. ConnectFail and Connected both count as not in flight, so a
        // failed attempt and a later drop both lead to a new try.
        if (uZone.InstanceManager.isConnected == false && state != ConnectionState.Connecting && lastReconnectTime + reconnectTimeout < Time.time &&
             string.IsNullOrEmpty(masterServerIP) == false && this.masterServerPort != 0)
        {
            if (Logger != null)
                Logger.Send("ReConnecting to uZone Master server at " + masterServerIP + ":" + masterServerPort, ErrorLevel.warning);
            // Set to Connecting before the call so later frames skip the retry until OnConnected
            // or OnConnectFailed changes the state.
            this.state = ConnectionState.Connecting;
            this.lastReconnectTime = Time.time;
            uZone.InstanceManager.Connect(masterServerIP, this.masterServerPort, OnConnected, OnConnectFailed);
        }
    }
	/// <summary>
	/// The master address is stored for Update's reconnects; lastReconnectTime is left at 0 here,
	/// so a failed first attempt can be retried as soon as game time passes three seconds.
	/// </summary>
	public void InitUZoneClient(AppConfig cfg)
    {
        // Registering events.
        uZone.InstanceManager.Initialize(new uZone.InstanceManager.GlobalEvents()
        {
            onNodeConnected = OnNodeConnected,
            onNodeDisconnected = OnNodeDisconnected,
            onInstanceStarted = OnInstanceStarted,
            onInstanceStopped = OnInstanceStopped,
            onInstanceStateChanged = OnInstanceStateChange,
        });

        // With a null config nothing connects and state stays NotInited.
        if (cfg != null)
        {
            masterServerIP = cfg.MasterServerIP;
            masterServerPort = cfg.MasterServerPort;
            if (Logger != null)
                Logger.Send("Connecting to uZone Master server at " + masterServerIP + ":" + masterServerPort);
            this.state = ConnectionState.Connecting;
            uZone.InstanceManager.Connect(masterServerIP, this.masterServerPort, OnConnected, OnConnectFailed);
        }
    }

    void OnNodeConnected(uZone.Node node)
    {
        if (Logger != null)
            Logger.Send("NodeManager.OnNodeConnected" + node.ToString());
    }

    void OnNodeDisconnected(uZone.Node node)
    {
        if (Logger != null)
            Logger.Send("NodeManager.OnNodeDisconnected" + node.ToString());
    }

    void OnInstanceStarted(uZone.InstanceProcess instance)
    {
        if (Logger != null)
            Logger.Send("NodeManager.OnInstanceStarted" + instance.ToString());
    }

    void OnInstanceStopped(uZone.InstanceProcess instance)
    {
        if (Logger != null)
            Logger.Send("NodeManager.OnInstanceStopped" + instance.ToString());
    }

    void OnInstanceStateChange(uZone.InstanceProcess instance, uZone.InstanceState originalState)
    {
        if (Logger != null)   
            Logger.Send("NodeManager.OmInstanceStateChange" + instance.ToString() + ", state = " + originalState.ToString());
    }

    void OnConnectFailed(uZone.ConnectRequest request)
    {
        if (Logger != null)
            Logger.Send("Failed to connect to the server, error=" + request.GetError());
        // Leaving Connecting lets Update retry after the timeout.
        state = ConnectionState.ConnectFail;
    }

    /// <summary>
    /// Both level lookups pass straight to the server data collection, one with preferredName and
    /// the other with ignorName.
    /// </summary>
    public string GetLevelName(GameType gameType, string preferredName)
    {
        return serverDataCollection.GetRandomLevel(gameType, preferredName);
    }

	public string GetLevelName2(GameType gameType, string ignorName)
	{
		return serverDataCollection.GetRandomLevel2(gameType, ignorName);
	}
	
	/// <summary>
	/// Ends either with the group attached to a reused instance, or with a new ticket registered
	/// and, when connected, a start request sent; the reused instance's handle and ticket are not
	/// passed back to the caller.
	/// </summary>
	public void GetInstanceForGame(SubscribeManager.GroupInfo group)
	{
        string ticket;
        uZone.InstanceProcess instance = null;
        // GetInstanceForGroup already claims the idle instance by attaching the group, so nothing
        // is left to do here.
        if (instanceCollection.GetInstanceForGroup(group, out instance, out ticket))
        {
            return;
        }
			
		uZone.InstanceOptions options = new uZone.InstanceOptions(cfg.InstanceServerName); 
        string logFile;
        Guid guid = Guid.NewGuid();
        // The N format gives hex digits without hyphens, so the ticket is a single token in both
        // the file name and the command line.
        ticket = guid.ToString("N"); // 32 chars
        // Example: with folder logs the file is logs/<ticket>.txt; with an empty folder it is just
        // <ticket>.txt.
        logFile = string.IsNullOrEmpty(cfg.InstanceServerLogsFolder) ? ticket + ".txt" : string.Format("{0}/{1}.txt", cfg.InstanceServerLogsFolder, ticket);

        // The instance receives its ticket, level, log path, version and numeric game type on the
        // command line; the ticket is the key that OnRPCAuth and the start callbacks later look
        // up.
        options.commandLine += "-ticket " + ticket + " -level " + group.LevelName + " -logFile " + logFile + " -ver " + cfg.Version + " -gameType " + (int)group.gameType;

        // Registered before the start request so that UpdateInstanceInfo in the success callback
        // finds the ticket; the entry is added even when the request below is not sent.
        instanceCollection.AddInstanceInfo(ticket, group);

        if (uZone.InstanceManager.isConnected)
        {
            // The lambdas capture this call's group and ticket, so each callback updates its own
            // record.
            uZone.InstanceManager.StartInstance(
            options,
            uZone.NodeSelectionMode.ServerSide,
            (uZone.StartInstanceRequest req) => { onStartInstanceSuccess(req, group, ticket, group.LevelName); },
            (uZone.StartInstanceRequest req) => { onStartInstanceError(req, group, ticket, group.LevelName); }
            );
        }
        else
        {
            if (Logger != null)
                Logger.Send("Request for instance create not sent... InstanceManager.isConnected = false");
        }
	}

    /// <summary>
    /// Per-ticket record. A null groupInfo means the instance is free for reuse, and a peer still
    /// unassigned means it has not authenticated yet; levelName and gameType are fixed at creation
    /// and are used to match later groups.
    /// </summary>
    public class OneInstanceInfo
    {
        public SubscribeManager.GroupInfo groupInfo  = null;
        public uZone.InstanceProcess instance = null;
        public uLink.NetworkPeer peer;
        public string ticket;
        public string levelName;
        public GameType gameType;

        public OneInstanceInfo(string ticket, SubscribeManager.GroupInfo gi, string levelName)
        {
            this.ticket = ticket; groupInfo = gi;this.levelName = levelName; gameType = gi.gameType;
        }

        /// <summary>
        /// True only while a group is attached and that group's zalipla flag is set;
        /// RemoveOldInstance stops such entries.
        /// </summary>
        public bool bNeedStopInstance()
        {
            return groupInfo != null && groupInfo.zalipla;
        }

        public void SetInstance(uZone.InstanceProcess inst) { instance = inst; }
        public void SetPeer(uLink.NetworkPeer peer) { this.peer = peer; }

        internal void Clear(SubscribeManager subscribeManager, ILogger logger)
        {
            // Asks the subscribe manager to remove the group before detaching it; without a
            // subscribe manager the group is only detached.
            if (groupInfo != null && subscribeManager != null)
            {  
                subscribeManager.RemoveGroup(groupInfo); 
            }
            groupInfo = null; 
        }
        /// <summary>
        /// Detaches without calling RemoveGroup on the subscribe manager; OnRemoveGroup uses it.
        /// </summary>
        internal void ClearGroup() 
		{
			groupInfo = null; 
		}

        /// <summary>
        /// Releases the group first, then stops the process if a handle was ever attached. A
        /// failing Stop is logged and swallowed, so cleanup loops go on to the next entry.
        /// </summary>
        internal void Stop(SubscribeManager subscribeManager, ILogger logger, string ticket)
        {
            this.Clear(subscribeManager, logger);
            if (instance != null)
            {
                try
                {
                    instance.Stop();
                }
                catch (Exception ex)
                {
                    if (logger != null)
                        logger.Send("Instance.Stop() [" + ticket + "] ex = " + ex.ToString());
                }
            }
        }
    }
	
	/// <summary>
	/// Ticket-keyed store of instance records. The logger and subscribe manager are static, so all
	/// collections share them; they stay null until SetLogger and SetSubscribeManager are called,
	/// and until then Stop skips logging and group removal.
	/// </summary>
	public class InstanceCollection
	{
		private Dictionary<string, OneInstanceInfo> instanceList = new Dictionary<string, OneInstanceInfo>();
        private static ILogger logger;

        private float lastInstanceCheck = 0;
		
		internal static void SetLogger(ILogger log)
		{
            logger = log;
		}
        static SubscribeManager subscribeManager = null;
        internal static void SetSubscribeManager(SubscribeManager subscribe)
        {
            subscribeManager = subscribe;
        }
		public void Update()
		{
            // Runs cleanup at most once per 60 s of game time.
            if (lastInstanceCheck + 60 < Time.time)
            {
                lastInstanceCheck = Time.time;

                RemoveOldInstance();
            }
		}

        /// <summary>
        /// Counts entries that have both a process handle and an authenticated peer; entries still
        /// waiting for either are left out.
        /// </summary>
        public int GetRunningInstanceCount()
        {
            int Count = 0;
            foreach (var instance in instanceList.Values)
                if (instance.instance != null && instance.peer != uLink.NetworkPeer.unassigned)
                    Count++;
            return Count;
        }
		
		private void RemoveOldInstance()
		{
			// Tickets are gathered first and removed in a second pass, because removing from a
			// Dictionary while enumerating it throws.
			List<string> removeList = new  List<string>();

            foreach(var item in instanceList)
			{
                if (item.Value.bNeedStopInstance())  
                    removeList.Add(item.Key);
            }
            for (int i = 0; i < removeList.Count; i++)
            {
                string remove_ticket = removeList[i];
                if (instanceList.ContainsKey(remove_ticket))
                {
                    var v = instanceList[remove_ticket];
                    if (v != null)
                        v.Stop(subscribeManager, logger, remove_ticket);
                    instanceList.Remove(remove_ticket);
                }
            }
		}

        internal int Count(){ return instanceList.Count; }
        /// <summary>
        /// Matches by reference and returns the first record holding this exact group object, or
        /// null if none does.
        /// </summary>
        internal OneInstanceInfo GetInstanceInfoForGroup(SubscribeManager.GroupInfo groupInfo)
        {
            foreach (var info in instanceList.Values)
                if (info.groupInfo == groupInfo)
                    return info;

            return null;
        }
		
		public bool GetInstanceForGroup(SubscribeManager.GroupInfo gi, out uZone.InstanceProcess inst, out string ticket)
		{
            inst = null;
            ticket = "";

            foreach (var one in instanceList.Values)
            {
                // Reusable means no group attached, already authenticated, the same level name
                // and the game type the instance was started with (its -gameType picks its rules).
                // The first match is claimed by attaching the group.
                if (one.groupInfo == null && one.peer != uLink.NetworkPeer.unassigned && one.levelName == gi.LevelName && one.gameType == gi.gameType)
                {
                    one.groupInfo = gi;//record using
                    inst = one.instance;
                    ticket = one.ticket;
                    return true;
                }
            }
			return false;
		}
		
		public void AddInstanceInfo(string ticket, SubscribeManager.GroupInfo gi)
		{
			// The indexer overwrites any record already stored under this ticket; level and game
			// type are copied from the group here and never change afterwards.
			instanceList[ticket] = new OneInstanceInfo(ticket, gi, gi.LevelName);
		}
		
		public void UpdateInstanceInfo(string ticket, uZone.InstanceProcess inst)
		{
			if (instanceList.ContainsKey(ticket))
			{
				instanceList[ticket].SetInstance(inst);
			}
		}

		/// <summary>
		/// Returns null both for an unknown ticket and for a known one whose instance is currently
		/// free.
		/// </summary>
		public SubscribeManager.GroupInfo getInstanceGroup(string ticket)
		{
			if (instanceList.ContainsKey(ticket))
			{
				return instanceList[ticket].groupInfo;
			}
			return null;
		}
		
		/// <summary>
		/// Unknown tickets are ignored; once the peer is set, the record counts as running and can
		/// be reused.
		/// </summary>
		public void OnRPCAuth(string ticket, uLink.NetworkPeer peer)
		{
            if (instanceList.ContainsKey(ticket))
            {
                instanceList[ticket].SetPeer(peer);
            }
		}		
		
		/// <summary>
		/// Stops the instance, removes its group from the subscribe manager and forgets the ticket;
		/// an unknown ticket does nothing.
		/// </summary>
		public void OnInstanceClear(string ticket)
		{
			if (instanceList.ContainsKey(ticket))
			{
                OneInstanceInfo one = instanceList[ticket];
                if (one != null)
                {
                    one.Stop(subscribeManager, logger, ticket);
                }
				instanceList.Remove(ticket);
			}
		}

        /// <summary>
        /// Matches by gameId rather than by reference and detaches only the first match. The record
        /// stays in the list and, if it is authenticated, becomes reusable through
        /// GetInstanceForGroup.
        /// </summary>
        internal void OnRemoveGroup(SubscribeManager.GroupInfo gi)
        {
            foreach (var one in instanceList.Values)
            {
                if (one.groupInfo != null && one.groupInfo.gameId == gi.gameId)
                {
                    one.ClearGroup();
                    break;
                }
            }
        }

        /// <summary>
        /// Only flags the group; the record and its group link stay until OnInstanceClear or
        /// cleanup removes them.
        /// </summary>
        internal void OnInstanceStopping(string ticket)
        {
            if (instanceList.ContainsKey(ticket))
            {
                var one = instanceList[ticket];
                if (one != null && one.groupInfo != null)
                {
                    one.groupInfo.InstanceStopped = true;
                }
            }
        }
    }

    private int masterServerPort = 0;
    private string masterServerIP = string.Empty;
    public InstanceCollection instanceCollection = new InstanceCollection();
    public NodeManager(AppConfig cfg, ServerDataCollections db, ILogger logger):base(logger)
	{
        serverDataCollection = db;
		this.cfg = cfg;
	}
	
	private enum ConnectionState
    {
        NotInited=1,
        Connecting,
        Connected,
        ConnectFail,
    }



    private void OnConnected(uZone.ConnectRequest request)
    {
        this.state = ConnectionState.Connected;
    }

    /// <summary>
    /// A null handle leaves the record without a process, so it is never counted as running and
    /// Stop has nothing to stop.
    /// </summary>
    private void onStartInstanceSuccess(uZone.StartInstanceRequest req, object obj, string ticket, string levelName)
    {
        uZone.InstanceProcess instanceHandle = req.GetInstance();
        if (instanceHandle != null)
        {
            instanceCollection.UpdateInstanceInfo(ticket, instanceHandle);
        }
    }

    private void onStartInstanceError(uZone.StartInstanceRequest req, object obj, string ticket, string levelName)
    {
        if (Logger != null)
            Logger.Send("onStartInstanceError " + ticket);
    }

    internal OneInstanceInfo getInstanceInfoForGroup(SubscribeManager.GroupInfo groupInfo)
    {
        return instanceCollection.GetInstanceInfoForGroup(groupInfo);
    }

    /// <summary>
    /// Counts every record, including ones still starting, free or unauthenticated.
    /// </summary>
    internal void getStats(out int instance_count)
    {
        instance_count = this.instanceCollection.Count();
    }
}
