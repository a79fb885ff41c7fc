/*
 * Bends a static mesh along a spline on the GPU and copies the result back into the mesh. Init
 * caches the mesh vertices and their Z extent, samples the spline into a buffer and creates the
 * vertex input and output compute buffers. Every frameSkip-th fixed step, UpdateMesh resamples the
 * spline, sets the kernel parameters, dispatches the kernel and requests an asynchronous readback
 * into backBuffer. The readback callback only raises hasNewMeshData, and a later FixedUpdate
 * copies the data into the mesh. OnDestroy releases the three buffers.
 */
using System;
using UnityEngine;
using UnityEngine.Splines;
using UnityEngine.Rendering;

namespace VelreLin.Shader.SplineWaterEffect
{
    /// <summary>
    /// Deforms a mesh along a spline using a compute shader.
    /// </summary>
    [Obsolete]
    [RequireComponent(typeof(MeshFilter))]
    public class SplineMeshDeformer : MonoBehaviour
    {
        [SerializeField, Range(1, 1000)] private int precisionValue = 100;
        [Header("Scaling value - width(X) - height(Y) - Length(Z)")]
        [SerializeField, Range(0.1f, 3f)] private float widthScale = 1f;
        [SerializeField, Range(0.1f, 3f)] private float heightScale = 1f;
        [SerializeField, Range(0.1f, 1f)] private float lengthScale = 1f;
        [SerializeField] private ComputeShader deformShader;
        [SerializeField] private MeshFilter meshFilter;
        [SerializeField] private Material objectMaterial;

        [SerializeField, Range(0, 1000)] private float slideOffset;

        private ComputeBuffer inputBuffer;
        private ComputeBuffer outputBuffer;
        private ComputeBuffer splineBuffer;
        private Vector3[] originalVertices;
        /// <summary>
        /// The readback callback fills this array, and FixedUpdate copies it into the mesh; its
        /// size is fixed once from the original vertex count.
        /// </summary>
        private Vector3[] backBuffer;

        private bool hasNewMeshData;
        private bool meshUpdatedLastFrame;

        private SplineContainer splineContainer { get; set; }

        private float meshMinZ;
        private float meshMaxZ;
        private int splineSamples = 100;
        private int frameSkip = 2;
        private float offset;
        private Vector4[] cachedSplineData;

        public float SlideOffset
        {
            set
            {
                // The per-index offset from Init is kept, so a value of 5 on index 2 gives a slide
                // of 25.
                slideOffset = value + offset;
            }
        }
        public float Length
        {
            set
            {
                // The incoming value is scaled by 0.001, so 500 becomes a length scale of 0.5.
                lengthScale = value * 0.001f;
            }
        }

        private bool _hasBeenInitialized;

        public void Init(SplineContainer spline, int index = 0)
        {
            splineContainer = spline;
            InitMesh();
            _hasBeenInitialized = true;
            // Each index shifts the slide by 10 units, so index 3 starts 30 units further along.
            offset = index * 10;
            slideOffset = slideOffset + offset;
        }

        private void InitMesh()
        {
            Mesh mesh = meshFilter.mesh;
            originalVertices = mesh.vertices;
            backBuffer = new Vector3[originalVertices.Length];

            meshMinZ = float.MaxValue;
            meshMaxZ = float.MinValue;
            foreach (var v in originalVertices)
            {
                if (v.z < meshMinZ) meshMinZ = v.z;
                if (v.z > meshMaxZ) meshMaxZ = v.z;
            }

            splineSamples = precisionValue;
            cachedSplineData = new Vector4[splineSamples];
            UpdateSplineData();

            splineBuffer = new ComputeBuffer(splineSamples, sizeof(float) * 4);
            splineBuffer.SetData(cachedSplineData);

            inputBuffer = new ComputeBuffer(originalVertices.Length, sizeof(float) * 3);
            outputBuffer = new ComputeBuffer(originalVertices.Length, sizeof(float) * 3);
            inputBuffer.SetData(originalVertices);
        }

