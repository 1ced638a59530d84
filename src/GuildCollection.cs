/*
 * Keeps every loaded guild in memory, with lookups by id, name and abbreviation, plus per-login
 * indexes for membership, received invites and the one join request a login may have pending.
 * LoadGuilds reads guilds from a storage bucket at startup and rebuilds these indexes. OnTimer
 * writes back guilds whose bChange is set. OnTimer also charges a daily tax when the UTC date
 * changes, asks for rating positions through guildRatingRequest, and expires join requests queued
 * by AddForRemoveSelfInvites. Guild.AddMember calls back into AddGuildMember, so membership is
 * recorded on both sides.
 */
using System;
using System.Collections.Generic;
using Jalvivio.Utils.Sockets;
using Jboy;
using uGameDB;


internal class GuildCollection : ActivatedByTimer
{
    public static GuildCollection Instance;
    private readonly Dictionary<int, Guild> guildId_guilds = new Dictionary<int, Guild>(); 
    private readonly Dictionary<string, Guild> abbreviation_guilds = new Dictionary<string, Guild>();
    private readonly Dictionary<string, Guild> name_guilds = new Dictionary<string, Guild>();
    /// <summary>
    /// Login id to the id of its guild; GetGuildIdByLoginId returns -1 when absent.
    /// </summary>
    private readonly Dictionary<int, int> loginId_guilds = new Dictionary<int, int>();

    /// <summary>
    /// Login id to every guild id that invited it, and login id to the single guild it asked to
    /// join.
    /// </summary>
    private readonly Dictionary<int, HashSet<int>> loginId_guildsInvites = new Dictionary<int, HashSet<int>>();
    private readonly Dictionary<int, int> loginId_guildsSelfInvites = new Dictionary<int, int>();

    /// <summary>
    /// Largest guild id seen; LoadGuilds raises it and CreateGuild pre-increments it, so with an
    /// empty store the first id is 2.
    /// </summary>
    private static int MaxId = 1;
    private readonly Bucket GuildInfoBucket;

    public delegate void GuildRatingsRequest();

    public GuildRatingsRequest guildRatingRequest;
    /// <summary>
    /// MinValue means no tick has run yet, so the first tick after start only records the time and
    /// charges no tax.
    /// </summary>
    private DateTime lastOnTimer = DateTime.MinValue;

    /// <summary>
    /// Pairs of UTC expiry time and login id whose join request OnTimer drops once that time has
    /// passed.
    /// </summary>
    public List<KeyValuePair<DateTime, int>> selfInvitesForRemove = new List<KeyValuePair<DateTime, int>>(); 

    private ILogger logger;
    public GuildCollection(ILogger logger, AppConfig cfg, ServerLobbyManager serverLobbyManager) : base(logger, 120.0f)
    {
        this.logger = logger;
        GuildInfoBucket = new Bucket(cfg.RiakGuildTableName);
    }

    public event OnRemoveMemberHandler OnRemoveMember;
    public delegate void OnRemoveMemberHandler(LobbyLogin login);

    #region Timer

    public override void OnTimer()
    {
        foreach (Guild g in guildId_guilds.Values)
            if (g.bChange && !g.bDelete)
                SaveGuild(g);

        // For rating
        if (guildRatingRequest != null)
        {
            guildRatingRequest();
        }

        var today = DateTime.UtcNow;
        // Tax magic
        if (lastOnTimer != DateTime.MinValue)
        {
            // Fires once per date change because lastOnTimer is updated on every tick: a tick at
            // 23:58 followed by one at 00:00 the next day runs one tax pass.
            if (lastOnTimer.Date != today.Date)
            {
                foreach (Guild g in guildId_guilds.Values)
                {
                    // Each guild with ActiveWar pays getTax from its chest, e.g. 350 becomes 250.
                    if (g.ActiveWar)
                    {
                        g.goldInChest -= g.getTax();
                        g.bChange = true;
                    }
                }
                foreach (LobbyLogin l in LoginCollections.GetLogins().Values)
                {
                    if (l != null && l.bOnline)
                    {
                        l.TryAchReset();
                    }
                }
            }
        }
        lastOnTimer = today;
        // Walks backwards so RemoveAt does not shift entries still to be visited. An entry
        // expiring at 12:10 is removed on the first tick after 12:10.
        for (int i = selfInvitesForRemove.Count - 1; i >= 0; i--)
        {
            KeyValuePair<DateTime, int> p = selfInvitesForRemove[i];
            if (p.Key < today)
            {
                RemoveAllGuildSelfInvites(p.Value);
                selfInvitesForRemove.RemoveAt(i);
            }
        }
    }

