// Stand-in for the Unity engine's ParticleSystem: it keeps its modules' settings and keeps the particles emitted; it draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public partial class ParticleSystem : Component
    {
        private MainData mainData = new MainData();
        private ShapeData shapeData = new ShapeData();
        private ColorOverLifetimeData colorData = new ColorOverLifetimeData();
        private List<EmitParams> emitted = new List<EmitParams>();

        [Serializable]
        internal class MainData
        {
            public MinMaxCurve startLifetime = 5f, startSize = 1f;
            public MinMaxGradient startColor = Color.white;
        }

        [Serializable]
        internal class ShapeData
        {
            public Mesh mesh;
            public SkinnedMeshRenderer skinnedMeshRenderer;
        }

        [Serializable]
        internal class ColorOverLifetimeData
        {
            public bool enabled;
            public MinMaxGradient color = Color.white;
        }

        public MainModule main => new MainModule(mainData);
        public ShapeModule shape => new ShapeModule(shapeData);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(colorData);

        /// <summary>The particles emitted (none of them ever dies here).</summary>
        public int particleCount => emitted.Count;

        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count; i++) emitted.Add(emitParams);
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public Vector3 rotation3D { get; set; }
        }

        public struct MainModule
        {
            private readonly MainData d;
            internal MainModule(MainData data) { d = data; }
            public MinMaxCurve startLifetime { get => d.startLifetime; set => d.startLifetime = value; }
            public MinMaxCurve startSize { get => d.startSize; set => d.startSize = value; }
            public MinMaxGradient startColor { get => d.startColor; set => d.startColor = value; }
        }

        public struct ShapeModule
        {
            private readonly ShapeData d;
            internal ShapeModule(ShapeData data) { d = data; }
            public Mesh mesh { get => d.mesh; set => d.mesh = value; }
            public SkinnedMeshRenderer skinnedMeshRenderer { get => d.skinnedMeshRenderer; set => d.skinnedMeshRenderer = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ColorOverLifetimeData d;
            internal ColorOverLifetimeModule(ColorOverLifetimeData data) { d = data; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxGradient color { get => d.color; set => d.color = value; }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            public float constant { get => constantMax; set { constantMax = value; constantMin = value; } }
            public float constantMin { get; set; }
            public float constantMax { get; set; }

            public MinMaxCurve(float constant) { constantMin = constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get => colorMax; set => colorMax = value; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get => gradientMax; set => gradientMax = value; }
            public Gradient gradientMin { get; set; }
            public Gradient gradientMax { get; set; }

            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMin = color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; gradientMax = gradient; }
            public MinMaxGradient(Gradient min, Gradient max) : this() { mode = ParticleSystemGradientMode.TwoGradients; gradientMin = min; gradientMax = max; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }
    }
}
