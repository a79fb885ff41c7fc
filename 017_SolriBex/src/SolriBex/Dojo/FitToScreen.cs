/*
 * Each frame, stretches this object to cover the main camera's view at a set distance and places
 * it that far along the camera's forward direction. The X and Y multipliers let it overfill or
 * underfill the view.
 */
using UnityEngine;

namespace SolriBex.Dojo
{
    public class FitToScreen : MonoBehaviour
    {
        public float distanceFromCamera = 10f;
        public float scaleXMultiplier = 1f;
        public float scaleYMultiplier = 1f;

        private Camera mainCamera;

        void Awake()
        {
            // Camera.main is read once; if no camera is tagged MainCamera at Awake, Update leaves
            // the object untouched.
            mainCamera = Camera.main;
        }

        void Update()
        {
            if (mainCamera != null)
            {
                // View height at distance d is 2·tan(fov/2)·d, with fieldOfView as the vertical
                // angle. For 60° and d = 10 that gives about 11.55, and on a 16:9 screen the width
                // is about 20.53.
                float frustumHeight = 2.0f * Mathf.Tan(mainCamera.fieldOfView * 0.5f * Mathf.Deg2Rad) * distanceFromCamera;
                float frustumWidth = frustumHeight * ((float)Screen.width / Screen.height);

                // Apply scaling to object
                float finalScaleX = frustumWidth * scaleXMultiplier;
                float finalScaleY = frustumHeight * scaleYMultiplier;
                transform.localScale = new Vector3(finalScaleX, finalScaleY, 1f);

                // Position it in front of camera
                transform.position = mainCamera.transform.position + mainCamera.transform.forward * distanceFromCamera;
            }
        }
    }
}
