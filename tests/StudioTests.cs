using System;
using System.Linq;
using Servers;
using SolriBex.Studio;
using Start;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests
{
    /// <summary>The studio scene that the start builds, driven by the host's input lines, with the backend and content servers.</summary>
    public class StudioTests : EngineTest
    {
        const string Ui = "UI/StudioManagerUI/";
        const string Login = Ui + "UIBoardingMenu/UILoginMenu/";
        const string Email = "ada@example.com";

        readonly BackendServer backend = new BackendServer { TrialSeconds = 8 };
        readonly ContentServer content = new ContentServer();
        readonly System.Collections.Generic.List<string> requests = new System.Collections.Generic.List<string>();

        public StudioTests()
        {
            backend.Log = line => { lock (requests) requests.Add(line); };
            content.Log = backend.Log;
            backend.Start(0);
            content.Start(0);
        }

        public override void Dispose()
        {
            backend.Stop();
            content.Stop();
            HostMap.Clear();
            base.Dispose();
        }

        /// <summary>Builds the studio as the start does, pointed at the servers, and runs it to the sign-in screen.</summary>
        void Open()
        {
            var settings = Settings.Load();
            settings.Servers["backend"] = "127.0.0.1:" + backend.Port;
            settings.Servers["content"] = "127.0.0.1:" + content.Port;
            settings.MapHosts();
            StudioScene.Build(settings);
            Assert.True(EngineHost.RunUntil(() => Shown(Ui + "UIBoardingMenu")));
        }

        static void Run(params string[] lines)
        {
            foreach (var line in lines) EngineHost.RunFrames(Math.Max(1, Host.Run(line)));
        }

        static bool Shown(string path) => SceneKit.Find(path + "/canvasGroup").GetComponent<CanvasGroup>().alpha > 0f;

        static string Text(string path) => SceneKit.Find(path).GetComponent<TMP_Text>().text;

        bool Requested(string line)
        {
            lock (requests) return requests.Any(r => r.Contains(line));
        }

        void SignIn()
        {
            Run("click " + Ui + "UIBoardingMenu/btnConnectWallet", "type " + Login + "inputEmail " + Email, "click " + Login + "btnSendOtp");
            Assert.True(EngineHost.RunUntil(() => backend.CodeFor(Email) != null && Text(Login + "otpLabel").Contains("sent")));
            string code = backend.CodeFor(Email);
            for (int i = 0; i < 6; i++) Run("type " + Login + "otpInputGroup/Digit" + (i + 1) + " " + code[i]);
            Run("click " + Login + "btnLogin");
            Assert.True(EngineHost.RunUntil(() => SceneKit.Find(Ui + "UIAvatarMenu/avatarListParent").transform.childCount > 0));
        }

        [Fact]
        public void SignInByCodePicksTheTrialAvatarChangesTheBackgroundAndTheTrialEnds()
        {
            Open();
            SignIn();
            Assert.Equal("Trial Byte", Text(Ui + "UIAvatarMenu/avatarListParent/UIAvatarDetail(Clone)/textAvatarName"));

            Run("pick " + Ui + "UIAvatarMenu/avatarListParent 0");
            Assert.True(EngineHost.RunUntil(() => SceneKit.Find(Ui + "UIBackgroundMenu/imagePresetParent").transform.childCount == 3));
            Assert.Equal(101, PlayerPrefs.GetInt("RecentByteId"));
            Assert.True(Shown(Ui + "UIAvatarMenu/bannerFreeTrial"));

            Run("pick " + Ui + "UIBackgroundMenu/imagePresetParent 1");
            Assert.True(EngineHost.RunUntil(() => Requested("PUT /ms/chat-bot/v1/builds/101/TRIAL -> 200")));

            Assert.True(EngineHost.RunUntil(() => Shown(Ui + "UIAvatarMenu/widgetFreeTrial"), 1000));
            Assert.False(Shown(Ui + "UIAvatarMenu/bannerFreeTrial"));
            backend.Clock = () => DateTime.UtcNow.AddSeconds(9);
            Run("pick " + Ui + "UIBackgroundMenu/imagePresetParent 2");
            Assert.True(EngineHost.RunUntil(() => Requested("PUT /ms/chat-bot/v1/builds/101/TRIAL -> 403")));
        }
    }
}
