// Stand-in for Animancer: the component that plays clips and transitions with cross-fades; its states advance each frame between Update and LateUpdate and pose the object.
using System.Linq;
using UnityEngine;

namespace Animancer
{
    public class AnimancerComponent : MonoBehaviour
    {
        private AnimancerPlayable playable;

        public AnimancerPlayable Playable => playable ??= new AnimancerPlayable(this);

        public AnimancerStateDictionary States => Playable.States;

        private void OnEnable()
        {
            AnimancerPlayable.Register(Playable);
        }

        private void OnDisable()
        {
            AnimancerPlayable.Unregister(Playable);
        }

        /// <summary>Plays the clip at once at full weight, stopping the others; a state already playing keeps its time.</summary>
        public AnimancerState Play(AnimationClip clip)
        {
            return Play(clip, 0f, FadeMode.FixedSpeed);
        }

        public AnimancerState Play(AnimationClip clip, float fadeDuration, FadeMode mode = FadeMode.FixedSpeed)
        {
            var state = Playable.GetOrCreate(clip);
            StartFade(state, fadeDuration, mode);
            return state;
        }

        /// <summary>Plays the transition's clip, its state taking the transition's events.</summary>
        public AnimancerState Play(ClipTransition transition, float fadeDuration, FadeMode mode = FadeMode.FixedSpeed)
        {
            var state = Playable.GetOrCreate(transition.Clip);
            state.Events = transition.Events;
            StartFade(state, fadeDuration, mode);
            return state;
        }

        /// <summary>Stops every state and rewinds it to the start.</summary>
        public void Stop()
        {
            Playable.Stop();
        }

        /// <summary>Whether the graph runs and some state is playing.</summary>
        public bool IsPlaying()
        {
            return Playable.IsGraphPlaying && Playable.All.Any(s => s.IsPlaying);
        }

        private void StartFade(AnimancerState state, float fadeDuration, FadeMode mode)
        {
            bool normalized = mode == FadeMode.NormalizedSpeed || mode == FadeMode.NormalizedDuration || mode == FadeMode.NormalizedFromStart;
            bool fromStart = mode == FadeMode.FromStart || mode == FadeMode.NormalizedFromStart;
            bool bySpeed = mode == FadeMode.FixedSpeed || mode == FadeMode.NormalizedSpeed;
            float duration = normalized ? fadeDuration * state.Length : fadeDuration;

            Playable.IsGraphPlaying = true;
            if (fromStart)
            {
                state.Time = 0f;
            }
            state.IsPlaying = true;
            state.TargetWeight = 1f;
            Playable.Current = state;

            foreach (var other in Playable.All)
            {
                if (other == state) continue;
                other.TargetWeight = 0f;
                if (duration <= 0f || other.Weight <= 0f)
                {
                    other.Weight = 0f;
                    other.FadeSpeed = 0f;
                    other.IsPlaying = false;
                }
                else
                {
                    other.FadeSpeed = bySpeed ? 1f / duration : other.Weight / duration;
                }
            }

            if (duration <= 0f)
            {
                state.Weight = 1f;
                state.FadeSpeed = 0f;
            }
            else
            {
                state.FadeSpeed = bySpeed ? 1f / duration : Mathf.Max(1f - state.Weight, 0f) / duration;
                if (state.FadeSpeed <= 0f) state.Weight = 1f;
            }
        }
    }
}
