/*
 * Connects an instance game server to two networks: a uLink server for game clients and, when
 * started by uZone, a peer-to-peer endpoint and connector to a lobby peer. Init subscribes
 * handlers to events from the game manager, statistics, person behaviours and game events. Those
 * handlers forward data either to clients through SendRpc or to the lobby through networkP2P.
 * Incoming [RPC] methods from clients and the lobby read and change the shared
 * instanceGameManager, database and playerId counter. Init must run before StartServer and before
 * clients connect, because the uLink callbacks use the managers it stores.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using uLink;
using UnityEngine;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.InstanceServer;
using soldalio.raldedor.PlayServer;
using MonoBehaviour = uLink.MonoBehaviour;
using Network = uLink.Network;
using NetworkConnectionError = uLink.NetworkConnectionError;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using NetworkPlayer = uLink.NetworkPlayer;
using NetworkView = uLink.NetworkView;
using NetworkViewID = uLink.NetworkViewID;
using RPC = UnityEngine.RPC;
using RPCMode = uLink.RPCMode;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
[RequireComponent(typeof(NetworkView))]
internal class ServerRpcListener : MonoBehaviour
{
	/// <summary>
	/// Fallback listen port. It is used only when the process was not started by uZone or uZone's
	/// port is -1.
	/// </summary>
	private const int NETWORK_PORT = 4585;
	private const int MAX_CONNECTIONS = 20;
	/// <summary>
	/// Passed as the NAT flag to Network.InitializeServer in both branches of StartServer.
	/// </summary>
	private const bool USE_NAT = false;

	AppConfig config;
	private ILogger logger;
	private NetworkManager networkManager;
	private NetworkView view;
	
	private ServerDatabaseManager database;
	private ServerBirdManager birdManager;
	private InstanceGameManager instanceGameManager;
	private PerformanceStatisticsManager performanceStatisticsManager;
	
	/// <summary>
	/// Counter for client-facing ids. uLink_OnPlayerConnected and ApplyHologramRequest each read it
	/// and then increment it, so every call gets a new value, starting at 0.
	/// </summary>
	private int playerId;

	/// <summary>
	/// Logins refused at approval. OnBlockLogin and LoginKick add to it and nothing removes
	/// entries, so a blocked login stays out for the life of this component.
	/// </summary>
	private List<int> _blockedLogins;

	/// <summary>
	/// Lobby peer that all networkP2P calls target, assigned in TestPeerConnectRPC. Before that it
	/// keeps its initial value, which some handlers compare with NetworkPeer.unassigned before
	/// sending.
	/// </summary>
	private NetworkPeer lobby;

	/// <summary>
	/// Stores the collaborators and subscribes handlers to their events. A null instanceGameManager
	/// or performanceStatisticsManager skips those subscriptions, but GameStatistics and
	/// ServerPersonBehaviour events are always subscribed. Calling Init twice adds every handler
	/// twice, so each event would then be forwarded twice.
	/// </summary>
	public void Init(AppConfig config, ILogger logger, NetworkManager networkManager, ServerDatabaseManager database, ServerBirdManager birdManager, InstanceGameManager instanceGameManager, PerformanceStatisticsManager performanceStatisticsManager)
	{
		this.config = config;
		this.logger = logger;
		this.networkManager = networkManager;
		this.database = database;
		this.birdManager = birdManager;
		this.instanceGameManager = instanceGameManager;
		this.performanceStatisticsManager = performanceStatisticsManager;
		
		if (instanceGameManager != null)
		{
			instanceGameManager.OnStopGame += SendStopGameInfo;
			instanceGameManager.OnGameClear += NotifyLobbyAboutInstanceClear;
			instanceGameManager.SyncStatistic += SendGameStatisticsToLobby;
			instanceGameManager.SendGuildWarResult += SendGuildWarResult;
			instanceGameManager.SyncPerson += SyncPersonToLobby;
			// InstanceEvents is a static event source, subscribed only when an instance game
			// manager is present.
			InstanceEvents.OnQuestUpdate += SyncQuest;
		}
		
		if (performanceStatisticsManager != null)
		{
			performanceStatisticsManager.OnUpdatePerformanceStatisticInfo += SendPerformanceStatisticInfo;
		}

		var gameStatistics = GameStatistics.Instance;
		gameStatistics.OnStatisticChange += SendStatistics;
		gameStatistics.OnChangeMedal += SendChangeMedal;
		gameStatistics.OnKillNotofication += OnKillNotification;
		gameStatistics.OnCanRemove += OnCanRemove;
		ServerPersonBehaviour.OnAchievementUpdate += OnAchievementUpdate;
		ServerPersonBehaviour.OnUpdateStatisticInfo += OnUpdateStatisticInfo;
		ServerPersonBehaviour.OnKillActionInFirstSession += OnKillActionInFirstSession;
		ServerPersonBehaviour.OnBlockLogin += OnBlockLogin;

		// Created here rather than at declaration, so uLink_OnPlayerApproval and the block
		// handlers depend on Init having run.
		_blockedLogins = new List<int>();

		if (database != null && database.dataCollections != null)
		{
			GameEventManager gem = database.dataCollections.GetGameEventManager();
			if (gem != null)
				gem.OnCompleteEvent += OnCompleteEvent;
		}
	}

    /// <summary>
    /// Sends a client RPC only while uLink reports Connected; otherwise the call is silently
    /// dropped. The NetworkView is looked up once and cached in view, and RequireComponent keeps
    /// one on this object.
    /// </summary>
    private void SendRpc(string name, RPCMode mode, params object[] param)
    {
        if (Network.status == NetworkStatus.Connected)
        {
            if (view == null)
            {
                view = GetComponent<NetworkView>();
            }
            if (view != null)
            {
                view.RPC(name, mode, param);
            }
        }
    }

    /// <summary>
    /// Same as the RPCMode overload, but sends to one NetworkPlayer; used for per-client answers.
    /// </summary>
    private void SendRpc(string name, NetworkPlayer player, params object[] param)
    {
        if (Network.status == NetworkStatus.Connected)
        {
            if (view == null)
            {
                view = GetComponent<NetworkView>();
            }
            if (view != null)
            {
                view.RPC(name, player, param);
            }
        }
    }


    // Sent to the server when it has been successfully intialized. 
    // This is a default uLink message. 
    void uLink_OnServerInitialized()
	{
	}
	
	/// <summary>
	/// Opens the client server, preferring the port supplied by uZone. Logging and P2P setup are
	/// skipped when Init received a null logger or config.
	/// </summary>
	public void StartServer()
	{
		if (logger != null)
		{
			logger.Send("Server is started...");
			logger.Send("ticket = " + ServerStartGameManager.ticket);
			logger.Send("levelName = " + ServerStartGameManager.levelName);
		}
		
		// A port of -1 is treated as unset, so the fixed NETWORK_PORT is used instead.
		if (uZone.Instance.wasStartedByuZone && uZone.Instance.port != -1)
		{
			Network.InitializeServer(MAX_CONNECTIONS, uZone.Instance.port, USE_NAT);
		}
		else
		{
			Network.InitializeServer(MAX_CONNECTIONS, NETWORK_PORT, USE_NAT);	
		}

		if (config != null)
		{
			AddP2PNetworkComponent(config);
		}
    }

	/// <summary>
	/// Adds the peer-to-peer components only under uZone, because the listen port is derived from
	/// uZone's port. Example: port 7100 with a shift of 10 listens on 7110, and an interval of 5000
	/// in config becomes 5 seconds for the connector.
	/// </summary>
	private void AddP2PNetworkComponent(AppConfig cfg)
	{
		if (uZone.Instance.wasStartedByuZone)
		{
			uLinkNetworkP2P networkP2P = gameObject.AddComponent<uLinkNetworkP2P>();
			networkP2P.peerType = cfg.P2PSelfConnect_type;
			networkP2P.peerName = cfg.P2PSelfConnect_type;
			networkP2P.comment = cfg.P2PSelfConnect_type;
			networkP2P.incomingPassword = cfg.P2PSelfConnect_pwd;
			networkP2P.listenPort = uZone.Instance.port + cfg.P2PSelfConnect_shiftport;
			networkP2P.maxConnections = cfg.P2PSelfConnect_maxConnections;
			// RPCs arriving over P2P are dispatched to this game object. This is how the lobby
			// reaches the [RPC] methods below that take NetworkP2PMessageInfo.
			networkP2P.rpcReceiver = RPCReceiver.ThisGameObject;

			uLinkP2PConnector connector = gameObject.AddComponent<uLinkP2PConnector>();
			connector.host = cfg.P2PLobbyConnect_host;
			connector.port = cfg.P2PLobbyConnect_port;
			connector.incomingPassword = cfg.P2PLobbyConnect_pwd;
			connector.interval = cfg.P2PLobbyConnect_interval / 1000f;
			connector.connectingTimeout = 1.0f;
		}
	}
	
	// Sent to the server when a player disconnects. This function cleans up 
	// after that player. 
	void uLink_OnPlayerDisconnected(NetworkPlayer player )
	{
	    if (logger != null)
		{			
			logger.Send("Cleaning up after player " + player.ipAddress);				
		}
		
		// The game manager is updated first. Then uLink's buffered RPCs, owned objects and
		// instantiates for this player are purged.
		instanceGameManager.removePlayer(player);
		
	    Network.RemoveRPCs( player );
	    Network.DestroyPlayerObjects( player );
	    Network.RemoveInstantiates( player );
		
		// A statistics disconnect is recorded only during a started game, with the login looked up
		// by the player handle.
		if (instanceGameManager.state == InstanceGameManager.GameState.Started)
		{
			LobbyLogin login = instanceGameManager.getLogin(player);
			if (login != null)
			{
				GameStatistics.Instance.OnDisconnect(login.loginId);
			}
		}
	}
	
	/// <summary>
	/// Runs on the game manager's stop event. It sends final statistics with bStop true, which also
	/// pushes per-player results to the lobby, then tells the lobby this ticket's instance is
	/// stopping.
	/// </summary>
	private void SendStopGameInfo()
	{
		SendStatistics(GameStatistics.Instance, true);
		networkP2P.RPC("InstanceStopping", lobby, ServerStartGameManager.ticket);
	}
	
	/// <summary>
	/// Forwards one rating update to the lobby, with enums cast to int for the P2P call. It is also
	/// passed as the callback to GameStatistics.UpdateResult.
	/// </summary>
	private void OnUpdateStatisticInfo(LobbyLogin login, int targetLoginId, bool bKiller, int xp, bool bDead, XPSource source, GameType gameType, bool updatePersonGlobalstat)
	{
		if (login != null)
		{
			networkP2P.RPC("UpdateRatingInfo", lobby, login.loginId, targetLoginId, (int)login.personType, login.FullPersonName, bKiller, xp, bDead, (int)source, (int)gameType, login.Person.SkillId, updatePersonGlobalstat);
		}
	}
	
	private void OnKillActionInFirstSession(bool bKill, int killerLoginId, int killerType, int victimLoginId, int victimType, string levelName, int itemId, Vector3 victimPosition, Vector3 killerPosition, bool isFirstSession)
	{
		networkP2P.RPC("KillActionInFirstSession", lobby, bKill, killerLoginId, killerType, victimLoginId, victimType, levelName, itemId, victimPosition, killerPosition, isFirstSession);
	}
	
	private void OnCanRemove(int loginId, bool canRemove)
	{
		// The ticket is included so the lobby receives this instance's ticket with every removal
		// notice.
		networkP2P.RPC("CanRemoveNotify", lobby, ServerStartGameManager.ticket, loginId, canRemove);
	}
	
	/// <summary>
	/// Medal and kill notices go only to the owner of the attacker's NetworkView.
	/// </summary>
	private void SendChangeMedal(NetworkView attacker, int medalCount)
	{
        SendRpc("ChangeMedal", attacker.owner, medalCount);
	}
	
	private void OnKillNotification(NetworkView attacker, bool isKill, int exp, int series)
	{
        SendRpc("KillNotification", attacker.owner, isKill, exp, series);
	}
	
	private void SendStatistics(GameStatistics gs)
	{
		SendStatistics(gs, false);
	}
	
	/// <summary>
	/// Broadcasts statistics to all other connections. It returns early when the statistics object
	/// locks sending or this object has no networkView.
	/// </summary>
	private void SendStatistics(GameStatistics gs, bool bStop)
	{	
		if (gs.LockstatistickSend)
		{
			return;
		}
		
		if (networkView == null)
		{
			if (logger != null)
			{			
				logger.Send( "SendStatistics... networkView = null");				
			}
			return;
		}
		
		int time = instanceGameManager.LeftTime;

		if (bStop)
		{
			// On stop, each result is reported to the lobby through OnUpdateStatisticInfo before
			// the broadcast.
			gs.UpdateResult(OnUpdateStatisticInfo);
		}
		
		// Default used when the database or its collections are missing.
		int resurrectPrice = 10;
		if (database != null && database.dataCollections != null)
		{
			resurrectPrice = database.dataCollections.ResurrectPrice;
		}
		// Seconds left in the local day. At 18:00 TimeOfDay is 64800 seconds, giving 86400 - 64800
		// = 21600.
		int secondsTillMidnight = 86400 - (int)DateTime.Now.TimeOfDay.TotalSeconds;

        SendRpc("SendStatistic", RPCMode.Others, gs, time, resurrectPrice, secondsTillMidnight);
	}
	
	/// <summary>
	/// Finds the login from the owner of the person's NetworkView. It syncs achievement progress to
	/// the lobby only when the person returns parameters for that achievement.
	/// </summary>
	private void OnAchievementUpdate(ServerPersonBehaviour spb, int AchievementId)
	{
		NetworkView nw = spb.GetComponent<NetworkView>();
		if (nw != null)
		{
			LobbyLogin login = spb.GetLobbyLoginByNetworkPlayer(nw.owner);
			if (login != null)
			{
				// Persons are indexed by the behaviour's PersonType.
				LobbyPerson person = login.persons[spb.PersonType];
				bool bNew;
				int progress;
				if (person.GetAchievementParams(AchievementId, out bNew, out progress))
				{
					networkP2P.RPC("AchievementSync", lobby, login.loginId, spb.PersonType , AchievementId, bNew, progress);
				}
			}
		}
	}
	
	private void SyncQuest(LobbyLogin login, IQuest quest)
	{
		networkP2P.RPC("QuestSync", lobby, login.loginId, quest.progress, quest.Id);
	}

	private void SyncPersonToLobby(ServerPersonBehaviour spb)
	{ 
		// Builds one personItemInfos snapshot from the game manager and the person, and sends it
		// as a single argument.
		personItemInfos spi = new personItemInfos(instanceGameManager, spb);
		networkP2P.RPC("SyncPerson", lobby, spi);
	}

	private void SendGameStatisticsToLobby(GameStatistics gs, int forLoginId)
	{
		// Sends the current game type along with the statistics for the given login.
		networkP2P.RPC("SyncGameStats", lobby, gs, forLoginId, GameTypeManager.CurrentGameType);
	}
	
	private void SendGuildWarResult(int guild1, int guild2, int result)
	{
		networkP2P.RPC("GuildWarResult", lobby, guild1, guild2, result);
	}
	
	private void NotifyLobbyAboutInstanceClear()
	{
		networkP2P.RPC("InstanceClear", lobby, ServerStartGameManager.ticket);
	}
	
	private void SendPerformanceStatisticInfo(PerformanceStatisticInfo psi)
	{
		if (networkP2P != null)
		{
			networkP2P.RPC("PerformanceStatistic", lobby, psi, ServerStartGameManager.ticket);
		}
	}
	
	// Sent to the server before a player is connected. 
	void uLink_OnPlayerApproval(NetworkPlayerApproval approval)
	{
		// Login data is read in order: a string ticket first, then an int loginId. The client must
		// write them in that order, and a missing value is denied with IncorrectParameters.
		string ticket;
		if (!approval.loginData.TryRead<string>(out ticket))
		{
			if (logger != null)
			{			
				logger.Send("Client connection attempt was denied, no ticket", ErrorLevel.warning);				
			}

			approval.Deny(NetworkConnectionError.IncorrectParameters);
			return;
		}
		
		int loginId;
		if (!approval.loginData.TryRead<int>(out loginId))
		{
			if (logger != null)
			{			
				logger.Send("Client connection attempt was denied, no loginId", ErrorLevel.warning);				
			}
			
			approval.Deny(NetworkConnectionError.IncorrectParameters);
			return;
		}
		
		// check if instance is not started
		if (instanceGameManager == null ||
			instanceGameManager.state == InstanceGameManager.GameState.Stopped ||
			instanceGameManager.state == InstanceGameManager.GameState.Stopping ||
			instanceGameManager.state == InstanceGameManager.GameState.WaitingLobbyAnswer ||
			instanceGameManager.state == InstanceGameManager.GameState.ErrorStop)
		{
			if (logger != null)
			{			
				logger.Send("Client connection attempt was denied, instance not ready", ErrorLevel.warning);				
			}
			
			// Offsets from UserDefined1 give the client separate custom codes: +1 here for an
			// instance that is not ready, +2 below for a blocked login.
			approval.Deny(NetworkConnectionError.UserDefined1 + 1);
			return;
		}
		
		// check if ticket is valid
		if (ServerStartGameManager.ticket != ticket)
		{
			if (logger != null)
			{
				logger.Send("Client connection attempt was denied, invalid ticket");
			}

			approval.Deny(NetworkConnectionError.ConnectionBanned);
			return;
		}

		//check if there's no such loginid
		if (instanceGameManager != null)
		{
			if (instanceGameManager.getLoginById(loginId) == null)
			{
				if (logger != null)
				{
					logger.Send("instanceGameManager.getLoginById(loginId) == null");
				}

				approval.Deny(NetworkConnectionError.ConnectionBanned);
				return;
			}
		}

		// Checked last, so a blocked login with a bad ticket gets ConnectionBanned rather than the
		// blocked code.
		if (_blockedLogins.Contains(loginId))
		{
			if (logger != null)
			{
				logger.Send("Client connection attempt was denied. login - blocked");
			}

			approval.Deny(NetworkConnectionError.UserDefined1 + 2);
			return;
		}
		
		if (logger != null)
		{			
			logger.Send("Client is approved.");				
		}
		// loginId is stored on the connection and read back as player.localData in
		// uLink_OnPlayerConnected.
		approval.localData = loginId;
		approval.Approve();
	}
	
	// Sent to the server when a player connects. 
	void uLink_OnPlayerConnected(NetworkPlayer player )
	{
		if (logger != null)
		{			
			logger.Send("Player is connected " + player.ipAddress);				
		}
		
		// Registers the player, then links it to the loginId stored during approval.
		instanceGameManager.addPlayer(player);
		
		// The cast relies on approval having stored an int in localData.
		int loginId = (int)player.localData;
		instanceGameManager.OnLoginEnterGame(loginId, player);
		
		// Spawn position
        Vector3 spawnPosition = Vector3.zero;
        Quaternion spawnRotation = Quaternion.identity;
		if (database != null)
		{
			// The respawn point is chosen from the login's team and its previous point, then
			// recorded as the new last point for the next spawn.
			int prevRespawnPointId = instanceGameManager.GetLastRespawnPointId(loginId);
			ServerDatabaseManager.RespawnInfo newRespawnPoint = database.GetRndRespawnPoint(instanceGameManager.getTeamId(loginId), prevRespawnPointId, instanceGameManager);

			if (logger != null)
			{
				logger.Send("SetRespawnPoint " + newRespawnPoint.pointId.ToString());
			}
			
			instanceGameManager.SetRespawnPoint(loginId, newRespawnPoint.pointId);
			
			spawnPosition = newRespawnPoint.pos;
			// Only the yaw is set, so angle 90 gives Quaternion.Euler(0, 90, 0). Without a
			// database the player spawns at the origin with identity rotation.
			spawnRotation  = Quaternion.Euler(0f, newRespawnPoint.angle, 0f);
		}

        // The player gets playerId before it is incremented, so the first connection receives 0
        // and the next one 1.
        SendRpc("OnPlayerConnectedToServer", player, playerId, spawnPosition, spawnRotation);

		instanceGameManager.setPlayerId(player, playerId);
		
		playerId++;

		networkP2P.RPC("LoginEnterInstance", lobby, loginId);
	}
	

	/// <summary>
	/// Creates a bird only when networkView and birdManager exist and the attacker's view id still
	/// resolves to a NetworkView.
	/// </summary>
	[RPC]
	private void SpawnBird(int birdId, NetworkViewID attackerId, Vector3 position, int birdRank)
	{
		if (networkView != null && birdManager != null)
		{
			NetworkView attacker = NetworkView.Find(attackerId);
			if (attacker != null)
			{
				birdManager.CreateBird(position, attackerId, networkView, networkManager, birdRank, birdId);
			}
		}
	}
	
	[RPC]
	private void OnEndAttackBird(int birdId, NetworkViewID targetId, NetworkViewID attackerId)
	{
		if (birdManager != null)
		{
			birdManager.EndAttackBird(birdId, targetId, attackerId);
		}
	}

	/// <summary>
	/// Called by the lobby over P2P. gameId is only logged; the login and team go to the game
	/// manager.
	/// </summary>
	[RPC]
	private void UpdateLogin(int gameId, int teamId, LobbyLogin login, NetworkP2PMessageInfo info)
	{
		if (logger != null)
		{			
			logger.Send("UpdateLogin gameid = " + gameId.ToString() + " teamId = " + teamId.ToString() + " loginid = " + login.loginId.ToString() + " name = " + login.FullPersonName + " from " + info.sender);				
		}

		instanceGameManager.UpdateLogin(login, teamId);
	}
	
	/// <summary>
	/// Adds the login, passing replaceId through, then confirms to the sending peer rather than to
	/// the stored lobby.
	/// </summary>
	[RPC]
	private void AddPersonToGame(int gameId, int teamId, LobbyLogin login, int replaceId, NetworkP2PMessageInfo info)
	{
		if (logger != null)
		{			
			logger.Send("AddPersonToGameRPC gameid = " + gameId.ToString() + " teamId = " + teamId.ToString() + " loginid = " + login.loginId.ToString() + " name = " + login.FullPersonName + " from " + info.sender);				
		}
		
		instanceGameManager.AddLogin(login, teamId, replaceId);
		
		networkP2P.RPC("AddPersonToGameConfirm", info.sender, gameId, login.loginId);
	}
	
	/// <summary>
	/// First P2P contact. The sender becomes the lobby for all later lobby calls, and the reply
	/// carries this instance's ticket.
	/// </summary>
	[RPC]
	private void TestPeerConnectRPC(string text, NetworkP2PMessageInfo info)
	{
		if (logger != null)
		{			
			logger.Send("TestPeerConnectRPC " + text + " from " + info.sender);				
		}
		lobby = info.sender;
		networkP2P.RPC("PeerAuth", info.sender, ServerStartGameManager.ticket);
	}
	
	/// <summary>
	/// Loads the group and the maximum game time, then answers the sender with the group's game id.
	/// </summary>
	[RPC]
	private void InitLoginList(SubscribeManager.GroupInfo group, int gameTime, NetworkP2PMessageInfo info)
	{
		if (logger != null)
		{			
			logger.Send("InitLoginList gameid = " + group.gameId.ToString() + " personCount =  " + group.PersonCount.ToString() + " from " + info.sender);				
		}
		
		instanceGameManager.InitGroup(group);
		instanceGameManager.SetMaxGameTime(gameTime);
		networkP2P.RPC("InitLoginListAnswer", info.sender, group.gameId);
	}
	
	/// <summary>
	/// Takes an id from the same counter as connecting players, so hologram ids and player ids
	/// never repeat within this component.
	/// </summary>
	[RPC]
	private void ApplyHologramRequest(NetworkMessageInfo info)
	{
        SendRpc("ApplyHologramResponse", info.sender, playerId);
		playerId++;
	}
	
	/// <summary>
	/// Always answers the client with Pong, echoing pingId and time. Only in a started game is the
	/// ping also counted in statistics and forwarded to the lobby with the game type.
	/// </summary>
	[RPC]
	private void InstancePing(int id, int pingId, float time, NetworkMessageInfo info)
	{
		if (instanceGameManager != null && instanceGameManager.state == InstanceGameManager.GameState.Started)
		{
			LobbyLogin login = instanceGameManager.getLogin(info.sender);
			if (login != null)
			{
				GameStatistics.Instance.OnPing(login.loginId);
			}
			
			networkP2P.RPC("PingLoginFromInstance", lobby, id, (int)instanceGameManager.GameType);
		}
		
        SendRpc("Pong", info.sender, pingId, time);
	}

	[RPC]
	private void DailyQuestRequest(NetworkMessageInfo info)
	{
		// Requests from senders with no login are ignored.
		LobbyLogin login = instanceGameManager.getLogin(info.sender);
		if (login == null)
			return;

		// Counts down from the quest list's CreateTime. If it was created 3600 seconds ago, 86400
		// - 3600 = 82800, and the client receives 82801.
		int secondsTillMidnight = 86400 - (int)((DateTime.Now - login.quests.CreateTime).TotalSeconds);

        SendRpc("DailyQuestAnswer", info.sender, secondsTillMidnight + 1, login.quests.GetDailyQuestList(login, database.dataCollections));
	}
	
	/// <summary>
	/// Forwards the settings to the lobby only when the sender has a login and the lobby peer is
	/// assigned.
	/// </summary>
	[RPC]
	private void SettingsSave(string settings, NetworkMessageInfo info)
	{
		if (logger != null)
		{
			logger.Send("RPC SettingsSave: settings = " + settings, ErrorLevel.info);
		}
		
		if (instanceGameManager != null)
		{
			LobbyLogin login = instanceGameManager.getLogin(info.sender);
			if (login != null && !lobby.Equals(NetworkPeer.unassigned))
			{
				networkP2P.RPC("InstanceSettingsSave", lobby, login.loginId, settings);
			} 
		}
		else
		{
			if (logger != null)
			{
				logger.Send(  "ServerRpcListener.SaveSettings().. instanceGameManager = null" );
			}
		}
	}
	
	[RPC]
	private void HitPlasmaBird(int birdId, NetworkViewID attackerId, Vector3 position, NetworkMessageInfo info)
	{
		if (birdManager != null)
		{
			NetworkView attacker = NetworkView.Find(attackerId);
			if (attacker != null)
			{
				ServerPersonBehaviour spb = attacker.GetComponent<ServerPersonBehaviour>();
				if (spb != null)
				{
					int turretTime;
					// GetBirdRank also fills turretTime. A rank of -1 means no bird is created,
					// and the turret is removed whenever turretTime is 1 or less, whether or not a
					// bird spawned.
					int birdRank = spb.GetBirdRank(out turretTime);
                    if (logger != null)
                    {
                        logger.Send("HitPlasmaBird attacker = " + attackerId.ToString() + " position = " + position.ToString() + " birdRank = " + birdRank.ToString());
                    }
					if (birdRank != -1)
					{
						birdManager.CreateBird(position, attackerId, networkView, networkManager, birdRank, birdId);
					}
					if (turretTime <= 1)
					{
						spb.RemoveTurret();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Records the turret id on the attacker's person behaviour; unknown view ids are ignored.
	/// </summary>
	[RPC]
	private void OnSpawnTurret(int id, NetworkViewID attackerId, NetworkMessageInfo info)
	{
		NetworkView attacker = NetworkView.Find(attackerId);
		if (attacker != null)
		{
			ServerPersonBehaviour spb = attacker.GetComponent<ServerPersonBehaviour>();
			if (spb != null)
			{
				spb.SetTurretId(id);
			}
		}
	}
	
	/// <summary>
	/// Builds a shop list filtered for this login and tutorialAmmo. ShopItems gets -1 in the two
	/// places where ShopItemsRequest passes a person type and filter id.
	/// </summary>
	[RPC]
	private void RespawnShopItemRequest(int tutorialAmmo, NetworkMessageInfo info)
	{
		LobbyLogin login = instanceGameManager.getLogin(info.sender);
		if (login != null)
		{
			LobbyPerson person = login.Person;
			if (person != null)
			{
				List<ShopItem> items = database.dataCollections.GetRespawnShopFilters(login, tutorialAmmo);
				ShopItems respawnShopItems = new ShopItems(-1, -1);
				respawnShopItems.Items = items;

                SendRpc("RespawnShopItemAnswer", info.sender, respawnShopItems);
			}
		}
	}
	
	/// <summary>
	/// The purchase itself is done by the lobby. This method only forwards it, and the result comes
	/// back in ByItemOnInstanceAnswer.
	/// </summary>
	[RPC]
	private void BuyItemRequest(int id, bool isGold, bool autoTake, bool isTutorial, bool isLocation, NetworkMessageInfo info)
	{
		if (logger != null)
		{
			logger.Send("BuyItemRequest from " + info.sender + " id = " + id.ToString() + " isGold = " + isGold.ToString() + " autoTake = " + autoTake.ToString());
		}

		// Location purchases are dropped while location pricing is disabled.
		if (isLocation && !RemoteXmlConfig.EnabledLocationPrice) return;

		LobbyLogin login = instanceGameManager.getLogin(info.sender);
		if (login != null)
		{
			networkP2P.RPC("ByItemOnInstance", lobby, login.loginId, id, isGold, autoTake, isTutorial, isLocation);
		}
	}
	
	[RPC]
	private void PaymentXml(PricePointInfos ppi, NetworkP2PMessageInfo info)
	{
		if (database != null && database.dataCollections != null)
		{
			// Each entry maps a key to an int and string pair, which are passed unpacked to
			// OnPriceInfoReceived.
			foreach (KeyValuePair<string, KeyValuePair<int, string>> kp in ppi.pricePoints)
			{
				database.dataCollections.OnPriceInfoReceived(kp.Key, kp.Value.Key, kp.Value.Value);
			}
		}
	}
	
	[RPC]
	private void ShopItemsRequest(int id, string priceType, string currency, NetworkMessageInfo info)
	{
		LobbyLogin login = instanceGameManager.getLogin(info.sender);
		if (login != null)
		{
			LobbyPerson person = login.Person;
			if (person != null)
			{
				List<ShopItem> items = database.dataCollections.GetShopItemsByFilterId(id, priceType, currency, login);
				ShopItems shopItems = new ShopItems((int)login.personType, id);
				shopItems.Items = items;

                SendRpc("ShopItemsAnswer", info.sender, shopItems);
			}
		}
	}
	
	
	/// <summary>
	/// Builds the same filtered list as ShopItemsRequest but answers with ShowConfirmResponse.
	/// </summary>
	[RPC]
	private void ShowConfirmRequest(int id, string priceType, string currency, NetworkMessageInfo info)
	{
		LobbyLogin login = instanceGameManager.getLogin(info.sender);
		if (login != null)
		{
			LobbyPerson person = login.Person;
			if (person != null)
			{
				List<ShopItem> items = database.dataCollections.GetShopItemsByFilterId(id, priceType, currency, login);
				ShopItems shopItems = new ShopItems((int)login.personType, id);
				shopItems.Items = items;

                SendRpc("ShowConfirmResponse", info.sender, shopItems);
			}
		}
	}
	
	/// <summary>
	/// Each non-empty string reloads its part of the configuration; null or empty ones leave the
	/// current setting in place. Both the general and the shop xml notify the game manager of a
	/// shop change, so it may be told twice in one call.
	/// </summary>
	[RPC]
	private void RemoteXml(string xml, string shopxml, string questxml, string promotionxml, NetworkP2PMessageInfo info)
	{
		if (!string.IsNullOrEmpty(xml))
		{
			RemoteXmlConfig.Init(xml, database.dataCollections);
			instanceGameManager.OnShopXmlChange();
		}
		
		if (!string.IsNullOrEmpty(shopxml))
		{
			database.dataCollections.InitRemoteShoop(shopxml);
			instanceGameManager.OnShopXmlChange();
		}

		if (!string.IsNullOrEmpty(questxml))
		{
			database.dataCollections.InitQuestConfig(questxml);
		}

		if(!string.IsNullOrEmpty(promotionxml))
		{
			database.dataCollections.InitPromotion(promotionxml);
		}
	}

	
	/// <summary>
	/// Applies a lobby purchase result to the buyer, and the new balances are always sent first.
	/// With count 0 or more and a matching class, ammo, birds of the selected rank or a selected
	/// elixir are added, the client gets BuyItemAnswer with 0, and the method returns. Every other
	/// path ends at the final BuyItemAnswer carrying the lobby's error, including count below 0 or
	/// an item that fits no case.
	/// </summary>
	[RPC]
	private void ByItemOnInstanceAnswer(int loginId, int itemId, int count, bool autoTake, int gold, int diamonds, int error, NetworkP2PMessageInfo info)
	{
		if (logger != null)
		{
			logger.Send("ByItemOnInstanceAnswer loginId = " + loginId.ToString() + " itemId = " + itemId.ToString() + " count = " + count.ToString() + " diamonds = " + diamonds.ToString() + " autoTake = " + autoTake.ToString() + " error = " + error.ToString());
		}
		
		if (instanceGameManager != null && database != null)
		{
			LobbyLogin login = instanceGameManager.getLoginById(loginId);
			ServerDataCollections dataManager = database.dataCollections;
			Item itemFromDB = dataManager.GetItemById(itemId);
			
			if (login != null && itemFromDB != null)
			{
				ServerPersonBehaviour person = instanceGameManager.GetInstancePersonByLoginId(login.loginId);
				if (person != null)
				{
					NetworkView pnw = person.GetComponent<NetworkView>();
					if (pnw != null)
					{
                        SendRpc("OnMoneyChange", pnw.owner, gold, diamonds);
					}
					
					PersonType personType = login.personType;
					
					if (count >= 0)
					{					
						// Items requiring PersonType.General fit any class.
						if (itemFromDB.requireClass == personType || itemFromDB.requireClass == PersonType.General)
						{
							LobbyPerson personForUpgrade = login.Person;
							if (personForUpgrade != null)
							{
								switch (itemFromDB.itemType)
								{
								case ItemType.FreeResurrect:
									// Resurrects only a dead person, then breaks out to the final
									// answer carrying the lobby's error value.
									if (person != null && person.bDead)
									{
										person.Resurrect();
									}
									break;
								
								case ItemType.Ammo:
									ItemAmmo ammo = itemFromDB as ItemAmmo;
									ItemAmmo ammoFromDB = dataManager.GetItemById(personForUpgrade.selectedAmmoId) as ItemAmmo;
									
									if (ammo != null)
									{
										if (autoTake)
										{
											dataManager.OnTakeItem(itemId, login);
										}

										personForUpgrade.AddAmmo(itemId, count);
										
										// Magazine size is weapon capacity plus bonus: a capacity
										// of 30 with a bonus of 5 reloads up to 35.
										int maxMagazine = person.Weapon.MagazineCapacity + person.GetBonus(Stats.MagazineCapacity);
										person.ReloadAmmo(personForUpgrade, maxMagazine, true);
										
										person.bChangeItems = true;

                                        if (pnw != null)
                                        {
                                            SendRpc("BuyItemAnswer", pnw.owner, 0, itemId);
                                        }										
										return;
										
									}
									break;
									
								case ItemType.SecondAmmo:
									ItemBird bird = itemFromDB as ItemBird;
									
									// Birds are added only when the bought rank equals the
									// selected rank; otherwise the error answer is sent.
									if (bird != null && personForUpgrade.selectedBirdsRank == bird.Rank)
									{
										personForUpgrade.AddBirds(personForUpgrade.selectedBirdsRank, count);
										
										if (autoTake)
										{
											dataManager.OnTakeItem(itemId, login);
										}
										
										person.bChangeItems = true;
										person.OnBirdCountChange( personForUpgrade );

                                        if (pnw != null)
                                        {
                                            SendRpc("BuyItemAnswer", pnw.owner, 0, itemId);
                                        }	
										return;
									}
									break;

								case ItemType.Elixir:
                                    ItemElixir elixir = itemFromDB as ItemElixir;
                                    if (elixir != null)
                                    {
                                        // The elixir must be the selected health or the selected
                                        // energy one. The matching bottle type is refreshed with
                                        // the login's new count.
                                        if (login.selectedHPElixir == itemId)
										{
											login.AddElixir(itemId, count);
											if (autoTake)
											{
												dataManager.OnTakeItem(itemId, login);
											}

											person.bChangeItems = true;

											person.OnBottleChangeCount(PotionType.Health, 0, login.elixirCount(itemId));
											
											if ( pnw != null )
                                            {
                                                SendRpc("BuyItemAnswer", pnw.owner, 0, itemId);
                                            }
											return;
                                    	}
                                        else if (login.selectedEnergyElixir == itemId)
                                        {
											login.AddElixir(itemId, count);
											if (autoTake)
											{
												dataManager.OnTakeItem(itemId, login);
											}

											person.bChangeItems = true;

											person.OnBottleChangeCount(PotionType.Energy, 0, login.elixirCount(itemId));
											if (pnw != null)
                                            {
                                                SendRpc("BuyItemAnswer", pnw.owner, 0, itemId);
                                            }
											return;
										}
                                	}
									break;
                                	}
								}
							}
						}
						
					// Reached when no case returned early; reports the lobby's error code with the
					// item id.
					if (pnw != null)
					{
                        SendRpc("BuyItemAnswer", pnw.owner, error, itemId);
					}
				}
				
			}
		}
	}
	
	[RPC]
	private void OnImmediateRessurect(NetworkMessageInfo info)
	{
		if (logger != null)
		{
			logger.Send("OnImmediateRessurect from " + info.sender);
		}
		
		// -1 means no resurrect item is configured, and nothing is sent.
		int itemResurrectId = -1;
		if (database != null && database.dataCollections != null)
		{
			itemResurrectId = database.dataCollections.ResurrectItemId;
		}

		if (itemResurrectId != -1)
		{
			LobbyLogin login = instanceGameManager.getLogin(info.sender);
			if (login != null)
			{
				// Buys the resurrect item through the lobby like BuyItemRequest, with every flag
				// false.
				networkP2P.RPC("ByItemOnInstance", lobby, login.loginId, itemResurrectId, false, false, false, false);
			}
		}
	}
	
	[RPC]
	private void RatingPosition(int loginId, int personType, int position, int guild_position)
	{
		if (logger != null)
		{
			logger.Send("RatingPosition loginId = " + loginId.ToString() + " personType = " + personType.ToString() + " position = " + position.ToString() + " guild_position = " + guild_position);
		}
		
		if (instanceGameManager != null)
		{
			LobbyLogin login = instanceGameManager.getLoginById(loginId);
			
			if (login != null)
			{
				ServerPersonBehaviour person = instanceGameManager.GetInstancePersonByLoginId(login.loginId);
				if (person != null)
				{
					NetworkView pnw = person.GetComponent<NetworkView>();
					if (pnw != null)
					{
						// countable_game is false for game types that RemoteXmlConfig ignores in
						// rating.
						bool countable_game = !RemoteXmlConfig.IgnorInRating(GameTypeManager.CurrentGameType);
                        SendRpc("UpdateRating", pnw.owner, position, guild_position, countable_game);
					}
				}
			}
		}
	}
	
	[RPC]
	private void CheatFinishGame()
	{
		// Acts only when config allows cheats.
		if (config != null && config.AllowCheat && instanceGameManager != null)
		{
			instanceGameManager.cheatFinishGame();
		}
	}

	/// <summary>
	/// Notifies the player's client if the person is on this instance. It syncs to the lobby only
	/// once a lobby peer is assigned.
	/// </summary>
	private void OnCompleteEvent(LobbyLogin login, int eventId, bool first)
	{
		if (login != null)
		{			
			if (logger != null)
			{
				logger.Send(  "OnPartnerEventCompleted eventId = " + eventId.ToString() + " first = " + first.ToString());
			}
			
			ServerPersonBehaviour person = instanceGameManager.GetInstancePersonByLoginId(login.loginId);
			if (person != null)
			{
				NetworkView pnw = person.GetComponent<NetworkView>();
				if (pnw != null)
				{
                    SendRpc("OnPartnerEventCompleted", pnw.owner, eventId, first);
				}
			}

			if (!lobby.Equals(NetworkPeer.unassigned))
			{
				networkP2P.RPC("PartnerEventSync", lobby, login.loginId, eventId);
			}
		}
	}
	
	[RPC]
	private void CheaterBusted(NetworkMessageInfo info)
	{
		if (instanceGameManager != null)
		{
			LobbyLogin login = instanceGameManager.getLogin(info.sender);
			if (login != null)
			{
				// Reports the sender with SpeedHack and 10 minutes. It does not add the login to
				// _blockedLogins.
				networkP2P.RPC("CheaterBusted", lobby, login.loginId, LoginBlockReason.SpeedHack, 10);
			}
		}
	}

	/// <summary>
	/// SpeedHack blocks return at once and are neither listed nor reported. Other reasons block the
	/// login at approval and are reported to the lobby when the login is on this instance.
	/// </summary>
	public void OnBlockLogin(int loginId, LoginBlockReason reason, int minutes)
	{
		if (reason == LoginBlockReason.SpeedHack)
		{
			return;
		}

		_blockedLogins.Add(loginId);

		if (instanceGameManager != null)
		{
			LobbyLogin login = instanceGameManager.getLoginById(loginId);
			if (login != null)
			{
				networkP2P.RPC("CheaterBusted", lobby, loginId, reason, minutes);
			}
		}
	}

	[RPC]
	private void LoginKick(int loginId, NetworkP2PMessageInfo info)
	{
		// Blocked first so the login cannot be approved again. Its connection is then closed, and
		// its RPCs and objects are purged as in the disconnect handler.
		_blockedLogins.Add(loginId);

		ServerPersonBehaviour person = instanceGameManager.GetInstancePersonByLoginId(loginId);
		if (person != null)
		{
			NetworkView pnw = person.GetComponent<NetworkView>();
			NetworkPlayer player = pnw.owner;

			Network.CloseConnection(player, true);

			Network.RemoveRPCs(player);
			Network.DestroyPlayerObjects(player);
			Network.RemoveInstantiates(player);
		}
	}

	[RPC]
	private void ChatMessageRequest(int viewId, string message, NetworkMessageInfo info)
	{
        // Relays the message unchanged to all other connections; viewId is passed through without
        // checks.
        SendRpc("ChatMessageAnswer", RPCMode.Others, viewId, message);
	}
	
	[RPC]
	private void FriendGroupInvite(int loginId, int groupId, string json, GameType gameType, NetworkP2PMessageInfo info)
	{
		if (logger != null)
		{
			logger.Send("FriendGroupInvite loginId = " + loginId.ToString() + " groupId = " + groupId.ToString() + " json = " + json + " gameType = " + gameType.ToString());
		}
		
		if (instanceGameManager != null && database != null)
		{
			// Delivered only when that login's person is on this instance.
			ServerPersonBehaviour person = instanceGameManager.GetInstancePersonByLoginId(loginId);
			if (person != null)
			{
				NetworkView pnw = person.GetComponent<NetworkView>();
				if (pnw != null)
				{
                    SendRpc("FriendGroupInviteRecieve", pnw.owner, loginId, groupId, json, gameType);
				}
			}
		}		
	}
	
	[RPC]
	private void OnGuildInviteRecieveToInstance(int loginId, int masterLoginId, string personName, int personType, string guildName, NetworkP2PMessageInfo info)
	{
		if (instanceGameManager != null && database != null)
		{
			ServerPersonBehaviour person = instanceGameManager.GetInstancePersonByLoginId(loginId);
			if (person != null)
			{
				NetworkView pnw = person.GetComponent<NetworkView>();
				if (pnw != null)
				{
                    // The true argument is sent as a constant flag to the client.
                    SendRpc("OnGuildInviteRecieve", pnw.owner, masterLoginId, personName, personType, true, guildName);
				}
			}
		}		
	}
	
	[RPC]
	private void OnGuildInviteRequestRecieveToInstance(int loginId, int inviteloginId, string personName, int personType, NetworkP2PMessageInfo info)
	{
		if (instanceGameManager != null && database != null)
		{
			ServerPersonBehaviour person = instanceGameManager.GetInstancePersonByLoginId(loginId);
			if (person != null)
			{
				NetworkView pnw = person.GetComponent<NetworkView>();
				if (pnw != null)
				{
                    SendRpc("OnGuildInviteRequestRecieve", pnw.owner, inviteloginId, personName, personType, true);
				}
			}
		}		
	}
	
	[RPC]
	private void LocationFriendInvite(int loginId, NetworkMessageInfo info)
	{
		// Self-invites are ignored, and the sender's own login is the inviter.
		LobbyLogin login = instanceGameManager.getLogin(info.sender);
		if (login != null && loginId != login.loginId)
		{
			CheckInviteRequest(login.loginId, loginId);
		}
	}
	
	/// <summary>
	/// Asks the lobby only when a lobby is known and the local friend list allows the invite. The
	/// reply arrives in CheckInviteAnswer.
	/// </summary>
	private void CheckInviteRequest(int loginId, int invitedLoginId)
	{
		if (!lobby.Equals(NetworkPeer.unassigned))
		{
			if (instanceGameManager.LocationFriends.CanInvite(loginId, invitedLoginId))
			{
				networkP2P.RPC("CheckInviteRequest", lobby, loginId, invitedLoginId);
			}
		}
	}
	
	[RPC]
	private void CheckInviteAnswer(int loginId, int invitedLoginId, bool canInvite)
	{
		// CanInvite is checked again because the lobby reply arrives later. The invite is then
		// created and both sides are told: the inviter sees Invited, the invitee sees Recieved
		// plus an invite with the inviter's name and type.
		if (canInvite && instanceGameManager.LocationFriends.CanInvite(loginId, invitedLoginId))
		{
			instanceGameManager.LocationFriends.CreateInvite(loginId, invitedLoginId);
			
			ServerPersonBehaviour person = instanceGameManager.GetInstancePersonByLoginId(loginId);
			if (person != null)
			{
				NetworkView pnw = person.GetComponent<NetworkView>();
				if (pnw != null)
				{
                    SendRpc("LocationFriendStatusChange", pnw.owner, invitedLoginId, LocationFriendStatus.Invited);
				}
			}
			
			ServerPersonBehaviour person2 = instanceGameManager.GetInstancePersonByLoginId(invitedLoginId);
			if (person2 != null)
			{
				NetworkView pnw2 = person2.GetComponent<NetworkView>();
				if (pnw2 != null)
				{
                    SendRpc("LocationFriendStatusChange", pnw2.owner, loginId, LocationFriendStatus.Recieved);
					if (person != null)
					{
                        SendRpc("LocationFriendInviteReceive", pnw2.owner, loginId, person.PersonName, person.PersonType);
					}
				}
			}
		}
	}
	
	[RPC]
	private void LocationFriendRecieve(int loginId, NetworkMessageInfo info)
	{
		// loginId is the inviter, and HaveInvite checks for its invite to the sender.
		LobbyLogin login = instanceGameManager.getLogin(info.sender);
		if (login != null && loginId != login.loginId)
		{
			// On success both players see Friends, and the lobby is asked to make them friends
			// when it is assigned.
			if (instanceGameManager.LocationFriends.HaveInvite(loginId, login.loginId, true))
			{
				ServerPersonBehaviour person = instanceGameManager.GetInstancePersonByLoginId(loginId);
				if (person != null)
				{
					NetworkView pnw = person.GetComponent<NetworkView>();
					if (pnw != null)
					{
                        SendRpc("LocationFriendStatusChange", pnw.owner, login.loginId, LocationFriendStatus.Friends);
					}
				}
				
				ServerPersonBehaviour person2 = instanceGameManager.GetInstancePersonByLoginId(login.loginId);
				if (person2 != null)
				{
					NetworkView pnw2 = person2.GetComponent<NetworkView>();
					if (pnw2 != null)
					{
                        SendRpc("LocationFriendStatusChange", pnw2.owner, loginId, LocationFriendStatus.Friends);
					}
				}
				
				if (!lobby.Equals(NetworkPeer.unassigned))
				{
					networkP2P.RPC("MakeFriends", lobby, loginId, login.loginId);
				}
			} 
		}
	}
}
