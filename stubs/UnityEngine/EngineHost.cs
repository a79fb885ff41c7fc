// Stand-in for the Unity engine's player loop: frames, Start/Update/LateUpdate, coroutines, Invoke, Destroy and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's handle on the player loop: the scene's roots, and the frames that the host (start/ or a test) runs.
    /// Time advances by a fixed step each frame, so runs are repeatable.
    /// </summary>
    public static class EngineHost
    {
        private static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly List<MonoBehaviour> tracked = new List<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        private static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        private static readonly List<Action> mainThreadQueue = new List<Action>();

        /// <summary>Called once per frame after Update: stand-ins that run work over time (tweens, delays) hook here.</summary>
        public static event Action OnFrame;

        /// <summary>Raised at the end of Reset (it survives Reset): stand-ins that keep work over time drop it here.</summary>
        public static event Action OnReset;

        /// <summary>When set, an exception thrown by a component's message is rethrown to the host, not only logged.</summary>
        public static bool ThrowExceptions { get; set; }

        public static bool QuitRequested { get; internal set; }

        /// <summary>Outside work in flight (web requests): while there is some, RunUntil gives it time between frames.</summary>
        internal static int PendingIo;

        /// <summary>A fixed frame step, in seconds.</summary>
        public static float FrameStep { get; set; } = 0.02f;

        public static IEnumerable<GameObject> Roots => roots.Where(r => !r.destroyed).ToArray();

        internal static void AddRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }

        internal static void RemoveRoot(GameObject go) => roots.Remove(go);

        /// <summary>
        /// Makes an object that the host built inactive an asset, as a prefab is: out of the scene, active in itself,
        /// its components not awoken; Instantiate gives live copies of it.
        /// </summary>
        public static GameObject Prefab(GameObject go)
        {
            roots.Remove(go);
            go.SetActiveSilently(true);
            return go;
        }

        internal static void Track(MonoBehaviour mb) { if (!tracked.Contains(mb)) tracked.Add(mb); }

        /// <summary>Destroys every object and clears the loop, so that the next run starts from an empty scene.</summary>
        public static void Reset()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(new LoopContext());
            foreach (var r in roots.ToArray()) Object.DestroyImmediate(r);
            roots.Clear();
            tracked.Clear();
            started.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            lock (mainThreadQueue) mainThreadQueue.Clear();
            OnFrame = null;
            QuitRequested = false;
            Lifecycle.Reset();
            Time.Reset();
            Input.ResetInputAxes();
            OnReset?.Invoke();
        }

        /// <summary>Runs an action on the loop's thread at the start of the next frame.</summary>
        public static void Post(Action action) { lock (mainThreadQueue) mainThreadQueue.Add(action); }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var root in Roots)
                foreach (var go in root.SelfAndDescendants(includeInactive))
                {
                    if (type.IsInstanceOfType(go)) yield return go;
                    foreach (var c in go.AllComponents)
                        if (type.IsInstanceOfType(c) && !c.destroyed && (includeInactive || !(c is Behaviour b) || b.enabled)) yield return c;
                }
        }

        /// <summary>Runs the given number of frames.</summary>
        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++) Frame();
        }

        /// <summary>Runs frames until the condition holds or maxFrames have run; returns whether it holds.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 3000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                if (QuitRequested) return condition();
                Frame();
                if (PendingIo > 0 || roots.Count == 0 && coroutines.Count == 0) System.Threading.Thread.Sleep(1);
            }
            return condition();
        }

        /// <summary>One frame of the player loop.</summary>
        public static void Frame()
        {
            if (!(System.Threading.SynchronizationContext.Current is LoopContext)) System.Threading.SynchronizationContext.SetSynchronizationContext(new LoopContext());
            Time.Advance(FrameStep);
            Action[] posted;
            lock (mainThreadQueue) { posted = mainThreadQueue.ToArray(); mainThreadQueue.Clear(); }
            foreach (var a in posted) Guard(a);

            var live = tracked.Where(mb => !mb.destroyed && Lifecycle.IsEnabled(mb)).ToArray();
            foreach (var mb in live)
            {
                if (started.Contains(mb) || mb.destroyed || !Lifecycle.IsEnabled(mb)) continue;
                started.Add(mb);
                Lifecycle.Call(mb, "Start");
            }
            live = tracked.Where(mb => !mb.destroyed && Lifecycle.IsEnabled(mb) && started.Contains(mb)).ToArray();
            foreach (var mb in live) if (Lifecycle.IsEnabled(mb)) Lifecycle.Call(mb, "FixedUpdate");
            foreach (var mb in live) if (Lifecycle.IsEnabled(mb)) Lifecycle.Call(mb, "Update");
            StepCoroutines(Phase.Update);
            StepInvokes();
            OnFrame?.Invoke();
            foreach (var mb in live) if (Lifecycle.IsEnabled(mb)) Lifecycle.Call(mb, "LateUpdate");
            StepCoroutines(Phase.EndOfFrame);
            ProcessDestroyQueue();
            tracked.RemoveAll(mb => mb.destroyed);
        }

        /// <summary>As in the engine, an await in the loop's code resumes on the loop's thread, at the next frame.</summary>
        private sealed class LoopContext : System.Threading.SynchronizationContext
        {
            public override void Post(System.Threading.SendOrPostCallback d, object state) => EngineHost.Post(() => d(state));

            public override System.Threading.SynchronizationContext CreateCopy() => this;
        }

        private static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                Debug.LogException(e);
                if (ThrowExceptions) throw;
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay) => destroyQueue.Add((obj, Time.time + delay));

        private static void ProcessDestroyQueue()
        {
            var due = destroyQueue.Where(d => d.at <= Time.time + 1e-5f).ToArray();
            foreach (var d in due)
            {
                destroyQueue.Remove(d);
                if (d.obj) d.obj.DestroyNow();
            }
        }

        #region Coroutines

        internal enum Phase { Update, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            co.Step(Phase.Update, true);
            return co;
        }

        internal static void StopCoroutine(Coroutine co) { co.Finish(); coroutines.Remove(co); }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines.Where(c => c.Owner == owner && c.Root == routine).ToArray()) StopCoroutine(co);
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            // As in the engine, only the coroutines that were started by the method's name.
            foreach (var co in coroutines.Where(c => c.Owner == owner && c.MethodName == methodName).ToArray()) StopCoroutine(co);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => c.Owner == owner).ToArray()) StopCoroutine(co);
        }

        private static void StepCoroutines(Phase phase)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.Done) { coroutines.Remove(co); continue; }
                if (co.Owner == null || co.Owner.gameObject == null || !co.Owner.gameObject.activeInHierarchy)
                {
                    co.Finish();
                    coroutines.Remove(co);
                    continue;
                }
                co.Step(phase, false);
                if (co.Done) coroutines.Remove(co);
            }
        }

        #endregion

        #region Invoke

        private class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float At;
            public float Repeat;
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat) =>
            invokes.Add(new InvokeEntry { Owner = owner, Method = method, At = Time.time + time, Repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            invokes.RemoveAll(i => i.Owner == (object)owner && (method == null || i.Method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            invokes.Any(i => i.Owner == (object)owner && (method == null || i.Method == method));

        private static void StepInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (inv.At > Time.time + 1e-5f) continue;
                if (!inv.Owner) { invokes.Remove(inv); continue; }
                if (inv.Repeat > 0) inv.At += inv.Repeat; else invokes.Remove(inv);
                var m = Lifecycle.FindMethod(inv.Owner.GetType(), inv.Method, 0);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + inv.Owner.GetType().Name + "." + inv.Method + " couldn't be called."); continue; }
                Guard(() =>
                {
                    try { m.Invoke(inv.Owner, null); }
                    catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                });
            }
        }

        #endregion
    }

    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingOn;
        private float resumeAt = -1f;

        internal MonoBehaviour Owner { get; }
        internal IEnumerator Root { get; }
        internal bool Done { get; private set; }
        internal string MethodName { get; set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Root = routine;
            stack.Push(routine);
        }

        internal void Finish() { Done = true; stack.Clear(); }

        private bool Waiting(EngineHost.Phase phase)
        {
            switch (waitingOn)
            {
                case null: return false;
                case WaitForEndOfFrame _: return phase != EngineHost.Phase.EndOfFrame;
                case WaitForSeconds _:
                case WaitForSecondsRealtime _: return Time.time + 1e-5f < resumeAt;
                case CustomYieldInstruction c: return c.keepWaiting;
                case Coroutine co: return !co.Done;
                case AsyncOperation op: return !op.isDone;
                case System.Threading.Tasks.Task t: return !t.IsCompleted;
                default: return false;
            }
        }

        internal void Step(EngineHost.Phase phase, bool first)
        {
            if (Done) return;
            if (!first)
            {
                if (waitingOn is WaitForEndOfFrame ? phase != EngineHost.Phase.EndOfFrame : phase != EngineHost.Phase.Update) return;
                if (Waiting(phase)) return;
            }
            waitingOn = null;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    if (EngineHost.ThrowExceptions) throw;
                    return;
                }
                // The routine may have stopped its own coroutine meanwhile (StopAllCoroutines from inside it).
                if (Done) return;
                if (!moved) { stack.Pop(); continue; }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction)) { stack.Push(nested); continue; }
                waitingOn = current;
                if (current is WaitForSeconds ws) resumeAt = Time.time + ws.seconds;
                else if (current is WaitForSecondsRealtime wr) resumeAt = Time.time + wr.waitTime;
                return;
            }
            Done = true;
        }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float until;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.time + time; }
        public override bool keepWaiting => Time.time + 1e-5f < until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public partial class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> completedHandlers;
        private bool completedRaised;

        public virtual bool isDone { get; protected internal set; }
        public virtual float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone && completedRaised) value(this);
                else { completedHandlers += value; EnsureWatched(); }
            }
            remove => completedHandlers -= value;
        }

        private bool watched;

        private void EnsureWatched()
        {
            if (watched) return;
            watched = true;
            void Check()
            {
                if (!isDone) return;
                EngineHost.OnFrame -= Check;
                RaiseCompleted();
            }
            EngineHost.OnFrame += Check;
        }

        protected internal void RaiseCompleted()
        {
            if (completedRaised) return;
            completedRaised = true;
            completedHandlers?.Invoke(this);
        }
    }

    public static partial class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => time;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float smoothDeltaTime => deltaTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static double realtimeSinceStartupAsDouble => unscaledTime;
        public static double timeAsDouble => time;
        public static float timeSinceLevelLoad => time;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int captureFramerate { get; set; }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            deltaTime = step * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = 0; deltaTime = 0; unscaledTime = 0; unscaledDeltaTime = 0; frameCount = 0; timeScale = 1f;
        }
    }
}
