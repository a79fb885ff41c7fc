/*
 * Serializable tables that say which blendshape keys to drive and how strongly. Emotion lists
 * select LipsyncEmoji and EmotionBasedBody entries, and each entry holds key lists grouped per
 * renderer. The lipsync variant adds a phoneme to each key, and the name-based variant finds its
 * renderer by name.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

[Serializable]
public class BlendshapeKeys
{
    public string key;
    public float maxWeight;
    public BlendshapeType type;

    /// <summary>
    /// The copy gets the key with a "_Clone" suffix and the same maxWeight; type is not copied and
    /// keeps its default value.
    /// </summary>
    public BlendshapeKeys Clone()
    {
        return new BlendshapeKeys
        {
            key = this.key + "_Clone",
            maxWeight = this.maxWeight
        };
    }
}

[Serializable]
public class NameBasedBlendshapeKeys : BlendshapeKeys
{
    public string rendererName;
    public SkinnedMeshRenderer renderer;
}

[Serializable]
public class LipsyncBlendshapeKeys : BlendshapeKeys
{
    public string phoneme;
    public SkinnedMeshRenderer renderer;
    
}

[Serializable]
public class CollectionOfBlendshapeKeys
{
    public string Name;
    /// <summary>
    /// Pool of renderer key groups that the random twitch loop picks from.
    /// </summary>
    public List<BodyBlendshapeKeyValuePair> blendshapesData;
}

[Serializable]
public class BodyBlendshapeKeyValuePair
{
    [InfoBox("Please use this instead of the below for more detailed inspection")]
    public string Name;
    public SkinnedMeshRenderer Renderer;
    public List<BlendshapeKeys> BlendshapeKeys;
}

[Serializable]
public class RendererBlendshapeKeyValuePair
{
    [InfoBox("Please use this instead of the below for more detailed inspection")]
    public string Name;
    public SkinnedMeshRenderer Renderer;
    public List<LipsyncBlendshapeKeys> BlendshapeKeys;
}

[Serializable]
public class EmotionBasedBody
{
    public List<NewEmotion> emotions;
    public List<BodyBlendshapeKeyValuePair> blendshapeKeys;

    // optional
    public bool disableBlink;
}

[Serializable]
public class LipsyncEmoji
{
    public List<NewEmotion> emotions;
    public List<RendererBlendshapeKeyValuePair> blendshapeKeys;
}
