using System.Collections.Generic;
using Shooter.Transport.Protocol;
using UnityEngine;

/// <summary>
/// Every period: saves changed logins, and unloads the logins that have been offline and idle
/// longer than UnloadTimeout and are in no game (they leave their friend group, get saved and
/// the dispatcher is told, "LU"). On shutdown every login is saved.
/// </summary>
class LobbyUnloadManager : ActivatedByTimer
{
    /// <summary>
    /// Seconds since a login's last access after which an offline login is unloaded.
    /// </summary>
    private const float UnloadTimeout = 300f;

    private readonly LoginCollections loginCollections;
    private readonly SubscribeManager subscribeManager;
    private readonly GroupManager groupManager;
    private readonly SystemAuthServer authSystem;

    public LobbyUnloadManager(ILogger logger, float periodSec, LoginCollections loginCollections,
        SubscribeManager subscribeManager, GroupManager groupManager, SystemAuthServer authSystem)
        : base(logger, periodSec)
    {
        this.loginCollections = loginCollections;
        this.subscribeManager = subscribeManager;
        this.groupManager = groupManager;
        this.authSystem = authSystem;
    }

    public override void OnTimer()
    {
        float now = Time.time;
        List<LobbyLogin> unload = new List<LobbyLogin>();
        foreach (LobbyLogin login in LoginCollections.GetLogins().Values)
        {
            if (login == null)
            {
                continue;
            }
            if (!login.bOnline && login.GameId == -1 && now - login.lastAccess > UnloadTimeout)
            {
                unload.Add(login);
            }
            else if (login.bChange)
            {
                loginCollections.SaveLogin(login);
            }
        }

        for (int i = 0; i < unload.Count; i++)
        {
            Unload(unload[i]);
        }
    }

    private void Unload(LobbyLogin login)
    {
        if (Logger != null)
        {
            Logger.Send("Unload login " + login.loginId, ErrorLevel.debug);
        }
        if (subscribeManager != null)
        {
            subscribeManager.UnSubscribe(login, true);
        }
        if (groupManager != null)
        {
            groupManager.OnUnloadPerson(login.loginId);
        }
        loginCollections.SaveLogin(login);
        LoginCollections.RemoveLogin(login.loginId);
        if (authSystem != null)
        {
            authSystem.SendLoginUnload(login.loginId);
        }
    }

    public override void Dispose()
    {
        loginCollections.SaveAll();
        base.Dispose();
    }
}
