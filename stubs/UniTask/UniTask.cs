// Stand-in for UniTask (Cysharp.Threading.Tasks): awaitable tasks whose continuations, delays and waits run on the engine stand-in's player loop.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming { Update }

    /// <summary>The work that waits on the player loop: each entry runs once per frame until it reports it is done.</summary>
    internal static class LoopRunner
    {
        private static readonly object gate = new object();
        private static readonly List<(Func<bool> step, int frame)> items = new List<(Func<bool>, int)>();
        private static bool hooked;
        private static int mainThreadId = -1; // the thread that runs the frames, known from the first frame on

        static LoopRunner()
        {
            EngineHost.OnReset += () =>
            {
                lock (gate) { items.Clear(); hooked = false; mainThreadId = -1; }
            };
        }

        internal static bool OnMainThread => Thread.CurrentThread.ManagedThreadId == mainThreadId;

        /// <summary>Runs the step once per frame, from the next frame on, while it returns true.</summary>
        internal static void Add(Func<bool> step)
        {
            lock (gate)
            {
                items.Add((step, Time.frameCount));
                Hook();
            }
        }

        private static void Hook()
        {
            lock (gate)
            {
                if (hooked) return;
                hooked = true;
                EngineHost.OnFrame += Tick;
            }
        }

        /// <summary>Runs the action now when on the loop's thread, else (or before the first frame) at the start of the next frame.</summary>
        internal static void Post(Action action)
        {
            if (OnMainThread) action();
            else
            {
                Hook();
                EngineHost.Post(action);
            }
        }

        private static void Tick()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            (Func<bool> step, int frame)[] now;
            lock (gate) now = items.ToArray();
            foreach (var item in now)
            {
                if (item.frame >= Time.frameCount) continue;
                bool keep;
                try { keep = item.step(); }
                catch (Exception e)
                {
                    keep = false;
                    Debug.LogException(e);
                }
                if (!keep) lock (gate) items.Remove(item);
            }
        }
    }

    /// <summary>The state behind a pending task: its outcome and the continuations waiting for it.</summary>
    internal sealed class Promise<T>
    {
        private readonly object gate = new object();
        private int state; // 0 pending, 1 succeeded, 2 faulted, 3 canceled
        private T result;
        private ExceptionDispatchInfo error;
        private OperationCanceledException canceled;
        private List<Action> continuations;

        internal bool IsCompleted => Volatile.Read(ref state) != 0;

        internal bool IsFaulted => Volatile.Read(ref state) == 2;

        internal bool IsCanceled => Volatile.Read(ref state) == 3;

        internal bool TrySetResult(T value) => Complete(1, value, null, null);

        internal bool TrySetException(Exception e)
        {
            if (e is OperationCanceledException oce) return Complete(3, default, null, oce);
            return Complete(2, default, ExceptionDispatchInfo.Capture(e), null);
        }

        internal bool TrySetCanceled(CancellationToken token) => Complete(3, default, null, new OperationCanceledException(token));

        private bool Complete(int newState, T value, ExceptionDispatchInfo e, OperationCanceledException oce)
        {
            List<Action> run;
            lock (gate)
            {
                if (state != 0) return false;
                result = value;
                error = e;
                canceled = oce;
                Volatile.Write(ref state, newState);
                run = continuations;
                continuations = null;
            }
            if (run != null)
                LoopRunner.Post(() =>
                {
                    foreach (var c in run) c();
                });
            return true;
        }

        internal void OnCompleted(Action continuation)
        {
            lock (gate)
            {
                if (state == 0)
                {
                    (continuations ??= new List<Action>()).Add(continuation);
                    return;
                }
            }
            LoopRunner.Post(continuation);
        }

        internal T GetResult()
        {
            switch (Volatile.Read(ref state))
            {
                case 1: return result;
                case 2: error.Throw(); return default;
                case 3: throw canceled;
                default: throw new InvalidOperationException("The task has not completed yet.");
            }
        }

        internal Exception Exception => error?.SourceException ?? canceled;
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        internal readonly Promise<bool> promise;

        internal UniTask(Promise<bool> promise) { this.promise = promise; }

        public static readonly UniTask CompletedTask = default;

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTask task;

            internal Awaiter(UniTask task) { this.task = task; }

            public bool IsCompleted => task.promise == null || task.promise.IsCompleted;

            public void GetResult() => task.promise?.GetResult();

            public void OnCompleted(Action continuation)
            {
                if (task.promise == null) continuation();
                else task.promise.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }

        #region Factories

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);

        private static UniTask Canceled(CancellationToken token)
        {
            var p = new Promise<bool>();
            p.TrySetCanceled(token);
            return new UniTask(p);
        }

        /// <summary>Runs the step once per frame until it returns true (the task succeeds) or the token is cancelled.</summary>
        private static UniTask OnLoop(Func<bool> done, CancellationToken token)
        {
            if (token.IsCancellationRequested) return Canceled(token);
            var p = new Promise<bool>();
            if (token.CanBeCanceled) token.Register(() => p.TrySetCanceled(token));
            LoopRunner.Add(() =>
            {
                if (p.IsCompleted) return false;
                bool finished;
                try { finished = done(); }
                catch (Exception e)
                {
                    p.TrySetException(e);
                    return false;
                }
                if (finished) p.TrySetResult(true);
                return !finished;
            });
            return new UniTask(p);
        }

        /// <summary>Completes on the next frame of the player loop.</summary>
        public static UniTask Yield() => OnLoop(() => true, CancellationToken.None);

        /// <summary>Never completes; ends only as cancelled when the token is.</summary>
        public static UniTask Never(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested) return Canceled(cancellationToken);
            var p = new Promise<bool>();
            if (cancellationToken.CanBeCanceled) cancellationToken.Register(() => p.TrySetCanceled(cancellationToken));
            return new UniTask(p);
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => WaitForSeconds(millisecondsDelay / 1000f, ignoreTimeScale, delayTiming, cancellationToken);

        /// <summary>Completes on the first frame at which the given game time (or real time) has passed.</summary>
        public static UniTask WaitForSeconds(float duration, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            float start = ignoreTimeScale ? Time.unscaledTime : Time.time;
            return OnLoop(() => (ignoreTimeScale ? Time.unscaledTime : Time.time) - start + 1e-5f >= duration, cancellationToken);
        }

        /// <summary>Completes as soon as the predicate holds: at once if it already does, else on the first frame that finds it true.</summary>
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested) return Canceled(cancellationToken);
            try
            {
                if (predicate()) return CompletedTask;
            }
            catch (Exception e)
            {
                var failed = new Promise<bool>();
                failed.TrySetException(e);
                return new UniTask(failed);
            }
            return OnLoop(predicate, cancellationToken);
        }

        /// <summary>Completes when every task has; the first failure (in the order given) is rethrown.</summary>
        public static UniTask WhenAll(params UniTask[] tasks)
        {
            var p = new Promise<bool>();
            int left = tasks.Length;
            if (left == 0) return CompletedTask;
            var outcomes = new Exception[tasks.Length];
            for (int i = 0; i < tasks.Length; i++)
            {
                int index = i;
                var awaiter = tasks[i].GetAwaiter();
                void Done()
                {
                    try { awaiter.GetResult(); }
                    catch (Exception e) { outcomes[index] = e; }
                    if (Interlocked.Decrement(ref left) != 0) return;
                    foreach (var e in outcomes)
                        if (e != null)
                        {
                            p.TrySetException(e);
                            return;
                        }
                    p.TrySetResult(true);
                }
                if (awaiter.IsCompleted) Done();
                else awaiter.OnCompleted(Done);
            }
            return new UniTask(p);
        }

        /// <summary>Runs the action on a pool thread; the awaiting code goes on on the player loop.</summary>
        public static UniTask RunOnThreadPool(Action action, bool configureAwait = true, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested) return Canceled(cancellationToken);
            var p = new Promise<bool>();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    p.TrySetCanceled(cancellationToken);
                    return;
                }
                try
                {
                    action();
                    p.TrySetResult(true);
                }
                catch (Exception e) { p.TrySetException(e); }
            });
            return new UniTask(p);
        }

        /// <summary>Starts the function on a pool thread and hands back its result; the awaiting code goes on on the player loop.</summary>
        public static UniTask<T> RunOnThreadPool<T>(Func<UniTask<T>> func, bool configureAwait = true, CancellationToken cancellationToken = default)
        {
            var p = new Promise<T>();
            if (cancellationToken.IsCancellationRequested)
            {
                p.TrySetCanceled(cancellationToken);
                return new UniTask<T>(p);
            }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    p.TrySetCanceled(cancellationToken);
                    return;
                }
                try
                {
                    var awaiter = func().GetAwaiter();
                    void Done()
                    {
                        try { p.TrySetResult(awaiter.GetResult()); }
                        catch (Exception e) { p.TrySetException(e); }
                    }
                    if (awaiter.IsCompleted) Done();
                    else awaiter.OnCompleted(Done);
                }
                catch (Exception e) { p.TrySetException(e); }
            });
            return new UniTask<T>(p);
        }

        #endregion
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly Promise<T> promise;
        private readonly T result;

        public UniTask(T result)
        {
            this.result = result;
            promise = null;
        }

        internal UniTask(Promise<T> promise)
        {
            this.promise = promise;
            result = default;
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTask<T> task;

            internal Awaiter(UniTask<T> task) { this.task = task; }

            public bool IsCompleted => task.promise == null || task.promise.IsCompleted;

            public T GetResult() => task.promise == null ? task.result : task.promise.GetResult();

            public void OnCompleted(Action continuation)
            {
                if (task.promise == null) continuation();
                else task.promise.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    /// <summary>What an `async UniTaskVoid` method returns: nothing to await, only to forget.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }

    public static class UniTaskExtensions
    {
        /// <summary>Lets the task run on; a failure is logged (a cancellation is not).</summary>
        public static void Forget(this UniTask task)
        {
            var awaiter = task.GetAwaiter();
            void Observe()
            {
                try { awaiter.GetResult(); }
                catch (OperationCanceledException) { }
                catch (Exception e) { Debug.LogException(e); }
            }
            if (awaiter.IsCompleted) Observe();
            else awaiter.OnCompleted(Observe);
        }

        public static void Forget<T>(this UniTask<T> task)
        {
            var awaiter = task.GetAwaiter();
            void Observe()
            {
                try { awaiter.GetResult(); }
                catch (OperationCanceledException) { }
                catch (Exception e) { Debug.LogException(e); }
            }
            if (awaiter.IsCompleted) Observe();
            else awaiter.OnCompleted(Observe);
        }
    }

    #region Method builders

    internal interface IStateMachineRunner
    {
        Action MoveNext { get; }
    }

    internal sealed class StateMachineRunner<TStateMachine> : IStateMachineRunner where TStateMachine : IAsyncStateMachine
    {
        internal TStateMachine StateMachine;

        public Action MoveNext { get; }

        /// <summary>The method goes on on the loop's thread, also after awaiting a Task that ends on another thread (as the engine's synchronization context would have it).</summary>
        internal static StateMachineRunner<TStateMachine> For(TStateMachine stateMachine) => new StateMachineRunner<TStateMachine> { StateMachine = stateMachine };

        internal StateMachineRunner()
        {
            Action direct = () => StateMachine.MoveNext();
            MoveNext = () => LoopRunner.Post(direct);
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private Promise<bool> promise;
        private IStateMachineRunner runner;
        private Exception syncError;

        public static AsyncUniTaskMethodBuilder Create() => default;

        public UniTask Task
        {
            get
            {
                if (promise != null) return new UniTask(promise);
                if (syncError == null) return UniTask.CompletedTask;
                promise = new Promise<bool>();
                promise.TrySetException(syncError);
                return new UniTask(promise);
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult() => promise?.TrySetResult(true);

        public void SetException(Exception exception)
        {
            if (promise != null) promise.TrySetException(exception);
            else syncError = exception;
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise<bool>();
            runner ??= StateMachineRunner<TStateMachine>.For(stateMachine);
            awaiter.OnCompleted(runner.MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise<bool>();
            runner ??= StateMachineRunner<TStateMachine>.For(stateMachine);
            awaiter.UnsafeOnCompleted(runner.MoveNext);
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private Promise<T> promise;
        private IStateMachineRunner runner;
        private Exception syncError;
        private bool hasResult;
        private T result;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;

        public UniTask<T> Task
        {
            get
            {
                if (promise != null) return new UniTask<T>(promise);
                if (hasResult) return new UniTask<T>(result);
                promise = new Promise<T>();
                if (syncError != null) promise.TrySetException(syncError);
                return new UniTask<T>(promise);
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult(T value)
        {
            if (promise != null) promise.TrySetResult(value);
            else
            {
                hasResult = true;
                result = value;
            }
        }

        public void SetException(Exception exception)
        {
            if (promise != null) promise.TrySetException(exception);
            else syncError = exception;
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise<T>();
            runner ??= StateMachineRunner<TStateMachine>.For(stateMachine);
            awaiter.OnCompleted(runner.MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise<T>();
            runner ??= StateMachineRunner<TStateMachine>.For(stateMachine);
            awaiter.UnsafeOnCompleted(runner.MoveNext);
        }
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        private IStateMachineRunner runner;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult() { }

        /// <summary>Nobody awaits an `async UniTaskVoid`, so a failure is logged (a cancellation is not).</summary>
        public void SetException(Exception exception)
        {
            if (exception is OperationCanceledException) return;
            Debug.LogException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            runner ??= StateMachineRunner<TStateMachine>.For(stateMachine);
            awaiter.OnCompleted(runner.MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            runner ??= StateMachineRunner<TStateMachine>.For(stateMachine);
            awaiter.UnsafeOnCompleted(runner.MoveNext);
        }
    }

    #endregion
}
