/*
 * Holds one entity's state in a mutable bag of properties that is shared by persons, ammo, birds,
 * boosters, turrets and client behaviours, and the entity's Type decides which fields matter. Most
 * members are plain auto-properties. A few getters repair their backing value on read: rate of
 * fire and reload multiplier fall back to defaults, and weapon upgrade and jump rank are clamped
 * to their maximums. Ammo counts are derived from TotalAmmo and MagazineCapacity, where a negative
 * total stands for unlimited ammo. Two static tables map an upgrade level to a bullet colour and a
 * bullet scale.
 */
using Assets.Scripts.CommonServerData.Entries;

internal class EntityRpgData
{
    public const int MAX_JUMP_RANK = 4;
    public const int MAX_WEAPON_UPGRADE = 6;
    public const int MAX_AMMO_RANK = 4;

    int rateOfFire;
    float reloadMult;
    int weaponUpgrade;
    int jumpRank;
    /// <summary>
    /// Starts at -1, which is distinct from any booster Id of zero or more.
    /// </summary>
    int currentBoosterId = -1;

    /// <summary>
    /// Defaults to true. Elsewhere it is set back to true when a reload ends.
    /// </summary>
    bool showStandByFx = true;

    #region Common

    public int Id { get; set; }
    public EntityType Type { get; set; }
    public UnityEngine.Vector3 Position { get; set; }
    public string Name { get; set; }
    public UnityEngine.Vector3 Direction { get; set; }
    public int AttackerId { get; set; }
    public bool Network { get; set; }
    public uLink.NetworkViewID ViewID { get; set; }
    public uLink.NetworkViewID AttackerViewID { get; set; }

    #endregion

    #region Person

    public PersonType PersonType { get; set; }
    public int AmmoId { get; set; }
    public int WeaponPartId { get; set; }
    public bool IsLobby { get; set; }
    public bool FreeCamera { get; set; }
    public UnityEngine.Quaternion Aim { get; set; }

    #endregion
    
    #region Ammo
    
    public BirdType BirdType { get; set; }
    public int MagazineCapacity { get; set; }
    public int TotalAmmo { get; set; }
    public int CurrentCapacity { get; set; }
    public float LifeTime { get; set; }
    public float TimeToLive { get; set; }
    public int BirdId { get; set; }
    public bool FollowTarget { get; set; }
    public int ElixirHealthId { get; set; }
    public int ElixirEnergyId { get; set; }
    public bool IsPersonDataReceived { get; set; }
    public int TournamentLifesLeft { get; set; }

    /// <summary>
    /// Number of magazines, rounding up any partial one. For example, TotalAmmo 25 with
    /// MagazineCapacity 10 gives 2 plus 1 for the remainder, so 3. It returns -1 when TotalAmmo is
    /// negative (unlimited) or when MagazineCapacity is 0, which also prevents dividing by zero.
    /// </summary>
    public int MagazinesCount
    {
        get
        {
            if(TotalAmmo < 0)
            {
                return -1;
            }
            if (MagazineCapacity == 0)
            {
                return -1;
            }
            int res = TotalAmmo / MagazineCapacity;
            return res + ((TotalAmmo % MagazineCapacity == 0) ? 0 : 1);
        }
    }

    /// <summary>
    /// A negative TotalAmmo always counts as having ammo. Otherwise there is ammo if either the
    /// loaded magazine or the reserve is above zero.
    /// </summary>
    public bool HasAmmo
    {
        get 
        {
            if(TotalAmmo < 0)
            {
                return true;
            }
            return CurrentCapacity > 0 || TotalAmmo > 0;
        }
    }

    public int RateOfFire
    {
        get
        {
            // A rate of zero or below is replaced by 10 and written back, so later reads return 10
            // until it is set again.
            if (rateOfFire <= 0)
            {
                rateOfFire = 10;
            }
            return rateOfFire;
        }
        set { rateOfFire = value; }
    }

    public float ReloadMult
    {
        get
        {
            // A multiplier of zero or below becomes 1 and is stored, so an unset value leaves
            // reload time unscaled.
            if (reloadMult <= 0)
            {
                reloadMult = 1;
            }
            return reloadMult;
        }
        set { reloadMult = value; }
    }

    public AmmoType AmmoType { get; set; }

