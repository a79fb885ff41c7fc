/*
 * Drives a group of spline-deformed meshes from one shared slide offset and length. On start it
 * collects the controllers, using every SplineController in the children when the serialized list
 * is null or empty, then initializes each one and seeds its deformer. Each physics step it can
 * advance the offset automatically, then passes on only the values that changed since the last
 * push.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VelreLin.Shader.SplineWaterEffect
{
    public class WaterEffectController : MonoBehaviour
    {
        [SerializeField] private Transform skeletonRoot;

        [Range(0f, 1000f)] public float slideOffset;
        
        [Range(10f, 1000f)] public float length = 200f;

        [SerializeField] private bool autoSlide;
        [SerializeField] private float slideSpeed = 10f;

        [SerializeField] private List<SplineController> SplineControllers;

        /// <summary>
        /// Stays false until Init finishes, so FixedUpdate does nothing before the controllers are
        /// set up.
        /// </summary>
        private bool doUpdate;
        /// <summary>
        /// Counted once in Init, so controllers added to the list later are never updated.
        /// </summary>
        private int splineCount;
        /// <summary>
        /// These hold the last values pushed to the deformers and are compared against the public
        /// fields each step.
        /// </summary>
        private float previousSlideOffset = -1f;
        private float previousLength = -1f;
        
        void Start()
        {
            Init();
        }

        private void Init()
        {
            if (SplineControllers == null || SplineControllers.Count == 0)
            {
                SplineControllers = new List<SplineController>();
                
                //  Auto find
                GetComponentsInChildren<SplineController>(SplineControllers);
            }
            
            //  Initialize skeletonRoot of all SplineSkinnedMeshDeformer
            splineCount = SplineControllers.Count;
            for (int i = 0; i < splineCount; i++)
            {
                // Each controller receives the shared skeleton root and its index in the list.
                SplineControllers[i].Init(skeletonRoot, i);

                //  Update initial values
                var splineSkinnedMeshDeformer = SplineControllers[i].SplineMeshDeformer;
                // A controller may have no deformer; such entries are skipped here and in both
                // update loops.
                if (splineSkinnedMeshDeformer != null)
                {
                    splineSkinnedMeshDeformer.Length = length;
                    splineSkinnedMeshDeformer.SlideOffset = slideOffset;
                }
            }
            
            //  Cache
            previousSlideOffset = slideOffset;
            // Caching here makes the first FixedUpdate see no change, so the deformers are not
            // written twice.
            previousLength = length;
            
            doUpdate = true;
        }

        void FixedUpdate()
        {
            if (doUpdate)
            {
                UpdateMain();
            }
        }
        
        /// <summary>
        /// With auto slide, an offset of 999.9 plus 10 × 0.02 gives 1000.1, and the modulo wraps it
        /// to 0.1, back inside the slider's range.
        /// </summary>
        private void UpdateMain()
        {
            // 使用自动滑动
            if (autoSlide)
            {
                // 可以扩大的上限
                slideOffset = (slideOffset + slideSpeed * Time.deltaTime) % 1000f;
            }
            
            // Approximately ignores tiny float noise, so deformers are rewritten only on a real
            // change.
            bool doUpdateSlideOffset = !Mathf.Approximately(previousSlideOffset, slideOffset);
            bool doUpdateLength = !Mathf.Approximately(previousLength, length);

            // 更新判断
            if (!doUpdateSlideOffset && !doUpdateLength)
            {
                return;
            }

            // 按需更新
            if (doUpdateSlideOffset)
            {
                previousSlideOffset = slideOffset;
                UpdateSlideOffset(slideOffset);
            }

            // Offset and length are checked separately, so both can be pushed in the same step.
            if (doUpdateLength)
            {
                previousLength = length;
                UpdateLength(length);
            }
        }

        /// <summary>
        /// 更新所有网格的偏移
        /// </summary>
        private void UpdateSlideOffset(float newSlideOffset)
        {
            for (int i = 0; i < splineCount; i++)
            {
                var splineSkinnedMeshDeformer = SplineControllers[i].SplineMeshDeformer;
                if (splineSkinnedMeshDeformer != null)
                {
                    splineSkinnedMeshDeformer.SlideOffset = newSlideOffset;
                }
            }
        }
        
        /// <summary>
        /// 更新所有网格的长度
        /// </summary>
        private void UpdateLength(float newLength)
        {
            for (int i = 0; i < splineCount; i++)
            {
                var splineSkinnedMeshDeformer = SplineControllers[i].SplineMeshDeformer;
                if (splineSkinnedMeshDeformer != null)
                {
                    splineSkinnedMeshDeformer.Length = newLength;
                }
            }
        }
    }
}
