using System;
using System.Collections.Generic;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Jboy;
using Jalvivio.Utils.Sockets;
using Shooter.Transport.Protocol;
using uGameDB;
using UnityEngine;

/// <summary>
/// The lobby's logins in memory, by login id and by the connected player, loaded from and saved
/// to the login bucket (cfg.RiakTableName, key = login id, value = the login's JSON). It answers
/// the dispatcher's login request ("R2"): loads or creates the login, gives it the ticket the
/// client will bring, and replies.
/// </summary>
class LoginCollections
{
    private static readonly Dictionary<int, LobbyLogin> logins = new Dictionary<int, LobbyLogin>();
    private static readonly Dictionary<uLink.NetworkPlayer, int> playerLogins = new Dictionary<uLink.NetworkPlayer, int>();

    private readonly ILogger logger;
    private readonly ServerLobbyManager serverLobbyManager;
    private readonly ServerDataCollections serverDataCollection;
    private readonly SystemAuthServer authSystem;
    private readonly Bucket loginBucket;
    /// <summary>
    /// Callers waiting for a login that is being loaded, so one load serves them all.
    /// </summary>
    private readonly Dictionary<int, List<Action<LobbyLogin>>> loading = new Dictionary<int, List<Action<LobbyLogin>>>();
    private GameAnalyticsHelper gameAnalyticsHelper;

    public LoginCollections(ILogger logger, AppConfig cfg, TransportManager transportManager, ServerLobbyManager serverLobbyManager, ServerDataCollections serverDataCollection)
    {
        this.logger = logger;
        this.serverLobbyManager = serverLobbyManager;
        this.serverDataCollection = serverDataCollection;
        loginBucket = new Bucket(cfg.RiakTableName);
        if (transportManager != null && transportManager.TcpManager != null)
        {
            authSystem = transportManager.TcpManager.GetSystem<SystemAuthServer>();
            if (authSystem != null)
            {
                authSystem.OnRequestLoginReceived += OnRequestLogin;
            }
        }
    }

    public void SetGameAnalytics(GameAnalyticsHelper gaHelper)
    {
        gameAnalyticsHelper = gaHelper;
    }

    public static LobbyLogin GetLoginById(int loginId)
    {
        LobbyLogin login;
        logins.TryGetValue(loginId, out login);
        return login;
    }

    public static LobbyLogin GetLoginByNetworkPlayer(uLink.NetworkPlayer player)
    {
        int loginId;
        if (!playerLogins.TryGetValue(player, out loginId))
        {
            return null;
        }
        return GetLoginById(loginId);
    }

    public static Dictionary<int, LobbyLogin> GetLogins()
    {
        return logins;
    }

    /// <summary>
    /// True when the login is loaded and has pinged within the online window.
    /// </summary>
    public static bool CheckOline(int loginId)
    {
        LobbyLogin login = GetLoginById(loginId);
        return login != null && login.bOnline;
    }

    public static void RegisterLoginInGame(uLink.NetworkPlayer player, int loginId)
    {
        playerLogins[player] = loginId;
    }

    public static void RemoveNetworkPlayerInfo(uLink.NetworkPlayer player)
    {
        playerLogins.Remove(player);
    }

    /// <summary>
    /// Drops the login from memory together with its player binding.
    /// </summary>
    public static void RemoveLogin(int loginId)
    {
        LobbyLogin login = GetLoginById(loginId);
        if (login == null)
        {
            return;
        }
        int boundId;
        if (playerLogins.TryGetValue(login.player, out boundId) && boundId == loginId)
        {
            playerLogins.Remove(login.player);
        }
        logins.Remove(loginId);
    }

    /// <summary>
    /// Writes the login to the bucket and clears its change mark.
    /// </summary>
    public void SaveLogin(LobbyLogin login)
    {
        if (login == null || serverLobbyManager == null)
        {
            return;
        }
        int loginId = login.loginId;
        serverLobbyManager.SaveData(loginBucket, loginId.ToString(), Json.WriteObject(login), x => { }, x =>
        {
            if (logger != null)
            {
                logger.Send("SaveLogin failed, loginId = " + loginId, ErrorLevel.error);
            }
        });
        login.bChange = false;
        login.lastSave = Time.time;
    }

