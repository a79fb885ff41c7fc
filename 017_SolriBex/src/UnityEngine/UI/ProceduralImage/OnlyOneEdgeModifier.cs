/*
 * Rounds the two corners on one chosen side of the image with the same radius and leaves the other
 * two square.
 */
using UnityEngine;

namespace UnityEngine.UI.ProceduralImage
{
    [ModifierID("Only One Edge")]
    public class OnlyOneEdgeModifier : ProceduralImageModifier
    {
        [SerializeField]
        private float radius;
        [SerializeField]
        private ProceduralImageEdge side;

        public float Radius { get { return radius; } set { radius = value; _Graphic.SetVerticesDirty(); } }
        public ProceduralImageEdge  Side { get { return side; } set { side = value; } }
        /// <summary>
        /// The cases show the slot order: x is top-left, y top-right, z bottom-right and w
        /// bottom-left. For example, Right fills y and z.
        /// </summary>
        public override Vector4 CalculateRadius(Rect imageRect)
        {
            switch (side)
            {
                case ProceduralImageEdge.Top:
                    return new Vector4(radius, radius, 0, 0);
                case ProceduralImageEdge.Right:
                    return new Vector4(0, radius, radius, 0);
                case ProceduralImageEdge.Bottom:
                    return new Vector4(0, 0, radius, radius);
                case ProceduralImageEdge.Left:
                    return new Vector4(radius, 0, 0, radius);
            }
            // A value outside the four named edges gives no rounding.
            return new Vector4(0, 0, 0, 0);
        }

        public enum ProceduralImageEdge
        {
            Top,
            Bottom,
            Left,
            Right
        }
    }
}
