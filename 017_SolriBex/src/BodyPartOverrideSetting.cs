/*
 * A ScriptableObject asset storing a flag for turning off blinking and a list of body part types,
 * where the list field starts out null in code.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SolriBex/Body Part Override Setting")]
public class BodyPartOverrideSetting : ScriptableObject
{
    [SerializeField]
    private bool disableBlink = false;
    public bool DisableBlink { get => disableBlink; set => disableBlink = value; }

    [SerializeField]
    private List<BodyPartType> disabledParts = null;
    public List<BodyPartType> DisabledParts { get => disabledParts; set => disabledParts = value; }
}
