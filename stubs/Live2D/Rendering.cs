// Stand-in for the Live2D Cubism SDK renderer (Live2D.Cubism.Rendering): a drawable's material and colour, held and not drawn.
using UnityEngine;

namespace Live2D.Cubism.Rendering
{
    public class CubismRenderer : MonoBehaviour
    {
        [SerializeField] private Material material;
        [SerializeField] private Color color = Color.white;

        public Material Material
        {
            get => material;
            set => material = value;
        }

        /// <summary>The tint multiplied into the drawable.</summary>
        public Color Color
        {
            get => color;
            set => color = value;
        }
    }
}
