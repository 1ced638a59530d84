/*
 * Matches lobby logins into game groups and tracks each group from lobby to running game. Solo
 * logins, friend groups and guild-war pairs enter through the SearchGame overloads: each scans the
 * Instances list for a compatible group, or creates a GroupInfo and registers it in both Instances
 * and GroupInfoById before asking the node manager for a game instance. Update is polled to start
 * groups that are ready and to move queued survival logins into running games. Each login's GameId
 * field links it back to its group, so joining, unsubscribing and removing groups must keep that
 * field in step with the two collections. GroupInfo holds roster, team and timing state and has
 * its own BitStream codec for sending to peers.
 */
using System.Collections.Generic;
using uLink;
using System;
using System.Linq;
using Assets.Scripts.CommonServerData.Entries;

class SubscribeManager : IGameManager
{
    private NodeManager nodeManager;
    private ServerLobbyManager serverLobbyManager;

    /// <summary>
    /// The single shared survival group that queued logins wait on; RemoveGroup replaces it with a
    /// fresh group when it is removed while logins are still queued, or sets it to null otherwise.
    /// </summary>
    public GroupInfo SurvivalGroupInfo;


    public SubscribeManager(ILogger logger,NodeManager nodeManager,ServerLobbyManager serverLobbyManager,AppConfig cfg)
        : base(logger)
    {
        this.nodeManager = nodeManager;
        this.serverLobbyManager = serverLobbyManager;
        // GroupCreationMaxTime is static, so this config value sets the lobby timeout in
        // milliseconds for every GroupInfo, including ones created earlier.
        GroupInfo.GroupCreationMaxTime = cfg.GroupCreationTime;
    }


    /// <summary>
    /// Must be called before any GroupInfo is sent or read through a uLink BitStream, so the codec
    /// pair is registered with the network layer.
    /// </summary>
    public static void RegisterBitStreamCodecs()
    {
        BitStreamCodec.Add<GroupInfo>(GroupInfo.DeSerialize, GroupInfo.Serialize);
    }

    /// <summary>
    /// Starting needs an instance that already has a peer; while the peer is unassigned nothing
    /// changes, and Update calls again on its next pass. Setting bStartInProgress first keeps
    /// Update from resending the login list on later passes.
    /// </summary>
    internal void Start(GroupInfo group)
    {
        NodeManager.OneInstanceInfo instinfo = nodeManager.getInstanceInfoForGroup(group);

        if(instinfo != null && !instinfo.peer.Equals(NetworkPeer.unassigned))
        {
            group.bStartInProgress = true;
            serverLobbyManager.SendLoginListToPeer(group, instinfo.peer);
        }
    }

    /// <summary>
    /// Every tracked group in creation order; the search methods scan it linearly, so the order
    /// decides which group wins when two candidates tie on rank distance.
    /// </summary>
    List<GroupInfo> Instances = new List<GroupInfo>();
    /// <summary>
    /// Lookup by gameId for groups in Instances; logins store only that id in GameId, so each group
    /// must be in both collections and be removed from both together.
    /// </summary>
    Dictionary<int, GroupInfo> GroupInfoById = new Dictionary<int, GroupInfo>();
    
    internal void getStats(out int instancecount,out int groupInfoByIdcount)
    {
        instancecount = Instances.Count;
        groupInfoByIdcount = GroupInfoById.Count;
    }
    /// <summary>
    /// Returns NetworkPeer.unassigned whenever any link from login to game to instance is missing,
    /// so callers can test against that value instead of null.
    /// </summary>
    internal NetworkPeer GetLoginPeer(LobbyLogin login)
    {
        if(login.GameId == -1)
        {
            return NetworkPeer.unassigned;
        }

        int gameId = login.GameId;
        if (!GroupInfoById.ContainsKey(gameId))
        {
            return NetworkPeer.unassigned;
        }

        GroupInfo gi = GroupInfoById[gameId];
        if(gi == null)
        {
            return NetworkPeer.unassigned;
        }

        // Only the login id is compared here, so a login whose person type changed still finds its
        // peer.
        if (!gi.HaveLogin(login,false))
        {
            return NetworkPeer.unassigned;
        }

        NodeManager.OneInstanceInfo instanceInfo = nodeManager.getInstanceInfoForGroup(gi);
        if(instanceInfo == null)
        {
            return NetworkPeer.unassigned;
        }

        return instanceInfo.peer;
    }

