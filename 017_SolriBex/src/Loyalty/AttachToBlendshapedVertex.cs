using UnityEngine;

namespace Loyalty
{
    /// <summary>
    /// Moves targetObject onto one vertex of a skinned mesh every frame.
    /// </summary>
    public class AttachToBlendshapedVertex : MonoBehaviour
    {
        public SkinnedMeshRenderer skinnedMeshRenderer; // Assign in Inspector
        public int vertexIndex;                        // Assign in Inspector or compute at runtime
        public Transform targetObject;                 // Object to attach

        private Mesh bakedMesh;
        private Mesh originalMesh;
        private Vector3[] blendshapeDeltas;            // Temporary arrays for delta vertices

        void Start()
        {
            if (skinnedMeshRenderer == null)
            {
                Debug.LogError("SkinnedMeshRenderer not assigned!");
                return;
            }

            // Store the original mesh and create a duplicate for baking
            originalMesh = skinnedMeshRenderer.sharedMesh;
            // The mesh is created once and reused by every BakeMesh call, so there is no per-frame
            // allocation here.
            bakedMesh = new Mesh();

            // The error returns early but the component stays enabled, so LateUpdate will still
            // index out of range.
            if (vertexIndex < 0 || vertexIndex >= originalMesh.vertexCount)
            {
                Debug.LogError("Vertex index out of range!");
                return;
            }
        }

        void LateUpdate()
        {
            // bakedMesh stays null when Start returned early for a missing renderer; this check
            // covers that case.
            if (skinnedMeshRenderer == null || targetObject == null) return;

            // Step 1: Bake the mesh with current blendshapes and animation applied
            skinnedMeshRenderer.BakeMesh(bakedMesh);

            // Step 2: Retrieve the baked vertex position
            Vector3 bakedVertex = bakedMesh.vertices[vertexIndex];

            // Step 4: Transform to world space and update target position
            Vector3 worldVertex = skinnedMeshRenderer.transform.TransformPoint(bakedVertex);
            targetObject.position = worldVertex;
        }

        /// <summary>
        /// Weights are read on a 0 to 100 scale and turned into 0 to 1; for example weight 50
        /// applies half the delta.
        /// </summary>
        private Vector3 CalculateBlendshapeDelta()
        {
            Vector3 totalDelta = Vector3.zero;

            for (int i = 0; i < skinnedMeshRenderer.sharedMesh.blendShapeCount; i++)
            {
                float weight = skinnedMeshRenderer.GetBlendShapeWeight(i);
                if (weight > 0)
                {
                    // Dynamically approximate the blendshape effect
                    Vector3 blendshapeDelta = GetBlendshapeVertexDelta(i, vertexIndex);
                    totalDelta += blendshapeDelta * (weight / 100f);
                }
            }

            return totalDelta;
        }

        /// <summary>
        /// Allocates three full vertex arrays on each call, and reads frame 0 only.
        /// </summary>
        Vector3 GetBlendshapeVertexDelta(int blendshapeIndex, int vertexIndex)
        {
            // Approximate the blendshape vertex delta per frame
            var deltaVertices = new Vector3[originalMesh.vertexCount];
            var deltaNormals = new Vector3[originalMesh.vertexCount];
            var deltaTangents = new Vector3[originalMesh.vertexCount];

            originalMesh.GetBlendShapeFrameVertices(blendshapeIndex, 0, deltaVertices, deltaNormals, deltaTangents);

            // Return the vertex delta for the given blendshape
            return deltaVertices[vertexIndex];
        }
    }
}
