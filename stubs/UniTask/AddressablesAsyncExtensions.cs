// Stand-in for UniTask's Addressables binding: awaiting an AsyncOperationHandle on the player loop; a failed operation throws its exception.
using System;
using System.Threading;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Cysharp.Threading.Tasks
{
    public static class AddressablesAsyncExtensions
    {
        public static UniTask<T> ToUniTask<T>(this AsyncOperationHandle<T> handle, IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return new UniTask<T>(UnityAsyncExtensions.Watch(
                () => handle.IsDone,
                () =>
                {
                    if (handle.Status == AsyncOperationStatus.Failed) throw handle.OperationException ?? new Exception("Operation failed: " + handle.DebugName);
                    return handle.Result;
                },
                progress, () => handle.PercentComplete, cancellationToken, null));
        }

        public static UniTask<T>.Awaiter GetAwaiter<T>(this AsyncOperationHandle<T> handle) => handle.ToUniTask().GetAwaiter();
    }
}