    #endregion

    internal void getStats(out int guilds_count, out int abbrguild_count, out int guildnames_count, out int guildbyloginid_count, out int login_invites_count, out int loginid_selfinv_count, out int selfinv_forremove_count)
    {
        guilds_count = guildId_guilds.Count;
        abbrguild_count = abbreviation_guilds.Count;
        guildnames_count = name_guilds.Count;
        guildbyloginid_count = loginId_guilds.Count;
        login_invites_count = loginId_guildsInvites.Count;
        loginid_selfinv_count = loginId_guildsSelfInvites.Count;
        selfinv_forremove_count = selfInvitesForRemove.Count;
    }

    #region Load, Save, Remove

    /// <summary>
    /// Lists keys, then loads each one; failures are only logged, so the collection may start with
    /// fewer guilds.
    /// </summary>
    public void LoadGuilds()
    {
        try
        {
            GuildInfoBucket.GetKeys(gkr => LoadGuilds(gkr.GetKeyEnumerable()), x =>
                {
                    if (logger != null)
                        logger.Send("LoadGuilds: listing guild keys failed", ErrorLevel.exception);
                });
        }
        catch (System.Exception ex)
        {
            if (logger != null)
            {
                logger.Send("LoadGuilds: " + ex.ToString(), ErrorLevel.exception);
            }
        }
    }

    private void LoadGuilds(IEnumerable<string> guildIds)
    {
        // Counts keys for which a read was issued, including records the callback later skips.
        int loaded = 0;
        foreach (string key in guildIds)
        {
            try
            {
                ++loaded;
                GuildInfoBucket.Get(key, Quorum.Default, x =>
                    {
                        string value = x.GetValue<string>();
                        Guild guild = Json.ReadObject<Guild>(value);
                        // Records flagged deleted or whose master is not among the members are not
                        // indexed.
                        if (guild.bDelete)
                            return;
                        if (!guild.loginGuilds.ContainsKey(guild.MasterLoginId))
                            return;

                        // The storage key is the guild id and must parse as an integer.
                        int guildId = int.Parse(x.key);
                        guild.GuildId = guildId;
                        foreach (var id in guild.loginGuilds.Keys)
                        {
                            loginId_guilds[id] = guild.GuildId;
                        }
                        foreach (var id in guild.invites)
                        {
                            AddGuildInvites(id, guild.GuildId);
                        }
                        guildId_guilds[guild.GuildId] = guild;
                        name_guilds[guild.Name] = guild;
                        abbreviation_guilds[guild.Abbreviation] = guild;
                        if (guild.GuildId > MaxId)
                            MaxId = guild.GuildId;
                        // Stakes held at shutdown go back to the chest: chest 500 with 50 staked
                        // loads as chest 550, stake 0.
                        guild.goldInChest += guild.goldInRate;
                        guild.goldInRate = 0;

                        // Copied to a list because ReplaceGuildSelfInvites edits selfInvites
                        // dictionaries, possibly this one, during the loop. A login whose request
                        // was already indexed for an earlier loaded guild is moved to this one and
                        // removed from the other.
                        var selfInvites = new List<LoginGuild>(guild.selfInvites.Values);
                        foreach (LoginGuild l in selfInvites)
                        {
                            ReplaceGuildSelfInvites(l, guild.GuildId);
                        }
                    }, x =>
                    {
                        if (logger != null)
                            logger.Send("LoadGuilds: loading guild " + key + " failed", ErrorLevel.exception);
                    });
            }
            catch (System.Exception ex)
            {
                if (logger != null)
                {
                    logger.Send("LoadGuilds: " + ex.ToString(), ErrorLevel.exception);
                }
            }
        }
        if (logger != null)
        {
            logger.Send("LoadGuilds: Count = " + loaded);
        }
    }

    public void SaveGuild(Guild g)
    {
        // bChange is cleared as soon as the write is issued; both callbacks do nothing.
        SaveData(g.GuildId.ToString(), Json.WriteObject(g), x => { }, x => { });
        g.bChange = false;
    }

    public void RemoveGuild(Guild g)
    {
        // Deletes only the stored record; DeleteGuild clears the in-memory indexes.
        GuildInfoBucket.Remove(g.GuildId.ToString(), Quorum.Default, x => { }, x => { });
    }

