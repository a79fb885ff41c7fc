/*
 * Stores blend shape weights for one or more emotions and applies them to a face renderer handed
 * over by Inject. A setup can be captured from the renderer's current weights, and Inject also
 * gives each entry the full list of shape names on the mesh. Inject has to run before capturing or
 * activating: ActivateShape quietly does nothing without a renderer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class FacialEmotion
{
    public List<NewEmotion> emotion;
    public List<FacialSetup> facialSetup;
    
    /// <summary>
    /// Private and not marked for serialization, so Unity does not save it and Inject has to supply
    /// it again.
    /// </summary>
    private SkinnedMeshRenderer face;

    public void Inject(SkinnedMeshRenderer renderer)
    {
        face = renderer;
        GetAllShape();
    }
    
    public void CopyFromCurrentSkin()
    {
        CopyFromCurrentSkin(false);
    }
    public void CopyAllFromCurrentSkin()
    {
        CopyFromCurrentSkin(true);
    }
    
    /// <summary>
    /// Replaces the whole setup list. Example: with weights A=0 and B=35, passing false keeps only
    /// B, while passing true keeps both.
    /// </summary>
    public void CopyFromCurrentSkin(bool includeZero)
    {
        facialSetup = new List<FacialSetup>();
        for (int i = 0; i < face.sharedMesh.blendShapeCount; i++)
        {
            string item = face.sharedMesh.GetBlendShapeName(i);
            // Blend shapes with empty names are skipped in both modes.
            if (!String.IsNullOrEmpty(item))
            {
                FacialSetup setup = new FacialSetup();
                int shapeIndex = ZalroVia.Utilities.GetBlendShapeIndex(face, item);
                
                float value = face.GetBlendShapeWeight(shapeIndex);
                if (value != 0 | includeZero)
                {
                    setup.shapeKey = item;
                    setup.value = value;
                    facialSetup.Add(setup);
                }
            }
        }
    }
    
    /// <summary>
    /// Only listed shapes are set, and all others keep their current weight. A setup captured
    /// without zeros therefore leaves shapes raised by an earlier emotion in place.
    /// </summary>
    public void ActivateShape()
    {
        if (face == null)
        {
            return;
        }
        foreach ( var setup in facialSetup)
        {
            var shapeIndex = ZalroVia.Utilities.GetBlendShapeIndex(face, setup.shapeKey);
            // Names missing on this mesh come back as -1 and are skipped, for example a setup
            // captured on a different face.
            if (shapeIndex != -1)
            {
                face.SetBlendShapeWeight(shapeIndex, setup.value);
            }
        }
    }
    
    private void GetAllShape()
    {
        if (face == null)
        {
            return;
        }
        // Each setup gets its own complete list, rebuilt on every Inject.
        foreach (var setup in facialSetup)
        {
            setup.AllShapeName = new List<string>();
            for (int i = 0; i < face.sharedMesh.blendShapeCount; i++)
            {
                setup.AllShapeName.Add(face.sharedMesh.GetBlendShapeName(i));
            }
        }
    }
}


[System.Serializable]
public class FacialSetup
{
    public string shapeKey;
    public float value;
    
    /// <summary>
    /// A property, so Unity does not serialize it; it is filled only by FacialEmotion.Inject.
    /// </summary>
    public List<string> AllShapeName { get; set; }
}
