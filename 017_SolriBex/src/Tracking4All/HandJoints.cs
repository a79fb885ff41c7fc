namespace Tracking4All
{
    public enum HandJoints
    {
        /// <summary>
        /// Sixteen joints: Wrist, then three per finger with the thumb last, unlike
        /// MPHandLandmarks, where the thumb follows the wrist.
        /// </summary>
        Wrist,
        Index0,
        Index1,
        Index2,
        Middle0,
        Middle1,
        Middle2,
        Ring0,
        Ring1,
        Ring2,
        Pinky0,
        Pinky1,
        Pinky2,
        Thumb0,
        Thumb1,
        Thumb2
    }
}
