/*
 * Holds the serializable blendshape settings that pair a SkinnedMeshRenderer with named keys and
 * target weights, for lipsync phonemes, blinking and emotion poses. Each pair class groups one
 * renderer with its keys. The Setting methods copy that renderer onto every key in the group.
 * EmotionBasedBody can capture a renderer's live weights through CopyCurrent and replay them with
 * Debug, which first zeroes the whole mesh. Lipsync keys keep weights on a 0 to 1 scale, while
 * body keys default to 100 and are written straight to SetBlendShapeWeight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

[Serializable]
public class LipsyncBlendshapeKeys
{
    public string phoneme;
    public string key;
    [OdinSerialize, HideInInspector] public SkinnedMeshRenderer renderer;
    public float maxWeight = 1.0f; // Normalized weight (0 to 1)

    /// <summary>
    /// Yields each blendshape name of the assigned renderer's shared mesh in index order, and
    /// yields nothing when the renderer or its mesh is unassigned.
    /// </summary>
    IEnumerable<string> GetBlendshapeNames()
    {
        if (renderer != null && renderer.sharedMesh != null)
        {
            for (int i = 0; i < renderer.sharedMesh.blendShapeCount; i++)
            {
                yield return renderer.sharedMesh.GetBlendShapeName(i);
            }
        }
    }
}

[Serializable]
public class BlendshapeKeys
{
    public string key;
    /// <summary>
    /// The index into the renderer's mesh that the blink and debug code pass to
    /// SetBlendShapeWeight. CopyCurrent or the blink code's name lookup sets it, and the blink code
    /// skips keys holding -1.
    /// </summary>
    [HideInInspector] public int blendshapeIndex;
    public BlendshapeType type;
    [OdinSerialize, HideInInspector] public SkinnedMeshRenderer renderer;
    public float maxWeight = 100f;

    IEnumerable<string> GetBlendshapeNames()
    {
        if (renderer != null && renderer.sharedMesh != null)
        {
            for (int i = 0; i < renderer.sharedMesh.blendShapeCount; i++)
            {
                yield return renderer.sharedMesh.GetBlendShapeName(i);
            }
        }
    }
    /// <summary>
    /// True for plain keys and false for the name-based subclass.
    /// </summary>
    public virtual bool UseDropdown { get => true; }
}

[Serializable]
public class NameBasedBlendshapeKeys : BlendshapeKeys
{
    public string rendererName;
    public override bool UseDropdown { get => false; }
}

[Serializable]
public class LipsyncEmoji
{
    public List<NewEmotion> emotions;
    [OdinSerialize] public List<RendererBlendshapeKeyValuePair> blendshapeKeys; // List of blendshapes with renderer

    /// <summary>
    /// Copies each group's Renderer into every key of that group, so each key's renderer field
    /// matches its group.
    /// </summary>
    void Setting()
    {
        foreach (RendererBlendshapeKeyValuePair i in blendshapeKeys)
        {
            foreach (LipsyncBlendshapeKeys j in i.BlendshapeKeys)
            {
               j.renderer = i.Renderer;
            }
        }
    }
}


[Serializable]
public class RendererBlendshapeKeyValuePair
{
    public SkinnedMeshRenderer Renderer;
    public List<LipsyncBlendshapeKeys> BlendshapeKeys; // List of blendshapes for this renderer

    public void BlendshapeMultiplier(float multiplier)
    {
        foreach (LipsyncBlendshapeKeys i in BlendshapeKeys)
        {
            // Multiplying then clamping compounds over repeated calls and keeps weights within 0
            // to 1. For example, 0.8 times 1.5 gives 1.2, which is clamped to 1, and any negative
            // multiplier gives 0.
            i.maxWeight *= multiplier;
            i.maxWeight = Mathf.Clamp01(i.maxWeight);
        }        
    }
}

[Serializable]
public class CollectionOfBlendshapeKeys
{
    public List<BodyBlendshapeKeyValuePair> blendshapesData; // List of blendshapes with renderer

    void Setting()
    {
        foreach (BodyBlendshapeKeyValuePair i in blendshapesData)
        {
            foreach (BlendshapeKeys j in i.BlendshapeKeys)
            {
                j.renderer = i.Renderer;
            }
        }
    }
}

[Serializable]
public class EmotionBasedBody
{
    public bool disableBlink;
    public List<NewEmotion> emotions;
    [OdinSerialize] public List<BodyBlendshapeKeyValuePair> blendshapeKeys; // List of blendshapes with renderer

    void Setting()
    {
        foreach (BodyBlendshapeKeyValuePair i in blendshapeKeys)
        {
            foreach (BlendshapeKeys j in i.BlendshapeKeys)
            {
                j.renderer = i.Renderer;
            }
        }
    }
    /// <summary>
    /// Replaces each group's key list with the weights its renderer currently shows.
    /// </summary>
    void CopyCurrent()
    {
        foreach (BodyBlendshapeKeyValuePair i in blendshapeKeys)
        {
            i.CopyCurrent();
        }
    }

    /// <summary>
    /// Sets every blendshape on each group's renderer to 0, not only the listed keys, and skips
    /// groups that have no renderer or mesh.
    /// </summary>
    void Reset()
    {
        foreach (BodyBlendshapeKeyValuePair i in blendshapeKeys)
        {
            if (i.Renderer == null || i.Renderer.sharedMesh == null)
                continue;

            for (int j = 0; j < i.Renderer.sharedMesh.blendShapeCount; j++)
            {
                i.Renderer.SetBlendShapeWeight(j, 0);
            }
        }
    }

    /// <summary>
    /// Zeroes the meshes first so only the listed keys show, then writes each key's maxWeight at
    /// its stored index, so the indices must already match the mesh.
    /// </summary>
    void Debug()
    {
        Reset();
        foreach (BodyBlendshapeKeyValuePair i in blendshapeKeys)
        {
            if (i.Renderer == null || i.Renderer.sharedMesh == null)
                continue;
            foreach (BlendshapeKeys j in i.BlendshapeKeys)
            {                
                i.Renderer.SetBlendShapeWeight(j.blendshapeIndex, j.maxWeight);
            }
        }
    }
}

[Serializable]
public class BodyBlendshapeKeyValuePair
{
    public SkinnedMeshRenderer Renderer;
    public List<BlendshapeKeys> BlendshapeKeys;

    /// <summary>
    /// Leaves the existing list untouched when there is no renderer or mesh, and otherwise rebuilds
    /// it from scratch.
    /// </summary>
    public void CopyCurrent()
    {        
        if (Renderer == null || Renderer.sharedMesh == null)
            return;

        BlendshapeKeys = new List<BlendshapeKeys>();
        Mesh mesh = Renderer.sharedMesh;
        for (int i = 0; i < mesh.blendShapeCount; i++)
        {
            string blendshapeName = mesh.GetBlendShapeName(i);
            float currentWeight = Renderer.GetBlendShapeWeight(i);
            // Only nonzero weights become keys. With three shapes weighted 0, 40 and 0, the list
            // ends with one key at index 1 with maxWeight 40.
            if (currentWeight == 0)
                continue;
            BlendshapeKeys blendshapeData = new()
            {
                key = blendshapeName,
                maxWeight = currentWeight,
                blendshapeIndex = i,
                renderer = Renderer
            };
            BlendshapeKeys.Add(blendshapeData);
        }
    }

}
