/*
 * Loads Addressable scenes on request from a websocket host and keeps that connection alive. Start
 * wires the socket, starts a polling coroutine and registers three event handlers on the
 * DojoEventProcessor. Raw socket messages are not handled here: they are queued on that processor,
 * which reaches OnSetEnvironment, OnStartLoadScene or OnGetAssetVersion by event name. Each
 * payload is a JSON WebsocketEvent whose data string carries the environment, scene address or
 * version. On each connection the host is told the app is ready, and starting a scene load stops
 * further environment changes from being accepted.
 */
using System;
using System.Collections.Generic;
using SolriBex.Utilities.Logging;
using SolriBex.EnvironmentManagement;
using SolriBex.Dojo;
using SolriBex.Dojo.Domain;
using SolriBex.Websocket.Core;
using Cysharp.Threading.Tasks;

using MEC;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using Logger = SolriBex.Utilities.Logging.Logger;

namespace SolriBex.SceneManagement.SceneLoader
{
    public class SceneAddressableManager : MonoBehaviour
    {
        /// <summary>
        /// Seconds between connection checks in KeepConnection.
        /// </summary>
        [SerializeField] private float timeCheck = 2.0f;
        private AddressableConfigurator configurator = new AddressableConfigurator();
        private WebSocketReceiver ws = default;
        [SerializeField] private EnvironmentConfig config;

        private DojoEventProcessor dojoEventProcessor = default;

        bool _enableInput = true;
        public bool useWebsocket;

        bool connecting;
        bool inited;

        bool environmentSet;

        private CoroutineHandle keepConnectionHandle;

        /// <summary>
        /// InitWS runs first so ws is assigned even with the websocket off, which OnDestroy depends
        /// on when it unsubscribes. The handlers are registered only if a DojoEventProcessor is
        /// found.
        /// </summary>
        private void Start()
        {
            InitWS();
            ConstantCheckWS();

            if (dojoEventProcessor == null)
            {
                dojoEventProcessor = FindObjectOfType<DojoEventProcessor>();
            }

            dojoEventProcessor?.RegisterHandler("app/set-environment", OnSetEnvironment);
            dojoEventProcessor?.RegisterHandler("app/load-scene", OnStartLoadScene);
            dojoEventProcessor?.RegisterHandler("app/get-asset-version", OnGetAssetVersion);
        }

        /// <summary>
        /// The set-environment handler is removed first, so an environment switch is no longer
        /// accepted once a load starts. The load activates the scene when done, at priority 100,
        /// and with the default Single mode it replaces the loaded scenes; the result is only
        /// logged in OnSceneLoaded.
        /// </summary>
        public void LoadScene(string sceneAddress, LoadSceneMode loadMode = LoadSceneMode.Single)
        {
            _enableInput = false;

            dojoEventProcessor?.UnregisterHandler("app/set-environment");
            Logger.Log("loadScene: " + sceneAddress);
            var sceneOperation = Addressables.LoadSceneAsync(sceneAddress, loadMode, true, 100);
            sceneOperation.Completed += OnSceneLoaded;
        }

        void OnSceneLoaded(AsyncOperationHandle<SceneInstance> operation)
        {
            if (operation.Status == AsyncOperationStatus.Succeeded)
            {
                Debug.Log("Scene loaded successfully: " + operation.Result.Scene.name);
            }
            else
            {
                Debug.LogError("Failed to load scene: " + operation.DebugName);
            }
        }

        /// <summary>
        /// Assigns the shared receiver, then, only when useWebsocket is on, subscribes four
        /// handlers and starts a connect without awaiting it. KeepConnection calls this again after
        /// a drop, and Ws_OnClose removes the same handlers before that.
        /// </summary>
        void InitWS()
        {
            ws = WebSocketReceiver.Instance;

            if (!useWebsocket) return;
            ws.SetUrl("ws://localhost:8080/ws?host=1");
            ws.OnConnected += OnConnected;
            ws.OnError += Ws_OnError;
            ws.OnDisconnected += Ws_OnClose;
            ws.OnMessageReceived += QueueEvent;

            ws.Connect().Forget();

            Logger.Log("[WS] Connecting...");
        }


