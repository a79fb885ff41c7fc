// Stand-in for Procedural UI Image: the ProceduralImage graphic, its modifier base and ModifierID; no mesh is built here, so they hold values and draw nothing.
using System;

namespace UnityEngine.UI.ProceduralImage
{
    /// <summary>An Image whose corners its ProceduralImageModifier rounds; here it holds its values like an Image.</summary>
    public class ProceduralImage : Image
    {
    }

    /// <summary>Names a modifier type (as listed in the editor).</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ModifierIDAttribute : Attribute
    {
        public ModifierIDAttribute(string name) { Name = name; }

        public string Name { get; }
    }

    /// <summary>Works out the corner radii (x top-left, y top-right, z bottom-right, w bottom-left) of the graphic on its object.</summary>
    [DisallowMultipleComponent]
    public abstract class ProceduralImageModifier : MonoBehaviour
    {
        private Graphic graphic;

        protected Graphic _Graphic
        {
            get
            {
                if (graphic == null) graphic = GetComponent<Graphic>();
                return graphic;
            }
        }

        public abstract Vector4 CalculateRadius(Rect imageRect);
    }
}
