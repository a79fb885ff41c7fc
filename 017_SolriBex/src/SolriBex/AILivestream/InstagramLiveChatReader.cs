/*
 * Reads Instagram live chat by polling the Graph API over HTTP. The base class's Initialize first
 * calls FetchChatId to turn the stream ID into a chat ID. It then calls StartFetchingChatMessages,
 * which requests that chat's messages every pollingIntervalMillis while isActive stays true and
 * passes each non-empty batch to RaiseNewMessages. Both requests carry the serialized accessToken
 * in the query string. Failures in either step are logged rather than thrown: FetchChatId yields
 * null, and the polling loop moves on to its next pass.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

namespace SolriBex.AILivestream
{
    public class InstagramLiveChatReader : LiveChatReader
    {
        [SerializeField] private string accessToken;
        /// <summary>
        /// Delay in milliseconds between polls. It starts after each request finishes, so passes
        /// are 5 seconds apart plus the time the request takes.
        /// </summary>
        private int pollingIntervalMillis = 5000;

        [System.Serializable]
        private class InstagramChatIdResponse
        {
            [JsonProperty("live_chat_id")]
            public string LiveChatId { get; set; }
        }

        [System.Serializable]
        private class InstagramChatResponse
        {
            [JsonProperty("messages")]
            public LiveChatMessage[] Messages { get; set; }
        }

        protected async override UniTask<string> FetchChatId(string streamId)
        {
            string url = $"https://graph.instagram.com/{streamId}?fields=live_chat_id&access_token={accessToken}";

            try
            {
                using (var webRequest = UnityWebRequest.Get(url))
                {
                    await webRequest.SendWebRequest();

                    if (webRequest.result == UnityWebRequest.Result.Success)
                    {
                        var chatIdResponse = JsonConvert.DeserializeObject<InstagramChatIdResponse>(webRequest.downloadHandler.text);
                        // A body that deserializes to null or has no live_chat_id yields null.
                        // Initialize treats that as failure and never starts polling.
                        return chatIdResponse?.LiveChatId;
                    }
                    else
                    {
                        Debug.LogError($"Failed to fetch Instagram chat ID: {webRequest.error}");
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error in FetchChatId (Instagram): {e.Message}");
                return null;
            }
        }
        
        protected async override UniTask StartFetchingChatMessages(string chatId)
        {
            string url = $"https://graph.instagram.com/{chatId}/messages?access_token={accessToken}";

            while (isActive)
            {
                try
                {
                    using (var webRequest = UnityWebRequest.Get(url))
                    {
                        await webRequest.SendWebRequest();

                        if (webRequest.result == UnityWebRequest.Result.Success)
                        {
                            var chatResponse = JsonConvert.DeserializeObject<InstagramChatResponse>(webRequest.downloadHandler.text);
                            // If the body deserializes to null, this line throws; the catch logs
                            // it and the loop still waits and polls again.
                            if (chatResponse.Messages != null && chatResponse.Messages.Length > 0)
                            {
                                RaiseNewMessages(new List<LiveChatMessage>(chatResponse.Messages));
                            }
                        }
                        else
                        {
                            Debug.LogError($"Failed to fetch Instagram chat messages: {webRequest.error}");
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error fetching Instagram chat messages: {e.Message}");
                }
                // The delay runs after both success and failure, and isActive is checked only once
                // it ends. Stop therefore takes effect up to one request plus one interval later.
                await UniTask.Delay(pollingIntervalMillis);
            }
        }
    }
}
