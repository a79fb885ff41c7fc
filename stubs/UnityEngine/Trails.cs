// Stand-in for the Unity engine's TrailRenderer: its colour gradient is held (start and end colours are the gradient's ends); nothing is drawn.
using System;

namespace UnityEngine
{
    public partial class TrailRenderer : Renderer
    {
        private Gradient gradient = new Gradient();

        public Gradient colorGradient
        {
            get { var g = new Gradient(); g.SetKeys(gradient.colorKeys, gradient.alphaKeys); g.mode = gradient.mode; return g; }
            set { gradient = new Gradient(); if (value != null) { gradient.SetKeys(value.colorKeys, value.alphaKeys); gradient.mode = value.mode; } }
        }

        public Color startColor
        {
            get => gradient.Evaluate(0f);
            set => SetEnd(0, value);
        }

        public Color endColor
        {
            get => gradient.Evaluate(1f);
            set => SetEnd(1, value);
        }

        private void SetEnd(int end, Color c)
        {
            var colors = gradient.colorKeys;
            var alphas = gradient.alphaKeys;
            if (colors.Length == 0) colors = new[] { new GradientColorKey(c, end) };
            int ci = end == 0 ? 0 : colors.Length - 1;
            colors[ci].color = new Color(c.r, c.g, c.b, 1f);
            if (alphas.Length == 0) alphas = new[] { new GradientAlphaKey(c.a, end) };
            int ai = end == 0 ? 0 : alphas.Length - 1;
            alphas[ai].alpha = c.a;
            gradient.SetKeys(colors, alphas);
        }
    }
}
