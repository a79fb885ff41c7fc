/*
 * Reads a YouTube live chat through the YouTube Data API v3 by overriding two steps of the base
 * LiveChatReader. FetchChatId turns a video id into its active live chat id, or null.
 * StartFetchingChatMessages then polls the messages endpoint for that chat until isActive turns
 * false, turning each batch into LiveChatMessage objects for RaiseNewMessages. The fields
 * nextPageToken and pollingIntervalMillis carry state from one poll to the next, so each request
 * continues where the last one stopped and waits as long as the server last asked.
 */
using System;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace SolriBex.AILivestream
{
    public class YouTubeLiveChatReader : LiveChatReader
    {
        [SerializeField] private string apiKey; // Set this in the Unity Inspector
        /// <summary>
        /// Sent as maxResults, so it caps how many messages one response can carry.
        /// </summary>
        [SerializeField] private int chatCount = 10; // Number of chat messages to fetch per request
        /// <summary>
        /// Null before the first successful poll, so the first request has no pageToken; afterwards
        /// it holds the token from the latest response, so only newer messages come back.
        /// </summary>
        private string nextPageToken;
        /// <summary>
        /// Delay between polls; a response that carries pollingIntervalMillis replaces it, and
        /// otherwise the last value stays.
        /// </summary>
        private int pollingIntervalMillis = 5000; // Default polling interval

        /// <summary>
        /// Yields the active live chat id, or null when the request fails, throws, or the video has
        /// no active chat; every failure is logged rather than passed on.
        /// </summary>
        protected override async UniTask<string> FetchChatId(string streamId)
        {
            string url =
                $"https://www.googleapis.com/youtube/v3/videos?part=liveStreamingDetails&id={streamId}&key={apiKey}";

            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                try
                {
                    await request.SendWebRequest();

                    if (request.result == UnityWebRequest.Result.Success)
                    {
                        string jsonResponse = request.downloadHandler.text;
                        YouTubeLiveChatIdResponse response =
                            JsonConvert.DeserializeObject<YouTubeLiveChatIdResponse>(jsonResponse);

                        // Any missing level in the chain gives null; an empty items array makes
                        // the [0] index throw, and the catch below turns that into null as well.
                        return response?.Items?[0]?.LiveStreamingDetails?.ActiveLiveChatId;
                    }
                    else
                    {
                        Debug.LogError("Failed to fetch YouTube live chat ID: " + request.error);
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("Error in FetchChatId (YouTube): " + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// The chat id is baked into the base URL once; each pass of the loop only adds the current
        /// page token.
        /// </summary>
        protected override async UniTask StartFetchingChatMessages(string chatId)
        {
            string url =
                $"https://www.googleapis.com/youtube/v3/liveChat/messages?liveChatId={chatId}&part=snippet,authorDetails&maxResults={chatCount}&key={apiKey}";

            // isActive is checked only at the top of each pass, so a stop takes effect after the
            // current request and delay.
            while (isActive)
            {
                Debug.Log("Fetching YouTube live chat messages...");
                string requestUrl = nextPageToken == null ? url : $"{url}&pageToken={nextPageToken}";

                using (UnityWebRequest request = UnityWebRequest.Get(requestUrl))
                {
                    try
                    {
                        await request.SendWebRequest();

                        if (request.result == UnityWebRequest.Result.Success)
                        {
                            string jsonResponse = request.downloadHandler.text;
                            YouTubeLiveChatResponse response =
                                JsonConvert.DeserializeObject<YouTubeLiveChatResponse>(jsonResponse);

                            // Empty polls raise no event, but they still update the token and
                            // interval below.
                            if (response.Items != null && response.Items.Length > 0)
                            {
                                var messages = new System.Collections.Generic.List<LiveChatMessage>();
                                foreach (var item in response.Items)
                                {
                                    // publishedAt is passed on as the raw string, without parsing.
                                    messages.Add(new LiveChatMessage
                                    {
                                        Id = item.Id,
                                        DisplayMessage = item.Snippet.DisplayMessage,
                                        DisplayName = item.AuthorDetails.DisplayName,
                                        Timestamp = item.Snippet.PublishedAt
                                    });
                                }

                                RaiseNewMessages(messages);
                            }

                            // Both values change only on a successful response, so a failed poll
                            // repeats the same page token after the current interval.
                            nextPageToken = response.NextPageToken;
                            pollingIntervalMillis = response.PollingIntervalMillis ?? pollingIntervalMillis;
                        }
                        else
                        {
                            Debug.LogError("Failed to fetch YouTube live chat messages: " + request.error);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("Error fetching YouTube chat messages: " + ex.Message);
                    }
                }
                Debug.Log("FetchingYouTubeChatMessages Done");
                // The delay sits outside the try, so destroying the GameObject cancels it and the
                // cancellation exception ends the method.
                await UniTask.Delay(pollingIntervalMillis, cancellationToken: this.GetCancellationTokenOnDestroy());
            }
        }

        // Data models for YouTube API responses
        [Serializable]
        private class YouTubeLiveChatIdResponse
        {
            /// <summary>
            /// Only the fields that are read are declared; Json.NET ignores the other properties in
            /// the response by default.
            /// </summary>
            [JsonProperty("items")] public YouTubeLiveChatItemId[] Items { get; set; }
        }

        [Serializable]
        private class YouTubeLiveChatItemId
        {
            [JsonProperty("liveStreamingDetails")]
            public YouTubeLiveStreamingDetails LiveStreamingDetails { get; set; }
        }

        [Serializable]
        private class YouTubeLiveStreamingDetails
        {
            [JsonProperty("activeLiveChatId")] public string ActiveLiveChatId { get; set; }
        }

        [Serializable]
        private class YouTubeLiveChatResponse
        {
            [JsonProperty("items")] public YouTubeLiveChatMessage[] Items { get; set; }

            [JsonProperty("nextPageToken")] public string NextPageToken { get; set; }

            /// <summary>
            /// Nullable so that a response without the field leaves the previous interval in place.
            /// </summary>
            [JsonProperty("pollingIntervalMillis")]
            public int? PollingIntervalMillis { get; set; }
        }

        [Serializable]
        private class YouTubeLiveChatMessage
        {
            [JsonProperty("id")] public string Id { get; set; }

            [JsonProperty("snippet")] public YouTubeLiveChatSnippet Snippet { get; set; }

            [JsonProperty("authorDetails")] public YouTubeLiveChatAuthorDetails AuthorDetails { get; set; }
        }

        [Serializable]
        private class YouTubeLiveChatSnippet
        {
            [JsonProperty("displayMessage")] public string DisplayMessage { get; set; }

            [JsonProperty("publishedAt")] public string PublishedAt { get; set; }
        }

        [Serializable]
        private class YouTubeLiveChatAuthorDetails
        {
            [JsonProperty("displayName")] public string DisplayName { get; set; }
        }
    }
}
