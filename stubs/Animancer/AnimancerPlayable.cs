// Stand-in for Animancer: the graph behind an AnimancerComponent, holding its states and running them on the player loop (EngineHost.OnFrame).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Animancer
{
    public class AnimancerPlayable
    {
        private static readonly List<AnimancerPlayable> live = new List<AnimancerPlayable>();

        private readonly AnimancerComponent component;
        private readonly List<AnimancerState> states = new List<AnimancerState>();

        internal AnimancerPlayable(AnimancerComponent component)
        {
            this.component = component;
            States = new AnimancerStateDictionary(this);
        }

        /// <summary>False after DestroyGraph, until the next Play.</summary>
        public bool IsGraphPlaying { get; internal set; } = true;

        internal AnimancerStateDictionary States { get; }

        internal AnimancerState Current { get; set; }

        internal IReadOnlyList<AnimancerState> All => states;

        /// <summary>Stops every state and rewinds it to the start.</summary>
        public void Stop()
        {
            foreach (var state in states)
            {
                state.IsPlaying = false;
                state.Weight = 0f;
                state.TargetWeight = 0f;
                state.FadeSpeed = 0f;
                state.Time = 0f;
            }
        }

        /// <summary>Destroys every state and halts the graph.</summary>
        public void DestroyGraph()
        {
            foreach (var state in states.ToArray())
            {
                state.Destroy();
            }
            Current = null;
            IsGraphPlaying = false;
        }

        internal AnimancerState Find(object key)
        {
            key = KeyOf(key);
            if (key == null) return null;
            return states.FirstOrDefault(s => ReferenceEquals(s.Key, key));
        }

        internal AnimancerState GetOrCreate(AnimationClip clip)
        {
            if (clip == null) throw new ArgumentNullException(nameof(clip), "There is no clip to play.");
            var state = Find(clip);
            if (state == null)
            {
                state = new AnimancerState(this, clip, clip);
                states.Add(state);
            }
            return state;
        }

        internal void Remove(AnimancerState state)
        {
            states.Remove(state);
            if (Current == state) Current = null;
        }

        /// <summary>A transition is found by its clip, so a clip played through a transition and on its own share one state.</summary>
        internal static object KeyOf(object key)
        {
            return key is ClipTransition transition ? transition.Clip : key;
        }

        internal static void Register(AnimancerPlayable playable)
        {
            if (!live.Contains(playable)) live.Add(playable);
            EngineHost.OnFrame -= StepAll;
            EngineHost.OnFrame += StepAll;
        }

        internal static void Unregister(AnimancerPlayable playable)
        {
            live.Remove(playable);
        }

        private static void StepAll()
        {
            foreach (var playable in live.ToArray())
            {
                if (playable.component == null)
                {
                    live.Remove(playable);
                    continue;
                }
                playable.Step(Time.deltaTime);
            }
        }

        private void Step(float deltaTime)
        {
            if (!IsGraphPlaying) return;
            foreach (var state in states.ToArray())
            {
                if (!state.IsDestroyed) state.Advance(deltaTime);
            }
            var shown = states.Where(s => s.Weight > 0f).OrderBy(s => s.Weight).ToArray();
            foreach (var state in shown)
            {
                state.Sample(component.gameObject);
            }
        }

        /// <summary>Runs an event callback; a throwing callback is logged (and rethrown when the host asks for it).</summary>
        internal static void Raise(Action callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                if (EngineHost.ThrowExceptions) throw;
            }
        }
    }

    /// <summary>The states of an AnimancerComponent, found by their clip (or the transition that plays it).</summary>
    public class AnimancerStateDictionary
    {
        private readonly AnimancerPlayable playable;

        internal AnimancerStateDictionary(AnimancerPlayable playable)
        {
            this.playable = playable;
        }

        /// <summary>The state played last, or null once it is destroyed.</summary>
        public AnimancerState Current => playable.Current;

        public bool TryGet(object key, out AnimancerState state)
        {
            state = playable.Find(key);
            return state != null;
        }

        /// <summary>Destroys the state of that clip (or transition); returns whether there was one.</summary>
        public bool Destroy(object key)
        {
            var state = playable.Find(key);
            if (state == null) return false;
            state.Destroy();
            return true;
        }
    }
}
