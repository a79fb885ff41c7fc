// Stand-in for UniTask's engine bindings: awaiting AsyncOperation and web requests on the player loop, and the token cancelled when a component is destroyed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    /// <summary>Thrown when an awaited web request ends in a connection, protocol or data error.</summary>
    public class UnityWebRequestException : Exception
    {
        public UnityWebRequest UnityWebRequest { get; }
        public UnityWebRequest.Result Result { get; }
        public string Error { get; }
        public long ResponseCode { get; }

        public UnityWebRequestException(UnityWebRequest unityWebRequest)
            : base(unityWebRequest.error)
        {
            UnityWebRequest = unityWebRequest;
            Result = unityWebRequest.result;
            Error = unityWebRequest.error;
            ResponseCode = unityWebRequest.responseCode;
        }
    }

    public static class UnityAsyncExtensions
    {
        /// <summary>Polls the source once per frame; finish hands back the outcome once it is done.</summary>
        internal static Promise<T> Watch<T>(Func<bool> isDone, Func<T> finish, IProgress<float> progress, Func<float> percent, CancellationToken token, Action onCancel)
        {
            var p = new Promise<T>();
            if (token.IsCancellationRequested)
            {
                onCancel?.Invoke();
                p.TrySetCanceled(token);
                return p;
            }
            void Check()
            {
                try { p.TrySetResult(finish()); }
                catch (Exception e) { p.TrySetException(e); }
            }
            if (isDone())
            {
                Check();
                return p;
            }
            if (token.CanBeCanceled)
                token.Register(() =>
                {
                    if (p.IsCompleted) return;
                    LoopRunner.Post(() => onCancel?.Invoke());
                    p.TrySetCanceled(token);
                });
            LoopRunner.Add(() =>
            {
                if (p.IsCompleted) return false;
                if (progress != null && percent != null) progress.Report(percent());
                if (!isDone()) return true;
                Check();
                return false;
            });
            return p;
        }

        public static UniTask ToUniTask(this AsyncOperation asyncOperation, IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => new UniTask(Watch(() => asyncOperation.isDone, () => true, progress, () => asyncOperation.progress, cancellationToken, null));

        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation) => asyncOperation.ToUniTask().GetAwaiter();

        /// <summary>Completes with the request when it succeeds; a failed request throws UnityWebRequestException, a cancelled one is aborted.</summary>
        public static UniTask<UnityWebRequest> ToUniTask(this UnityWebRequestAsyncOperation asyncOperation, IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var request = asyncOperation.webRequest;
            return new UniTask<UnityWebRequest>(Watch(
                () => asyncOperation.isDone,
                () =>
                {
                    if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError
                        || request.result == UnityWebRequest.Result.DataProcessingError)
                        throw new UnityWebRequestException(request);
                    return request;
                },
                progress, () => asyncOperation.progress, cancellationToken, () => request.Abort()));
        }

        public static UniTask<UnityWebRequest>.Awaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation) => asyncOperation.ToUniTask().GetAwaiter();

        /// <summary>
        /// Awaits a coroutine-style enumerator (a WaitUntil, a routine...): its first step runs at once, the rest once per
        /// frame; it may yield null, WaitForSeconds, an AsyncOperation or a nested enumerator.
        /// </summary>
        public static UniTask.Awaiter GetAwaiter<T>(this T enumerator) where T : IEnumerator
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(enumerator);
            Func<bool> waiting = null;
            bool Advance()
            {
                if (waiting != null && waiting()) return false;
                waiting = null;
                while (stack.Count > 0)
                {
                    var top = stack.Peek();
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    switch (top.Current)
                    {
                        case WaitForSeconds ws:
                            float until = Time.time + ws.seconds;
                            waiting = () => Time.time + 1e-5f < until;
                            return false;
                        case AsyncOperation op:
                            waiting = () => !op.isDone;
                            return false;
                        case IEnumerator nested:
                            stack.Push(nested);
                            continue;
                        default:
                            return false;
                    }
                }
                return true;
            }
            var p = new Promise<bool>();
            try
            {
                if (Advance())
                {
                    p.TrySetResult(true);
                    return new UniTask(p).GetAwaiter();
                }
            }
            catch (Exception e)
            {
                p.TrySetException(e);
                return new UniTask(p).GetAwaiter();
            }
            LoopRunner.Add(() =>
            {
                bool done;
                try { done = Advance(); }
                catch (Exception e)
                {
                    p.TrySetException(e);
                    return false;
                }
                if (done) p.TrySetResult(true);
                return !done;
            });
            return new UniTask(p).GetAwaiter();
        }

        /// <summary>A token that is cancelled when the component's game object is destroyed.</summary>
        public static CancellationToken GetCancellationTokenOnDestroy(this Component component)
        {
            if (component == null) return new CancellationToken(true);
            var trigger = component.gameObject.GetComponent<AsyncDestroyTrigger>();
            if (trigger == null) trigger = component.gameObject.AddComponent<AsyncDestroyTrigger>();
            return trigger.CancellationToken;
        }
    }

    /// <summary>Added by GetCancellationTokenOnDestroy: cancels its token when its game object is destroyed.</summary>
    public sealed class AsyncDestroyTrigger : MonoBehaviour
    {
        private CancellationTokenSource source;

        public CancellationToken CancellationToken
        {
            get
            {
                if (source == null)
                {
                    source = new CancellationTokenSource();
                    // An object that never woke up gets no OnDestroy, so the loop also watches for the destroy.
                    LoopRunner.Add(() =>
                    {
                        if (this != null) return !source.IsCancellationRequested;
                        Cancel();
                        return false;
                    });
                }
                return source.Token;
            }
        }

        private void OnDestroy() => Cancel();

        private void Cancel()
        {
            if (source != null && !source.IsCancellationRequested) source.Cancel();
        }
    }
}
