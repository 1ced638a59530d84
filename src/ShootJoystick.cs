/// <summary>
/// The right-hand stick: held while the finger stays on it, which fires the primary weapon. It
/// moves and recentres like the move stick.
/// </summary>
class ShootJoystick : MoveJoystick
{
}
