/*
 * Weighted Animancer clip transitions; rules keep their mixable and unmixable clip choices in
 * lists of these.
 */
using System;
using System.Collections.Generic;
using Animancer;
using UnityEngine;

[CreateAssetMenu(fileName = "New Weighted Clip", menuName = "SolriBex/Animation/Weighted Clip")]
public class NewWeightedClipSO : ScriptableObject
{
    public List<WeightedClipTransition> clips;
}

[Serializable]
public class WeightedClipTransition : IWeighted
{
    /// <summary>
    /// Clip played through Animancer; its events carry the end callback and colour-change
    /// callbacks.
    /// </summary>
    public ClipTransition clip;
    public float weight = 1f;

    public float Weight { get => weight; set => weight = value; }
}
