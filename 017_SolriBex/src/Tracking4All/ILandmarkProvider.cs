using System.Collections.Generic;
using Tracking4All.Enum;
using UnityEngine;

namespace Tracking4All
{
    public interface ILandmarkProvider<INDEXER> : IProvider<INDEXER,Landmark> where INDEXER : System.Enum
    {
        /// <summary>
        /// new hides any same-named inherited member, so subscribing through an IProvider-typed
        /// reference binds to the base event, not this one.
        /// </summary>
        new event GroupUpdated OnLandmarksUpdated;
        new event GroupUpdated OnLandmarksStopped;
    }

    public interface IPoseJointProvider<INDEXER> : IJointProvider<INDEXER,PoseJoint> where INDEXER : System.Enum
    {
        /// <summary>
        /// Dictionary indexer lookup throws for a joint with no entry; use TryGetValue where
        /// coverage is partial.
        /// </summary>
        Dictionary<INDEXER, HumanBodyBones> HumanMapping { get; }

        new event GroupUpdated OnJointsUpdated;
    }

    public interface IHandJointProvider<INDEXER> : IJointProvider<INDEXER,HandJoint> where INDEXER : System.Enum
    {
        new event GroupUpdated OnJointsUpdated;
    }
    public interface INormalizedLandmarkProvider<INDEXER> : IProvider<INDEXER,NormalizedLandmark> where INDEXER : System.Enum
    {
        new event GroupUpdated OnNormalizedLandmarksUpdated;
        new event GroupUpdated OnNormalizedLandmarksStopped;
    }   
}
