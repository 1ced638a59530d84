/*
 * Ends a guild-mode match once any team's death count reaches the configured limit. The standard
 * kill handling runs first, then deaths are tallied per team of the killed player in team_death,
 * which lives as long as this manager.
 */
using System.Collections.Generic;
using Assets.Scripts.InstanceServer;

class GuildModeManager : StandertGameTypeManager {
    Dictionary<int, int> team_death = new Dictionary<int, int>();

    public GuildModeManager(ILogger logger, InstanceGameManager instanceGameManager)
        : base(logger, instanceGameManager) {
    }

    public override void OnKillTarget(LobbyLogin killer, LobbyLogin target, bool useBird, GameType gType) {
        base.OnKillTarget(killer, target, useBird, gType);
        PersonStatistics stat;
        // A target with no statistics entry is not counted toward any team.
        if (GameStatistics.Instance.Statistics.TryGetValue(target.loginId, out stat)) {
            var td = 0;
            if (team_death.ContainsKey(stat.TeamId)) {
                td = team_death[stat.TeamId];
            }
            td++;
            team_death[stat.TeamId] = td;
            if (td >= RemoteXmlConfig.MaxGuildWarDeath) {
                instanceGameManager.cheatFinishGame();
            }
        }
    }
}
