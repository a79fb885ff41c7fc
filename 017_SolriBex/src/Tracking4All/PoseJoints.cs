namespace Tracking4All
{
    public enum PoseJoints
    {
        /// <summary>
        /// Hips is 0, Spine through Head are 1 to 4, then arms and legs follow, right before left.
        /// </summary>
        Hips,

        // torso

        Spine,
        Chest,
        Neck,
        Head,

        // right arm

        RightShoulder,
        RightUpperArm,
        RightLowerArm,
        RightHand,

        //left arm

        LeftShoulder,
        LeftUpperArm,
        LeftLowerArm,
        LeftHand,

        // right leg

        RightUpperLeg,
        RightLowerLeg,
        RightFoot,

        // left leg

        LeftUpperLeg,
        LeftLowerLeg,
        LeftFoot
    }
}
