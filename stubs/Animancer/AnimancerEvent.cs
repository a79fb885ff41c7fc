// Stand-in for Animancer: the events a state raises as its time passes (named events and the end event).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Animancer
{
    /// <summary>A callback raised when a state's normalized time passes the event's time.</summary>
    public struct AnimancerEvent
    {
        /// <summary>
        /// The events of one state or transition: named events at set times (from the asset's data)
        /// and OnEnd, raised when the normalized time reaches 1.
        /// </summary>
        [Serializable]
        public class Sequence
        {
            [SerializeField] private List<float> times = new List<float>();
            [SerializeField] private List<string> names = new List<string>();
            [NonSerialized] private List<Action> callbacks = new List<Action>();

            /// <summary>Raised each time the state's normalized time reaches 1.</summary>
            public Action OnEnd { get; set; }

            /// <summary>The index of the event with that name, or -1.</summary>
            public int IndexOf(string name)
            {
                return names.IndexOf(name);
            }

            /// <summary>Gives the named event its callback; an unknown name throws, as there is no event to give it to.</summary>
            public void SetCallback(string name, Action callback)
            {
                int index = IndexOf(name);
                if (index < 0)
                {
                    throw new ArgumentException($"No event named '{name}' in this sequence.", nameof(name));
                }
                Callbacks[index] = callback;
            }

            private List<Action> Callbacks
            {
                get
                {
                    callbacks ??= new List<Action>();
                    while (callbacks.Count < times.Count) callbacks.Add(null);
                    return callbacks;
                }
            }

            /// <summary>Raises the named events whose time lies in (from, to], in order of time.</summary>
            internal void RaiseBetween(float from, float to)
            {
                if (times.Count == 0 || to <= from) return;
                var due = new List<int>();
                for (int i = 0; i < times.Count; i++)
                {
                    if (times[i] > from && times[i] <= to) due.Add(i);
                }
                due.Sort((a, b) => times[a].CompareTo(times[b]));
                foreach (int i in due)
                {
                    AnimancerPlayable.Raise(Callbacks[i]);
                }
            }
        }
    }
}
