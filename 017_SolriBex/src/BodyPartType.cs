using UnityEngine;

/// <summary>
/// One asset per body part; meshes, stickers and hidden parts are matched by the asset's name.
/// </summary>
[CreateAssetMenu(fileName = "New Body Part Type", menuName = "SolriBex/Body Part Type")]
public class BodyPartType : ScriptableObject
{
}
