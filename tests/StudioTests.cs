using System;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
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
            WebCamTexture.SetDevices(null);
            Application.OpenedUrls.Clear();
            base.Dispose();
        }

        /// <summary>Builds the studio as the start does, pointed at the servers, and runs it to the sign-in screen.</summary>
        void Open(string shown = Ui + "UIBoardingMenu")
        {
            var settings = Settings.Load();
            settings.Servers["backend"] = "127.0.0.1:" + backend.Port;
            settings.Servers["content"] = "127.0.0.1:" + content.Port;
            settings.MapHosts();
            StudioScene.Build(settings);
            EngineHost.RunFrames(2);
            Assert.True(Until(() => Shown(shown)));
        }

        /// <summary>Quits and starts the studio again (PlayerPrefs stay).</summary>
        void Restart(string shown)
        {
            EngineHost.Reset();
            Open(shown);
        }

        /// <summary>Runs frames until the condition holds, giving the servers' threads time to answer (at most 20 s).</summary>
        static bool Until(Func<bool> condition)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (clock.Elapsed < TimeSpan.FromSeconds(20))
            {
                if (EngineHost.RunUntil(condition, 10)) return true;
                System.Threading.Thread.Sleep(2);
            }
            return false;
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

        void SignIn(string email = Email)
        {
            Run("click " + Ui + "UIBoardingMenu/btnConnectWallet", "type " + Login + "inputEmail " + email, "click " + Login + "btnSendOtp");
            Assert.True(Until(() => backend.CodeFor(email) != null && Text(Login + "otpLabel").Contains(email)));
            string code = backend.CodeFor(email);
            TypeCode(code);
            Run("click " + Login + "btnLogin");
            Assert.True(Until(() => SceneKit.Find(Ui + "UIAvatarMenu/avatarListParent").transform.childCount > 0));
        }

        void TypeCode(string code)
        {
            for (int i = 0; i < 6; i++) Run("type " + Login + "otpInputGroup/Digit" + (i + 1) + " " + code[i]);
        }

        /// <summary>Logs in with a code other than the one the backend sent; the menu says it doesn't match.</summary>
        void LogInWithAWrongCode()
        {
            TypeCode(backend.CodeFor(Email) == "000000" ? "111111" : "000000");
            Run("click " + Login + "btnLogin");
            Assert.True(Until(() => Text(Login + "otpLabel").Contains("doesn't match")));
        }

        /// <summary>Picks an avatar: the loading panel shows until the dojo's renderer has built the character from the build's traits.</summary>
        CharacterEntity PickCharacter(int index = 0)
        {
            var loading = SceneKit.Find(Ui + "panelLoadingAsset");
            Run("pick " + Ui + "UIAvatarMenu/avatarListParent " + index);
            Assert.True(loading.activeSelf);
            Assert.True(Until(() => !loading.activeSelf));
            return SceneKit.Find("Dojo/SpawnPoint").GetComponentInChildren<CharacterEntity>();
        }

        [Fact]
        public void SignInByCodePicksTheTrialAvatarChangesTheBackgroundAndTheTrialEnds()
        {
            Open();
            Assert.False(SceneKit.Find(Ui + "panelLoadingAsset").activeSelf);
            SignIn();
            Assert.Equal("Trial Byte", Text(Ui + "UIAvatarMenu/avatarListParent/UIAvatarDetail(Clone)/textAvatarName"));

            var character = PickCharacter();
            Assert.Equal("az/default/human", character.name);
            Assert.True(Until(() => SceneKit.Find(Ui + "UIBackgroundMenu/imagePresetParent").transform.childCount == 3));
            Assert.Equal(101, PlayerPrefs.GetInt("RecentByteId"));
            Assert.True(Shown(Ui + "UIAvatarMenu/bannerFreeTrial"));
            Run("slide " + Ui + "UISmoothingConfigMenu/_fingerSmoothingSlider 0.5", "toggle " + Ui + "UISettingsMenu/toggleHandTracking on");
            Assert.Equal(25f, character.GetComponent<AvatarHandSolver>().SmoothingValue);
            Assert.True(character.GetComponent<Tracking4All.Avatar>().Tracked.HasFlag(Tracking4All.Enum.TrackedParts.Hands));

            var background = SceneKit.Find("RenderManager/BackgroundCanvas/ImageBackground").GetComponent<Image>();
            Run("pick " + Ui + "UIBackgroundMenu/imagePresetParent 1");
            Assert.True(Until(() => Requested("PUT /ms/chat-bot/v1/builds/101/TRIAL -> 200") && background.sprite != null));
            Run("pick " + Ui + "UIBackgroundMenu/colorPresetParent 1");
            Assert.True(Until(() => background.sprite == null && background.color == new Color32(0x5C, 0x81, 0xE6, 0xFF)));

            Assert.True(Until(() => Shown(Ui + "UIAvatarMenu/widgetFreeTrial")));
            Assert.False(Shown(Ui + "UIAvatarMenu/bannerFreeTrial"));
            Assert.True(Until(() => character == null));
            backend.Clock = () => DateTime.UtcNow.AddSeconds(9);
            Run("pick " + Ui + "UIBackgroundMenu/imagePresetParent 2");
            Assert.True(Until(() => Requested("PUT /ms/chat-bot/v1/builds/101/TRIAL -> 403")));

            // The next start reselects the ended trial: the character whose build ends after the deselect is unloaded.
            Restart(Ui + "UIAvatarMenu");
            Assert.True(Until(() => !SceneKit.Find(Ui + "panelLoadingAsset").activeSelf));
            Assert.True(Until(() => SceneKit.Find("Dojo/SpawnPoint").GetComponentInChildren<CharacterEntity>() == null));
            Assert.True(Shown(Ui + "UIAvatarMenu/widgetFreeTrial"));
        }
    
        [Fact]
        public void AnotherPublishedVersionStopsAtTheManualUpdateScreen()
        {
            content.Root = Path.Combine(Root, "content");
            Directory.CreateDirectory(Path.Combine(content.Root, "catalog/staging/Apps/StandaloneWindows64"));
            File.WriteAllText(Path.Combine(content.Root, "catalog/staging/Apps/StandaloneWindows64/latest_version.txt"), "2.1.0.0");
            Open(Ui + "UIManualUpdate");
            EngineHost.RunFrames(50);
            Assert.False(Shown(Ui + "UIBoardingMenu"));

            Run("click " + Ui + "UIManualUpdate/btnGo");
            Assert.Equal(new[] { SceneKit.Find(Ui + "UIManualUpdate").GetComponent<UIManualUpdate>().url }, Application.OpenedUrls);
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void ASavedSessionIsAuthorizedOnTheNextStart()
        {
            Open();
            SignIn();
            Restart(Ui + "UIAvatarMenu");
            Assert.True(Until(() => SceneKit.Find(Ui + "UIAvatarMenu/avatarListParent").transform.childCount == 1));
            Assert.False(Shown(Ui + "UIBoardingMenu"));
        }

        [Fact]
        public void AnUnauthorisedSavedSessionIsLoggedOut()
        {
            PlayerPrefs.SetString("AccessToken", "expired");
            PlayerPrefs.SetInt("AccountId", 9);
            Open();
            Assert.True(Until(() => !PlayerPrefs.HasKey("AccessToken")));
            Assert.True(Requested("POST /ms/auth/svc/v1/authorize -> 200"));
            Assert.True(Shown(Ui + "UIBoardingMenu"));
        }

        [Fact]
        public void AMalformedAddressAnEmptyCodeAndAWrongCodeShowWhatTheLoginMenuSays()
        {
            Open();
            Run("type " + Login + "inputEmail ada@", "click " + Login + "btnSendOtp");
            Assert.Equal("Please enter a valid email address.", Text(Login + "label"));
            Assert.False(Requested("otp"));

            Run("type " + Login + "inputEmail " + Email, "click " + Login + "btnSendOtp");
            Assert.True(Until(() => Text(Login + "otpLabel").Contains("sent")));
            Assert.False(SceneKit.Find(Login + "btnLogin").GetComponent<Button>().interactable);
            LogInWithAWrongCode();
            Assert.False(PlayerPrefs.HasKey("AccessToken"));

            EngineHost.RunFrames(1600);
            Run("click " + Login + "btnResendOtp");
            Assert.True(Until(() => Text(Login + "otpLabel").Contains("resent")));
        }

        [Fact]
        public void AWrongCodeAfterTheResendCountdownLeavesResendOpen()
        {
            Open();
            Run("type " + Login + "inputEmail " + Email, "click " + Login + "btnSendOtp");
            Assert.True(Until(() => Text(Login + "otpLabel").Contains("sent")));
            EngineHost.RunFrames(1600);
            LogInWithAWrongCode();
            Run("click " + Login + "btnResendOtp");
            Assert.True(Until(() => Text(Login + "otpLabel").Contains("resent")));
        }

        [Fact]
        public void APastedCodeLogsInOnceAndTheLoginButtonWaitsForTheAnswer()
        {
            Open();
            Run("click " + Ui + "UIBoardingMenu/btnConnectWallet", "type " + Login + "inputEmail " + Email, "click " + Login + "btnSendOtp");
            Assert.True(Until(() => backend.CodeFor(Email) != null && Text(Login + "otpLabel").Contains("sent")));
            GUIUtility.systemCopyBuffer = backend.CodeFor(Email);
            Host.Run("type " + Login + "otpInputGroup/Digit1 " + GUIUtility.systemCopyBuffer);
            Host.Run("click " + Login + "btnLogin");
            Assert.True(Until(() => SceneKit.Find(Ui + "UIAvatarMenu/avatarListParent").transform.childCount > 0));
            lock (requests) Assert.Single(requests, r => r.Contains("email/verify"));
        }

        [Fact]
        public void LogOutEndsTheSessionAndShowsTheSignIn()
        {
            Open();
            SignIn();
            var character = PickCharacter();
            backend.TrialSeconds = 600;
            Run("click " + Ui + "UIBoardingMenu/btnLogout");
            Assert.True(Until(() => Requested("POST /ms/auth/v1/logout -> 200") && Shown(Ui + "UIBoardingMenu") && character == null));
            Assert.False(PlayerPrefs.HasKey("AccessToken"));

            // Another account's trial runs on: the first account's countdown (8 s) ends nothing.
            SignIn("bea@example.com");
            Assert.True(Until(() => requests.Count(r => r.Contains("GET /ms/chat-bot/v1/bytes/trial -> 200")) == 2));
            EngineHost.RunFrames(500);
            Assert.False(Shown(Ui + "UIAvatarMenu/widgetFreeTrial"));
        }

        [Fact]
        public void TheWalletServiceNeverConnectsAndAWalletWithNoBytesSeesTheNoBytesScreen()
        {
            Open();
            Run("click " + Login + "btnConnectWallet");
            EngineHost.RunFrames(50);
            Assert.False(Requested("/ms/auth/v1/challenges"));

            var key = Nethereum.Signer.EthECKey.GenerateKey();
            var boarding = SceneKit.Find("Studio/BoardingManager").GetComponent<BoardingManager>();
            ChallengeResponse challenge = null;
            boarding.OnChallengeReceived += (c, _) => challenge = c;
            boarding.Challenge(key.GetPublicAddress()).Forget();
            Assert.True(Until(() => challenge != null && Shown(Ui + "UIBoardingMenu/widgetSign")));
            var signature = new Nethereum.Signer.EthereumMessageSigner().EncodeUTF8AndSign(challenge.Nonce, key);
            boarding.Login(new LoginRequest { Nonce = challenge.Nonce, WalletPublicKey = key.GetPublicAddress(), Signature = signature }).Forget();
            Assert.True(Until(() => Shown(Ui + "UINoBytes")));
        }

        [Fact]
        public void ConnectingAWalletForwardsThatTheServiceIsInitialized()
        {
            Open();
            bool initialized = false;
            SceneKit.Find("Studio/Web3Manager").GetComponent<Web3Manager>().OnInitialized += _ => initialized = true;
            Run("click " + Login + "btnConnectWallet");
            Assert.True(Until(() => initialized));
        }

        [Fact]
        public void AnUploadedBackgroundIsReusedAndDeleted()
        {
            Open();
            SignIn();
            Run("pick " + Ui + "UIAvatarMenu/avatarListParent 0");
            string file = Path.Combine(Root, "mine.png");
            File.WriteAllBytes(file, new Texture2D(8, 8).EncodeToPNG());
            Environment.SetEnvironmentVariable(Host.FileDialogVariable, file);
            try { Host.AnswerFileDialogs(); }
            finally { Environment.SetEnvironmentVariable(Host.FileDialogVariable, null); }
            Run("click " + Ui + "UIBackgroundMenu/btnUploadTop");
            Assert.True(Until(() => SceneKit.Find(Ui + "UIBackgroundMenu/imageUploadedParent").transform.childCount == 1));

            Run("pick " + Ui + "UIBackgroundMenu/imageUploadedParent 0");
            Assert.True(Until(() => Requested("background image http://127.0.0.1:" + backend.Port + "/uploads/")));
            var manager = SceneKit.Find("Studio/BackgroundManager").GetComponent<BackgroundManager>();
            int id = ((System.Collections.Generic.Dictionary<int, Texture2D>)SceneKit.Read(manager, "_uploadedImageCache")).Keys.Single();
            manager.DeleteUploadedBackground(id).Forget();
            Assert.True(Until(() => Requested("DELETE /ms/media-upload/v1/bytes/background-images/" + id + " -> 204")));
        }

        [Fact]
        public void APickedColourBecomesTheBackgroundAndARecentColour()
        {
            Open();
            SignIn();
            Run("pick " + Ui + "UIAvatarMenu/avatarListParent 0", "click " + Ui + "UIBackgroundMenu/btnColorPicker");
            Assert.True(Shown(Ui + "UIColorPickerMenu"));
            var input = SceneKit.Find(Ui + "UIColorPickerMenu/colorInputField").GetComponent<TMP_InputField>();
            input.onSubmit.Invoke("#FF0000");
            input.onSubmit.Invoke("#00FF00");
            Assert.True(Until(() => Requested("background color #00FF00")));
            Assert.Equal(1, SceneKit.Find(Ui + "UIBackgroundMenu/colorRecentParent").transform.childCount);

            Restart(Ui + "UIAvatarMenu");
            Assert.True(Until(() => SceneKit.Find(Ui + "UIBackgroundMenu/colorRecentParent").transform.childCount == 1));
            Run("pick " + Ui + "UIBackgroundMenu/colorRecentParent 0");
            Assert.True(Until(() => requests.Count(r => r.Contains("background color #00FF00")) == 2));
        }

        [Fact]
        public void SettingsAreSavedAndReadBackOnTheNextStart()
        {
            const string Menu = Ui + "UISettingsMenu/";
            Open();
            Run("toggle " + Menu + "toggleHandTracking on", "click " + Menu + "btnPrev", "toggle " + Menu + "toggleSmoothness on", "toggle " + Menu + "toggleEyesLipsTracking on");
            var saved = Newtonsoft.Json.JsonConvert.DeserializeObject<SolriBex.Studio.Domain.UserSettings>(PlayerPrefs.GetString("UserSettings"));
            Assert.True(saved.HandTrackingActive && saved.HighSmoothness && saved.EyesAndLipsTrackingActive && !saved.FaceTrackingActive);
            Assert.Equal(45, saved.TargetFPS);

            Restart(Ui + "UIBoardingMenu");
            Assert.True(SceneKit.Find(Menu + "toggleHandTracking").GetComponent<Toggle>().isOn);
            Assert.True(SceneKit.Find(Menu + "toggleSmoothness").GetComponent<Toggle>().isOn);
            Assert.True(SceneKit.Find(Menu + "toggleEyesLipsTracking").GetComponent<Toggle>().isOn);
            Assert.Equal("45", Text(Menu + "textFPS"));
            Assert.Equal(45, Application.targetFrameRate);
        }

        [Fact]
        public void TheWebcamsThatTheHostGivesAreListedAndPreviewed()
        {
            WebCamTexture.SetDevices("Desk camera", "USB camera");
            Open();
            var dropdown = SceneKit.Find(Ui + "UIFaceTrackingMenu/dropdownCamera").GetComponent<TMP_Dropdown>();
            Assert.Equal(new[] { "Desk camera", "USB camera" }, dropdown.options.Select(o => o.text));
            Run("pick " + Ui + "UIFaceTrackingMenu/dropdownCamera 1");
            Assert.Equal(1, ((Mediapipe.Unity.WebCamSource)Mediapipe.Unity.Sample.ImageSourceProvider.ImageSource).sourceId);
            Run("toggle " + Ui + "UIFaceTrackingMenu/toggleShowPreview on");
            Assert.True(Shown(Ui + "UIFaceTrackingMenu/imagePreview"));
        }

        [Fact]
        public void TheVirtualCameraAsksToBeInstalledAndSpoutTurnsTheSenderOn()
        {
            UniCamEx.UniCamExPlugin.Uninstall();
            Open();
            Run("click " + Ui + "UIFaceTrackingMenu/btnStartVirtualCamera");
            Assert.True(Shown(Ui + "UIVirtualCameraPopup"));
            Run("click " + Ui + "UIVirtualCameraPopup/btnInstall");
            Assert.True(UniCamEx.UniCamExPlugin.IsVirtualCameraInstalled());
            Assert.True(SceneKit.Find(Ui + "UIVirtualCameraPopup/objRestart").activeSelf);
            var feature = SceneKit.Read(SceneKit.Find("Studio/VirtualCameraManager").GetComponent<VirtualCameraManager>(), "captureMacFeature");
            Run("click " + Ui + "UIFaceTrackingMenu/btnStartVirtualCamera");
            Assert.True((bool)SceneKit.Read(feature, "m_Active"));
            Run("click " + Ui + "UIFaceTrackingMenu/btnStopVirtualCamera");
            Assert.False((bool)SceneKit.Read(feature, "m_Active"));
            UniCamEx.UniCamExPlugin.Uninstall();

            var sender = SceneKit.Find("Studio/SpoutManager/sender").GetComponent<Klak.Spout.SpoutSender>();
            Run("toggle " + Ui + "UISpoutMenu/toggleActivateSpout on", "toggle " + Ui + "UISpoutMenu/toggleActivateSpout off");
            Assert.False(sender.enabled);
            Run("toggle " + Ui + "UISpoutMenu/toggleActivateSpout on");
            Assert.True(sender.enabled);
        }

        [Fact]
        public void AGrantedCameraIsCheckedAndClosesThePermissionsScreen()
        {
            Open();
            Assert.True(Shown(Ui + "UIPermissionMenu"));
            Assert.False(SceneKit.Find(Ui + "UIPermissionMenu/checkAccess").activeSelf);
            Run("click " + Ui + "UIPermissionMenu/btnRequestAccess");
            Assert.True(SceneKit.Find(Ui + "UIPermissionMenu/checkAccess").activeSelf);
            Application.platform = RuntimePlatform.OSXPlayer;
            try
            {
                Run("click " + Ui + "UIPermissionMenu/btnRequestCamera");
                Assert.True(Until(() => !Shown(Ui + "UIPermissionMenu")));
                Assert.True(SceneKit.Find(Ui + "UIPermissionMenu/checkCamera").activeSelf);
            }
            finally
            {
                Application.platform = RuntimePlatform.LinuxPlayer;
            }
        }

        [Fact]
        public void AReportOpensAMailToTheAddressesOfTheContentServer()
        {
            Open();
            Assert.False(Shown(Ui + "UIReportMenu"));
            Run("click " + Ui + "UIAppMenu/reportButton", "type " + Ui + "UIReportMenu/descriptionInput The avatar froze", "type " + Ui + "UIReportMenu/accountIdInput 12",
                "click " + Ui + "UIReportMenu/submitButton");
            Assert.True(Until(() => Application.OpenedUrls.Count == 1));
            Assert.False(Shown(Ui + "UIReportMenu"));
            Assert.StartsWith("mailto:support@studio.example,qa@studio.example?subject=Bug%20report&body=Contact%3A%20%5BEmail%5D%2012", Application.OpenedUrls[0]);
            Assert.Contains("The%20avatar%20froze", Application.OpenedUrls[0]);
        }

        [Fact]
        public void TheAvatarRotatesAndResets()
        {
            Open();
            SignIn();
            var avatar = PickCharacter().transform;
            Run("slide " + Ui + "UIRotateMenu/sliderRotate 45");
            Assert.Equal(45f, avatar.localEulerAngles.y, 3);
            Run("click " + Ui + "UIRotateMenu/btnReset");
            Assert.Equal(Quaternion.identity, avatar.localRotation);
        }

        [Fact]
        public void TheVersionLabelTheBannerAndTheTutorialShow()
        {
            Open();
            Assert.Equal("STAGINGMAC_2.0.9.8.LIVESTREAM", Text("UI/UIVersionBanner/versionText"));
            Assert.Equal("app version: 2.0.9.8.Livestream", Text(Ui + "appVersion"));
            Run("click UI/UIBanner/closeButton");
            Assert.False(SceneKit.Find("UI/UIBanner").activeSelf);
            Assert.Equal(1, PlayerPrefs.GetInt("BannerWelcome"));
            Run("click " + Ui + "UIAppMenu/tutorialToggle");
            Assert.True(Shown(Ui + "UIAppMenu/tutorialGameObject"));
            Run("click " + Ui + "UIAppMenu/tutorialGameObject/btnDownloadOBS");
            Assert.Equal(new[] { "https://obsproject.com/" }, Application.OpenedUrls);
        }

        [Fact]
        public void RecalibrateAsksThePosePuppetToCalibrateAgain()
        {
            Open();
            var puppet = SceneKit.Find("Studio/Avatar").GetComponent<Tracking4All.PosePuppet>();
            SceneKit.Wire(puppet, "calibrated", true);
            Run("click " + Ui + "UIReCallibrateMenu/btnReCallibrate");
            Assert.False((bool)SceneKit.Read(puppet, "calibrated"));
        }

        [Fact]
        public void TheSmoothingPanelOpensAndFollowsHighSmoothness()
        {
            const string Panel = Ui + "UISmoothingConfigMenu/";
            Open();
            Run("toggle " + Panel + "_openPanelBtn on");
            Assert.True(SceneKit.Find(Panel + "_panelGO").activeSelf);
            Run("toggle " + Ui + "UISettingsMenu/toggleSmoothness on");
            Assert.Equal(0.8f, SceneKit.Find(Panel + "_faceSmoothingSlider").GetComponent<Slider>().value);
            Run("type " + Panel + "_bodySmoothingInputField 0.5");
            Assert.Equal(0.5f, SceneKit.Find(Panel + "_bodySmoothingSlider").GetComponent<Slider>().value);
        }

        [Fact]
        public void ATooltipShowsOnHoverAndTheLearnMoreLinkOpens()
        {
            Open();
            var tooltip = SceneKit.Find(Ui + "UIAppMenu/reportButton").GetComponent<UITooltip>();
            Assert.False(tooltip.targetTooltip.activeSelf);
            tooltip.OnPointerEnter(null);
            Assert.True(tooltip.targetTooltip.activeSelf);
            tooltip.OnPointerExit(null);
            Assert.False(tooltip.targetTooltip.activeSelf);

            SceneKit.Find("Studio/BoardingManager").GetComponent<BoardingManager>().SendOTP(new OTPRequest { Email = "" }).Forget();
            var label = SceneKit.Find(Login + "label");
            Assert.True(Until(() => label.GetComponent<TMP_Text>().text.Contains("Learn more")));
            label.GetComponent<UITextLinkHandler>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
            Assert.Equal(new[] { label.GetComponent<TMP_Text>().textInfo.linkInfo[0].GetLinkID() }, Application.OpenedUrls);
        }

        [Fact]
        public void AnOwnedAvatarHasNoTrialAndOneClickSendsOneChange()
        {
            Open();
            SignIn();
            backend.GiveByte(Email, 202);
            Restart(Ui + "UIAvatarMenu");
            Assert.True(Until(() => SceneKit.Find(Ui + "UIAvatarMenu/avatarListParent").transform.childCount == 2));
            PickCharacter();
            Assert.True(Until(() => Requested("GET /ms/chat-bot/v1/bytes/trial") && SceneKit.Find(Ui + "UIBackgroundMenu/imagePresetParent").transform.childCount == 3));
            Assert.Equal("bd/default/gold", PickCharacter(1).name);
            Assert.True(Until(() => Requested("byte_symbol=BD&background_type=image")));
            EngineHost.RunFrames(20);
            Assert.False(Shown(Ui + "UIAvatarMenu/bannerFreeTrial"));

            Run("pick " + Ui + "UIBackgroundMenu/imagePresetParent 1", "wait 20");
            Assert.True(Until(() => Requested("PUT /ms/chat-bot/v1/builds/202/BD -> 200")));
            EngineHost.RunFrames(20);
            Assert.Single(requests, r => r.Contains("PUT /ms/chat-bot/v1/builds/"));
        }

        [Fact]
        public void TheColourThatThePickerShowsAsRgbaOrHslaReadsBackAsTheSameColour()
        {
            const string Picker = Ui + "UIColorPickerMenu/";
            Open();
            var flexible = SceneKit.Find(Picker + "flexibleColorPicker").GetComponent<FlexibleColorPicker>();
            var input = SceneKit.Find(Picker + "colorInputField").GetComponent<TMP_InputField>();
            flexible.SetColor(new Color(1f, 0f, 0f, 1f));
            foreach (var mode in new[] { 1, 2 })
            {
                Run("pick " + Picker + "dropdownMode " + mode);
                input.onSubmit.Invoke(input.text);
                Assert.Equal("FF0000", ColorUtility.ToHtmlStringRGB(flexible.color));
            }
        }
}
}
