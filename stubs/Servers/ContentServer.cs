// Stand-in for the content hosts (published sheets, the content catalogue and its bundles, a storage bucket, metadata, images and other documents): serves its data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Servers
{
    /// <summary>
    /// Serves the files of its data folder by path, and two forms that the code reads:
    /// a published sheet (/spreadsheets/d/e/{id}/pub?gid=N...) as the CSV of sheets/{id}/{gid}.csv, and the content
    /// catalogue ({slug}/{version}/{platform}/catalog_remote.json under /catalog), made from the JSON of
    /// catalog/{slug}/catalog.json and encrypted as AddressableConfigurator reads it, and the bundles that it names as the code
    /// rewrites them (/catalog/{slug}/{path}.bundle). A storage bucket's object under a V2 signed URL
    /// (/{bucket}/{path}?GoogleAccessId=&amp;Expires=&amp;Signature=) is served from gcs/{bucket}/{path} once the signature checks
    /// out against the account's public key (gcs/keys/{account}.pem); a catalog.json there is encrypted too, and a bundle
    /// that a catalog.json of the bucket names is served; unsigned, the bucket's files are refused.
    /// A bundle is a small placeholder body (the assets are not here).
    /// A page of a paged list (?pageToken=P) is the file {path}.P.json.
    /// </summary>
    public class ContentServer : HttpStandIn
    {
        /// <summary>The password that the code holds for the catalogue (a placeholder of its own).</summary>
        public const string CatalogPassword = "CATALOG_DECRYPTION_PASSWORD";

        static readonly Regex sheet = new Regex(@"^/spreadsheets/d/e/([^/]+)/pub$");
        static readonly Regex catalog = new Regex(@"^/catalog/([^/]+)/([^/]+)/([^/]+)/catalog_remote\.json$");
        static readonly Regex bundle = new Regex(@"^/catalog/([^/]+)/.+\.bundle$");

        static readonly Dictionary<string, string> types = new Dictionary<string, string>
        {
            { ".json", "application/json" }, { ".csv", "text/csv" }, { ".txt", "text/plain" }, { ".png", "image/png" },
            { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".mp3", "audio/mpeg" }, { ".wav", "audio/wav" },
        };

        public string Root { get; set; } = DataFolder("content");

        public override string Name => "content";
        public override int DefaultPort => 8701;

        protected override Response Handle(HttpListenerRequest request, string body)
        {
            if (request.HttpMethod != "GET") return null;
            string path = WebUtility.UrlDecode(request.Url.AbsolutePath);
            if (request.QueryString["GoogleAccessId"] != null) return Signed(request, path);
            if (path == "/youtube/v3/videos" || path == "/youtube/v3/liveChat/messages") return YouTube(request, path);
            var m = sheet.Match(path);
            if (m.Success) return File(Path.Combine("sheets", m.Groups[1].Value, (request.QueryString["gid"] ?? "0") + ".csv"));
            m = catalog.Match(path);
            if (m.Success) return Catalog(m.Groups[1].Value);
            m = bundle.Match(path);
            if (m.Success)
                return Bundle(new[] { Path.Combine(Root, "catalog", m.Groups[1].Value, "catalog.json") }, id => id.Replace("env_slug", m.Groups[1].Value).Replace("https://storage.googleapis.com", "/catalog"), path);
            if (path.StartsWith("/gcs/")) return Response.Text(403, "AccessDenied");
            if (request.QueryString["pageToken"] is string page) return File(path.TrimStart('/') + "." + page + ".json");
            return File(path.TrimStart('/')) ?? File(path.TrimStart('/') + ".json");
        }

        Response File(string relative)
        {
            string file = Path.GetFullPath(Path.Combine(Root, relative));
            if (!file.StartsWith(Path.GetFullPath(Root)) || !System.IO.File.Exists(file)) return null;
            types.TryGetValue(Path.GetExtension(file).ToLowerInvariant(), out var type);
            return Response.Bytes(System.IO.File.ReadAllBytes(file), type ?? "application/octet-stream");
        }

        Response Signed(HttpListenerRequest request, string path)
        {
            string account = request.QueryString["GoogleAccessId"], expires = request.QueryString["Expires"], signature = request.QueryString["Signature"];
            string key = Path.Combine(Root, "gcs", "keys", Path.GetFileName(account) + ".pem");
            if (!System.IO.File.Exists(key) || signature == null || !long.TryParse(expires, out long until)) return Response.Text(403, "AccessDenied");
            if (DateTimeOffset.UtcNow.ToUnixTimeSeconds() > until) return Response.Text(400, "ExpiredToken");
            using var rsa = RSA.Create();
            rsa.ImportFromPem(System.IO.File.ReadAllText(key));
            byte[] signed;
            try { signed = Convert.FromBase64String(signature); } catch (FormatException) { return Response.Text(403, "SignatureDoesNotMatch"); }
            if (!rsa.VerifyData(Encoding.UTF8.GetBytes("GET\n\n\n" + expires + "\n" + path), signed, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                return Response.Text(403, "SignatureDoesNotMatch");
            string relative = Path.Combine("gcs", path.TrimStart('/'));
            string bucket = Path.Combine(Root, "gcs", path.TrimStart('/').Split('/')[0]);
            if (path.EndsWith(".bundle") && Directory.Exists(bucket))
                return Bundle(Directory.GetFiles(bucket, "catalog.json", SearchOption.AllDirectories), id => id.Replace("https://storage.googleapis.com", ""), path);
            return Path.GetFileName(path) == "catalog.json" ? Encrypted(Path.Combine(Root, relative)) : File(relative);
        }

        /// <summary>A bundle's placeholder body, when one of the catalogues lists it: an internal id that, rewritten, is the path.</summary>
        static Response Bundle(IEnumerable<string> catalogs, Func<string, string> rewrite, string path) =>
            catalogs.Where(System.IO.File.Exists).Any(c => JObject.Parse(System.IO.File.ReadAllText(c))["m_InternalIds"].Any(id => rewrite((string)id) == path))
                ? Response.Bytes(Encoding.UTF8.GetBytes("bundle " + path), "application/octet-stream") : null;

        /// <summary>
        /// The YouTube Data API's two reads, from youtube/videos/{id}.json (activeLiveChatId) and youtube/chats/{chatId}.json
        /// (the chat's messages, in order): a video's live details, and a page of chat messages from pageToken (an offset).
        /// </summary>
        Response YouTube(HttpListenerRequest request, string path)
        {
            if (string.IsNullOrEmpty(request.QueryString["key"])) return Response.Json("{\"error\":{\"code\":403,\"message\":\"The request is missing a valid API key.\"}}", 403);
            if (path == "/youtube/v3/videos")
            {
                string video = Path.Combine(Root, "youtube", "videos", Path.GetFileName(request.QueryString["id"] ?? "") + ".json");
                var items = new JArray();
                if (System.IO.File.Exists(video)) items.Add(new JObject { ["id"] = request.QueryString["id"], ["liveStreamingDetails"] = JObject.Parse(System.IO.File.ReadAllText(video)) });
                return Response.Json(new JObject { ["kind"] = "youtube#videoListResponse", ["items"] = items }.ToString());
            }
            string chat = Path.Combine(Root, "youtube", "chats", Path.GetFileName(request.QueryString["liveChatId"] ?? "") + ".json");
            if (!System.IO.File.Exists(chat)) return Response.Json("{\"error\":{\"code\":404,\"message\":\"liveChatNotFound\"}}", 404);
            var messages = JArray.Parse(System.IO.File.ReadAllText(chat));
            int from = int.TryParse(request.QueryString["pageToken"], out int t) ? t : 0;
            int count = int.TryParse(request.QueryString["maxResults"], out int m) ? m : 500;
            var page = new JArray(messages.Skip(from).Take(count).Select(x => new JObject
            {
                ["id"] = x["id"],
                ["snippet"] = new JObject { ["displayMessage"] = x["text"], ["publishedAt"] = x["publishedAt"] },
                ["authorDetails"] = new JObject { ["displayName"] = x["author"] },
            }));
            return Response.Json(new JObject { ["items"] = page, ["nextPageToken"] = (from + page.Count).ToString(), ["pollingIntervalMillis"] = 2000 }.ToString());
        }

        Response Catalog(string slug) => Encrypted(Path.Combine(Root, "catalog", slug, "catalog.json"));

        Response Encrypted(string file)
        {
            if (!System.IO.File.Exists(file)) return null;
            var encrypted = SimpleWha.Xaib(System.IO.File.ReadAllText(file), CatalogPassword);
            return Response.Text(200, encrypted.Xaib + "[pepega]" + encrypted.Wuli, "application/octet-stream");
        }
    }
}
