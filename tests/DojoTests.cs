using System;
using System.Collections.Concurrent;
using System.Linq;
using Newtonsoft.Json.Linq;
using Servers;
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

        [Fact]
        public void SetEnvironmentLoadsTheCatalogueTheCopyAndTheConfigurations()
        {
            StartDojo();
            SetEnvironment();
            Assert.Equal(2, SolriBex.Manager.RenderManager.ConfigsCount);
        }

        [Fact]
        public void ChangeCharacterByTraitsBuildsTheCharacter()
        {
            StartDojo();
            SetEnvironment();
            BuildCharacter();
            Assert.True(Until("app/signal-ready-chat"));
        }
    
        [Fact]
        public void AReplyIsSpokenWithSpeechFromTheTtsServer()
        {
            StartDojo();
            SetEnvironment();
            BuildCharacter();
            Send("app/chatbot-start-process");
            Send("app/chatbot-voice-send", new { voiceID = "alloy", voice = "Hello there, I am your guide.", emotion = "Happy", voicePitch = 0 });
            Send("app/chatbot-end-process");
            var voice = UnityEngine.Object.FindObjectOfType<SolriBex.Dojo.VoiceCreator>();
            EngineHost.RunUntil(() => { System.Threading.Thread.Sleep(1); return voice.voiceQueue.Count > 0; }, 2000);
            System.Console.WriteLine("queue " + voice.voiceQueue.Count + " player " + voice.AudioPlayer + " global " + voice.globalSource + " creating " + voice.isCreating);
            EngineHost.RunFrames(20);
            System.Console.WriteLine("queue " + voice.voiceQueue.Count + " player " + voice.AudioPlayer + " playing " + voice.AudioPlayer?.isPlaying + " global " + voice.globalSource.isPlaying + " creating " + voice.isCreating);
            Assert.True(Until("app/end-talking"));
        }
    }
}
