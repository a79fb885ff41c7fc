/*
 * Base class for platform chat readers. Initialize resolves a chat ID through FetchChatId, sets
 * isActive, then awaits StartFetchingChatMessages, which subclasses run as a loop that tests
 * isActive. Stop clears the flag, and the loop ends at its next check. Subclasses hand batches to
 * RaiseNewMessages, which passes them on to the OnNewMessages subscribers.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace SolriBex.AILivestream
{
    public abstract class LiveChatReader : MonoBehaviour
    {
        protected bool isActive;

        public bool IsActive => isActive;

        public event Action<List<LiveChatMessage>> OnNewMessages;

        public virtual async UniTask Initialize(string streamId)
        {
            try
            {
                var chatId = await FetchChatId(streamId);
                if (!string.IsNullOrEmpty(chatId))
                {
                    Debug.Log($"Live Chat ID fetched: {chatId}");
                    // This is set before fetching starts because the polling loops test it on
                    // entry. Without it they would exit at once.
                    isActive = true;
                    await StartFetchingChatMessages(chatId);
                }
                else
                {
                    Debug.LogError("Failed to fetch Live Chat ID.");
                }

            }
            catch (Exception e)
            {
                Debug.LogError($"Error initializing {GetType().Name}: {e.Message}");
            }
        }

        protected void RaiseNewMessages(List<LiveChatMessage> messages)
        {
            OnNewMessages?.Invoke(messages);
        }

        protected abstract UniTask<string> FetchChatId(string streamId);
        protected abstract UniTask StartFetchingChatMessages(string chatId);

        public virtual async UniTask Stop()
        {
            isActive = false;
        }

        private void OnDestroy()
        {
            // Forget discards the returned UniTask, so a subclass's asynchronous Stop may finish
            // after this object is destroyed.
            Stop().Forget();
        }
    }

    [Serializable]
    public class LiveChatMessage
    {
        public string Id;
        public string DisplayMessage;
        public string DisplayName;
        public string Timestamp;
    }
}
