using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gets a set of logins (from memory or the bucket) for one login's request: action runs for the
/// requesting login and each other login found, both are marked changed so they get saved, and
/// onDone runs once every id has been answered.
/// </summary>
class LoginsLoader
{
    private readonly LobbyLogin login;
    private readonly List<int> loginIds;
    private readonly Action<LobbyLogin, LobbyLogin> action;
    private readonly Action<LobbyLogin, List<int>> onDone;
    private int waiting;

    public LoginsLoader(LobbyLogin login, List<int> loginIds, Action<LobbyLogin, LobbyLogin> action, Action<LobbyLogin, List<int>> onDone)
    {
        this.login = login;
        this.loginIds = loginIds;
        this.action = action;
        this.onDone = onDone;
    }

    public void Load(LoginCollections loginCollections)
    {
        waiting = loginIds.Count;
        if (waiting == 0)
        {
            Done();
            return;
        }
        List<int> ids = new List<int>(loginIds);
        for (int i = 0; i < ids.Count; i++)
        {
            loginCollections.GetOrLoadLoginById(ids[i], OnLoaded);
        }
    }

    private void OnLoaded(LobbyLogin other)
    {
        if (other != null)
        {
            action(login, other);
            other.lastAccess = Time.time;
            other.bChange = true;
            login.bChange = true;
        }
        waiting--;
        if (waiting == 0)
        {
            Done();
        }
    }

    private void Done()
    {
        if (onDone != null)
        {
            onDone(login, loginIds);
        }
    }
}
