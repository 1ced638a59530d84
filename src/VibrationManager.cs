/*
 * Plays haptic effects through TouchSense with a simple priority among low health, explosion and
 * healing. Play is the single gate to the device. The three flags record which prioritized effect
 * was started last, so lower-priority requests neither stop nor replace it until the device
 * reports finished.
 */
using UnityEngine;

internal class VibrationManager
{
    /// <summary>
    /// Vibration effect ids for gameplay events, passed to Play(int). Explosion is the id
    /// PersonDataReceiver plays through PlayExplosion.
    /// </summary>
    public static class Gameplay
    {
        public const int Explosion = 77;
    }

    private bool playLowHealth;
    private bool playExplosion;
    private bool playHealing;

    public VibrationManager()
    {
    }

    private static VibrationManager instance = null;

    public static VibrationManager Instance
    {
        get { return instance; }
    }

    public static void SetInstance(VibrationManager theInstance)
    {
        instance = theInstance;
    }

    /// <summary>
    /// Plays only if vibration is enabled in settings, the hero exists and is alive, and the device
    /// is not already playing. A successful start clears all three flags, leaving the caller to set
    /// its own.
    /// </summary>
    public bool Play(int id)
    {
        if (AppConfig.Instance.Settings.Vibrate)
        {
            Entity hero = IEntityManager.Instance.Hero;
            if (hero != null && !hero.RpgData.IsDead)
            {
                if (TouchSense.instance.state != VibrationState.playing)
                {
                    ILogger.Instance.Send("Vibrate ~ Play " + id);
                    TouchSense.instance.playBuiltinEffect(id);
                    playLowHealth = false;
                    playExplosion = false;
                    playHealing = false;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Without allVibration, the device is stopped only when no prioritized effect is flagged, so
    /// generic callers cannot cut one short.
    /// </summary>
    public void Stop(bool allVibration = false)
    {
        if (allVibration || (!playLowHealth && !playExplosion && !playHealing))
        {
            TouchSense.instance.stopPlayingBuiltinEffect();
        }
    }

    private VibrationState GetState()
    {
        return TouchSense.instance.state;
    }

    public void PlayLowHealth(int id)
    {
        if (!playLowHealth || GetState() == VibrationState.finished)
        {
            Stop(false);
            if (Play(id))
            {
                // If playing
                playLowHealth = true;
            }
        }
    }

    public void PlayExplosion(int id)
    {
        // Explosion waits while a low-health effect is flagged and still playing. With
        // playLowHealth true and state playing, the call does nothing.
        if (!playExplosion || GetState() == VibrationState.finished)
        {
            if (!playLowHealth || GetState() == VibrationState.finished)
            {
                Stop(false);
                if (Play(id))
                {
                    // If playing
                    playExplosion = true;
                }
            }
        }
    }

    public void PlayMediJet(int id)
    {
        if (!playHealing || GetState() == VibrationState.finished)
        {
            // Healing yields to both low health and explosion until the device state is finished.
            if ((!playLowHealth && !playExplosion) || GetState() == VibrationState.finished)
            {
                Stop(false);
                if (Play(id))
                {
                    // If playing
                    playHealing = true;
                }
            }
        }
    }
}
