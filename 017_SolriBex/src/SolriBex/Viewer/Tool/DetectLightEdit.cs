/*
 * Polls the attached Light every frame and raises an event when its color, its intensity or the
 * transform's local Euler angles differ from the last recorded value. It then records the new
 * value. Each property is checked on its own, so one frame can raise several events.
 */
using UnityEngine;

namespace SolriBex.Viewer.Tool
{
    public class DetectLightEdit : MonoBehaviour
    {
        public System.Action<Color> OnColorChanged;
        public System.Action<Vector3> OnEulerAnglesChanged;
        public System.Action<float> OnIntensityChanged;

        private Light light;
        private Color lastColor;
        private Vector3 lastEulerAngles;
        private float lastIntensity;

        void Start()
        {
            light = GetComponent<Light>();
            lastColor = light.color;
            // lastEulerAngles is not seeded here and starts at zero. A light with any nonzero
            // rotation therefore raises OnEulerAnglesChanged on its first Update.
            lastIntensity = light.intensity;
        }

        void Update()
        {
            // Check if the color changed
            if (lastColor != light.color)
            {
                OnColorChanged?.Invoke(light.color);
                lastColor = light.color;
            }

            // Check if the intensity changed
            if (!Mathf.Approximately(lastIntensity, light.intensity))
            {
                OnIntensityChanged?.Invoke(light.intensity);
                lastIntensity = light.intensity;
            }

            // Check if the euler angles changed
            if (transform.localEulerAngles != lastEulerAngles)
            {
                OnEulerAnglesChanged?.Invoke(transform.localEulerAngles);
                lastEulerAngles = transform.localEulerAngles;
            }
        }
    }
}
