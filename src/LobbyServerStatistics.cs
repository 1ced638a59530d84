/*
 * Builds one info-level log line of lobby counters each time the timer base class calls OnTimer.
 * Logins and online logins are counted by walking the static login collection. Each manager's
 * getStats out-parameters are appended only when that manager, or the GuildCollection singleton,
 * is present. Nothing is kept between ticks, so every line is computed afresh.
 */
using System.Text;

/// <summary>
/// Every period logs how many logins, groups, invites, games and instances the lobby holds.
/// </summary>
class LobbyServerStatistics : ActivatedByTimer
{
    private readonly LoginCollections loginCollections;
    private readonly NodeManager nodeManager;
    private readonly GroupManager groupManager;
    private readonly SubscribeManager subscribeManager;

    /// <summary>
    /// periodSec and the logger go to ActivatedByTimer. A manager passed as null leaves its section
    /// out of the line.
    /// </summary>
    public LobbyServerStatistics(ILogger logger, float periodSec, LoginCollections loginCollections,
        NodeManager nodeManager, GroupManager groupManager, SubscribeManager subscribeManager)
        : base(logger, periodSec)
    {
        this.loginCollections = loginCollections;
        this.nodeManager = nodeManager;
        this.groupManager = groupManager;
        this.subscribeManager = subscribeManager;
    }

    public override void OnTimer()
    {
        // Without a logger there is nowhere to write, so the counting is skipped entirely.
        if (Logger == null)
        {
            return;
        }
        int loginCount = 0;
        int onlineCount = 0;
        // loginCount counts every entry, null values included, while onlineCount needs a non-null
        // login with bOnline set. For example, three entries, one null and one online, log logins
        // = 3, online = 1.
        foreach (LobbyLogin login in LoginCollections.GetLogins().Values)
        {
            loginCount++;
            if (login != null && login.bOnline)
            {
                onlineCount++;
            }
        }

        StringBuilder sb = new StringBuilder("Lobby statistics: logins = ").Append(loginCount)
            .Append(", online = ").Append(onlineCount);
        // Each section below is added only when its source is non-null, so the fields in the line
        // vary; with no managers and no guild collection it ends after the online count.
        if (groupManager != null)
        {
            int groups, groupByLogin, sendInvites, recvInvites;
            groupManager.getStats(out groups, out groupByLogin, out sendInvites, out recvInvites);
            sb.Append(", groups = ").Append(groups).Append(", group logins = ").Append(groupByLogin)
                .Append(", sent invites = ").Append(sendInvites).Append(", received invites = ").Append(recvInvites);
        }
        if (subscribeManager != null)
        {
            int games, gamesById;
            subscribeManager.getStats(out games, out gamesById);
            sb.Append(", games = ").Append(games).Append(", games by id = ").Append(gamesById);
        }
        if (nodeManager != null)
        {
            int instances;
            nodeManager.getStats(out instances);
            sb.Append(", instances = ").Append(instances);
        }
        if (GuildCollection.Instance != null)
        {
            int guilds, abbreviations, names, guildLogins, invites, selfInvites, selfInvitesForRemove;
            GuildCollection.Instance.getStats(out guilds, out abbreviations, out names, out guildLogins,
                out invites, out selfInvites, out selfInvitesForRemove);
            // Of the seven guild counters only guilds, guild logins, invites and self-invites
            // (logged as guild requests) go into the line.
            sb.Append(", guilds = ").Append(guilds).Append(", guild logins = ").Append(guildLogins)
                .Append(", guild invites = ").Append(invites).Append(", guild requests = ").Append(selfInvites);
        }
        Logger.Send(sb.ToString(), ErrorLevel.info);
    }
}
