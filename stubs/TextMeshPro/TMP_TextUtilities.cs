// Stand-in for TextMeshPro's TMP_TextUtilities: finds the link under a screen point (nothing is laid out, so the text's rectangle stands for its glyphs).
using UnityEngine;

namespace TMPro
{
    public static partial class TMP_TextUtilities
    {
        /// <summary>
        /// Nothing is laid out, so no glyph has a place of its own: a point inside the text's rectangle falls on the
        /// text's first link, a point outside on none (-1).
        /// </summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (text == null || text.textInfo.linkInfo.Length == 0) return -1;
            var corners = new Vector3[4];
            text.rectTransform.GetWorldCorners(corners);
            bool inside = position.x >= corners[0].x && position.x <= corners[2].x && position.y >= corners[0].y && position.y <= corners[2].y;
            return inside ? 0 : -1;
        }
    }
}
