/*
 * Drives one on-screen avatar from JSON commands that arrive over a websocket and reports its
 * state back on the same socket. Each incoming message goes to DojoEventProcessor, which calls the
 * handler registered for its event name in Start. Handlers load the environment and render
 * configs, swap characters through RenderManager, queue speech on VoiceCreator, and steer body
 * animation, camera, subtitles and scenery. A spoken turn moves through shared state:
 * OnStartProcessing sets isProcessing, the first voice chunk's task ID becomes currentTaskID,
 * StartTalking switches talking mode on when that chunk plays, and CheckIsAIResponding calls
 * EndTalking once VoiceCreator is idle. Most handlers act on currentCharacter, which stays null
 * until RenderManager's load callback assigns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using SolriBex.Dojo.Domain;
using Newtonsoft.Json;
using Cysharp.Threading.Tasks;
using MEC;
using UnityEngine.UI;
using SolriBex.Utilities.Logging;
using SolriBex.Manager;
using UnityEngine.AddressableAssets;
using SolriBex.Domain;
using SolriBex.DataManagement.Enum;
using Sirenix.OdinInspector;
using Utilities;
using Utilities.WebRequestRest;
using SolriBex.Utilities;
using SolriBex.EnvironmentManagement;
using TMPro;
using System.Runtime.InteropServices;
using SolriBex.Dojo.UI;
using SolriBex.Websocket.Core;
using Loyalty;
using Logger = SolriBex.Utilities.Logging.Logger;

namespace SolriBex.Dojo
{
    public class DojoManager : SerializedMonoBehaviour
    {
        #region Events

        /// <summary>
        /// Names of the events this component handles or sends. Start registers handlers against
        /// these exact strings, and StudioSendPosition is the name of the event sent out with
        /// camera state.
        /// </summary>
        private const string SetEnvironmentEvent = "app/set-environment";
        private const string ClientConnectedEvent = "app/client-connected";
        private const string StartRecordingEvent = "app/start-recording";
        private const string ChatbotInputSendEvent = "app/chatbot-input-send";
        private const string ChatbotVoiceSendEvent = "app/chatbot-voice-send";
        private const string RecordingNoResultEvent = "app/recording-no-result";
        private const string ChatbotStartProcessEvent = "app/chatbot-start-process";
        private const string ChatbotEndProcessEvent = "app/chatbot-end-process";
        private const string SettingChangeCharacterEvent = "app/setting-change-character";
        private const string SettingToggleVoiceEvent = "app/setting-toggle-voice";
        private const string StopGenerateEvent = "app/stop-generate";
        private const string ToggleDebugEvent = "app/toggle-debug";
        private const string ToggleInputEvent = "app/toggle-input";
        private const string ChangeProductTypeEvent = "app/change-product-type";
        private const string ChangeCharacterByTraitsEvent = "app/change-character-by-traits";
        private const string SettingChangeModeEvent = "app/setting-change-mode";
        private const string SettingChangeThemeEvent = "app/setting-change-theme";
        private const string ChangeBackgroundColorEvent = "app/change-background-color";
        private const string ChangeBackgroundImageEvent = "app/change-background-image";
        private const string SetNoResultClipEvent = "app/set-no-result-clip";
        private const string StartPreviewEmotionEvent = "app/start-preview-emotion";
        private const string StopPreviewEmotionEvent = "app/stop-preview-emotion";
        private const string SetTalkingSpeedEvent = "app/set-talking-speed";
        private const string HideCharacterEvent = "app/hide-character";
        private const string ShowCharacterEvent = "app/show-character";
        private const string ChatbotVoiceSpeech = "app/chatbot-voice-speech";
        private const string StudioRequestAudio = "app/studio-request-audio";
        private const string StudioSetEmotion = "app/studio-set-emotion";
        private const string StudioStartRecord = "app/studio-start-record";
        private const string StudioSetSubtitleVisibility = "app/studio-set-subtitle-visibility";
        private const string StudioRequestPosition = "app/studio-request-position";
        private const string StudioSendPosition = "app/studio-send-position";
        private const string StudioSetPosition = "app/studio-set-position";
        private const string StartAudioStream = "app/start-audio-stream";
        private const string FeedAudioStream = "app/feed-audio-stream";
        private const string StopAudioStream = "app/stop-audio-stream";
        #endregion

        #region Serialized Fields
        
        [SerializeField] private UISubtitle landscapeSubtitle;
        [SerializeField] private UISubtitle portraitSubtitle;
        
        /// <summary>
        /// Display text keyed by message key. LoadStaticAssetData merges remote entries into it,
        /// and OnSignalProgressText reads it to build progress messages.
        /// </summary>
        [SerializeField] private Dictionary<string, string> copyData = new Dictionary<string, string>();
        /// <summary>
        /// Awake sets this to true whatever the Inspector holds, so the branches below that test
        /// !useWebsocket only run if it is changed after Awake.
        /// </summary>
        [SerializeField] private bool useWebsocket;

        /// <summary>
        /// Number of no-result reminders OnSTTNoResult plays before it locks further ones.
        /// </summary>
        public int reminderCount = 2;
        /// <summary>
        /// Length of that lock in minutes. OnSTTNoResult multiplies it by 60 to get the coroutine
        /// delay in seconds.
        /// </summary>
        public float delayInMinute = 3;
        /// <summary>
        /// Seconds between socket liveness checks in KeepConnection.
        /// </summary>
        public float timeCheck = 2;

        /// <summary>
        /// Seconds OnChangeCharacterByTraits waits before it shows the loading screen when a
        /// character is already on screen.
        /// </summary>
        public float byeTransition = 1.5f;
        /// <summary>
        /// Further seconds between the loading screen and the destroy-and-load of the new
        /// character.
        /// </summary>
        public float delayTransition = 1f;

        public GameObject floorParent;
        public GameObject darkModeFloor;
        public GameObject lightModeFloor;

        public List<AssetReference> configsAsset;
        public string defaultVoiceID = "ele20";

        [SerializeField] private WebSocketReceiver ws;
        public VoiceCreator voiceCreator;
        public Transform spawnPoint;

        public Light mainLight;
        public Material globalOutlineMat;

        #endregion

        #region Private Fields

        private DojoEventProcessor dojoEventProcessor;
        private AddressableConfigurator configurator;
        private CollectionConfiguration currentCollectionConfig;
        public DojoProductType CurrentDojoProduct { get; set; } = DojoProductType.ChatRoom;
        private CharacterEntity currentCharacter;
        private CoroutineHandle byeCoroutine;
        private CoroutineHandle instantiateCoroutine;
        private TraitsData previousRequest;
        /// <summary>
        /// ID of the voice task whose playback switches talking mode on. StartTalking compares each
        /// played result against it, so only the matching chunk starts the animation.
        /// </summary>
        private string currentTaskID = "LETS_PLAY";
        private NewEmotion currentEmotion;
        private bool firstGenerated;
        private bool isHidden = false;
        /// <summary>
        /// Lipsync pitch profile last applied. The voice handlers reassign the profile only when an
        /// incoming pitch differs from this value.
        /// </summary>
        private int currentPitchProfile = 0;
        /// <summary>
        /// While true, OnSTTNoResult ignores every no-result event. It is set when the reminder
        /// count is used up and cleared by the locker coroutine.
        /// </summary>
        private bool noResultLocked = false;
        private CoroutineHandle audioHandler;
        private CoroutineHandle locker;
        private bool connecting = false;
        private bool appLoadedCalled = false;
        private bool isChangingProcess = false;
        private CancellationTokenSource studioRequestCancel;
        private bool isStudioRequestProcessing = false;
        private bool isStudioCanRecord = false;
        /// <summary>
        /// No-result reminders played since the last lock. It returns to 0 only when a lock
        /// engages.
        /// </summary>
        private int currentReminderCycle = 0;
        private bool environmentSet;
        private bool isProcessingSetEnvironment;
        private float currentIncreasedSpeed;
        private CamBasePositionType CurrentCamBasePositionType = CamBasePositionType.Center;
        private CoroutineHandle hideHandler;
        private bool isChatReady = false;
        private bool productTypeChanged;
        private LightingConfigSource currentLightingConfigSource = LightingConfigSource.Default;
        public GameObject debugWindow;
        /// <summary>
        /// True between a chatbot start-process event and the first played voice result. While set,
        /// StartTalking() does nothing.
        /// </summary>
        private bool isProcessing;
        /// <summary>
        /// True from StartTalking() until EndTalking. It guards both against running twice.
        /// </summary>
        private bool isTalking;
        private CoroutineHandle waitTalking;
        private CoroutineHandle waitRespond;
        private CoroutineHandle keepConnectionHandle;

        #endregion

        #region Unity Lifecycle

        void Awake()
        {
            // vSync is switched off because Unity ignores targetFrameRate while vSyncCount is
            // nonzero.
            Application.targetFrameRate = 60;
            QualitySettings.vSyncCount = 0;
            
            // Lock cursor to center and hide it
            UnityEngine.Cursor.visible = false;
            UnityEngine.Cursor.lockState = CursorLockMode.Locked;
            useWebsocket = true;
        }

        void Start()
        {
            configurator = new AddressableConfigurator();

            // CharacterEntity.OnReadyChat is static, so OnDestroy must unsubscribe or the event
            // keeps calling a destroyed manager.
            CharacterEntity.OnReadyChat += OnSignalReadyChat;
            landscapeSubtitle?.Initialize();
            portraitSubtitle?.Initialize();

            Singleton<RenderManager>.Instance.SetAmbienceLight(mainLight);
            Singleton<RenderManager>.Instance.SetLightingConfigSource(currentLightingConfigSource);

            // VoiceCreator raises OnTaskPlayed for every voice chunk it plays, and each one passes
            // through StartTalking(VoiceCreationResult).
            voiceCreator.OnTaskPlayed += StartTalking;

            InitializeWebSocket();
           

            ConstantCheckWS();

            // A processor assigned before Start is kept. Otherwise the first one in the scene is
            // used, and the registrations below need one to exist.
            if (dojoEventProcessor == null)
            {
                dojoEventProcessor = FindObjectOfType<DojoEventProcessor>();
            }

            dojoEventProcessor.RegisterHandler(SetEnvironmentEvent, OnSetEnvironment);
            dojoEventProcessor.RegisterHandler(ClientConnectedEvent, OnClientConnected);
            dojoEventProcessor.RegisterHandler(StartRecordingEvent, OnStartRecording);
            dojoEventProcessor.RegisterHandler(ChatbotVoiceSendEvent, OnReceiveVoice);
            dojoEventProcessor.RegisterHandler(RecordingNoResultEvent, OnSTTNoResult);
            dojoEventProcessor.RegisterHandler(ChatbotStartProcessEvent, OnStartProcessing);
            dojoEventProcessor.RegisterHandler(ChatbotEndProcessEvent, OnEndProcess);
            dojoEventProcessor.RegisterHandler(SettingToggleVoiceEvent, OnToggleVoice);
            dojoEventProcessor.RegisterHandler(StopGenerateEvent, OnStopGenerate);
            dojoEventProcessor.RegisterHandler(ToggleDebugEvent, OnToggleDebug);
            dojoEventProcessor.RegisterHandler(ToggleInputEvent, OnToggleInput);
            dojoEventProcessor.RegisterHandler(ChangeProductTypeEvent, OnChangeProductType);
            // Async handlers are wrapped in lambdas that call Forget, so the processor gets a
            // plain callback and the UniTask runs unobserved.
            dojoEventProcessor.RegisterHandler(ChangeCharacterByTraitsEvent, (e) => OnChangeCharacterByTraits(e).Forget());
            dojoEventProcessor.RegisterHandler(SettingChangeModeEvent, OnChangeMode);
            dojoEventProcessor.RegisterHandler(SettingChangeThemeEvent, OnChangeTheme);
            dojoEventProcessor.RegisterHandler(ChangeBackgroundColorEvent, OnChangeBackgroundColor);
            dojoEventProcessor.RegisterHandler(ChangeBackgroundImageEvent, OnChangeBackgroundImage);
            dojoEventProcessor.RegisterHandler(SetNoResultClipEvent, OnSetNoResultClip);
            dojoEventProcessor.RegisterHandler(StartPreviewEmotionEvent, OnStartPreviewEmotion);
            dojoEventProcessor.RegisterHandler(StopPreviewEmotionEvent, OnStopPreviewEmotion);
            dojoEventProcessor.RegisterHandler(SetTalkingSpeedEvent, OnSetTalkingSpeed);
            dojoEventProcessor.RegisterHandler(HideCharacterEvent, OnHideCharacter);
            dojoEventProcessor.RegisterHandler(ShowCharacterEvent, OnShowCharacter);
            dojoEventProcessor.RegisterHandler(StudioRequestAudio, OnStudioGenerateAudio);
            dojoEventProcessor.RegisterHandler(StudioSetEmotion, OnStudioSetEmotion);
            dojoEventProcessor.RegisterHandler(StudioStartRecord, (e) => OnStudioStartRecord(e).Forget());
            dojoEventProcessor.RegisterHandler(ChatbotVoiceSpeech, OnRequestSpeech);
            dojoEventProcessor.RegisterHandler(StudioSetSubtitleVisibility, OnSetSubtitleVisibility);
            dojoEventProcessor.RegisterHandler(StudioRequestPosition, OnRequestPosition);
            dojoEventProcessor.RegisterHandler(StudioSetPosition, OnSetPosition);
            dojoEventProcessor.RegisterHandler(StartAudioStream, OnStartAudioStream);
            dojoEventProcessor.RegisterHandler(FeedAudioStream, OnFeedAudioStream);
            dojoEventProcessor.RegisterHandler(StopAudioStream, OnStopAudioStream);
            // Lets the processor ask whether an environment has finished loading. The flag is
            // false until LoadAssetData succeeds and goes false again while a new environment
            // loads.
            dojoEventProcessor.EnvironmentSet = () => { return environmentSet;};
            
            PlatformSignalHandler.InitializeAndroid();
            
            Debug.Log($"[Dojo] App version {SolriBex.Build.AppVersionConfig.RuntimeAppVersion} build 0 branch qa/qa-main-1 commit 0000000 by SolriBex");
        }

        void OnDestroy()
        {
            Singleton<RenderManager>.Instance.StopLoad();
            CharacterEntity.OnReadyChat -= OnSignalReadyChat;
            voiceCreator.OnTaskPlayed -= StartTalking;
            // The keep-alive loop is killed before the socket closes, so it cannot start a
            // reconnect during teardown.
            Timing.KillCoroutines(keepConnectionHandle);
            DestroyWebSocket();
        }

        #endregion

        #region WebSocket Methods

        /// <summary>
        /// Subscribes the socket callbacks and starts a connection without awaiting it. Incoming
        /// messages go to QueueEvent. KeepConnection calls this again after a drop, and Ws_OnClose
        /// removes the subscriptions first so they are not added twice.
        /// </summary>
        private void InitializeWebSocket()
        {
            // With websockets off, the shared receiver is only looked up and no callbacks or
            // connection are set up.
            if (!useWebsocket)
            {
                ws = Singleton<WebSocketReceiver>.Instance;
                return;
            }

            if (connecting)
            {
                return;
            }

            if (ws == null)
            {
                ws = Singleton<WebSocketReceiver>.Instance;
            }

            ws.SetUrl("ws://localhost:8080/ws?host=1");

            ws.OnConnected += OnConnected;
            ws.OnError += Ws_OnError;
            ws.OnDisconnected += Ws_OnClose;
            ws.OnMessageReceived += QueueEvent;
            // Connect runs fire-and-forget. Success or failure comes back only through
            // OnConnected, OnError and OnDisconnected.
            ws.Connect().Forget();

            Logger.Log("[WS] Connecting...");
        }

        /// <summary>
        /// Once connected, the client is told the app is ready with an "app/app-ready" event.
        /// </summary>
        private void OnConnected()
        {
            Logger.Log("[WS] Connected.");
            var newEvent = new WebsocketEvent
            {
                eventName = "app/app-ready"
            };
            SendWS(JsonConvert.SerializeObject(newEvent));
        }

        /// <summary>
        /// Removes all four handlers so the next InitializeWebSocket call can subscribe afresh
        /// without duplicate callbacks.
        /// </summary>
        private void Ws_OnClose(uint code)
        {
            Logger.Log("[WS] Connection Closed." + "[" + code + "]");
            connecting = false;
            ws.OnConnected -= OnConnected;
            ws.OnError -= Ws_OnError;
            ws.OnDisconnected -= Ws_OnClose;
            ws.OnMessageReceived -= QueueEvent;
        }

        private void Ws_OnError(string error)
        {
            Logger.Log("[WS] Error " + error);
            connecting = false;
        }

        public void ConstantCheckWS()
        {
            if (!useWebsocket)
            {
                return;
            }

            keepConnectionHandle = Timing.RunCoroutine(KeepConnection());
        }

        /// <summary>
        /// Runs until killed in OnDestroy. Every timeCheck seconds (2 by default) it tests the
        /// socket. After a drop it waits two frames, since each NegativeInfinity yield in MEC lasts
        /// one frame, and then reconnects.
        /// </summary>
        private IEnumerator<float> KeepConnection()
        {
            while (true)
            {
                yield return Timing.WaitForSeconds(timeCheck);
                if (!ws.IsAlive)
                {
                    Logger.Log("[WS] Disconnected!");
                    yield return float.NegativeInfinity;
                    yield return float.NegativeInfinity;
                    InitializeWebSocket();
                }
            }
        }

        /// <summary>
        /// Data sent while the socket is down is dropped, not buffered, so any outbound event
        /// raised during a disconnect is lost.
        /// </summary>
        public void SendWS(string data)
        {
            if (!useWebsocket)
            {
                return;
            }

            if (!ws.IsAlive)
            {
                return;
            }

            ws.Send(data);
        }

        private void DestroyWebSocket()
        {
            if (ws != null)
            {
                ws.Close();
            }
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// Empty or null payloads are discarded. Everything else is handed to the processor's
        /// queue, which dispatches it by event name.
        /// </summary>
        public void QueueEvent(string eventJSON)
        {
            if (string.IsNullOrEmpty(eventJSON))
            {
                return;
            }
            dojoEventProcessor.EnqueueMessage(eventJSON);
        }

        /// <summary>
        /// Environment requests are ignored while one is still loading; the flag is cleared in
        /// LoadAssetData, or when ChangeEnvironment fails.
        /// </summary>
        private async void OnSetEnvironment(string e)
        {
            // The payload is the environment name. With no EnvironmentManager in the scene, the
            // request is dropped without touching the flags.
            var environmentRequest = JsonConvert.DeserializeObject<WebsocketEvent<string>>(e);
            if (environmentRequest != null && Singleton<EnvironmentManager>.HasReference)
            {
                Logger.Log("isProcessingSetEnvironment => " + isProcessingSetEnvironment);
                if (isProcessingSetEnvironment)
                {
                    return;
                }

                isProcessingSetEnvironment = true;
                environmentSet = false;
                Logger.Log("Setting up to => " + environmentRequest.data);
                Singleton<EnvironmentManager>.Instance.SetEnvironment(environmentRequest.data, Debug.LogWarning);
                // Only the success path reaches LoadAssetData. The failure path has to clear the
                // processing flag itself, or every later request would be ignored.
                configurator.ChangeEnvironment(() => LoadAssetData(true), error => { Debug.LogError(error); isProcessingSetEnvironment = false; });
            }
        }

        /// <summary>
        /// Runs after an environment switch. It starts the copy-text fetch without awaiting it,
        /// then awaits the config loads. The environment counts as set only if the caller's result
        /// and every config load succeeded. Either way it clears isProcessingSetEnvironment so the
        /// next request can go ahead.
        /// </summary>
        public async void LoadAssetData(bool result)
        {
            LoadStaticAssetData().Forget();

            var successful = await LoadConfigsAsync();
            // A non-short-circuit AND. Both values are already computed, so it acts like &&.
            if (result & successful)
            {
                // Sends the "apps_ready" copy text to the client as a process-info event. Nothing
                // is sent if copyData has no text for that key.
                OnSignalProgressText("apps_ready", "", 0, 0, 0, 0, 0);
                environmentSet = true;
                Logger.Log("Environment catalog loaded successfully");
            }
            else
            {
                environmentSet = false;
                Logger.LogError("Environment catalog not loaded!");
            }

            isProcessingSetEnvironment = false;
            Logger.Log("finish Processing SetEnvironment!,  isProcessingSetEnvironment: " + isProcessingSetEnvironment);
        }

        /// <summary>
        /// Fetches copy.json from the environment's STATIC_ASSETS_URL and merges it into copyData.
        /// Fetched keys overwrite serialized ones, new keys are added, and keys the file lacks keep
        /// their Inspector values. With no URL configured, nothing happens.
        /// </summary>
        public async UniTaskVoid LoadStaticAssetData()
        {
            var staticAssetsUrl = EnvironmentManager.GetEnvironmentValue("STATIC_ASSETS_URL", null);
            if (!string.IsNullOrEmpty(staticAssetsUrl))
            {
                var response = await Rest.GetAsync($"{staticAssetsUrl}/unity/copy.json");
                Rest.Validate(response, true, "LoadStaticAssetData");
                
                if (response != null)
                {
                    // Bad JSON is logged and leaves copyData as it was before the merge.
                    try
                    {
                        var staticData = JsonConvert.DeserializeObject<Dictionary<string, string>>(response.Body);
                        if (staticData != null && copyData != null)
                        {
                            foreach (var kvp in staticData)
                            {
                                if (copyData.ContainsKey(kvp.Key))
                                {
                                    copyData[kvp.Key] = kvp.Value;
                                }
                                else
                                {
                                    copyData.Add(kvp.Key, kvp.Value);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError($"Error loading static asset data: {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Loads each config asset in list order and registers it with RenderManager. The first
        /// failure stops the loop and returns false, and configs added before it stay registered.
        /// An empty list returns true.
        /// </summary>
        private async UniTask<bool> LoadConfigsAsync()
        {
            foreach (var cfg in configsAsset)
            {
                // Null entries in the list are skipped, not counted as failures.
                if (cfg != null)
                {
                    try
                    {
                        var config = await cfg.LoadAssetAsync<CollectionConfiguration>().ToUniTask();
                        Singleton<RenderManager>.Instance.AddConfig(config);
                    }
                    catch
                    {
                        Logger.LogError($"Failed to load configuration: {cfg}");
                        return false;
                    }
                }
            }

            Logger.Log($"Loaded {RenderManager.ConfigsCount} configurations.");
            return true;
        }

        private void OnSetNoResultClip(string e)
        {
            var chatRequest = JsonConvert.DeserializeObject<WebsocketEvent<ChatbotVoiceRequest>>(e);
            if (chatRequest != null)
            {
                Logger.Log("Talking speed: " + chatRequest.data);
            }
        }
        #endregion
        /// <summary>
        /// The float payload is not read here. Killing hideHandler stops a pending delayed hide
        /// from deactivating the spawn point after this show.
        /// </summary>
        private void OnShowCharacter(string e)
        {
            var showRequest = JsonConvert.DeserializeObject<WebsocketEvent<float>>(e);
            if (showRequest != null)
            {
                bool wasHidden = isHidden;
                isHidden = false;
                
                // The pending hide is cancelled, so a show arriving within the hide delay holds.
                Timing.KillCoroutines(hideHandler);
                spawnPoint.gameObject.SetActive(true);
                // Re-enter idle mode when showing character
                // If we were hidden, restart idle mode to ensure proper restoration
                if (wasHidden && currentCharacter)
                {
                    currentCharacter.BodyControl.HandleIdle();
                }
            }
        }
        /// <summary>
        /// The payload is the delay in seconds before the spawn point is deactivated. Speech is
        /// stopped and isHidden is set at once, so the voice and processing handlers refuse work
        /// during the delay.
        /// </summary>
        private void OnHideCharacter(string e)
        {
            var hideRequest = JsonConvert.DeserializeObject<WebsocketEvent<float>>(e);
            if (hideRequest != null)
            {
                Timing.KillCoroutines(hideHandler);
                OnStopGenerate();
                isHidden = true;
                hideHandler = Timing.RunCoroutine(DelayAndAct(hideRequest.data, () => {
                    spawnPoint.gameObject.SetActive(false);
                }));
            }
        }


        /// <summary>
        /// Turns studio script lines into voice chunks without playing them. Voice output is
        /// switched off and a new cancellation source replaces the old one, so chunks of an earlier
        /// studio request are cancelled. The first chunk gets a fresh task ID, which starts talking
        /// mode when it plays. The last chunk carries OnStudioAudioReady, which tells the client
        /// recording may begin.
        /// </summary>
        private void OnStudioGenerateAudio(string e)
        {
            var studioVoiceRequest = JsonConvert.DeserializeObject<WebsocketEvent<StudioRecordVoiceRequest>>(e);
            if (studioVoiceRequest != null && studioVoiceRequest.data != null)
            {
                // An empty script sends no ready event and leaves recording blocked, so a pending
                // OnStudioStartRecord keeps waiting.
                if (studioVoiceRequest.data.voiceTexts.Count == 0)
                {
                    Logger.Log("No voice text to generate");
                    isStudioCanRecord = false;
                    return;
                }
                 
                isStudioRequestProcessing = true;
                isStudioCanRecord = false;
                if (currentCharacter && currentCharacter.uLipSync && currentPitchProfile != studioVoiceRequest.data.voicePitch &&
                    Singleton<LipsyncProfileManager>.HasReference)
                {
                    Singleton<LipsyncProfileManager>.Instance.AssignLipsyncProfile(currentCharacter.uLipSync, studioVoiceRequest.data.voicePitch);
                    currentPitchProfile = studioVoiceRequest.data.voicePitch;
                }
                
                voiceCreator.ForceStop();
                voiceCreator.DisableVoice = true;
                // Cancel and dispose existing CancellationTokenSource if it exists
                if (studioRequestCancel != null)
                {
                    studioRequestCancel.Cancel();
                    studioRequestCancel.Dispose();
                }
                // All chunks of this request share this one source, so cancelling it stops the
                // whole batch.
                studioRequestCancel = new CancellationTokenSource();
                
                var voices = new List<string>();
                foreach (var text in studioVoiceRequest.data.voiceTexts)
                {
                    var splitVoice = SplitTextSmart(text);
                    voices.AddRange(splitVoice);
                }
                // Texts with nothing to voice, such as a lone "..." or an emoji, leave no chunk to
                // carry the completion callback, so the request is reported ready here.
                if (voices.Count == 0)
                {
                    OnStudioAudioReady();
                }
                for (int i = 0; i < voices.Count; i++)
                {
                    var voice = voices[i];
                    var request = new VoiceCreationRequest
                    {
                        message = voice.Trim(),
                        voiceID = studioVoiceRequest.data.voiceID,
                        CancellationTokenSource = studioRequestCancel
                    };
                    
                    // With one chunk, both the first-chunk and last-chunk branches run, so it
                    // carries both the task ID and the completion callback.
                    if (i == 0)
                    {
                        currentTaskID = Guid.NewGuid().ToString();
                        request.taskID = currentTaskID;
                    }
                    
                    if (i == voices.Count - 1)
                    {
                        request.OnComplete = OnStudioAudioReady;
                    }
                    
                    voiceCreator.AddVoice(request);
                }
            }
        }
        
        /// <summary>
        /// Splits text into speakable chunks. A chunk break comes after each '.', '!', '?' or '#'.
        /// Pieces with no ASCII letter or digit are dropped. Sentences over 80 characters are split
        /// after commas, and comma segments over 50 characters are split by words through
        /// SplitByLength. For example, "Hi there! Wait..." gives "Hi there!", "Wait." and two lone
        /// "." pieces, and the two dots are dropped because they hold no letter or digit.
        /// </summary>
        private List<string> SplitTextSmart(string text)
        {
            var bigResult = new List<string>();

            // STEP 1: Split paragraf berdasarkan titik dan tanda seru, hilangkan spasi dan paragraf kosong
            var sentences = Regex.Split(text, @"(?<=[\.!\?#]+)")
                                 .Where(p => !string.IsNullOrWhiteSpace(p))
                                 .ToList();
            
            foreach (var sentence in sentences)
            {
                var sentenceFixed = sentence.Trim();

                // Sentences of only punctuation, symbols or non-ASCII letters are skipped
                // entirely, including short ones.
                if (Regex.IsMatch(sentenceFixed, @"[a-zA-Z0-9]"))
                {
                    if (sentenceFixed.Length > 80)
                    {
                        // The lookbehind keeps each comma at the end of the segment before it.
                        var segments = Regex.Split(sentenceFixed, @"(?<=,)")
                                    .Where(p => !string.IsNullOrWhiteSpace(p))
                                    .ToList();
                        foreach (var s in segments)
                        {
                            var fixedSegment = s.Trim();
                            if (Regex.IsMatch(fixedSegment, @"[a-zA-Z0-9]"))
                            {
                                if (fixedSegment.Length > 50)
                                {
                                    var parts = SplitByLength(fixedSegment, 50);
                                    bigResult.AddRange(parts);
                                }
                                else
                                {
                                    bigResult.Add(fixedSegment);
                                }
                            }
                        }

                    } else
                    {
                        bigResult.Add(sentenceFixed);
                    }
                }
            }

            return bigResult;
        }
        /// <summary>
        /// Greedily packs space-separated words into chunks of at most maxLength characters. For
        /// example, "aa bbb cccc dd" with maxLength 10 gives "aa bbb" (adding "cccc" would make 11)
        /// and then "cccc dd". A single word longer than maxLength becomes its own chunk, still
        /// over the limit.
        /// </summary>
        private List<string> SplitByLength(string text, int maxLength)
        {
            var result = new List<string>();
            var words = text.Split(' ');
            string currentSentence = "";

            foreach (var word in words)
            {
                if ((currentSentence + " " + word).Trim().Length > maxLength)
                {
                    if (!string.IsNullOrWhiteSpace(currentSentence))
                        result.Add(currentSentence.Trim());
                    currentSentence = word;
                }
                else
                {
                    currentSentence += " " + word;
                }
            }

            if (!string.IsNullOrWhiteSpace(currentSentence))
                result.Add(currentSentence.Trim());

            return result;
        }

        /// <summary>
        /// Marks the studio batch as finished and recordable, which releases the wait in
        /// OnStudioStartRecord, and tells the client with "app/studio-audio-ready".
        /// </summary>
        private void OnStudioAudioReady()
        {
            Logger.Log("[STUDIO] Audio Ready");
            isStudioRequestProcessing = false;
            isStudioCanRecord = true;
            var webSocketEvent = new WebsocketEvent
            {
                eventName = "app/studio-audio-ready"
            };
            SendWS(JsonConvert.SerializeObject(webSocketEvent));
        }

        private void OnStudioSetEmotion(string e)
        {
            var emotionRequest = JsonConvert.DeserializeObject<WebsocketEvent<StudioSetEmotionRequest>>(e);
            if (emotionRequest != null && !string.IsNullOrEmpty(emotionRequest.data.emotion))
            {
                // On a failed parse, TryParse sets currentEmotion to the enum's default value and
                // does not keep the previous emotion.
                Enum.TryParse(emotionRequest.data.emotion, true, out currentEmotion);
            }
        }

        /// <summary>
        /// Waits until the studio audio is ready, then another second, then turns voice output back
        /// on and polls VoiceCreator. CheckIsAIResponding waits for the queued clips to finish
        /// playing and ends talking with a one-second delay on the end-talking event.
        /// </summary>
        private async UniTaskVoid OnStudioStartRecord(string e)
        {
            var startRequest = JsonConvert.DeserializeObject<WebsocketEvent>(e);
            if (startRequest != null)
            {
                await UniTask.WaitUntil(() => !isStudioRequestProcessing && isStudioCanRecord);
                await UniTask.Delay(1000);
                voiceCreator.DisableVoice = false;
                Timing.KillCoroutines(waitRespond);
                waitRespond = Timing.RunCoroutine(CheckIsAIResponding(1f));
            }
        }

        private void OnSetTalkingSpeed(string e)
        {
            var talkingSpeedRequest = JsonConvert.DeserializeObject<WebsocketEvent<float>>(e);
            if (talkingSpeedRequest != null)
            {
                // Stored as an offset from normal speed, so a payload of 1.25 becomes 0.25 and 1
                // means no change. It is applied once a character exists.
                currentIncreasedSpeed = talkingSpeedRequest.data - 1;
                Timing.RunCoroutine(WaitCharacterNotNull(SetupAudioSpeed));
            }
        }

        private void SetupAudioSpeed()
        {
            if (currentCharacter)
            {
                currentCharacter.AdjustAudioSpeed(currentIncreasedSpeed);
            }
        }

        private void OnStartPreviewEmotion(string e)
        {
            var previewEmotionRequest = JsonConvert.DeserializeObject<WebsocketEvent<string>>(e);
            
            if (previewEmotionRequest == null || string.IsNullOrEmpty(previewEmotionRequest.data))
            {
                return;
            }
            var emotion = NewEmotion.Neutral;
            // TryParse overwrites the Neutral set above, so an unknown name leaves emotion at the
            // enum's default value.
            Enum.TryParse(previewEmotionRequest.data, true, out emotion);
            if (currentCharacter)
            {
                // The emotion is previewed through the talking animation, and no audio is
                // involved. Stop-preview returns the body to idle.
                currentCharacter.BodyControl.HandleTalking(emotion);
            }
        }

        private void OnStopPreviewEmotion(string e)
        {
            var stopPreviewRequest = JsonConvert.DeserializeObject<WebsocketEvent>(e);
            if (stopPreviewRequest != null)
            {
                if (currentCharacter)
                {
                    currentCharacter.BodyControl.HandleIdle();
                }
            }
        }

        private void OnChangeBackgroundColor(string e)
        {
            var backgroundColorRequest = JsonConvert.DeserializeObject<WebsocketEvent<ChangeBackgroundColorRequest>>(e);
            if (backgroundColorRequest != null)
            {
                Singleton<RenderManager>.Instance.ChangeBackgroundColor(backgroundColorRequest);
            }
        }

        private void OnChangeBackgroundImage(string e)
        {
            var backgroundImageRequest = JsonConvert.DeserializeObject<WebsocketEvent<ChangeBackgroundImageRequest>>(e);
            if (backgroundImageRequest != null)
            {
                Singleton<RenderManager>.Instance.ChangeBackgroundImage(backgroundImageRequest).Forget();
            }
        }


        private void OnToggleInput()
        {
        }

        /// <summary>
        /// Flips the debug window's visibility each time the event arrives.
        /// </summary>
        private void OnToggleDebug()
        {
            debugWindow.gameObject.SetActive(!debugWindow.activeSelf);
        }

        private void OnClientConnected()
        {
            Logger.Log("Handle hello");
            if (!currentCharacter)
            {
                return;
            }

            currentCharacter.BodyControl.HandleHello();
        }

        private void OnStartRecording()
        {
            if (!currentCharacter)
            {
                return;
            }

            currentCharacter.BodyControl.HandleHearing();
        }

        /// <summary>
        /// Chat voice text goes to VoiceCreator for generation. The lipsync pitch profile is
        /// swapped only when the pitch changes, and an emotion in the payload is stored for the
        /// next talking animation. Through the shared firstGenerated flag, only the first chunk
        /// after a start-process event gets a task ID.
        /// </summary>
        private void OnReceiveVoice(string e)
        {
            if (isHidden)
                return;

            var chatRequest = JsonConvert.DeserializeObject<WebsocketEvent<ChatbotVoiceRequest>>(e);
            if (chatRequest != null)
            {
                if (currentCharacter && currentCharacter.uLipSync && currentPitchProfile != chatRequest.data.voicePitch &&
                    Singleton<LipsyncProfileManager>.HasReference)
                {
                    Singleton<LipsyncProfileManager>.Instance.AssignLipsyncProfile(currentCharacter.uLipSync, chatRequest.data.voicePitch);
                    currentPitchProfile = chatRequest.data.voicePitch;
                }

                if (!string.IsNullOrEmpty(chatRequest.data.emotion))
                {
                    Enum.TryParse(chatRequest.data.emotion, true, out currentEmotion);
                }

                if (!string.IsNullOrEmpty(chatRequest.data.voice))
                {
                    GenerateVoice(chatRequest.data, ref firstGenerated);
                }
            }
        }
        private void OnRequestPosition(string e)
        {
            var requestPosition = JsonConvert.DeserializeObject<WebsocketEvent>(e);
            if (requestPosition != null)
            {
                SendPosition();
            }
        }

        /// <summary>
        /// Reports the camera's rotation, pan and zoom. The StudioPosition JSON is put in as a
        /// string field, so the client receives it double-encoded. It needs currentCharacter to be
        /// set.
        /// </summary>
        private void SendPosition()
        {
            string position = JsonConvert.SerializeObject(new StudioPosition
            {
                rotationX = currentCharacter.targetedCamera.CurrentRotation.x,
                rotationY = currentCharacter.targetedCamera.CurrentRotation.y,
                panX = currentCharacter.targetedCamera.CurrentAdditionalPanPosition.x,
                panY = currentCharacter.targetedCamera.CurrentAdditionalPanPosition.y,
                zoom = currentCharacter.targetedCamera.ZoomLevel,
            });
            WebsocketEvent<string> sendPositionEvent = new WebsocketEvent<string>
            {
                eventName = StudioSendPosition,
                data = position
            };
            SendWS(JsonConvert.SerializeObject(sendPositionEvent));
        }

        private void OnSetSubtitleVisibility(string e)
        {
            var subtitleVisibilityRequest = JsonConvert.DeserializeObject<WebsocketEvent<bool>>(e);
            if (subtitleVisibilityRequest != null)
            {
                landscapeSubtitle?.SetSubtitleVisibility(subtitleVisibilityRequest.data);
                portraitSubtitle?.SetSubtitleVisibility(subtitleVisibilityRequest.data);
            }
        }

        /// <summary>
        /// Like OnReceiveVoice, but the voice is queued for playback through EnqueueAudioToPlay
        /// instead of generation. Every request gets a new task ID, so each one starts talking mode
        /// when it plays.
        /// </summary>
        private void OnRequestSpeech(string e)
        {
            if (isHidden)
                return;

            var chatRequest = JsonConvert.DeserializeObject<WebsocketEvent<ChatbotVoiceRequest>>(e);
            if (chatRequest == null) return;
            if (currentCharacter && currentCharacter.uLipSync && currentPitchProfile != chatRequest.data.voicePitch &&
                Singleton<LipsyncProfileManager>.HasReference)
            {
                Singleton<LipsyncProfileManager>.Instance.AssignLipsyncProfile(currentCharacter.uLipSync, chatRequest.data.voicePitch);
                currentPitchProfile = chatRequest.data.voicePitch;
            }
            if (!string.IsNullOrEmpty(chatRequest.data.emotion))
                Enum.TryParse(chatRequest.data.emotion, true, out currentEmotion);

            if (!string.IsNullOrEmpty(chatRequest.data.voice))
                PlayVoice(chatRequest.data);
        }
        /// <summary>
        /// Polls every frame until VoiceCreator has no queued or chat entries, nothing is playing
        /// or being created, and no stream is active. Then it ends talking, delaying the
        /// end-talking event by the given seconds.
        /// </summary>
        private IEnumerator<float> CheckIsAIResponding(float delay = 0)
        {
            while (voiceCreator.voiceQueue.Count > 0 || voiceCreator.voiceChat.Count > 0 || voiceCreator.AudioPlayer.isPlaying || voiceCreator.isCreating || (voiceCreator.streamingSession != null && voiceCreator.streamingSession.isStreaming))
            {
                yield return float.NegativeInfinity;
            }

            EndTalking(delay);
        }


        /// <summary>
        /// Runs for every played chunk. It clears isProcessing, sends voice-played, and shows the
        /// chunk's text in the subtitle for the current orientation while hiding the other one.
        /// Only a result whose task ID matches currentTaskID goes on to enable lipsync and start
        /// talking mode.
        /// </summary>
        private void StartTalking(VoiceCreationResult voiceResult)
        {
            isProcessing = false;
            Logger.Log("Start talking");
            currentCharacter.characterBlendshape?.KillForcer();
            OnVoicePlayed();
            Logger.Log("Start talking : " + voiceResult?.ToString());
            
            CameraOrientation currentOrientation = ScreenUtils.GetCameraOrientation();
            Logger.Log("Orientation ==> " + currentOrientation);
            if (currentOrientation == CameraOrientation.Landscape)
            {
                landscapeSubtitle.ShowSubtitle(voiceResult.message);
                portraitSubtitle.HideSubtitle();
            }
            else
            {
                portraitSubtitle.ShowSubtitle(voiceResult.message);
                landscapeSubtitle.HideSubtitle();
            }
            
            if (currentTaskID != voiceResult.taskID)
                return;
            currentCharacter.SetLipsyncState(true);
            StartTalking();
            currentCharacter.StartTalkingMode();
        }

        /// <summary>
        /// Runs at most once per turn, because isTalking blocks repeats until EndTalking. The body
        /// animation and start-talking event wait in WaitStartTalking until IsOtherPlaying is
        /// false. CancelWith ties that coroutine to this GameObject.
        /// </summary>
        private void StartTalking()
        {
            if (isProcessing || isTalking)
                return;
            isTalking = true;
            currentCharacter.SetLipsyncDisable(false);
            Timing.KillCoroutines(waitTalking);
            waitTalking = Timing.RunCoroutine(WaitStartTalking().CancelWith(gameObject));
        }

        private IEnumerator<float> WaitStartTalking()
        {
            while (voiceCreator.IsOtherPlaying())
            {
                yield return float.NegativeInfinity;
            }

            currentCharacter.BodyControl?.HandleTalking(currentEmotion);
            OnStartTalking();
        }

        private IEnumerator<float> DelayAndAct(float delay, Action Do)
        {
            yield return Timing.WaitForSeconds(delay);
            Do?.Invoke();
        }

        /// <summary>
        /// Does nothing unless talking is active. It disables lipsync, returns the body to idle,
        /// ends creation and any PCM stream, and hides both subtitles. With a nonzero delay, only
        /// the end-talking event is postponed, and the rest happens immediately.
        /// </summary>
        public void EndTalking(float delay = 0)
        {
            if (!isTalking)
                return;
            currentCharacter.SetLipsyncState(false);
            isProcessing = false;
            isTalking = false;
            currentCharacter.EndTalkingMode();
            currentCharacter.BodyControl?.HandleIdle();
            // A delay of 0 sends the event in the same frame. CheckIsAIResponding from the studio
            // path passes 1 second.
            if (delay == 0)
                OnEndTalking();
            else
                Timing.RunCoroutine(DelayAndAct(delay, () =>
                {
                    OnEndTalking();
                }));
            voiceCreator.CreationEnded();
            voiceCreator.StopPCMStreaming();
            portraitSubtitle?.HideSubtitle();
            landscapeSubtitle?.HideSubtitle();
        }

        /// <summary>
        /// Builds a cached generation request, falling back to defaultVoiceID when none is given.
        /// Only when the flag is still false does the request get a fresh task ID, and then the
        /// flag is set. The caller passes the field by ref, so the first chunk after
        /// OnStartProcessing becomes the one that starts talking mode.
        /// </summary>
        private void GenerateVoice(ChatbotVoiceRequest voiceRequest, ref bool firstGenerated)
        {
            var request = new VoiceCreationRequest
            {
                message = voiceRequest.voice,
                voiceID = string.IsNullOrEmpty(voiceRequest.voiceID) ? defaultVoiceID : voiceRequest.voiceID,
                cache = true,
                actor = "actor",
                CancellationTokenSource = new CancellationTokenSource()
            };
            if (!firstGenerated)
            {
                currentTaskID = Guid.NewGuid().ToString();
                request.taskID = currentTaskID;
                firstGenerated = true;
            }

            voiceCreator.AddVoice(request);
        }

        private void PlayVoice(ChatbotVoiceRequest voiceRequest)
        {
            var request = new VoiceCreationRequest
            {
                message = voiceRequest.voice,
                voiceID = string.IsNullOrEmpty(voiceRequest.voiceID) ? defaultVoiceID : voiceRequest.voiceID,
                cache = true,
                actor = "actor",
                CancellationTokenSource = new CancellationTokenSource(),
                taskID = currentTaskID = Guid.NewGuid().ToString()
            };
            
            voiceCreator.EnqueueAudioToPlay(request);
        }

        /// <summary>
        /// Handles speech recognition finding nothing. With reminderCount 2, the first two events
        /// play the no-result animation and clip. The third locks the handler for delayInMinute ×
        /// 60 seconds (180 by default) and resets the count, and events during the lock are
        /// ignored.
        /// </summary>
        private void OnSTTNoResult()
        {
            if (!currentCharacter)
            {
                return;
            }

            if (noResultLocked)
            {
                return;
            }

            if (currentReminderCycle < reminderCount)
            {
                currentCharacter.BodyControl.HandleNoResult();
                currentReminderCycle++;
                
                currentCharacter.SetLipsyncDisable(false);

                if (currentCharacter.NoResultClip != null)
                {
                    voiceCreator.PlayFromPlayer(currentCharacter.NoResultClip);
                    Timing.KillCoroutines(audioHandler);
                    audioHandler = Timing.RunCoroutine(WaitVoiceStopped());
                }
            }
            else
            {
                // Stop taking voices
                Timing.KillCoroutines(locker);
                noResultLocked = true;
                currentReminderCycle = 0;
                // Unlock
                locker = Timing.RunCoroutine(DelayAndAct(delayInMinute * 60, () => noResultLocked = false));
            }
        }

        /// <summary>
        /// Yields one frame before polling isPlaying, so the clip started just before has a frame
        /// to begin. Once playback stops, it resets the face blendshapes with lip value 0.4.
        /// </summary>
        private IEnumerator<float> WaitVoiceStopped()
        {
            yield return float.NegativeInfinity;
            while (voiceCreator.AudioPlayer.isPlaying)
            {
                yield return float.NegativeInfinity;
            }

            currentCharacter.ResetBlendshape(lip: 0.4f);
        }

        /// <summary>
        /// Starts a new turn. It clears firstGenerated so the next voice chunk gets a task ID, sets
        /// isProcessing so talking waits for a played result, and shows the thinking animation.
        /// </summary>
        private void OnStartProcessing()
        {
            if (!currentCharacter)
            {
                return;
            }

            if (isHidden)
            {
                return;
            }
            firstGenerated = false;
            isProcessing = true;
            currentCharacter.BodyControl?.HandleThinking();
        }

        /// <summary>
        /// Any previous responder check is killed, and a new one ends talking as soon as
        /// VoiceCreator goes idle.
        /// </summary>
        private void OnEndProcess()
        {
            if (isHidden)
            {
                return;
            }
            Timing.KillCoroutines(waitRespond);
            waitRespond = Timing.RunCoroutine(CheckIsAIResponding());
        }


        #region Character Changing Logic

        /// <summary>
        /// Swaps the character for the requested traits. Null trait data falls back to a default
        /// body in the Byte collection. The config is found by slug first, then by parsing the
        /// collection ID as an NFTGroup name, and Enum.Parse is case-sensitive and throws for a
        /// name that is not a member. With a character present, the swap runs after byeTransition
        /// plus delayTransition seconds, 2.5 by default, with the loading screen shown in between.
        /// </summary>
        async UniTaskVoid OnChangeCharacterByTraits(string e)
        {
            isChatReady = false;
            var traitsRequest = JsonConvert.DeserializeObject<WebsocketEvent<TraitsData>>(e);
            if (traitsRequest != null)
            {
                var finalData = traitsRequest.data;
                // previousRequest gets a deep copy of the attribute list, so later edits to the
                // request data do not change it.
                previousRequest = new TraitsData() { attributes = new List<NFTAttribute>() };
                Debug.Log(finalData);
                if (finalData == null)
                {
                    Logger.Log("final data is null");
                    finalData = new TraitsData()
                    {
                        collectionID = NFTGroup.Byte.ToString().ToLower(),
                        attributes = new List<NFTAttribute>()
                        {
                            new NFTAttribute() { trait_type = "body", value = "byte_default" }
                        }
                    };
                }

                // Clone traits data to previous
                foreach (var attr in finalData.attributes)
                {
                    var clone = new NFTAttribute()
                        { trait_type = attr.trait_type, value = attr.value };
                    previousRequest.attributes.Add(clone);
                }

                var config = RenderManager.Configs.Find(x => x.slug == finalData.collectionID);
                if (config == null)
                {
                    var enumGroup =
                        (NFTGroup)Enum.Parse(typeof(NFTGroup), finalData.collectionID);
                    config = RenderManager.Configs.Find(x => x.group == enumGroup);
                    if (config == null)
                    {
                        return;
                    }
                }

                isChangingProcess = true;
                // Killing both pending coroutines means a second request during the transition
                // replaces the first instead of loading two characters.
                Timing.KillCoroutines(instantiateCoroutine);
                Timing.KillCoroutines(byeCoroutine);

                if (currentCharacter)
                {
                    byeCoroutine = Timing.RunCoroutine(DelayAndAct(byeTransition, () =>
                    {
                        OnSignalShowLoadingScreen();
                        instantiateCoroutine = Timing.RunCoroutine(DelayAndAct(delayTransition, async () =>
                        {
                            if (currentCharacter)
                            {
                                Destroy(currentCharacter.gameObject);
                            }

                            await TryInstantiateTraits(finalData, config);
                        }));
                    }));
                }
                else
                {
                    await TryInstantiateTraits(finalData, config);
                }

                // Set as soon as the swap is scheduled, not after the new character has loaded.
                isHidden = false;
            }
        }

        /// <summary>
        /// Destroys any current character and asks RenderManager to build the new one at
        /// spawnPoint. currentCharacter is only replaced when OnAllAdditionalAssetLoaded runs, so
        /// it is not reassigned here.
        /// </summary>
        public async UniTask TryInstantiateTraits(TraitsData data, CollectionConfiguration config)
        {
            if (currentCharacter != null)
            {
                Destroy(currentCharacter.gameObject);
            }

            Logger.Log("Instantiating process...");
            RenderRequest request = new RenderRequest(config, data, OnCheck, OnAllAdditionalAssetLoaded, OnError,
                spawnPoint);
            await Singleton<RenderManager>.Instance.Load(request);
            isHidden = false;
        }

        /// <summary>
        /// Centres and resets the camera, then enables controls by product: orbit and zoom for
        /// Collection, pan and zoom for Studio, and nothing extra for ChatRoom. The direction
        /// component is turned off only when orbiting is allowed without panning, and on in every
        /// other combination.
        /// </summary>
        private void SetupCamera(CharacterEntity _currentCharacter)
        {
            if (_currentCharacter && _currentCharacter.targetedCamera)
            {
                _currentCharacter.targetedCamera.SetCameraFocusType(CamBasePositionType.Center);
                _currentCharacter.targetedCamera.ResetCam();
                switch (CurrentDojoProduct)
                {
                    case DojoProductType.Collection:
                        _currentCharacter.targetedCamera.CanRotateOrbit = true;
                        _currentCharacter.targetedCamera.CanZoom = true;
                        break;
                    case DojoProductType.Studio:
                        _currentCharacter.targetedCamera.CanPan = true;
                        _currentCharacter.targetedCamera.CanZoom = true;
                        break;
                }

                if (_currentCharacter.characterDirection)
                {
                    _currentCharacter.characterDirection.enabled = _currentCharacter.targetedCamera.CanPan ||
                                                                  !_currentCharacter.targetedCamera.CanRotateOrbit;
                }

            }
        }

        private void OnError(string error)
        {
            Logger.LogError(error);
        }

        /// <summary>
        /// Called by RenderManager when a character is fully built. It hides the loading screen,
        /// adopts the entity and its config, plays the entrance animation (which then raises
        /// OnReadyChat), configures the camera, and sends voice through the character's audio
        /// source.
        /// </summary>
        private void OnAllAdditionalAssetLoaded(CharacterEntity entity, CollectionConfiguration configuration)
        {
            OnSignalHideLoadingScreen();
            currentCharacter = entity;
            currentCollectionConfig = configuration;
            if (currentCharacter)
            {
                currentCharacter.BodyControl?.HandleEntrance(() => CharacterEntity.OnReadyChat?.Invoke());
                SetupCamera(currentCharacter);
                voiceCreator.AudioPlayer = currentCharacter.audioSource;
                
                // In Studio, every zoom, pan or rotate sends the new camera state to the client,
                // and one position is sent right away as a baseline.
                if (CurrentDojoProduct == DojoProductType.Studio)
                {
                    
                    currentCharacter.targetedCamera.OnZoom += () =>
                    {
                        SendPosition();
                    };
                    currentCharacter.targetedCamera.OnPan += () =>
                    {
                        SendPosition();
                    };
                    currentCharacter.targetedCamera.OnRotate += () =>
                    {
                        SendPosition();
                    };
                    SendPosition();
                }
            }
        }

        private void OnCheck(TraitsData data)
        {
            foreach (var attr in data.attributes)
            {
                Logger.Log("R==>[" + attr.trait_type + "] " + attr.value + " exist");
            }
        }

        /// <summary>
        /// The integer payload is cast directly to DojoProductType. The floor is shown only in
        /// Collection. Camera setup waits for a character, and productTypeChanged lets the
        /// parameterless SetupCamera run from then on.
        /// </summary>
        private void OnChangeProductType(string e)
        {
            var productRequest = JsonConvert.DeserializeObject<WebsocketEvent<int>>(e);
            if (productRequest != null)
            {
                productTypeChanged = true;
                DojoProductType productType = (DojoProductType)productRequest.data;
                CurrentDojoProduct = productType;
                voiceCreator.DisableVoice = false;
                if (floorParent)
                {
                    floorParent.gameObject.SetActive(CurrentDojoProduct == DojoProductType.Collection);
                }
                Timing.RunCoroutine(WaitCharacterNotNull(SetupCamera));
            }
        }

        /// <summary>
        /// Applies a client-supplied pan, rotation and zoom to the camera. It waits for a character
        /// first, so a position sent during loading is applied once one exists.
        /// </summary>
        private void OnSetPosition(string e)
        {
            Debug.Log($"Set Position Event Data : {e}");
            var setPositionRequest = JsonConvert.DeserializeObject<WebsocketEvent<StudioPosition>>(e);
            if (setPositionRequest != null)
            {
                Debug.Log($"Deserialized Set position event : {setPositionRequest.data}");
                Debug.Log($"Set position: {setPositionRequest.data.panX} {setPositionRequest.data.panY} {setPositionRequest.data.rotationX} {setPositionRequest.data.rotationY}");
                Timing.RunCoroutine(WaitCharacterNotNull(() =>
                {
                    if (currentCharacter)
                    {
                        Vector2 targetPositionPan = new Vector2(setPositionRequest.data.panX, setPositionRequest.data.panY);
                        Vector2 targetPositionRotation =
                            new Vector2(setPositionRequest.data.rotationX, setPositionRequest.data.rotationY);
                        currentCharacter.targetedCamera.SetPosition(targetPositionPan,targetPositionRotation,setPositionRequest.data.zoom);
                    }
                }));
            }
        }

        /// <summary>
        /// Polls every frame. Unity's overloaded == makes a destroyed character count as null, so
        /// during a swap this waits for the replacement.
        /// </summary>
        private IEnumerator<float> WaitCharacterNotNull(Action OnDone)
        {
            while (currentCharacter == null)
            {
                yield return float.NegativeInfinity;
            }
            OnDone?.Invoke();
        }
        
        /// <summary>
        /// Same camera rules as the overload above, but for the current character. It only runs
        /// after at least one product-type change.
        /// </summary>
        private void SetupCamera()
        {
            if(!productTypeChanged) return;
            if (currentCharacter && currentCharacter.targetedCamera)
            {
                currentCharacter.targetedCamera.SetCameraFocusType(CamBasePositionType.Center);
                currentCharacter.targetedCamera.ResetCam();
                switch (CurrentDojoProduct)
                {
                    case DojoProductType.Collection:
                        currentCharacter.targetedCamera.CanRotateOrbit = true;
                        currentCharacter.targetedCamera.CanZoom = true;
                        break;
                    case DojoProductType.Studio:
                        currentCharacter.targetedCamera.CanPan = true;
                        currentCharacter.targetedCamera.CanZoom = true;
                        break;
                }
                if (currentCharacter.characterDirection)
                {
                    currentCharacter.characterDirection.enabled = currentCharacter.targetedCamera.CanPan ||
                                                                  !currentCharacter.targetedCamera.CanRotateOrbit;
                }

            }
        }

        #endregion



        private void OnChangeTheme(string e)
        {
            var themeRequest = JsonConvert.DeserializeObject<WebsocketEvent<int>>(e);
            if (themeRequest != null)
            {
                // Theme 0 shows the light floor. Any other value shows the dark floor.
                if (themeRequest.data == 0)
                {
                    darkModeFloor.SetActive(false);
                    lightModeFloor.SetActive(true);
                    return;
                }

                darkModeFloor.SetActive(true);
                lightModeFloor.SetActive(false);
            }
        }

        private void OnChangeMode(string e)
        {
            var modeRequest = JsonConvert.DeserializeObject<WebsocketEvent<ChangeModeRequest>>(e);
            if (modeRequest != null)
            {
                // Only the ChatRoom product responds. The mode index is cast directly to a camera
                // focus type.
                if (CurrentDojoProduct != DojoProductType.ChatRoom)
                    return;

                if (!useWebsocket)
                {
                    CurrentCamBasePositionType = (CamBasePositionType)modeRequest.data.indexMode;
                    currentCharacter.targetedCamera.SetCameraFocusType(CurrentCamBasePositionType);
                }
            }
        }

        private void OnToggleVoice(string e)
        {
            var voiceRequest = JsonConvert.DeserializeObject<WebsocketEvent<bool>>(e);
        }

        /// <summary>
        /// Also called by OnHideCharacter. It ends talking, force-stops VoiceCreator, and kills the
        /// responder and talking waits so neither can restart the animation afterwards.
        /// </summary>
        private void OnStopGenerate()
        {
            EndTalking();
            voiceCreator.ForceStop();
            
            Timing.KillCoroutines(waitRespond);
            Timing.KillCoroutines(waitTalking);
        }
        #region Audio Stream =================================
        /// <summary>
        /// Opens a PCM streaming session on VoiceCreator. Clearing isProcessing lets StartTalking()
        /// run when the first chunk arrives.
        /// </summary>
        private void OnStartAudioStream(string e)
        {
            var startRequest = JsonConvert.DeserializeObject<WebsocketEvent<StreamAudioStartRequest>>(e);
            if (startRequest == null)
            {
                return;
            }
            voiceCreator.StartPCMStreamingSession(startRequest.data);
            isProcessing = false;
        }
        
        private void OnFeedAudioStream(string e)
        {
            var feedRequest = JsonConvert.DeserializeObject<WebsocketEvent<ChatbotVoiceRequest>>(e);
            if (feedRequest == null)
            {
                return;
            }

            // The first chunk of a stream makes a fresh task ID and passes it to StartTalking, so
            // talking mode starts with the stream. Later chunks only feed audio.
            if (!isTalking)
            {
                var taskID = Guid.NewGuid().ToString();
                currentTaskID = taskID;
                StartTalking(new VoiceCreationResult { taskID = taskID });
            }
            // The voice field carries the base64 PCM data here, not text.
            voiceCreator.FeedPCMBase64Chunk(feedRequest.data.voice);
        }

        private void OnStopAudioStream()
        {
            voiceCreator.EndPCMStreaming();
        }

        #endregion
        /// <summary>
        /// Looks up display text by key and fills its placeholders before sending it as an
        /// "app/process-info" event. Sizes and percentage are formatted with no decimals, so 12.6
        /// becomes "13". A missing key or empty text sends nothing.
        /// </summary>
        public void OnSignalProgressText(string key, string loadedName = "", int currentStep = 0, int maxStep = 0,
            float currentSize = 0, float totalSize = 0, float percentage = 0)
        {
            string rawText = copyData.ContainsKey(key) ? copyData[key] : "";
            if (string.IsNullOrEmpty(rawText))
            {
                return;
            }

            rawText = rawText.Replace("{FILE_SIZE}", totalSize.ToString("F0"));
            rawText = rawText.Replace("{TOTAL_SIZE}", currentSize.ToString("F0"));
            rawText = rawText.Replace("{LOAD_PERCENTAGE}", percentage.ToString("F0"));
            rawText = rawText.Replace("{LOAD_NAME}", loadedName);
            rawText = rawText.Replace("{STEP_SIZE_CURRENT}", currentStep.ToString());
            rawText = rawText.Replace("{STEP_SIZE_MAX}", maxStep.ToString());

            var newEvent = new WebsocketEvent<string>
            {
                eventName = "app/process-info",
                data = rawText
            };

            var anotherEvent = JsonConvert.SerializeObject(newEvent);
            SendWS(JsonConvert.SerializeObject(newEvent));
        }

        public void OnSignalHideLoadingScreen()
        {
            var newEvent = new WebsocketEvent()
            {
                eventName = "app/hide-loading-screen"
            };
            SendWS(JsonConvert.SerializeObject(newEvent));
            Logger.Log("Hide loading screen");
        }

        /// <summary>
        /// Raised through CharacterEntity.OnReadyChat when a character's entrance finishes. It
        /// marks chat as ready and tells the client. Only with websockets off does it also switch
        /// the character to camera 1.
        /// </summary>
        public void OnSignalReadyChat()
        {
            isChatReady = true;
            if(!useWebsocket)
                currentCharacter.SetCamera(1);
            var newEvent = new WebsocketEvent
            {
                eventName = "app/signal-ready-chat"
            };
            SendWS(JsonConvert.SerializeObject(newEvent));
        }

        public void OnSignalShowLoadingScreen()
        {
            var newEvent = new WebsocketEvent()
            {
                eventName = "app/show-loading-screen"
            };
            SendWS(JsonConvert.SerializeObject(newEvent));
        }

        private void OnVoicePlayed()
        {
            var newEvent = new WebsocketEvent
            {
                eventName = "app/voice-played"
            };
            SendWS(JsonConvert.SerializeObject(newEvent));
        }

        private void OnStartTalking()
        {
            var newEvent = new WebsocketEvent()
            {
                eventName = "app/start-talking"
            };
            SendWS(JsonConvert.SerializeObject(newEvent));
        }

        private void OnEndTalking()
        {
            var newEvent = new WebsocketEvent()
            {
                eventName = "app/end-talking"
            };
            SendWS(JsonConvert.SerializeObject(newEvent));
        }

    }
}
