// Stand-in for More Effective Coroutines (MEC): IEnumerator<float> coroutines stepped on the engine stand-in's player loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    /// <summary>Which clock a coroutine runs on: game time, or real time (not scaled).</summary>
    public enum Segment { Update, RealtimeUpdate }

    /// <summary>Names one coroutine started by Timing.RunCoroutine.</summary>
    public struct CoroutineHandle : IEquatable<CoroutineHandle>
    {
        private readonly int id;

        internal CoroutineHandle(int id) { this.id = id; }

        internal int Id => id;

        /// <summary>True while the coroutine has not ended or been killed.</summary>
        public bool IsRunning => id != 0 && Timing.IsRunning(id);

        public bool IsValid => id != 0;

        public bool Equals(CoroutineHandle other) => id == other.id;

        public override bool Equals(object obj) => obj is CoroutineHandle other && Equals(other);

        public override int GetHashCode() => id;

        public static bool operator ==(CoroutineHandle a, CoroutineHandle b) => a.id == b.id;

        public static bool operator !=(CoroutineHandle a, CoroutineHandle b) => a.id != b.id;
    }

    /// <summary>
    /// Runs coroutines that yield floats: a time (from WaitForSeconds) to wait until, WaitForOneFrame (or any past time)
    /// for the next frame, or WaitUntilTrue's marker. A coroutine runs up to its first yield at once, then once per frame.
    /// </summary>
    public static class Timing
    {
        private sealed class Routine
        {
            internal int Id;
            internal IEnumerator<float> Body;
            internal Segment Segment;
            internal float ResumeAt = float.NegativeInfinity;
            internal Func<bool> Until;
            internal bool Done;
            internal int SteppedFrame = -1;
        }

        private static readonly List<Routine> routines = new List<Routine>();
        private static Func<bool> pendingUntil;
        private static Segment currentSegment = Segment.Update;
        private static int nextId;
        private static bool hooked;

        static Timing()
        {
            EngineHost.OnReset += () =>
            {
                foreach (var r in routines) r.Done = true;
                routines.Clear();
                hooked = false;
                pendingUntil = null;
            };
        }

        /// <summary>Yield this to go on in the next frame.</summary>
        public static float WaitForOneFrame => float.NegativeInfinity;

        /// <summary>The clock of the coroutine that is running (game time outside of one).</summary>
        public static float LocalTime => currentSegment == Segment.RealtimeUpdate ? Time.unscaledTime : Time.time;

        public static float DeltaTime => currentSegment == Segment.RealtimeUpdate ? Time.unscaledDeltaTime : Time.deltaTime;

        /// <summary>Yield this to go on once the given seconds have passed on the coroutine's clock.</summary>
        public static float WaitForSeconds(float waitTime) => LocalTime + waitTime;

        /// <summary>Yield this to go on in the first frame in which the function returns true.</summary>
        public static float WaitUntilTrue(Func<bool> evaluatorFunc)
        {
            pendingUntil = evaluatorFunc;
            return float.NaN;
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine) => RunCoroutine(coroutine, Segment.Update);

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment)
        {
            if (coroutine == null) return default;
            var routine = new Routine { Id = ++nextId, Body = coroutine, Segment = segment };
            routines.Add(routine);
            if (!hooked)
            {
                hooked = true;
                EngineHost.OnFrame += Tick;
            }
            Step(routine);
            return new CoroutineHandle(routine.Id);
        }

        /// <summary>Stops the coroutine; returns 1 if it was running, else 0.</summary>
        public static int KillCoroutines(CoroutineHandle handle)
        {
            var routine = routines.Find(r => r.Id == handle.Id && !r.Done);
            if (routine == null) return 0;
            routine.Done = true;
            routines.Remove(routine);
            return 1;
        }

        internal static bool IsRunning(int id) => routines.Exists(r => r.Id == id && !r.Done);

        private static void Tick()
        {
            foreach (var routine in routines.ToArray())
            {
                if (routine.Done || routine.SteppedFrame == Time.frameCount) continue;
                var saved = currentSegment;
                currentSegment = routine.Segment;
                bool ready;
                try { ready = routine.Until != null ? routine.Until() : LocalTime + 1e-5f >= routine.ResumeAt; }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(routine);
                    if (EngineHost.ThrowExceptions) throw;
                    continue;
                }
                finally { currentSegment = saved; }
                if (ready) Step(routine);
            }
        }

        private static void Step(Routine routine)
        {
            var saved = currentSegment;
            currentSegment = routine.Segment;
            routine.Until = null;
            routine.SteppedFrame = Time.frameCount;
            pendingUntil = null;
            try
            {
                if (!routine.Body.MoveNext())
                {
                    Finish(routine);
                    return;
                }
                float next = routine.Body.Current;
                if (float.IsNaN(next) && pendingUntil != null)
                {
                    routine.Until = pendingUntil;
                    pendingUntil = null;
                }
                else routine.ResumeAt = next;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Finish(routine);
                if (EngineHost.ThrowExceptions) throw;
            }
            finally { currentSegment = saved; }
        }

        private static void Finish(Routine routine)
        {
            routine.Done = true;
            routines.Remove(routine);
        }
    }

}

/// <summary>In the global namespace, so that CancelWith is found wherever MEC is named in full (MEC.Timing...).</summary>
public static class MECExtensionMethods
{
    /// <summary>Ends the coroutine once the game object is destroyed or inactive.</summary>
    public static IEnumerator<float> CancelWith(this IEnumerator<float> coroutine, GameObject gameObject)
    {
        while (gameObject != null && gameObject.activeInHierarchy && coroutine.MoveNext())
            yield return coroutine.Current;
    }
}
