/*
 * Places a chain of bones along a spline so that a skinned mesh slides around it. Init gathers the
 * root bone and its descendants, caches the spline length, positions the bones once and spawns
 * droplets on the inner bones. Start then enlarges the renderer bounds and, for a non-negative
 * delay, runs a coroutine that drifts the offset while SlideOffset changes are absorbed. Once the
 * wait ends, Update repositions every bone each frame from slideOffset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Splines;

namespace VelreLin.Shader.SplineWaterEffect
{
    /// <summary>
    /// Animates skinned mesh bones along a spline.
    /// </summary>
    public class SplineSkinnedMeshDeformer : MonoBehaviour
    {
        [SerializeField] private Transform rootBone;
        [SerializeField] private Transform dropletsPrefab;
        [SerializeField, Range(0, 1000f)] private float slideOffset;
        [SerializeField, Range(0.1f, 1f)] private float widthScale = 0.5f;
        [SerializeField, Range(0.1f, 3f)] private float heightScale = 1f;
        [SerializeField, Range(0.1f, 0.5f)] private float lengthScale = 0.3f;
        
        private float delayStart = -1;
        private bool reverseSlide;
        
        private const float OFFSET_MAX = 1000f;

        private SplineContainer splineContainer;
        private float splineLength;
        private List<Transform> bones = new List<Transform>();
        private bool initialized;
        private bool waitForDelay = true;
        private float offset;
        private float lastSlideValue;
        
        private SkinnedMeshRenderer smr;

        public float SlideOffset
        {
            set
            {
                // While waiting, the offset absorbs each change in the pushed value, so the
                // effective slide stays put: with offset 0 and last value 0, pushing 5 gives
                // offset -5 and a slide of 0.
                if(waitForDelay) offset -= value - lastSlideValue;
                lastSlideValue = value;
                // Reverse mode mirrors the slide within the 1000-unit range: value 200 with offset
                // 0 gives 800.
                slideOffset = reverseSlide ? OFFSET_MAX - (value + offset) : value + offset;
            }
        }
        public float Length
        {
            set
            {
                // A value of 150 gives a bone spacing of 0.3 units of distance along the spline.
                lengthScale = value * 0.002f;
            }
        }

        private IEnumerator InitWithDelay(float delay)
        {
            float elapsedTime = 0;
            while (elapsedTime < delay)
            {
                elapsedTime += Time.deltaTime;
                // During the delay the offset drifts one unit per second, and backwards in reverse
                // mode.
                offset += Time.deltaTime * (reverseSlide ? -1 : 1);
                yield return null;
            }
            waitForDelay = false;
        }

        void Start()
        {
            smr = GetComponentInChildren<SkinnedMeshRenderer>();
            if (smr != null)
            {
                var bounds = smr.localBounds;
                // Expand adds its argument to the full size, which is one unit on each side here.
                bounds.Expand(2f);
                smr.localBounds = bounds;
            }

            waitForDelay = true;
            if (delayStart < 0)
            {
                waitForDelay = false;
                return;
            }
            StartCoroutine(InitWithDelay(delayStart));
        }
        
        public void Init(SplineContainer spline, int index = 0, float delay = -1, bool reverse = false, float startOffset = 0)
        {
            delayStart = delay;
            // Only a real delay absorbs slide changes; a value pushed before Start is kept.
            waitForDelay = delay >= 0;
            reverseSlide = reverse;
            splineContainer = spline;
            // The length is measured once here, and UpdateBones keeps using it even if the knots
            // move later.
            splineLength = splineContainer.Spline.GetLength();
            offset = startOffset;
            
            bones.Clear();

            if (rootBone == null)
            {
                Debug.LogError("Root bone is not assigned!");
                return;
            }

            // GetComponentsInChildren includes rootBone itself, so bones[0] is the root, the bone
            // that UpdateBones scales.
            rootBone.GetComponentsInChildren<Transform>(bones);

            initialized = true;
            UpdateBones();
            
            // Droplets go on every bone except the first and last, and are parented to them so
            // they follow.
            for (int i = 1; i < bones.Count-1; i++)
            {
                if (dropletsPrefab != null)
                {
                    var dropletsInstance = Instantiate(dropletsPrefab, bones[i].position, bones[i].rotation);
                    dropletsInstance.SetParent(bones[i]);
                }
            }
        }

        private void Update()
        {
            if (waitForDelay || !initialized || bones.Count == 0 || splineContainer == null)
                return;

            UpdateBones();
        }

        private void UpdateBones()
        {
            // Wraps values into the 0 to 1000 range, including negative values.
            slideOffset = Mathf.Repeat(slideOffset, OFFSET_MAX);
            bones[0].localScale = new Vector3(widthScale, heightScale, 1f);
            // Example: slide 250 on a 50-unit spline starts the chain at 12.5, and bone 3 with
            // spacing 0.3 lands at 13.4, so t = 0.268. Distances past the end wrap to the start.
            float offset = (Mathf.Abs(slideOffset) / OFFSET_MAX) * splineLength;
            for (int i = 0; i < bones.Count; i++)
            {
                float distance = (offset + (i * lengthScale)) % splineLength;
                float t = distance / splineLength;

                Vector3 positionWS = splineContainer.transform.TransformPoint(SplineUtility.EvaluatePosition(splineContainer.Spline, t));
                
                // This is the horizontal direction from the world Y axis out to the bone. The look
                // direction is this vector crossed with up, turned a further 90 degrees about Y.
                Vector3 flatTangent = (positionWS - new Vector3(0, positionWS.y, 0)).normalized;
                Vector3 upVector = Vector3.up;
                Quaternion rotation = Quaternion.LookRotation(Vector3.Cross(flatTangent, upVector).normalized, upVector) *
                                      Quaternion.Euler(0, 90, 0);

                bones[i].SetPositionAndRotation(positionWS, rotation);

                Debug.DrawRay(positionWS, bones[i].forward * 0.5f, Color.blue);
                Debug.DrawRay(positionWS, bones[i].right * 0.5f, Color.red);
                Debug.DrawRay(positionWS, bones[i].up * 0.5f, Color.green);
            }
        }

        private void LateUpdate()
        {
            if (!smr) return;
            
            var bounds = smr.localBounds;
            bounds.Expand(16f);
            smr.localBounds = bounds;
        }
    }
}
