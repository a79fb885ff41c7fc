// Stand-in for the backend REST API (auth by e-mail code or wallet, bytes and their trial, builds, backgrounds, colours, uploads): state in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Nethereum.Signer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    /// <summary>
    /// The REST API under the code's REST base. It holds accounts, sessions, codes and uploads in memory, from what
    /// earlier requests stored: an e-mail code is printed on the console (never mailed); a wallet signs the nonce of
    /// its challenge; a new e-mail account is given the trial byte of data/backend/bytes.json, whose countdown runs
    /// from the account's creation on this server's clock; a wallet account starts with none. An owned byte is given
    /// only by a caller's own GiveByte.
    /// </summary>
    public class BackendServer : HttpStandIn
    {
        public override string Name => "backend";
        public override int DefaultPort => 8702;

        /// <summary>How long the trial lasts from the account's creation.</summary>
        public int TrialSeconds { get; set; } = 120;

        /// <summary>How long an e-mail code stays valid.</summary>
        public TimeSpan CodeLifetime { get; set; } = TimeSpan.FromMinutes(10);

        /// <summary>This server's clock (a test may move it).</summary>
        public Func<DateTime> Clock { get; set; } = () => DateTime.UtcNow;

        class Account
        {
            public int Id;
            public string Type, Email, Wallet;
            public DateTime TrialStart;
            public readonly List<JObject> Bytes = new List<JObject>();
            public readonly List<(int Id, string Color)> Colors = new List<(int, string)>();
            public readonly List<(int Id, string Url)> Uploads = new List<(int, string)>();
            public readonly List<JObject> Events = new List<JObject>();
        }

        readonly object gate = new object();
        readonly List<Account> accounts = new List<Account>();
        readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>();
        readonly Dictionary<string, (string Code, DateTime Until)> codes = new Dictionary<string, (string, DateTime)>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> nonces = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, (string Type, byte[] Data)> files = new Dictionary<string, (string, byte[])>();
        readonly JArray catalogue;
        readonly JObject presets;
        int nextId = 1;

        public string Root { get; }

        public BackendServer() : this(DataFolder("backend")) { }

        public BackendServer(string root)
        {
            Root = root;
            catalogue = JArray.Parse(File.ReadAllText(Path.Combine(root, "bytes.json")));
            presets = JObject.Parse(File.ReadAllText(Path.Combine(root, "backgrounds.json")));
        }

        /// <summary>The code last sent to the address (what the console printed), or null.</summary>
        public string CodeFor(string email)
        {
            lock (gate) return codes.TryGetValue(email, out var c) ? c.Code : null;
        }

        /// <summary>A test's own call: the account of the address (or wallet) comes to own the byte of that id.</summary>
        public void GiveByte(string emailOrWallet, int byteId)
        {
            lock (gate)
            {
                var account = accounts.FirstOrDefault(a => string.Equals(a.Email ?? a.Wallet, emailOrWallet, StringComparison.OrdinalIgnoreCase))
                    ?? throw new ArgumentException("no account " + emailOrWallet);
                var entry = catalogue.FirstOrDefault(b => (int)b["build"]["byte_id"] == byteId && !(bool)b["trial"])
                    ?? throw new ArgumentException("no ownable byte " + byteId);
                account.Bytes.Add((JObject)entry["build"].DeepClone());
            }
        }

        static readonly Regex build = new Regex(@"^/ms/chat-bot/v1/builds/(\d+)/([^/]+)$");
        static readonly Regex stream = new Regex(@"^/ms/chatbot/v1/avatars/(\d+)/stream_messages$");
        static readonly Regex upload = new Regex(@"^/ms/media-upload/v1/bytes/background-images/(\d+)$");

        protected override Response Handle(HttpListenerRequest request, string body) => Handle(request, body, null);

        protected override Response Handle(HttpListenerRequest request, string body, byte[] bytes)
        {
            string path = request.Url.AbsolutePath;
            string method = request.HttpMethod;
            lock (gate)
            {
                if (method == "GET" && files.TryGetValue(path, out var file)) return Response.Bytes(file.Data, file.Type);
                switch (method + " " + path)
                {
                    case "POST /ms/auth/v1/login/email/otp": return SendCode(Body(body));
                    case "POST /ms/auth/v1/login/email/verify": return VerifyCode(Body(body));
                    case "POST /ms/auth/v1/challenges": return Challenge(Body(body));
                    case "POST /ms/auth/v1/login": return WalletLogin(Body(body));
                    case "POST /ms/auth/svc/v1/authorize": return Authorize(Body(body));
                    case "PUT /ms/web3/svc/v1/bytes/asset": return Asset(request, Body(body));
                }
                if (method == "POST" && stream.IsMatch(path)) return Stream(Body(body));
                var account = Bearer(request);
                if (account == null) return Error(401, "not signed in");
                var m = build.Match(path);
                switch (method + " " + (m.Success ? "build" : path))
                {
                    case "POST /ms/auth/v1/logout":
                        sessions.Remove(Token(request));
                        return Json(new { status = "ok" });
                    case "GET /ms/chat-bot/v1/bytes": return Json(new { wallet = account.Wallet ?? "", total_byte = new { }, total_asset_ready = account.Bytes.Count, bytes = account.Bytes });
                    case "GET /ms/chat-bot/v1/bytes/trial": return Trial(account);
                    case "GET /ms/chat-bot/v1/builds/default":
                        if (account.Bytes.Count == 0) return Error(404, "no byte");
                        return TrialEnded(account, account.Bytes[0]) ? Error(403, "the trial has ended") : Json(new { build = account.Bytes[0], room_id = account.Id });
                    case "GET build": return Byte(account, m) is JObject b ? Json(new { build = b, room_id = account.Id }) : Error(404, "no such byte");
                    case "PUT build": return UpdateBuild(account, m, Body(body));
                    case "GET /ms/media-upload/v1/bytes/backgrounds": return Presets(request.QueryString["byte_symbol"], request.QueryString["background_type"]);
                    case "GET /ms/media-upload/v1/bytes/background-images":
                        return Json(new { background_images = account.Uploads.Select(u => new { id = u.Id, image_url = u.Url, account_id = account.Id }) });
                    case "POST /ms/media-upload/v1/bytes/background-images": return Upload(request, account, bytes);
                    case "POST /ms/events/track/": return Track(account, Body(body));
                    case "GET /ms/media-upload/v1/bytes/colors": return Json(new { byte_colors = account.Colors.AsEnumerable().Reverse().Select(c => new { id = c.Id, color = c.Color }) });
                }
                m = upload.Match(path);
                if (method == "DELETE" && m.Success)
                    return account.Uploads.RemoveAll(u => u.Id == int.Parse(m.Groups[1].Value)) > 0 ? new Response { Status = 204 } : Error(404, "no such image");
                return null;
            }
        }

        #region Chat stream and tracking

        /// <summary>
        /// The chatbot's reply, streamed as server-sent lines: the last user message said back, a word a chunk, then
        /// a final "done" chunk.
        /// </summary>
        Response Stream(JObject body)
        {
            var last = (body["messages"] as JArray)?.LastOrDefault(m => (string)m["role"] == "user");
            if (last == null) return Error(400, "messages with a user message are required");
            var words = ("You said: " + (string)last["content"]).Split(' ');
            var lines = words.Select((w, i) => "data: " + JsonConvert.SerializeObject(new { action = "message", content = new[] { w + (i < words.Length - 1 ? " " : "") }, emotion = "neutral" }))
                .Append("data: " + JsonConvert.SerializeObject(new { action = "done", content = new string[0], emotion = "neutral" }));
            return Response.Text(200, string.Join("\n", lines) + "\n", "text/event-stream");
        }

        /// <summary>A tracking event of the signed-in account, kept with the account.</summary>
        Response Track(Account account, JObject body)
        {
            if (string.IsNullOrEmpty((string)body["event_name"])) return Error(400, "event_name is required");
            account.Events.Add(body);
            Log("backend: event " + (string)body["event_type"] + "/" + (string)body["event_name"] + " of account " + account.Id);
            return Json(new { status = "ok" });
        }

        /// <summary>The events tracked for the account of the address (or wallet).</summary>
        public IReadOnlyList<JObject> EventsOf(string emailOrWallet)
        {
            lock (gate) return accounts.FirstOrDefault(a => string.Equals(a.Email ?? a.Wallet, emailOrWallet, StringComparison.OrdinalIgnoreCase))?.Events.ToList();
        }

        #endregion

        #region Sign-in

        Response SendCode(JObject body)
        {
            string email = (string)body["email"];
            if (string.IsNullOrWhiteSpace(email) || !email.Contains('@')) return Error(400, "a valid email is required");
            string code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            codes[email] = (code, Clock() + CodeLifetime);
            Log("backend: code for " + email + ": " + code);
            return Json(new { status = "sent" });
        }

        Response VerifyCode(JObject body)
        {
            string email = (string)body["email"] ?? "";
            if (!codes.TryGetValue(email, out var sent) || sent.Code != (string)body["otp"]) return Error(400, "invalid otp");
            if (Clock() > sent.Until) return Error(410, "otp expired");
            codes.Remove(email);
            var account = accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)) ?? NewAccount("email", email, null);
            return SignIn(account);
        }

        Response Challenge(JObject body)
        {
            string wallet = (string)body["wallet_public_key"];
            if (string.IsNullOrWhiteSpace(wallet)) return Error(400, "wallet_public_key is required");
            string nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            nonces[wallet] = nonce;
            return Json(new { login_message = "Sign in with nonce " + nonce, nonce });
        }

        Response WalletLogin(JObject body)
        {
            string wallet = (string)body["wallet_public_key"] ?? "";
            if (!nonces.TryGetValue(wallet, out var nonce) || nonce != (string)body["nonce"]) return Error(400, "no such challenge");
            string signer;
            try { signer = new EthereumMessageSigner().EncodeUTF8AndEcRecover(nonce, (string)body["signature"] ?? ""); }
            catch (Exception) { signer = null; }
            if (!string.Equals(signer, wallet, StringComparison.OrdinalIgnoreCase)) return Error(401, "signature does not match the wallet");
            nonces.Remove(wallet);
            var account = accounts.FirstOrDefault(a => string.Equals(a.Wallet, wallet, StringComparison.OrdinalIgnoreCase)) ?? NewAccount("wallet", null, wallet);
            return SignIn(account);
        }

        Account NewAccount(string type, string email, string wallet)
        {
            var account = new Account { Id = nextId++, Type = type, Email = email, Wallet = wallet, TrialStart = Clock() };
            if (type == "email")
                foreach (var entry in catalogue.Where(b => (bool)b["trial"])) account.Bytes.Add((JObject)entry["build"].DeepClone());
            accounts.Add(account);
            return account;
        }

        Response SignIn(Account account)
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            sessions[token] = account;
            return Json(new { access_token = token, account_id = account.Id, account_type = account.Type, error = (string)null });
        }

        Response Authorize(JObject body)
        {
            bool ok = sessions.TryGetValue((string)body["access_token"] ?? "", out var account) && account.Id == (int?)body["account_id"];
            return Json(new { is_authorized = ok, account_id = ok ? account.Id : 0, account_type = ok ? account.Type : "", account_wallet_public_key = ok ? account.Wallet ?? "" : "", is_tester = false });
        }

        static string Token(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"] ?? "";
            return header.StartsWith("Bearer ") ? header.Substring(7).Trim() : "";
        }

        Account Bearer(HttpListenerRequest request) => sessions.TryGetValue(Token(request), out var account) ? account : null;

        #endregion

        #region Bytes, builds, backgrounds

        int TrialLeft(Account account) => Math.Max(0, (int)Math.Ceiling((account.TrialStart.AddSeconds(TrialSeconds) - Clock()).TotalSeconds));

        /// <summary>Whether the byte is the account's trial byte and its trial has ended: its build is then refused.</summary>
        bool TrialEnded(Account account, JObject b) => (bool?)b["byte_data"]?["is_trial"] == true && TrialLeft(account) == 0;

        Response Trial(Account account)
        {
            var trial = account.Bytes.FirstOrDefault(b => (bool?)b["byte_data"]?["is_trial"] == true);
            if (trial == null) return Error(404, "no trial");
            int left = TrialLeft(account);
            return Json(new
            {
                account_id = account.Id,
                current_time = Clock().ToString("o", CultureInfo.InvariantCulture),
                trial_ended_at = account.TrialStart.AddSeconds(TrialSeconds).ToString("o", CultureInfo.InvariantCulture),
                trial_countdown = left,
                original_token_id = (int)trial["byte_data"]["original_token_id"],
                original_token_symbol = (string)trial["byte_data"]["original_token_symbol"],
                is_trial_finished = left == 0,
                is_start_dialogue_displayed = false,
                is_end_dialogue_displayed = false,
            });
        }

        static JObject Byte(Account account, Match m) =>
            account.Bytes.FirstOrDefault(b => (int)b["byte_id"] == int.Parse(m.Groups[1].Value) && (string)b["byte_symbol"] == WebUtility.UrlDecode(m.Groups[2].Value));

        Response UpdateBuild(Account account, Match m, JObject body)
        {
            var b = Byte(account, m);
            if (b == null) return Error(404, "no such byte");
            if (TrialEnded(account, b)) return Error(403, "the trial has ended");
            string type = (string)body["background_type"];
            if (type != "image" && type != "color") return Error(400, "background_type must be image or color");
            b["background"] = (string)body["background"];
            b["background_type"] = type;
            Log("backend: byte " + b["byte_id"] + " of account " + account.Id + ": background " + type + " " + b["background"]);
            if (type == "color")
            {
                account.Colors.RemoveAll(c => string.Equals(c.Color, (string)body["background"], StringComparison.OrdinalIgnoreCase));
                account.Colors.Add((nextId++, (string)body["background"]));
            }
            return Json(new { byte_id = (int)b["byte_id"], byte_symbol = (string)b["byte_symbol"] });
        }

        Response Presets(string symbol, string type)
        {
            if (string.IsNullOrEmpty(symbol) || presets[type ?? ""] is not JArray list) return Error(400, "byte_symbol and background_type (image or color) are required");
            return Json(new { assets = list.Select(v => new { background = (string)v, background_type = type, byte_symbol = symbol }) });
        }

        Response Upload(HttpListenerRequest request, Account account, byte[] bytes)
        {
            var part = Multipart(request.ContentType, bytes).FirstOrDefault(p => p.Name == "file");
            if (part.Data == null || part.Data.Length == 0) return Error(400, "a file is required");
            int id = nextId++;
            string name = Path.GetFileName(part.FileName ?? "image.png");
            string path = "/uploads/" + id + "/" + Uri.EscapeDataString(name);
            files[path] = (part.Type ?? "application/octet-stream", part.Data);
            string url = "http://" + request.Url.Authority + path;
            account.Uploads.Add((id, url));
            return Json(new { image_url = url });
        }

        /// <summary>The parts of a multipart/form-data body: name, file name, type and bytes.</summary>
        static IEnumerable<(string Name, string FileName, string Type, byte[] Data)> Multipart(string contentType, byte[] body)
        {
            var b = Regex.Match(contentType ?? "", @"boundary=""?([^"";]+)""?");
            if (!b.Success || body == null) yield break;
            byte[] marker = Encoding.ASCII.GetBytes("--" + b.Groups[1].Value);
            var starts = new List<int>();
            for (int i = 0; i + marker.Length <= body.Length; i++)
                if (body.AsSpan(i, marker.Length).SequenceEqual(marker)) { starts.Add(i); i += marker.Length - 1; }
            for (int k = 0; k + 1 < starts.Count; k++)
            {
                int from = starts[k] + marker.Length + 2, to = starts[k + 1] - 2;
                int split = body.AsSpan(from, Math.Max(0, to - from)).IndexOf(Encoding.ASCII.GetBytes("\r\n\r\n"));
                if (split < 0) continue;
                string head = Encoding.UTF8.GetString(body, from, split);
                yield return (Regex.Match(head, @"\bname=""([^""]*)""").Groups[1].Value,
                    Regex.Match(head, @"filename=""([^""]*)""") is var f && f.Success ? f.Groups[1].Value : null,
                    Regex.Match(head, @"Content-Type:\s*(\S+)", RegexOptions.IgnoreCase) is var t && t.Success ? t.Groups[1].Value : null,
                    body.AsSpan(from + split + 4, to - from - split - 4).ToArray());
            }
        }

        #endregion

        /// <summary>The traits of each token that a service put (PUT bytes/asset), in the order they came.</summary>
        public List<JObject> Assets { get; } = new List<JObject>();

        /// <summary>A service's report of one token's traits (a bearer token, no session): kept, the last one of a token wins.</summary>
        Response Asset(HttpListenerRequest request, JObject body)
        {
            if (!(request.Headers["Authorization"] ?? "").StartsWith("Bearer ")) return Error(401, "no service token");
            if (body == null || body["collection_name"] == null || body["token_id"] == null || !(body["attributes"] is JArray)) return Error(400, "collection_name, token_id and attributes are needed");
            Assets.RemoveAll(a => (string)a["collection_name"] == (string)body["collection_name"] && (int)a["token_id"] == (int)body["token_id"]);
            Assets.Add(body);
            Log("backend: asset " + body.ToString(Formatting.None));
            return Json(new { collection_name = body["collection_name"], token_id = body["token_id"], attributes = body["attributes"] });
        }

        static JObject Body(string body)
        {
            try { return JObject.Parse(string.IsNullOrEmpty(body) ? "{}" : body); }
            catch (JsonException) { return new JObject(); }
        }

        static Response Json(object value, int status = 200) => Response.Json(JsonConvert.SerializeObject(value), status);

        static Response Error(int status, string error) => Json(new { error }, status);
    }
}
