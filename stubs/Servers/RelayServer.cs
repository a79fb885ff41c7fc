// Stand-in for the websocket relay between the app (the peer with ?host=1) and its web client, and for that client (lines typed on standard input).
using System;
using System.Linq;
using System.Net;
using System.Threading;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Servers
{
    /// <summary>
    /// The relay at ws://localhost:PORT/ws: what the app (the peer that connected with ?host=1) sends goes to every other
    /// peer, and what any other peer sends goes to the app. The peers are the sessions it holds.
    /// </summary>
    public class RelayServer : StandInServer
    {
        WebSocketServer server;

        public override string Name => "relay";
        public override int DefaultPort => 8080;

        public override void Start(int port)
        {
            Port = port == 0 ? FreePort() : port;
            server = new WebSocketServer(IPAddress.Loopback, Port);
            server.Log.Output = (data, file) => { };
            server.AddWebSocketService<Peer>("/ws", peer => peer.Relay = this);
            server.Start();
        }

        public override void Stop()
        {
            try { server?.Stop(); } catch (Exception) { }
            server = null;
        }

        /// <summary>Passes a message on from the peer, as its side says.</summary>
        void Pass(Peer from, string data)
        {
            var sessions = server?.WebSocketServices["/ws"]?.Sessions;
            if (sessions == null) return;
            var to = sessions.Sessions.OfType<Peer>().Where(p => p.IsHost != from.IsHost && p.State == WebSocketState.Open).ToArray();
            Log(Name + ": " + (from.IsHost ? "app" : "client " + from.ID.Substring(0, 6)) + " -> " + to.Length + " peer(s): " + data);
            foreach (var peer in to) peer.Deliver(data);
        }

        public class Peer : WebSocketBehavior
        {
            internal RelayServer Relay;

            internal bool IsHost => Context.QueryString["host"] == "1";

            internal void Deliver(string data) => Send(data);

            protected override void OnOpen() => Relay.Log(Relay.Name + ": " + (IsHost ? "app" : "client " + ID.Substring(0, 6)) + " connected");

            protected override void OnClose(CloseEventArgs e) => Relay.Log(Relay.Name + ": " + (IsHost ? "app" : "client") + " left (" + e.Code + ")");

            protected override void OnMessage(MessageEventArgs e) => Relay.Pass(this, e.Data);
        }
    }

    /// <summary>Connects to the relay (the port given, else the relay's) as a client peer.</summary>
    public class RelayClient : StandInServer
    {
        WebSocket socket;

        public override string Name => "client";
        public override int DefaultPort => 8080;

        public override void Start(int port)
        {
            Port = port == 0 ? DefaultPort : port;
            socket = new WebSocket("ws://localhost:" + Port + "/ws");
            socket.Log.Output = (data, file) => { };
            socket.OnMessage += (sender, e) => Log("< " + e.Data);
            socket.OnClose += (sender, e) => Log("closed (" + e.Code + ")");
            socket.Connect();
            if (socket.ReadyState != WebSocketState.Open) throw new InvalidOperationException("no relay at ws://localhost:" + Port + "/ws");
        }

        public override void Stop()
        {
            socket?.Close();
            socket = null;
        }

        public void Send(string line) => socket.Send(line);

        /// <summary>Sends each line of standard input; a blank line is skipped.</summary>
        public override void Run()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
                if (line.Trim().Length > 0) Send(line.Trim());
            Thread.Sleep(1000);
            Stop();
        }
    }
}
