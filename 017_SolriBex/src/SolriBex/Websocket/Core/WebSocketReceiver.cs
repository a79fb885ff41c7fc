/*
 * Keeps one WebSocketSharp connection that survives scene loads and relays its open, message,
 * error and close callbacks to C# events. SetUrl must come before Connect, which builds a fresh
 * socket unless the current one is alive. Send transmits only while the socket is alive; otherwise
 * it logs a warning and drops the data.
 */
using System;
using SolriBex.Utilities.Logging;
using Cysharp.Threading.Tasks;
using WebSocketSharp;
using Logger = SolriBex.Utilities.Logging.Logger;

namespace SolriBex.Websocket.Core
{
    public class WebSocketReceiver : Singleton<WebSocketReceiver>
    {
        private WebSocket _webSocket;
        private string _url;
        
        public event Action OnConnected;
        public event Action<uint> OnDisconnected;
        public event Action<string> OnError;
        public event Action<string> OnMessageReceived;
        public bool IsAlive => _webSocket != null && _webSocket.IsAlive;
        public WebSocketState ReadyState => _webSocket?.ReadyState ?? WebSocketState.Closed;
        
        public void SetUrl(string url)
        {
            _url = url;
        }
        
        private void Awake()
        {
            // Keeps this object across scene loads, so the connection and its subscribers persist.
            DontDestroyOnLoad(this);
        }
        
        public async UniTask Connect()
        {
            // A live socket is reused; a closed or never-created one is replaced, along with its
            // event handlers.
            if (_webSocket != null && _webSocket.IsAlive)
            {
                return;
            }
            
            _webSocket = new WebSocket(_url);
            _webSocket.OnOpen += (sender, e) => { OnConnected?.Invoke(); };

            _webSocket.OnMessage += (sender, e) => { OnMessageReceived?.Invoke(e.Data); };

            _webSocket.OnError += (sender, e) => { OnError?.Invoke(e.Message); };

            _webSocket.OnClose += (sender, e) => { OnDisconnected?.Invoke(e.Code); };
            
            // The blocking Connect call runs on a thread-pool thread, so the frame loop keeps
            // running during the handshake.
            System.Threading.Tasks.Task.Run(_webSocket.Connect);
            
            Logger.Log("Connecting to WebSocket at " + _url);
            
            // Completes once ReadyState reaches Open or Closed, checked each frame.
            var socket = _webSocket;
            // The socket is captured in a local, so the wait keeps watching this socket even if a
            // later Connect replaces _webSocket.
            await UniTask.WaitUntil(() => socket.ReadyState == WebSocketState.Open || socket.ReadyState == WebSocketState.Closed);
        }
        
        public void Send(string data)
        {
            if (IsAlive)
            {
                Logger.Log("Sending data: " + data);
                _webSocket.Send(data);
            }
            else
            {
                Logger.LogWarning("WebSocket is not connected. Cannot send data.");
            }
        }
        
        public void Close()
        {
            // The socket is not cleared here, so IsAlive turns false and the next Connect creates
            // a new one.
            if (_webSocket != null)
            {
                _webSocket.Close();
                Logger.Log("WebSocket connection closed.");
            }
        }
    }
}
