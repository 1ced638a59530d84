/*
 * Keeps per-login match statistics for an instance server in one lazily created singleton, keyed
 * by login id. Kill, assist, achievement, cheat-death, ping and disconnect events update it, and
 * each change raises OnStatisticChange. Serialize packs the table, the team hidden points and the
 * winner reward into a uLink BitStream, and DeSerialize rebuilds them in the same order. At game
 * end OnGameStop picks winners among online players and UpdateResult gives rewards once; the
 * bUpdated flag then blocks every further change until Clear. SetInstanceGameManager and
 * SetServerDataCollections must come first, since those paths use their values without null
 * checks.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CommonServerData.Entries;
using uLink;

namespace Assets.Scripts.InstanceServer {
    class GameStatistics {
        ILogger logger = null;
        public void setLogger(ILogger logger) {
            this.logger = logger;
        }

        /// <summary>
        /// Entries are replaced whole by RegisterPlayer and ResetLoginStatistics, never merged, and
        /// the dictionary is emptied by both Clear and DeSerialize.
        /// </summary>
        private Dictionary<int, PersonStatistics> statistics = new Dictionary<int, PersonStatistics>();
        public Dictionary<int, PersonStatistics> Statistics {
            get { return statistics; }
        }

        /// <summary>
        /// Maps a team id to kills carried over from entries that ResetLoginStatistics replaced, so
        /// those kills outlive the entry; serialized after the player table.
        /// </summary>
        public Dictionary<int, int> hiddenPoints = new Dictionary<int, int>();
        public bool LockstatistickSend = false;

        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event System.Action<NetworkView, int> OnChangeMedal = (NetworkView view, int medalCount) => { };

        /// <summary>
        /// Private so that the only object is the one handed out by Instance.
        /// </summary>
        private GameStatistics() {
        }

        private static GameStatistics _instance = null;

        /// <summary>
        /// Created on first access and then kept; Clear empties this object rather than replacing
        /// it.
        /// </summary>
        public static GameStatistics Instance {
            get {
                if (_instance == null)
                    _instance = new GameStatistics();

                return _instance;
            }
        }

        private InstanceGameManager instanceGameManager = null;
        public void SetInstanceGameManager(InstanceGameManager igm) {
            instanceGameManager = igm;
        }

        private Assets.Scripts.CommonServerData.ServerDataCollections serverDataCollections = null;
        public void SetServerDataCollections(Assets.Scripts.CommonServerData.ServerDataCollections db) {
            serverDataCollections = db;
        }

        public delegate void OnStatisticChangeHandler(GameStatistics gs);
        public event OnStatisticChangeHandler OnStatisticChange;

        /// <summary>
        /// Shared by OnGameStop and UpdateResult so both rank players the same way: more kills
        /// first, then fewer deaths, then higher score, then name.
        /// </summary>
        private static PersonStatisticComparer personStatisticComparer = new PersonStatisticComparer();

        public delegate void OnCanRemoveHandler(int loginId, bool canRemove);
        public event OnCanRemoveHandler OnCanRemove;

        /// <summary>
        /// A new entry is made only for an unknown login or a changed person type; otherwise
        /// counters, name, rank and team stay and only havePremium is refreshed. Example:
        /// registering login 7 again with the same type keeps its 5 kills.
        /// </summary>
        public void RegisterPlayer(int loginId, string name, int rank, int xp, PersonType personType, int team, bool havePremium) {
            if (!statistics.ContainsKey(loginId))
                statistics[loginId] = new PersonStatistics(loginId, name, rank, xp, personType, team);
            else if (statistics[loginId].personType != personType)
                statistics[loginId] = new PersonStatistics(loginId, name, rank, xp, personType, team);

            statistics[loginId].havePremium = havePremium;

            if (OnStatisticChange != null)
                OnStatisticChange(_instance);
        }

        public LobbyLogin GetLogin(NetworkPlayer player) {
            if (instanceGameManager != null)
                return instanceGameManager.getLogin(player);
            return null;
        }


        /// <summary>
        /// Lets a GameStatistics value travel as an RPC argument; DeSerialize and Serialize must
        /// read and write the same fields in the same order.
        /// </summary>
        public void RegisterBitStreamCodecs() {
            BitStreamCodec.Add<GameStatistics>(DeSerialize, Serialize);
        }

        public void OnGameStop() {
            // Sorting happens before offline players are dropped, so sortedStat[0] is the best
            // online player; winner stays -2 outside team modes.
            List<PersonStatistics> sortedStat = new List<PersonStatistics>(statistics.Values);
            sortedStat.Sort(personStatisticComparer);

            sortedStat.RemoveAll((PersonStatistics x) => { return !x.bOnline; });

            if (sortedStat.Count == 0)
                return;

            int winner = -2;
            // In free-for-all modes only the top sorted player gets the map-win achievement.
            if (instanceGameManager.GameType == GameType.Deathmatch || instanceGameManager.GameType == GameType.DuelMode || instanceGameManager.GameType == GameType.Tournament) {
                ServerPersonBehaviour spb = instanceGameManager.GetInstancePersonByLoginId(sortedStat[0].loginId);
                if (spb != null) {
                    AchievementManager.OnMapWin(spb.GetLobbyLoginByNetworkPlayer(spb.View.owner), spb.View);
                }
            } else if (instanceGameManager.GameType == GameType.TeamMode || instanceGameManager.GameType == GameType.GuildMode) {
                // A team's score is the sum of its online members' kills; entries whose team is
                // neither 1 nor 2 are not counted. Equal scores fall to the else branch, so 12
                // against 12 makes team 2 the winner.
                int team1_score = 0;
                int team2_score = 0;
                foreach (PersonStatistics ps in sortedStat) {
                    if (ps.TeamId == 1)
                        team1_score += ps.KillCounter;
                    else if (ps.TeamId == 2)
                        team2_score += ps.KillCounter;
                }
                if (team1_score > team2_score)
                    winner = 1;
                else
                    winner = 2;
                foreach (PersonStatistics ps in sortedStat) {
                    if (ps.TeamId == winner) {
                        ServerPersonBehaviour spb = instanceGameManager.GetInstancePersonByLoginId(ps.loginId);
                        if (spb != null) {
                            AchievementManager.OnMapWin(spb.GetLobbyLoginByNetworkPlayer(spb.View.owner), spb.View);
                        }
                    }
                }

                if (instanceGameManager.GameType == GameType.GuildMode) {
                    int guild1id = instanceGameManager.group.Guild1;
                    int guild2id = instanceGameManager.group.Guild2;
                    // firs_win is 1, -1, or 0 for a draw; the result is sent even on a draw, but
                    // guild war victory achievements are only given when one side scored more.
                    int firs_win = 0;
                    if (team1_score > team2_score)
                        firs_win = 1;
                    if (team1_score < team2_score)
                        firs_win = -1;
                    instanceGameManager.SendGuildWarResult(guild1id, guild2id, firs_win);
                    if (firs_win != 0) {
                        foreach (PersonStatistics ps in sortedStat) {
                            if (ps.TeamId == winner) {
                                ServerPersonBehaviour spb = instanceGameManager.GetInstancePersonByLoginId(ps.loginId);
                                if (spb != null) {
                                    AchievementManager.VictoryGuildWar(spb.GetLobbyLoginByNetworkPlayer(spb.View.owner), spb.View);
                                }
                            }
                        }
                    }
                }
            }
            // Exceptions from the game-stop handlers are logged and swallowed so this method
            // always returns normally.
            try {
                InstanceEvents.OnGameStop(sortedStat, winner, instanceGameManager.GameType);
            } catch (System.Exception e) {
                if (logger != null)
                    logger.Send(e.ToString(), ErrorLevel.exception);
            }
        }

        public bool ignoreOnlineState = false;
        bool bUpdated = false;
        /// <summary>
        /// Runs once per game: after the first call bUpdated makes every later call return until
        /// Clear. Positions count only online players in comparer order, so offline entries leave
        /// no gaps; sorted A online, B offline, C online gives A position 1 and C position 2.
        /// </summary>
        public void UpdateResult(ServerPersonBehaviour.OnUpdateStatisticInfoHandler handler) {
            if (bUpdated)
                return;

            List<PersonStatistics> sortedStat = statistics.Values.ToList();
            sortedStat.Sort(personStatisticComparer);

            int realPos = 1;
            for (int i = 0; i < sortedStat.Count; i++) {
                if (sortedStat[i].bOnline) {
                    sortedStat[i].RewardForTotalPosition(realPos);
                    realPos++;
                }
            }

            // This second pass walks the unsorted dictionary after every position is set; the
            // handler is called only for positive XP and a login that resolves.
            foreach (PersonStatistics ps in this.statistics.Values) {
                if (ps.bOnline) {
                    int xp = ps.UpdateXPReward();//sum of diff extra xp rewards + final points
                    if (xp > 0 && handler != null) {
                        LobbyLogin ll = getLogin(ps.loginId);
                        if (ll != null)
                            handler(ll, -1, false, xp, false, XPSource.KillPerson, instanceGameManager.GameType, false);
                    }

                    ps.RewardForGame();

                    ps.UpdateResultRank(getLogin);
                }
            }

            bUpdated = true;
        }

        private LobbyLogin getLogin(int loginId) {
            if (instanceGameManager != null)
                return instanceGameManager.getLoginById(loginId);
            return null;
        }

        /// <summary>
        /// Folds one entry into the running best: null or offline entries lose, then kills, deaths
        /// and score decide as in the comparer, and a name tie keeps the alphabetically smaller
        /// name, or the candidate when names are equal. Example: both with 4 kills, candidate 1
        /// death against 2 wins.
        /// </summary>
        private PersonStatistics GetBest(PersonStatistics candidate, PersonStatistics best) {
            if (best == null)
                return candidate;
            if (candidate == null)
                return best;

            if (!candidate.bOnline)
                return best;
            if (!best.bOnline)
                return candidate;

            if (candidate.KillCounter != best.KillCounter) {
                if (candidate.KillCounter > best.KillCounter)
                    return candidate;
                else if (candidate.KillCounter < best.KillCounter)
                    return best;
            }
            if (candidate.DeathCounter != best.DeathCounter) {
                if (candidate.DeathCounter < best.DeathCounter)
                    return candidate;
                else if (candidate.DeathCounter > best.DeathCounter)
                    return best;
            }
            if (candidate.TotalScore != best.TotalScore) {
                if (candidate.TotalScore > best.TotalScore)
                    return candidate;
                else if (candidate.TotalScore < best.TotalScore)
                    return best;
            }
            if (string.Compare(candidate.Name, best.Name) > 0)
                return best;

            return candidate;
        }

        /// <summary>
        /// Wire layout: entry count, then per entry the key and 15 fields, then hidden point count
        /// and pairs, the friend bonus, and the winner login id (-1 for none) followed by five
        /// winner fields only when a winner exists. DeSerialize reads exactly this order.
        /// </summary>
        public void Serialize(BitStream stream, object value, params object[] codecOptions) {
            int size = statistics.Count;
            stream.Write(size);
            PersonStatistics best = null;
            foreach (int key in statistics.Keys) {
                PersonStatistics ps = statistics[key];
                // The best entry is found in the same pass that writes the entries.
                best = GetBest(ps, best);
                stream.Write(key);
                stream.Write(ps.Name);
                stream.Write(ps.Rank);
                // oldXP is read back on the other side as the xp constructor argument.
                stream.Write(ps.oldXP);
                stream.Write((int)ps.personType);
                stream.Write(ps.TeamId);
                stream.Write(ps.DeathCounter);
                stream.Write(ps.KillCounter);
                stream.Write(ps.TotalScore);
                stream.Write(ps.newRank);
                stream.Write(ps.newStarsCount);
                stream.Write(ps.goldReward);
                stream.Write(ps.diamondReward);
                stream.Write(ps.bOnline);
                stream.Write(ps.medalReward);
                stream.Write(ps.realtimeGoldBonus);
            }
            int hpsize = hiddenPoints.Count;
            stream.Write(hpsize);
            foreach (int key in hiddenPoints.Keys) {
                stream.Write(key);
                stream.Write(hiddenPoints[key]);
            }
            stream.Write(RemoteXmlConfig.FriendGameBonus);
            GameWinnerReward gwr = serverDataCollections.GetGameWinnerReward();
            // size counts all entries, offline ones included, when compared with MinPersonCount.
            best = CheckWinnerRewardCondition(best, gwr, size);
            stream.Write(best == null ? -1 : best.loginId);
            if (best != null) {
                stream.Write((int)best.personType);
                stream.Write(gwr.gold);
                stream.Write(gwr.emerald);
                stream.Write(gwr.GetRewardItemId(best.personType, serverDataCollections));
                stream.Write(gwr.ItemCount);
            }
        }

        /// <summary>
        /// Gives no winner when the mode is duel or survival, when no reward is configured, or when
        /// there are fewer entries than MinPersonCount; example MinPersonCount 4 with 3 entries
        /// returns null, so -1 goes on the wire.
        /// </summary>
        private PersonStatistics CheckWinnerRewardCondition(PersonStatistics best, GameWinnerReward gwr, int count) {
            if (instanceGameManager.GameType == GameType.DuelMode || instanceGameManager.GameType == GameType.Survival) {
                return null;
            }
            if (gwr == null) {
                return null;
            }
            if (gwr.MinPersonCount > count) {
                return null;
            }
            return best;
        }

        /// <summary>
        /// Filled only by DeSerialize on the receiving side; the winner fields keep their previous
        /// values when the stream carries -1.
        /// </summary>
        public int FriendGameBonus = 1;
        public int winnerLoginId = -1;
        public PersonType winnerPersonType = PersonType.Machinegunner;
        public int winnerGoldReward = 0;
        public int winnerEmeraldReward = 0;
        public int winnerItemId = -1;
        public int winnerItemCount = 0;

        public object DeSerialize(BitStream stream, params object[] codecOptions) {
            statistics.Clear();
            int size = stream.Read<int>();
            for (int i = 0; i < size; i++) {
                int key = stream.Read<int>();
                // C# evaluates arguments left to right, so the reads yield name, rank, xp, type
                // and team in wire order.
                PersonStatistics ps = new PersonStatistics(key, stream.Read<string>(), stream.Read<int>(), stream.Read<int>(), (PersonType)stream.Read<int>(), stream.Read<int>());
                ps.DeathCounter = stream.Read<int>();
                ps.KillCounter = stream.Read<int>();
                ps.TotalScore = stream.Read<int>();
                ps.newRank = stream.Read<int>();
                ps.newStarsCount = stream.Read<int>();
                ps.goldReward = stream.Read<int>();
                ps.diamondReward = stream.Read<int>();
                ps.bOnline = stream.Read<bool>();
                ps.medalReward = stream.Read<int>();
                ps.realtimeGoldBonus = stream.Read<int>();
                statistics[key] = ps;
            }
            hiddenPoints.Clear();
            int hpsize = stream.Read<int>();
            for (int i = 0; i < hpsize; i++) {
                int key = stream.Read<int>();
                int hp = stream.Read<int>();
                hiddenPoints[key] = hp;
            }
            FriendGameBonus = stream.Read<int>();
            winnerLoginId = stream.Read<int>();
            if (winnerLoginId != -1) {
                winnerPersonType = (PersonType)stream.Read<int>();
                winnerGoldReward = stream.Read<int>();
                winnerEmeraldReward = stream.Read<int>();
                winnerItemId = stream.Read<int>();
                winnerItemCount = stream.Read<int>();
            }
            // Returns the singleton, which the reads above have just filled, instead of a new
            // object.
            return Instance;
        }

        /// <summary>
        /// Before an entry is replaced, the kills of a teamed entry go to hiddenPoints; a team 2
        /// entry with 3 kills and hiddenPoints[2] = 5 gives 8. With canCreate false the old entry
        /// stays in place after its kills are copied.
        /// </summary>
        internal void ResetLoginStatistics(LobbyLogin login, bool canCreate, int team) {
            if (bUpdated)
                return;
            int loginId = login.loginId;
            LobbyPerson person = login.Person;

            if (statistics.ContainsKey(loginId)) {
                PersonStatistics ps = statistics[loginId];
                if (ps != null && ps.TeamId != -1 && ps.KillCounter > 0) {
                    if (hiddenPoints.ContainsKey(ps.TeamId))
                        hiddenPoints[ps.TeamId] += ps.KillCounter;
                    else
                        hiddenPoints[ps.TeamId] = ps.KillCounter;
                }
            }

            if (canCreate) {
                statistics[loginId] = new PersonStatistics(loginId, login.FullPersonName, person.Rank, person.Xp, login.personType, team);
                statistics[loginId].havePremium = login.HavePremiumOnLocation;
            }
            if (OnStatisticChange != null)
                OnStatisticChange(_instance);
        }

        /// <summary>
        /// Reports can-remove as true even when the login had no entry.
        /// </summary>
        internal void RemoveFromStatistics(int loginId) {
            if (statistics.ContainsKey(loginId))
                statistics.Remove(loginId);
            SendCanRemove(loginId, true);
        }

        internal void SendCanRemove(int loginId, bool canRemove) {
            if (OnCanRemove != null)
                OnCanRemove(loginId, canRemove);
        }

        /// <summary>
        /// Counts a death with no killer and no XP; the handler is still called when the login has
        /// no entry.
        /// </summary>
        public void AddCheatDeath(LobbyLogin login, ServerPersonBehaviour.OnUpdateStatisticInfoHandler handler) {
            if (bUpdated)
                return;

            if (login == null)
                return;

            int loginId = login.loginId;
            if (statistics.ContainsKey(loginId))
                statistics[loginId].DeathCounter++;
            if (handler != null)
                handler(login, -1, false, 0, true, XPSource.KillPerson, instanceGameManager.GameType, false);

            if (OnStatisticChange != null)
                OnStatisticChange(_instance);
        }

        public event System.Action<uLink.NetworkView, bool, int, int> OnKillNotofication;

        /// <summary>
        /// The kill notification goes out before the instanceGameManager check, so it is sent even
        /// when no counters change. Both player ids are mapped to login ids; the handler is told of
        /// the kill with XP and of the victim's death before the counters move.
        /// </summary>
        public void AddKillInfo(ServerPersonBehaviour attacker_spb, uLink.NetworkView attacker, int victimId, int xp, Assets.Scripts.CommonServerData.Entries.Skill victimSkill, ILogger logger, ServerPersonBehaviour.OnUpdateStatisticInfoHandler handler) {
            if (bUpdated)
                return;

            int killerId = attacker.owner.id;
            if (OnKillNotofication != null && attacker_spb != null)
                OnKillNotofication(attacker, true, xp, attacker_spb.series);
            if (instanceGameManager != null) {
                int killer_loginId = instanceGameManager.GetLoginIdByPlayerId(killerId);
                int victim_loginId = instanceGameManager.GetLoginIdByPlayerId(victimId);
                LobbyLogin killer_login = instanceGameManager.getLoginById(killer_loginId);
                LobbyLogin victim_login = instanceGameManager.getLoginById(victim_loginId);
                if (handler != null) {
                    handler(killer_login, victim_loginId, true, xp, false, XPSource.KillPerson, instanceGameManager.GameType, true);
                    handler(victim_login, killer_loginId, false, 0, true, XPSource.KillPerson, instanceGameManager.GameType, true);
                }
                if (logger != null) {
                    string serverMsg =
                        // обрезаем текст, так как uLog его не понимает
                        "killerId = " + killerId.ToString() +//00
                        " victimId = " + victimId.ToString() +//01
                        " killer_loginId = " + killer_loginId.ToString() +//10
                        " victim_loginId = " + victim_loginId.ToString();//11

                    logger.Send(serverMsg);
                }

                PersonStatistics ps;
                // Outside survival, gold builds up in cache_goldReward; in survival it goes
                // straight into realtimeGoldBonus, truncated per kill: xp 10 with koeff 0.25 adds
                // 2.
                if (statistics.TryGetValue(killer_loginId, out ps)) {
                    ps.KillCounter++;
                    ps.TotalScore += xp;
                    if (victimSkill != null) {
                        // Reads the static GameTypeManager.CurrentGameType, not
                        // instanceGameManager.GameType.
                        if (GameTypeManager.CurrentGameType != GameType.Survival) {
                            ps.cache_goldReward += xp * victimSkill.GoldRewardKoeff;
                        } else {
                            ps.realtimeGoldBonus += (int)(xp * victimSkill.GoldRewardKoeff);
                        }
                        ps.cache_diamondReward += xp * victimSkill.DiamondRewardKoeff;
                    }
                }
                if (statistics.ContainsKey(victim_loginId))
                    statistics[victim_loginId].DeathCounter++;
            }

            if (OnStatisticChange != null)
                OnStatisticChange(_instance);
        }

        /// <summary>
        /// Each assistant earns 1 point plus any AllXP equipment bonus; a bonus of 2 gives 3 points
        /// and 3 × koeff gold. The last killer's view gets no notification here, since AddKillInfo
        /// already sent one. Assistants without an entry are notified but get no score or handler
        /// call.
        /// </summary>
        public void AddAssistInfo(NetworkView lastKiller, int victimId, List<int> attacker_loginIds, Assets.Scripts.CommonServerData.Entries.Skill victimSkill,
            ServerPersonBehaviour.OnUpdateStatisticInfoHandler handler) {
            if (bUpdated)
                return;

            if (instanceGameManager != null) {
                int victim_loginId = instanceGameManager.GetLoginIdByPlayerId(victimId);
                for (int i = 0; i < attacker_loginIds.Count; i++) {

                    int xp2 = 1;
                    ServerPersonBehaviour spb = instanceGameManager.GetInstancePersonByLoginId(attacker_loginIds[i]);
                    if (spb != null) {
                        int bonus = 0;
                        if (spb.HaveEquipBonus(Assets.Scripts.CommonServerData.Entries.Stats.AllXP, out bonus)) {
                            xp2 += bonus;
                        }

                        if (OnKillNotofication != null && spb.View != lastKiller)
                            OnKillNotofication(spb.View, false, xp2, 0);
                    }
                    int attacker_loginId = attacker_loginIds[i];
                    if (statistics.ContainsKey(attacker_loginId)) {
                        PersonStatistics ps = statistics[attacker_loginId];
                        ps.TotalScore += xp2;
                        if (victimSkill != null) {
                            if (GameTypeManager.CurrentGameType != GameType.Survival) {
                                ps.cache_goldReward += xp2 * victimSkill.GoldRewardKoeff;
                            } else {
                                ps.realtimeGoldBonus += (int)(xp2 * victimSkill.GoldRewardKoeff);
                            }
                            ps.cache_diamondReward += xp2 * victimSkill.DiamondRewardKoeff;
                        }

                        LobbyLogin ll = instanceGameManager.getLoginById(attacker_loginId);
                        if (handler != null)
                            handler(ll, victim_loginId, false, xp2, false, XPSource.KillPerson, instanceGameManager.GameType, true);
                    }
                }
            }

            if (OnStatisticChange != null) {
                OnStatisticChange(_instance);
            }
        }

        /// <summary>
        /// The XP goes into both TotalScore and AchievementScore, so achievements also count in the
        /// comparer's score step.
        /// </summary>
        internal void AddAchievementReward(int targetId, int xp, ServerPersonBehaviour.OnUpdateStatisticInfoHandler handler) {
            if (bUpdated)
                return;

            if (instanceGameManager != null) {
                int login_id = instanceGameManager.GetLoginIdByPlayerId(targetId);
                if (statistics.ContainsKey(login_id)) {
                    statistics[login_id].TotalScore += xp;
                    statistics[login_id].AchievementScore += xp;
                    LobbyLogin ll = instanceGameManager.getLoginById(login_id);
                    if (handler != null)
                        handler(ll, -1, false, xp, false, XPSource.Achievement, instanceGameManager.GameType, true);
                }
            }

            if (OnStatisticChange != null) {
                OnStatisticChange(_instance);
            }
        }

        /// <summary>
        /// Reused by every call and reset per line by setting Length to 0.
        /// </summary>
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        public void PrintStatistics(ILogger logger) {
            if (logger == null)
                return;

            logger.Send("Start Statistic Log");
            foreach (var kvp in statistics) {
                sb.Length = 0;
                sb.Append("PersonId ").Append(kvp.Key)
                    .Append(" name = ").Append(kvp.Value.Name)
                    .Append(" killCount =  ").Append(kvp.Value.KillCounter)
                    .Append(" deathCount = ").Append(kvp.Value.DeathCounter)
                    .Append(" scores = ").Append(kvp.Value.TotalScore);
                logger.Send(sb.ToString());
            }
            logger.Send("Stop Statistic Log");
        }

        /// <summary>
        /// Also resets bUpdated, so changes are accepted again; event subscriptions,
        /// FriendGameBonus and winner fields are left as they are.
        /// </summary>
        public void Clear(ILogger logger) {
            if (logger != null)
                logger.Send("GameStatistics.Clear()");
            statistics.Clear();
            hiddenPoints.Clear();
            bUpdated = false;
        }

        /// <summary>
        /// -1 stands for no login; the event fires only when the entry reports a change.
        /// </summary>
        internal void OnPing(int loginId) {
            bool changed = false;
            if (loginId == -1)
                return;

            if (statistics.ContainsKey(loginId))
                statistics[loginId].OnPing(ref changed);
            if (changed && OnStatisticChange != null)
                OnStatisticChange(_instance);
        }

        internal void OnDisconnect(int loginId) {
            bool changed = false;
            if (loginId == -1)
                return;

            if (statistics.ContainsKey(loginId))
                statistics[loginId].OnDisconnect(ref changed);
            if (changed && OnStatisticChange != null)
                OnStatisticChange(_instance);
        }

        /// <summary>
        /// Updates the online state of every entry; notifyAboutCanRemove makes each entry send
        /// can-remove at most once, and one change event covers the whole pass.
        /// </summary>
        internal void CheckOnline(ILogger logger) {
            bool changed = false;
            foreach (PersonStatistics ps in statistics.Values) {
                ps.CheckOnline(ref changed);
                if(ps.canRemove() && !ps.notifyAboutCanRemove) {
                    ps.notifyAboutCanRemove = true;
                    SendCanRemove(ps.loginId, true);
                }
            }
            if (changed) {
                if (logger != null)
                    logger.Send("CheckOnline sendStats");
                if (OnStatisticChange != null)
                    OnStatisticChange(_instance);
            }
        }
    }

    class PersonStatisticComparer : IComparer<PersonStatistics> {
        public int Compare(PersonStatistics x, PersonStatistics y) {
            if (x == null)
                return 1;

            if (y == null)
                return -1;

            if (x.KillCounter != y.KillCounter) {
                return y.KillCounter - x.KillCounter;
            }

            if (x.DeathCounter != y.DeathCounter) {
                return x.DeathCounter - y.DeathCounter;
            }

            if (x.TotalScore != y.TotalScore) {
                return y.TotalScore - x.TotalScore;
            }

            return string.Compare(x.Name, y.Name);
        }
    }
}
