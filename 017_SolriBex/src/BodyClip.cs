/*
 * Pairs a set of emotions with the weighted clips played for them.
 */
using System.Collections.Generic;

[System.Serializable]
public class BodyClip
{
    public List<NewEmotion> key;
    public List<WeightedClipTransition> weightedClips;
}
