/*
 * Keeps a working AmbienceData and mirrors its main-light values onto a scene Light. Init must run
 * first: it picks the light, attaches a DetectLightEdit that reports edits through the
 * OnLight*Changed actions, and records the light's starting color, intensity and local angles.
 * NewDefault or SetData then supply the data that the single-value setters edit. Each setter
 * writes both the data and the light, and any angle write adds the stored offset to Y and sets Z
 * to 0.
 */
using SolriBex.DataManagement.Data;
using SolriBex.Viewer.Tool;
using System;
using Unity.VisualScripting;
using UnityEngine;

namespace SolriBex.Viewer.Manager
{
    public class AmbienceManager : MonoBehaviour
    {
        #region ACTIONS
        public Action<AmbienceLightData> OnSetLightData;
        public Action<UnityEngine.Rendering.VolumeProfile> OnSetVolumeProfile;
        public Action<Color> OnLightColorChanged;
        public Action<Vector3> OnLightEulerAnglesChanged;
        public Action<float> OnLightIntensityChanged;
        #endregion

        private Color initialColor;
        private float initialIntensity;
        private Vector3 initialEulerAngles;
        private float offSet;
        private AmbienceData ambienceData;
        private Light mainLight;

        /// <summary>
        /// When no light is passed, the first Light under this object is used, inactive ones
        /// included. The offset is added to the Y angle whenever angles are applied to the light.
        /// </summary>
        public void Init(Light light = null, float offset = 0)
        {
            mainLight = (light == null) ? gameObject.GetComponentInChildren<Light>(true) : light;

            this.offSet = offset;

            if (mainLight)
            {
                // Each Init call adds another DetectLightEdit to the light, even if one is already
                // there.
                var detectLightEdit = mainLight.AddComponent<DetectLightEdit>();
                // Delegates are immutable, so this copies the current invocation list. Handlers
                // added to OnLightColorChanged and the other actions after Init never reach
                // DetectLightEdit, so subscribe before calling Init.
                detectLightEdit.OnColorChanged = OnLightColorChanged;
                detectLightEdit.OnEulerAnglesChanged = OnLightEulerAnglesChanged; ;
                detectLightEdit.OnIntensityChanged = OnLightIntensityChanged;
            }

            if (mainLight)
            {
                // These raw values include any rotation the light already has. The offset is not
                // involved here, and ResetLightToInitial restores them exactly.
                initialColor = mainLight.color;
                initialIntensity = mainLight.intensity;
                initialEulerAngles = mainLight.transform.localEulerAngles;
            }
        }

        /// <summary>
        /// This replaces the working data with a fresh AmbienceData but leaves the Light untouched.
        /// Only OnSetLightData listeners receive the default values and decide whether to apply
        /// them.
        /// </summary>
        public void NewDefault()
        {
            ambienceData = new AmbienceData();
            OnSetLightData?.Invoke(ambienceData.MainLight);
        }

        /// <summary>
        /// Replaces the working data and applies its light values, so later single-value
        /// setters edit the loaded data.
        /// </summary>
        public void SetData(AmbienceData data)
        {
            ambienceData = data;
            SetLightData(data.MainLight);
        }

        /// <summary>
        /// Only the Light is restored. ambienceData keeps its values, so a later angle setter
        /// reapplies the data's angles instead of the initial ones.
        /// </summary>
        public void ResetLightToInitial()
        {
            mainLight.color = initialColor;
            mainLight.intensity = initialIntensity;
            mainLight.transform.localEulerAngles = initialEulerAngles;
        }


        public void SetLightData(AmbienceLightData data)
        {
            mainLight.color = data.Color;
            mainLight.intensity = data.Intensity;
            // Z is always forced to 0. For example, with EulerAngleY 30 and an offset of 90, the
            // light's local Y becomes 120.
            mainLight.transform.localEulerAngles = new Vector3(data.EulerAngleX, data.EulerAngleY + offSet, 0);
        }

        public void SetLightIntensity(float value)
        {
            ambienceData.MainLight.Intensity = value;
            mainLight.intensity = value;
        }

        public void SetLightColor(Color value)
        {
            ambienceData.MainLight.Color = value;
            mainLight.color = value;

        }

        /// <summary>
        /// The light's angles are rebuilt from the data, so a Y rotation made directly on the light
        /// since the last write is replaced by the stored EulerAngleY plus the offset.
        /// </summary>
        public void SetLightEulerAngleX(float value)
        {
            ambienceData.MainLight.EulerAngleX = value;
            RefreshLightEulerAngles();

        }

        public void SetLightEulerAngleY(float value)
        {
            ambienceData.MainLight.EulerAngleY = value;
            RefreshLightEulerAngles();
        }

        public void SelectMainLightInScene()
        {
            Debug.Log("Editor Feature only.");
        }

        /// <summary>
        /// This sets local angles and adds the offset to Y, like SetLightData.
        /// </summary>
        private void RefreshLightEulerAngles()
        {
            mainLight.transform.localEulerAngles = new Vector3(ambienceData.MainLight.EulerAngleX, ambienceData.MainLight.EulerAngleY + offSet, 0);
        }
    }
}