    /// <summary>
    /// Clamped to 0..MAX_WEAPON_UPGRADE on read, and the clamped value is stored. For example,
    /// setting 9 reads back as 6, and setting -2 reads back as 0.
    /// </summary>
    public int WeaponUpgrade
    {
        get
        {
            if (weaponUpgrade < 0)
            {
                weaponUpgrade = 0;
            }
            if (weaponUpgrade > MAX_WEAPON_UPGRADE)
            {
                weaponUpgrade = MAX_WEAPON_UPGRADE;
            }
            return weaponUpgrade;
        }
        set { weaponUpgrade = value; }
    }

    public int AccessoryId { get; set; }

    public bool UpdateDataFromServer { get; set; }
    public int AmmoRank { get; set; }

    public float DamageRange { get; set; }
    public float DamageArea { get; set; }
   
    #endregion

    #region Birds

    public int BirdRank { get; set; }
    public int BirdCount { get; set; }
    public bool IsVisible { get; set; }
    public bool IsReady { get; set; }
    public float BirdDamageArea { get; set; }

    public float TurretDamageArea { get; set; }
    public int TurretAngle { get; set; }

    public int BirdCooldown { get; set; }

    /// <summary>
    /// Upgrade 0 gives yellow, 1 to 3 give progressively darker orange-red colours, and 4 gives
    /// red. Any other value, including 5 and 6, gives white.
    /// </summary>
    public static UnityEngine.Color GetAmmoColor(int upgrade)
    {
        switch(upgrade)
        {
            case 0: return UnityEngine.Color.yellow;
            case 1: return new UnityEngine.Color(233f / 255f, 181f / 255f, 43f / 255f);
            case 2: return new UnityEngine.Color(171f / 255f, 60f / 255f, 0f / 255f);
            case 3: return new UnityEngine.Color(164f / 255f, 36f / 255f, 0f / 255f);
            case 4: return UnityEngine.Color.red;
            default: return UnityEngine.Color.white;
        }
    }

    /// <summary>
    /// Upgrade 0 shrinks the bullet to half size, and 1 to 4 scale it up from 1.25 to 2 in steps of
    /// 0.25. Any other value keeps scale 1.
    /// </summary>
    public static float GetAmmoScale(int upgrade)
    {
        float scale = 1f;
        switch (upgrade)
        {
            case 0: scale = 0.5f; break;
            case 1: scale = 1.25f; break;
            case 2: scale = 1.5f; break;
            case 3: scale = 1.75f; break;
            case 4: scale = 2f; break;
        }
        return scale;
    }

    #endregion

    #region Mech

    public float Health { get; set; }

    public float HandLayerWeight { get; set; }
    public bool IsHandLayerActive { get; set; }

    public float WeaponCooldown { get; set; }

    #endregion

    #region Booster
    
    public int BoosterId { get; set; }

    #endregion

    public bool IsDead { get; set; }
    public int TeamID { get; set; }

    #region Jump

    /// <summary>
    /// Clamped to 0..MAX_JUMP_RANK on read, and the clamped value is stored back, the same way as
    /// WeaponUpgrade.
    /// </summary>
    public int JumpRank
    {
        get
        {
            if (jumpRank < 0)
            {
                jumpRank = 0;
            }
            if (jumpRank > MAX_JUMP_RANK)
            {
                jumpRank = MAX_JUMP_RANK;
            }
            return jumpRank;
        }
        set { jumpRank = value; }
    }
    public bool IsLongJump { get; set; }

    #endregion

    public UnityEngine.Vector3 JumpPoint { get; set; }
    public int ExtraAttackID { get; set; }
    public int CurrentBoosterID 
    {
        get { return currentBoosterId; }
        set { currentBoosterId = value; }
    }
    public float BoosterElapsed { get; set; }

    #region client behaviours data

    public float RemainingGameTimeSec { get; set; }
    public int CurrentBirdId { get; set; }
    public uLink.NetworkViewID TargetViewID { get; set; }
    public bool IsStunned { get; set; }
    public bool ShowStandByFx
    {
        get { return showStandByFx; }
        set { showStandByFx = value; }
    }
    public UnityEngine.Vector3 RayDirection { get; set; }
    public float ReloadSpeed { get; set; }
    public float RunSpeed { get; set; }

    #endregion

    public EntityRpgData()
    {
    }
       
}
