namespace Assets.Scripts.CommonServerData.Entries
{
    /// <summary>
    /// Bonus stats, read from XML attributes by name (EntryHelper.GetBonus) and kept as int keys
    /// in the item bonus tables. None (0) marks an attribute that is not a stat. Regeneration is
    /// the value EntryHelper gives the "Regeneration" attribute (RegenerationBooster), so an equip
    /// with BonusType="Regeneration" is the one ServerPersonBehaviour regenerates.
    /// </summary>
    public enum Stats
    {
        None = 0,
        MaxHP,
        ReloadTime,
        CriticalChance,
        CriticalDamage,
        KickdownChance,
        RunSpeed,
        JumpSpeed,
        MagazineCapacity,
        RateOfFire,
        DamageArea,
        DamageRange,
        Defence,
        XPforKill,
        ProjectileDefence,
        ExplosiveDefence,
        FireDefence,
        PlasmaDefence,
        AdrenalinBooster,
        RegenerationBooster,
        CrankBooster,
        BadDamageBooster,
        DrainBooster,
        ReflectionBooster,
        SpeedBooster,
        CriticalBooster,
        HologramBooster,
        MultiPadBooster,
        InsanityBooster,
        BoosterDuration,
        AllXP,
        WeaponCooldown,
        ElectroStun,
        MaxHPPercent,
        Regeneration = RegenerationBooster,
    }
}
