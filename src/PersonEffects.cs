/// <summary>
/// Lasting effects on a person; each has its own FX list (ServerDataCollections.GetFxList).
/// None is ignored by PersonEffectCollection.
/// </summary>
public enum PersonEffects
{
    None = 0,
    Burn,
    FireDamage,
    PlasmaDamage,
    ElectroDamage,
    PoisonDamage,
}