        public void ConstantCheckWS()
        {
            if (!useWebsocket) return;
            keepConnectionHandle = Timing.RunCoroutine(KeepConnection());
        }

        /// <summary>
        /// Every timeCheck seconds it checks the socket; if it is not alive, it waits two frames
        /// and reconnects through InitWS. It loops until OnDestroy kills its handle.
        /// </summary>
        IEnumerator<float> KeepConnection()
        {
            while (true)
            {
                yield return Timing.WaitForSeconds(timeCheck);

                if (!ws.IsAlive)
                {
                    Logger.Log("[WS] Disconnected!");
                    yield return Timing.WaitForOneFrame;
                    yield return Timing.WaitForOneFrame;
                    InitWS();
                }
            }
        }

        void OnDestroy()
        {
            Timing.KillCoroutines(keepConnectionHandle);
            ws.OnConnected -= OnConnected;
            ws.OnError -= Ws_OnError;
            ws.OnDisconnected -= Ws_OnClose;
            ws.OnMessageReceived -= QueueEvent;
        }

        /// <summary>
        /// Clears environmentSet, applies the received environment to EnvironmentManager, then
        /// calls the configurator's ChangeEnvironment; failures from both are only logged. Nothing
        /// happens if the JSON yields null or no EnvironmentManager exists.
        /// </summary>
        void OnSetEnvironment(string e)
        {
            WebsocketEvent<string> environment = JsonConvert.DeserializeObject<WebsocketEvent<string>>(e);

            if (environment != null)
            {
                if (EnvironmentManager.HasReference)
                {
                    environmentSet = false;

                    Logger.Log("Setting up to => " + environment.data);
                    EnvironmentManager.Instance.SetEnvironment(environment.data, (err) => Debug.LogWarning(err));
                    configurator.ChangeEnvironment(() =>
                    {
                        Debug.Log("Sucess");
                    }, (error) =>
                    {
                        Debug.LogError(error);
                    });
                }
            }
        }

        /// <summary>
        /// The event's data is used as the Addressables key, loaded with the default Single mode.
        /// </summary>
        void OnStartLoadScene(string message)
        {
            WebsocketEvent<string> e = JsonConvert.DeserializeObject<WebsocketEvent<string>>(message);
            LoadScene(e.data);
        }

        void OnGetAssetVersion(string message)
        {
            WebsocketEvent<string> e = JsonConvert.DeserializeObject<WebsocketEvent<string>>(message);
            Logger.Log("Asset Version: " + e.data);
        }

        bool appLoadedCalled { get; set; }

        /// <summary>
        /// Sent on each connection: an app/app-ready event with no data, through SendWS.
        /// </summary>
        void OnConnected()
        {
            Logger.Log("[WS] Connected.");

            var appLoadedEvent = new WebsocketEvent
            {
                eventName = "app/app-ready",
            };
            SendWS(JsonConvert.SerializeObject(appLoadedEvent));

            return;
        }

        /// <summary>
        /// Clears connecting and detaches each handler InitWS attached, so the next InitWS call
        /// does not add them twice.
        /// </summary>
        private void Ws_OnClose(uint code)
        {
            Logger.Log("[WS] Connection Closed.[" + code + "]");
            connecting = default;
            ws.OnConnected -= OnConnected;
            ws.OnError -= Ws_OnError;
            ws.OnDisconnected -= Ws_OnClose;
            ws.OnMessageReceived -= QueueEvent;
        }

        private void Ws_OnError(string error)
        {
            Logger.Log("[WS] Error " + error);
            connecting = default;
        }

        /// <summary>
        /// Data is dropped silently when the websocket is off or not alive; nothing is buffered.
        /// </summary>
        public void SendWS(string data)
        {
            if (!useWebsocket) return;
            if (!ws.IsAlive)
            {
                return;
            }

            ws.Send(data);
        }

        void Update()
        {
        }

        /// <summary>
        /// Null or empty payloads are dropped, as is every message when no processor was found.
        /// </summary>
        void QueueEvent(string eventJSON)
        {
            if (string.IsNullOrEmpty(eventJSON)) return;
            dojoEventProcessor?.EnqueueMessage(eventJSON);
        }
    }
}
