/*
 * Drives an avatar's face from face-tracking results. The landmarker callback writes one weight
 * per entry of blendshapeForTracking (the category score times WeightMultiplier). LateUpdate later
 * pushes those weights to Live2D parameters or to skinned-mesh blend shapes, depending on
 * isLive2D. The two sides share only currentWeight, so the callback and LateUpdate can run at
 * different rates, and both do nothing while readyToTrack is false. Start subscribes to the
 * scene's FaceLandmarkerRunner and OnDestroy unsubscribes.
 */
using System;
using Live2D.Cubism.Core;
using Mediapipe.Tasks.Vision.FaceLandmarker;
using Mediapipe.Unity.Sample.FaceLandmarkDetection;
using UnityEngine;

[Serializable]
public struct BlendshapeForTrackingData
{
    public string blendshapeName;
    /// <summary>
    /// Scales the tracked score. On the mesh path and in the callback, -1 marks an entry as unused.
    /// The Live2D path skips any negative value.
    /// </summary>
    public float WeightMultiplier;
    /// <summary>
    /// Latest weighted score, written by OnFaceLandmarksResult and read by LateUpdate. It is kept
    /// as is when a result has no blendshapes.
    /// </summary>
    public float currentWeight;
    /// <summary>
    /// Blend shape index on mesh, used only on the mesh path and by ResetBlendshape.
    /// </summary>
    public int blendshapeIndex;
    /// <summary>
    /// Live2D path only: writes 1 minus the scaled value, so the parameter falls as the score
    /// rises.
    /// </summary>
    public bool isValueReverse;
    /// <summary>
    /// Upper clamp for the mesh weight after smoothing.
    /// </summary>
    public float maxWeight;
    public Loyalty.BlendshapeAnimator.BlendShapeARKit template;
}
public class BlendshapeForFaceTracking : MonoBehaviour
{
    public bool isLive2D;
    public SkinnedMeshRenderer mesh;
    public CubismModel cubsismModel;
    private FaceLandmarkerRunner faceLandmarkerRunner;
    /// <summary>
    /// Per-second rate for the mesh-path Lerp, multiplied by Time.deltaTime each frame.
    /// </summary>
    [SerializeField] private float smoothSpeed = 15f;

    public BlendshapeForTrackingData[] blendshapeForTracking = new BlendshapeForTrackingData[0];
    public bool readyToTrack = false;

    public float SmoothSpeed {get=> smoothSpeed; set=> smoothSpeed = value;}

    void Start()
    {
        if(faceLandmarkerRunner == null)
        {
            faceLandmarkerRunner = FindAnyObjectByType<FaceLandmarkerRunner>();
        }
        faceLandmarkerRunner.onFaceLandmarkerResult += OnFaceLandmarksResult;
    }

