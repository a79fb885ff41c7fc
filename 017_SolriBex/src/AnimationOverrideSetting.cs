/*
 * A ScriptableObject asset holding an editable list of emotion rule assets, read and replaced
 * through one property.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SolriBex/Animation Override Setting")]
public class AnimationOverrideSetting : ScriptableObject
{
    [SerializeField]
    private List<NewEmotionRuleSO> customActs;
    public List<NewEmotionRuleSO> CustomActs { get => customActs; set => customActs = value; }
}
