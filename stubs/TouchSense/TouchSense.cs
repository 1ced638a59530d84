// Stand-in for the TouchSense haptics plugin (TouchSense, VibrationState): a device with no vibration motor, so an effect ends as soon as it starts.

/// <summary>
/// State of the haptic player.
/// </summary>
public enum VibrationState
{
    finished,
    playing,
}

/// <summary>
/// Plays built-in vibration effects by id. There is no motor here: the last requested effect is
/// remembered, and the player is finished again at once.
/// </summary>
public class TouchSense
{
    public static readonly TouchSense instance = new TouchSense();

    public int lastBuiltinEffect = -1;

    public VibrationState state
    {
        get { return VibrationState.finished; }
    }

    public void playBuiltinEffect(int id)
    {
        lastBuiltinEffect = id;
    }

    public void stopPlayingBuiltinEffect()
    {
        lastBuiltinEffect = -1;
    }
}
