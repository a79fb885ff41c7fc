// Stand-in for Unity's Vector Graphics package: the SVGImage widget holds its sprite; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace Unity.VectorGraphics
{
    public partial class SVGImage : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }
}
