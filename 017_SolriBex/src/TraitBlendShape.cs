/*
 * A component form of the equippable data, with inspector-set blendshape data, disabled parts,
 * blink flag, custom acts, skipped animations and lipsync emoji entries. Every member except
 * BlendshapeData has a setter.
 */
using System.Collections.Generic;
using UnityEngine;

public class TraitBlendShape : MonoBehaviour, IEquippable
{
    [SerializeField] private TraitBlendShapeData data;
    public TraitBlendShapeData BlendshapeData => data;

    /// <summary>
    /// Stores the given asset reference itself, so later edits to that asset show up through
    /// BlendshapeData.
    /// </summary>
    public void SetBlendShapeOverrideSetting(TraitBlendShapeData setting)
    {
        data = setting;
    }

    [SerializeField] private List<BodyPartType> disabledParts;
    public List<BodyPartType> DisabledParts
    {
        get => disabledParts;
        set => disabledParts = value;
    }

    [SerializeField] private bool disableBlink;
    public bool DisableBlink
    {
        get => disableBlink;
        set => disableBlink = value;
    }

    [SerializeField] private List<NewEmotionRuleSO> customActs;
    public List<NewEmotionRuleSO> CustomActs
    {
        get => customActs;
        set => customActs = value;
    }

    [SerializeField] private List<AnimationClip> skippedAnimations;
    public List<AnimationClip> SkippedAnimations
    {
        get => skippedAnimations;
        set=> skippedAnimations = value;
    }
    
    [SerializeField] private List<LipsyncEmoji> lipsyncData = new List<LipsyncEmoji>();
    public List<LipsyncEmoji> LipsyncData 
    {
        get => lipsyncData;
        set => lipsyncData = value;
    }
}
