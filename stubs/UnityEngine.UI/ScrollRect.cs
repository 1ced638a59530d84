// Stand-in for Unity's UI library (UnityEngine.UI): ScrollRect, which moves its content inside its own rect by normalized position and velocity.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		private Vector2 m_Velocity;

		public RectTransform content { get; set; }

		public RectTransform viewport { get; set; }

		public bool horizontal { get; set; } = true;

		public bool vertical { get; set; } = true;

		public bool inertia { get; set; } = true;

		public float decelerationRate { get; set; } = 0.135f;

		public float scrollSensitivity { get; set; } = 1f;

		public Vector2 velocity
		{
			get { return m_Velocity; }
			set { m_Velocity = value; }
		}

		private RectTransform viewRect
		{
			get { return viewport != null ? viewport : transform as RectTransform; }
		}

		/// <summary>How far the content can move along each axis (content size less view size, never below 0).</summary>
		private Vector2 ScrollRange
		{
			get
			{
				if (content == null || viewRect == null)
				{
					return Vector2.zero;
				}
				Rect c = content.rect;
				Rect v = viewRect.rect;
				return new Vector2(Mathf.Max(0f, c.width - v.width), Mathf.Max(0f, c.height - v.height));
			}
		}

		/// <summary>0 shows the content's left edge, 1 its right edge.</summary>
		public float horizontalNormalizedPosition
		{
			get
			{
				float range = ScrollRange.x;
				if (content == null || range <= 0f)
				{
					return 0f;
				}
				return -content.anchoredPosition.x / range;
			}
			set
			{
				if (content == null)
				{
					return;
				}
				Vector2 p = content.anchoredPosition;
				p.x = -Mathf.Clamp01(value) * ScrollRange.x;
				content.anchoredPosition = p;
			}
		}

		/// <summary>1 shows the content's top edge, 0 its bottom edge.</summary>
		public float verticalNormalizedPosition
		{
			get
			{
				float range = ScrollRange.y;
				if (content == null || range <= 0f)
				{
					return 1f;
				}
				return 1f - content.anchoredPosition.y / range;
			}
			set
			{
				if (content == null)
				{
					return;
				}
				Vector2 p = content.anchoredPosition;
				p.y = (1f - Mathf.Clamp01(value)) * ScrollRange.y;
				content.anchoredPosition = p;
			}
		}

		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set
			{
				horizontalNormalizedPosition = value.x;
				verticalNormalizedPosition = value.y;
			}
		}

		public void StopMovement()
		{
			m_Velocity = Vector2.zero;
		}

		/// <summary>Moves the content by the velocity, keeps it in range and slows it down.</summary>
		protected virtual void LateUpdate()
		{
			if (content == null || m_Velocity == Vector2.zero)
			{
				return;
			}
			float dt = Time.unscaledDeltaTime;
			Vector2 range = ScrollRange;
			Vector2 p = content.anchoredPosition;
			if (horizontal)
			{
				p.x = Mathf.Clamp(p.x + m_Velocity.x * dt, -range.x, 0f);
			}
			if (vertical)
			{
				p.y = Mathf.Clamp(p.y + m_Velocity.y * dt, 0f, range.y);
			}
			content.anchoredPosition = p;
			if (inertia)
			{
				m_Velocity *= Mathf.Pow(decelerationRate, dt);
				if (m_Velocity.magnitude < 1f)
				{
					m_Velocity = Vector2.zero;
				}
			}
			else
			{
				m_Velocity = Vector2.zero;
			}
		}
	}
}
