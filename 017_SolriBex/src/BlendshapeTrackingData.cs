/*
 * Holds the mapping for one ARKit blend shape: the candidate target names, the chosen target with
 * its index, and weight settings. The populate methods append names taken from a mesh or from
 * Cubism parameters, then select the first name and resolve its index.
 */
using System;
using System.Collections.Generic;
using Live2D.Cubism.Core;
using UnityEngine;
using Loyalty;

[Serializable]
public class BlendshapeTrackingData
{
    public BlendshapeAnimator.BlendShapeARKit template;
    public float weightMultiplier;
    public float maxWeight;
    public bool isReverseValue;
    /// <summary>
    /// Serialized but hidden, so the names stay available without the source mesh or model.
    /// </summary>
    [SerializeField, HideInInspector] public List<string> blendShapeNames = new List<string>();
    public string selectedBlendShape;
    public int selectedBlendShapeIndex;
    
    // Populate the blend shape names (call once)
    public void PopulateBlendShapeNames(Mesh mesh)
    {
        for (int i = 0; i < mesh.blendShapeCount; i++)
        {
            var blendShapeName = mesh.GetBlendShapeName(i);
            blendShapeNames.Add(blendShapeName);
            
        }
        // Populate appends without clearing, so a second call duplicates every name; IndexOf then
        // resolves to the first copy.
        selectedBlendShape = blendShapeNames.Count > 0 ? blendShapeNames[0] : "";
        UpdateSelectedBlendShapeIndex(); 
    }
    public void PopulateCubismBlendshape(CubismParameter[] parameters)
    {
        for (int i = 0; i < parameters.Length; i++)
        {
            var blendShapeName = parameters[i].Id;
            blendShapeNames.Add(blendShapeName);
            
        }
        selectedBlendShape = blendShapeNames.Count > 0 ? blendShapeNames[0] : "";
        UpdateSelectedBlendShapeIndex(); 
    }
    
    
    private IEnumerable<string> GetBlendShapeNames()
    {
        return blendShapeNames;
    }
    
    private void UpdateSelectedBlendShapeIndex()
    {
        // IndexOf gives -1 when the name is absent; for example, a mesh with no blend shapes
        // leaves the name "" and the index -1.
        selectedBlendShapeIndex = blendShapeNames.IndexOf(selectedBlendShape);
        
        Debug.Log("Selected Blendshape Index: " + selectedBlendShapeIndex);
    }
    
}
