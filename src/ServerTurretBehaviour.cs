/// <summary>
/// Where a Plasmagunner turret's plasma bird lands (HitPlasmaBird): it strikes the enemies around
/// that spot with the rank's damage ticks and afterburn, as a plain bird does, then goes.
/// </summary>
internal class ServerTurretBehaviour : ServerBirdBehaviour
{
}
