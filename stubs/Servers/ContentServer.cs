// Stand-in for the content hosts (published sheets, the content catalogue, metadata, images and other documents): serves its data folder.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace Servers
{
    /// <summary>
    /// Serves the files of its data folder by path, and two forms that the code reads:
    /// a published sheet (/spreadsheets/d/e/{id}/pub?gid=N...) as the CSV of sheets/{id}/{gid}.csv, and the content
    /// catalogue ({slug}/{version}/{platform}/catalog_remote.json under /catalog), made from the JSON of
    /// catalog/{slug}/catalog.json and encrypted as AddressableConfigurator reads it. A page of a paged list (?pageToken=P)
    /// is the file {path}.P.json.
    /// </summary>
    public class ContentServer : HttpStandIn
    {
        /// <summary>The password that the code holds for the catalogue (a placeholder of its own).</summary>
        public const string CatalogPassword = "CATALOG_DECRYPTION_PASSWORD";

        static readonly Regex sheet = new Regex(@"^/spreadsheets/d/e/([^/]+)/pub$");
        static readonly Regex catalog = new Regex(@"^/catalog/([^/]+)/([^/]+)/([^/]+)/catalog_remote\.json$");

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
            var m = sheet.Match(path);
            if (m.Success) return File(Path.Combine("sheets", m.Groups[1].Value, (request.QueryString["gid"] ?? "0") + ".csv"));
            m = catalog.Match(path);
            if (m.Success) return Catalog(m.Groups[1].Value);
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

        Response Catalog(string slug)
        {
            string file = Path.Combine(Root, "catalog", slug, "catalog.json");
            if (!System.IO.File.Exists(file)) return null;
            var encrypted = SimpleWha.Xaib(System.IO.File.ReadAllText(file), CatalogPassword);
            return Response.Text(200, encrypted.Xaib + "[pepega]" + encrypted.Wuli, "application/octet-stream");
        }
    }
}
