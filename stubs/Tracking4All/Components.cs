// Stand-in for Tracking4All: the avatar, skeleton, providers, puppets and modifiers the project sets up; nothing is tracked, so they hold the values they are given.
using System;
using System.Collections.Generic;
using Mediapipe.Unity;
using Tracking4All.Enum;
using UnityEngine;

namespace Tracking4All
{
    /// <summary>A setting that can change while running (the shape of the repo's IRuntimeSetting, which lives in the program's assembly).</summary>
    [Serializable]
    public class RuntimeSetting<TYPE>
    {
        [SerializeField] private TYPE value;

        public RuntimeSetting(TYPE value)
        {
            this.value = value;
        }

        public TYPE Value => value;

        public void Set(TYPE t)
        {
            value = t;
        }
    }

    /// <summary>The camera capture settings of a MediaPipe tracking solution.</summary>
    [Serializable]
    public class MPUCameraSettings
    {
        public RuntimeSetting<int> width = new RuntimeSetting<int>(1280);
        public RuntimeSetting<int> height = new RuntimeSetting<int>(720);
        public RuntimeSetting<int> frameRate = new RuntimeSetting<int>(30);

        /// <summary>The capture size and rate these settings ask for.</summary>
        public ImageSource.ResolutionStruct Resolution => new ImageSource.ResolutionStruct(width.Value, height.Value, frameRate.Value);
    }

    /// <summary>A tracking solution driving the pose of the avatars.</summary>
    public class PoseSolution : MonoBehaviour
    {
    }

    /// <summary>The MediaPipe holistic (pose and hands) tracking solution; with no camera it tracks nothing.</summary>
    public class MPUHolisticPHTrackingSolution : PoseSolution
    {
        [SerializeField] private MPUCameraSettings cameraSettings = new MPUCameraSettings();

        public MPUCameraSettings CameraSettings => cameraSettings;
    }

    /// <summary>Eases tracked values toward their targets at the given speed.</summary>
    public class SimpleSmooth : MonoBehaviour
    {
        public float speed = 10f;
    }

    /// <summary>What every AvatarJointBoneProvider is, whatever joints it indexes by.</summary>
    public abstract class AvatarJointBoneProviderBase : MonoBehaviour
    {
    }

    /// <summary>Gives an avatar the bones it drives from a joint provider of INDEXER joints.</summary>
    public class AvatarJointBoneProvider<INDEXER, DATA> : AvatarJointBoneProviderBase, IJointProvider<INDEXER, DATA> where INDEXER : System.Enum
    {
    }

    /// <summary>An avatar driven by tracking: its body from a pose provider, its hands and face when enabled.</summary>
    public class Avatar : MonoBehaviour
    {
        private AvatarJointBoneProviderBase poseProvider;
        private AvatarJointBoneProviderBase rightHandProvider;
        private AvatarJointBoneProviderBase leftHandProvider;

        [SerializeField] private TrackedParts tracked = TrackedParts.Body;

        public TrackedParts Tracked => tracked;

        /// <summary>Sets where the pose and the hands come from; null hand providers leave the hands untracked.</summary>
        public void SetAvatarProvider(AvatarJointBoneProviderBase pose, AvatarJointBoneProviderBase rightHand, AvatarJointBoneProviderBase leftHand)
        {
            poseProvider = pose;
            rightHandProvider = rightHand;
            leftHandProvider = leftHand;
        }

        public void EnableFace()
        {
            tracked |= TrackedParts.Face;
        }

        public void EnableHand()
        {
            tracked |= TrackedParts.Hands;
        }

        public void DisableHand()
        {
            tracked &= ~TrackedParts.Hands;
        }
    }

    /// <summary>The bones of an avatar that tracking drives.</summary>
    public class AvatarSkeleton : MonoBehaviour
    {
        [SerializeField] private List<Transform> bones = new List<Transform>();
        [SerializeField] private bool disableLowerBody;

        public List<Transform> GetBoneList => bones;

        public bool DisableLowerBody => disableLowerBody;

        /// <summary>Takes the bone list of another skeleton, each bone replaced by the one of the same name under this skeleton (null where there is none).</summary>
        public void MapBoneList(List<Transform> sourceBones)
        {
            var mapped = new List<Transform>();
            if (sourceBones != null)
            {
                foreach (var bone in sourceBones)
                {
                    mapped.Add(bone == null ? null : FindByName(transform, bone.name));
                }
            }
            bones = mapped;
        }

        public void SetDisableLowerBody(bool disable)
        {
            disableLowerBody = disable;
        }

        private static Transform FindByName(Transform root, string name)
        {
            if (root.name == name) return root;
            for (int i = 0; i < root.childCount; i++)
            {
                var found = FindByName(root.GetChild(i), name);
                if (found != null) return found;
            }
            return null;
        }
    }

    /// <summary>Steadies the tracked hands: how fast their orientation follows, and the least weight of the tracked pose.</summary>
    public class HolisticHandsModifier : MonoBehaviour
    {
        [SerializeField] private float minimumPoseBlend;
        [SerializeField] private float handOrientationFrequency = 1f;

        public float MinimumPoseBlend
        {
            get => minimumPoseBlend;
            set => minimumPoseBlend = value;
        }

        public float HandOrientationFrequency
        {
            get => handOrientationFrequency;
            set => handOrientationFrequency = value;
        }
    }

    /// <summary>A tracked hand: how far each finger is bent, 0 (open) to 1 (closed).</summary>
    public class HandPuppet : MonoBehaviour
    {
        public float ThumbBendWeight { get; set; }
        public float IndexBendWeight { get; set; }
        public float MiddleBendWeight { get; set; }
        public float RingBendWeight { get; set; }
        public float PinkyBendWeight { get; set; }
    }

    /// <summary>Puts tracked landmarks on the avatar's body.</summary>
    public class PosePuppet : MonoBehaviour
    {
        private bool calibrated;

        /// <summary>Drops the calibration, so the next tracked pose becomes the new rest pose.</summary>
        public void RecalibrateLandmarks()
        {
            calibrated = false;
        }
    }

    /// <summary>The tracking debug menus.</summary>
    public class DebugMenus : MonoBehaviour
    {
    }
}
