using System;
using System.Collections.Concurrent;
using System.Linq;
using Newtonsoft.Json.Linq;
using Servers;
using SolriBex.Dojo;
using Start;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The dojo as the start builds it, driven through the relay as its web client would: the relay on the port that the
    /// app's code names (8080), the content and speech servers on free ports.
    /// </summary>
    public class DojoTests : EngineTest
    {
        readonly RelayServer relay = new RelayServer();
        readonly ContentServer content = new ContentServer();
        readonly TtsServer tts = new TtsServer();
        readonly RelayClient client = new RelayClient();
        readonly ConcurrentQueue<string> received = new ConcurrentQueue<string>();
        protected readonly Settings Settings = Settings.Load();

        public DojoTests()
        {
            relay.Start(relay.DefaultPort);
            content.Start(0);
            tts.Start(0);
            Settings.Servers["content"] = "127.0.0.1:" + content.Port;
            Settings.Servers["tts"] = "127.0.0.1:" + tts.Port;
            client.Log = line => { if (line.StartsWith("< ")) received.Enqueue(line.Substring(2)); };
            client.Start(relay.Port);
        }

        public override void Dispose()
        {
            base.Dispose();
            client.Stop();
            relay.Stop();
            content.Stop();
            tts.Stop();
        }

        /// <summary>Builds the dojo and waits until the app has said that it is ready.</summary>
        protected void StartDojo()
        {
            SceneKit.Build("dojo", Settings);
            Assert.True(Until("app/app-ready"));
        }

        protected void Send(string name, object data = null) =>
            client.Send(new JObject { ["event"] = name, ["data"] = data == null ? null : JToken.FromObject(data) }.ToString(Newtonsoft.Json.Formatting.None));

        protected string[] Events => received.Select(m => (string)JObject.Parse(m)["event"]).ToArray();

        protected int Count(string name) => Events.Count(e => e == name);

        /// <summary>Runs frames, a millisecond apart for the sockets' threads, until the app has sent the event (the n-th time).</summary>
        protected bool Until(string name, int times = 1, int maxFrames = 3000) =>
            EngineHost.RunUntil(() => { System.Threading.Thread.Sleep(1); return Count(name) >= times; }, maxFrames);

        /// <summary>Runs frames, a millisecond apart.</summary>
        protected static void Frames(int count) => EngineHost.RunUntil(() => { System.Threading.Thread.Sleep(1); return false; }, count);

        protected void SetEnvironment(string name = "Staging")
        {
            Send("app/set-environment", name);
            Assert.True(Until("app/process-info"));
        }

        protected void BuildCharacter(string traits = "{\"collectionID\":\"az\",\"attributes\":[{\"trait_type\":\"skin\",\"value\":\"Human\"},{\"trait_type\":\"hair\",\"value\":\"Black Spiky\"}]}")
        {
            Send("app/change-character-by-traits", JObject.Parse(traits));
            Assert.True(Until("app/hide-loading-screen"));
        }

        static GameObject SpawnPoint => SceneKit.Find("Dojo/SpawnPoint");

        static CharacterEntity Character => SpawnPoint.GetComponentInChildren<CharacterEntity>();

        [Fact]
        public void TheAppReconnectsAndHandlesEachEventOnce()
        {
            StartDojo();
            SetEnvironment();
            client.Stop();
            relay.Stop();
            Frames(250);
            relay.Start(relay.DefaultPort);
            client.Start(relay.Port);
            Assert.True(Until("app/app-ready", 2));
            Send("app/toggle-debug");
            Frames(50);
            Assert.True(SceneKit.Find("UI/DebugWindow").activeSelf);
        }

        [Fact]
        public void SetEnvironmentLoadsTheCatalogueTheCopyAndTheConfigurationsAgainAndAfterAFailure()
        {
            Settings.Environments["Broken"] = new System.Collections.Generic.Dictionary<string, string>(Settings.Environments["Staging"]) { ["CATALOG_SLUG"] = "missing" };
            StartDojo();
            SetEnvironment();
            Assert.Equal("{\"data\":\"Ready: 0% loaded\",\"event\":\"app/process-info\"}", received.Last());
            Assert.Equal(3, SolriBex.Manager.RenderManager.ConfigsCount);
            Send("app/set-environment", "Broken");
            Assert.False(Until("app/process-info", 2, 300));
            Send("app/set-environment", "Production");
            Assert.True(Until("app/process-info", 2));
            BuildCharacter();
        }

        [Fact]
        public void ChangeCharacterByTraitsBuildsTheCharacterAndChangesItWithTheTransition()
        {
            StartDojo();
            SetEnvironment();
            BuildCharacter();
            Assert.True(Until("app/signal-ready-chat"));
            var first = Character;
            Assert.Equal("az/default/human", first.name);
            Send("app/change-character-by-traits");
            Assert.True(Until("app/show-loading-screen"));
            Assert.True(Until("app/hide-loading-screen", 2));
            Assert.True(first == null);
            Assert.Equal("byte/default/byte_default", Character.name);
            Assert.True(Until("app/signal-ready-chat", 2));
        }

        [Fact]
        public void RepliesAreSpokenWithSpeechFromTheTtsServerAndStopGenerateAborts()
        {
            StartDojo();
            SetEnvironment();
            BuildCharacter();
            Send("app/chatbot-start-process");
            Send("app/chatbot-voice-send", new { voiceID = "alloy", voice = "Hello there, I am your guide.", emotion = "Happy", voicePitch = 0 });
            Send("app/chatbot-voice-send", new { voice = "Let us begin." });
            Send("app/chatbot-end-process");
            Assert.True(Until("app/start-talking"));
            var audio = Character.audioSource;
            Assert.True(audio.isPlaying);
            Assert.InRange(audio.clip.length, TtsServer.Seconds("Hello there, I am your guide."), TtsServer.Seconds("Hello there, I am your guide.") + 0.03);
            Assert.True(Character.uLipSync.enabled);
            Assert.Equal("Hello there, I am your guide.", SceneKit.Find("UI/LandscapeSubtitle/Panel/subtitleText").GetComponent<TMPro.TMP_Text>().text);
            Assert.True(Until("app/end-talking"));
            Assert.Equal(2, Count("app/voice-played"));
            Assert.False(Character.uLipSync.enabled);

            Send("app/chatbot-start-process");
            Send("app/chatbot-voice-send", new { voice = "A second reply that goes on for a while, and a while longer." });
            Send("app/chatbot-end-process");
            Assert.True(Until("app/start-talking", 2));
            Send("app/stop-generate");
            Assert.True(Until("app/end-talking", 2, 20));
            Assert.False(audio.isPlaying);
        }
    }
}
