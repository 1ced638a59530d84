/// <summary>
/// Kinds of projectiles. Person ammo is set from the persons config (PersonsConfig), bird ammo
/// from the bird class; ServerPersonBehaviour.GetDamageReason maps them to DamageReason.
/// </summary>
public enum AmmoType
{
    Bullet,
    Rocket,
    Flame,
    Plasma,
    Shot,
    Fireball,
    Afterburn,
    Bird_Machinegunner,
    Bird_Rocketeer,
    Bird_Flamethrower,
    Bird_Plasmaguner,
    Bird_Shot,
    Bird_Sniper,
}
