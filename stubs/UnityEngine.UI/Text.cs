// Stand-in for Unity's UI library (UnityEngine.UI): Text, a label holding its string, font and layout settings (measured plainly, not drawn).
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		private string m_Text = string.Empty;
		private Font m_Font;
		private int m_FontSize = 14;
		private TextAnchor m_Alignment = TextAnchor.UpperLeft;

		public virtual string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? string.Empty;
				if (m_Text == value)
				{
					return;
				}
				m_Text = value;
				SetVerticesDirty();
			}
		}

		public Font font
		{
			get { return m_Font; }
			set
			{
				m_Font = value;
				SetVerticesDirty();
			}
		}

		public int fontSize
		{
			get { return m_FontSize; }
			set
			{
				m_FontSize = value;
				SetVerticesDirty();
			}
		}

		public TextAnchor alignment
		{
			get { return m_Alignment; }
			set
			{
				m_Alignment = value;
				SetVerticesDirty();
			}
		}

		public float lineSpacing { get; set; } = 1f;

		/// <summary>Width of one character: each character is taken as half the font size wide.</summary>
		private float CharWidth
		{
			get { return m_FontSize * 0.5f; }
		}

		private string[] Lines
		{
			get { return m_Text.Split('\n'); }
		}

		public virtual float preferredWidth
		{
			get
			{
				int longest = 0;
				foreach (string line in Lines)
				{
					longest = Mathf.Max(longest, line.Length);
				}
				return longest * CharWidth;
			}
		}

		public virtual float preferredHeight
		{
			get { return Lines.Length * m_FontSize * lineSpacing; }
		}

		/// <summary>Four vertices for every character, newlines included, one line under another.</summary>
		protected override void FillVertices(List<UIVertex> verts)
		{
			string[] lines = Lines;
			for (int l = 0; l < lines.Length; l++)
			{
				float top = -l * m_FontSize * lineSpacing;
				int count = lines[l].Length + (l < lines.Length - 1 ? 1 : 0);
				for (int i = 0; i < count; i++)
				{
					AddQuad(verts, new Vector2(i * CharWidth, top - m_FontSize), new Vector2((i + 1) * CharWidth, top), color);
				}
			}
		}
	}
}
