/*
 * Sequences lobby music between two child AudioSources named Song and Track, using a small state
 * machine run from Update. Song plays first. After Song stops, Track plays for two clip lengths:
 * it fades in during the first and fades out in the last seconds of the clip during the second.
 * Control then returns to Song. Nothing happens until Init supplies a config with Settings, and
 * later sessions also wait for Settings.Ready. Volumes follow Settings.MusicValue.
 */
using System.Reflection;
using UnityEngine;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
class LobbyMusicSourceController : MonoBehaviour
{
    /// <summary>
    /// Seconds taken by a full fade in or fade out.
    /// </summary>
    private const float FADE_TIME = 2f;

    private AppConfig config;

    private AudioSource song;
    private AudioSource track;
    
    private State state;

    /// <summary>
    /// fadeTime holds the volume being faded, not a time; fadeVolume is the volume captured just
    /// before the fade out begins.
    /// </summary>
    private float fadeTime;
    private float fadeVolume;
    private float playTime;
    private bool isFirstSession;

    private enum State
    {
        None,
        Track0,
        Track1,
        Song,
        StartSong
    }

    public void Init(AppConfig config, bool isFirstSession)
    {
        this.config = config;
        this.isFirstSession = isFirstSession;
    }

    // Use this for initialization
    void Start()
    {
        Transform tf;

        tf = Utils3D.FindTransformByName(transform, "Song");
        if (tf != null)
            song = tf.GetComponent<AudioSource>();

        tf = Utils3D.FindTransformByName(transform, "Track");
        if (tf != null)
            track = tf.GetComponent<AudioSource>();

        // Starting in StartSong means Song plays before any Track cycle.
        state = State.StartSong;
    }

    // Update is called once per frame
    void Update()
    {
        if (config == null || config.Settings == null)
            return;

        // On the first session, music starts without waiting for the settings to be ready.
        if (isFirstSession == false && config.Settings.Ready == false)
            return;

        switch (state)
        {
            case State.None:
                if (track != null)
                {
                    track.volume = 0f;
                    // The track starts at volume 0 so Track0 can fade it in.
                    track.Play();

                    fadeTime = 0f;
                    playTime = 0f;

                    state = State.Track0;
                }
                break;
            case State.Track0:
                if (track != null)
                {
                    AudioClip clip = track.clip;
                    if (clip != null)
                    {
                        if (playTime >= clip.length)
                        {
                            state = State.Track1;
                        }
                        else
                        {
                            if (fadeTime < config.Settings.MusicValue)
                            {
                                float musicValue = config.Settings.MusicValue;
                                // Volume rises at MusicValue per FADE_TIME seconds: with
                                // MusicValue 0.8 that is 0.4 per second, reaching 0.8 after 2
                                // seconds, where it is clamped.
                                fadeTime += musicValue / FADE_TIME * Time.deltaTime;
                                fadeTime = Mathf.Min(musicValue, fadeTime);

                                track.volume = fadeTime;
                            }
                        }
                    }
                    // playTime adds up frame time since Track started and is compared with one and
                    // then two clip lengths.
                    playTime += Time.deltaTime;
                }
                break;
            case State.Track1:
                if (track != null)
                {
                    AudioClip clip = track.clip;
                    if (clip != null)
                    {
                        // After two clip lengths, Track stops and Song takes over at the current
                        // music volume.
                        if (playTime >= 2f * clip.length)
                        {
                            track.Stop();

                            if (song != null)
                            {                                
                                song.volume = config.Settings.MusicValue;
                                song.Play();
                            }

                            state = State.Song;
                        }
                        else
                        {
                            // track.time is the position within the clip, so the fade out happens
                            // in the final FADE_TIME seconds of the clip.
                            if (clip.length - track.time <= FADE_TIME)
                            {
                                // Falls from the captured volume to 0 over FADE_TIME seconds: from
                                // 0.8 that is 0.4 per second.
                                fadeTime -= fadeVolume / FADE_TIME * Time.deltaTime;
                                fadeTime = Mathf.Max(0f, fadeTime);

                                track.volume = fadeTime;
                            }
                            else
                            {
                                // Until the fade window opens, the starting point is captured
                                // again every frame so that the fade begins from the current
                                // volume.
                                fadeTime = config.Settings.MusicValue;
                                fadeVolume = track.volume;
                            }                            
                        }
                    }
                    playTime += Time.deltaTime;
                }
                break;
            case State.Song:
                if (song != null)
                {
                    if (song.isPlaying == false)
                    {
                        // When Song finishes, State.None restarts the Track sequence from silence.
                        state = State.None;
                    }
                }
                break;
            case State.StartSong:
                if (song != null)
                {                    
                    song.volume = config.Settings.MusicValue;                    
                    song.Play();

                    state = State.Song;
                }
                break;
        }
    }
}
