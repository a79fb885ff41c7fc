/*
 * Each frame, maps the camera's yaw to a float property on the assigned material and eases the
 * value toward that target. The value is 1 when facing straight ahead, falls to 0 by minAngle,
 * stays 0 up to holdAngle, then rises back to 1 by fadeOutAngle. Start must validate the material
 * and seed the value before Update runs.
 */
using UnityEngine;

namespace VelreLin.Shader.EyeFireEffect
{

    public class FireShaderController : MonoBehaviour
    {
        [SerializeField] private Material fireMaterial;
        public Transform mainCamera;

        [SerializeField] private float minAngle = 35f;
        [SerializeField] private float holdAngle = 60f;
        [SerializeField] private float fadeOutAngle = 75f;

        private float lerpSpeed = 45f;

        private string shaderProperty = "_FireAngleMaskStrenght";

        private float targetValue;
        private float currentValue;

        private void Start()
        {
            if (fireMaterial == null)
            {
                Debug.LogError("FireShaderController: Fire Material is not assigned!");
                enabled = false;
                return;
            }

            if (mainCamera == null)
            {
                mainCamera = Camera.main.transform;
            }

            // Seeding from the material's current value keeps the first frames from easing in from
            // zero.
            currentValue = fireMaterial.GetFloat(shaderProperty);
        }

        private void Update()
        {
            float angle = mainCamera.eulerAngles.y;
            // Maps yaw from 0..360 to -180..180, so 300 becomes -60 and its offset is 60.
            angle = angle > 180f ? angle - 360f : angle;
            float angleOffset = Mathf.Abs(angle);
            if (angleOffset <= minAngle)
            {
                // Computes one minus the fraction: with minAngle 35, an offset of 17.5 gives 0.5.
                targetValue = Mathf.InverseLerp(0f, minAngle, angleOffset) * -1 + 1;
            }
            else if (angleOffset > minAngle && angleOffset <= holdAngle)
            {
                targetValue = 0f;
            }
            else if (angleOffset > holdAngle && angleOffset <= fadeOutAngle)
            {
                targetValue = Mathf.InverseLerp(holdAngle, fadeOutAngle, angleOffset);
            }
            else
            {
                targetValue = 1f;
            }

            // Mathf.Lerp clamps its factor, so any frame longer than 1/45 s snaps straight to the
            // target.
            currentValue = Mathf.Lerp(currentValue, targetValue, Time.deltaTime * lerpSpeed);
            fireMaterial.SetFloat(shaderProperty, currentValue);

        }
    }
}
