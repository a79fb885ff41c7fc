// Stand-in for Animancer: the playing state of one clip (time, speed, weight, fade and events), advanced each frame on the player loop.
using UnityEngine;

namespace Animancer
{
    public class AnimancerState
    {
        private readonly AnimancerPlayable owner;
        private float time;
        private bool endRaised;
        private AnimancerEvent.Sequence events;

        internal AnimancerState(AnimancerPlayable owner, object key, AnimationClip clip)
        {
            this.owner = owner;
            Key = key;
            Clip = clip;
        }

        /// <summary>What the state is found by in AnimancerComponent.States: its clip.</summary>
        public object Key { get; }

        public AnimationClip Clip { get; }

        public float Length => Clip != null ? Clip.length : 0f;

        public bool IsPlaying { get; set; }

        public float Speed { get; set; } = 1f;

        public float Weight { get; internal set; }

        internal float TargetWeight { get; set; }

        /// <summary>Weight change per second while fading; 0 when not fading.</summary>
        internal float FadeSpeed { get; set; }

        public bool IsDestroyed { get; private set; }

        /// <summary>Seconds since the start of the clip; it keeps growing past the end (looping clips repeat when sampled).</summary>
        public float Time
        {
            get => time;
            set
            {
                time = value;
                endRaised = false;
            }
        }

        /// <summary>Time as a fraction of the length; a clip without length counts as at its end.</summary>
        public float NormalizedTime
        {
            get => Length > 0f ? time / Length : 1f;
            set => Time = value * Length;
        }

        public AnimancerEvent.Sequence Events
        {
            get => events ??= new AnimancerEvent.Sequence();
            set => events = value;
        }

        public void Destroy()
        {
            if (IsDestroyed) return;
            IsDestroyed = true;
            IsPlaying = false;
            Weight = 0f;
            owner.Remove(this);
        }

        /// <summary>Moves the weight toward its target, then the time by deltaTime, raising the events passed.</summary>
        internal void Advance(float deltaTime)
        {
            if (FadeSpeed > 0f)
            {
                Weight = Mathf.MoveTowards(Weight, TargetWeight, FadeSpeed * deltaTime);
                if (Mathf.Approximately(Weight, TargetWeight))
                {
                    Weight = TargetWeight;
                    FadeSpeed = 0f;
                    if (Weight <= 0f) IsPlaying = false;
                }
            }

            if (!IsPlaying || IsDestroyed) return;

            float before = NormalizedTime;
            time += deltaTime * Speed;
            float after = NormalizedTime;

            if (events != null)
            {
                events.RaiseBetween(before, after);
            }

            if (!endRaised && after >= 1f && Speed >= 0f && !IsDestroyed)
            {
                endRaised = true;
                if (events != null)
                {
                    AnimancerPlayable.Raise(events.OnEnd);
                }
            }
        }

        /// <summary>Poses the object at this state's time.</summary>
        internal void Sample(GameObject target)
        {
            if (Clip == null || target == null) return;
            float at = time;
            if (Clip.isLooping && Length > 0f)
            {
                at = Mathf.Repeat(time, Length);
            }
            else if (Length > 0f)
            {
                at = Mathf.Clamp(time, 0f, Length);
            }
            Clip.SampleAnimation(target, at);
        }
    }
}
