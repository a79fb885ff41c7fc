/*
 * Rounds each corner by its own radius from the Vector4, which is returned unchanged for any rect.
 */
using UnityEngine;

namespace UnityEngine.UI.ProceduralImage
{
    [ModifierID("Free")]
    public class FreeModifier : ProceduralImageModifier
    {
        [SerializeField]
        private Vector4 radius;

        /// <summary>
        /// The setter marks the graphic's vertices dirty so the mesh is rebuilt.
        /// </summary>
        public Vector4 Radius { get { return radius; } set { radius = value; _Graphic.SetVerticesDirty(); } }

        public override Vector4 CalculateRadius(Rect imageRect)
        {
            return radius;
        }

        /// <summary>
        /// Editor validation clamps negative radii to zero.
        /// </summary>
        protected void OnValidate()
        {
            radius.x = Mathf.Max(0, radius.x);
            radius.y = Mathf.Max(0, radius.y);
            radius.z = Mathf.Max(0, radius.z);
            radius.w = Mathf.Max(0, radius.w);

        }
    }
}
