// Stand-in for the REST utilities (Utilities.WebRequestRest): real HTTP through HttpClient, outside hosts mapped by HostMap, results handed back on the player loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Utilities.WebRequestRest
{
    /// <summary>
    /// Headers for a request. <paramref name="headers"/> is held as given and read when the request is
    /// sent; <paramref name="readOnlyHeaders"/> is copied now, so later changes to it do not reach the request.
    /// </summary>
    public sealed class RestParameters
    {
        private readonly IDictionary<string, string> headers;
        private readonly Dictionary<string, string> readOnlyHeaders;

        public RestParameters(IDictionary<string, string> headers = null, IReadOnlyDictionary<string, string> readOnlyHeaders = null)
        {
            this.headers = headers;
            this.readOnlyHeaders = readOnlyHeaders == null ? null : new Dictionary<string, string>(readOnlyHeaders);
        }

        internal IEnumerable<KeyValuePair<string, string>> AllHeaders()
        {
            var all = new List<KeyValuePair<string, string>>();
            if (readOnlyHeaders != null) all.AddRange(readOnlyHeaders);
            if (headers != null) all.AddRange(headers);
            return all;
        }
    }

    /// <summary>The outcome of a request: a code of 0 means that no answer came (no connection).</summary>
    public class Response
    {
        internal Response(string request, string method, bool successful, string body, long code, string error)
        {
            Request = request;
            Method = method;
            Successful = successful;
            Body = body;
            Code = code;
            Error = error;
        }

        internal string Request { get; }
        internal string Method { get; }
        public bool Successful { get; }
        public string Body { get; }
        public long Code { get; }
        internal string Error { get; }
        internal byte[] Data { get; set; }

        public override string ToString() => $"{Method} {Request} -> {Code}{(Successful ? "" : " " + Error)}";
    }

    /// <summary>A failed response met where the caller asked for it to be an error.</summary>
    public class RestException : Exception
    {
        public RestException(Response response, string message) : base(message) { Response = response; }

        public Response Response { get; }
    }

    public static partial class Rest
    {
        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        public static Task<Response> GetAsync(string url, RestParameters parameters = null, CancellationToken cancellationToken = default)
            => Send(HttpMethod.Get, url, null, parameters, cancellationToken, null);

        /// <summary>
        /// Posts JSON. With <paramref name="onChunk"/>, the answer is read as it streams in: each line
        /// (a server-sent "data:" prefix taken off) is handed on, the last one with isFinal set.
        /// </summary>
        public static Task<Response> PostAsync(string url, string jsonData, RestParameters parameters = null, CancellationToken cancellationToken = default, Action<string, bool> onChunk = null)
            => Send(HttpMethod.Post, url, Json(jsonData), parameters, cancellationToken, onChunk);

        public static Task<Response> PostAsync(string url, WWWForm form, RestParameters parameters = null, CancellationToken cancellationToken = default)
        {
            var content = new ByteArrayContent(form?.data ?? Array.Empty<byte>());
            content.Headers.TryAddWithoutValidation("Content-Type", form?.headers["Content-Type"] ?? "application/x-www-form-urlencoded");
            return Send(HttpMethod.Post, url, content, parameters, cancellationToken, null);
        }

        public static Task<Response> PutAsync(string url, string jsonData, RestParameters parameters = null, CancellationToken cancellationToken = default)
            => Send(HttpMethod.Put, url, Json(jsonData), parameters, cancellationToken, null);

        public static Task<Response> DeleteAsync(string url, RestParameters parameters = null, CancellationToken cancellationToken = default)
            => Send(HttpMethod.Delete, url, null, parameters, cancellationToken, null);

        /// <summary>
        /// Checks a response. With <paramref name="debug"/>, the response is logged and a failure is an
        /// error: a RestException is thrown. Without it, a failure is only logged as a warning and the
        /// caller reads Successful.
        /// </summary>
        public static void Validate(Response response, bool debug = false, string methodName = null)
        {
            if (response == null) throw new ArgumentNullException(nameof(response));
            var where = string.IsNullOrEmpty(methodName) ? "" : "[" + methodName + "] ";
            if (debug) Debug.Log($"{where}{response}\n{response.Body}");
            if (response.Successful) return;
            var message = $"{where}{response.Method} {response.Request} failed: {response.Code} {response.Error}";
            if (debug) throw new RestException(response, message);
            Debug.LogWarning(message);
        }

        /// <summary>Downloads an image and decodes it into a texture; a failed download throws.</summary>
        public static async Task<Texture2D> DownloadTextureAsync(string url, RestParameters parameters = null, CancellationToken cancellationToken = default)
        {
            var response = await Send(HttpMethod.Get, url, null, parameters, cancellationToken, null);
            Validate(response, true, nameof(DownloadTextureAsync));
            var texture = new Texture2D(2, 2);
            if (!texture.LoadImage(response.Data)) throw new RestException(response, $"{url} is not an image");
            texture.name = Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath);
            return texture;
        }

        internal static HttpContent Json(string json)
        {
            var content = new StringContent(json ?? "", Encoding.UTF8);
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };
            return content;
        }

        /// <summary>
        /// Sends on a worker and completes on the player loop (EngineHost.Post), as the engine's web
        /// requests do: code after the await runs on the loop's thread during a frame.
        /// </summary>
        internal static Task<Response> Send(HttpMethod method, string url, HttpContent content, RestParameters parameters, CancellationToken cancellationToken, Action<string, bool> onChunk)
        {
            var done = new TaskCompletionSource<Response>();
            Interlocked.Increment(ref EngineHost.PendingIo);
            _ = Task.Run(async () =>
            {
                Response response;
                try
                {
                    response = await Transfer(method, url, content, parameters, cancellationToken, onChunk);
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    Interlocked.Decrement(ref EngineHost.PendingIo);
                    EngineHost.Post(() => done.TrySetCanceled(cancellationToken));
                    return;
                }
                catch (Exception e)
                {
                    response = new Response(url, method.Method, false, null, 0, e.Message);
                }
                Interlocked.Decrement(ref EngineHost.PendingIo);
                EngineHost.Post(() => done.TrySetResult(response));
            });
            return done.Task;
        }

        private static async Task<Response> Transfer(HttpMethod method, string url, HttpContent content, RestParameters parameters, CancellationToken cancellationToken, Action<string, bool> onChunk)
        {
            using var message = new HttpRequestMessage(method, HostMap.Resolve(url)) { Content = content };
            if (parameters != null)
            {
                foreach (var header in parameters.AllHeaders())
                {
                    if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        if (message.Content != null)
                        {
                            message.Content.Headers.Remove("Content-Type");
                            message.Content.Headers.TryAddWithoutValidation("Content-Type", header.Value);
                        }
                        continue;
                    }
                    if (header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                    message.Headers.Remove(header.Key);
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            using var answer = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            byte[] data;
            if (onChunk == null)
            {
                data = await answer.Content.ReadAsByteArrayAsync(cancellationToken);
            }
            else
            {
                var body = new StringBuilder();
                using var reader = new StreamReader(await answer.Content.ReadAsStreamAsync(cancellationToken), Encoding.UTF8);
                string pending = null;
                string line;
                while ((line = await reader.ReadLineAsync(cancellationToken)) != null)
                {
                    body.Append(line).Append('\n');
                    if (line.StartsWith("data:")) line = line.Substring(5).TrimStart();
                    if (line.Length == 0) continue;
                    if (pending != null && answer.IsSuccessStatusCode)
                    {
                        var chunk = pending;
                        EngineHost.Post(() => onChunk(chunk, false));
                    }
                    pending = line;
                }
                if (pending != null && answer.IsSuccessStatusCode)
                {
                    var last = pending;
                    EngineHost.Post(() => onChunk(last, true));
                }
                data = Encoding.UTF8.GetBytes(body.ToString());
            }

            var text = Encoding.UTF8.GetString(data);
            var error = answer.IsSuccessStatusCode ? null : $"{(int)answer.StatusCode} {answer.ReasonPhrase}";
            return new Response(url, method.Method, answer.IsSuccessStatusCode, text, (long)answer.StatusCode, error) { Data = data };
        }
    }
}
