// Stand-in for the Unity engine (UnityEngine): legacy screen-space GUI elements and particle systems; they keep their values and draw nothing.
namespace UnityEngine
{
	public class GUIElement : Behaviour
	{
		public bool HitTest(Vector3 screenPosition)
		{
			return GetScreenRect().Contains(screenPosition);
		}

		public virtual Rect GetScreenRect()
		{
			return new Rect(0f, 0f, 0f, 0f);
		}
	}

	public sealed class GUITexture : GUIElement
	{
		public Texture texture { get; set; }

		public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);

		public Rect pixelInset { get; set; }

		// The inset placed at the object's position in viewport space, scaled by localScale.
		public override Rect GetScreenRect()
		{
			Vector3 p = transform.position;
			Vector3 s = transform.localScale;
			float w = Screen.width * s.x + pixelInset.width;
			float h = Screen.height * s.y + pixelInset.height;
			float x = Screen.width * p.x - Screen.width * s.x * 0.5f + pixelInset.x;
			float y = Screen.height * p.y - Screen.height * s.y * 0.5f + pixelInset.y;
			return new Rect(x, y, w, h);
		}
	}

	public sealed class GUIText : GUIElement
	{
		public string text { get; set; } = string.Empty;

		public Color color { get; set; } = Color.white;

		public Font font { get; set; }

		public int fontSize { get; set; }
	}

	public sealed class ParticleSystem : Component
	{
		private bool m_playing;

		public bool playOnAwake { get; set; } = true;

		public bool loop { get; set; } = true;

		public float duration { get; set; } = 5f;

		public bool isPlaying
		{
			get { return m_playing; }
		}

		public int particleCount { get; private set; }

		public void Play()
		{
			// Only the flag changes here, so no particles appear over time and particleCount moves
			// only through Emit and Clear, whereas Unity emits particles while the system plays.
			m_playing = true;
		}

		public void Play(bool withChildren)
		{
			Play();
		}

		public void Stop()
		{
			m_playing = false;
		}

		public void Stop(bool withChildren)
		{
			Stop();
		}

		public void Pause()
		{
			m_playing = false;
		}

		public void Clear()
		{
			particleCount = 0;
		}

		public void Clear(bool withChildren)
		{
			Clear();
		}

		public void Emit(int count)
		{
			particleCount += count;
		}
	}
}
