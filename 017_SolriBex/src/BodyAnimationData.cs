/*
 * Editor-created asset holding the body clip groups for one animation state.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Body Animation Data", menuName = "SolriBex/Body Animation")]
public class BodyAnimationData : ScriptableObject
{
    public List<BodyClip> animations;
}
