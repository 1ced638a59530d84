// Stand-in for the Unity engine (UnityEngine): sound components; a sound plays silently for its clip's length.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; set; }

		public int samples { get; set; }

		public int channels { get; set; } = 1;

		public int frequency { get; set; } = 44100;
	}

	public enum AudioRolloffMode
	{
		Logarithmic = 0,
		Linear = 1,
		Custom = 2
	}

	public sealed class AudioSource : Behaviour
	{
		private float m_startedAt = -1f;
		private float m_offset;
		private bool m_playing;
		private bool m_paused;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public int priority { get; set; } = 128;
		public float spatialBlend { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public float panStereo { get; set; }
		public AudioRolloffMode rolloffMode { get; set; }

		public bool isPlaying
		{
			get
			{
				if (!m_playing || m_paused || !isActiveAndEnabled)
				{
					return false;
				}
				if (!loop && (clip == null || time >= clip.length))
				{
					m_playing = false;
				}
				return m_playing;
			}
		}

		public float time
		{
			get
			{
				if (!m_playing)
				{
					return m_offset;
				}
				float t = m_paused ? m_offset : m_offset + (Time.time - m_startedAt) * pitch;
				if (loop && clip != null && clip.length > 0f)
				{
					t %= clip.length;
				}
				return t;
			}
			set
			{
				m_offset = value;
				m_startedAt = Time.time;
			}
		}

		public void Play()
		{
			m_offset = 0f;
			m_startedAt = Time.time;
			m_playing = true;
			m_paused = false;
		}

		public void Play(ulong delay)
		{
			// The delay is ignored here; Unity waits that many samples before starting.
			Play();
		}

		public void PlayDelayed(float delay)
		{
			Play();
			m_startedAt = Time.time + delay;
		}

		/// <summary>
		/// Ignored in this stub; Unity plays the clip once alongside any current sound.
		/// </summary>
		public void PlayOneShot(AudioClip clip)
		{
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
		}

		public void Stop()
		{
			m_playing = false;
			m_paused = false;
			m_offset = 0f;
		}

		public void Pause()
		{
			if (m_playing && !m_paused)
			{
				m_offset = time;
				m_paused = true;
			}
		}

		public void UnPause()
		{
			if (m_paused)
			{
				m_paused = false;
				m_startedAt = Time.time;
			}
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
		}
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;

		public static bool pause { get; set; }
	}
}
