/// <summary>
/// Built-in vibration effect ids passed to VibrationManager.Play(int) (TouchSense built-in
/// effects). ButtonClick is the id PersonGuiForm plays on its button clicks.
/// </summary>
internal static class VibrationType
{
    public const int ButtonClick = 1;
    public const int Fire = 3;
    public const int Плазма = 4;
    public const int ОпытнаяСтрельбаИзДробовика = 5;
    public const int Equip = 6;
}
