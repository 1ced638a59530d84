/*
 * Holds process-wide callbacks for kills, quest updates, person initialisation and game stop in
 * one private instance. Static properties read and write that instance's delegate fields. Each
 * field starts as an empty lambda, so callers can invoke it without a null check unless something
 * assigns null.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.InstanceServer;

class InstanceEvents {
    private static InstanceEvents singleton = new InstanceEvents();

    private InstanceEvents() {
    }

    /// <summary>
    /// Replaces the instance, dropping every handler assigned so far and restoring the empty
    /// defaults.
    /// </summary>
    public static void Init() {
        singleton = new InstanceEvents();
    }

    /// <summary>
    /// Assigning replaces the handler. Using += goes through get, combine and set, so existing
    /// handlers are kept.
    /// </summary>
    public static Action<LobbyLogin, LobbyLogin, bool, GameType> OnKillTarget {
        get {
            return singleton._OnKillTarget;
        }
        set {
            singleton._OnKillTarget = value;
        }
    }
    public Action<LobbyLogin, LobbyLogin, bool, GameType> _OnKillTarget = (a, b, c, d) => { };

    public static Action<LobbyLogin, IQuest> OnQuestUpdate {
        get {
            return singleton._OnQuestUpdate;
        }
        set {
            singleton._OnQuestUpdate = value;
        }
    }
    public Action<LobbyLogin, IQuest> _OnQuestUpdate = (a, b) => { };

    public static Action<ServerPersonBehaviour> OnServerPersonBehaviourInit {
        get {
            return singleton._OnServerPersonBehaviourInit;
        }
        set {
            singleton._OnServerPersonBehaviourInit = value;
        }
    }
    public Action<ServerPersonBehaviour> _OnServerPersonBehaviourInit = (a) => { };



    public static Action<List<PersonStatistics>, int, GameType> OnGameStop {
        get {
            return singleton._OnGameStop;
        }
        set {
            singleton._OnGameStop = value;
        }
    }
    public Action<List<PersonStatistics>, int, GameType> _OnGameStop = (a, b, c) => { };
}
