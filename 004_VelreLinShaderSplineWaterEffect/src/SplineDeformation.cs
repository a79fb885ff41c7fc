/*
 * Pushes spline knots away from the bones of a skeleton and eases them back once the bones leave.
 * Init must run first: it collects every transform under the given root except the root itself,
 * and snapshots each knot's starting position along with per-knot state lists. Each fixed step
 * then updates every knot and writes it back with SetKnot. A knot is held for restorationFrames
 * steps after leaving a bone's radius before it starts easing back.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;
using Math = Unity.Mathematics.math;

namespace VelreLin.Shader.SplineWaterEffect
{
    public class SplineDeformation : MonoBehaviour
    {
        [SerializeField] private float maxDeformationStrength = 1.0f;
        [SerializeField] private float deformationRadius = 0.2f;
        [SerializeField] private float restorationSpeed = 1.0f;
        [SerializeField] private float hysteresisOffset = 0.05f;
        [SerializeField] private int restorationFrames = 5;

        [SerializeField] private SplineContainer splineContainer;
        private Transform skeletonRoot;

        private List<float3> originalPositions = new();
        private List<bool> isDeformed;
        private List<int> restoreTimers;
        private List<float3> stabilizedPositions;
        private List<Transform> bones = new();

        public void Init(Transform skRoot)
        {
            skeletonRoot = skRoot;
            InitBones();
            InitSpline();
        }

        private void InitBones()
        {
            if (skeletonRoot == null)
            {
                Debug.LogError("Skeleton root is not assigned!");
                return;
            }

            bones.Clear();
            var allBones = skeletonRoot.GetComponentsInChildren<Transform>();
            foreach (var bone in allBones)
            {
                if (bone != skeletonRoot) bones.Add(bone);
            }
        }

        private void InitSpline()
        {
            int knotCount = splineContainer.Spline.Count;
            
            originalPositions = new List<float3>(knotCount);
            isDeformed = new List<bool>(knotCount);
            restoreTimers = new List<int>(knotCount);
            stabilizedPositions = new List<float3>(knotCount);

            for (int i = 0; i < knotCount; i++)
            {
                originalPositions.Add(splineContainer.Spline[i].Position);
                isDeformed.Add(false);
                restoreTimers.Add(0);
                stabilizedPositions.Add(originalPositions[i]);
            }
        }

        private void FixedUpdate()
        {
            // The per-knot lists are null until Init runs, so this bone check also keeps
            // DeformSpline from running before Init has found at least one bone.
            if (bones.Count > 0) DeformSpline();
        }

        private void DeformSpline()
        {
            for (int i = 0; i < splineContainer.Spline.Count; i++)
            {
                float3 knotWorldPos = splineContainer.Spline[i].Position;
                BezierKnot knot = splineContainer.Spline[i];
                float3 targetPosition = knot.Position;

                float effectiveDeformationRadius = deformationRadius;

                bool isModified = false;

                // Only the first bone found within the radius affects the knot; the break skips
                // the remaining bones.
                foreach (var bone in bones)
                {
                    if (bone == null) continue;
                    Vector3 bp = bone.position;
                    float3 bonePosition = new float3(bp.x, bp.y, bp.z);
                    float distance = math.distance(knotWorldPos, bonePosition);

                    if (distance < effectiveDeformationRadius)
                    {
                        // Strength falls linearly from maxDeformationStrength at distance zero to
                        // zero at the radius: with radius 0.2, strength 1 and distance 0.05, the
                        // factor is lerp(1, 0, 0.25) = 0.75.
                        float deformationFactor = math.lerp(
                            maxDeformationStrength, 
                            0f, 
                            distance / deformationRadius);
                        
                        // The push starts from the knot's current position, so a bone that stays
                        // in range moves the knot further on every step.
                        float3 deformedPosition = knotWorldPos + math.normalize(knotWorldPos - bonePosition) * deformationFactor;

                        targetPosition = deformedPosition;
                        isModified = true;
                        isDeformed[i] = true;
                        restoreTimers[i] = 0;
                        stabilizedPositions[i] = targetPosition;
                        break;
                    }
                }

                // Once no bone is in range, the knot is held at its last deformed position: with
                // restorationFrames 5 it holds for four steps, and on the fifth the flag clears
                // and the easing below begins.
                if (!isModified && isDeformed[i])
                {
                    restoreTimers[i]++;
                    if (restoreTimers[i] >= restorationFrames)
                    {
                        isDeformed[i] = false;
                        restoreTimers[i] = 0;
                    }
                    else
                    {
                        targetPosition = stabilizedPositions[i];
                    }
                }

                if (!isDeformed[i])
                {
                    // Exponential easing: each step covers fixedDeltaTime times restorationSpeed
                    // of the remaining gap, which is 0.02 of it with the default 0.02 s step and
                    // speed 1.
                    targetPosition = math.lerp(knotWorldPos, originalPositions[i], Time.fixedDeltaTime * restorationSpeed);
                }

                knot.Position = targetPosition;
                splineContainer.Spline.SetKnot(i, knot);
            }
        }
    }
}
