/*
 * Runs one game instance as a state machine that Update advances each frame. InitGroup loads the
 * lobby's group, and the first OnLoginEnterGame starts the clock. When time runs out, StoppingGame
 * publishes statistics and drops the group; after a grace period StopGame disconnects every
 * player, then the lobby is notified and ErrorStop quits after a delay. It also keeps the lobby
 * roster, network-player-to-login maps, connected players, live persons and respawn points. The
 * owner hooks in through the SyncStatistic, SyncPerson, OnGameClear and OnStopGame callbacks, and
 * members that read group assume InitGroup has run.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.InstanceServer;
using UnityEngine;
using uLink;
using uZone;
using Jboy;
using NetworkPlayer = uLink.NetworkPlayer;
using NetworkView = uLink.NetworkView;
using Network = uLink.Network;

internal class InstanceGameManager : IGameManager
{   
	public enum GameState
	{
		ServerStarted,
		WaitingGroup,
		WaitingFirstPlayer,
		Started,
		Stopping,
		Stopped,
		WaitingLobbyAnswer,
		ErrorStop
	}

    /// <summary>
    /// Seconds, compared with Time.time in Update: 30 * 60 = 1800, so a server still waiting for
    /// its group or first player gives up after half an hour.
    /// </summary>
    const float LimitWaitTime = 30*60;
    ServerDataCollections database;
    /// <summary>
    /// Set to 0 in the constructor and not changed in this class, so the wait limit counts from
    /// Time.time zero rather than from the last state change.
    /// </summary>
    float startTime;

    /// <summary>
    /// Game length in seconds; MaxGameTimeMs multiplies by 1000, so the default 300 gives 300000
    /// ms.
    /// </summary>
    int m_gameTime = 5 * 60;	// –≤—Ä–µ–º—è –∏–≥—Ä—ã
    /// <summary>
    /// This delay and the next are milliseconds measured with DateTime.Now, unlike SyncTimeout,
    /// which is seconds of Time.time.
    /// </summary>
    int StoppingTimeoutMs = 15000;	// –≤—Ä–µ–º—è –∫–æ—Ç–æ—Ä–æ–µ –¥–∞–µ–º –∏–≥—Ä–æ–∫–∞–º –Ω–∞ –¥–æ–∏–≥—Ä—ã–≤–∞–Ω–∏–µ
    int StoppedTimeoutMs = 5000;	// –≤—Ä–µ–º—è –ø–æ —Å–ª–µ –∫–æ—Ç–æ—Ä–æ–≥–æ –æ–ø–æ–≤–µ—â–∞–µ–º –ª–æ–±–±–∏ –ø—Ä–æ –∫–æ–Ω–µ—Ü –∏–≥—Ä—ã
    /// <summary>
    /// Seconds between the periodic online check, roster cleanup and person sync while Started.
    /// </summary>
    float SyncTimeout = 1f;

    public GameState state;

    /// <summary>
    /// Shared by the whole instance through the LocationFriends property; its records are not
    /// cleared when a game stops.
    /// </summary>
    LocationFriends m_locationFriends = new LocationFriends();

    public InstanceGameManager(ILogger logger, ServerDataCollections db) : base(logger)
    {
        database = db;
        startTime = 0f;
        serverMap = new Map(logger);
    }

    public Assets.Scripts.InstanceServer.LocationFriends LocationFriends
    {
        get { return m_locationFriends; }
    }

    /// <summary>
    /// Logs only in team and guild modes, where both team lists must be non-null; the output looks
    /// like "Team1 : 5, 7, Team2 : 9".
    /// </summary>
    private void LogTeam() {
        if (Logger != null)
        {
            if (group.gameType == GameType.TeamMode || group.gameType == GameType.GuildMode)
            {
                string team1 = string.Empty;
                for (int i = 0; i < group.team1List.Count; i++) {
                    if (i != 0) {
                        team1 += ", ";
                    }
                    team1 += group.team1List[i];
                }
                string team2 = string.Empty;
                for (int i = 0; i < group.team2List.Count; i++) {
                    if (i != 0) {
                        team2 += ", ";
                    }
                    team2 += group.team2List[i];
                }

                Logger.Send("Team1 : " + team1 + ", Team2 : " + team2);
            }
        }
    }

    public ServerBoosterManager serverBoosterManager;
    public SubscribeManager.GroupInfo group;
    public Map serverMap;
    public delegate void StatisticSyncDelegate(GameStatistics gs, int forLoginId);
    public StatisticSyncDelegate SyncStatistic;
    public Action<int, int, int> SendGuildWarResult;
	public delegate void OnGameClearHandler();
    public OnGameClearHandler OnGameClear;
    public delegate void SyncPersonDelegate(ServerPersonBehaviour spb);
    public SyncPersonDelegate SyncPerson;
	float lastSyncTime;

	public delegate void OnStopGameHandler();
	public event OnStopGameHandler OnStopGame;

    public GameType GameType
    {
        get
        {
            return group.gameType;
        }
    }

	/// <summary>
	/// DateTime.MinValue marks "not set"; LeftTime returns 0 while dtGameStarted still holds it.
	/// </summary>
	DateTime dtGameStarted = DateTime.MinValue;	// 00 - –≤—Ä–µ–º—è

	DateTime dtGameStopping = DateTime.MinValue;	// 00 - –≤—Ä–µ–º—è
	DateTime dtGameQuit = DateTime.MinValue;	// 00 - –≤—Ä–µ–º—è
	DateTime dtGameStopped = DateTime.MinValue;	// 00 - –≤—Ä–µ–º—è

    /// <summary>
    /// Last respawn point per login id. StoppingGame clears it, and CheckLoginsLoaded and
    /// RemoveLogin prune single logins.
    /// </summary>
    Dictionary<int, int> lastRespawnPoint = new Dictionary<int, int>();
    /// <summary>
    /// Keyed by NetworkPlayer.id; unlike loginIdByNetworkPlayer, it is not cleared in StopGame.
    /// </summary>
    Dictionary<int, int> playerIds = new Dictionary<int, int>();

    /// <summary>
    /// Stamps every roster entry with the current Time.time so CheckLoginsLoaded can later drop
    /// players who never loaded within 60 seconds, then waits for the first player.
    /// </summary>
    internal void InitGroup(SubscribeManager.GroupInfo group)
    {
		this.group = group;
        // –§–∏–∫—Å–∏—Ä—É–µ–º –≤—Ä–µ–º—è –ø–æ–ª—É—á–µ–Ω–∏—è –∑–∞–ø—Ä–æ—Å–∞ –æ—Ç –õ–æ–±–±–∏, —á—Ç–æ –±—ã –ø–æ—Ç–æ–º –ø–æ–¥—á–∏—Å—Ç–∏—Ç—å —Ç–µ—Ö –∫—Ç–æ –∑–∞—à–µ–ª –Ω–µ –≤–æ–≤—Ä–µ–º—è.
        for (int i = 0; i < group.groupPersons.Count; i++) {
            group.groupPersons[i].login.notifyTimeAboutEnterGame = Time.time;
        }
        
		state = GameState.WaitingFirstPlayer;
        if (Logger != null)
        {
            Logger.Send("InitGroup StartLogin log");
            foreach (var item in group.groupPersons)
            {
                Logger.Send(item.ToString());
            }
            Logger.Send("InitGroup StopLogin log");
        }

        LogTeam();
    }

	public void SetMaxGameTime(int time)
	{
		m_gameTime = time;
	}

	public int MaxGameTimeMs
	{
		get { return m_gameTime * 1000; }
	}

	/// <summary>
	/// Remaining game time in ms, clamped at 0. It is 0 before the game starts and -1 in Survival.
	/// Example: with 300000 ms max and 120 s elapsed, it returns 180000.
	/// </summary>
	public int LeftTime
	{
		get
		{
			if (state != GameState.Started)
			{
				return 0;
			}
			if (dtGameStarted == DateTime.MinValue)
			{
				return 0;
			}
			if (GameType == GameType.Survival) {
				return -1;
			}
			return Math.Max(0, MaxGameTimeMs - (int)(DateTime.Now.Subtract(dtGameStarted).TotalMilliseconds));
		}
	}

    public override void Update()
    {
		if (state == GameState.Started)
        {
            serverMap.Update();
			// Runs at most once per SyncTimeout second rather than every frame: online check,
			// removal of Survival logins that never loaded, then pushing changed persons.
			if (Time.time > lastSyncTime + SyncTimeout)
			{
                GameStatistics.Instance.CheckOnline(Logger);
                CheckLoginsLoaded();
                syncPersons();
				lastSyncTime = Time.time;
			}

			// Applies in every game type, including Survival where LeftTime reports -1, so
			// Survival games also end after MaxGameTimeMs.
			if (dtGameStarted.AddMilliseconds(MaxGameTimeMs) < DateTime.Now)
			{
                
                if (Logger != null)
                    Logger.Send("StoppingGame");
                StoppingGame();
			}
		}
		else if (state == GameState.Stopping)
		{
			// After StoppingTimeoutMs of grace (15 s by default), StopGame disconnects everyone.
			if (dtGameStopping.AddMilliseconds(StoppingTimeoutMs) < DateTime.Now)
			{
                if (Logger != null)
                    Logger.Send("StopGame");
				StopGame();
			}
		}
		else if (state == GameState.Stopped)
		{
			if (dtGameStopped.AddMilliseconds(StoppedTimeoutMs) < DateTime.Now)
			{
                if (Logger != null)
                    Logger.Send("Notify lobby about stop");
				// NotifyLobbyAboutStop sets WaitingLobbyAnswer, but the next line replaces it with
				// ErrorStop, so the process quits 30 s later unless the state is changed before
				// then.
				NotifyLobbyAboutStop();
				state = GameState.ErrorStop;

				dtGameQuit = DateTime.Now.AddSeconds(30);
			}
		}
        else if (state == GameState.ServerStarted || state == GameState.WaitingFirstPlayer || state == GameState.WaitingGroup)
        {
            // Measured in Time.time seconds against LimitWaitTime; on timeout OnGameClear runs and
            // the ErrorStop branch quits the application 15 s later.
            if (Time.time - startTime > LimitWaitTime)
            {
                state = GameState.ErrorStop;
                dtGameQuit = DateTime.Now.AddSeconds(15);
                if (OnGameClear != null)
                {
                    OnGameClear();
                }
                if (Logger != null)
                {
                    Logger.Send("state = GameState.ErrorStop.. quit after 15 seconds");
                }
            }
        }
		else if (state == GameState.ErrorStop)
		{
			// The MinValue check keeps an unset quit time from triggering an immediate quit.
			if (dtGameQuit != DateTime.MinValue && DateTime.Now > dtGameQuit)
			{
				Application.Quit();
			}
		}
    }

	/// <summary>
	/// Order matters here. Pending person changes are synced, and OnStopGame and SyncStatistic run
	/// while group is still set. Only then does group become null, so later calls that read group
	/// or GameType need InitGroup again.
	/// </summary>
	public void StoppingGame()
	{
        syncPersons();
		state = GameState.Stopping;
		dtGameStopping = DateTime.Now;
        
        // Statistic sending is locked only for the duration of OnGameStop and unlocked right
        // after.
        GameStatistics.Instance.LockstatistickSend = true;
        GameStatistics.Instance.OnGameStop();
        GameStatistics.Instance.LockstatistickSend = false;
        
		if (OnStopGame != null)
		{
			OnStopGame();
		}
		if (SyncStatistic != null)
		{
            // ignoreOnlineState is raised only around this full sync, which passes -1 as
            // forLoginId.
            GameStatistics.Instance.ignoreOnlineState = true;
			SyncStatistic(GameStatistics.Instance, -1);
            GameStatistics.Instance.ignoreOnlineState = false;
		}
        if (Logger != null)
        {
            Logger.Send("InstanceGameManager.group = null");
        }
        group = null;
        ClearRespawnInfo();
        AchievementManager.Reset();
        // Collect, wait for finalizers, then collect again, so objects released by finalizers are
        // reclaimed in the second pass.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
    }

	/// <summary>
	/// Moves to Stopped and starts the StoppedTimeoutMs countdown. It then forgets login mappings
	/// and persons, closes every player's connection, and removes their RPCs and instantiated
	/// objects.
	/// </summary>
	public void StopGame()
	{
        state = GameState.Stopped;
		dtGameStopped = DateTime.Now;
        loginIdByNetworkPlayer.Clear();
        ClearPersons();
        // Iterates over a copy of players, so changes to the list during the network calls do not
        // break the loop.
        List<NetworkPlayer> list = new List<NetworkPlayer>(players);
        foreach (NetworkPlayer networkPlayer in list)
        {
            if (Logger != null)
            {
                Logger.Send("Disconnect player " + networkPlayer.ToString() + " from game");
            }

			Network.CloseConnection(networkPlayer, true);
			Network.RemoveRPCs(networkPlayer);
			Network.DestroyPlayerObjects(networkPlayer);
			Network.RemoveInstantiates(networkPlayer);
        }
        players = new List<NetworkPlayer>();
        GameStatistics.Instance.Clear(Logger);
	}

    public void cheatFinishGame()
    {
        if (state == GameState.Started)
        {
			// Moves the start time back so that start plus MaxGameTimeMs lands 5000 ms from now.
			// Example: with 300000 ms max, dtGameStarted becomes now minus 295 s, and Update stops
			// the game about 5 s later.
			dtGameStarted = DateTime.Now.AddMilliseconds(5000 - MaxGameTimeMs);
        }
    }

	/// <summary>
	/// OnGameClear is what reaches the lobby; the state is set first so the handler sees
	/// WaitingLobbyAnswer.
	/// </summary>
	private void NotifyLobbyAboutStop()
	{
        state = GameState.WaitingLobbyAnswer;
        if (OnGameClear != null)
        {
            OnGameClear();
        }
	}	

	/// <summary>
	/// Returns the instance to waiting for a new group from InitGroup.
	/// </summary>
	public void OnLobbyConfirmStopGame()
	{
		state = GameState.WaitingGroup;
	}


	private void ClearRespawnInfo()
	{
        lastRespawnPoint.Clear();
	}

	public void SetRespawnPoint(int loginId, int pointId)
	{
        lastRespawnPoint[loginId] = pointId;
	}

	/// <summary>
	/// Returns -1 when the login has no recorded point, for example after StoppingGame cleared the
	/// map.
	/// </summary>
	public int GetLastRespawnPointId(int loginId)
	{
        if (lastRespawnPoint.ContainsKey(loginId))
        {
            return lastRespawnPoint[loginId];
        }
        return -1;
	}

    // –°–≤—è–∑—ã–≤–∞–µ–º NetworPlayer —Å —Ç–µ–º –∫–∞–∫–æ–π Id –∏–≥—Ä–æ–∫–∞ –∏–∑ Lobby –æ–Ω —É–∫–∞–∑–∞–ª –≤ –∫–∞—á–µ—Å—Ç–≤–µ –ø–∞—Ä–∞–º–µ—Ç—Ä–∞
    public void setPlayerId(NetworkPlayer player, int playerId)
    {
        // Overwrites any earlier id for the same network player.
        playerIds[player.id] = playerId;
    }
    // –ü–æ–ª—É—á–∏—Ç—å id –∏–≥—Ä–æ–∫–∞ –ø–æ–ª—É—á–µ–Ω–Ω–æ–µ –æ—Ç –ª–æ–±–±–∏
    public int getPlayerIdByNetworkPlayer(NetworkPlayer player)
    {
        if (playerIds.ContainsKey(player.id))
        {
            return playerIds[player.id];
        }
        return -1;
    }

    /// <summary>
    /// Linear search of the roster; returns null when no group is set or the id is absent.
    /// </summary>
    public LobbyLogin getLoginById(int loginId)
    {
        if (group != null)
        {
            for (int i = 0; i < group.groupPersons.Count; i++)
            {
                // –≠—Ç–∞ –ø—Ä–æ–≤–µ—Ä–∫–∞ –ø—Ä–æ–∏—Å—Ö–æ–¥–∏—Ç –≤ OnLoginEnterGame —Å–¥–µ–ª–∞–Ω–∞ –¥–ª—è —Ç—Ä—é–∫–∞ —Å –∞—Ä–≥—É–º–µ–Ω—Ç–æ–º id –≤ –∑–∞–ø—É—Å–∫–µ –∏–Ω—Å—Ç–∞–Ω—Å–∞.
                if (group.groupPersons[i].login.loginId == loginId)
                {
                    return group.groupPersons[i].login;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// An unmapped player yields loginId -1, which is then searched for in the roster like any
    /// other id.
    /// </summary>
    public LobbyLogin getLogin(NetworkPlayer networkPlayer)
    {
        int loginId = GetLoginIdByPlayerId(networkPlayer.id);
        return getLoginById(loginId);
    }



    // –ü–æ–ª—É—á–∏—Ç—å –¥–∞–Ω–Ω—ã–µ –æ –Ω–∏–∫–µ, —Ä–µ–π—Ç–∏–Ω–≥–µ –∏ –æ–ø—ã—Ç–µ –∏–≥—Ä–æ–∫–∞ –∫–æ—Ç–æ—Ä—ã–π –ø–æ–¥–∫–ª—é—á–∏–ª—Å—è –∫ –∏–Ω—Å—Ç–∞–Ω—Å—É
    private void getLoginInfo(int loginId, out string name, out int rank, out int xp, out PersonType personType)
    {
        // Logins not in the roster get defaults: name "test" plus the id, rank 0, xp 0 and
        // Machinegunner.
        name = "test" + loginId;
        rank = 0;
        xp = 0;
        personType = PersonType.Machinegunner;

        if (group != null)
        {
            for (int i = 0; i < group.groupPersons.Count; i++)
            {
                // –≠—Ç–∞ –ø—Ä–æ–≤–µ—Ä–∫–∞ –ø—Ä–æ–∏—Å—Ö–æ–¥–∏—Ç –≤ OnLoginEnterGame —Å–¥–µ–ª–∞–Ω–∞ –¥–ª—è —Ç—Ä—é–∫–∞ —Å –∞—Ä–≥—É–º–µ–Ω—Ç–æ–º id –≤ –∑–∞–ø—É—Å–∫–µ –∏–Ω—Å—Ç–∞–Ω—Å–∞.
                if (group.groupPersons[i].login.loginId == loginId)
                {
                    name = group.groupPersons[i].login.FullPersonName;
                    personType = group.groupPersons[i].personType;
                    // Rank and xp come from the login's person entry for the personType chosen in
                    // the group, so only that person is reported.
                    rank = group.groupPersons[i].login.persons[personType].Rank;
                    xp = group.groupPersons[i].login.persons[personType].Xp;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Keyed by NetworkPlayer.id. OnLoginEnterGame fills it, StopGame clears it, and
    /// CheckLoginsLoaded prunes it.
    /// </summary>
    Dictionary<int, int> loginIdByNetworkPlayer = new Dictionary<int, int>();

    /// <summary>
    /// loginId must be in the roster, because the result of getLoginById is dereferenced without a
    /// check.
    /// </summary>
    internal void OnLoginEnterGame(int loginId, NetworkPlayer networkPlayer)
    {
        loginIdByNetworkPlayer[networkPlayer.id] = loginId;

        string name;
        int rank;
        int xp;
        PersonType personType;

        getLoginInfo(loginId, out name, out rank, out xp, out personType);

        // Only the first entering player starts the game clock and clears statistics; later
        // entries just register.
        if (this.state == GameState.WaitingFirstPlayer)
        {
            this.state = GameState.Started;
            this.dtGameStarted = DateTime.Now;
            GameStatistics.Instance.Clear(Logger);
        }

        LobbyLogin login = getLoginById(loginId);
        login.player = networkPlayer;
        // getTeamId reads group, so this step also requires InitGroup to have run.
        GameStatistics.Instance.RegisterPlayer(loginId, name, rank, xp, personType, getTeamId(loginId), login.HavePremium);
        if (Logger != null)
        {
            Logger.Send("RegisterPlayer loginId = " + loginId + " name = " + name + " player = " + login.player.id);
        }
    }

    internal void OnShopXmlChange()
    {
        foreach (var person in AllPersons)
        {
            // Each person gets its own try, so a failing send is logged and the remaining persons
            // still get the shop update.
            try
            {
                person.SendLocationShopItem();
            }
            catch (Exception exc)
            {
                if (Logger != null)
                {
                    Logger.Send(exc.ToString(), ErrorLevel.error);
                }
            }
        }
    }

    internal int GetLoginIdByPlayerId(int playerId)
    {
        if (loginIdByNetworkPlayer.ContainsKey(playerId))
        {
            return loginIdByNetworkPlayer[playerId];
        }
        return -1;
    }

    List<NetworkPlayer> players = new List<NetworkPlayer>();
    /// <summary>
    /// Keeps players free of duplicates by ignoring a player already listed.
    /// </summary>
    internal void addPlayer(NetworkPlayer player)
    {
        if (!players.Contains(player))
        {
            players.Add(player);
        }
    }
    internal void removePlayer(NetworkPlayer player)
    {
        players.Remove(player);
    }

    List<ServerPersonBehaviour> AllPersons = new List<ServerPersonBehaviour>();
    /// <summary>
    /// Does nothing for objects without a ServerPersonBehaviour. Game-specific handling happens
    /// only while a group is set and the game is Started.
    /// </summary>
    internal void RemovePerson(PersonDataReceiver person)
    {
        ServerPersonBehaviour sb = person.GetComponent<ServerPersonBehaviour>();
        if (sb == null)
        {
            return;
        }
        try
        {
            sb.RemovePerson();
            if (group != null)
            {
                if (state == GameState.Started)
                {
                    LobbyLogin l = sb.GetLobbyLogin();    
                    if (this.GameType == GameType.Tournament
                        && l != null)
                    {
                        sb.DecrementTournamentLives(l);
                    }

                    // Cheat-exit handling runs in every mode except Survival for persons with
                    // IgnoreCheatDeath set.
                    if (this.GameType != GameType.Survival || !sb.IgnoreCheatDeath)
                    {
                        sb.OnCheatExitGame(GameType);
                    }
                    syncPersons();
                    // In Survival, the leaving login is also removed from the group roster, and
                    // SurvivalManager gets a chance to clear statistics.
                    if (GameType == GameType.Survival) {
                        if (sb.View != null)
                        {
                            LobbyLogin login = getLogin(sb.View.owner);
                            if (login != null)
                            {
                                group.RemovePerson_inst(login, Logger);
                            }
                            else
                            {
                                if (Logger != null) Logger.Send("RemovePerson Login not found. behaviour.loginId = " + sb.LoginId);
                            }
                        }
                        (GameTypeManager.intance as SurvivalManager).TryClearStatistic();  
                    }
                }
            }
        }
        catch (Exception exc)
        {
            if (Logger != null)
            {
                Logger.Send(exc.ToString(), ErrorLevel.exception);
            }
        }
        // Outside the try, so the person leaves AllPersons even if the handling above throws.
        AllPersons.Remove(sb);
    }

    /// <summary>
    /// Replaces the roster entry that has the same loginId with the new login object. If the person
    /// type changed, statistics are reset for teamId first. Nothing happens if the login is not in
    /// the roster.
    /// </summary>
    internal void UpdateLogin(LobbyLogin login, int teamId)
    {
        var groupPersons = group.groupPersons;
        for (int i = 0; i < groupPersons.Count; i++)
        {
            if (groupPersons[i].login.loginId == login.loginId)
            {
                if (groupPersons[i].login.personType != login.personType)
                {
                    GameStatistics.Instance.ResetLoginStatistics(login, true, teamId);
                }
                login.notifyTimeAboutEnterGame = Time.time; // –û–±–Ω–æ–≤–ª—è–µ–º –≤—Ä–µ–º—è –ø–æ–ª—É—á–µ–Ω–∏—è –Ω–æ—Ç–æ—Ñ–∏–∫–∞—Ü–∏–∏, —á—Ç–æ–±—ã –ø–æ—Ç–æ–º –≤—ã–∫–∏–Ω—É—Ç—å –Ω–µ –∑–∞–≥—Ä—É–∑–∏–≤—à–∏—Ö—Å—è –∏–≥—Ä–æ–∫–æ–≤.
                groupPersons[i].login = login;
                return;
            }
        }
    }

    /// <summary>
    /// Survival only: drops roster entries not loaded on the instance more than 60 seconds after
    /// their last notify time, along with their statistics, respawn point and player mapping.
    /// Example: an entry notified at Time.time 100 and still unloaded at 161 is removed.
    /// </summary>
    internal void CheckLoginsLoaded()
    {
        if (GameType == GameType.Survival)
        {
            var groupPersons = group.groupPersons;
            for (int i = 0; i < groupPersons.Count; i++)  // –¶–∏–∫–ª –æ–±—ä—è–≤–ª–µ–Ω –¥–ª—è —Ç–æ–≥–æ —á—Ç–æ–±—ã —Ç–æ—á–Ω–æ —Å–æ–≤–ø–∞–¥–∞–ª —Å —Ç–µ–º —á—Ç–æ –ø—Ä–æ–∏—Å—Ö–æ–¥–∏—Ç –≤ UpdatePersons –ø—Ä–∏ –æ—Ç–ø—Ä–∞–≤–∫–µ.
            {
                LobbyLogin login = groupPersons[i].login;
                if (!login.loadedOnInstance && login.notifyTimeAboutEnterGame + 60 < Time.time)
                {
                    GameStatistics.Instance.RemoveFromStatistics(login.loginId);
                    lastRespawnPoint.Remove(login.loginId);
                    // The player mapping is cleared only when a network player was ever assigned
                    // to the login.
                    if (!login.player.isUnassigned)
                    {
                        removePlayer(login.player);
                        loginIdByNetworkPlayer.Remove(login.player.id);
                    }
                    if (Logger != null)
                    {
                        Logger.Send("Remove Login CheckLoginsLoaded loginId = " + login.loginId + " playerId = " + login.player.id);
                    }
                    // The i-- keeps the index on the entry that shifted into slot i, so that entry
                    // is not skipped.
                    groupPersons.RemoveAt(i--);
                }
            }
        }
    }
    /// <summary>
    /// Clears statistics and the respawn point only; the roster entry stays.
    /// </summary>
    internal void RemoveLogin(LobbyLogin login)
    {
        GameStatistics.Instance.RemoveFromStatistics(login.loginId);
        lastRespawnPoint.Remove(login.loginId);
    }


    /// <summary>
    /// The login passes through group.RemovePerson_inst before a fresh GroupPerson is appended.
    /// Team lists are created on demand and never get the same login twice. A teamId other than 1
    /// or 2 adds the login to no team.
    /// </summary>
    internal void AddLogin(LobbyLogin login, int teamId, int replaceId)
    {
        group.RemovePerson_inst(login, Logger);
        group.groupPersons.Add(new SubscribeManager.GroupPerson(login));
        if (Logger != null)
            Logger.Send("groupPersons.Add loginId = " + login.loginId);
        // –û–±–Ω–æ–≤–ª—è–µ–º –≤—Ä–µ–º—è –ø–æ–ª—É—á–µ–Ω–∏—è –Ω–æ—Ç–æ—Ñ–∏–∫–∞—Ü–∏–∏, —á—Ç–æ–±—ã –ø–æ—Ç–æ–º –≤—ã–∫–∏–Ω—É—Ç—å –Ω–µ –∑–∞–≥—Ä—É–∑–∏–≤—à–∏—Ö—Å—è –∏–≥—Ä–æ–∫–æ–≤.
        login.notifyTimeAboutEnterGame = Time.time;
        switch (teamId)
        {
            case 1:
                if (group.team1List == null)
                    group.team1List = new List<int>();
                if (!group.team1List.Contains(login.loginId))
                    group.team1List.Add(login.loginId);
                break;
            case 2:
                if (group.team2List == null)
                    group.team2List = new List<int>();
                if (!group.team2List.Contains(login.loginId))
                    group.team2List.Add(login.loginId);
                break;
        }
        if (Logger != null)
            Logger.Send(login.ToString());
        LogTeam();
    }

    internal int getTeamId(int loginId)
    {
        return group.GetTeam(loginId);
    }

	/// <summary>
	/// Matches by asking each person for the login of its NetworkView's owner. Persons that are
	/// null or lack a NetworkView are skipped, and null is returned when none match.
	/// </summary>
	public ServerPersonBehaviour GetInstancePersonByLoginId(int LoginId)
	{
        for (int i = 0; i < AllPersons.Count; i++)
        {
			ServerPersonBehaviour person = AllPersons[i];
			if (person != null)
			{
				NetworkView view = person.GetComponent<NetworkView>();
				if (view == null)
				{
					continue;
				}

				LobbyLogin login = person.GetLobbyLoginByNetworkPlayer(view.owner);
				if (login != null && login.loginId == LoginId)
				{
					return person;
				}
			}
        }

        return null;
	}

    /// <summary>
    /// Returns the live list, so callers that modify it change the manager's own set of persons.
    /// </summary>
    public List<ServerPersonBehaviour> GetAllPersons()
    {
        return AllPersons;
    }

    public void ClearPersons()
    {
        AllPersons.Clear();
    }

    public void AddPerson(ServerPersonBehaviour spb)
    {
        if (!AllPersons.Contains(spb))
        {
            AllPersons.Add(spb);
        }
    }

    /// <summary>
    /// Sends only persons flagged bChangeItems. The flag is cleared even when no SyncPerson handler
    /// is set, so those changes are not resent later.
    /// </summary>
    private void syncPersons()
    {
        for (int i = 0; i < AllPersons.Count; i++)
        {
            ServerPersonBehaviour spb = AllPersons[i];
            if (spb != null && spb.bChangeItems)
            {
                if (SyncPerson != null)
                {
                    SyncPerson(spb);
                }
                spb.bChangeItems = false;
            }
        }
    }
}
