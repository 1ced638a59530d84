/*
 * Keeps live counts of logged-in players per activity (lobby or one of five match types) and per
 * skill level, and periodically reports the lobby total. OnLoginChange moves a login out of its
 * previous bucket and into a new one, so each tracked login adds one to at most one counter.
 * OnLoginOffline undoes that contribution and forgets the login. OnTimer, driven by the base
 * timer, drops logins that the global login collection no longer lists as online, then sends the
 * lobby total through the auth server.
 */
using System.Collections.Generic;
using Shooter.Transport.Protocol;

class OnlineStatisticManager : ActivatedByTimer
{
    /// <summary>
    /// Remembers where a login was last counted, so the same counter can be decremented when the
    /// login moves or leaves.
    /// </summary>
    class LoginOnlineInfo
    {
        public int levelid;
        public GameType state;
    }

    /// <summary>
    /// The arrays hold levels 0 to 100, and higher skill ids are clamped into the last slot.
    /// </summary>
    int MaxLevel = 101;
    int[] lobbyOnline;
    int[] deathmatchOnline;
    int[] tournamentOnline;
    int[] teammodeOnline;
    int[] duelOnline;
    int[] guildmatchOnline;

    Dictionary<int, LoginOnlineInfo> loginsOnline;
    SystemAuthServer sysAuth;
    GameAnalyticsHelper gameAnalyticsHelper;

    public OnlineStatisticManager(ILogger logger, float periodSec, SystemAuthServer sysAuth)
        : base(logger, periodSec)
    {
        lobbyOnline = new int[MaxLevel];
        deathmatchOnline = new int[MaxLevel];
        tournamentOnline = new int[MaxLevel];
        teammodeOnline = new int[MaxLevel];
        duelOnline = new int[MaxLevel];
        guildmatchOnline = new int[MaxLevel];

        for (int i = 0; i < MaxLevel; i++)
        {
            lobbyOnline[i] = 0;
            deathmatchOnline[i] = 0;
            tournamentOnline[i] = 0;
            teammodeOnline[i] = 0;
            guildmatchOnline[i] = 0;
            duelOnline[i] = 0;
        }
        loginsOnline = new Dictionary<int, LoginOnlineInfo>();
        this.sysAuth = sysAuth;
    }

    public void SetGameAnalytics(GameAnalyticsHelper gaHelper)
    {
        gameAnalyticsHelper = gaHelper;
    }

    public override void OnTimer()
    {
        var logins = LoginCollections.GetLogins();
        // The keys are copied first because OnLoginOffline removes entries from loginsOnline
        // during the loop.
        var list = new List<int>(loginsOnline.Keys);
        foreach (int loginId in list)
        {
            LobbyLogin login;
            logins.TryGetValue(loginId, out login);
            // A login missing from the collection leaves login null, and that null is passed on to
            // OnLoginOffline.
            if (login == null || !login.bOnline)
            {
                OnLoginOffline(loginId, login);
            }
        }
        sysAuth.SendLobbyOnline(GetLobbyOnline());
    }

    public int GetLobbyOnline()
    {
        int lobby = 0;
        for (int i = 0; i < MaxLevel; i++)
        {
            lobby += lobbyOnline[i];
        }
        return lobby;
    }

    public int GetInstancesOnline()
    {
        int instances = 0;
        for (int i = 0; i < MaxLevel; i++)
        {
            instances += deathmatchOnline[i] + teammodeOnline[i] + tournamentOnline[i] + duelOnline[i] + guildmatchOnline[i];
        }
        return instances;
    }

    static void Print()
    {
    }
    
    void updateLoginOnlineInfo(LoginOnlineInfo info, LobbyLogin login, GameType state)
    {
        // Example: SkillId 150 is counted at level 100, and a login without a person is counted at
        // level 0.
        int level = login.Person != null ? login.Person.SkillId : 0;
        if (level >= MaxLevel)
            level = MaxLevel - 1;
        info.levelid = level;
        info.state = state;
    }

    void updateLoginOnlineInfo(LobbyLogin login, GameType state)
    {
        // The old level and state must be subtracted before updateLoginOnlineInfo overwrites them;
        // otherwise the old bucket would keep a stale count.
        LoginOnlineInfo loginInfo = getLoginOnlineInfo(login.loginId);
        if (loginInfo == null)
        {
            loginInfo = new LoginOnlineInfo();
            loginsOnline[login.loginId] = loginInfo;
        }
        else
        {
            removeLoginOnlineInfo(loginInfo);
        }
        updateLoginOnlineInfo(loginInfo, login, state);
        addLoginOnlineInfo(loginInfo);
    }

    /// <summary>
    /// A state outside these six cases is stored but never counted, so it neither adds nor
    /// subtracts.
    /// </summary>
    void removeLoginOnlineInfo(LoginOnlineInfo info)
    {
        switch (info.state)
        {
            case GameType.Lobby: lobbyOnline[info.levelid]--; break;
            case GameType.Deathmatch: deathmatchOnline[info.levelid]--; break;
            case GameType.Tournament: tournamentOnline[info.levelid]--; break;
            case GameType.TeamMode: teammodeOnline[info.levelid]--; break;
            case GameType.DuelMode: duelOnline[info.levelid]--; break;
            case GameType.GuildMode: guildmatchOnline[info.levelid]--; break;
        }
    }

    void addLoginOnlineInfo(LoginOnlineInfo info)
    {
        switch (info.state)
        {
            case GameType.Lobby: lobbyOnline[info.levelid]++; break;
            case GameType.Deathmatch: deathmatchOnline[info.levelid]++; break;
            case GameType.Tournament: tournamentOnline[info.levelid]++; break;
            case GameType.TeamMode: teammodeOnline[info.levelid]++; break;
            case GameType.DuelMode: duelOnline[info.levelid]++; break;
            case GameType.GuildMode: guildmatchOnline[info.levelid]++; break;
        }
    }

    LoginOnlineInfo getLoginOnlineInfo(int loginid)
    {
        LoginOnlineInfo loginInfo;
        loginsOnline.TryGetValue(loginid, out loginInfo);
        return loginInfo;
    }

    public void OnLoginChange(LobbyLogin login, GameType state)
    {
        updateLoginOnlineInfo(login, state);
        Print();
    }

    /// <summary>
    /// Does nothing for a login that was never tracked; the analytics logout is sent only when a
    /// record existed.
    /// </summary>
    public void OnLoginOffline(int loginId, LobbyLogin login)
    {
        var loginInfo = getLoginOnlineInfo(loginId);
        if (loginInfo != null)
        {
            removeLoginOnlineInfo(loginInfo);
            loginsOnline.Remove(loginId);
            if (gameAnalyticsHelper != null)
            {
                gameAnalyticsHelper.SendLogoutTrack(login);
            }
        }
        Print();
    }
}
