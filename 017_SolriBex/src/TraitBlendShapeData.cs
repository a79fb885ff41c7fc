/*
 * Holds blendshape overrides as NameBasedBlendshapeKeys entries, each with a renderer name, key,
 * type and maximum weight. Entries are added one at a time from the renderer, key and weight
 * fields, in bulk from the renderer's blendshape names, or by AddOverride. Each entry gets a mesh
 * name from the renderer, or derived from the asset's name prefix. Its type is Eyelid when the key
 * contains "eye" and Locked otherwise. The names cache lets bulk adds work without an assigned
 * renderer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using SolriBex.DataManagement.Enum;
using Sirenix.Serialization;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "SolriBex/Trait Blend Shape")]
public class TraitBlendShapeData : SerializedScriptableObject
{
    /// <summary>
    /// Editing inputs: renderer supplies names and the mesh name, while key and weight feed
    /// AddBlendShapeWeight.
    /// </summary>
    public SkinnedMeshRenderer renderer;
    public string key;
    public float weight;

    public List<NameBasedBlendshapeKeys> shapes = new List<NameBasedBlendshapeKeys>();
    
    /// <summary>
    /// Refilled whenever a renderer with a mesh is available. It is read back when the renderer is
    /// missing, so AddAllBlendShapes still has names to add.
    /// </summary>
    [OdinSerialize, HideInInspector]
    private List<string> lastKnownBlendShapeNames = new List<string>();
    
    /// <summary>
    /// Rebuilt from shapes on every access. Dictionary.Add throws on a repeated key, so two entries
    /// with the same key make this getter fail.
    /// </summary>
    public Dictionary<string, float> BlendShapeWeights
    {
        get 
        {
            Dictionary<string, float> dict = new Dictionary<string, float>();
            foreach (NameBasedBlendshapeKeys shape in shapes)
            {
                dict.Add(shape.key, shape.maxWeight);
            }
            
            return dict;
        }
    }

    /// <summary>
    /// A non-empty shapes list is left untouched.
    /// </summary>
    public void MigrateBlendshape()
    {
        if (shapes != null && shapes.Count > 0)
        {
            return;
        }
        else
        {
            if (BlendShapeWeights == null)
                return;
            shapes = new List<NameBasedBlendshapeKeys>();
            foreach (var key in BlendShapeWeights.Keys)
            {
                shapes.Add(new NameBasedBlendshapeKeys
                {
                   rendererName     = renderer ? renderer.name : GetBodyMshByNFTGroup(),
                   key      = key,
                   type     = GetBlendshapeType(key),
                   maxWeight = BlendShapeWeights[key]
                });
            }
        }
    }

    /// <summary>
    /// Re-derives every entry's mesh name from the asset name only, ignoring any assigned renderer,
    /// and recomputes its type from its key.
    /// </summary>
    public void FixBlendshapes()
    {
        foreach (NameBasedBlendshapeKeys shape in shapes)
        {
            shape.rendererName = GetBodyMshByNFTGroup();
            shape.type = GetBlendshapeType(shape.key);
        }
    }
    
    /// <summary>
    /// Lazy iterator, so the cache is cleared and refilled only as the caller enumerates. An
    /// enumeration stopped early leaves only the names read so far in the cache.
    /// </summary>
    IEnumerable<string> GetBlendshapeNames()
    {
        if (renderer != null && renderer.sharedMesh != null)
        {
            lastKnownBlendShapeNames.Clear();
            for (int i = 0; i < renderer.sharedMesh.blendShapeCount; i++)
            {
                var name = renderer.sharedMesh.GetBlendShapeName(i);
                lastKnownBlendShapeNames.Add(name);
                yield return name;
            }
        }
        else
        {
            foreach (var name in lastKnownBlendShapeNames)
            {
                yield return name;
            }
        }
    }

    /// <summary>
    /// Updates or inserts by key. For example, with key "EyeBlink_L" and weight 80, an existing
    /// entry gets maxWeight 80 and type Eyelid; otherwise a new entry is appended. An empty key
    /// only logs a warning.
    /// </summary>
    public void AddBlendShapeWeight()
    {
        if (shapes == null)
            shapes = new List<NameBasedBlendshapeKeys>();
        if (string.IsNullOrEmpty(key))
        {
            Debug.LogWarning("Please select a blend shape key.");
            return;
        }

        var existingIndex = shapes.FindIndex(x => x.key == key);
        if (existingIndex != -1)
        {
            shapes[existingIndex].maxWeight = weight;
            shapes[existingIndex].key = key;
            shapes[existingIndex].rendererName = renderer ? renderer.name : GetBodyMshByNFTGroup();
            shapes[existingIndex].type = GetBlendshapeType(key);
        }
        else
        {
            shapes.Add(new NameBasedBlendshapeKeys { key = key, maxWeight = weight, rendererName = renderer ? renderer.name : GetBodyMshByNFTGroup(), type = GetBlendshapeType(key)});
        }
    }

    /// <summary>
    /// Appends each missing blendshape name with weight 0, while entries that already exist keep
    /// their weights.
    /// </summary>
    public void AddAllBlendShapes()
    {
        foreach (var blendShapeName in GetBlendshapeNames())
        {
             var existingIndex = shapes.FindIndex(x => x.key == blendShapeName);
            if (existingIndex == -1)
            {
                shapes.Add(new NameBasedBlendshapeKeys { key = blendShapeName, maxWeight = 0, rendererName = renderer ? renderer.name : GetBodyMshByNFTGroup(), type = GetBlendshapeType(blendShapeName)});
            }
        }
    }

    /// <summary>
    /// Maps the asset name's prefix before the first underscore to a mesh name, for example:
    /// "az_female_top" to AZ to "az_female_msh", "az_top" to "azuki_male_msh", and "lp_hat" to
    /// "body". Unparsable prefixes and other groups give "body_msh".
    /// </summary>
    private string GetBodyMshByNFTGroup()
    {
        var split = name.Split("_");
        if (split.Length == 0)
        {
            return "body_msh";
        }
        string group = split[0];
        if (!Enum.TryParse(group.ToUpper(), out NFTGroup nftGroup))
        {
            return "body_msh";
        }
        switch (nftGroup)
        {
            case NFTGroup.AZ:
            case NFTGroup.AZUKIBOTANICAL:
                var isMale = name.Contains("_female", StringComparison.OrdinalIgnoreCase) == false;
                return isMale ? "azuki_male_msh" : "az_female_msh";
            case NFTGroup.LP:
                return "body";
            case NFTGroup.PS:
                return "Little_Pudgy_msh";
            default:
                return "body_msh";
        }
    }

    /// <summary>
    /// The match is case-insensitive and anywhere in the name, so "EyeBlink" and "eyebrow_up" are
    /// both Eyelid.
    /// </summary>
    public BlendshapeType GetBlendshapeType(string blendshape)
    {
        if(blendshape.Contains("eye", StringComparison.OrdinalIgnoreCase))
            return BlendshapeType.Eyelid;
        else
            return BlendshapeType.Locked;
    }

    public static TraitBlendShapeData NewObject()
    {
        return CreateInstance<TraitBlendShapeData>();
    }

    /// <summary>
    /// Removes any entry with this key and appends a fresh one, so the overridden key moves to the
    /// end. Its mesh name always comes from the asset name, even when a renderer is set.
    /// </summary>
    public void AddOverride(string blendshape, float weight)
    {
        // Check if blendshape already exists
        var existingIndex = shapes.FindIndex(x => x.key == blendshape);
        if (existingIndex != -1)
        {
            shapes.RemoveAt(existingIndex);
        }

        // Add new entry
        shapes.Add(new NameBasedBlendshapeKeys { key = blendshape, maxWeight = weight, type = GetBlendshapeType(blendshape), rendererName = GetBodyMshByNFTGroup()});
    }
}

/// <summary>
/// A plain serializable key and weight pair.
/// </summary>
[Serializable]
public class TraitBlendshapeInfo
{
    public string key;
    public float weight;
}
