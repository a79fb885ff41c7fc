/*
 * Posts chat histories to a per-user streaming chatbot endpoint and forwards each decoded JSON
 * chunk to caller callbacks. It also keeps queues and an AudioSource for paced clip playback.
 * StreamChat serializes the messages, fires OnStart, and posts with a chunk handler that routes
 * intermediate and final chunks to separate callbacks. It then fires OnError or OnDone from the
 * response's success flag. GetNextVoice plays one queued clip at a time on a 0.1 second throttle.
 */
using System;
using System.Collections.Generic;
using SolriBex.EnvironmentManagement;
using SolriBex.Manager;
using SolriBex.Dojo.Domain;
using SolriBex.Shared;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using Cysharp.Threading.Tasks;
using UnityEngine.Networking;
using Utilities.WebRequestRest;

namespace SolriBex.Shared
{
    public class StreamingChatManager : Singleton<StreamingChatManager>
    {
        /// <summary>
        /// The endpoint path embeds activeUserID, so changing that property redirects all later
        /// requests.
        /// </summary>
        private string FS_SEND_TEXT_URL
        {
            get
            {
                return $"https://api-staging.chatbot.example/ms/chatbot/v1/avatars/{activeUserID}/stream_messages";
            }
        }

        public int activeUserID
        {
            get
            {
                return userID;
            }
            set
            {
                userID = value;
            }
        }

        int userID = 9;
        public float typingSpeed = 50f;
        int currentLine = 0;
        Queue<string> messageQueue = new ();
        Queue<string> voiceChat = new ();
        Queue<AudioClip> voiceQueue = new ();
        public TextMeshProUGUI textMeshPro;
        bool isTyping;
        bool isCreatingSound;
        public AudioSource source;
        /// <summary>
        /// The minimum gap between playback checks in GetNextVoice, in seconds.
        /// m_CurrentFixedUpdateTime accumulates frame time toward it.
        /// </summary>
        const float k_FixedUpdatePeriod = 0.1f;
        float m_CurrentFixedUpdateTime;

        public async void TestStream()
        {
            Debug.Log("Test stream");
            var tempList = new List<OpenAIChatCompletion>();
            tempList.Add(new OpenAIChatCompletion()
            {
                content = "Hello",
                role = "user"
            });
            
            string json = JsonConvert.SerializeObject(tempList);
            Rest.Validate(await Rest.PostAsync(FS_SEND_TEXT_URL, json), true, "TestStream");
            
            
        }

        /// <summary>
        /// async void means callers cannot await completion. They learn the outcome only through
        /// OnError or OnDone. Chunk callbacks fire while the post is still running.
        /// </summary>
        public async void StreamChat(List<OpenAIChatCompletion> req, Action OnStart, Action<ChatBotStreamResult> OnChunkReceived, Action OnError, Action OnDone, Action<ChatBotStreamResult> GetFinalChunk = null, Action OnCancelled = null, System.Threading.CancellationToken cancellationToken = default)
        {
            var requestData = new ChatBotRequest()
            {
                messages = req
            };
            
            string json = JsonConvert.SerializeObject(requestData);

            OnStart?.Invoke();
            
            // Each chunk is deserialized on its own. A chunk that deserializes to null is skipped
            // silently and reaches no callback.
            var result = await Rest.PostAsync(FS_SEND_TEXT_URL, json, onChunk: (data, isFinal) =>
            {
                var chunkResult = JsonConvert.DeserializeObject<ChatBotStreamResult>(data);
                
                if (chunkResult == null)
                {
                    return;
                }
                
                if(!isFinal)
                {
                    OnChunkReceived?.Invoke(chunkResult);
                }
                else
                {
                    GetFinalChunk?.Invoke(chunkResult);
                }
            }, cancellationToken: cancellationToken);

            Rest.Validate(result, false, "StreamChat");

            // OnError and OnDone are mutually exclusive, and exactly one of them ends a call that
            // reaches this point.
            if (!result.Successful)
            {
                OnError?.Invoke();
                return;
            }

            OnDone?.Invoke();
        }
        void Update()
        {
        }

        /// <summary>
        /// Checks only after more than 0.1 s has accumulated. At 20 ms per frame, that is about
        /// every sixth frame. It then resets the timer and starts the next clip only if the source
        /// has gone idle.
        /// </summary>
        void GetNextVoice()
        {
            m_CurrentFixedUpdateTime += Time.deltaTime;
            if (m_CurrentFixedUpdateTime <= k_FixedUpdatePeriod)
                return;

            m_CurrentFixedUpdateTime = 0f;
            if (source.isPlaying)
            {
                return;
            }

            if (voiceQueue.Count == 0)
            {
                return;
            }
            // The Unity bool conversion drops a destroyed clip from the queue without playing it.
            // The source check skips playback when the AudioSource is gone.
            if (voiceQueue.TryDequeue(out var queue) && queue && source)
            {
                source.volume = 1;
                source.clip = queue;
                source.Play();
            }
        }
    }
}