    /// <summary>
    /// Picks an existing group that can hold the whole friend group, preferring the group whose
    /// personRank is closest to the searcher's rank. team defaults to 1 and only changes when a
    /// candidate becomes best, so when no group is found the caller gets team 1 for the new group
    /// it creates.
    /// </summary>
    void SearchGameforGroup(GroupManager.FriendGroup group, GameType gameType, int rank, int rankPosition, string requiredLevelName, bool noobgame, out GroupInfo best, out int team)
    {
        best = null;
        team = 1;
        List<GroupInfo> instances = Instances;
        for (int i = 0; i < instances.Count; i++)
        {
            GroupInfo gi = instances[i];
            if (!CheckGameParams(gi, gameType, requiredLevelName, noobgame, rankPosition, rank))
            {
                continue;
            }
            int idForGroup = -1;
            // canAddTeam checks total capacity and, in team modes, whether one side can take the
            // whole group; idForGroup is the team it chose, or -1 outside team modes.
            if (!gi.canAddTeam(group.Count, out idForGroup))
            {
                continue;
            }
            if (gi.PersonCount + group.Count > gi.MaxPersonCount)
            {
                continue;
            }
            if (!CheckNoviceRank(gi, rank))
            {
                continue;
            }

            // A started game only accepts newcomers inside its AddToGroupTime window; a game that
            // is still starting, or a lobby with a free slot, is always a candidate.
            if (gi.bStarted)
            {
                if (gi.CanAddPerson())
                {
                    best = GetBestGame(best, gi, rank);
                    if (best == gi)
                    {
                        team = idForGroup;
                    }
                }
                else
                {
                    continue;
                }
            }
            else
            {
                if (gi.bStartInProgress)
                { 
                    best = GetBestGame(best,gi,rank);
                    if (best == gi)
                    {
                        team = idForGroup;
                    }
                }
                else if (gi.PersonCount < gi.MaxPersonCount)
                {
                    best = GetBestGame(best,gi,rank);
                    if (best == gi)
                    {
                        team = idForGroup;
                    }
                }
            }
            // An exact rank match cannot be improved on, so the scan stops early; otherwise it
            // runs to the end and keeps the closest match.
            if (best != null && best.personRank == rank)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Finds the running game a login already belongs to, so it can reconnect. Succeeds only when
    /// the game has the requested type, still lists the login, fits its novice rule, and is
    /// started, marked start-in-progress and not stopped; inst and ticket then come from the node
    /// instance.
    /// </summary>
    internal bool haveGameWithLogin(LobbyLogin login,GameType gameType, out GroupInfo gi, out uZone.InstanceProcess inst, out string ticket)
    {
        inst = null;
        ticket = string.Empty;
        gi = null;
        if (login.GameId == -1)
        {
            return false;
        }

        int gameId = login.GameId;
        // An id with no registered group is stale, so the login's GameId is reset to -1 before
        // returning.
        if (!GroupInfoById.ContainsKey(gameId))
        {
            login.GameId = -1;
            return false;
        }
        gi = GroupInfoById[gameId];
        if (gi == null)
        {
            GroupInfoById.Remove(gameId);
            return false;
        }
        if (gi.gameType != gameType)
        {
            return false;
        }
        if (!gi.HaveLogin(login, false))
        {
            return false;
        }

        if (!gi.checkRank(login.Person))
        {
            return false;
        }

        // All three flags are checked: the game must be started, still have bStartInProgress set,
        // and not be stopped.
        if (!gi.bStarted || !gi.bStartInProgress || gi.bStopped)
        {

            return false;
        }

        NodeManager.OneInstanceInfo instanceInfo = nodeManager.getInstanceInfoForGroup(gi);
        if (instanceInfo == null)
        {
            return false;
        }
        inst = instanceInfo.instance;
        ticket = instanceInfo.ticket;
        return true;
    }

    /// <summary>
    /// Returns the group whose personRank is closer to rank; a null group counts as distance 65536
    /// so any real group beats it. Ties go to gi2, e.g. rank 5 with personRanks 3 and 7 gives
    /// distances 2 and 2 and returns gi2.
    /// </summary>
    GroupInfo GetBestGame(GroupInfo gi1, GroupInfo gi2, int rank)
    {
        int gi1_dist = (gi1 == null) ? 65536 : Math.Abs(gi1.personRank - rank);
        int gi2_dist = (gi2 == null) ? 65536 : Math.Abs(gi2.personRank - rank);

        if (gi1_dist < gi2_dist) return gi1;
        else
            return gi2;
    }

    /// <summary>
    /// Same choice as the other overload, but also returns the replacement login id tied to the
    /// winning group, so the caller's replacement id always belongs to the group it keeps.
    /// </summary>
    GroupInfo GetBestGame(GroupInfo gi1, int gi1_repId, GroupInfo gi2, int gi2_repId, int rank, out int replId)
    {
        int gi1_dist = (gi1 == null) ? 65536 : Math.Abs(gi1.personRank - rank);
        int gi2_dist = (gi2 == null) ? 65536 : Math.Abs(gi2.personRank - rank);

        if (gi1_dist < gi2_dist) { replId = gi1_repId; return gi1; }
        else
        {
            replId = gi2_repId; return gi2;
        }
    }

    /// <summary>
    /// Which value is bucketed depends on the remote config: rank in Rank mode, efficiency for any
    /// other ranking type.
    /// </summary>
    int GetRankPosition(int rank,int effictivity)
    {
        int rankPosition = 0;
        if (RemoteXmlConfig.CurrentGameRankingType == GameRankingType.Rank)
        {
            rankPosition = RankPosition(rank);
        }
        else
        {
            rankPosition = RankPosition(effictivity);
        }
        return rankPosition;
    }

    /// <summary>
    /// Returns the index of the first threshold in RankingList greater than value, or the list
    /// length when none is. With [10, 20, 30], 15 gives 1, 5 gives 0 and 35 gives 3; a null or
    /// empty list gives 0.
    /// </summary>
    int RankPosition(int value)
    {
        if (RemoteXmlConfig.RankingList == null || RemoteXmlConfig.RankingList.Count == 0) return 0;
        for (int i = 0; i < RemoteXmlConfig.RankingList.Count; i++)
        {
            if (RemoteXmlConfig.RankingList[i] > value)
            {
                return i;
            }
        }

        return RemoteXmlConfig.RankingList.Count;
    }


    /// <summary>
    /// Hard filter for a search: game type, noob flag and, when one is requested, level name must
    /// match. Rank passes when both searcher and group are rank 1, when rank positions are equal,
    /// or for any tournament game.
    /// </summary>
    bool CheckGameParams(GroupInfo gi,GameType gameType, string requiredLevelName, bool noobgame,int rankPosition,int rank)
    { 
        if (gi.gameType != gameType)
        {
            return false;
        }
        if (gi.noobgame != noobgame)
        {
            return false;
        }
        if (!string.IsNullOrEmpty(requiredLevelName) && requiredLevelName != gi.LevelName)
        {
            return false;
        }
        return (rank == 1 && gi.personRank == 1) || gi.RankPosition == rankPosition || gameType == GameType.Tournament;
    }

    /// <summary>
    /// Keeps rank-1 players and higher ranks apart in both directions, on top of the bucket check
    /// in CheckGameParams, which tournaments bypass.
    /// </summary>
    bool CheckNoviceRank(GroupInfo gi,int rank)
    {
        if (rank == 1 && gi.personRank != 1)
        {
            return false;
        }
        if (rank > 1 && gi.personRank == 1)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Solo-login counterpart of SearchGameforGroup. A full group is still a candidate when it has
    /// persons in canRemove; the login would then take the place of the one flagged earliest, whose
    /// id is returned in loginforReplace.
    /// </summary>
    GroupInfo GetCompatibleGroupInfo(int loginId, int rank,int rankPosition, GameType gameType, string requiredLevelName, bool noobgame, out int loginforReplace)
    {

        GroupInfo best = null;
        loginforReplace = -1;
        List<GroupInfo> instances = Instances;
        for (int i = 0; i < instances.Count; i++)
        {
            int replId = -1;
            bool bRmove = false;

            GroupInfo gi = instances[i];
            if (!CheckGameParams(gi, gameType, requiredLevelName, noobgame, rankPosition, rank))
            {
                continue;
            }
            if (gi.PersonCount >= gi.MaxPersonCount)
            {
                bRmove = gi.CanRemoveCount > 0;
                if (!bRmove)
                {
                    continue;
                }
                else
                {
                    replId = gi.getLoginIdForReplace();
                }
            }
            if (!CheckNoviceRank(gi, rank))
            {
                continue;
            }

            if (gi.bStarted)
            {
                if (gi.CanAddPerson())
                {
                    // loginforReplace is passed in as the current best's id and written back, so
                    // it changes only when gi takes over as best.
                    best = GetBestGame(best, loginforReplace, gi, replId, rank, out loginforReplace);
                }
                else
                {
                    continue;
                }
            }
            else
            {
                if (gi.bStartInProgress)
                {
                    best = GetBestGame(best, loginforReplace, gi, replId, rank, out loginforReplace);
                }
                else if ((gi.PersonCount < gi.MaxPersonCount))
                {
                    best = GetBestGame(best, loginforReplace, gi, replId, rank, out loginforReplace);
                }
            }
            if (best != null && best.personRank == rank)
            {
                return best;
            }
        }
        return best;

    }
    /// <summary>
    /// Only adds to Instances; each caller also sets GroupInfoById itself.
    /// </summary>
    void AddNewGroupInfo(GroupInfo gi, int rank)
    {
        Instances.Add(gi);
    }

    /// <summary>
    /// Takes a login out of its game. Without force, a login in a started or starting game keeps
    /// its place, so only lobby groups lose players; survival queue entries are dropped either way.
    /// </summary>
    public void UnSubscribe(LobbyLogin login,bool force)
    {
        if (login.GameId == -1)
        {
            return;
        }
        int gameId = login.GameId;
        if (!GroupInfoById.ContainsKey(gameId))
        {
            return;
        }
        GroupInfo gi = GroupInfoById[gameId];
        if (gi.gameType == GameType.Survival)
        {
            gi.removeFromQueue(this, login);
        }
        if (!force)
        {
            //если игр ауже запытен
            if (gi.bStarted || gi.bStartInProgress)
            {
                return;
            }
        }

        // GameId is cleared before the guild-mode check, so guild players are detached from the
        // game while staying on its roster.
        login.GameId = -1; ;

        if (gi.gameType == GameType.GuildMode)
        {
            return;
        }

        gi.RemovePerson( login);
        // Other lobby members are only told about the change while the group is still forming.
        if (!gi.bStarted && !gi.bStartInProgress && !gi.bStopped)
        {
            serverLobbyManager.UpdateGroupInfo(gi, login,login);
        }

        // Empty lobby groups are discarded, but survival groups are kept; they are removed through
        // RemoveGroup.
        if (gi.PersonCount == 0 && gi.gameType!= GameType.Survival && !gi.bStarted && !gi.bStartInProgress)
        {
            RemoveGroup(gi);
        }
    }

    /// <summary>
    /// Drops a group from all tracking. Members' GameId is reset only when it still names this
    /// group, so a member who has since joined another game keeps that link.
    /// </summary>
    public void RemoveGroup(GroupInfo gi)
    {
        foreach (GroupPerson g in gi.groupPersons)
        {
            LobbyLogin login = g.login;
            if(login.GameId == gi.gameId)
            {
                login.GameId = -1;
            }
        }
        
        Instances.Remove(gi);
        GroupInfoById.Remove(gi.gameId);
        // Lets the node manager's instance collection release whatever it holds for this group.
        nodeManager.instanceCollection.OnRemoveGroup(gi);
        if (gi == SurvivalGroupInfo)
        {
            if (gi.queue.Count > 0)
            {
                string levelName = nodeManager.GetLevelName2(GameType.Survival, SurvivalGroupInfo.LevelName);
                // Copies the queue so the loop works on a fixed list of logins while they are
                // moved to the replacement group.
                List<LobbyLogin> queue = new List<LobbyLogin>(gi.queue);
                int replacerId;
                // With a null login, SearchGame uses rank 1 and rank position 0 and always builds
                // a new survival group, since no existing group is searched.
                SurvivalGroupInfo = SearchGame(null, GameType.Survival, levelName, false, out replacerId);
                foreach (LobbyLogin login in queue)
                {
                    // Force-unsubscribes each login from whatever game its GameId names before
                    // AddInQueue points it at the new survival group.
                    UnSubscribe(login, true);
                    SurvivalGroupInfo.AddInQueue(login);   
                }
                serverLobbyManager.UpdateGroupInfo(SurvivalGroupInfo, null, null);
            }
            else
            {
                SurvivalGroupInfo = null;
            }

        }
    }

    /// <summary>
    /// Returns the first started, not stopped guild-mode game whose roster holds this login with
    /// the same person type and has a node instance; gi, inst and ticket stay empty when there is
    /// none.
    /// </summary>
    public bool CheckGuildModeGame(LobbyLogin login, out GroupInfo gi, out uZone.InstanceProcess inst, out string ticket)
    {
        gi = null;
        inst = null;
        ticket = string.Empty;
        List<GroupInfo> instances = Instances;

        for (int i = 0; i < instances.Count; i++)
        {


            GroupInfo group_info = instances[i];
            if (group_info.gameType != GameType.GuildMode)
            {
                continue;
            }

            if (!group_info.HaveLogin(login, true))
                continue;
            if (!group_info.bStarted || group_info.bStopped)
            {
                continue;
            }
            NodeManager.OneInstanceInfo instanceInfo = nodeManager.getInstanceInfoForGroup(group_info);
            if (instanceInfo == null)
            {
                continue;
            }

            gi = group_info;
            inst = instanceInfo.instance;
            ticket = instanceInfo.ticket;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Always builds a new guild-mode game for two guilds, with no search: members of the first
    /// guild are added to team 1 and the second to team 2. Logins that are no longer found are
    /// skipped.
    /// </summary>
    public GroupInfo SearchGame(GuildWarsManager.GuildWarGroup group, GuildWarsManager.GuildWarGroup group2)
    {
        string levelName = nodeManager.GetLevelName(GameType.GuildMode, string.Empty);

        GroupInfo gi = new GroupInfo(GameType.GuildMode, 1,levelName, false, 1);
        GroupInfoById[gi.gameId] = gi;
        AddNewGroupInfo(gi, 1);
        
        // The instance is requested before players are added, so the group is already tracked when
        // the node manager handles it.
        nodeManager.GetInstanceForGame(gi);
        gi.Guild1 = group.GuildId;
        gi.Guild2 = group2.GuildId;
        // Add logins of guild member to game
        for (int i = 0; i < group.loginIds.Count; i++)
        {
            LobbyLogin login = LoginCollections.GetLoginById(group.loginIds[i]);
            if (login == null)
            {
                continue;
            }
            gi.AddPerson(login, -1, 1);
                 
            login.GameId = gi.gameId;
        }

        // Add logins of enemy guild member to game
        for (int i = 0; i < group2.loginIds.Count; i++)
        {
            LobbyLogin login = LoginCollections.GetLoginById(group2.loginIds[i]);
            if (login == null)
            {
                continue;
            }
            gi.AddPerson(login, -1, 2);
                 
            login.GameId = gi.gameId;
        }

        serverLobbyManager.UpdateGroupInfo(gi, null, null);

        return gi;
    }

    /// <summary>
    /// Seats a friend group in a matching game, or in a new one built at this group's rank and rank
    /// position. ReservePlaceForTeam runs before the logins are added so that the team chosen for
    /// the group has room for all of them.
    /// </summary>
    public GroupInfo SearchGame(GroupManager.FriendGroup group, GameType gameType, int rank, int effectivity, string preferredLevelName, bool noobgame)
    {

        GroupInfo gi;
        int team = -1;

        int rankPosition = GetRankPosition(rank, effectivity);

        SearchGameforGroup(group,gameType, rank, rankPosition, preferredLevelName, noobgame, out gi,out team);


        if (gi == null)
        {
            // The new group's level comes from GetLevelName with an empty preference, so
            // preferredLevelName only filters existing games here.
            string levelName = nodeManager.GetLevelName(gameType, string.Empty);
            
            gi = new GroupInfo(gameType, rank,levelName, false, rankPosition);
            GroupInfoById[gi.gameId] = gi;
            AddNewGroupInfo(gi, rank);
            nodeManager.GetInstanceForGame(gi);
        }
        gi.ReservePlaceForTeam(group.loginIds.Count,team);
        for (int i = 0; i < group.loginIds.Count; i++)
        {
            LobbyLogin login = LoginCollections.GetLoginById(group.loginIds[i]);
            if (login == null)
            {
                continue;
            }
            
            gi.AddPerson(login, -1,team);
            login.GameId = gi.gameId;
        }
        serverLobbyManager.UpdateGroupInfo(gi, null, group);

        return gi;
    }

    /// <summary>
    /// AddPerson gets the replacement id from the search, so the flagged person is taken out of
    /// canRemove in the same step the newcomer joins.
    /// </summary>
    public GroupInfo SearchGameAndAddPerson(LobbyLogin login, GameType gameType, string preferredLevelName, bool noobgame, out int replaceLoginId)
    {
        GroupInfo gi = SearchGame(login, gameType, preferredLevelName, noobgame, out replaceLoginId);
        gi.AddPerson(login, replaceLoginId);
        serverLobbyManager.UpdateGroupInfo(gi, login,login);
        login.GameId = gi.gameId;
        return gi;
    }

    /// <summary>
    /// Finds or creates a game for one login without adding it. The rank used is the person's rank
    /// under the login's current person type, bucketed by GetRankPosition; replaceLoginId is -1
    /// unless the login would replace a flagged person in a full game.
    /// </summary>
    public GroupInfo SearchGame(LobbyLogin login, GameType gameType, string preferredLevelName, bool noobgame, out int replaceLoginId)
    {
        GroupInfo best = null;
        int rank = 1;
        int rankPosition = 0;
        replaceLoginId = -1;
        if (login != null)
        {
            PersonType type = login.personType;
            LobbyPerson person = login.persons[type];
            rank = person.Rank;
            rankPosition = GetRankPosition(rank,person.GetEfficiency());

            best = GetCompatibleGroupInfo(login.loginId, rank,rankPosition, gameType, preferredLevelName, noobgame, out replaceLoginId);

        }
        if (best == null)
        {
            string levelName = nodeManager.GetLevelName(gameType, preferredLevelName);
            
            best = new GroupInfo(gameType, rank,levelName, noobgame, rankPosition);
            GroupInfoById[best.gameId] = best;
            AddNewGroupInfo(best, rank);
            nodeManager.GetInstanceForGame(best);

        }
        return best;
    }

    /// <summary>
    /// Polled each tick: lobbies that are ready (full, or past GroupCreationMaxTime) start, and
    /// running survival games pull logins from their queue.
    /// </summary>
    public override  void Update()
    {
        //запускается игра.
        foreach (GroupInfo g1 in Instances)
        {

            if (!g1.bStarted && !g1.bStartInProgress && g1.bReady)
            {
                Start(g1);
            }
            if (g1.gameType == GameType.Survival && g1.bStarted)
            {
                g1.TryEnterPerson(this);
            }
        }
    }

    /// <summary>
    /// Finishes a start for a gameId: every roster member is sent the instance, ticket and level
    /// name, then the group is marked started, which also starts its GameTime clock. Unknown or
    /// already started games are ignored.
    /// </summary>
    internal void StartGame(int gameId)
    {
       
        if (!GroupInfoById.ContainsKey(gameId))
        {
            return;
        }
        GroupInfo gi = GroupInfoById[gameId];
        if (gi.bStarted)
        {
            return;
        }

        NodeManager.OneInstanceInfo instanceInfo = nodeManager.getInstanceInfoForGroup(gi);
        serverLobbyManager.SendEnterGameResult(gi.groupPersons, instanceInfo.instance, instanceInfo.ticket, instanceInfo.levelName);
        gi.Start();
    }

    internal void updateGroupInfo(GroupInfo gi, LobbyLogin login)
    {
        gi.updateLogin(login);
    }

    /// <summary>
    /// Pushes a login change to the running instance, including the team from GetTeam (-1 outside
    /// team modes).
    /// </summary>
    internal void updateLogin(GroupInfo gi, LobbyLogin login)
    {
        NodeManager.OneInstanceInfo instanceInfo = nodeManager.getInstanceInfoForGroup(gi);
        int team = gi.GetTeam(login);
        serverLobbyManager.UpdateLogin(instanceInfo, gi.gameId, team, login);
    }

    /// <summary>
    /// Tells the running instance about a newcomer; replaceId names the player being replaced, or
    /// -1.
    /// </summary>
    internal void AddPersonOnInstance(GroupInfo gi, LobbyLogin login, int replaceId)
    {
        NodeManager.OneInstanceInfo instanceInfo = nodeManager.getInstanceInfoForGroup(gi);
        int team = gi.GetTeam(login);
        serverLobbyManager.AddPersonToGame(instanceInfo, gi.gameId, team, login, replaceId);
    }

    /// <summary>
    /// Sends the enter-game result to one login only, after its addition to a running game is
    /// confirmed; unknown games or logins not on the roster are ignored.
    /// </summary>
    internal void ConfirmAddPersonToGame(int gameId, int loginId)
    {
        if (!GroupInfoById.ContainsKey(gameId))
        {
            return;
        }
        GroupInfo gi = GroupInfoById[gameId];
        LobbyLogin login = gi.getLogin(loginId);
        if (login == null)
        {
            return;
        }

        NodeManager.OneInstanceInfo instanceInfo = nodeManager.getInstanceInfoForGroup(gi);
        List<GroupPerson> persons = new List<GroupPerson>();
        persons.Add(new GroupPerson(login));
        serverLobbyManager.SendEnterGameResult(persons, instanceInfo.instance, instanceInfo.ticket, instanceInfo.levelName);
    }


    /// <summary>
    /// One roster entry. Person type and rank are copied from the login when the entry is made, and
    /// removetime is set when the entry is flagged for replacement.
    /// </summary>
    internal class GroupPerson
    {
        public GroupPerson(LobbyLogin login)
        {
            this.login = login;
            this.personType  = login.personType;
            this.teamId = -1;
            this.rank = login.Person.Rank ;
        }
        public GroupPerson(LobbyLogin login,int team)
        {
            this.login = login;
            this.personType = login.personType;
            this.teamId = team;
            this.rank = login.Person.Rank;
        }
        public LobbyLogin login;
        public PersonType personType;
        public float removetime;
        public int teamId = -1;
        public int rank = 1;
    }

    /// <summary>
    /// Roster, team and timing state of one game, from lobby through running game. The lobby phase
    /// lasts until bStarted or bStartInProgress is set; several rules, such as team rebalancing on
    /// removal, apply only in that phase.
    /// </summary>
    public class GroupInfo
    {
        /// <summary>
        /// Lobby lifetime in milliseconds shared by all groups; the SubscribeManager constructor
        /// overwrites it from config.
        /// </summary>
        public static int GroupCreationMaxTime = 5000;
        /// <summary>
        /// Next id to hand out; each constructor call takes one, including the one made during
        /// DeSerialize.
        /// </summary>
        public static int MaxGameId = 1;

        public int gameId;
        public GameType gameType;
        public string LevelName;
        public int personRank;

        /// <summary>
        /// Seconds after creation during which a started game still accepts newcomers; the
        /// constructor recomputes it from server data.
        /// </summary>
        public int AddToGroupTime = 180;
        public int GameTime = 300;
        /// <summary>
        /// Read from remote config when the object is built and sent to peers as the last
        /// serialized field.
        /// </summary>
        public int deathLimit = RemoteXmlConfig.MaxGuildWarDeath;
        public int LeftTime;

        /// <summary>
        /// Active members; together with canRemove it makes up PersonCount.
        /// </summary>
        public List<GroupPerson> groupPersons;
        //register time for removing person from group
        public List<GroupPerson> canRemove;
      
        public int RankPosition;
        public bool bStartInProgress = false;
        bool m_bStarted;

        public bool InstanceStopped;

        public static Assets.Scripts.CommonServerData.ServerDataCollections serverDataCollection;
        public bool noobgame;

        /// <summary>
        /// Login ids per side, used only for TeamMode and GuildMode; they are null for other game
        /// types.
        /// </summary>
        public List<int> team1List;
        public List<int> team2List;
        /// <summary>
        /// Waiting logins for survival games only; null for other types.
        /// </summary>
        public LinkedList<LobbyLogin> queue;

        public int Guild1 = -1;
        public int Guild2 = -1;

        System.DateTime dtLastClearDate = System.DateTime.Now;

        /// <summary>
        /// Creation and start times; MinValue for dtStartDate means the game has not started, which
        /// bStopped and zalipla rely on.
        /// </summary>
        System.DateTime dtCreateDate = System.DateTime.MinValue;
        System.DateTime dtStartDate = System.DateTime.MinValue;

        /// <summary>
        /// Capacity comes from the shared server data, so SetServerDataCollections must run before
        /// any capacity check.
        /// </summary>
        public int MaxPersonCount
        {
            get
            {
                return serverDataCollection.GetGameMembersCount(gameType);
            }
        }
        public int PersonCount
        {
            get
            {
                // Flagged persons still hold their slots until someone replaces them, so a group
                // can be full while few are active.
                return groupPersons.Count + canRemove.Count;
            }
        }

        /// <summary>
        /// Returns the login id flagged earliest (smallest removetime), or -1 when nobody is
        /// flagged.
        /// </summary>
        public int getLoginIdForReplace()
        {
            int idForReplace = -1;
            float minRemoveTime = float.MaxValue;
            for (int i = 0; i < canRemove.Count; i++)
            {
                if (canRemove[i].removetime < minRemoveTime)
                {
                    idForReplace = canRemove[i].login.loginId;
                    minRemoveTime = canRemove[i].removetime;
                }
            }
            return idForReplace;

        }

        public int CanRemoveCount
        {
            get { return canRemove.Count;}
        }

        /// <summary>
        /// Same novice split as CheckNoviceRank, used to check a single person: a rank-1 group
        /// accepts only rank 1, and any other group rejects rank 1.
        /// </summary>
        public bool checkRank(LobbyPerson person)
        {
            if (personRank == 1)
            {
                return person.Rank == 1;
            }
            else 
            {
                return !(person.Rank == 1);
            }
        }

        public bool bStarted { get { return m_bStarted; } }
        /// <summary>
        /// Ready when full, or when GroupCreationMaxTime milliseconds have passed since creation,
        /// e.g. 5000 ms means a half-empty lobby starts after five seconds.
        /// </summary>
        public bool bReady { get { return (PersonCount == MaxPersonCount) || dtCreateDate.AddMilliseconds(GroupCreationMaxTime) < System.DateTime.Now; } }
        public bool bStopped
        {
            get 
            {
                // Stopped when the instance reports it, or once GameTime seconds have passed since
                // Start.
                return this.InstanceStopped || (dtStartDate != System.DateTime.MinValue && dtStartDate.AddSeconds(GameTime) < System.DateTime.Now); 
            }
        }
        public bool zalipla
        {
            // Survival groups count once they have been empty, with an empty queue, for 300
            // seconds since dtLastClearDate; other groups count 600 seconds after their GameTime
            // has run out.
            get
            {
                if (gameType == GameType.Survival)
                {
                    if (groupPersons.Count == 0 && queue.Count == 0 && dtLastClearDate.AddSeconds(300) < System.DateTime.Now)
                    {
                        return true;
                    } 
                    else
                    {
                        return false;
                    }
                }
                return (dtStartDate != System.DateTime.MinValue && dtStartDate.AddSeconds(GameTime + 600) < System.DateTime.Now); 
            }
        }
       

        public static void SetServerDataCollections(Assets.Scripts.CommonServerData.ServerDataCollections sdb)
        {
            serverDataCollection = sdb;
        }


        
        /// <summary>
        /// Builds a group with a fresh gameId and its creation time. With server data,
        /// AddToGroupTime is game time minus the end-point time for the type (or the noob end
        /// point), e.g. 300 - 120 = 180 seconds; without it the defaults are 300 and 180 or 120.
        /// </summary>
        public GroupInfo(GameType _gameType, int rank, string levelName, bool noobgame, int rankPosition)
        {
            gameId = MaxGameId++;
            dtCreateDate = System.DateTime.Now;
            gameType = _gameType;
            LevelName = levelName;
            personRank = rank;
            this.noobgame = noobgame;
            RankPosition = rankPosition;
            if (serverDataCollection != null)
            {
                GameTime = serverDataCollection.GetGameTimeSec(_gameType);
                this.AddToGroupTime = GameTime - (this.noobgame ? RemoteXmlConfig.endPointNoobTimeSec : serverDataCollection.GetGameEndPointTimeSec(_gameType));
            }
            else
            {
                GameTime = 300;
                AddToGroupTime = noobgame? 180 : 120;
            }
            groupPersons = new List<GroupPerson>();
            canRemove = new List<GroupPerson>();
            if (_gameType == GameType.TeamMode || _gameType == GameType.GuildMode)
            {
                team1List = new List<int>();
                team2List = new List<int>();
            }
            if (gameType == GameType.Survival)
            {
                queue = new LinkedList<LobbyLogin>();
            }
            
        }

        internal GroupPerson getGroupPerson(int loginId)
        {
            for (int i = 0; i < groupPersons.Count; i++)
            {
                if (groupPersons[i].login.loginId == loginId)
                {
                    return groupPersons[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Guild-mode persons are never flagged. Survival persons are dropped outright instead of
        /// being kept for replacement, and the empty-since time restarts once the group and queue
        /// are both empty.
        /// </summary>
        internal void setAsCanRemove(GroupPerson gp)
        {
            if (gameType == GameType.GuildMode)
            {
                return;
            }
            groupPersons.Remove(gp);
            if (gameType != GameType.Survival)
            {
                gp.removetime = UnityEngine.Time.time;
                canRemove.Add(gp);
            }
            else
            {
                if (queue!= null && queue.Count == 0 && PersonCount == 0)
                {
                    dtLastClearDate = System.DateTime.Now;
                }
            }

            
        }

        /// <summary>
        /// Puts a flagged person back on the active roster, e.g. when the player returns before
        /// being replaced.
        /// </summary>
        internal void setAsNotCanRemove(int loginId)
        {
            GroupPerson gp = canRemove.Find(x => x.login.loginId == loginId);
            if (gp != null)
            {
                groupPersons.Add(gp);
                canRemove.Remove(gp);
            }
        }

        /// <summary>
        /// personRank is the highest rank on the active roster, never less than 1; flagged persons
        /// are not counted.
        /// </summary>
        void updateGameRank()
        {
            int rank = 1;
            if (groupPersons != null)
            {
                for (int i = 0; i < groupPersons.Count; i++)
                {
                    if(groupPersons[i].rank > rank)
                    {
                        rank = groupPersons[i].rank;
                    }
                }
            }
            this.personRank = rank;
        }

        /// <summary>
        /// Refreshes the login reference and person type of matching entries; each entry's stored
        /// rank stays as captured, and personRank is recomputed from those.
        /// </summary>
        public void updateLogin(LobbyLogin login)
        {
            for (int i = groupPersons.Count - 1; i >= 0; i--)
            {
                if (groupPersons[i].login.loginId == login.loginId)
                {
                    groupPersons[i].login = login;
                    groupPersons[i].personType = login.personType;
                }
            }
            updateGameRank();
        }


        /// <summary>
        /// Frees the slot of the person being replaced; -1 means no replacement.
        /// </summary>
        private void RemoveFromCanRemove(int replaceLoginId)
        {
            if (replaceLoginId == -1)
            {
                return;
            }
            //check for team mode
            if (gameType == GameType.TeamMode  || gameType == GameType.GuildMode)
            {
                team1List.Remove(replaceLoginId);
                team2List.Remove(replaceLoginId);
            }
            for (int i = 0; i < canRemove.Count; i++)
            {
                if (canRemove[i].login.loginId == replaceLoginId)
                {
                    // Decrementing i after RemoveAt rechecks the index where the next entry
                    // shifted down, so none is skipped.
                    canRemove.RemoveAt(i--);
                }
            }
        }

        public void AddPerson(LobbyLogin login, int replaceLoginId)
        {
            AddPerson(login, replaceLoginId, -1);
        }

        /// <summary>
        /// The roster entry is made with team -1; the actual side is recorded only in team1List or
        /// team2List, and GetTeam reads it from there.
        /// </summary>
        public void AddPerson(LobbyLogin login, int replaceLoginId,int teamId)
        {
            RemoveFromCanRemove(replaceLoginId);
            groupPersons.Add(new GroupPerson(login));
            //check for team mode
            if (gameType == GameType.TeamMode  || gameType == GameType.GuildMode)
            {
                AddPersonToTeam(login,teamId);
            }
            updateGameRank();
        }

        internal int GetTeam(LobbyLogin login)
        {
            return GetTeam(login.loginId);
        }

        /// <summary>
        /// Outside team modes this is always -1. Any login not in team1List is reported as team 2,
        /// even one absent from both lists.
        /// </summary>
        internal int GetTeam(int loginId)
        {
            if (gameType != GameType.TeamMode && gameType != GameType.GuildMode)
            {
                return -1;
            }
            else
            {
                if (team1List.Contains(loginId))
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
        }

        /// <summary>
        /// Without a team, the login joins the smaller side, with ties going to team 1. With a
        /// requested team, it joins that side if it has fewer than three members, otherwise the
        /// other side: team 1 with three members sends the login to team 2. Any value other than -1
        /// and 1 is handled as team 2.
        /// </summary>
        private void AddPersonToTeam(LobbyLogin login, int teamId)
        {
            if (teamId == -1)
            {
                int team1 = team1List.Count;
                int team2 = team2List.Count;

                if (team1 > team2)
                {
                    team2List.Add(login.loginId);
                }
                else
                {
                    team1List.Add(login.loginId);
                }
            }
            else if(teamId == 1)
            {
                if (team1List.Count < 3)
                {
                    team1List.Add(login.loginId);
                }
                else
                {
                    team2List.Add(login.loginId);
                }
            }
            else
            {
                if (team2List.Count < 3)
                {
                    team2List.Add(login.loginId);
                }
                else
                {
                    team1List.Add(login.loginId);
                }
            }
        }

        private void RemoveFromTeam(LobbyLogin login)
        {

            if (team1List.Contains(login.loginId))
            {
                team1List.Remove(login.loginId);
            }
            else
                if (team2List.Contains(login.loginId))
            {
                team2List.Remove(login.loginId);
            }
            UpdateTeams();
        }

        /// <summary>
        /// While rebalancing is allowed, moves the last-added member of the larger side when the
        /// sides differ by more than one, e.g. 3 against 1 becomes 2 against 2.
        /// </summary>
        void UpdateTeams()
        {
            int team1 = team1List.Count;
            int team2 = team2List.Count;
            if (canUpdateTeam && Math.Abs(team1 - team2) > 1)
            {
                if (team1 > team2)
                {
                    int loginId = team1List[team1 - 1];
                    team1List.Remove(loginId);
                    team2List.Add(loginId);
                }
                else
                {
                    int loginId = team2List[team2 - 1];
                    team2List.Remove(loginId);
                    team1List.Add(loginId);
                }
            }
        }

        /// <summary>
        /// Drops entries by login id only: team lists, rank and survival timing are left as they
        /// are.
        /// </summary>
        internal void RemovePerson_inst(LobbyLogin login, ILogger logger)
        {
            for (int i = groupPersons.Count - 1; i >= 0; i--)
            {
                if (groupPersons[i].login.loginId == login.loginId)
                {
                    groupPersons.RemoveAt(i);
                    if (logger != null) logger.Send("Remove Login RemovePerson_inst loginId = " + login.loginId + " player = " + login.player.id);

                }
            }
        }

        /// <summary>
        /// Matches by login reference, not id. Team lists are updated only in the lobby phase, so
        /// running games keep their side assignments.
        /// </summary>
        public void RemovePerson(LobbyLogin login)
        {
            for (int i = groupPersons.Count - 1; i >= 0; i--)
            {
                if (groupPersons[i].login == login)
                {
                    groupPersons.RemoveAt(i);
                    
                }
            }
            if (!bStarted && !bStartInProgress && !bStopped)
            {

                if (gameType == GameType.TeamMode  || gameType == GameType.GuildMode)
                {
                    RemoveFromTeam(login);
                }

            }
            updateGameRank();
            if (gameType == GameType.Survival)
            {
                if (queue != null && queue.Count == 0 && PersonCount == 0)
                {
                    dtLastClearDate = System.DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Field order here must match DeSerialize exactly: times and ids, then team lists for team
        /// modes, guild ids for guild mode, the logins and finally deathLimit. The time written is
        /// the lobby time left in milliseconds, e.g. 5000 - 1200 elapsed = 3800, never below 0.
        /// </summary>
        public static void Serialize( BitStream stream, object value, params object[] codecOptions)
        {
            GroupInfo groupInfo = (GroupInfo)value;

            stream.Write(groupInfo.GameTime);
            stream.Write(groupInfo.gameId);
            stream.Write((int)groupInfo.gameType);
            stream.Write(groupInfo.LevelName);
            int creationTime = Math.Max(0, GroupCreationMaxTime - (int)DateTime.Now.Subtract(groupInfo.dtCreateDate).TotalMilliseconds);
            stream.Write(creationTime);
            if (groupInfo.gameType == GameType.TeamMode || groupInfo.gameType == GameType.GuildMode)
            {
                stream.Write(groupInfo.team1List.Count);
                for (int i = 0; i < groupInfo.team1List.Count; i++)
                {
                    stream.Write(groupInfo.team1List[i]);
                }

                stream.Write(groupInfo.team2List.Count);
                for (int i = 0; i < groupInfo.team2List.Count; i++)
                {
                    stream.Write(groupInfo.team2List[i]);
                }
            }

            if (groupInfo.gameType == GameType.GuildMode)
            {
                stream.Write(groupInfo.Guild1);
                stream.Write(groupInfo.Guild2);
            }

            stream.Write(groupInfo.groupPersons.Count);
            for (int i = 0; i < groupInfo.groupPersons.Count; i++)
            {
                LobbyLogin.Serialize(stream, groupInfo.groupPersons[i].login, codecOptions);
            }
            stream.Write(groupInfo.deathLimit);

        }

        /// <summary>
        /// Rebuilds a group on the receiving side. The constructor call takes a new id from
        /// MaxGameId before gameId is overwritten with the sent value; rank, noob flag and rank
        /// position are not transmitted, and the lobby time left lands in LeftTime.
        /// </summary>
        public static object DeSerialize(BitStream stream, params object[] codecOptions)
        {
            int gameTime = stream.Read<int>();
            int gameid = stream.Read<int>();
            GameType gameType = (GameType)stream.Read<int>();
            string level = stream.Read<string>();
            int m_leftTime = stream.Read<int>();
            List<int> team1list = null;
            List<int> team2list = null;

            int guild1 = -1;
            int guild2 = -1;
            if (gameType == GameType.TeamMode || gameType == GameType.GuildMode)
            {
                team1list = new List<int>();
                team2list = new List<int>();
                int listCount = stream.Read<int>();

                for (int i = 0; i < listCount; i++)
                {
                    team1list.Add(stream.Read<int>());
                }

                listCount = stream.Read<int>();
                for (int i = 0; i < listCount; i++)
                {
                    team2list.Add(stream.Read<int>());
                }
            }

            if (gameType == GameType.GuildMode)
            {
                guild1 = stream.Read<int>();
                guild2 = stream.Read<int>();

            }

            int personCount = stream.Read<int>();

            GroupInfo gi = new GroupInfo(gameType, 1, level, false, 0);
            gi.GameTime = gameTime;
            gi.gameId = gameid;
            gi.LeftTime = m_leftTime;
            gi.team1List = team1list;
            gi.team2List = team2list;
            gi.groupPersons = new List<GroupPerson>(personCount);
            gi.Guild1 = guild1;
            gi.Guild2 = guild2;

            for (int i = 0; i < personCount; i++)
            {
                LobbyLogin login = LobbyLogin.DeSerialize(stream, codecOptions) as LobbyLogin;
                // Team lists are set before logins are read, so GetTeam gives each entry its side.
                GroupPerson gp = new GroupPerson(login, gi.GetTeam(login));
                gi.groupPersons.Add(gp);
            }
            gi.deathLimit = stream.Read<int>();

            return gi;
        }



        /// <summary>
        /// Only sets the flag and start time; bStartInProgress is left as it is.
        /// </summary>
        internal void Start()
        {
            m_bStarted = true;
            dtStartDate = System.DateTime.Now;
        }

        /// <summary>
        /// Measured from creation, not start, so time spent in the lobby uses up the joining
        /// window.
        /// </summary>
        internal bool CanAddPerson()
        {
            return dtCreateDate.AddSeconds(AddToGroupTime) > System.DateTime.Now;
        }

        internal LobbyLogin getLogin(int loginId)
        {
            for (int i = 0; i < groupPersons.Count; i++)
            {
                if (groupPersons[i].login.loginId == loginId)
                {
                    return groupPersons[i].login;
                }
            }
            return null;
        }


        /// <summary>
        /// With checkPersonType true, the stored person type must also match the login's current
        /// one.
        /// </summary>
        internal bool HaveLogin(LobbyLogin login, bool checkPersonType)
        {
            for (int i = 0; i < groupPersons.Count; i++)
            {
                if (groupPersons[i].login.loginId == login.loginId)
                {
                    if (!checkPersonType || groupPersons[i].personType == login.personType) return true;
                }
            }
            return false ;
        }

        public override string ToString()
        {
            string result = string.Empty;

            result += "GameId = " + this.gameId;
            result += ", GameType = " + this.gameType;
            result += ", dtCreated = " + this.dtCreateDate;
            result += ", dtStarted = " + this.dtStartDate;
            result += ", rank = " + this.personRank;
            result += ", started = " + this.bStarted;
            result += ", startinprogress = " + this.bStartInProgress;
            result += ", stopped = " + this.bStopped;

            return result;
        }

        bool canUpdateTeam = true;

        /// <summary>
        /// Team sides hold at most three. The first side with room takes the group; if neither has
        /// room, a team is still picked (the smaller side, ties to team 2) as long as rebalancing
        /// is allowed. E.g. sides of 2 and 1 with a group of 2 give team 2.
        /// </summary>
        internal bool canAddTeam(int teamSize,out int teamId)
        {
            teamId = -1;

            if (PersonCount + teamSize > MaxPersonCount)
            {
                return false;
            }
        
            if (gameType != GameType.TeamMode && gameType != GameType.GuildMode)
            {
                return true;
            }
            if (team1List.Count + teamSize <= 3)
            {
                teamId = 1;
                return true;
            }
            else if (team2List.Count + teamSize <= 3)
            {
                teamId = 2;
                return true;
            }
            else if(!canUpdateTeam)
            {
                return false;
            }
            else 
            {
                teamId = (team1List.Count >= team2List.Count)? 2:1;
                return true;
            }

        }

        /// <summary>
        /// Makes room on the chosen side before a group joins and turns off rebalancing for this
        /// game from then on. If the side is short, its members all move over when both sides
        /// together hold at most three, else its first member moves. E.g. team 1 [a, b], team 2
        /// [c], group of 2 for team 1 gives team 2 [c, a, b].
        /// </summary>
        internal void ReservePlaceForTeam(int teamSize, int teamId)
        {
            if (gameType != GameType.TeamMode && gameType != GameType.GuildMode)
            {
                return;
            }
            canUpdateTeam = false;
            if (teamId == 1)
            {
                if (team1List.Count + teamSize <= 3)
                {
                    return;
                }
                else
                {
                    if (team1List.Count + team2List.Count <= 3)
                    {
                        team2List.AddRange(team1List);
                        team1List.Clear();
                    }
                    else
                    {
                        team2List.Add(team1List[0]);
                        team1List.RemoveAt(0);
                    }
                }
            }
            if (teamId == 2)
            {
                if (team2List.Count + teamSize <= 3)
                {
                    return;
                }
                else
                {
                    if (team1List.Count + team2List.Count <= 3)
                    {
                        team1List.AddRange(team2List);
                        team2List.Clear();
                    }
                    else
                    {
                        team1List.Add(team2List[0]);
                        team2List.RemoveAt(0);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only while the game is started and within its joining window. Moves queued logins
        /// in order onto the roster until MaxSurvivalMembers active members, telling the lobby and
        /// the instance about each one.
        /// </summary>
        internal void TryEnterPerson(SubscribeManager subscribeManager)
        {
            if (!bStarted)
            {
                return;
            }
            if (!CanAddPerson())
            {
                return;
            }
            while (queue.Count > 0 && groupPersons.Count < RemoteXmlConfig.MaxSurvivalMembers)
            {
                LobbyLogin login = queue.First.Value;
                queue.RemoveFirst();
                this.AddPerson(login, -1);
                subscribeManager.serverLobbyManager.UpdateGroupInfo(this, null, login);
                login.GameId = gameId; 
                subscribeManager.AddPersonOnInstance(this, login, -1);
            }
        }

        /// <summary>
        /// Does nothing for groups without a queue or logins not in it; otherwise the removal is
        /// broadcast and the empty-since time restarts if the group is now empty.
        /// </summary>
        public void removeFromQueue(SubscribeManager subscribeManager,LobbyLogin login)
        {
            if(queue != null)
            {
                if (queue.Contains(login))
                {
                    queue.Remove(login);
                    subscribeManager.serverLobbyManager.UpdateGroupInfo(this, login, login);

                    if (queue.Count == 0 && PersonCount == 0)
                    {
                        dtLastClearDate = System.DateTime.Now;
                    }
                }
            }
        }

       
        /// <summary>
        /// Only clears the started flag; the start time and roster are kept.
        /// </summary>
        public void Stop()
        {
            m_bStarted = false;
        }

        /// <summary>
        /// Setting GameId here is what lets UnSubscribe and the other lookups find the queued
        /// login's group.
        /// </summary>
        internal void AddInQueue(LobbyLogin login)
        {
            queue.AddLast(login);
            login.GameId = gameId;
        }
    }

    /// <summary>
    /// Selects the value GetRankPosition buckets: rank for Rank, efficiency for any other value.
    /// </summary>
    public enum GameRankingType
    {
        Rank = 1,
        Efficiency,
        Reputation
    }
}
