// Stand-in servers: the shared part (a name, a default port, start and stop on loopback, a log of each request).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Servers
{
    /// <summary>A stand-in server that a command or a test starts on loopback.</summary>
    public abstract class StandInServer : IDisposable
    {
        public abstract string Name { get; }
        public abstract int DefaultPort { get; }
        public int Port { get; protected set; }

        /// <summary>Where each request is logged (the console, for the command).</summary>
        public Action<string> Log { get; set; } = _ => { };

        public abstract void Start(int port);
        public abstract void Stop();

        /// <summary>Keeps the command's process up until the end of its input.</summary>
        public virtual void Run()
        {
            while (Console.In.ReadLine() != null) { }
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose() => Stop();

        /// <summary>The folder of a server's data (data/NAME beside the binary).</summary>
        public static string DataFolder(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static IEnumerable<Type> Types() => typeof(StandInServer).Assembly.GetTypes().Where(t => typeof(StandInServer).IsAssignableFrom(t) && !t.IsAbstract);

        public static IEnumerable<string> Names() => Types().Select(t => ((StandInServer)Activator.CreateInstance(t)).Name);

        public static StandInServer Create(string name) =>
            Types().Select(t => (StandInServer)Activator.CreateInstance(t)).FirstOrDefault(s => s.Name == name);
    }

    /// <summary>An HTTP stand-in on HttpListener: each request goes to Handle on a worker thread.</summary>
    public abstract class HttpStandIn : StandInServer
    {
        HttpListener listener;

        public override void Start(int port)
        {
            Port = port == 0 ? FreePort() : port;
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Prefixes.Add("http://localhost:" + Port + "/");
            listener.Start();
            Task.Run(Loop);
        }

        public override void Stop()
        {
            try { listener?.Stop(); listener?.Close(); } catch (ObjectDisposedException) { }
            listener = null;
        }

        async Task Loop()
        {
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            string body = null;
            byte[] bytes = null;
            if (request.HasEntityBody)
            {
                using (var buffer = new MemoryStream()) { request.InputStream.CopyTo(buffer); bytes = buffer.ToArray(); }
                body = (request.ContentEncoding ?? Encoding.UTF8).GetString(bytes);
            }
            Response response;
            try { response = Handle(request, body, bytes); }
            catch (Exception e) { response = Response.Text(500, e.Message); }
            response ??= Response.Text(404, "not found: " + request.Url.AbsolutePath);
            Log(Name + ": " + request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + response.Status);
            try
            {
                context.Response.StatusCode = response.Status;
                context.Response.ContentType = response.ContentType;
                foreach (var h in response.Headers) context.Response.Headers[h.Key] = h.Value;
                context.Response.ContentLength64 = response.Body.Length;
                context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
                context.Response.Close();
            }
            catch (Exception) { }
        }

        /// <summary>The answer to a request, or null for 404.</summary>
        protected abstract Response Handle(HttpListenerRequest request, string body);

        /// <summary>The same with the body's bytes as sent (an upload's file); by default the text alone is used.</summary>
        protected virtual Response Handle(HttpListenerRequest request, string body, byte[] bytes) => Handle(request, body);
    }

    public class Response
    {
        public int Status = 200;
        public string ContentType = "application/octet-stream";
        public byte[] Body = new byte[0];
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public static Response Bytes(byte[] body, string contentType) => new Response { Body = body, ContentType = contentType };

        public static Response Text(int status, string text, string contentType = "text/plain; charset=utf-8") =>
            new Response { Status = status, Body = Encoding.UTF8.GetBytes(text ?? ""), ContentType = contentType };

        public static Response Json(string json, int status = 200) => Text(status, json, "application/json; charset=utf-8");
    }
}
