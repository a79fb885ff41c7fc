using UnityEngine;

namespace Tracking4All
{
    public interface ISkeletonJointDriver
    {
        void Initialize(Transform jointAbsoluteParent, HumanBodyBones bone);

        /// <summary>
        /// Receives the whole AvatarSkeleton, so one call can read any bone, not only its own.
        /// </summary>
        void Update(AvatarSkeleton skeleton);

        void Dispose();
    }
}
