namespace Tracking4All
{
    /// <summary>
    /// 21 landmarks: WRIST is 0, then four per digit from thumb to pinky, so THUMB4 is 4 and PINKY4
    /// is 20.
    /// </summary>
    public enum MPHandLandmarks
    {
        WRIST,
        THUMB1,
        THUMB2,
        THUMB3,
        THUMB4,
        INDEX1,
        INDEX2,
        INDEX3,
        INDEX4,
        MIDDLE1,
        MIDDLE2,
        MIDDLE3,
        MIDDLE4,
        RING1,
        RING2,
        RING3,
        RING4,
        PINKY1,
        PINKY2,
        PINKY3,
        PINKY4
    }

    /// <summary>
    /// Same names and order as MPHandLandmarks, so a cast by value keeps the landmark.
    /// </summary>
    public enum HandLandmarks
    {
        WRIST,
        THUMB1,
        THUMB2,
        THUMB3,
        THUMB4,
        INDEX1,
        INDEX2,
        INDEX3,
        INDEX4,
        MIDDLE1,
        MIDDLE2,
        MIDDLE3,
        MIDDLE4,
        RING1,
        RING2,
        RING3,
        RING4,
        PINKY1,
        PINKY2,
        PINKY3,
        PINKY4
    }

    public enum Handedness
    {
        /// <summary>
        /// LEFT is 0, so an unset Handedness reads as LEFT.
        /// </summary>
        LEFT,
        RIGHT
    }
}
