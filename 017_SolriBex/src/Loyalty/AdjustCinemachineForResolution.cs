/*
 * Keeps a Cinemachine target at a chosen point on screen by rewriting the transposer's follow
 * offset. Start caches the transposer and the starting offset, then AdjustOffset runs once there
 * and again every Update, so x and y follow resolution changes while z keeps its starting value.
 * Nothing happens unless the transposer and the target were both found at Start.
 */
using Cinemachine;

namespace Loyalty
{
    using UnityEngine;

    public class AdjustCinemachineForResolution : MonoBehaviour
    {
        public CinemachineVirtualCamera virtualCamera;
        private CinemachineTransposer transposer;
        public Transform target;
        private Vector3 originalOffset;
        /// <summary>
        /// Fractions of screen width (x) and height (y) used by AdjustOffset; z is not read.
        /// </summary>
        public Vector3 screenOffset = new Vector3(0.3f, 0.5f, 0);

        void Start()
        {
            if (virtualCamera != null)
            {
                transposer = virtualCamera.GetCinemachineComponent<CinemachineTransposer>();
                if (transposer != null && target != null)
                {
                    // Only z of this value is used later, because x and y are overwritten on every
                    // call.
                    originalOffset = transposer.m_FollowOffset;
                    AdjustOffset();
                }
            }
        }
        
        void Update()
        {
            AdjustOffset();
        }
        
        private void AdjustOffset()
        {
            if (transposer != null && target != null)
            {
                // Calculate the screen position for the object
                Vector3 screenPosition = new Vector3(Screen.width * screenOffset.x, Screen.height * screenOffset.y, UnityEngine.Camera.main.WorldToScreenPoint(target.position).z);

                // Convert the screen position to a world position
                Vector3 worldPosition = UnityEngine.Camera.main.ScreenToWorldPoint(screenPosition);

                // Calculate the new follow offset based on the world position
                transposer.m_FollowOffset = new Vector3(worldPosition.x - target.position.x, worldPosition.y - target.position.y, originalOffset.z);
            }
        }
    }
}
