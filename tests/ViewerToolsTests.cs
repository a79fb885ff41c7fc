using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Servers;
using SolriBex.DataManagement.Enum;
using SolriBex.Viewer;
using Start;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>The viewer's tools (calendar, admin, sandbox, record studio) and the internal render tool on the scenes that the start builds.</summary>
    public class ViewerToolsTests : EngineTest
    {
        readonly ContentServer content = new ContentServer();
        readonly BackendServer backend = new BackendServer();
        readonly TtsServer tts = new TtsServer();
        readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>(), spoken = new ConcurrentQueue<string>();

        public ViewerToolsTests()
        {
            content.Log = requests.Enqueue;
            content.Start(0);
            backend.Start(0);
            tts.Log = spoken.Enqueue;
            tts.Start(0);
        }

        public override void Dispose()
        {
            content.Stop();
            backend.Stop();
            tts.Stop();
            base.Dispose();
        }

        static GameObject Find(string path) => SceneKit.Find(path);

        static string Text(string path) => Find(path).GetComponent<TMPro.TMP_Text>().text;

        /// <summary>The folder beside Assets, where the tools write (NFT/..., Local/...).</summary>
        static string Project(string relative) => Path.Combine(Path.GetDirectoryName(Application.dataPath), relative);

        /// <summary>The start's settings with this test's servers.</summary>
        Settings Servers()
        {
            var settings = Settings.Load();
            foreach (var server in new StandInServer[] { content, backend, tts }) settings.Servers[server.Name] = "127.0.0.1:" + server.Port;
            settings.MapHosts();
            return settings;
        }

        /// <summary>Builds the viewer as the start does, runs it to ready, logs in as the admin and picks a collection.</summary>
        void StartViewer(NFTGroup collection = NFTGroup.AZ)
        {
            ViewerScene.Build(Servers());
            Assert.True(EngineHost.RunUntil(() => Find("UI/UIIntro/goViewerReady").activeSelf && !Find("UI/UINowLoading").activeSelf, 300));
            Host.Run("type UI/UIUserLogin/uiUser alice");
            Host.Run("type UI/UIUserLogin/uiPwd wonder");
            Host.Run("click UI/UIUserLogin/UISettingButtonSub");
            Assert.True(EngineHost.RunUntil(() => Text("UI/UIUserInfo/txtUserName") == "alice(Admin)", 200));
            Host.Run("pick UI/UIAssetMenu/collectionList " + (int)collection);
            EngineHost.RunFrames(30);
        }

        /// <summary>The admin's download of the AZ tokens' metadata to NFT/Blockchain/AZ (the content server holds tokens 0 to 2).</summary>
        void DownloadTokenJsons()
        {
            Host.Run("pick UI/UIAdminMenu/dropdownCollection " + (int)NFTGroup.AZ);
            Host.Run("click UI/UIAdminMenu/btnDownloadBlockchainJsonToLocal");
            Assert.True(EngineHost.RunUntil(() => !Find("UI/UINowLoading").activeSelf && File.Exists(Project("NFT/Blockchain/AZ/2.json")), 3000));
        }

        [Fact]
        public void Calendar_DownloadsThePreOrderSheet_GroupsByDate_OpensANote_AndARowLoadsItsNft()
        {
            StartViewer();
            var calendar = Find("UI/UICalendarMenu");
            Assert.True(EngineHost.RunUntil(() => calendar.GetComponentsInChildren<UICalendarNftItem>().Length == 3, 200));
            Assert.Equal(2, calendar.GetComponentsInChildren<UICalendarDateItem>().Length);
            Assert.Contains(requests, l => l.Contains("/AZ_SHEET/pub?gid=1"));

            var first = calendar.GetComponentsInChildren<UICalendarNftItem>()[0];
            Assert.True(SceneKit.Children(first.transform).First(c => c.name == "goUpComing").gameObject.activeSelf);
            Host.Click(SceneKit.Children(first.transform).First(c => c.name == "btnNoteStudio").gameObject);
            Assert.Equal("Hairband clips the left ear", Text("UI/UIPrompt/txtMessage"));

            var second = calendar.GetComponentsInChildren<UICalendarNftItem>()[1];
            Host.Click(SceneKit.Children(second.transform).First(c => c.name == "btnNftId").gameObject);
            Assert.True(EngineHost.RunUntil(() => Find("Viewer/SpawnPoint/az/skin/blue") != null, 300));

            // The hair row's pre-order filter lists the tokens with that hair (black_spiky: 1 and 2); the total stays the collection's.
            EngineHost.RunFrames(5);
            Host.Run("click UI/UIAssetMenu/AssetList-hair/btnPreOrderFilter");
            EngineHost.RunFrames(1);
            Assert.Equal(new[] { "1", "2" }, calendar.GetComponentsInChildren<UICalendarNftItem>().Select(i => SceneKit.Children(i.transform).First(c => c.name == "btnNftId").GetComponentInChildren<TMPro.TMP_Text>().text));
            Assert.Equal("x3", Find("UI/UICalendarMenu/txtTotalPreOrderInCollection/inputValue").GetComponent<TMPro.TMP_InputField>().text);
        }

        /// <summary>An image file's pixels (8-bit RGBA, top row first), decoded apart from the engine stand-in.</summary>
        static byte[] Pixels(string file) => StbImageSharp.ImageResult.FromMemory(File.ReadAllBytes(file), StbImageSharp.ColorComponents.RedGreenBlueAlpha).Data;

        [Fact]
        public void Admin_DownloadsRebuildsExportsAndPushesTraits()
        {
            StartViewer();
            DownloadTokenJsons();
            Host.Run("click UI/UIAdminMenu/btnDownloadBlockchainPictureToLocal");
            Assert.True(EngineHost.RunUntil(() => File.Exists(Project("NFT/Picture/AZ /2.png")) && !Find("UI/UINowLoading").activeSelf, 3000));
            Assert.Equal(Pixels(Path.Combine(StandInServer.DataFolder("content"), "ipfs/QmAzukiImages/0.png")), Pixels(Project("NFT/Picture/AZ /0.png")));

            Host.Run("click UI/UIAdminMenu/btnDownloadAssetsData");
            Host.Run("click UI/UIAdminMenu/btnDownloadPreOrderData");
            var data = Path.Combine(Application.dataPath, "_SolriBex/Resources/data");
            Assert.True(EngineHost.RunUntil(() => File.Exists(Path.Combine(data, "asset_data_AZ.json")) && File.Exists(Path.Combine(data, "pre_order_AZ.json")), 200));
            Assert.Contains("Hairband clips the left ear", File.ReadAllText(Path.Combine(data, "pre_order_AZ.json")));

            Host.Run("click UI/UIAdminMenu/btnUpdateMissingJsonFromPreOrder");
            Assert.True(EngineHost.RunUntil(() => File.Exists(Project("NFT/Tordelio/AZ/2.json")), 200));
            Host.Run("click UI/UIAdminMenu/btnExportGGsheetData");
            Assert.Contains("Kimono", File.ReadAllText(Project("Local/GoogleSheetBase-AZ.txt")));

            Host.Run("click UI/UIAdminMenu/_updateAllBtn");
            Assert.True(EngineHost.RunUntil(() => backend.Assets.Count == 3, 200));
            Assert.StartsWith("Update Successfull!", Find("UI/UIAdminMenu/_traitsUpdateStatus").GetComponentInChildren<TMPro.TMP_Text>().text);

            // Token 3 from the default JSON source (BlockchainOnline, the token's metadata on the ipfs host).
            Host.Run("type UI/UIAssetMenu/inputNftId 3");
            Host.Run("click UI/UIAssetMenu/BtnApplyNft");
            EngineHost.RunFrames(50);
            backend.Assets.Clear();
            Host.Run("click UI/UIAdminMenu/_updateCurrentBtn");
            Assert.True(EngineHost.RunUntil(() => backend.Assets.Count == 1, 200));
            Assert.Equal(3, (int)backend.Assets[0]["token_id"]);
        }

        [Fact]
        public void Sandbox_LoadsASceneBundleFromAUrl_AndClearsIt()
        {
            StartViewer();
            Host.Run("type UI/UISandboxMenu/UISandboxAssetBundleMenu/uiBundleUrl http://127.0.0.1:" + content.Port + "/bundles/garden.bundle");
            Host.Run("click UI/UISandboxMenu/UISandboxAssetBundleMenu/uiBundleUrlValid");
            Assert.True(EngineHost.RunUntil(() => Text("UI/UIPrompt/txtMessage") == "Download Successful.", 200));
            Assert.NotNull(Find("TMP_AssetBundle/Ground/Bench"));
            Assert.NotNull(Find("TMP_AssetBundle/Garden Light").GetComponent<Light>());
            Assert.NotNull(Find("Viewer"));

            Host.Run("click UI/UISandboxMenu/uiBtnClearScene");
            EngineHost.RunFrames(2);
            Assert.Null(Find("TMP_AssetBundle"));
        }
    
        /// <summary>Loads token 0 of AZ from the metadata host and waits for its clips, then picks the AZ_Idle preset.</summary>
        void LoadCharacterAndPreset()
        {
            Host.Run("type UI/UIAssetMenu/inputNftId 0");
            Host.Run("click UI/UIAssetMenu/BtnApplyNft");
            Assert.True(EngineHost.RunUntil(() => Find("UI/UIRecorderStudioMenu/UIAnimationPlayerMenu").GetComponent<UIAnimationPlayerMenu>().GetSelectedClip() != null, 300));
            EngineHost.RunFrames(50);
            Host.Run("pick UI/UIRecorderStudioMenu/uiPresetFiles 0");
        }

        [Fact]
        public void RecordStudio_RecordsTheClipOfThePreset_FrameByFrame_FromTheCameraPose()
        {
            StartViewer();
            LoadCharacterAndPreset();
            Host.Run("click UI/UIRecorderStudioMenu/uiBtnRecordSequence");
            var camera = Find("Viewer/CameraManager").GetComponent<SolriBex.Viewer.Manager.CameraManager>();
            Assert.Equal(1.2f, camera.GetPositionY(), 3);
            Assert.Equal(15f, camera.GetEulerAngleY(), 3);

            var folder = Project("Local/RecordStudio/AZ_Idle");
            Assert.True(EngineHost.RunUntil(() => Find("UI/UITopBar").activeSelf && Directory.Exists(folder), 300));
            // idle_neutral lasts 2 s; the preset records it at 10 fps, frames 1 to 20, each of the gate's size.
            Assert.Equal(Enumerable.Range(1, 20).Select(n => "idle_neutral-" + n + ".png").OrderBy(n => n),
                Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
            var frame = new Texture2D(2, 2);
            frame.LoadImage(File.ReadAllBytes(Path.Combine(folder, "idle_neutral-20.png")));
            Assert.Equal((Screen.width, Screen.height), (frame.width, frame.height));

            // A preset whose clip the character lacks: the prompt says so and the viewer camera is back on.
            var presets = Path.Combine(Application.dataPath, "_SolriBex/Art/AZ/setting/recordstudio_preset");
            File.WriteAllText(Path.Combine(presets, "AZ_Missing.txt"), File.ReadAllText(Path.Combine(presets, "AZ_Idle.txt")).Replace("idle_neutral", "no_such_clip"));
            Host.Run("click UI/UIAssetMenu/BtnApplyNft");
            var list = Find("UI/UIRecorderStudioMenu/uiPresetFiles").GetComponent<VelreLin.Tool.UI.UISettingDropdown>();
            Assert.True(EngineHost.RunUntil(() => list.GetValues().Contains("AZ_Missing"), 300));
            Host.Run("pick UI/UIRecorderStudioMenu/uiPresetFiles " + Array.IndexOf(list.GetValues(), "AZ_Missing"));
            Host.Run("click UI/UIRecorderStudioMenu/uiBtnRecordSequence");
            Assert.Contains("'no_such_clip'", Text("UI/UIPrompt/txtMessage"));
            Assert.True(Find("Viewer/CameraManager").GetComponent<SolriBex.Viewer.ViewerCameraController>().enabled);
        }

        [Fact]
        public void BatchRender_RendersEachPreOrderFromItsLocalJson_AndEscCancelsARange()
        {
            StartViewer();
            DownloadTokenJsons();
            LoadCharacterAndPreset();
            var assets = Find("Viewer").GetComponent<SolriBex.Viewer.Manager.AssetManager>();
            int handlers = assets.OnCharacterReady.GetInvocationList().Length;

            Host.Run("click UI/UIRecorderStudioMenu/UIRecorderStudioBatchRender/uiBtnProcess");
            Assert.True(EngineHost.RunUntil(() => Text("UI/UIPrompt/txtTitle") == "Batch Render", 1000));
            var folder = Project("Local/RecordStudio/AZ/AZ_Idle");
            foreach (var id in new[] { 0, 1, 2 }) Assert.Equal(20, Directory.GetFiles(Path.Combine(folder, id.ToString())).Length);
            Assert.Contains("# 2 :", File.ReadAllText(Path.Combine(folder, "AZ_Idle-log.txt")));
            Assert.Equal(handlers, assets.OnCharacterReady.GetInvocationList().Length);

            Directory.Delete(folder, true);
            Host.Run("toggle UI/UIRecorderStudioMenu/UIRecorderStudioBatchRender/uiToggleRenderAll off");
            Host.Run("type UI/UIRecorderStudioMenu/UIRecorderStudioBatchRender/uiRenderPreOrderRange/inputValueX 1");
            Host.Run("type UI/UIRecorderStudioMenu/UIRecorderStudioBatchRender/uiRenderPreOrderRange/inputValueY 2");
            Host.Run("click UI/UIRecorderStudioMenu/UIRecorderStudioBatchRender/uiBtnProcess");
            Assert.True(EngineHost.RunUntil(() => Directory.Exists(Path.Combine(folder, "1")), 300));
            Host.Run("key Escape");
            EngineHost.RunFrames(100);
            Assert.StartsWith("User Cancelled", Text("UI/UIPrompt/txtMessage"));
            Assert.False(Directory.Exists(Path.Combine(folder, "2")));
            Assert.True(File.Exists(Path.Combine(folder, "AZ_Idle-log.txt")));
        }
    
        /// <summary>
        /// Builds the tool's scene and loads token 0 of AZ from the staging backend's metadata (the JSON source that
        /// sets the environment whose TTS_URL the tool speaks through).
        /// </summary>
        GameObject StartTool()
        {
            RenderToolScene.Build(Servers());
            Assert.True(EngineHost.RunUntil(() => Find("UI/UIIntro/goViewerReady").activeSelf && !Find("UI/UINowLoading").activeSelf, 300));
            Host.Run("pick UI/UIAssetMenu/collectionList " + (int)NFTGroup.AZ);
            Host.Run("pick UI/UIAssetMenu/dropdownJsonSource " + (int)JsonSource.Tordelio_Stagging);
            EngineHost.RunFrames(30);
            Host.Run("type UI/UIAssetMenu/inputNftId 0");
            Host.Run("click UI/UIAssetMenu/BtnApplyNft");
            var builder = Find("Viewer").GetComponent<SolriBex.Viewer.Manager.AssetBuilder>();
            Assert.True(EngineHost.RunUntil(() => builder.CurrentBodyModel != null, 300));
            EngineHost.RunFrames(50);
            return builder.CurrentBodyModel;
        }

        [Fact]
        public void Space_DuringTheCountdown_StopsIt_AndTheNextPlayCountsDownAgain()
        {
            var body = StartTool();
            Host.Run("type RenderTool/_chatInputField Hi");
            Host.Run("click RenderTool/_inputActButton");
            Assert.True(EngineHost.RunUntil(() => Find("RenderTool/_playButton").GetComponent<UnityEngine.UI.Button>().interactable, 300));
            Host.Run("click RenderTool/_playButton");
            EngineHost.RunFrames(5);
            Assert.True(Find("RenderTool/_recordingPanel").activeSelf);
            Host.Run("key Space");
            EngineHost.RunFrames(400);
            Assert.True(Find("RenderTool/_mainPanel").activeSelf);

            Host.Run("click RenderTool/_playButton");
            EngineHost.RunFrames(5);
            Assert.True(Find("RenderTool/_recordingPanel").activeSelf);
            Assert.False(body.GetComponent<AudioSource>().isPlaying);
        }

        [Fact]
        public void AnActAddedWithAnEmotionShowsItOnTheCharacterWhenPlayed()
        {
            var body = StartTool();
            Host.Run("type RenderTool/_chatInputField Hi");
            Host.Run("toggle RenderTool/_emotionToggle on");
            Host.Run("pick RenderTool/_emotionDropdown " + (int)NewEmotion.Sadness);
            Host.Run("click RenderTool/_inputActButton");
            Assert.True(EngineHost.RunUntil(() => Find("RenderTool/_playButton").GetComponent<UnityEngine.UI.Button>().interactable, 300));
            Host.Run("click RenderTool/_playButton");
            Assert.True(EngineHost.RunUntil(() => body.GetComponent<AudioSource>().isPlaying, 400));
            Assert.Equal(NewEmotion.Sadness, body.GetComponent<CharacterBlendshape>().CurrentEmotion);
        }

        [Fact]
        public void AnActAddedWithAnAnimationPlaysItOnTheCharacter()
        {
            var body = StartTool();
            Host.Run("type RenderTool/_chatInputField Hi");
            Host.Run("toggle RenderTool/_animationToggle on");
            var animations = (CharacterAnimationData)SceneKit.Read(Find("RenderTool").GetComponent<InternalTool.InternalDemoManager>(), "_currentCharacterAnimationData");
            var clip = animations.CharacterAnimations[0].name;
            Host.Run("click RenderTool/_inputActButton");
            Assert.True(EngineHost.RunUntil(() => Find("RenderTool/_playButton").GetComponent<UnityEngine.UI.Button>().interactable, 300));
            Host.Run("click RenderTool/_playButton");
            Assert.True(EngineHost.RunUntil(() => body.GetComponent<AudioSource>().isPlaying, 400));
            Assert.Equal(clip, body.GetComponent<Animancer.AnimancerComponent>().States.Current.Clip.name);
        }

        [Fact]
        public void Play_CountsDown_SpeaksEachChatActOnTheCharacter_ThenTheEditingUiComesBack_AndSpaceStops()
        {
            var body = StartTool();
            // A chat act before a voice is picked (the voice then speaks it again), a delay, and a chat act again.
            Host.Run("type RenderTool/_chatInputField Hello there, welcome to the show");
            Host.Run("click RenderTool/_inputActButton");
            Host.Run("pick RenderTool/_voiceSettingDropdown 1");
            Host.Run("toggle RenderTool/_delayToggle on");
            Host.Run("type RenderTool/_delayInputField 0.5");
            Host.Run("click RenderTool/_inputActButton");
            Host.Run("toggle RenderTool/_chatToggle on");
            Host.Run("type RenderTool/_chatInputField Bye");
            Host.Run("click RenderTool/_inputActButton");
            Host.Run("toggle RenderTool/Acts/ActRow(Clone)/_animationToggle on");
            Host.Run("pick RenderTool/Acts/ActRow(Clone)/_animationDropdown 1");
            Assert.True(EngineHost.RunUntil(() => Find("RenderTool/_playButton").GetComponent<UnityEngine.UI.Button>().interactable, 300));
            Assert.Contains(spoken, l => l.Contains("\"Hello there, welcome to the show\" (voice nova)"));
            Assert.Contains(spoken, l => l.Contains("\"Bye\" (voice nova)"));

            Host.Run("click RenderTool/_playButton");
            EngineHost.RunFrames(5);
            Assert.True(Find("RenderTool/_recordingPanel").activeSelf);
            Assert.False(Find("RenderTool/ModeSwitch/_modeUiPanel").activeSelf);
            var audio = body.GetComponent<AudioSource>();
            Assert.True(EngineHost.RunUntil(() => audio.isPlaying, 400));
            Assert.True(audio.clip.length > 1.9f);
            Assert.Equal("idle_breath", body.GetComponent<Animancer.AnimancerComponent>().States.Current.Clip.name);
            Assert.True(EngineHost.RunUntil(() => Find("RenderTool/_mainPanel").activeSelf, 400));
            Assert.True(Find("RenderTool/ModeSwitch/_modeUiPanel").activeSelf);

            Host.Run("click RenderTool/_playButton");
            Assert.True(EngineHost.RunUntil(() => audio.isPlaying, 400));
            Host.Run("key Space");
            EngineHost.RunFrames(1);
            Assert.True(Find("RenderTool/_mainPanel").activeSelf);
            Assert.True(Find("RenderTool/ModeSwitch/_modeUiPanel").activeSelf);
        }

        [Fact]
        public void SceneSetup_BackgroundColourAndImage_LocalAvatar_AndCameraSliders()
        {
            StartTool();
            var background = Find("RenderTool/_backgroundImage").GetComponent<UnityEngine.UI.Image>();
            Host.Run("click RenderTool/BgPreset-1");
            Assert.Equal(Color.blue, background.color);
            var picture = Path.Combine(Root, "backdrop.png");
            var texture = new Texture2D(6, 4);
            File.WriteAllBytes(picture, texture.EncodeToPNG());
            SFB.StandaloneFileBrowser.QueueSelection(picture);
            Host.Run("click RenderTool/_loadBackgroundButton");
            EngineHost.RunFrames(2);
            Assert.Equal((6f, 4f), (background.sprite.rect.width, background.sprite.rect.height));

            Host.Run("pick RenderTool/LocalAvatar/_dropdown 0");
            EngineHost.RunFrames(2);
            var avatar = Find("Viewer").GetComponent<SolriBex.Viewer.Manager.AssetBuilder>().CurrentBodyModel;
            Assert.Equal("az/skin/blue(Clone)", avatar.name);
            Assert.Equal("SpawnPoint", avatar.transform.parent.name);

            Host.Run("click RenderTool/CameraSetup/focusCamBtn");
            Host.Run("slide RenderTool/CameraSetup/yAxisSlider 1.5");
            var camera = avatar.GetComponent<CharacterEntity>().targetedCamera;
            Assert.Equal(100, ((Cinemachine.CinemachineFreeLook)SceneKit.Read(camera, "_freeLookCamera")).Priority);
            Assert.Equal(1.5f, ((Cinemachine.CinemachineCameraOffset)SceneKit.Read(camera, "_cameraOffset")).m_Offset.y);
        }
    }
}
