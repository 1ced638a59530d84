/// <summary>
/// Vibration effect ids for menu actions, passed to VibrationManager.Play(int).
/// </summary>
internal static class VibroActions
{
    public const int ConfirmExit = 12;
}
