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
            StartRelay();
            content.Start(0);
            tts.Start(0);
            Settings.Servers["content"] = "127.0.0.1:" + content.Port;
            Settings.Servers["tts"] = "127.0.0.1:" + tts.Port;
            client.Log = line => { if (line.StartsWith("< ")) received.Enqueue(line.Substring(2)); };
            client.Start(relay.Port);
        }

        /// <summary>The relay on its port, once another run's relay (or its closing connections) has let go of it.</summary>
        void StartRelay()
        {
            for (int i = 0; ; i++)
            {
                try { relay.Start(relay.DefaultPort); return; }
                catch (Exception e) when (i < 600 && (e is InvalidOperationException || e is System.Net.Sockets.SocketException)) { System.Threading.Thread.Sleep(100); }
            }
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
            Soon(() => Count(name) >= times, maxFrames);

        /// <summary>Runs frames, a millisecond apart.</summary>
        protected static void Frames(int count) => Soon(() => false, count);

        /// <summary>Runs frames, a millisecond apart, until the condition holds (at most maxFrames).</summary>
        protected static bool Soon(System.Func<bool> condition, int maxFrames = 500) =>
            EngineHost.RunUntil(() => { System.Threading.Thread.Sleep(1); return condition(); }, maxFrames);

        protected void SetEnvironment(string name = "Staging")
        {
            Send("app/set-environment", name);
            Assert.True(Until("app/process-info"));
        }

        /// <summary>A human skin with black spiky hair: the character that the tests build first.</summary>
        protected const string HumanTraits = "{\"collectionID\":\"az\",\"attributes\":[{\"trait_type\":\"skin\",\"value\":\"Human\"},{\"trait_type\":\"hair\",\"value\":\"Black Spiky\"}]}";

        protected void BuildCharacter(string traits = HumanTraits)
        {
            Send("app/change-character-by-traits", JObject.Parse(traits));
            Assert.True(Until("app/hide-loading-screen"));
        }

        /// <summary>The dojo with its environment set and the first character built.</summary>
        protected void StartWithCharacter()
        {
            StartDojo();
            SetEnvironment();
            BuildCharacter();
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
            StartRelay();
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
            var served = new ConcurrentQueue<string>();
            content.Log = served.Enqueue;
            StartDojo();
            SetEnvironment();
            Assert.Contains(served, l => l.StartsWith("content: GET /catalog/staging/"));
            Assert.Contains(served, l => l == "content: GET /static/unity/copy.json -> 200");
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
            StartWithCharacter();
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
            StartWithCharacter();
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
            Send("app/chatbot-voice-send", new { voice = " " });
            Send("app/chatbot-end-process");
            Send("app/chatbot-start-process");
            Send("app/chatbot-voice-send", new { voice = "A second reply that goes on for a while, and a while longer.", voicePitch = 1 });
            Send("app/chatbot-end-process");
            Assert.True(Until("app/start-talking", 2));
            Assert.Equal("Default", Character.uLipSync.profile.name);
            Send("app/stop-generate");
            Assert.True(Until("app/end-talking", 2, 20));
            Assert.False(audio.isPlaying);
        }

        /// <summary>Silent PCM16 mono speech at 24 kHz, base64, as the host sends it.</summary>
        static string Pcm(double seconds) => Convert.ToBase64String(new byte[(int)(seconds * 24000) * 2]);

        [Fact]
        public void ReadyMadeSpeechIsPlayed()
        {
            StartWithCharacter();
            Send("app/studio-set-subtitle-visibility", true);
            Send("app/chatbot-voice-speech", new { voice = Pcm(0.5), emotion = "Happy" });
            Send("app/chatbot-end-process");
            Assert.True(Until("app/start-talking"));
            Assert.Equal(0.5f, Character.audioSource.clip.length, 3);
            Assert.Equal("", SceneKit.Find("UI/LandscapeSubtitle/Panel/subtitleText").GetComponent<TMPro.TMP_Text>().text);
            Assert.True(Until("app/end-talking"));
        }

        [Theory]
        [InlineData("playback")]
        [InlineData("stream")]
        public void StreamedSpeechIsPlayedInBothModes(string mode)
        {
            StartWithCharacter();
            Send("app/start-audio-stream", new { mode, sampleRate = 24000, channels = 1, bufferLength = 240000 });
            Send("app/feed-audio-stream", new { voice = Pcm(0.3) });
            Send("app/feed-audio-stream", new { voice = Pcm(0.3) });
            Assert.True(Until("app/start-talking"));
            Assert.True(Character.audioSource.isPlaying);
            Send("app/stop-audio-stream");
            Send("app/chatbot-end-process");
            Assert.True(Until("app/end-talking"));
            Assert.False(Character.audioSource.isPlaying);
        }

        [Fact]
        public void StreamedSpeechPlaysPastTheClipLengthAfterTheStreamEnds()
        {
            StartWithCharacter();
            Send("app/start-audio-stream", new { mode = "stream", sampleRate = 24000, channels = 1, bufferLength = 4800 });
            Send("app/feed-audio-stream", new { voice = Pcm(1.0) });
            Assert.True(Until("app/start-talking"));
            Send("app/stop-audio-stream");
            Frames(25); // 0.5 s: past the 0.2 s clip, before the 1 s of samples runs out
            Assert.True(Character.audioSource.isPlaying);
        }

        [Fact]
        public void AChangeThatArrivesWhileTheLastOneLoadsReplacesIt()
        {
            StartWithCharacter();
            Send("app/change-character-by-traits", JObject.Parse(HumanTraits));
            Assert.True(Soon(() => Character == null, 3000));
            Frames(10); // the second load is equipping its hair
            Send("app/change-character-by-traits");
            Assert.True(Until("app/hide-loading-screen", 2));
            Frames(300);
            Assert.Equal(2, Count("app/hide-loading-screen")); // the replaced load signals nothing
            Assert.Equal("byte/default/byte_default", Character.name);
        }

        static string Act(CharacterEntity character) => character.animancer.States.Current?.Clip?.name;

        bool UntilAct(CharacterEntity character, string act, string emotion = "Neutral") => Soon(() => Act(character) == emotion + " " + act);

        [Fact]
        public void TheCharacterReactsWhileIdle()
        {
            StartWithCharacter();
            Assert.True(Until("app/signal-ready-chat"));
            var character = Character;
            Send("app/client-connected");
            Assert.True(UntilAct(character, "Hello"));
            Send("app/start-recording");
            Assert.True(UntilAct(character, "Hearing"));
            for (int i = 0; i < 2; i++)
            {
                Send("app/recording-no-result");
                Assert.True(UntilAct(character, "NoResult"));
                Assert.True(UntilAct(character, "Idle"));
            }
            Send("app/recording-no-result");
            Assert.False(UntilAct(character, "NoResult"));
            Send("app/start-preview-emotion", "Joy");
            Assert.True(UntilAct(character, "Talking", "Joy"));
            Send("app/stop-preview-emotion");
            Assert.True(UntilAct(character, "Idle"));
            Send("app/set-talking-speed", 1.25);
            Frames(20);
            Assert.Equal(1.25f, character.audioSource.pitch);
            Assert.True(character.audioSource.outputAudioMixerGroup.audioMixer.GetFloat("PitchShift", out var shift) && Math.Abs(shift - 0.8f) < 1e-4);
            Send("app/hide-character", 0.5);
            Frames(20);
            Assert.True(SpawnPoint.activeSelf);
            Frames(40);
            Assert.False(SpawnPoint.activeSelf);
            Send("app/show-character", 0);
            Frames(20);
            Assert.True(SpawnPoint.activeSelf);
            Send("app/hide-character", 1);
            Send("app/show-character", 0);
            Frames(100);
            Assert.True(SpawnPoint.activeSelf);
        }

        [Fact]
        public void TheStudioRecordsItsAudioAndSetsThePosition()
        {
            StartWithCharacter();
            Send("app/change-product-type", 2);
            Send("app/studio-request-audio", new { voiceID = "alloy", voicePitch = 0, voiceTexts = new[] { "Welcome to the studio. Today we record." } });
            Assert.True(Until("app/studio-audio-ready"));
            Assert.Equal(0, Count("app/voice-played"));
            Send("app/studio-set-emotion", new { emotion = "Happy" });
            Send("app/studio-set-subtitle-visibility", true);
            Send("app/studio-start-record");
            Assert.True(Until("app/start-talking"));
            Assert.True(SceneKit.Find("UI/LandscapeSubtitle/Panel").activeSelf);
            Assert.Equal("Welcome to the studio.", SceneKit.Find("UI/LandscapeSubtitle/Panel/subtitleText").GetComponent<TMPro.TMP_Text>().text);
            Assert.True(Until("app/end-talking"));
            Assert.Equal(2, Count("app/voice-played"));
            Send("app/studio-set-position", new { zoom = 0.25, rotation_x = 30, rotation_y = 0.5, pan_x = 0.1, pan_y = 0.2 });
            Frames(20);
            Send("app/studio-request-position");
            Assert.True(Until("app/studio-send-position"));
            var position = JObject.Parse((string)JObject.Parse(received.Last(m => m.Contains("studio-send-position")))["data"]);
            Assert.Equal(0.25f, (float)position["zoom"], 3);

            // Texts with nothing to voice are ready at once.
            Send("app/studio-request-audio", new { voiceID = "alloy", voicePitch = 0, voiceTexts = new[] { "... !!!" } });
            Assert.True(Until("app/studio-audio-ready", 2));
        }

        [Fact]
        public void TheSceneLookChangesWithTheBackgroundThemeAndProductType()
        {
            StartWithCharacter();
            var image = SceneKit.Find("RenderManager/BackgroundCanvas/ImageBackground").GetComponent<UnityEngine.UI.Image>();
            Send("app/change-background-color", new { hexColor = "#FF0000" });
            Assert.True(Soon(() => image.color == Color.red));
            Send("app/change-background-image", new { imageUri = "http://127.0.0.1:" + content.Port + "/images/az-sky.png" });
            var backgrounds = SceneKit.Find("BackgroundManager/Backgrounds").transform;
            Assert.True(Soon(() => backgrounds.childCount > 0));
            Assert.Equal("az/background/sky", backgrounds.GetChild(0).name);
            Send("app/change-background-image", new { imageUri = "http://127.0.0.1:" + content.Port + "/images/photo.png" });
            Assert.True(Soon(() => image.sprite != null));
            Assert.Equal(8, image.sprite.texture.width);
            var floor = SceneKit.Find("Dojo/Floor");
            var light = SceneKit.Find("Dojo/Floor/LightModeFloor");
            Send("app/setting-change-theme", 1);
            Send("app/change-product-type", 1);
            Assert.True(Soon(() => SceneKit.Find("Dojo/Floor/DarkModeFloor").activeSelf && !light.activeSelf && !floor.activeSelf));
            Send("app/setting-change-theme", 0);
            Send("app/change-product-type", 0);
            Assert.True(Soon(() => light.activeSelf && floor.activeSelf));
        }

        [Fact]
        public void EachDebugButtonSendsTheEventItsNameSays()
        {
            var handled = new System.Collections.Generic.List<string>();
            Application.LogCallback log = (text, trace, type) => { if (text.Contains("Processing event: ")) handled.Add(text.Substring(text.IndexOf("app/"))); };
            Application.logMessageReceived += log;
            try
            {
                StartWithCharacter();
                Send("app/toggle-debug");
                Soon(() => SceneKit.Find("UI/DebugWindow").activeSelf);
                Host.Run("type UI/DebugWindow/EventQueuer/inputText Hello.");
                foreach (var button in new[] { "btnStart", "btnRandom", "btnStop", "btnNoResult", "btnChangeMode", "btnChange" })
                    Host.Run("click UI/DebugWindow/EventQueuer/" + button);
                Frames(5);
                Assert.Equal(new[] { "app/chatbot-start-process", "app/chatbot-voice-send", "app/chatbot-end-process", "app/recording-no-result", "app/setting-change-mode", "app/change-character-by-traits" },
                    handled.SkipWhile(e => e != "app/chatbot-start-process").Take(6));
            }
            finally { Application.logMessageReceived -= log; }
        }

        [Fact]
        public void TheSceneLoaderSetsTheEnvironmentAndLoadsTheDojo()
        {
            var logged = new ConcurrentQueue<string>();
            Application.LogCallback log = (text, trace, type) => logged.Enqueue(text);
            Application.logMessageReceived += log;
            content.Log = logged.Enqueue;
            try
            {
                SceneKit.Build("scene-loader", Settings);
                Assert.True(Until("app/app-ready"));
                Send("app/set-environment", "Production");
                Send("app/get-asset-version", "2.0.9");
                Assert.True(Soon(() => logged.Contains("Sucess") && logged.Any(l => l.EndsWith("Asset Version: 2.0.9"))));
                Assert.Contains(logged, l => l.StartsWith("content: GET /catalog/production/"));
                Send("app/load-scene", "dojo");
                Assert.True(Soon(() => SceneKit.Find("Dojo") != null));
                Frames(5);
                Assert.Null(SceneKit.Find("SceneLoader"));
                SetEnvironment();
            }
            finally { Application.logMessageReceived -= log; }
        }

        [Fact]
        public void LiveChatMessagesAreReadAndLoggedAndTikTokFailsToConnect()
        {
            var logged = new ConcurrentQueue<string>();
            Application.LogCallback log = (text, trace, type) => logged.Enqueue(text);
            Application.logMessageReceived += log;
            Settings.MapHosts();
            try
            {
                StartDojo();
                foreach (var chat in new[] { "YouTube", "Twitch", "Instagram", "TikTok" }) Host.Run("click UI/LiveChat/Start" + chat + "Chat");
                var expected = new[] { "Aiko: Hello dojo!", "Ben: Can you wave?", "Chie: Nice moves", "Dara: hi from twitch", "Emi: hi from instagram", "Error connecting to TikTok live chat" };
                Assert.True(Soon(() => expected.All(e => logged.Any(l => l.Contains(e)))));
                Assert.Single(logged, l => l.Contains("Chie: Nice moves"));
            }
            finally
            {
                Application.logMessageReceived -= log;
                UnityEngine.Networking.HostMap.Clear();
            }
        }

        [Fact]
        public void TheAssetComponentsRunOnTheBuiltCharacter()
        {
            var logged = new ConcurrentQueue<string>();
            Application.LogCallback log = (text, trace, type) => logged.Enqueue(text);
            Application.logMessageReceived += log;
            try { StartWithCharacter(); }
            finally { Application.logMessageReceived -= log; }
            Assert.DoesNotContain(logged, l => l.Contains("Physic no found"));
            var character = Character;
            var cloth = UnityEngine.Object.FindObjectOfType<MagicaCloth2.MagicaCloth>();
            var head = cloth.transform.parent;
            Assert.Equal("Head", head.name);
            Assert.True(head.IsChildOf(character.transform));
            Assert.Contains(head.GetComponent<MagicaCloth2.ColliderComponent>(), cloth.SerializeData.colliderCollisionConstraint.colliderList);
            Assert.True(cloth.enabled);
            var particles = UnityEngine.Object.FindObjectOfType<ParticleSystem>();
            Assert.Equal(character.transform.Find("body").GetComponent<SkinnedMeshRenderer>(), particles.shape.skinnedMeshRenderer);
            Assert.True(particles.transform.parent.parent.GetComponentInChildren<SolriBex.ComponentAssetSuperOverride>(true).transform.Find("Default").gameObject.activeSelf);
        }

        [Fact]
        public void TheTrackingRigRunsOnTheCharacterWithNoLandmarks()
        {
            StartWithCharacter();
            var character = Character;
            var tracker = character.GetComponent<CharacterTracker>();
            var head = character.transform.Find("Armature/Hips/Spine/Head");
            Assert.Equal(character.transform.Find("Head IK"), tracker.HeadIK.transform);
            Assert.Equal(head, tracker.HeadIK.Target);
            character.transform.position = new Vector3(0, 1, 0);
            Frames(5);
            Assert.Equal(head.position, tracker.HeadIK.transform.position);
            Assert.False(tracker.IsBodyTrackerEnabled);
            Assert.Equal("Body", character.GetComponent<Tracking4All.Avatar>().Tracked.ToString());
        }
    }
}
