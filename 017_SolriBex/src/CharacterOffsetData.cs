/*
 * Defines an asset holding position and rotation offsets for the head, hands and elbows. Each
 * OffsetData pairs transfer toggles with offset vectors, and overdrive vectors with their own use
 * flags.
 */
using System;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

[CreateAssetMenu(fileName = "New Character Offset Data", menuName = "SolriBex/New Character Offset Data...", order = 0)]
public class CharacterOffsetData : ScriptableObject
{
    public OffsetData headOffsetData;
    public OffsetData leftHandOffsetData;
    [Space] public OffsetData rightHandOffsetData;
    public OffsetData leftElbowOffsetData;
    [Space] public OffsetData rightElbowOffsetData;
}

[Serializable]
public class OffsetData
{
    public bool transferPos = true;
    public Vector3 posOffset;
    [Space]
    public bool transferRot = true;
    public Vector3 rotOffset;
    public Vector3 posOverdrive;
    public bool usePostOverdrive;
    public Vector3 rotOverdrive;
    public bool useRotOverdrive;
}
