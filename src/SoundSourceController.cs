/*
 * Plays named sound effects through the AudioSource on this object, using the clips held by child
 * objects that carry their own AudioSource. Start, or a later Update, finds the main source, mutes
 * it and indexes the children's clips by child name. One-shot sounds play on the main source at
 * its current volume. Looped sounds play on the named child's own source, with the main volume
 * copied over.
 */
using UnityEngine;
using System.Reflection;

using System.Collections.Generic;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
class SoundSourceController : MonoBehaviour 
{
    AudioSource source = null;

    AppConfig config;

    Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

    // Use this for initialization
    void Start()
    {
        source = gameObject.GetComponent<AudioSource>();
        if (source != null)
        {
            // The main source starts at volume 0, and every sound below copies this volume, so
            // nothing is heard until that volume is raised.
            source.volume = 0;
            ReadClips();
        }
    }

    public void InitConfig(AppConfig cfg)
    {
        this.config = cfg;
    }

    // Update is called once per frame
    void Update()
    {
        if (source == null)
        {
            source = gameObject.GetComponent<AudioSource>();
            if (source != null)
            {
                source.volume = 0;
                ReadClips();
            }
            else
                return;
        }
       

	}

    void ReadClips()
    {

        int num = gameObject.transform.childCount;
        for (int i = 0; i < num; i++)
        {
            Transform t = gameObject.transform.GetChild(i);
            AudioSource s = t.GetComponent<AudioSource>();
            if (s != null)
            {
                AudioClip clip = s.clip;
                if (clip != null)
                {
                    // On duplicate child names the first child wins.
                    if (!clips.ContainsKey(t.name))
                        clips[t.name] = clip;
                }
            }
        }
    }

    public void PlayLoop(string sound)
    {
        PlaySound(sound, true);
    }

    /// <summary>
    /// Finds the child by name under the main source without checking the clip index, so source
    /// must already be set.
    /// </summary>
    public void PauseLoop(string sound)
    {
        Transform t = Utils3D.FindTransformByName(source.transform, sound);
        if (t != null)
        {
            AudioSource s = t.GetComponent<AudioSource>();
            if (s != null)
            {
                s.Pause();
            }
        }
    }

    public void StopLoop(string sound)
    {
        Transform t = Utils3D.FindTransformByName(source.transform, sound);
        if (t != null)
        {
            AudioSource s = t.GetComponent<AudioSource>();
            if (s != null)
            {
                s.Stop();
            }
        }
    }

    public void PlaySound(string sound)
    {
        PlaySound(sound, false);
    }

    /// <summary>
    /// The loop flag only picks which source plays. It does not set AudioSource.loop, so repetition
    /// depends on the child source's own setting.
    /// </summary>
    public void PlaySound(string sound, bool loop)
    {
        AudioClip clip = null;
        if (source != null && !string.IsNullOrEmpty(sound) && clips.TryGetValue(sound, out clip))
        {
            clip = clips[sound];
            if (!loop)
            {
                float v = source.volume;
                source.PlayOneShot(clip, v);
            }
            else
            {
                Transform t = Utils3D.FindTransformByName(source.transform, sound);
                if (t != null)
                {
                    AudioSource s = t.GetComponent<AudioSource>();
                    if (s != null)
                    {
                        s.volume = source.volume;
                        s.Play();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays the clip of any given object one-shot through this object's source; the local variable
    /// shadows the field, hence this.source.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public void PlaySound(GameObject sound)
    {
        if (sound != null)
        {
            var source = sound.GetComponent<AudioSource>();
            if (source != null)
            {
                var clip = source.clip;
                if (clip != null)
                {
                    float v = this.source.volume;
                    this.source.PlayOneShot(clip, v);
                }
            }
        }
    }
}
