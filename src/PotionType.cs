/// <summary>
/// Bottle the player drinks. The client sends Health or Energy in the "OnHealthBottle" RPC and
/// the server checks the HP elixir by HealthPotion, so HealthPotion is the same value as Health.
/// </summary>
public enum PotionType
{
    Health = 0,
    Energy = 1,
    HealthPotion = Health,
}
