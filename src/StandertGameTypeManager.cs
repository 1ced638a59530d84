/*
 * Standard rules: no timed work, resurrection is blocked only for tournament players who are out
 * of lives, and a medal is given for the first kill in each phase of the match.
 */
using Assets.Scripts.InstanceServer;

class StandertGameTypeManager : GameTypeManager {

    public StandertGameTypeManager(ILogger logger, InstanceGameManager instanceGameManager)
        : base(logger, instanceGameManager) {
    }

    public override void OnTimer() {
        //nothing
    }

    internal override bool CanResurrect(LobbyLogin login, ServerPersonBehaviour spb) {
        if (login.loginTournamentInfo != null && instanceGameManager.GameType == GameType.Tournament && login.loginTournamentInfo.GetLifes(spb.PersonType) <= 0) {
            return false;
        }
        return true;
    }

    public override void OnKillTarget(LobbyLogin killer, LobbyLogin target, bool useBird, GameType gType) {
        PersonStatistics st;
        if (GameStatistics.Instance.Statistics.TryGetValue(killer.loginId, out st)) {
            // Both values are percentages of the full match time still left: gameT for now, and
            // killT for this killer's previous kill. lastKillTimeSec is stored in seconds, hence
            // the extra * 1000.
            int gameT = instanceGameManager.LeftTime * 100 / instanceGameManager.MaxGameTimeMs;
            int killT = st.lastKillTimeSec * 1000 * 100 / instanceGameManager.MaxGameTimeMs;


            // For example, with a 600000 ms match, 420000 ms left and a last kill stored as 0 s,
            // gameT is 70 and killT is 0, so a medal is given. A next kill at 400000 ms gives 66
            // and 70, both in this band, so no medal.
            if (InIntervalTime(gameT, 50, 100) && !InIntervalTime(killT, 50, 100)) {
                st.medalReward += 1;
                OnChangeMedal(killer, st.medalReward);
            }

            if (InIntervalTime(gameT, 20, 50) && !InIntervalTime(killT, 20, 50)) {
                st.medalReward += 1;
                OnChangeMedal(killer, st.medalReward);
            }

            if (InIntervalTime(gameT, 0, 20) && !InIntervalTime(killT, 0, 20)) {
                st.medalReward += 1;
                OnChangeMedal(killer, st.medalReward);
            }

            st.lastKillTimeSec = instanceGameManager.LeftTime / 1000;
        }
    }

    /// <summary>
    /// Both bounds are excluded, so exactly 50 or 20 percent falls in no band.
    /// </summary>
    private bool InIntervalTime(int time, int min, int max) {
        return time < max && time > min;
    }
}
