/*
 * Runs the desktop app flow. Start logs in with an injected test token when TestMode is on. Login
 * fetches the default build, parses its trait JSON and queues an "app/change-character-by-traits"
 * event on the DojoManager, but only after the awaited request returns. Start also queues
 * "app/set-environment" with the configured environment name after a 0.1 s delay. The UI events
 * store the entered video id, and the start button subscribes to the YouTube live chat reader.
 * From then on, each batch of chat messages is logged.
 */
using System.Collections.Generic;
using SolriBex.AILivestream;
using SolriBex.Dojo;
using SolriBex.EnvironmentManagement;
using SolriBex.Dojo.Domain;
using SolriBex.Shared;
using SolriBex.Studio;
using Cysharp.Threading.Tasks;
using MEC;
using ZalroVia;
using Newtonsoft.Json;
using UnityEngine;
using Loyalty;

namespace SolriBex
{
    public class DesktopAppManager : MonoBehaviour
    {
        [SerializeField] YouTubeLiveChatReader liveChat;
        [SerializeField] DesktopAppUIManager uiManager;

        private string videoId;
        private bool isChatActive = false;
        [SerializeField] private bool TestMode;
        [SerializeField] private string authToken;
        [SerializeField] private DojoManager demoWebsocketManager;
        [SerializeField] private EnvironmentConfig config;

        /// <summary>
        /// Kept in a field so OnDestroy can unsubscribe the same delegate instance that was added.
        /// </summary>
        private System.Action<List<LiveChatMessage>> chatMessagesHandler;

        void Start()
        {
            Debug.Log("Welcome to the Desktop App. Please log in.");
            // Runs before the fallback lookups below, so login starts while uiManager and
            // demoWebsocketManager may still be unassigned.
            AuthTokenInject();

            // Locate DesktopAppUIManager if not assigned
            if (uiManager == null)
            {
                // Scene lookups are used only when the inspector left these fields empty.
                uiManager = FindObjectOfType<DesktopAppUIManager>();
            }

            if (demoWebsocketManager == null)
            {
                demoWebsocketManager = FindObjectOfType<DojoManager>();
            }

            // Subscribe to UI events
            uiManager.OnVideoInputEvent += OnVideoIdEntered;
            uiManager.OnStartEvent += OnStartButtonClicked;

            // The environment event is queued through the MEC coroutine after 0.1 s, not directly
            // in Start.
            Timing.RunCoroutine(ZalroVia.Utilities.DelayAndAct(0.1f, () =>
            {
                demoWebsocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent<string>()
                {
                    eventName = "app/set-environment",
                    data = config.environmentName
                }));
            }));
        }

        public void AuthTokenInject()
        {
            // Login only happens with TestMode on and a non-empty token. Every other case logs an
            // error and leaves the app logged out.
            if (TestMode && !string.IsNullOrEmpty(authToken))
            {
                Debug.Log("TestMode enabled. Using injected Auth Token.");
                // The token is stored in RestHttp.AccessToken and also passed as OnLogin's
                // argument.
                RestHttp.AccessToken = authToken;
                // Forget starts the UniTaskVoid without awaiting it, so Start continues
                // immediately.
                OnLogin(authToken).Forget();
                return;
            }

            Debug.LogError("TestMode is disabled or authToken is empty.");
        }

        public async UniTaskVoid OnLogin(string walletAddress)
        {
            Debug.Log("Logging in with Token.");
            // The base URL comes from the environment config key "REST_BASE_URL", with null as the
            // fallback value.
            StudioAPI.BaseURL = EnvironmentManager.GetEnvironmentValue("REST_BASE_URL", config, null);
            var (buildDetails, code) = await StudioAPI.GetBuildDefault();
            // The event below is queued only when the returned status code counts as OK. Otherwise
            // only an error is logged.
            if (DesktopAppUtils.IsResultOK(code))
            {
                Debug.Log("Successfully fetched default build details.");
                Debug.Log($"Bytes Name: {buildDetails.Build.Id}");
                buildDetails.Build.ByteData.DeserializedTraits = new();
                // Traits holds raw JSON. Its ToString text is deserialized into TraitsData and
                // stored on the build data.
                buildDetails.Build.ByteData.DeserializedTraits =
                    JsonConvert.DeserializeObject<TraitsData>(buildDetails.Build.ByteData.Traits.ToString());
                Debug.Log($"Traits ==> {buildDetails.Build.ByteData.DeserializedTraits.collectionID}");
                Debug.Log($"Traits ==> {buildDetails.Build.ByteData.DeserializedTraits.attributes.Count}");
                // The event name and payload are serialized to a JSON string before being queued
                // on the DojoManager.
                demoWebsocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent<TraitsData>()
                {
                    eventName = "app/change-character-by-traits",
                    data = buildDetails.Build.ByteData.DeserializedTraits
                }));

            }
            else
            {
                Debug.LogError("Failed to fetch default build details.");
            }
        }

        public void OnVideoIdEntered(string videoId)
        {
            // Each end-edit overwrites the stored id. The last edit before pressing start wins.
            this.videoId = videoId;
            Debug.Log("Video ID set to: " + videoId);
        }

        public void OnStartButtonClicked()
        {
            // A null or empty id blocks the start, and nothing is subscribed.
            if (string.IsNullOrEmpty(videoId))
            {
                Debug.LogError("Please provide a valid Video ID.");
                return;
            }

            Debug.Log("Starting the live interaction...");
            EnterHelloState();
        }

        void EnterHelloState()
        {
            // Automatically transition to YouTube chat handling
            StartYouTubeChat();
        }

        /// <summary>
        /// async void: the caller cannot await this, and an exception from Initialize is not passed
        /// back to OnStartButtonClicked.
        /// </summary>
        async void StartYouTubeChat()
        {
            // Subscribe to YouTube Chat messages only
            chatMessagesHandler = async (x) => await HandleNewChatMessages(x);
            liveChat.OnNewMessages += chatMessagesHandler;
            isChatActive = true;

            // Initialize YouTube Chat
            await liveChat.Initialize(videoId);
        }


        async UniTask HandleNewChatMessages(List<LiveChatMessage> messages)
        {
            Debug.Log("Processing YouTube Chat Messages...");

            // Each message is logged as "name: text". The try/catch keeps one message's failure
            // from stopping the rest of the batch.
            foreach (var message in messages)
            {
                // Display chat messages in the Unity Console
                Debug.Log($"{message.DisplayName}: {message.DisplayMessage}");

                try
                {
                    var processedMessage = $"Processed: {message.DisplayMessage}";
                }
                catch (System.Exception ex)
                {
                    Debug.LogError($"Failed to process chat message: {ex.Message}");
                }
            }
        }

        void OnDestroy()
        {
            // The guard covers the case where chat was never started and no handler exists to
            // remove.
            if (liveChat != null && chatMessagesHandler != null)
                liveChat.OnNewMessages -= chatMessagesHandler;
        }
    }
}
