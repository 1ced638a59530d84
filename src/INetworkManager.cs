using UnityEngine;

/// <summary>
/// Base of the network managers: networked prefabs and the RPC listener objects. Instance is the
/// one set at start by SetInstance.
/// </summary>
internal abstract class INetworkManager : IGameManager
{
    private static INetworkManager instance = null;

    public INetworkManager(ILogger logger)
        : base(logger)
    {
    }

    public static INetworkManager Instance
    {
        get { return instance; }
    }

    public static void SetInstance(INetworkManager theInstance)
    {
        instance = theInstance;
    }

    public abstract bool IsNetworkAware(EntityType entityType);
    public abstract void Activate(GameObject prefab, EntityType type);
    public abstract GameObject FindPrefab(string name);
    public abstract string GetPack(string name);

    public abstract ClientRpcListener Client { get; }
    public abstract LobbyRpcListener Lobby { get; }
    public abstract FormRpcListener Form { get; }
    public abstract SharedGameData SharedData { get; }
}
