/*
 * Debug harness that logs chat from up to four platform readers assigned in the Inspector. Start
 * subscribes LogMessages to the OnNewMessages event of every reader that is set. OnDestroy removes
 * the same handlers, so readers that outlive this object no longer call into it. The public Start
 * and Stop methods for each platform pass the matching serialized ID to that reader's Initialize,
 * or call its Stop.
 */
using System.Collections.Generic;
using UnityEngine;
using Cysharp.Threading.Tasks;

namespace SolriBex.AILivestream
{
    public class LiveChatDebug : MonoBehaviour
    {
        [SerializeField] private YouTubeLiveChatReader youtubeChatReader;
        [SerializeField] private string youtubeVideoId;

        [SerializeField] private TikTokLiveChatReader tiktokChatReader;
        [SerializeField] private string tiktokHostId;

        [SerializeField] private InstagramLiveChatReader instagramChatReader;
        [SerializeField] private string instagramStreamId;

        [SerializeField] private TwitchLiveChatReader twitchChatReader;
        [SerializeField] private string twitchChannelId;

        private void Start()
        {
            SubscribeToChats();
        }

        private void OnDestroy()
        {
            UnsubscribeFromChats();
        }

        private void SubscribeToChats()
        {
            // Unity's bool conversion is false for unassigned or destroyed readers, so missing
            // platforms are skipped.
            if (youtubeChatReader)
                youtubeChatReader.OnNewMessages += LogMessages;

            if (tiktokChatReader)
                tiktokChatReader.OnNewMessages += LogMessages;

            if (instagramChatReader)
                instagramChatReader.OnNewMessages += LogMessages;

            if (twitchChatReader)
                twitchChatReader.OnNewMessages += LogMessages;
        }

        private void UnsubscribeFromChats()
        {
            if (youtubeChatReader)
                youtubeChatReader.OnNewMessages -= LogMessages;

            if (tiktokChatReader)
                tiktokChatReader.OnNewMessages -= LogMessages;

            if (instagramChatReader)
                instagramChatReader.OnNewMessages -= LogMessages;

            if (twitchChatReader)
                twitchChatReader.OnNewMessages -= LogMessages;
        }

        /// <summary>
        /// Writes one log line per message in the form [Timestamp] DisplayName: DisplayMessage. An
        /// empty list logs nothing.
        /// </summary>
        private void LogMessages(List<LiveChatMessage> messages)
        {
            foreach (var message in messages)
            {
                Debug.Log($"[{message.Timestamp}] {message.DisplayName}: {message.DisplayMessage}");
            }
        }

        /// <summary>
        /// async void lets a caller fire this without awaiting or holding a result.
        /// </summary>
        public async void StartYouTubeChat()
        {
            if (youtubeChatReader)
            {
                await youtubeChatReader.Initialize(youtubeVideoId);
                // For the polling readers, Initialize awaits the whole polling loop. This line
                // therefore runs only after polling ends or the chat ID lookup fails. For the
                // TikTok reader it runs once the connect attempt returns.
                Debug.Log("✅ YouTube chat started.");
            }
            else
            {
                Debug.LogWarning("❌ YouTube chat reader is missing.");
            }
        }

        public void StopYouTubeChat()
        {
            // Stop's UniTask is not awaited, so the message below logs right away. A polling
            // reader finishes its current request and delay before its loop exits.
            youtubeChatReader?.Stop();
            Debug.Log("⛔ YouTube chat stopped.");
        }

        public async void StartTikTokChat()
        {
            if (tiktokChatReader)
            {
                await tiktokChatReader.Initialize(tiktokHostId);
                Debug.Log("✅ TikTok chat started.");
            }
            else
            {
                Debug.LogWarning("❌ TikTok chat reader is missing.");
            }
        }

        public void StopTikTokChat()
        {
            // The TikTok reader's Stop disconnects the shared TikTokLiveManager, which may still
            // be in progress when this logs.
            tiktokChatReader?.Stop();
            Debug.Log("⛔ TikTok chat stopped.");
        }

        public async void StartInstagramChat()
        {
            if (instagramChatReader)
            {
                await instagramChatReader.Initialize(instagramStreamId);
                Debug.Log("✅ Instagram chat started.");
            }
            else
            {
                Debug.LogWarning("❌ Instagram chat reader is missing.");
            }
        }

        public void StopInstagramChat()
        {
            instagramChatReader?.Stop();
            Debug.Log("⛔ Instagram chat stopped.");
        }

        public async void StartTwitchChat()
        {
            if (twitchChatReader)
            {
                await twitchChatReader.Initialize(twitchChannelId);
                Debug.Log("✅ Twitch chat started.");
            }
            else
            {
                Debug.LogWarning("❌ Twitch chat reader is missing.");
            }
        }

        public void StopTwitchChat()
        {
            twitchChatReader?.Stop();
            Debug.Log("⛔ Twitch chat stopped.");
        }
    }
}
