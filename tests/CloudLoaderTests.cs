using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Servers;
using Start;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Program.Tests
{
    public class CloudLoaderTests : EngineTest
    {
        /// <summary>With its own key, the signed catalogue loads and Space loads its key's signed bundle; with another key, the bucket refuses both.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CloudLoader_LoadsTheSignedCatalogue_AndSpaceInstantiatesItsKey(bool ownKey)
        {
            var content = new ContentServer();
            var log = new List<string>();
            content.Log = line => { lock (log) log.Add(line); };
            content.Start(0);
            try
            {
                var settings = Settings.Load();
                settings.Servers["content"] = "127.0.0.1:" + content.Port;
                settings.MapHosts();
                CloudLoaderScene.Build(settings);
                var key = Object.FindObjectOfType<GoogleCloudLoader>().stg;
                if (!ownKey)
                {
                    using var other = System.Security.Cryptography.RSA.Create(2048);
                    var json = JObject.Parse(key.value);
                    json["private_key"] = other.ExportPkcs8PrivateKeyPem();
                    key.value = json.ToString();
                }
                bool Logged(string request, string status) { lock (log) return log.Any(l => l.Contains("GET /unity-asset-staging/StandaloneOSX/" + request + "?GoogleAccessId=") && l.EndsWith(status)); }
                Assert.True(EngineHost.RunUntil(() => Logged("catalog.json", ownKey ? "-> 200" : "-> 403") && (!ownKey || Addressables.ResourceLocators.Count() > 1), 500));
                // The loader's completion reads the result without its status: as the engine does, the exception is only logged.
                EngineHost.ThrowExceptions = ownKey;
                Host.PressKey(KeyCode.Space);
                if (ownKey) Assert.True(EngineHost.RunUntil(() => Logged("az/hair/pink_hairband.bundle", "-> 200") && EngineHost.Roots.Any(r => r.name == "az/hair/pink_hairband(Clone)"), 200));
                else Assert.False(EngineHost.RunUntil(() => EngineHost.Roots.Any(r => r.name.EndsWith("(Clone)")), 50));
            }
            finally { content.Stop(); UnityEngine.Networking.HostMap.Clear(); }
        }
    }
}
