/*
 * Sets up one spline: on Init it looks up the SplineContainer on its own GameObject, and when a
 * deformer prefab is assigned it spawns that prefab as a child at this transform's pose. It then
 * passes the container, the index and its serialized slide settings to the prefab's
 * SplineSkinnedMeshDeformer, which it exposes through SplineMeshDeformer.
 */
using UnityEngine;
using UnityEngine.Splines;

namespace VelreLin.Shader.SplineWaterEffect
{
    public class SplineController : MonoBehaviour
    {
        [SerializeField] private Transform meshDeformerPrefab;
        [SerializeField] private bool reverseSlide;
        [SerializeField] private float delayStart = -1;
        [SerializeField, Range(0, 1000f)] private float startOffset;
        
        private SplineContainer splineContainer;
        private SplineDeformation splineDeformation;
        public SplineSkinnedMeshDeformer SplineMeshDeformer {get; private set;}
        
        public void Init(Transform skRoot, int index)
        {
            splineContainer = GetComponent<SplineContainer>();
            splineDeformation = GetComponent<SplineDeformation>();

            if (meshDeformerPrefab != null)
            {
                InitSplineMeshDeformer(index);
            }
        }

        private void InitSplineMeshDeformer(int index)
        {
            var meshDeformerInstance = Instantiate(meshDeformerPrefab, transform.position, transform.rotation, transform);
            if (meshDeformerInstance.gameObject.TryGetComponent<SplineSkinnedMeshDeformer>(out var splineMeshDeformer))
            {
                SplineMeshDeformer = splineMeshDeformer;
                SplineMeshDeformer.Init(splineContainer, index, delayStart, reverseSlide, startOffset);
            }
            else
            {
                // If the prefab lacks the component, the instance stays as a child but
                // SplineMeshDeformer is not set, so callers must check it for null.
                Debug.LogError("SplineSkinnedMeshDeformer component is missing on the instantiated prefab.", this);
            }
        }
    }
}
