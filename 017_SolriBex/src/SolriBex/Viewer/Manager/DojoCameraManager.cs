/*
 * Forwards showcase data and focus-camera toggles to a CameraShowcaseManager, finding one in the
 * scene on first use and caching it.
 */
using SolriBex.DataManagement.Data;
using UnityEngine;

namespace SolriBex.Viewer.Manager
{
    public class DojoCameraManager : MonoBehaviour
    {
        CameraShowcaseManager _currCam;


        bool _isCurrentlyActive;

        CameraShowcaseManager GetCurrentCam()
        {
            // Unity's bool conversion is also false for a destroyed object, so a destroyed camera
            // triggers a fresh scene search.
            if (_currCam) { return _currCam; }

            Debug.LogWarning($"DojoCameraManager.GetCurrentCam(): CameraShowcaseManager not assigned. Will search for existing.");
            _currCam = FindAnyObjectByType<CameraShowcaseManager>();

            return _currCam != null ? _currCam : LogErrorNullReturn();

            CameraShowcaseManager LogErrorNullReturn()
            {
                Debug.Log($"<color=red>DojoCameraManager.GetCurrentCam():</color> CameraShowcaseManager no found.");
                return null;
            }
        }

        public void SetShowcaseData(DojoCameraData data)
        {
            CameraShowcaseManager currCam = GetCurrentCam();
            if (currCam)
            {

                currCam.SetShowcaseData(data);
            }
        }

        public void HandleFocusCamToggle(bool value)
        {
            // The flag starts false and is updated before the camera lookup, so a repeated value
            // is ignored even if no camera was found the first time.
            if (_isCurrentlyActive == value) { return; }
            _isCurrentlyActive = value;
            CameraShowcaseManager currCam = GetCurrentCam();
            if (currCam)
            {
                currCam.SetTargetedCamAsFocusCam(value);
            }

        }
    }
}
