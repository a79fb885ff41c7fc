/*
 * Makes each child of a root transform trail whichever of up to two leader transforms was nearer
 * when Init ran, keeping the offset it then had in that leader's local space. Init captures these
 * pairings and enables updates. LateUpdate then eases each follower toward its leader's current
 * offset point every frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VelreLin.Utility.Runtime.Movement
{
    public class SmoothFollower : VelreLinUtilityRuntimeBase
    {
        [Header("References")]
        [SerializeField] private Transform leader1;
        [SerializeField] private Transform leader2;
        [SerializeField] private Transform followerRoot;

        [Header("Follow Settings")]
        [SerializeField] private float smoothTime = 0.2f;

        /// <summary>
        /// Built by Init and holds per-follower velocity between frames.
        /// </summary>
        private readonly List<BubbleFollower> followers = new List<BubbleFollower>();
        private bool isInitialized;

        [System.Serializable]
        private class BubbleFollower
        {
            public Transform followerTransform;
            public Transform targetLeader;
            public Vector3 initialLocalOffset;
            /// <summary>
            /// SmoothDamp state, carried from frame to frame per follower and starting at zero.
            /// </summary>
            public Vector3 velocity;
        }

        private void LateUpdate()
        {
            // Until Init finds at least one child to pair, nothing moves.
            if (!isInitialized)
                return;

            foreach (var follower in followers)
            {
                if (follower.followerTransform == null || follower.targetLeader == null)
                    continue;

                // The offset is in the leader's local space, so the leader's rotation and scale
                // carry the follower. For example, an offset of (0,1,0) on a leader rotated 90°
                // about Z lands at leader position plus (-1,0,0).
                Vector3 desiredPosition = follower.targetLeader.TransformPoint(follower.initialLocalOffset);
                follower.followerTransform.position = Vector3.SmoothDamp(
                    follower.followerTransform.position,
                    desiredPosition,
                    ref follower.velocity,
                    smoothTime
                );
            }
        }

        public override void Init()
        {
            base.Init();

            if (followerRoot == null)
            {
                Debug.LogWarning("Mandatory 'followerRoot' not set in inspector.");
                return;
            }

            if (leader1 == null)
            {
                Debug.LogWarning("Mandatory 'Leader1' not asigned.");
                return;
            }

            if (leader2 == null)
            {
                Debug.Log("Optional 'Leader2' not asigned");
            }

            // Clearing lets a repeat Init rebuild the list instead of adding duplicates.
            followers.Clear();

            foreach (Transform child in followerRoot)
            {
                Transform closestLeader = GetClosestLeader(child.position);
                if (closestLeader != null)
                {
                    var follower = new BubbleFollower
                    {
                        followerTransform = child,
                        targetLeader = closestLeader,
                        initialLocalOffset = closestLeader.InverseTransformPoint(child.position)
                    };
                    followers.Add(follower);
                }
            }

            // A root with no children leaves updates disabled.
            isInitialized = followers.Count > 0;
        }

        public override void SetTransform1(Transform tr)
        {
            base.SetTransform1(tr);
            // Existing followers keep the leader they were paired with until Init runs again.
            leader1 = tr;
        }

        public override void SetTransform2(Transform tr)
        {
            base.SetTransform2(tr);
            leader2 = tr;
        }

        private Transform GetClosestLeader(Vector3 referencePosition)
        {
            float dist1 = leader1 != null ? Vector3.Distance(referencePosition, leader1.position) : float.MaxValue;
            float dist2 = leader2 != null ? Vector3.Distance(referencePosition, leader2.position) : float.MaxValue;

            // Ties go to leader1. A missing leader counts as float.MaxValue, so with leader2 unset
            // every child picks leader1.
            return dist1 <= dist2 ? leader1 : leader2;
        }
    }
}
