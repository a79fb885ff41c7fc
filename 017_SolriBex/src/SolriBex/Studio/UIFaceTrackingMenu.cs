/*
 * Connects the face-tracking panel's controls to the image-source layer and to outside listeners.
 * Initialize fills the camera dropdown with the device names and hooks every control. It must run
 * before the controls are used. Picking a camera builds a new webcam source and switches the
 * provider to it, then raises OnCameraChanged. The preview toggle swaps the eye icons, shows or
 * hides the preview menu and raises OnShowPreviewChanged. The three virtual-camera buttons only
 * swap the start and stop buttons and raise their events.
 */
using System;
using System.Linq;
using SolriBex.Utilities;
using Mediapipe.Unity;
using Mediapipe.Unity.Sample;
using TMPro;
using Tracking4All;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    /// <summary>
    /// Camera picker, preview toggle and virtual camera buttons; the camera picked becomes the
    /// tracking source, and the rest is left to listeners of its events.
    /// </summary>
    public class UIFaceTrackingMenu : MonoBehaviour
    {
        public Action<int> OnCameraChanged;
        public Action<bool> OnShowPreviewChanged;
        
        public Action OnActivateVirtualCamera;
        public Action OnDeactivateVirtualCamera;
        public Action OnReActivateVirtualCamera;
        
        [SerializeField] private TMP_Dropdown dropdownCamera;
        [SerializeField] private Toggle toggleShowPreview;

        [SerializeField] private Button btnStartVirtualCamera;
        [SerializeField] private Button btnStopVirtualCamera;
        [SerializeField] private Button btnRestartVirtualCamera;
        [SerializeField] private GameObject eye;
        [SerializeField] private GameObject eyeSlash;
        [SerializeField] private UIResponsiveMenu imagePreview;
        [SerializeField] private MPUCameraSettings cameraSettings;
        
        WebCamTexture _webCamTexture;
        
        
        public void Initialize()
        {
            imagePreview.Initialize();

            // setup toggle show preview
            if (toggleShowPreview.isOn)
                imagePreview.ShowMenu();
            else
                imagePreview.HideMenu();

            // setup dropdown camera
            dropdownCamera.onValueChanged.AddListener(index =>
            {
                // The source is switched before OnCameraChanged is raised, so listeners already
                // see the new camera as the active source.
                SelectWebCamSource(index);
                OnCameraChanged?.Invoke(index);
            });

            // setup toggle 
            toggleShowPreview.onValueChanged.AddListener(value =>
            {
                // When the toggle is on, the preview shows and eyeSlash is displayed. When it is
                // off, the preview hides and eye is displayed.
                if (value)
                {
                    eye.SetActive(false);
                    eyeSlash.SetActive(true);
                    imagePreview.ShowMenu();
                }
                else
                {
                    eye.SetActive(true);
                    eyeSlash.SetActive(false);
                    imagePreview.HideMenu();
                }
                
                OnShowPreviewChanged?.Invoke(value);
            });

            // setup start btn
            btnStartVirtualCamera.onClick.AddListener(() =>
            {
                // Start hides itself and shows stop. Stop does the reverse, so only one of the two
                // is visible at a time.
                SetButtonStartActivated(false);
                OnActivateVirtualCamera?.Invoke();
            });

            // setup stop btn
            btnStopVirtualCamera.onClick.AddListener(() =>
            {
                SetButtonStartActivated(true);
                OnDeactivateVirtualCamera?.Invoke();
            });

            // setup restart btn
            btnRestartVirtualCamera.onClick.AddListener(() =>
            {
                OnReActivateVirtualCamera?.Invoke();
            });

            // Initial state is stopped: start visible, stop hidden.
            btnStopVirtualCamera.gameObject.SetActive(false);
            btnStartVirtualCamera.gameObject.SetActive(true);
            RefreshWebCamera();
        }

        internal void SetFirstCam()
        {
            var firstCamIndex = WebCamSourceExt.GetfirstCam();
            
            //debug
            Debug.Log("setFirstCam: " + dropdownCamera.value.ToString() + " index: " + firstCamIndex.ToString());
            // Returns early if the dropdown already sits on the index from GetfirstCam. Otherwise
            // it moves to option 0 and raises OnCameraChanged with that value.
            if (dropdownCamera.value == firstCamIndex) return;

            dropdownCamera.value = 0;
            OnCameraChanged?.Invoke(dropdownCamera.value);
        }

        /// <summary>
        /// true shows start and hides stop; false shows stop and hides start.
        /// </summary>
        internal void SetButtonStartActivated(bool isActive)
        {
            btnStopVirtualCamera.gameObject.SetActive(!isActive);
            btnStartVirtualCamera.gameObject.SetActive(isActive);
        }

        private void RefreshWebCamera()
        {
            // Each option is one device name in the order Devices() returns them. The dropdown
            // index is passed straight to SelectSource, so the two orders must agree.
            var options = WebCamSourceExt.Devices().Select(camDevice =>
            {
                var optionData = new TMP_Dropdown.OptionData
                {
                    text = camDevice.name
                };
                
                return optionData;
            }).ToList();
            
            dropdownCamera.ClearOptions();
            dropdownCamera.AddOptions(options);
        }

        private void SelectWebCamSource(int index)
        {
            // A new WebCamSource is built on each selection. It uses the settings' width and a
            // single allowed resolution, the current cameraSettings.Resolution.
            var webCamSource = new WebCamSource(cameraSettings.width.Value,
                new ImageSource.ResolutionStruct[]
                {
                    cameraSettings.Resolution
                });
            webCamSource.SelectSource(index);
            ImageSourceProvider.Initialize(webCamSource);
            ImageSourceProvider.Switch(ImageSourceType.WebCam);
        }
    }
}
