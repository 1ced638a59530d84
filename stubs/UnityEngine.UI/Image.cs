// Stand-in for Unity's UI library (UnityEngine.UI): Image, holding its sprite and fill amount (not drawn).
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		private Sprite m_Sprite;
		private float m_FillAmount = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set
			{
				if (m_Sprite == value)
				{
					return;
				}
				m_Sprite = value;
				SetVerticesDirty();
			}
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set
			{
				m_FillAmount = Mathf.Clamp01(value);
				SetVerticesDirty();
			}
		}

		/// <summary>The sprite's own width, or 0 without a sprite.</summary>
		public virtual float preferredWidth
		{
			get { return m_Sprite != null ? m_Sprite.rect.width : 0f; }
		}

		public virtual float preferredHeight
		{
			get { return m_Sprite != null ? m_Sprite.rect.height : 0f; }
		}
	}
}
