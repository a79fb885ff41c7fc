using UnityEngine;

namespace VelreLin.Shader.Shadow
{
    /// <summary>
    /// Holds the settings of the casted-shadow pass: on/off, the fake light's direction and
    /// colour, the shadow map resolution and the blur quality. Init makes it the Instance that
    /// GraphicManager drives.
    /// </summary>
    public class ShadowManager : MonoBehaviour
    {
        public static ShadowManager Instance { get; private set; }

        [SerializeField] private bool enableCastedShadow;
        [SerializeField] private Vector3 lightDirection = Vector3.down;
        [SerializeField] private Color lightColor = Color.black;
        [SerializeField] private int shadowMapResolution = 1024;
        [SerializeField] private int shadowBlurQuality;

        public bool EnableCastedShadow { get => enableCastedShadow; set => enableCastedShadow = value; }
        public Vector3 SetLightDirection { get => lightDirection; set => lightDirection = value; }
        public Color SetLightColor { get => lightColor; set => lightColor = value; }

        public void Init()
        {
            Instance = this;
        }

        public void SetShadowMapResolution(int resolution)
        {
            shadowMapResolution = resolution;
        }

        public void SetShadowBlurQuality(int blurQuality)
        {
            shadowBlurQuality = blurQuality;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
