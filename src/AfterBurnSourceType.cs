/// <summary>
/// What set a person on fire: a projectile or a bird (ServerAfterburnBehaviour).
/// </summary>
public enum AfterBurnSourceType
{
    Ammo,
    Bird,
}
