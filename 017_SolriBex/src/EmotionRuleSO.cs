/*
 * Rule asset tying an emotion and act to the clips the body controller picks from: at most one
 * unmixable clip per sequence, then weighted mixable clips, repeated up to PlayCount times.
 */
using System;
using System.Collections.Generic;
using Animancer;
using UnityEngine;

[CreateAssetMenu(fileName = "New Emotion Rule", menuName = "SolriBex/Animation/Emotion Rule")]
public class NewEmotionRuleSO : ScriptableObject
{
    public NewEmotion emotion=NewEmotion.Neutral;
    public NewAct act = NewAct.Idle;
    public int playCount = 1;
    public bool playAll;

    public List<WeightedEmotion> lowerEmotion;
    public List<WeightedClipTransition> unmixable;
    public List<WeightedClipTransition> mixable;
    /// <summary>
    /// With playAll, the count covers one unmixable clip plus every mixable clip. For example, 3
    /// unmixable and 4 mixable clips give 1 + 4 = 5.
    /// </summary>
    public int PlayCount => playAll 
        ? (AnyUnmixable() ? 1 : 0) + (AnyMixable() ? mixable.Count : 0)
        : playCount;
    /// <summary>
    /// True when the plain playCount field is the one in effect.
    /// </summary>
    public bool ShowPlayCount => !playAll;

    /// <summary>
    /// Null and empty lists both count as having no clips.
    /// </summary>
    public bool AnyUnmixable()
    {
        if (unmixable == null )
        {
            return false;
        }
        if(unmixable.Count==0)
        {
            return false;
        }
        return true;
    }

    public bool AnyMixable()
    {
        if (mixable == null)
        {
            return false;
        }
        if (mixable.Count == 0)
        {
            return false;
        }
        return true;
    }
}

[Serializable]
public class WeightedEmotion : IWeighted
{
    public NewEmotion emotion;
    public float weight = 1f;

    public float Weight { get => weight; set => weight = value; }
}