    public void SaveAll()
    {
        foreach (LobbyLogin login in logins.Values)
        {
            SaveLogin(login);
        }
    }

    /// <summary>
    /// Gives the login at once when it is in memory, otherwise loads it from the bucket first;
    /// onReady gets null when the bucket has no such login.
    /// </summary>
    public void GetOrLoadLoginById(int loginId, Action<LobbyLogin> onReady)
    {
        LobbyLogin login = GetLoginById(loginId);
        if (login != null)
        {
            onReady(login);
            return;
        }
        List<Action<LobbyLogin>> waiting;
        if (loading.TryGetValue(loginId, out waiting))
        {
            waiting.Add(onReady);
            return;
        }
        loading[loginId] = new List<Action<LobbyLogin>> { onReady };
        serverLobbyManager.GetData(loginBucket, loginId.ToString(),
            x => OnLoginLoaded(loginId, x.GetValue<string>()),
            x => OnLoginLoaded(loginId, null));
    }

    private void OnLoginLoaded(int loginId, string value)
    {
        LobbyLogin login = GetLoginById(loginId);
        if (login == null && !string.IsNullOrEmpty(value))
        {
            try
            {
                login = Json.ReadObject<LobbyLogin>(value);
                login.loginId = loginId;
                login.GuildId = GuildCollection.Instance.GetGuildIdByLoginId(loginId);
                if (login.Guild != null)
                {
                    login.personAbbreviation = login.Guild.Abbreviation;
                }
                login.lastAccess = Time.time;
                login.lastSave = Time.time;
                logins[loginId] = login;
            }
            catch (Exception ex)
            {
                login = null;
                if (logger != null)
                {
                    logger.Send("Login " + loginId + " can't be read: " + ex, ErrorLevel.exception);
                }
            }
        }
        List<Action<LobbyLogin>> waiting;
        if (!loading.TryGetValue(loginId, out waiting))
        {
            return;
        }
        loading.Remove(loginId);
        for (int i = 0; i < waiting.Count; i++)
        {
            waiting[i](login);
        }
    }

    /// <summary>
    /// "R2": the dispatcher lets a client in. The login is loaded or, when the bucket has none,
    /// created and saved; it takes the ticket and session, gets the bonus the request carries, and
    /// the answer tells the dispatcher whether the login is new.
    /// </summary>
    private void OnRequestLogin(ISocketCommand command)
    {
        SystemAuthServer.RequestLoginData data = SystemAuthServer.ParseRequestLogin(command);
        GetOrLoadLoginById(data.loginId, login =>
        {
            bool isNew = login == null;
            if (isNew)
            {
                login = new LobbyLogin(true);
                login.loginId = data.loginId;
                logins[data.loginId] = login;
                if (serverDataCollection != null)
                {
                    serverDataCollection.OnLoginCreate(login);
                }
            }
            login.ticket = data.ticket;
            login.ticketSetupTime = Time.time;
            login.sessionId = data.sessionId;
            login.lastAccess = Time.time;

            if (data.bonusId > 0 && serverDataCollection != null)
            {
                var bonus = serverDataCollection.getGameBonusById(data.bonusId);
                if (bonus != null)
                {
                    login.AddGameBonus(serverDataCollection, bonus, GetCurrencySource.None);
                }
            }
            SendTrackedDiamonds(login);
            if (isNew || login.bChange)
            {
                SaveLogin(login);
            }
            if (authSystem != null)
            {
                authSystem.RequestLogin(Errors.Success, login.loginId, login.ticket, isNew, data.tokenRequestId);
            }
        });
    }

    /// <summary>
    /// Diamonds granted while the login had no session are reported under the new session.
    /// </summary>
    private void SendTrackedDiamonds(LobbyLogin login)
    {
        if (gameAnalyticsHelper == null || string.IsNullOrEmpty(login.sessionId))
        {
            return;
        }
        Dictionary<int, int> tracked = login.GetDiamondsForTrackAndReset();
        if (tracked == null)
        {
            return;
        }
        foreach (KeyValuePair<int, int> pair in tracked)
        {
            gameAnalyticsHelper.SendPaymentTrack(login, CurrencyType.Emerald, pair.Value, (GetCurrencySource)pair.Key);
        }
    }
}
