/*
 * Asset holding the default rule list that NewBodyController copies in ResetActsToDefault.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "New Map Group", menuName = "SolriBex/Animation/Emotion Map Group")]
public class NewMapGroup : SerializedScriptableObject
{
    [SerializeField] public List<NewEmotionRuleSO> emotionActList;
}
