using UnityEngine;
using Cinemachine;
using UnityEngine.Serialization;

namespace Loyalty
{
    /// <summary>
    /// Sets the object's world x each frame from the camera's view width; y and z are left as they
    /// are.
    /// </summary>
    public class AdjustPosition : MonoBehaviour
    {
        public Transform objectToMove; // The object to move
        public float screenPercentage = 0.05f; // The distance to which the target should move

        void Start()
        {
            SetTransformOffset();
        }

        void Update()
        {
            SetTransformOffset();
        }

        private void SetTransformOffset()
        {
            float offsetX = CalculateScreenOffset(screenPercentage);

            // Set the offset for the X axis
            if (objectToMove != null)
            {
                objectToMove.position = new Vector3(offsetX, objectToMove.position.y, objectToMove.position.z);
            }
        }

        private float CalculateScreenOffset(float percentage)
        {
            float screenWidthInWorld;
            if (UnityEngine.Camera.main.orthographic)
            {
                // The factor of 2 and the divide by 2 cancel, so this equals size * aspect *
                // percentage. With size 5, aspect 16/9 and 0.05 it gives about 0.44.
                screenWidthInWorld = 2f * UnityEngine.Camera.main.orthographicSize * UnityEngine.Camera.main.aspect * percentage / 2f;
            }
            else
            {
                // Measured at the object's depth in front of the camera, as the orthographic view
                // is; for example depth 10, fov 60, aspect 16/9 and 0.05 give about 0.51. Without
                // an object, the near clip plane stands in for its depth.
                float depth = objectToMove != null ? Vector3.Dot(objectToMove.position - UnityEngine.Camera.main.transform.position, UnityEngine.Camera.main.transform.forward) : UnityEngine.Camera.main.nearClipPlane;
                screenWidthInWorld = 2f * depth * Mathf.Tan(UnityEngine.Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad) * UnityEngine.Camera.main.aspect * percentage / 2f;
            }

            return screenWidthInWorld;
        }
    }
}
