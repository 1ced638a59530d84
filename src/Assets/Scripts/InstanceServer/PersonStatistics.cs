/*
 * Tracks one player's per-match score, online state and end-of-match rewards on the instance
 * server. Ping, disconnect and timeout checks switch bOnline and raise a caller-owned needUpdate
 * flag only when it actually changes; the caller may drop the entry once canRemove holds. Rank and
 * reward methods read one static ServerDataCollections, which must be set through
 * SetServerDataCollections first; while it is null they change nothing.
 */
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;

namespace Assets.Scripts.InstanceServer
{
    class PersonStatistics
    {
        /// <summary>
        /// Seconds without a ping before CheckOnline marks an online player offline;
        /// CanRemoveTimeout is the shorter wait after the last ping before an offline entry may be
        /// removed.
        /// </summary>
        public const float RemoveFromStatTimeout = 30f;
        public const float CanRemoveTimeout = 10f;

        //statistic
        public int KillCounter;
        public int DeathCounter;
        public int TotalScore;
        public int AchievementScore;
        public int oldXP;
        public int Rank;
        private float lastPingTime;
        public float cache_goldReward;
        public int goldReward;
        public int realtimeGoldBonus;

        public float cache_diamondReward;
        public int diamondReward;
        public int medalReward;

        public bool havePremium;

        public bool notifyAboutCanRemove;

        public readonly int loginId;
        public string Name = string.Empty;
        public int TeamId = -1;
        public bool bOnline = true;
        public int newRank = -1;
        public int newStarsCount = -1;
        public PersonType personType = PersonType.Machinegunner;

        /// <summary>
        /// Last kill time in MissionTimeSec
        /// </summary>
        public int lastKillTimeSec = -1;

        public PersonStatistics(int id, string name, int rank, int xp, PersonType pType, int team)
        {
            loginId = id;
            lastPingTime = Time.time;
            Name = name;
            oldXP = xp;
            Rank = rank;
            TeamId = team;
            personType = pType;
        }

        static private ServerDataCollections serverDataCollections = null;

        static public void SetServerDataCollections(ServerDataCollections db)
        {
            serverDataCollections = db;
        }

        public delegate LobbyLogin LobbyLoginById(int id);

        /// <summary>
        /// Compares the skill for the pre-match XP with the skill for oldXP plus TotalScore. Only
        /// when the skill entries differ are newRank and newStarsCount set (otherwise they stay -1)
        /// and a LearnSkill event sent for the login getLogin returns, if any. A premium bonus from
        /// UpdateXPReward counts only if applied before this.
        /// </summary>
        public void UpdateResultRank(LobbyLoginById getLogin)
        {
            if(serverDataCollections != null)
            {
                int prevRank = Rank;
                int starCount;
                Skill prevSkill = serverDataCollections.GetPersonSkill(oldXP, out starCount);
                Skill nextSkill = serverDataCollections.GetPersonSkill(oldXP + TotalScore, out starCount);

                if(prevSkill.Id != nextSkill.Id)
                {
                    newRank = nextSkill.Rank;
                    newStarsCount = nextSkill.StarsCount;
                    LobbyLogin login = getLogin(loginId);
                    if(login != null)
                    {
                        serverDataCollections.OnEventComplete(login, GameEventType.LearnSkill, nextSkill.Id);
                    }
                }
            }
        }

        /// <summary>
        /// needUpdate is only ever set to true here and in OnPing and CheckOnline, never cleared,
        /// so one flag can collect changes across many players.
        /// </summary>
        public void OnDisconnect(ref bool needUpdate)
        {
            if(bOnline)
            {
                bOnline = false;
                needUpdate = true;
            }
        }

        public void OnPing(ref bool needUpdate)
        {
            lastPingTime = Time.time;
            notifyAboutCanRemove = false;
            if(!bOnline)
            {
                bOnline = true;
                needUpdate = true;
            }
        }

        /// <summary>
        /// After OnDisconnect an entry becomes removable 10 seconds after its last ping; after a
        /// CheckOnline timeout 30 seconds have already passed, so it is removable at once.
        /// </summary>
        public bool canRemove()
        {
            return !bOnline && (Time.time > lastPingTime + CanRemoveTimeout);
        }

        public void CheckOnline(ref bool needUpdate)
        {
            if(bOnline && Time.time > lastPingTime + RemoveFromStatTimeout)
            {
                bOnline = false;
                needUpdate = true;
            }
        }

        internal void RewardForTotalPosition(int pos)
        {
            if(serverDataCollections != null)
            {
                GameReward gr = serverDataCollections.GetRewardByPosition(pos);
                if(gr != null)
                {
                    goldReward += gr.GoldReward;
                    diamondReward += gr.DiamondReward;
                }
            }
        }

        /// <summary>
        /// Premium players gain PremiumXPRewardForGame percent of the score not earned from
        /// achievements. Example: TotalScore 500, AchievementScore 100 and 20 percent give
        /// 400*20/100 = 80, so TotalScore becomes 580 and 80 is returned; integer division drops
        /// fractions, and a non-positive result adds nothing.
        /// </summary>
        internal int UpdateXPReward()
        {
            if(havePremium)
            {
                int achievmentXp = TotalScore - AchievementScore;
                int deltaXp = achievmentXp * RemoteXmlConfig.PremiumXPRewardForGame/100;
                if(deltaXp > 0)
                {
                    TotalScore += deltaXp;
                    return deltaXp;
                }
            }
            return 0;
        }

        /// <summary>
        /// Float caches are truncated, then premium raises all accumulated gold, including any
        /// earlier position reward. Example: goldReward 50 plus cache 12.7 gives 62, and 10 percent
        /// gives 62*110/100 = 68; diamonds get no premium.
        /// </summary>
        internal void RewardForGame()
        {
            goldReward += (int) cache_goldReward;
            diamondReward += (int) cache_diamondReward;
            
            if(havePremium)
            {
                goldReward = goldReward*(100+RemoteXmlConfig.PremiumGoldRewardForGame)/100;
            }
        }
    }
}