    void OnDestroy()
    {
        if(faceLandmarkerRunner != null)
        {
            faceLandmarkerRunner.onFaceLandmarkerResult -= OnFaceLandmarksResult;
        }
    }
    private void LateUpdate()
    {
        if (!readyToTrack)
            return;

        if (blendshapeForTracking.Length == 0) return;

        if (isLive2D)
        {
            if (cubsismModel == null)
            {
                
                return;
            }
            for (int i = 0; i < blendshapeForTracking.Length; i++)
            {
                if(blendshapeForTracking[i].WeightMultiplier < 0f)
                    continue;

                // The parameter is looked up by blendshapeName on every frame for every entry.
                var cubismParameter = cubsismModel.Parameters.FindById(blendshapeForTracking[i].blendshapeName);

                if(!blendshapeForTracking[i].isValueReverse)
                {
                    float current = blendshapeForTracking[i].currentWeight;
                    // Values above 0.8 are pulled halfway to 1 with a fixed factor, not one based
                    // on frame time. For example, 0.9 becomes 0.95, while 0.5 stays 0.5. The
                    // parameter then ranges from 0 to WeightMultiplier.
                    float target = blendshapeForTracking[i].currentWeight > 0.8f ? 1 : blendshapeForTracking[i].currentWeight;
                    float value = Mathf.Lerp(current, target, 0.5f);
                    value = Mathf.Clamp01(value);
                    cubismParameter.Value = value * blendshapeForTracking[i].WeightMultiplier;
                }
                else
                {
                    float current = blendshapeForTracking[i].currentWeight;
                    // The reversed case snaps from 0.7 instead. With weight 0.75 and multiplier 1,
                    // value = 0.875 and the parameter gets 1 - 0.875 = 0.125.
                    float target = blendshapeForTracking[i].currentWeight > 0.7f ? 1 : blendshapeForTracking[i].currentWeight;
                    float value = Mathf.Lerp(current, target, 0.5f);
                    value = Mathf.Clamp01(value);
                    cubismParameter.Value = 1 - (value * blendshapeForTracking[i].WeightMultiplier);
                }                
            }
        }
        else
        {
            if (mesh == null)
            {
                return;
            }

            for (int i = 0; i < blendshapeForTracking.Length; i++)
            {
                // The weight is written only when it differs from currentWeight, so settled shapes
                // are left alone.
                if (blendshapeForTracking[i].WeightMultiplier != -1 && mesh.GetBlendShapeWeight(blendshapeForTracking[i].blendshapeIndex) != blendshapeForTracking[i].currentWeight)
                {
                    float from = mesh.GetBlendShapeWeight(blendshapeForTracking[i].blendshapeIndex);
                    // Snaps to full strength once the weight passes 60% of the multiplier. Because
                    // currentWeight = score × multiplier, this is the same as score > 0.6. For
                    // example, with multiplier 100, a weight of 70 targets 100.
                    float target = blendshapeForTracking[i].currentWeight > blendshapeForTracking[i].WeightMultiplier * 0.6f ? blendshapeForTracking[i].WeightMultiplier : blendshapeForTracking[i].currentWeight;
                    // At 60 fps with smoothSpeed 15, t ≈ 0.25 per frame. Mathf.Lerp clamps t to 1,
                    // so at low frame rates the weight jumps straight to the target.
                    float value = Mathf.Lerp(from, target, Time.deltaTime * smoothSpeed);
                    value = Mathf.Clamp(value, 0, blendshapeForTracking[i].maxWeight);
                    mesh.SetBlendShapeWeight(blendshapeForTracking[i].blendshapeIndex, value);
                }
            }
        }
    }

    public void ResetBlendshape()
    {
        Debug.Log("Reset Blendshape");
        if(mesh == null)
        {
            return;
        }
        for (int i = 0; i < blendshapeForTracking.Length; i++)
        {
            if(blendshapeForTracking[i].WeightMultiplier != -1)
            {
                mesh.SetBlendShapeWeight(blendshapeForTracking[i].blendshapeIndex,0);
            }
        }
    }

    private void OnFaceLandmarksResult(FaceLandmarkerResult result)
    {
        if (!readyToTrack)
            return;

        if (result.faceBlendshapes == null || result.faceBlendshapes.Count == 0)
        {
            
            return;
        }

        for (int i = 0; i < blendshapeForTracking.Length; i++)
        {
            // Categories are read by position i, so array order must follow the landmarker's
            // category order. Entries with a WeightMultiplier of -1 are never updated.
            if (blendshapeForTracking[i].WeightMultiplier != -1)
            {
                // Only the first detected face (index 0) is used.
                float weightedScore = result.faceBlendshapes[0].categories[i].score * blendshapeForTracking[i].WeightMultiplier;
                // A multiplier of zero, or a negative one other than -1, stores 0.
                if (blendshapeForTracking[i].WeightMultiplier > 0)
                {
                    blendshapeForTracking[i].currentWeight = weightedScore;
                }
                else
                {
                    blendshapeForTracking[i].currentWeight = 0;
                }
            }
        }
    }
}