    private void SaveData(string key, string value,
                          OnResponseCallback<SetRequest<string>> onSaveSuccess,
                          OnResponseCallback<SetRequest<string>> onSaveError)
    {
        GuildInfoBucket.Set<string>(key, value, Encoding.OctetStream,
                                 null, WriteMode.Default,
                                 Quorum.Default, Quorum.Default,
                                 onSaveSuccess, onSaveError);
    }

    #endregion

    public Guild GetGuildById(int guildId)
    {
        // -1 is the no-guild value returned by GetGuildIdByLoginId and given to logins that leave
        // a guild.
        if (guildId == -1)
            return null;
        Guild g;
        guildId_guilds.TryGetValue(guildId, out g);
        return g;
    }

    public Guild GetGuildByName(string name)
    {
        Guild g;
        name_guilds.TryGetValue(name, out g);
        return g;
    }

    public Guild GetGuildByAbbreviation(string abbreviation)
    {
        Guild g;
        abbreviation_guilds.TryGetValue(abbreviation, out g);
        return g;
    }

    /// <summary>
    /// GuildId must be set and the guild indexed before AddMember, which copies GuildId into the
    /// login and into loginId_guilds. An existing name or abbreviation entry is replaced.
    /// </summary>
    public Guild CreateGuild(LobbyLogin login, string name, string abbreviation)
    {
        Guild g = new Guild(login, name, abbreviation);
        g.GuildId = ++MaxId;
        guildId_guilds[g.GuildId] = g;
        name_guilds[g.Name] = g;
        abbreviation_guilds[g.Abbreviation] = g;
        g.AddMember(login);
        return g;
    }

    public int GetGuildIdByLoginId(int loginId)
    {
        int guildId;
        if (loginId_guilds.TryGetValue(loginId, out guildId))
            return guildId;

        return -1;
    }

    /// <summary>
    /// Layout: count, then count pairs of guild id and position. Guilds not listed get 0, e.g.
    /// count 2 with (7,1),(9,2) sets guild 7 to 1, guild 9 to 2, all others to 0. A repeated id
    /// keeps its last position.
    /// </summary>
    internal void OnGuildRatingsReceived(ISocketCommand command)
    {
        Dictionary<int, int> ratingPositions = new Dictionary<int, int>();
        int count = command.NextAsInteger();
        for (int i = 0; i < count; i++)
        {
            int guildId = command.NextAsInteger();
            int position = command.NextAsInteger();

            ratingPositions[guildId] = position;
        }

        foreach (Guild g in guildId_guilds.Values)
        {
            if (ratingPositions.ContainsKey(g.GuildId))
            {
                g.RatingPosition = ratingPositions[g.GuildId];
            }
            else
            {
                g.RatingPosition = 0;
            }
        }
    }

    /// <summary>
    /// One entry per id in loginIds, in order, pairing the caller's guild with that login's guild;
    /// either side is null when the login has no loaded guild.
    /// </summary>
    internal FriendGuildInfos GetFriendGuildInfos(LobbyLogin login, List<int> loginIds)
    {
        FriendGuildInfos infos = new FriendGuildInfos();
        Guild guild = null;
        int guildId;
        if (loginId_guilds.TryGetValue(login.loginId, out guildId))
        {
            guildId_guilds.TryGetValue(guildId, out guild);
        }
        for (int i = 0; i < loginIds.Count; i++)
        {
            Guild g = null;
            int gId;
            if (loginId_guilds.TryGetValue(loginIds[i], out gId))
            {
                guildId_guilds.TryGetValue(gId, out g);
            }
            FriendGuildInfo info = new FriendGuildInfo(login.loginId, loginIds[i], guild, g);
            infos.Items.Add(info);
        }
        return infos;
    }

    /// <summary>
    /// Lists every guild master except those of the caller's own guild. When the caller has no
    /// guild, guildId stays 0, an id CreateGuild never assigns.
    /// </summary>
    internal FriendGuildInfos GetGuildMastersInfos(LobbyLogin login)
    {
        FriendGuildInfos infos = new FriendGuildInfos();
        Guild guild = null;
        int guildId;
        if (loginId_guilds.TryGetValue(login.loginId, out guildId))
        {
            guildId_guilds.TryGetValue(guildId, out guild);
        }
        foreach (Guild g in guildId_guilds.Values)
        {
            if (g.GuildId == guildId)
                continue;
            FriendGuildInfo info = new FriendGuildInfo(login.loginId, g.MasterLoginId, guild, g);
            infos.Items.Add(info);
        }
        return infos;
    }

