// Stand-in for Unity's UI library (UnityEngine.UI): Graphic and MaskableGraphic, the base of visible UI elements (no drawing; the vertices are kept as plain quads).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Caches a UI element's vertices: a color change or enabling marks them dirty, and the next
	/// read rebuilds one quad and applies vertex effects.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		private Color m_Color = Color.white;
		private Material m_Material;
		private bool m_VerticesDirty = true;
		private List<UIVertex> m_Vertices = new List<UIVertex>();

		public virtual Color color
		{
			get { return m_Color; }
			set
			{
				if (m_Color == value)
				{
					return;
				}
				m_Color = value;
				SetVerticesDirty();
			}
		}

		public virtual Material material
		{
			// With no material set, this stub returns null, whereas Unity returns the default UI
			// material.
			get { return m_Material; }
			set { m_Material = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		internal override void OnCloned(Component original)
		{
			base.OnCloned(original);
			m_Vertices = new List<UIVertex>();
			m_VerticesDirty = true;
		}

		public virtual void SetVerticesDirty()
		{
			m_VerticesDirty = true;
		}

		/// <summary>The element's vertices, rebuilt after a change and passed through the vertex effects on the same object.</summary>
		internal List<UIVertex> vertices
		{
			get
			{
				if (m_VerticesDirty)
				{
					m_VerticesDirty = false;
					m_Vertices.Clear();
					FillVertices(m_Vertices);
					foreach (BaseVertexEffect effect in GetComponents<BaseVertexEffect>())
					{
						effect.ModifyVertices(m_Vertices);
					}
				}
				return m_Vertices;
			}
		}

		/// <summary>One quad over the element's rect.</summary>
		protected virtual void FillVertices(List<UIVertex> verts)
		{
			RectTransform rt = rectTransform;
			Rect r = rt != null ? rt.rect : new Rect(0f, 0f, 0f, 0f);
			AddQuad(verts, new Vector2(r.xMin, r.yMin), new Vector2(r.xMax, r.yMax), color);
		}

		internal static void AddQuad(List<UIVertex> verts, Vector2 min, Vector2 max, Color c)
		{
			verts.Add(new UIVertex { position = new Vector3(min.x, min.y, 0f), color = c });
			verts.Add(new UIVertex { position = new Vector3(min.x, max.y, 0f), color = c });
			verts.Add(new UIVertex { position = new Vector3(max.x, max.y, 0f), color = c });
			verts.Add(new UIVertex { position = new Vector3(max.x, min.y, 0f), color = c });
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetVerticesDirty();
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
		public bool maskable { get; set; } = true;
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Color color;
		public Vector2 uv0;
	}
}
