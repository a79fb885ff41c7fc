// Stand-in for the Scriptable Render Pipeline core (UnityEngine.Rendering: GraphicsSettings, Volume, VolumeProfile) and URP (UnityEngine.Rendering.Universal): assets and volumes hold their values; nothing is rendered.
using System;

namespace UnityEngine.Rendering
{
    public enum CullMode { Off = 0, Front = 1, Back = 2 }

    public abstract partial class RenderPipelineAsset : ScriptableObject
    {
    }

    public static partial class GraphicsSettings
    {
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }

        /// <summary>The quality level's pipeline when it has one, else the default one.</summary>
        public static RenderPipelineAsset currentRenderPipeline => QualitySettings.renderPipeline != null ? QualitySettings.renderPipeline : defaultRenderPipeline;
    }

    public partial class VolumeProfile : ScriptableObject
    {
    }

    public partial class Volume : Behaviour
    {
        public float priority;
        public VolumeProfile profile { get; set; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public partial class ScriptableRendererFeature : ScriptableObject
    {
        [SerializeField] private bool m_Active = true;

        public void SetActive(bool active) => m_Active = active;
    }

    public partial class ScriptableRendererData : ScriptableObject
    {
    }

    public partial class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        [SerializeField] private ScriptableRendererData[] m_RendererDataList = new ScriptableRendererData[1];
        [SerializeField] private bool m_SupportsSoftShadows;
        [SerializeField] private bool m_SupportsDynamicBatching;
        [SerializeField] private float m_RenderScale = 1f;
        [SerializeField] private int m_MSAA = 1;

        public bool supportsHDR { get; set; } = true;
        public float shadowDistance { get; set; } = 50f;
        public int shadowCascadeCount { get; set; } = 1;
        public float shadowDepthBias { get; set; } = 1f;
        public float shadowNormalBias { get; set; } = 1f;
        public bool supportsSoftShadows => m_SupportsSoftShadows;
        public bool supportsDynamicBatching { get => m_SupportsDynamicBatching; set => m_SupportsDynamicBatching = value; }

        /// <summary>Clamped to the engine's range, 0.1 to 2.</summary>
        public float renderScale { get => m_RenderScale; set => m_RenderScale = Mathf.Clamp(value, 0.1f, 2f); }

        /// <summary>1, 2, 4 or 8 samples; other values are brought to the nearest lower power of two.</summary>
        public int msaaSampleCount
        {
            get => m_MSAA;
            set => m_MSAA = value >= 8 ? 8 : value >= 4 ? 4 : value >= 2 ? 2 : 1;
        }
    }
}
