// Stand-in for Animancer: a clip with its event sequence, set up in the inspector and played by AnimancerComponent.
using System;
using UnityEngine;

namespace Animancer
{
    [Serializable]
    public class ClipTransition
    {
        [SerializeField] private AnimationClip _Clip;
        [SerializeField] private AnimancerEvent.Sequence _Events;

        public AnimationClip Clip
        {
            get => _Clip;
            set => _Clip = value;
        }

        /// <summary>The events handed to the state each time this transition is played.</summary>
        public AnimancerEvent.Sequence Events => _Events ??= new AnimancerEvent.Sequence();
    }
}