    /// <summary>
    /// Removes the stored record and the id, name and abbreviation entries. For each member found
    /// by LoginCollections, it clears the guild fields, drops the membership entry and raises
    /// OnRemoveMember. The object is no longer in guildId_guilds, so OnTimer does not save it.
    /// </summary>
    internal void DeleteGuild(Guild g)
    {
        RemoveGuild(g);
        guildId_guilds.Remove(g.GuildId);
        abbreviation_guilds.Remove(g.Abbreviation);
        name_guilds.Remove(g.Name);
        foreach (var loginId in g.loginGuilds.Keys)
        {
            LobbyLogin log = LoginCollections.GetLoginById(loginId);
            if (log != null)
            {
                log.GuildId = -1;
                log.personAbbreviation = string.Empty;
                loginId_guilds.Remove(loginId);
                if (OnRemoveMember != null)
                    OnRemoveMember(log);
            }
        }

        g.bDelete = true;
        g.bChange = true;
    }

    /// <summary>
    /// Creates the per-login set on the first invite; repeating an invite changes nothing.
    /// </summary>
    public void AddGuildInvites(int loginId, int guildId)
    {
        HashSet<int> guildIds;
        if (!loginId_guildsInvites.TryGetValue(loginId, out guildIds))
        {
            guildIds = new HashSet<int>();
            loginId_guildsInvites.Add(loginId, guildIds);
        }
        guildIds.Add(guildId);
    }

    public void RemoveAllGuildInvites(int loginId)
    {
        loginId_guildsInvites.Remove(loginId);
    }

    public void ReplaceGuildSelfInvites(LoginGuild lg, int guildId)
    {
        int oldGuildId;
        if (loginId_guildsSelfInvites.TryGetValue(lg.loginId, out oldGuildId))
        {
            // A join request left pointing to a deleted guild makes g null; there is nothing to
            // remove then.
            Guild g = GetGuildById(oldGuildId);
            if (g != null)
                g.selfInvites.Remove(lg.loginId);
        }
        loginId_guildsSelfInvites[lg.loginId] = guildId;
        // guildId must name a loaded guild, since g1 is used without a null test.
        Guild g1 = GetGuildById(guildId);
        g1.selfInvites[lg.loginId] = lg;

        // To Remove
        selfInvitesForRemove.RemoveAll(x => x.Value == lg.loginId);
        g1.bChange = true;
    }

    public void RemoveAllGuildSelfInvites(int loginId)
    {
        int guildId;
        if (loginId_guildsSelfInvites.TryGetValue(loginId, out guildId))
        {
            Guild g = GetGuildById(guildId);
            if (g != null)
            {
                g.selfInvites.Remove(loginId);
                g.bChange = true;
            }
        }
        loginId_guildsSelfInvites.Remove(loginId);
    }

    /// <summary>
    /// Joining ends every invite and the join request held by the login before mapping it to the
    /// new guild.
    /// </summary>
    public void AddGuildMember(int loginId, int guildId)
    {
        RemoveAllGuildInvites(loginId);
        RemoveAllGuildSelfInvites(loginId);
        loginId_guilds[loginId] = guildId;
    }

    /// <summary>
    /// Clears the login's guild fields first so OnRemoveMember handlers see it without a guild.
    /// </summary>
    internal void RemoveMember(Guild g, LobbyLogin member)
    {
        member.GuildId = -1;
        member.personAbbreviation = string.Empty;
        RemoveMember(g, member.loginId);
        if (OnRemoveMember != null)
            OnRemoveMember(member);
    }

    /// <summary>
    /// For when only an id is known; no LobbyLogin is touched and no event is raised.
    /// </summary>
    internal void RemoveMember(Guild g, int loginId)
    {
        loginId_guilds.Remove(loginId);
        g.loginGuilds.Remove(loginId);
        g.bChange = true;
    }

    internal bool ExistInvites(int loginId)
    {
        HashSet<int> result;
        if (loginId_guildsInvites.TryGetValue(loginId, out result))
            return result.Count > 0;
        return false;
    }

    /// <summary>
    /// Schedules the join request of each key to expire 10 minutes from now (UTC); OnTimer removes
    /// it on its first tick after that unless ReplaceGuildSelfInvites cancels it first.
    /// </summary>
    internal void AddForRemoveSelfInvites(Dictionary<int, LoginGuild> loginIds)
    {
        var dt = DateTime.UtcNow.AddMinutes(10);
        foreach (var l in loginIds.Keys)
        {
            selfInvitesForRemove.Add(new KeyValuePair<DateTime, int>(dt, l));
        }
    }
}
