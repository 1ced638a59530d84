/// <summary>
/// Vibration effect ids for attack patterns, passed to VibrationManager.Play(int); the number
/// is the one in the pattern's name.
/// </summary>
internal static class VibrationPattern
{
    public const int s_atk_09 = 9;
}
