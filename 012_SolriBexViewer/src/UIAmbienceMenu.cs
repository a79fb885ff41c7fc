/*
 * Runs the ambience editor panel. It shows and edits the background name and visibility, the main
 * light's color, angles and intensity, the camera background color and the post-processing volume,
 * and reports each edit through public delegates. Init binds the widgets to those delegates, so it
 * must run after they are assigned. SetData loads an AmbienceData into the widgets,
 * AddVolumeProfile fills the profile dropdown, and Clear returns the panel to its empty state.
 * GetData reads the widgets back into a new AmbienceData, so it includes any edits made since
 * SetData.
 */
using System;
using SolriBex.DataManagement.Data;
using VelreLin.Tool.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace SolriBex.Viewer
{
    public class UIAmbienceMenu : MonoBehaviour
    {
        /// <summary>
        /// Each delegate must be assigned before its control or button is used, because the code
        /// calls them directly.
        /// </summary>
        public Action OnSavePreset;
        public Action OnSelectLight;
        public Action<float> OnSetLightEulerAngleX;
        public Action<float> OnSetLightEulerAngleY;
        public Action<float> OnSetLightIntensity;
        public Action<Color> OnSetLightColor;
        public Action OnSelectCamera;
        public Action<string> OnSelectVolumeProfile;
        public Action<bool> OnSetVolumeState;
        public Action<Color> OnSetCameraBgColor;
        public Action OnSelectBackground;
        public Action<bool> OnBackgroundVisibility;

        [Header("=== Background ===")]
        [SerializeField]
        private GameObject[] goBackgroundAvailable;
        [SerializeField]
        private GameObject[] goBackgroundUnavailable;
        [SerializeField]
        private TextMeshProUGUI uiBackgroundName;
        [SerializeField]
        private UISettingItemToggle uiBackgroundVisibility;

        [Header("=== Light ===")]
        [SerializeField]
        private UISettingItemColor uiLightColor;
        [SerializeField]
        private UISettingItemValueInput uiLightEulerAngleX;
        [SerializeField]
        private UISettingItemValueInput uiLightEulerAngleY;
        [SerializeField]
        private UISettingItemValueInput uiLightIntensity;
        
        [Header("=== Camera ===")]
        [SerializeField]
        private UISettingItemColor uiCameraBackgroundColor;
        [SerializeField]
        private UISettingItemToggle uiCameraVolumeState;
        [SerializeField]
        private TextMeshProUGUI txtVolumeProfileCount;
        [SerializeField]
        private UISettingDropdown uiCameraVolumeName;
        [SerializeField]
        private GameObject goBtnSelectVolumeProfile;

        public void Init()
        {
            // The edit delegates are passed by value here, so assigning them after Init has no
            // effect on these widgets.
            uiLightEulerAngleX.Init(0f, -90, 90, OnSetLightEulerAngleX);
            uiLightEulerAngleX.Enabled(true);
            uiLightEulerAngleY.Init(0f, -90, 90, OnSetLightEulerAngleY);
            uiLightEulerAngleY.Enabled(true);
            uiLightIntensity.Init(0f, 0f, 1, OnSetLightIntensity);
            uiLightIntensity.Enabled(true);
            uiLightColor.Init();
            // Copies the delegate's current value, the same way as the Init arguments above.
            uiLightColor.OnEdit = OnSetLightColor;
            uiCameraVolumeState.Init(true, OnSetVolumeState);
            uiCameraBackgroundColor.Init();
            uiCameraBackgroundColor.OnEdit = OnSetCameraBgColor;
            uiCameraBackgroundColor.SelectItem(2);
            uiCameraBackgroundColor.Enabled(true);
            uiCameraVolumeName.Init();
            uiCameraVolumeName.Enabled(true);
            uiBackgroundVisibility.Init(true, OnBackgroundVisibility);
        }

        public void SetData(string bgName, AmbienceData data, VolumeProfile volumeProfileOverride)
        {
            // Shows the background-available objects and hides the unavailable ones; Clear
            // reverses this.
            BackgroundAvailable(true);
            uiBackgroundName.text = "'" + bgName + "'";
            SetLightData(data.MainLight);
            // UnityEngine.Object's bool conversion treats a null or destroyed profile as false,
            // which shows "none".
            uiCameraVolumeName.SetValue(volumeProfileOverride ? volumeProfileOverride.name : "none", false);
        }

        public void SetLightData(AmbienceLightData data)
        {
            uiLightColor.SetValue(data.Color);
            uiLightEulerAngleX.SetValue(data.EulerAngleX);
            uiLightEulerAngleY.SetValue(data.EulerAngleY);
            uiLightIntensity.SetValue(data.Intensity);
        }

        public void AddVolumeProfile(VolumeProfile profile)
        {
            // A null profile adds no item, but the count text and the select button still update;
            // for example, two profiles followed by null still show "x2".
            if (profile != null)
            {
                uiCameraVolumeName.AddNewItem(profile.name);
            }
            // The count is the number of entries in the dropdown, not the number of calls made
            // here.
            txtVolumeProfileCount.text = ("x" + uiCameraVolumeName.GetValues().Length);
            goBtnSelectVolumeProfile.SetActive(true);
        }

        public void SetLightColor(Color color)
        {
            uiLightColor.SetValue(color);
        }

        public void SetLightEulerAngles(Vector3 value)
        {
            uiLightEulerAngleX.SetValue(value.x);
            // Only x and y are shown; the z angle is ignored.
            uiLightEulerAngleY.SetValue(value.y);
        }
        
        public void SetLightIntensity(float value)
        {
            uiLightIntensity.SetValue(value);
        }

        public void SetCameraBackgroundColor(Color color)
        {
            uiCameraBackgroundColor.SetValue(color);
        }

        public void Clear()
        {
            // Hides the select-profile button until AddVolumeProfile runs again, and resets the
            // count to "x0" to match the emptied dropdown.
            BackgroundAvailable(false);
            uiCameraVolumeName.ClearOptions();
            txtVolumeProfileCount.text = "x0";
            goBtnSelectVolumeProfile.SetActive(false);
        }

        public AmbienceData GetData()
        {
            // Each call builds the result fresh from the widgets, so it returns the current edits
            // rather than the data last passed to SetData; it carries no background information.
            return new AmbienceData
            {
                VolumeProfileName = uiCameraVolumeName.GetValue(),
                MainLight = new AmbienceLightData
                {
                    Intensity = uiLightIntensity.GetValue(),
                    Color = uiLightColor.GetValue(),
                    EulerAngleX = uiLightEulerAngleX.GetValue(),
                    EulerAngleY = uiLightEulerAngleY.GetValue()
                }
            };
        }

        private void BackgroundAvailable(bool state)
        {
            // The two arrays are set to opposite states, so the available and unavailable groups
            // are never shown together.
            foreach (var go in goBackgroundAvailable)
            {
                go.SetActive(state);
            }
            foreach (var go in goBackgroundUnavailable)
            {
                go.SetActive(!state);
            }
        }
        
        public void BtnSavePreset()
        {
            OnSavePreset();
        }

        public void BtnSelectLight()
        {
            OnSelectLight();
        }

        public void BtnSelectCamera()
        {
            OnSelectCamera();
        }

        public void BtnSelectVolumeProfile()
        {
            // Sends the profile name currently shown in the dropdown, not a profile object.
            OnSelectVolumeProfile(uiCameraVolumeName.GetValue());
        }

        public void BtnSelectBackground()
        {
            OnSelectBackground();
        }
    }
}
