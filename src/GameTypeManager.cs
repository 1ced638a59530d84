/*
 * Base class for per-mode server rules, run by ActivatedByTimer; the factory returns a survival,
 * guild or standard manager for the game type. Subclasses decide resurrection and may override the
 * hooks for kills, person init and login deserialization. RPCs go through a NetworkView found
 * lazily on the SharedData object.
 */
using UnityEngine;
using Assets.Scripts.CommonServerData.Entries;


abstract class GameTypeManager : ActivatedByTimer {
    public static GameTypeManager GetGameTypeManager(GameType type, ILogger logger, InstanceGameManager instanceGameManager) {
        switch (type) {
            case GameType.Survival:
                return new SurvivalManager(logger, instanceGameManager);
            case GameType.GuildMode:
                return new GuildModeManager(logger, instanceGameManager);
            default:
                return new StandertGameTypeManager(logger, instanceGameManager);
        }
    }

    protected InstanceGameManager instanceGameManager;
    public static GameTypeManager intance;

    public GameTypeManager(ILogger logger, InstanceGameManager instanceGameManager)
        : base(logger, 1.0f) {
        this.instanceGameManager = instanceGameManager;
    }

    /// <summary>
    /// проба резать ссылки статики
    /// </summary>
    public static GameType CurrentGameType;

    public virtual void Init() {
    }

    // проверка возрождаемости
    internal abstract bool CanResurrect(LobbyLogin login, ServerPersonBehaviour spb);

    /// <summary>
    /// With a view the RPC goes only to its owner; without one it goes to every other connection;
    /// an error is logged only when no listener is found.
    /// </summary>
    protected void SendRPC(string sRpcEnum, uLink.NetworkView view, params object[] args) {
        if (view != null)
            SendRPC(sRpcEnum, view.owner, args);
        else if (Listener != null)
            Listener.RPC(sRpcEnum, uLink.RPCMode.Others, args);
        else if (this.Logger != null)
            Logger.Send("GameTypeManager.SendRPC Error: Cannot notify clients", ErrorLevel.error);
    }

    protected void SendRPC(string sRpcEnum, uLink.NetworkPlayer player, params object[] args) {
        if (Listener != null) {
            Listener.RPC(sRpcEnum, player, args);
        } else if (this.Logger != null) {
            Logger.Send("GameTypeManager.SendRPC Error: Cannot notify clients", ErrorLevel.error);
        }
    }
	
	private uLink.NetworkView listener;
	/// <summary>
	/// The lookup by name runs again on each access until it succeeds, and the result is then
	/// cached.
	/// </summary>
	private uLink.NetworkView Listener { 
		get {
			if (listener == null) {
				GameObject sharedData = GameObject.Find("SharedData");
				if (sharedData != null) {
					SharedGameData sgd = sharedData.GetComponent<SharedGameData>();
					if (sgd != null)
						listener = sgd.Listener;
				}
			}
			return listener; 
		}
	}

    public virtual void OnKillTarget(LobbyLogin killer, LobbyLogin target, bool useBird, GameType gType) {
    }

    public virtual void OnServerPersonBehaviourInit(ServerPersonBehaviour spb) {
    }

    /// <summary>
    /// Sends ChangeMedal only to the attacker's own connection.
    /// </summary>
    protected void OnChangeMedal(LobbyLogin attacker, int medalCount) {
        SendRPC("ChangeMedal", attacker.player, medalCount);
    }

    internal virtual void OnLoginDeSerialize(LobbyLogin ll, Assets.Scripts.CommonServerData.ServerDataCollections database) {
    }
}
