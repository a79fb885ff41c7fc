// Stand-in for Addressables' ResourceManager operations: handles whose operations finish on the engine stand-in's player loop.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    /// <summary>An operation that runs its work on the next frame of the player loop and then tells its listeners.</summary>
    internal sealed class ResourceOperation<T>
    {
        private Action<AsyncOperationHandle<T>> completed;
        private TaskCompletionSource<T> task;

        internal string DebugName;
        internal AsyncOperationStatus Status;
        internal T Result;
        internal Exception OperationException;
        internal bool IsDone;
        internal bool Released;

        internal ResourceOperation(string debugName) { DebugName = debugName; }

        internal void Succeed(T result)
        {
            Result = result;
            Finish(AsyncOperationStatus.Succeeded, null);
        }

        internal void Fail(Exception exception)
        {
            Debug.LogError(exception.Message);
            Finish(AsyncOperationStatus.Failed, exception);
        }

        private void Finish(AsyncOperationStatus status, Exception exception)
        {
            if (IsDone) return;
            Status = status;
            OperationException = exception;
            IsDone = true;
            if (task != null)
            {
                if (status == AsyncOperationStatus.Succeeded) task.TrySetResult(Result);
                else task.TrySetException(exception);
            }
            var handlers = completed;
            completed = null;
            // As in the engine, an exception in a completion callback is logged and leaves the operation as it ended.
            foreach (Action<AsyncOperationHandle<T>> handler in handlers?.GetInvocationList() ?? new Delegate[0])
            {
                try { handler(new AsyncOperationHandle<T>(this)); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    if (EngineHost.ThrowExceptions) throw;
                }
            }
        }

        internal void AddCompleted(Action<AsyncOperationHandle<T>> handler)
        {
            if (IsDone) handler?.Invoke(new AsyncOperationHandle<T>(this));
            else completed += handler;
        }

        internal void RemoveCompleted(Action<AsyncOperationHandle<T>> handler) => completed -= handler;

        internal Task<T> Task
        {
            get
            {
                if (task == null)
                {
                    task = new TaskCompletionSource<T>();
                    if (IsDone)
                    {
                        if (Status == AsyncOperationStatus.Succeeded) task.TrySetResult(Result);
                        else task.TrySetException(OperationException);
                    }
                }
                return task.Task;
            }
        }
    }

    public struct AsyncOperationHandle<TObject>
    {
        private readonly ResourceOperation<TObject> op;

        internal AsyncOperationHandle(ResourceOperation<TObject> op) { this.op = op; }

        private ResourceOperation<TObject> Op => op ?? throw new Exception("Attempting to use an invalid operation handle");

        public bool IsValid() => op != null && !op.Released;

        public bool IsDone => Op.IsDone;

        public AsyncOperationStatus Status => Op.Status;

        public TObject Result => Op.Result;

        public Exception OperationException => Op.OperationException;

        public float PercentComplete => Op.IsDone ? 1f : 0f;

        public string DebugName => op?.DebugName ?? "InvalidHandle";

        public Task<TObject> Task => Op.Task;

        /// <summary>Raised once the operation is done; a handler added after that is called at once.</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => Op.AddCompleted(value);
            remove => Op.RemoveCompleted(value);
        }

        internal void MarkReleased() => Op.Released = true;
    }
}
