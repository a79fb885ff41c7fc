using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using VelreLin.Utility.GoogleSheet;
using Xunit;

namespace Program.Tests
{
    public class GoogleSheetTests : EngineTest
    {
        private static readonly string[] Csv =
        {
            "id,name,note",
            "1,\"\",plain",
            "2,\"say \"\"hi\"\"\",x",
            "3,short",
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly string baseUrl;

        public GoogleSheetTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            baseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                // The published sheet answers with its CSV; any other path is an HTTP error with no body.
                var found = ctx.Request.Url.AbsolutePath == "/sheet.csv";
                ctx.Response.StatusCode = found ? 200 : 404;
                var body = found ? Encoding.UTF8.GetBytes(string.Join("\r\n", Csv) + "\r\n") : Array.Empty<byte>();
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        public override void Dispose()
        {
            listener.Stop();
            listener.Close();
            base.Dispose();
        }

        private static void AssertRows(JToken data)
        {
            Assert.Equal(3, data.Count());
            Assert.Equal("", (string)data[0]["name"]);
            Assert.Equal("plain", (string)data[0]["note"]);
            Assert.Equal("say \"hi\"", (string)data[1]["name"]);
            Assert.Equal("short", (string)data[2]["name"]);
            Assert.Null(data[2]["note"]);
        }

        [Fact]
        public void CsvTextToJson_QuotedEmptyDoubledQuoteAndShortRow()
        {
            GoogleSheetFactory.New("Sheets");
            var json = JObject.Parse(GoogleSheetFactory.factory.CsvTextToJson(Csv));

            AssertRows(json["data"]);
            Assert.True(JToken.DeepEquals(json["data"], new CSVParser().ParseCSV(Csv)));
            Assert.True(JToken.DeepEquals(json["data"], new VelreLin.Utility.Serialization.CSVParser().ParseCSV(Csv)));
        }

        [Fact]
        public void DownloadAndWriteToJSON_WritesTheFileWhereOnSuccessSays()
        {
            string reported = null, error = null;
            GoogleSheetFactory.New("Sheets");
            GoogleSheetFactory.StaticDownloadAndWriteToJSON(baseUrl + "sheet.csv", Path.Combine(Root, "Sheets"), "sheet.json",
                (path, json) => reported = path, e => error = e);

            Assert.True(EngineHost.RunUntil(() => reported != null || error != null));
            Assert.Null(error);
            AssertRows(JObject.Parse(File.ReadAllText(reported))["data"]);
        }

        [Fact]
        public void DownloadsStartedTogether_EachReachItsOwnOnSuccess()
        {
            string first = null, second = null;
            GoogleSheetFactory.New("Sheets");
            GoogleSheetFactory.StaticDownloadAndWriteToJSON(baseUrl + "sheet.csv", Path.Combine(Root, "A"), "one.json", (path, json) => first = path);
            GoogleSheetFactory.StaticDownloadAndWriteToJSON(baseUrl + "sheet.csv", Path.Combine(Root, "B"), "two.json", (path, json) => second = path);

            Assert.True(EngineHost.RunUntil(() => first != null && second != null));
            Assert.EndsWith("one.json", first);
            Assert.EndsWith("two.json", second);
        }

        [Fact]
        public void LoadDataOnline_HandsTheJsonToItsCallback()
        {
            string received = null;
            GoogleSheetFactory.New("Sheets");
            GoogleSheetFactory.factory.LoadDataOnline(baseUrl + "sheet.csv", "Sheets", "sheet.json", (json, dir, path) => received = json);

            Assert.True(EngineHost.RunUntil(() => received != null));
            AssertRows(JObject.Parse(received)["data"]);
        }

        [Fact]
        public void DownloadDatasOnStart_WritesEachSheetOfTheConfigurationFile()
        {
            // The configuration file, as the factory's configFile field names it under its dataPath.
            Directory.CreateDirectory(Root);
            File.WriteAllText(Path.Combine(Root, "sheets.json"), new JObject(new JProperty("Datas", new JArray(
                new JObject { ["Url"] = baseUrl + "sheet.csv", ["Directory"] = "A/", ["File"] = "one.json" },
                new JObject { ["Url"] = baseUrl + "sheet.csv", ["Directory"] = "B/", ["File"] = "two.json" }))).ToString());
            var factory = new GameObject("GoogleSheetFactory").AddComponent<GoogleSheetFactory>();
            factory.DownloadDatasOnStart = true;
            UiKit.Wire(factory, "dataPath", Root + "/");
            UiKit.Wire(factory, "configFile", "sheets.json");

            var written = new[] { Path.Combine(Root, "A", "one.json"), Path.Combine(Root, "B", "two.json") };
            Assert.True(EngineHost.RunUntil(() => written.All(File.Exists)));
            foreach (var file in written) AssertRows(JObject.Parse(File.ReadAllText(file))["data"]);
        }

        [Fact]
        public void HttpError_ReachesOnErrorNotOnSuccess()
        {
            string reported = null, error = null;
            var dir = Path.Combine(Root, "Sheets");
            GoogleSheetFactory.New("Sheets");
            GoogleSheetFactory.StaticDownloadAndWriteToJSON(baseUrl + "missing.csv", dir, "sheet.json",
                (path, json) => reported = path, e => error = e);

            Assert.True(EngineHost.RunUntil(() => reported != null || error != null));
            Assert.NotNull(error);
            Assert.Null(reported);
            Assert.False(File.Exists(dir + "sheet.json"));
        }
    }
}
