/*
 * Keeps the AudioSource on this object silent at first and starts playback once something else
 * raises its volume above zero. The component lookup is retried each frame until a source exists.
 */
using System.Reflection;
using UnityEngine;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
class MusicSourceController : MonoBehaviour
{
    private AudioSource source;
    
    // Use this for initialization
    void Start()
    {
        source = gameObject.GetComponent<AudioSource>();
        if (source != null)
            source.volume = 0.0f;
    }

    // Update is called once per frame
    void Update()
    {
        if (source == null)
        {
            source = gameObject.GetComponent<AudioSource>();
            if (source != null)
                source.volume = 0.0f;
            else
                return;
        }
        // Play is called again whenever the source has stopped and its volume is above zero.
        if (source.volume > 0f && !source.isPlaying)
        {
            source.Play();
        }
    }
}
