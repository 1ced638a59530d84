/// <summary>
/// Rebindable keyboard actions; Settings saves each binding under the member's name.
/// </summary>
public enum Shortcuts
{
    MoveForward,
    MoveBackward,
    MoveRight,
    MoveLeft,
    Jump,
    FirstWeapon,
    SecondWeapon,
    Reload,
    MediJet,
    EnergyJet,
    Results,
    Pause,
    Chat,
}
