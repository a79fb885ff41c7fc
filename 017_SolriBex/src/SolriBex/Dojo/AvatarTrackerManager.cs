/*
 * Collects the tracking parts an avatar needs in one component and exposes them read-only: a
 * holistic pose-and-hands solution, joint-bone providers for the pose and each hand, a modifier
 * and a puppet per hand. All of these are set in the Inspector. The debug menu is the one
 * reference looked up at run time, on Start.
 */
using UnityEngine;
using Tracking4All;

namespace SolriBex.Dojo
{
    public class AvatarTrackerManager : MonoBehaviour
    {
        public MPUHolisticPHTrackingSolution PoseSolution => _poseSolution;
        public AvatarJointBoneProvider<PoseJoints, PoseJoint> PoseProvider => _poseProvider;
        public AvatarJointBoneProvider<HandJoints, HandJoint> RightHandProvider => _rightHandProvider;
        public AvatarJointBoneProvider<HandJoints, HandJoint> LeftHandProvider => _leftHandProvider;

        public HolisticHandsModifier LeftHandModifier => _leftHandModifier;
        public HolisticHandsModifier RightHandModifier => _rightHandModifier;

        public HandPuppet LeftHandPuppet => _leftHandPuppet;
        public HandPuppet RightHandPuppet => _rightHandPuppet;
        public DebugMenus debugMenus;
        /// <summary>
        /// Not cached: each read returns the pose solution's current CameraSettings.
        /// </summary>
        public MPUCameraSettings cameraSettings => _poseSolution.CameraSettings;

        [SerializeField] private MPUHolisticPHTrackingSolution _poseSolution;
        [SerializeField] private AvatarJointBoneProvider<PoseJoints, PoseJoint> _poseProvider;
        [SerializeField] private AvatarJointBoneProvider<HandJoints, HandJoint> _rightHandProvider;
        [SerializeField] private AvatarJointBoneProvider<HandJoints, HandJoint> _leftHandProvider;
        [SerializeField] private HolisticHandsModifier _leftHandModifier;
        [SerializeField] private HolisticHandsModifier _rightHandModifier;
        [SerializeField] private HandPuppet _leftHandPuppet;
        [SerializeField] private HandPuppet _rightHandPuppet;

        private void Start()
        {
            // This replaces any value set on the public field before Start. GetComponentInChildren
            // also checks this GameObject itself, skips inactive children and gives null if
            // nothing is found.
            debugMenus = GetComponentInChildren<DebugMenus>();
        }

    }
}
