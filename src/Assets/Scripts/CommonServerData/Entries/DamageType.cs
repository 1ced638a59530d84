namespace Assets.Scripts.CommonServerData.Entries
{
    /// <summary>
    /// Damage kinds, read from the item XML by name (EntryHelper.GetDamageType) and sent as an
    /// int in the hit info (PersonDataReceiver).
    /// </summary>
    public enum DamageType
    {
        Projectile = 0,
        Fire,
        Plasma,
        Electro,
        Poison,
    }
}
