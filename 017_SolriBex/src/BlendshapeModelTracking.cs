/*
 * Builds one tracking entry per value of the BlendShapeARKit enum and fills each entry with the
 * target names found on either a skinned mesh or a Cubism model, so a target can be picked per
 * ARKit shape. Both initializers clear the list before rebuilding, so running either one discards
 * earlier selections. The mesh version drops its renderer reference when done, while the Cubism
 * version keeps the model reference.
 */
using System;
using System.Collections.Generic;
using Live2D.Cubism.Core;
using UnityEngine;
using Loyalty;

[Serializable]
public class BlendshapeModelTracking
{
    [SerializeField] private SkinnedMeshRenderer skinnedMeshRenderer;
    [SerializeField] private CubismModel cubismModelReference;
    public List<BlendshapeTrackingData> blendshapeForTrackingDatas = new List<BlendshapeTrackingData>();
    
    private void InitBlendshape()
    {
        // Clearing happens before the reference checks, so a call that then fails on a missing
        // renderer or mesh still leaves the list empty.
        if (blendshapeForTrackingDatas != null)
        {
            blendshapeForTrackingDatas.Clear();
        }
        if (skinnedMeshRenderer == null)
        {
            Debug.LogError("Skinned Mesh Renderer is null");
            return;
        }
        
        Mesh mesh = skinnedMeshRenderer.sharedMesh;
        if (mesh == null)
        {
            Debug.LogError("Mesh is missing on the SkinnedMeshRenderer!");
            return;
        }
        // Casting i to the enum assumes its values run from 0 without gaps; with 5 enum values,
        // entries are made for values 0 through 4.
        for (int i = 0; i < Enum.GetValues(typeof(BlendshapeAnimator.BlendShapeARKit)).Length; i++)
        {
            // Populate overwrites selectedBlendShape with the first name, or an empty string, and
            // recomputes the index, so these two starting values do not survive.
            BlendshapeTrackingData bsData = new BlendshapeTrackingData()
            {
                template = (BlendshapeAnimator.BlendShapeARKit)i,
                selectedBlendShape = "0",
                selectedBlendShapeIndex = 0,
                maxWeight = 100,
                weightMultiplier = -1
            };
            // Each entry gets its own copy of every blend shape name on the mesh, so each list is
            // as long as blendShapeCount.
            bsData.PopulateBlendShapeNames(mesh);
            blendshapeForTrackingDatas.Add(bsData);
        }
        Debug.Log("Blendshape has been initialized.");
        // Once cleared, the renderer has to be assigned again before this method can rebuild the
        // entries.
        skinnedMeshRenderer = null;
        Debug.Log("skinnedMeshRenderer has been set to null in the inspector.");
    }

    private void InitCubismBlendshape()
    {
        if (blendshapeForTrackingDatas != null)
        {
            blendshapeForTrackingDatas.Clear();
        }
        
        if(cubismModelReference == null)
        {
            Debug.LogError("Model Reference is Missing!");
            return;
        }

        for (int i = 0; i < Enum.GetValues(typeof(BlendshapeAnimator.BlendShapeARKit)).Length; i++)
        {
            BlendshapeTrackingData bsData = new BlendshapeTrackingData()
            {
                template = (BlendshapeAnimator.BlendShapeARKit)i,
                selectedBlendShape = "0",
                selectedBlendShapeIndex = 0,
                maxWeight = 100,
                weightMultiplier = -1
            };
            // Candidate names here are the Cubism parameter Ids rather than blend shape names.
            bsData.PopulateCubismBlendshape(cubismModelReference.Parameters);
            blendshapeForTrackingDatas.Add(bsData);
        }
        Debug.Log("Blendshape has been initialized.");
    }
}
