/*
 * Serializable pair of a bone's name and its transform path.
 */
using System;

[Serializable]
public class BoneData
{
    public string boneName;
    public string bonePath;
}
