// Stand-in for the Unity engine's lights: values are held, nothing is lit.
using System;

namespace UnityEngine
{
    public partial class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }
}