        private int frameCount;

        private void FixedUpdate()
        {
            if (!_hasBeenInitialized) return;

            frameCount++;
            // With frameSkip 2, the kernel runs on every second fixed step.
            if (frameCount % frameSkip == 0)
            {
                UpdateMesh();
            }

            // The mesh is written at most every other fixed step: after a write,
            // meshUpdatedLastFrame makes the next step skip and clear the flag, and any pending
            // data waits for the step after that.
            if (hasNewMeshData && !meshUpdatedLastFrame)
            {
                Mesh mesh = meshFilter.mesh;
                mesh.vertices = backBuffer;
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();

                hasNewMeshData = false;
                meshUpdatedLastFrame = true;
            }
            else
            {
                meshUpdatedLastFrame = false;
            }
        }

        private void UpdateMesh()
        {
            // When the slide passes 1000, it is moved back by one 1000-unit period.
            if (slideOffset > 1000f) slideOffset = slideOffset - 1000f;
            float splineLength = splineContainer.Spline.GetLength();
            // Together with the 0.1 factor below, the kernel gets slideOffset / 1000 of the spline
            // length: a slide of 500 on a 20-unit spline gives 500 / 100 × 20 = 100, then 10.
            float normalizedOffset = slideOffset / 100f * splineLength;
            
            UpdateSplineData();
            splineBuffer.SetData(cachedSplineData);

            deformShader.SetBuffer(0, "inputVertices", inputBuffer);
            deformShader.SetBuffer(0, "outputVertices", outputBuffer);
            deformShader.SetBuffer(0, "splineData", splineBuffer);
            deformShader.SetFloat("splineLength", splineLength);
            deformShader.SetFloat("meshMinZ", meshMinZ);
            deformShader.SetFloat("meshMaxZ", meshMaxZ);
            deformShader.SetFloat("widthScale", widthScale);
            deformShader.SetFloat("heightScale", heightScale);
            deformShader.SetFloat("lengthScale", lengthScale);
            deformShader.SetFloat("slideOffset", normalizedOffset * 0.1f);
            deformShader.SetMatrix("transformMatrix", Matrix4x4.identity);
            deformShader.SetInt("splineSamples", splineSamples);

            // The count is rounded up so that groups of 64 cover every vertex: 1000 vertices give
            // 16 groups, or 1024 threads.
            int threadGroups = Mathf.CeilToInt(originalVertices.Length / 64.0f);
            deformShader.Dispatch(0, threadGroups, 1, 1);

            // The callback runs on a later frame, after the GPU has finished. On error, backBuffer
            // and the flag are left unchanged, so the mesh keeps its previous shape.
            AsyncGPUReadback.Request(outputBuffer, request =>
            {
                if (request.hasError)
                {
                    Debug.LogError("GPU readback failed!");
                    return;
                }

                request.GetData<Vector3>(0).CopyTo(backBuffer);
                hasNewMeshData = true;
            });
        }

        private void UpdateSplineData()
        {
            var spline = splineContainer.Spline;
            if (cachedSplineData == null || cachedSplineData.Length != splineSamples)
            {
                cachedSplineData = new Vector4[splineSamples];
            }

            for (int i = 0; i < splineSamples; i++)
            {
                // Samples are taken at evenly spaced t from 0 to 1 inclusive; with 100 samples the
                // step is 1/99.
                float t = (float)i / (splineSamples - 1);
                Vector3 posWS = SplineUtility.EvaluatePosition(spline, t);
                Vector3 tangentWS = SplineUtility.EvaluateTangent(spline, t);
                // Each entry holds the sampled position in xyz and only the tangent's Z component
                // in w.
                cachedSplineData[i] = new Vector4(posWS.x, posWS.y, posWS.z, tangentWS.z);
            }
        }

        private void OnDestroy()
        {
            inputBuffer?.Release();
            outputBuffer?.Release();
            splineBuffer?.Release();
        }
    }
}
