/*
 * Runs survival mode: every kill restarts the killer's 60-second window, and the victim leaves the
 * match. loginsStartTime marks when a person joined and drives gold and medals, while
 * loginsEndTime holds each deadline. Each OnTimer call recomputes rewards for every tracked login
 * and removes those whose deadline passed or whose login is gone. RemoveLogin saves changed items,
 * sends final statistics and drops the login from the instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.InstanceServer;
using Assets.Scripts.CommonServerData;

class SurvivalManager : GameTypeManager {
    Dictionary<int, DateTime> loginsEndTime = new Dictionary<int, DateTime>();
    Dictionary<int, DateTime> loginsStartTime = new Dictionary<int, DateTime>();
    /// <summary>
    /// Logins are queued here and removed after the loop, because removing from loginsEndTime while
    /// enumerating it would throw.
    /// </summary>
    List<int> forRemove = new List<int>();

    List<int> forRemoveStatistic = new List<int>();

    public SurvivalManager(ILogger logger, InstanceGameManager instanceGameManager)
        : base(logger, instanceGameManager) {
    }

    public override void Init() {
        
    }

    public override void OnServerPersonBehaviourInit(ServerPersonBehaviour spb) {
        var ll = spb.GetLobbyLogin();
        if (ll != null) {
            // Only persons with a lobby login are tracked. The start time is set here, so a later
            // kill only moves the deadline.
            SetSurvivalGameTimer(ll);
            loginsStartTime[ll.loginId] = DateTime.Now;
        }
    }

    public override void OnKillTarget(LobbyLogin killer, LobbyLogin target, bool useBird, GameType gType) {
        SetSurvivalGameTimer(killer);
        RemoveLogin(target.loginId);
    }

    #region !!!

    internal override void OnLoginDeSerialize(LobbyLogin ll, ServerDataCollections database) {
        // Replaces the login's quests with the survival quest set for the current time.
        ll.quests = LoginQuestCollection.GetSurvivleQuests(database, DateTime.Now);
    }

    #endregion !!!

    void SetSurvivalGameTimer(LobbyLogin login) {
        int sec = 60;
        loginsEndTime[login.loginId] = DateTime.Now.AddSeconds(sec);
        SendRPC("SurvivalGameTimer", login.player, sec * 1000);
    }

    public override void OnTimer() {
        DateTime now = DateTime.Now;
        foreach (KeyValuePair<int, DateTime> pair in loginsEndTime) {
            int loginId = pair.Key;
            LobbyLogin login = instanceGameManager.getLoginById(loginId);
            if (login == null) {
                forRemove.Add(loginId);
            } else {
                DateTime startTime;
                if (loginsStartTime.TryGetValue(loginId, out startTime)) {
                    TryGold(loginId, startTime);
                    TryGetMedal(loginId, startTime);
                }

                // Checked after rewards are updated, so a login past its deadline still gets gold
                // and medals for its full time before removal.
                if (pair.Value < now)//sec = 60
                {
                    forRemove.Add(loginId);
                }
            }
        }

        for (int i = forRemove.Count - 1; i >= 0; --i) {
            RemoveLogin(forRemove[i]);
            forRemove.RemoveAt(i);
        }
    }

    /// <summary>
    /// Drops statistics entries for any login not in loginsEndTime.
    /// </summary>
    public void TryClearStatistic() {
        foreach (KeyValuePair<int, PersonStatistics> pair in GameStatistics.Instance.Statistics) {
            if (!loginsEndTime.ContainsKey(pair.Key)) {
                forRemoveStatistic.Add(pair.Key);
            }
        }

        for (int i = forRemoveStatistic.Count - 1; i >= 0; i--) {
            GameStatistics.Instance.RemoveFromStatistics(forRemoveStatistic[i]);
            forRemoveStatistic.RemoveAt(i);
        }
    }

    void TryGold(int loginId, DateTime dateTime) {
        // Reads the start time from loginsStartTime by id. bChangeItems marks the person for
        // saving in RemoveLogin, and the updated statistic is sent as non-final.
        int gold = GetGold(loginsStartTime[loginId]);
        PersonStatistics st;
        if(GameStatistics.Instance.Statistics.TryGetValue(loginId, out st) && st.goldReward != gold) {
            st.goldReward = gold;
            ServerPersonBehaviour spb = instanceGameManager.GetInstancePersonByLoginId(loginId);
            if(spb != null) { spb.bChangeItems = true; }

            LobbyLogin login = instanceGameManager.getLoginById(loginId);
            if(login != null) {
                SendStatistic(login, false);
            }
        }
    }

    public void TryGetMedal(int loginId, DateTime startTime) {
        PersonStatistics stat;
        if(GameStatistics.Instance.Statistics.TryGetValue(loginId, out stat)) {
            // The medal count is set from elapsed seconds rather than incremented: 65–124 gives 1,
            // 125–184 gives 2, and 185 or more gives 3. A change is reported only when the count
            // differs.
            int sec = (int)(DateTime.Now - startTime).TotalSeconds;
            int newMeddalCount = 0;
            if(sec >= 65) {
                newMeddalCount = 1;
            }

            if(sec >= 125) {
                newMeddalCount = 2;
            }

            if(sec >= 185) {
                newMeddalCount = 3;
            }
            if(stat.medalReward != newMeddalCount) {
                stat.medalReward = newMeddalCount;
                var login = instanceGameManager.getLoginById(loginId);
                OnChangeMedal(login, stat.medalReward);
            }
        }
    }

    public int GetGold(DateTime startTime) {
        var time = (int)(DateTime.Now - startTime).TotalSeconds;
        // Integer division gives one per full 10 seconds plus five per full minute. For example,
        // 125 seconds gives 12 + 10 = 22.
        return 1 * (time / 10) + 5 * (time / 60);
    }

    void RemoveLogin(int loginId) {
        loginsEndTime.Remove(loginId);
        loginsStartTime.Remove(loginId);

        ServerPersonBehaviour target = instanceGameManager.GetInstancePersonByLoginId(loginId);
        // Items gained during the session are saved only when marked changed and a SyncPerson
        // callback exists. The flag is then reset so they are not saved twice.
        if (target != null) { target.IgnoreCheatDeath = true; }

        //save all luck while session
        if (target != null && target.bChangeItems && instanceGameManager.SyncPerson != null) {
            instanceGameManager.SyncPerson(target);
            target.bChangeItems = false;
        }

        var login = instanceGameManager.getLoginById(loginId);
        if (login != null) {
            var stats = GameStatistics.Instance;
            SendStatistic(login, true);
            instanceGameManager.SyncStatistic(stats, loginId);
            instanceGameManager.RemoveLogin(login);
        }
    }

    public void SendStatistic(LobbyLogin login, bool isFinal){
        var stats = GameStatistics.Instance;
        var scoreForItemIncrease = 10;
        // Seconds left until local midnight; for example, at 23:00 it is 86400 - 82800 = 3600.
        // isFinal is sent as 0, otherwise -1.
        var timeUpForNextStatistic = 86400 - (int)DateTime.Now.TimeOfDay.TotalSeconds;
        Logger.Send("SurvivalManager.SendStatistic loginId=" + login.loginId + " login.player.id=" + login.player.id);
        SendRPC("SendStatistic", login.player, stats, isFinal ? 0 : -1, scoreForItemIncrease, timeUpForNextStatistic);
    }

    /// <summary>
    /// A dead survival player never comes back; the kill removes the login instead.
    /// </summary>
    internal override bool CanResurrect(LobbyLogin login, ServerPersonBehaviour spb) {
        return false;
    }
}
