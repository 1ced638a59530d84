// Stand-in for Unity's UI library (UnityEngine.UI): BaseVertexEffect, Shadow and Outline, effects that change a Graphic's vertices.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Vertex effects that copy each vertex into a shadow. The moved, recoloured copy stays at the
	/// vertex's own index, below the original, which is appended at the end.
	/// </summary>
	public abstract class BaseVertexEffect : UIBehaviour
	{
		private Graphic m_Graphic;

		protected BaseVertexEffect()
		{
		}

		protected Graphic graphic
		{
			get
			{
				if (m_Graphic == null)
				{
					m_Graphic = GetComponent<Graphic>();
				}
				return m_Graphic;
			}
		}

		public abstract void ModifyVertices(List<UIVertex> verts);

		protected override void OnEnable()
		{
			base.OnEnable();
			if (graphic != null)
			{
				graphic.SetVerticesDirty();
			}
		}

		protected override void OnDisable()
		{
			if (graphic != null)
			{
				graphic.SetVerticesDirty();
			}
			base.OnDisable();
		}
	}

	/// <summary>Adds a copy of the vertices under the original, moved by effectDistance and coloured effectColor.</summary>
	public class Shadow : BaseVertexEffect
	{
		private Vector2 m_EffectDistance = new Vector2(1f, -1f);
		private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

		protected Shadow()
		{
		}

		public Vector2 effectDistance
		{
			get { return m_EffectDistance; }
			set
			{
				m_EffectDistance = value;
				if (graphic != null)
				{
					graphic.SetVerticesDirty();
				}
			}
		}

		public Color effectColor
		{
			get { return m_EffectColor; }
			set
			{
				m_EffectColor = value;
				if (graphic != null)
				{
					graphic.SetVerticesDirty();
				}
			}
		}

		/// <summary>
		/// Always scales the shadow alpha by the vertex alpha, whereas Unity's takes the colour as
		/// an argument and does this only while useGraphicAlpha is set.
		/// </summary>
		protected void ApplyShadow(List<UIVertex> verts, int start, int end, float x, float y)
		{
			for (int i = start; i < end; i++)
			{
				UIVertex v = verts[i];
				verts.Add(v);
				v.position += new Vector3(x, y, 0f);
				Color c = m_EffectColor;
				c.a *= verts[i].color.a;
				v.color = c;
				verts[i] = v;
			}
		}

		public override void ModifyVertices(List<UIVertex> verts)
		{
			if (!IsActive())
			{
				return;
			}
			ApplyShadow(verts, 0, verts.Count, m_EffectDistance.x, m_EffectDistance.y);
		}
	}

	/// <summary>A shadow in each of the four diagonal directions.</summary>
	public class Outline : Shadow
	{
		protected Outline()
		{
		}

		public override void ModifyVertices(List<UIVertex> verts)
		{
			if (!IsActive())
			{
				return;
			}
			int count = verts.Count;
			ApplyShadow(verts, 0, count, effectDistance.x, effectDistance.y);
			int start = count;
			count = verts.Count;
			ApplyShadow(verts, start, count, effectDistance.x, -effectDistance.y);
			start = count;
			count = verts.Count;
			ApplyShadow(verts, start, count, -effectDistance.x, effectDistance.y);
			start = count;
			count = verts.Count;
			ApplyShadow(verts, start, count, -effectDistance.x, -effectDistance.y);
		}
	}
}
