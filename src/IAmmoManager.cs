/*
 * Holds one manager for the whole process in a static field. Instance is null until SetInstance
 * has been called, and each later call replaces the manager for every caller. The abstract members
 * cover creating, looking up and destroying ammo, birds and turrets and their pools, and the
 * concrete manager decides how each of these is done.
 */
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;
using NetworkViewID = uLink.NetworkViewID;

/// <summary>
/// Base of the ammunition and bird managers; Instance is the one set at start by SetInstance.
/// </summary>
internal abstract class IAmmoManager : IGameManager
{
    /// <summary>
    /// Shared by every caller and not tied to any object's lifetime, so it stays set until
    /// SetInstance is called again.
    /// </summary>
    private static IAmmoManager instance = null;

    public IAmmoManager(ILogger logger)
        : base(logger)
    {
    }

    public static IAmmoManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Passing null is accepted and leaves Instance null again.
    /// </summary>
    public static void SetInstance(IAmmoManager theInstance)
    {
        instance = theInstance;
    }

    /// <summary>
    /// Bullets and birds are both handed back as EntityLoader, and DestroyAmmo takes that same
    /// loader back.
    /// </summary>
    public abstract EntityLoader CreateAmmo(Entity attacker, int ammoId, bool flame, PersonType personType);
    public abstract EntityLoader CreateFlameBird(Entity attacker, int ammoId);
    public abstract EntityLoader CreatePlasmaBird(Entity attacker, NetworkViewID targetID, int birdId, Vector3 position, Vector3 direction);
    public abstract void DestroyAmmo(EntityLoader obj);
    public abstract void CreateBird(NetworkViewID attackerId, int birdRank, Vector3 position);
    public abstract int GetBirdId(NetworkViewID attackerId);
    public abstract int CreateBird(Entity attacker, int birdId);
    public abstract EntityLoader CreateLobbyBird(int instanceId, int birdId, EntityLoader.LoadEntityHandler onCompleted);
    public abstract void DestroyBirds(bool destroyGUIBirds);
    public abstract void DestroyBird(int birdId);
    public abstract EntityLoader GetBird(int birdId);
    public abstract void CreateTurret(Entity attacker);
    public abstract void DestroyAmmoPool();
    public abstract void DestroyBirdPool();
}
