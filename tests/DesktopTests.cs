using System.Collections.Concurrent;
using System.Linq;
using Servers;
using Start;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Program.Tests
{
    /// <summary>The desktop app in the dojo's scene: its injected token, the default build from the backend, the YouTube chat from the content server.</summary>
    public class DesktopTests : EngineTest
    {
        readonly BackendServer backend = new BackendServer();
        readonly ContentServer content = new ContentServer();
        readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();

        public DesktopTests()
        {
            backend.Start(0);
            content.Start(0);
            Application.logMessageReceived += Listen;
        }

        void Listen(string text, string stack, LogType type) => log.Enqueue(text);

        public override void Dispose()
        {
            Application.logMessageReceived -= Listen;
            backend.Stop();
            content.Stop();
            HostMap.Clear();
            base.Dispose();
        }

        static bool Frames(System.Func<bool> until) => EngineHost.RunUntil(() => { System.Threading.Thread.Sleep(1); return until(); }, 3000);

        /// <summary>Builds the desktop app as the start does, with the token of a new e-mail account (given the trial byte).</summary>
        void StartDesktop()
        {
            var settings = Settings.Load();
            settings.Servers["backend"] = "127.0.0.1:" + backend.Port;
            settings.Servers["content"] = "127.0.0.1:" + content.Port;
            settings.Values["DESKTOP_AUTH_TOKEN"] = BackendSession.SignIn(backend, "ada@example.com");
            settings.MapHosts();
            DesktopScene.Build(settings);
        }

        [Fact]
        public void Desktop_BuildsTheDefaultCharacterOfTheSignedInAccount_AndLogsTheLiveChat()
        {
            StartDesktop();
            Assert.True(Frames(() => SceneKit.Find("Dojo/SpawnPoint").GetComponentInChildren<CharacterEntity>() != null));
            Assert.Equal("az/default/human", SceneKit.Find("Dojo/SpawnPoint").GetComponentInChildren<CharacterEntity>().name);
            Host.Run("type UI/DesktopAppUIManager/videoIdInputField live-1");
            Host.Run("click UI/DesktopAppUIManager/startButton");
            Assert.True(Frames(() => log.Contains("Linus: nice hair")));
            Assert.Equal(new[] { "Ada: hello from the chat!", "Grace: what are you wearing today?", "Linus: nice hair" }, log.Where(l => new[] { "Ada:", "Grace:", "Linus:" }.Any(l.StartsWith)));
        }

        [Fact]
        public void Desktop_WithTheTrialEnded_IsRefusedTheDefaultBuild_AndBuildsNoCharacter()
        {
            backend.TrialSeconds = 0;
            StartDesktop();
            Assert.True(Frames(() => log.Contains("Failed to fetch default build details.")));
            EngineHost.RunFrames(30);
            Assert.Null(SceneKit.Find("Dojo/SpawnPoint").GetComponentInChildren<CharacterEntity>());
        }
    }
}
