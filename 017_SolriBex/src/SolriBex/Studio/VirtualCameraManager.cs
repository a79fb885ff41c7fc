/*
 * Controls a URP renderer feature that captures frames for the UniCamEx virtual camera.
 * Initialization picks the feature and turns it on only when the plugin reports the camera
 * installed. Start and stop toggle the feature, and starting while not installed raises
 * OnVirtualCameraNotInstalled instead of enabling anything. Initialization must run before start
 * or stop, because until then no feature is selected.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UniCamEx;

namespace SolriBex.Studio
{
    public class VirtualCameraManager : MonoBehaviour
    {
        public Action OnVirtualCameraNotInstalled;
        public Action OnVirtualCameraInstalled;

        [SerializeField] private ScriptableRendererFeature captureFeature;
        [SerializeField] private ScriptableRendererFeature captureMacFeature;

        private ScriptableRendererFeature targetCaptureFeature;
        
        public void Initialization()
        {
            // Only the Mac capture feature is picked; captureFeature is not used anywhere in this
            // class.
            targetCaptureFeature = captureMacFeature;
            if (targetCaptureFeature)
            {
                // On load, the feature's state simply matches whether the virtual camera is
                // installed.
                targetCaptureFeature.SetActive(IsInstalled());
            }
        }

        public void StartVirtualCamera()
        {
            // When the camera is missing, listeners are told and the feature is left as it is.
            if (!IsInstalled())
            {
                OnVirtualCameraNotInstalled?.Invoke();
                return;
            }
            
            if (targetCaptureFeature != null)
            {
                targetCaptureFeature.SetActive(true);
            }
        }

        public void StopVirtualCamera()
        {
            if (targetCaptureFeature != null)
            {
                targetCaptureFeature.SetActive(false);
            }
        }

        public void InstallVirtualCamera()
        {
            // Does nothing if the camera is already installed, so repeat calls do not reinstall
            // it.
            if (IsInstalled())
            {
                return;
            }
            
            UniCamExPlugin.Install();
        }

        private bool IsInstalled()
        {
            return UniCamExPlugin.IsVirtualCameraInstalled(); 
        }
        
        #region Debug
        [ContextMenu(nameof(DebugStartFeature))]
        private void DebugStartFeature()
        {
            // Turns the feature on without checking that the camera is installed, unlike
            // StartVirtualCamera.
            if (targetCaptureFeature != null)
            {
                targetCaptureFeature.SetActive(true);
            }
        }

        [ContextMenu(nameof(DebugStopFeature))]
        private void DebugStopFeature()
        {
            StopVirtualCamera();
        }
        #endregion
    }
}
