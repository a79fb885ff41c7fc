/*
 * Reads Twitch chat by polling the Helix chat messages endpoint. The channel ID given to
 * Initialize also serves as the chat ID, since FetchChatId returns it unchanged. The polling loop
 * requests messages for that broadcaster every pollingIntervalMillis while isActive holds, sending
 * the client ID and a bearer token as headers.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

namespace SolriBex.AILivestream
{
    public class TwitchLiveChatReader : LiveChatReader
    {
        [SerializeField] private string clientId;
        [SerializeField] private string accessToken;
        private int pollingIntervalMillis = 5000;

        [System.Serializable]
        private class TwitchChatResponse
        {
            [JsonProperty("data")]
            public LiveChatMessage[] Messages { get; set; }
        }

        protected async override UniTask<string> FetchChatId(string streamId)
        {
            // Returns streamId as it is, so any non-empty value starts polling without a lookup.
            return streamId;
        }
        
        protected async override UniTask StartFetchingChatMessages(string chatId)
        {
            string url = $"https://api.twitch.tv/helix/chat/messages?broadcaster_id={chatId}";

            while (isActive)
            {
                try
                {
                    using (var webRequest = UnityWebRequest.Get(url))
                    {
                        webRequest.SetRequestHeader("Client-ID", clientId);
                        webRequest.SetRequestHeader("Authorization", $"Bearer {accessToken}");

                        await webRequest.SendWebRequest();

                        if (webRequest.result == UnityWebRequest.Result.Success)
                        {
                            var chatResponse = JsonConvert.DeserializeObject<TwitchChatResponse>(webRequest.downloadHandler.text);
                            // Every successful response is raised, even an empty batch. A null
                            // data array makes the List constructor throw, which the catch logs.
                            // Non-success results are skipped without logging.
                            RaiseNewMessages(new List<LiveChatMessage>(chatResponse.Messages));
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error fetching Twitch chat messages: {e.Message}");
                }
                await UniTask.Delay(pollingIntervalMillis);
            }
        }
    }
}
