/*
 * Adds extra horizontal spacing between the characters of a UI Text by shifting each glyph's
 * vertices after the text mesh is built. Spacing is a percentage of font size. Setting it marks
 * the graphic's vertices dirty so ModifyVertices runs again. That method shifts each line's quads
 * right by a growing offset and pulls centered or right-aligned lines back to keep their
 * alignment.
 */
using System.Collections.Generic;

namespace UnityEngine.UI
{
    internal class LetterSpacing : BaseVertexEffect
    {
        [SerializeField]
        private float m_spacing = 0f;

        protected LetterSpacing() { }

        public float spacing
        {
            get
            {
                return m_spacing;
            }
            set
            {
                // Equal values skip the vertex rebuild.
                if (m_spacing == value)
                    return;
                m_spacing = value;

                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public override void ModifyVertices(List<UIVertex> verts)
        {
            if (!IsActive())
            {
                return;
            }

            var text = GetComponent<Text>();
            if (text == null)
            {
                Debug.LogWarning("LetterSpacing: Missing Text component");
                return;
            }

            var strings = text.text.Split('\n');
            Vector3 vec;
            // Spacing is in hundredths of the font size: spacing 10 at size 30 gives 3 units per
            // character.
            var letterOffset = spacing * (float)text.fontSize / 100;
            // We cant just offset by half the line width bacause the line could be technically
            // longer if there are forced breaks.
            var lineOffset = 0f;
            int currentVertCount = 0;

            switch (text.alignment)
            {
                case TextAnchor.LowerLeft:
                case TextAnchor.MiddleLeft:
                case TextAnchor.UpperLeft:
                    lineOffset = 0;
                    break;
                case TextAnchor.LowerCenter:
                case TextAnchor.MiddleCenter:
                case TextAnchor.UpperCenter:
                    lineOffset = 0.5f;
                    break;
                case TextAnchor.LowerRight:
                case TextAnchor.MiddleRight:
                case TextAnchor.UpperRight:
                    lineOffset = 1;
                    break;
            }

            for (int i = 0; i < strings.Length; i++)
            {
                string str = strings[i];

                // Centered lines shift back by half the added width and right-aligned lines by all
                // of it: a 5-character centered line with a 3-unit offset moves back (5 - 1) * 3 *
                // 0.5 = 6.
                var offset = (str.Length - 1) * letterOffset * lineOffset;

                for (int j = 0; j < str.Length; j++)
                {
                    // Treats the vertex list as four vertices per character, in character order.
                    int idx1 = currentVertCount * 4;
                    int idx2 = currentVertCount * 4 + 1;
                    int idx3 = currentVertCount * 4 + 2;
                    int idx4 = currentVertCount * 4 + 3;

                    // Stops as soon as the text has more characters than there are quads in the
                    // list.
                    if (idx4 > verts.Count - 1)
                        return;

                    UIVertex v1 = verts[idx1];
                    UIVertex v2 = verts[idx2];
                    UIVertex v3 = verts[idx3];
                    UIVertex v4 = verts[idx4];

                    // Character j moves right by j times letterOffset, less the line's alignment
                    // shift.
                    vec = Vector3.right * ((letterOffset * j) - offset);
                    v1.position += vec;
                    v2.position += vec;
                    v3.position += vec;
                    v4.position += vec;
                    verts[idx1] = v1;
                    verts[idx2] = v2;
                    verts[idx3] = v3;
                    verts[idx4] = v4;

                    currentVertCount++;
                }
                // Steps past one more quad per line, matching the newline that Split removed from
                // the strings.
                currentVertCount++;
            }
        }
    }
}
