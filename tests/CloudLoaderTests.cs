using System.Collections.Generic;
using System.Linq;
using Servers;
using Start;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Program.Tests
{
    public class CloudLoaderTests : EngineTest
    {
        [Fact]
        public void CloudLoader_LoadsTheSignedCatalogue_AndSpaceInstantiatesItsKey()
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
                Assert.True(EngineHost.RunUntil(() => Addressables.ResourceLocators.Count() > 1, 500));
                Assert.Contains(log, l => l.Contains("GET /unity-asset-staging/StandaloneOSX/catalog.json?GoogleAccessId=") && l.EndsWith("-> 200"));
                Host.PressKey(KeyCode.Space);
                Assert.True(EngineHost.RunUntil(() => EngineHost.Roots.Any(r => r.name == "az/hair/pink_hairband(Clone)"), 50));
            }
            finally { content.Stop(); UnityEngine.Networking.HostMap.Clear(); }
        }
    }
}
