/*
 * Sets the x of a Cinemachine transposer's follow offset to a width derived from the main camera.
 * It recomputes at Start and on every Update, so the offset follows aspect and size changes. Only
 * x is written; y and z keep the transposer's values.
 */
using UnityEngine;
using Cinemachine;

namespace Loyalty
{
    public class CameraMoverTest : MonoBehaviour
    {
        public CinemachineVirtualCamera virtualCamera;
        public float screenPercentage = 0.05f; // 5% of the screen width

        void Start()
        {
            SetCinemachineOffset();
        }

        void Update()
        {
            SetCinemachineOffset();
        }

        private void SetCinemachineOffset()
        {
            float offsetX = CalculateScreenOffset(screenPercentage);
            CinemachineTransposer transposer = virtualCamera.GetCinemachineComponent<CinemachineTransposer>();

            // Set the offset for the X axis
            if (transposer != null)
            {
                transposer.m_FollowOffset.x = offsetX;
            }
        }

        private float CalculateScreenOffset(float percentage)
        {
            float screenWidthInWorld;
            if (UnityEngine.Camera.main.orthographic)
            {
                // Reduces to orthographicSize × aspect × percentage, which is half the visible
                // width times percentage; e.g. size 5, aspect 16/9 and 0.05 give about 0.44.
                screenWidthInWorld = 2f * UnityEngine.Camera.main.orthographicSize * UnityEngine.Camera.main.aspect * percentage / 2f;
            }
            else
            {
                // Same width taken at the near clip plane distance; e.g. near 0.3, fov 60, aspect
                // 16/9 and 0.05 give 0.3×0.577×1.778×0.05 ≈ 0.015.
                screenWidthInWorld = 2f * UnityEngine.Camera.main.nearClipPlane * Mathf.Tan(UnityEngine.Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad) * UnityEngine.Camera.main.aspect * percentage / 2f;
            }

            return screenWidthInWorld;
        }
    }
}
