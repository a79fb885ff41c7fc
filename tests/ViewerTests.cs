using System;
using System.Linq;
using Servers;
using Start;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>The viewer's jobs on the scene that the start builds, with the content server on loopback.</summary>
    public class ViewerTests : EngineTest
    {
        readonly ContentServer content = new ContentServer();

        public ViewerTests()
        {
            content.Start(0);
        }

        public override void Dispose()
        {
            content.Stop();
            base.Dispose();
        }

        static GameObject Find(string path) => SceneKit.Find(path);

        static string Text(string path) => Find(path).GetComponent<TMPro.TMP_Text>().text;

        /// <summary>Builds the viewer as the start does and runs it to ready.</summary>
        void StartViewer()
        {
            var settings = Settings.Load();
            settings.Servers["content"] = "127.0.0.1:" + content.Port;
            settings.MapHosts();
            ViewerScene.Build(settings);
            Assert.True(EngineHost.RunUntil(() => Find("UI/UIIntro/goViewerReady").activeSelf && !Find("UI/UINowLoading").activeSelf, 300));
        }

        void LogIn(string user, string password)
        {
            Host.Run("type UI/UIUserLogin/uiUser " + user);
            Host.Run("type UI/UIUserLogin/uiPwd " + password);
            Host.Run("click UI/UIUserLogin/UISettingButtonSub");
        }

        [Fact]
        public void StartUp_RunsEveryStepToReady_AndShowsTheVersionAndGuest()
        {
            StartViewer();
            Assert.Equal("1.0.0", Text("UI/UIIntro/txtVersion"));
            Assert.Equal("GUEST(Guest)", Text("UI/UIUserInfo/txtUserName"));
            Assert.True(Find("UI/UIUserLogin").activeSelf);
        }

        [Fact]
        public void LogIn_FromTheUserSheet_ShowsNameAndRole_AndLogOutGoesBackToGuest()
        {
            StartViewer();
            LogIn("alice", "nope");
            EngineHost.RunUntil(() => Find("UI/UIUserLogin/goError").activeSelf, 200);
            Assert.True(Find("UI/UIUserLogin/goError").activeSelf);
            Assert.Equal("GUEST(Guest)", Text("UI/UIUserInfo/txtUserName"));

            LogIn("alice", "wonder");
            Assert.True(EngineHost.RunUntil(() => Text("UI/UIUserInfo/txtUserName") == "alice(Admin)", 200));
            Assert.Equal("==== alice ====", Text("UI/UIIntro/txtUserName"));
            Assert.False(Find("UI/UIAdminMenu/sectionNewCollection/goNoAccess").activeSelf);
            Host.Run("click UI/UIUserInfo/uiBtnLogin");
            LogIn("bob", "builder");
            Assert.True(EngineHost.RunUntil(() => Text("UI/UIUserInfo/txtUserName") == "bob(Artist_3D)", 200));
            Assert.True(Find("UI/UIAdminMenu/sectionNewCollection/goNoAccess").activeSelf);

            Host.Run("click UI/UIUserInfo/uiBtnLogout");
            EngineHost.RunFrames(5);
            Assert.Equal("Guest(Guest)", Text("UI/UIUserInfo/txtUserName"));
        }

        [Fact]
        public void LogIn_WithTheSheetHostDown_ShowsTheDownloadError()
        {
            StartViewer();
            content.Stop();
            LogIn("alice", "wonder");
            Assert.True(EngineHost.RunUntil(() => Find("UI/UIUserLogin/goError").activeSelf, 300));
            Assert.NotEqual("", Text("UI/UINowLoading/txtErrorLog"));
            Assert.Equal("GUEST(Guest)", Text("UI/UIUserInfo/txtUserName"));
        }

        [Fact]
        public void ChooseCollection_ListsItsTraitsAndCalendar()
        {
            StartViewer();
            Host.Run("pick UI/UIAssetMenu/collectionList " + (int)SolriBex.DataManagement.Enum.NFTGroup.AZ);
            Assert.True(EngineHost.RunUntil(() => Find("UI/UIAssetMenu/AssetList-skin") != null, 200));
            EngineHost.RunFrames(2);
            Assert.Equal(new[] { "gender", "skin", "hair", "clothing" },
                Find("UI/UIAssetMenu").GetComponentsInChildren<SolriBex.Viewer.UIAssetList>().Where(l => l.name.StartsWith("AssetList-")).Select(l => l.Key));
            Assert.True(EngineHost.RunUntil(() => Find("UI/UICalendarMenu").GetComponentsInChildren<SolriBex.Viewer.UICalendarNftItem>().Length == 3, 200));
            EngineHost.RunFrames(2);
            Assert.Equal(new[] { "None", "pink_hairband", "black_spiky", "long_female", "short_male" },
                Find("UI/UIAssetMenu/AssetList-hair").GetComponentInChildren<VelreLin.Tool.UI.UISettingDropdown>().GetValues());
        }
    
        void ChooseAz()
        {
            Host.Run("pick UI/UIAssetMenu/collectionList " + (int)SolriBex.DataManagement.Enum.NFTGroup.AZ);
            Assert.True(EngineHost.RunUntil(() => Find("UI/UIAssetMenu/AssetList-skin") != null, 200));
            EngineHost.RunFrames(2);
        }

        static string[] Parts() => Find("Viewer/SpawnPoint").GetComponentsInChildren<SolriBex.ComponentAsset>().Select(a => a.name).OrderBy(n => n).ToArray();

        [Fact]
        public void LoadByTokenId_FromTheMetadataHost_BuildsTheCharacterAndShowsItsJson()
        {
            StartViewer();
            ChooseAz();
            Host.Run("type UI/UIAssetMenu/inputNftId 0");
            Host.Run("click UI/UIAssetMenu/BtnApplyNft");
            Assert.True(EngineHost.RunUntil(() => Parts().Length == 3, 300));
            Assert.Equal(new[] { "az/clothing/kimono", "az/hair/pink_hairband", "az/skin/human" }, Parts());
            Assert.Contains("Pink Hairband", Text("UI/UIServerData/txtNftData"));
            Assert.Equal("x4", Text("UI/UIAnimationMenu/UIAnimationPlayerMenu/txtClipCountFromCharacter"));

            Host.Run("click UI/UIAssetMenu/BtnNextNft");
            Assert.True(EngineHost.RunUntil(() => Parts().SequenceEqual(new[] { "az/clothing/hoodie", "az/hair/black_spiky", "az/skin/blue" }), 300));

            // The backend's metadata of the same token names a trait that the catalogue doesn't hold: the rest is built.
            PickLabel("UI/UIAssetMenu/dropdownJsonSource", "Tordelio_Stagging");
            Assert.True(EngineHost.RunUntil(() => Parts().SequenceEqual(new[] { "az/hair/black_spiky", "az/skin/blue" }), 300));
            Assert.Equal("[clothing] samurai_armor not exist", Text("Viewer/assetInformationError"));

            PickLabel("UI/UIAssetMenu/dropdownJsonSource", "BlockchainOnline");
            Host.Run("type UI/UIAssetMenu/inputNftId 7");
            Host.Run("click UI/UIAssetMenu/BtnApplyNft");
            Assert.True(EngineHost.RunUntil(() => Find("UI/UINowLoading/txtErrorLog").GetComponent<TMPro.TMP_Text>().text.Contains("404"), 300));

            // A BD token from the backend's metadata.
            Host.Run("pick UI/UIAssetMenu/collectionList " + (int)SolriBex.DataManagement.Enum.NFTGroup.BD);
            Assert.True(EngineHost.RunUntil(() => Find("UI/UIAssetMenu/AssetList-eyes") != null, 200));
            PickLabel("UI/UIAssetMenu/dropdownJsonSource", "Tordelio_Stagging");
            Host.Run("type UI/UIAssetMenu/inputNftId 1");
            Host.Run("click UI/UIAssetMenu/BtnApplyNft");
            Assert.True(EngineHost.RunUntil(() => Parts().Where(p => p.StartsWith("bd/")).SequenceEqual(new[] { "bd/eyes/sleepy", "bd/hat/crown", "bd/skin/brown" }), 300));
        }

        [Fact]
        public void NextToken_FromTheOneBeforeTheLast_IsTheLastToken()
        {
            // The collection's total is its last token id: a full download fetches 0 to it.
            int last = SolriBex.Viewer.Manager.BlockchainManager.TotalNft(SolriBex.DataManagement.Enum.NFTGroup.AZ);
            StartViewer();
            ChooseAz();
            Host.Run("type UI/UIAssetMenu/inputNftId " + (last - 1));
            Host.Run("click UI/UIAssetMenu/BtnApplyNft");
            Host.Run("click UI/UIAssetMenu/BtnNextNft");
            Assert.Equal(last.ToString(), Find("UI/UIAssetMenu/inputNftId").GetComponent<TMPro.TMP_InputField>().text);
        }

        [Fact]
        public void ComposeByTraits_RebuildsTheCharacter_AndGenderFiltersTheOtherLists()
        {
            StartViewer();
            ChooseAz();
            Host.Run("pick UI/UIAssetMenu/AssetList-skin 2");
            Assert.True(EngineHost.RunUntil(() => Parts().SequenceEqual(new[] { "az/skin/blue" }), 300));

            int Rows(string list)
            {
                try { Host.Run("pick UI/UIAssetMenu/" + list + " 99"); }
                catch (LineException e) { return int.Parse(e.Message.Split('(')[1].Split(' ')[0]); }
                return -1;
            }
            int before = Rows("AssetList-hair");
            Host.Run("pick UI/UIAssetMenu/AssetList-gender 2");
            EngineHost.RunFrames(5);
            Assert.True(Rows("AssetList-hair") < before);
            Host.Run("pick UI/UIAssetMenu/AssetList-hair 1");
            Assert.True(EngineHost.RunUntil(() => Parts().Contains("az/hair/long_female"), 300));
        }
    
        void LoadToken(int id)
        {
            ChooseAz();
            Host.Run("type UI/UIAssetMenu/inputNftId " + id);
            Host.Run("click UI/UIAssetMenu/BtnApplyNft");
            Assert.True(EngineHost.RunUntil(() => Parts().Length == 3, 300));
            EngineHost.RunFrames(5);
        }

        static GameObject Body() => Find("Viewer/SpawnPoint").GetComponentsInChildren<SolriBex.ComponentAsset>().First(a => a.IsBody).gameObject;

        static float Weight(string shape)
        {
            var mesh = Body().GetComponentsInChildren<SkinnedMeshRenderer>().First(r => r.name == "body");
            return mesh.GetBlendShapeWeight(mesh.sharedMesh.GetBlendShapeIndex(shape));
        }

        /// <summary>Picks the option of the list dropdown that shows the label.</summary>
        static void PickLabel(string path, string label)
        {
            for (int i = 0; ; i++)
            {
                Host.Run("pick " + path + " " + i);
                var list = Find(path).GetComponentInChildren<VelreLin.Tool.UI.UISettingDropdown>(true) ?? Find(path).GetComponent<VelreLin.Tool.UI.UISettingDropdown>();
                if (list.GetValue() == label) return;
            }
        }

        [Fact]
        public void SwitchPrefabSourceAndVersion_ReloadsTheCatalogueFromTheContentServer_AndRebuilds()
        {
            var requests = new System.Collections.Concurrent.ConcurrentQueue<string>();
            content.Log = requests.Enqueue;
            StartViewer();
            LoadToken(0);
            PickLabel("UI/UIAssetMenu/assetServerVersion", SolriBex.Build.AppVersionConfig.APP_VERSIONS[0]);
            PickLabel("UI/UIAssetMenu/dropdownPrefabSource", "Tordelio_Release");
            Assert.True(EngineHost.RunUntil(() => requests.Any(r => r.Contains("/catalog/production/" + SolriBex.Build.AppVersionConfig.APP_VERSIONS[0] + "/")), 300));
            Assert.True(EngineHost.RunUntil(() => Parts().Length == 3, 300));
        }

        [Fact]
        public void SwitchPrefabSource_WithTheContentServerDown_ShowsTheErrorOnTheLoadingPanel()
        {
            StartViewer();
            LoadToken(0);
            content.Stop();
            Host.Run("pick UI/UIAssetMenu/dropdownPrefabSource 1");
            Assert.True(EngineHost.RunUntil(() => Find("UI/UINowLoading/goErrorRoot").activeSelf, 300));
            Assert.Contains("Cannot connect", Text("UI/UINowLoading/txtErrorLog"));
        }

        [Fact]
        public void AssetRecords_OpenTheirUrls_AndTheSettingsPanelShowsTheAsset()
        {
            StartViewer();
            LoadToken(0);
            Host.Run("click UI/UIAssetMenu/AssetList-hair/btnNotion");
            Assert.Equal("https://notion.example/az/pink_hairband", Application.OpenedUrls.Last());
            Host.Run("click UI/UIAssetMenu/AssetList-hair/BtnRefreshAssetSettings");
            Assert.Equal("az/hair/pink_hairband", Find("UI/UIAssetSettingMenu/txtAddressableGrp/inputValue").GetComponent<TMPro.TMP_InputField>().text);
            Assert.Equal("Hair", Find("UI/UIAssetSettingMenu/txtTraitType/inputValue").GetComponent<TMPro.TMP_InputField>().text);
        }

        /// <summary>Has the content server serve a copy of its files, which the test may change, and returns its folder.</summary>
        string CopyContent()
        {
            string root = System.IO.Path.Combine(Root, "content");
            foreach (var file in System.IO.Directory.GetFiles(content.Root, "*", System.IO.SearchOption.AllDirectories))
            {
                string target = System.IO.Path.Combine(root, System.IO.Path.GetRelativePath(content.Root, file));
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                System.IO.File.Copy(file, target);
            }
            content.Root = root;
            return root;
        }

        [Fact]
        public void RefreshCalendar_WithNoPreOrderInTheSheet_ShowsTheEmptyCalendar()
        {
            string sheet = System.IO.Path.Combine(CopyContent(), "sheets", "AZ_SHEET", "1.csv");
            System.IO.File.WriteAllLines(sheet, System.IO.File.ReadLines(sheet).Take(2).ToArray());
            StartViewer();
            ChooseAz();
            Assert.True(EngineHost.RunUntil(() => Find("UI/UICalendarMenu").GetComponentsInChildren<SolriBex.Viewer.UICalendarNftItem>().Length == 0, 200));
            Host.Run("click UI/UICalendarMenu/btnRefreshData");
            Assert.False(Find("UI/UICalendarMenu/goCalendar").activeSelf);
            Assert.True(EngineHost.RunUntil(() => Find("UI/UICalendarMenu/goCalendar").activeSelf, 200));
            Assert.False(Find("UI/UICalendarMenu/goDownload").activeSelf);
        }

        /// <summary>Serves a copy of the content whose AZ asset sheet has the rows added, starts the viewer and, as the
        /// admin, downloads that sheet as the AZ asset data and lists AZ from it.</summary>
        void StartViewerWithAzAssetRows(params string[] rows)
        {
            System.IO.File.AppendAllLines(System.IO.Path.Combine(CopyContent(), "sheets", "AZ_SHEET", "0.csv"), rows);
            StartViewer();
            LogIn("alice", "wonder");
            Assert.True(EngineHost.RunUntil(() => Text("UI/UIUserInfo/txtUserName") == "alice(Admin)", 200));
            ChooseAz();
            Host.Run("click UI/UIAdminMenu/btnDownloadAssetsData");
            var data = System.IO.Path.Combine(Application.dataPath, "_SolriBex/Resources/data/asset_data_AZ.json");
            Assert.True(EngineHost.RunUntil(() => System.IO.File.Exists(data), 200));
            ChooseAz();
        }

        [Fact]
        public void AssetRecord_WithCapitalsInItsName_IsShownWhenPicked()
        {
            StartViewerWithAzAssetRows("TRUE,11,Hair,Braid,female,az/hair/Braid,az_hair_braid,Braid,FALSE,done,done,https://notion.example/az/braid,https://opensea.example/az/braid");
            Host.Run("pick UI/UIAssetMenu/AssetList-hair 5");
            Host.Run("click UI/UIAssetMenu/AssetList-hair/btnNotion");
            Assert.Equal("https://notion.example/az/braid", Application.OpenedUrls.LastOrDefault());
        }

        [Fact]
        public void AssetRecord_SharingAnotherOnesName_IsTheOnePicked()
        {
            StartViewerWithAzAssetRows("TRUE,11,Hair,Pink Band,female,az/band/pink_hairband,az_band_pink_hairband,Pink Band,FALSE,done,done,https://notion.example/az/pink_band,https://opensea.example/az/pink_band");
            Host.Run("pick UI/UIAssetMenu/AssetList-hair 5");
            Host.Run("click UI/UIAssetMenu/AssetList-hair/btnNotion");
            Assert.Equal("https://notion.example/az/pink_band", Application.OpenedUrls.LastOrDefault());
        }

        [Fact]
        public void ShaderSettingsOfAMaterial_ChangeTheCharactersMaterial()
        {
            StartViewer();
            LoadToken(0);
            Host.Run("click UI/UIAssetMenu/AssetList-skin/BtnRefreshAssetSettings");
            var item = Find("UI/UIAssetSettingMenu/UIAssetShaderOverride").GetComponentsInChildren<SolriBex.Viewer.UIShaderOverrideItem>().First(i => i.name.Contains("az/skin/human"));
            Host.Run("toggle " + SceneKit.PathOf(item.transform) + "/UIShaderSettingMenu/uiRimIntensity/toggleOverride on");
            Host.Run("slide " + SceneKit.PathOf(item.transform) + "/UIShaderSettingMenu/uiRimIntensity/slider 0.75");
            var material = Body().GetComponentsInChildren<SkinnedMeshRenderer>().First(r => r.name == "body").sharedMaterial;
            Assert.Equal(0.75f, material.GetFloat("_RimIntensity"), 3);
        }

        [Fact]
        public void CollectionPresetAndShowcaseCamera_AreSavedUnderTheKeysTheirReaderReads()
        {
            StartViewer();
            LoadToken(0);
            Host.Run("slide UI/UICollectionMenu/uiCameraFOV/slider 20");
            Host.Run("click UI/UICollectionMenu/BtnSavePreset");
            Host.Run("slide UI/UIDojoCameraMenu/_fovInput/slider 50");
            Assert.Equal(50f, Find("CameraShowcase/Showcase Camera").GetComponent<Cinemachine.CinemachineFreeLook>().m_Lens.FieldOfView);
            Host.Run("click UI/UIDojoCameraMenu/_saveButton");
            var file = System.IO.Path.Combine(Application.dataPath, "_SolriBex", "Resources", "data", "collection", "collection_data_AZ.json");
            var saved = Newtonsoft.Json.JsonConvert.DeserializeObject<SolriBex.DataManagement.Data.CollectionData>(System.IO.File.ReadAllText(file));
            Assert.Equal(20f, saved.CameraFOV);
            Assert.Equal(50f, saved.DojoCameraData.LandscapeData.Fov);
        }

        [Fact]
        public void ViewerCamera_FollowsItsButtonsSlidersAndKeys()
        {
            StartViewer();
            LoadToken(0);
            var manager = Find("Viewer/CameraManager").GetComponent<SolriBex.Viewer.Manager.CameraManager>();
            Host.Run("click UI/UICameraMenu/uiBtnHead");
            Assert.Equal(SolriBex.DataManagement.Enum.CameraViewType.Head, manager.GetViewType());
            Host.Run("slide UI/UICameraMenu/uiTransformZoom/slider 5");
            Assert.Equal(5f, manager.GetZoom(), 3);
            float before = manager.GetEulerAngleY();
            Host.Run("key LeftArrow");
            Assert.NotEqual(before, manager.GetEulerAngleY());
        }

        [Fact]
        public void Animations_PlayPauseStepAndStopTheCharactersClips()
        {
            StartViewer();
            LoadToken(0);
            var animancer = Body().GetComponent<Animancer.AnimancerComponent>();
            Host.Run("click UI/UIAnimationMenu/UIAnimationPlayerMenu/BtnPlayClip");
            EngineHost.RunFrames(3);
            Assert.True(animancer.IsPlaying());
            Host.Run("click UI/UIAnimationMenu/UIAnimationPlayerMenu/BtnPauseClip");
            Assert.False(animancer.IsPlaying());
            Host.Run("click UI/UIAnimationMenu/UIAnimationPlayerMenu/BtnNextClip");
            EngineHost.RunFrames(3);
            Assert.Equal("idle_breath", Find("UI/UIAnimationMenu/UIAnimationPlayerMenu/uiDropDownCharacterClips").GetComponent<VelreLin.Tool.UI.UISettingDropdown>().GetValue());

            Host.Run("click UI/UIAnimationMenu/UIAnimationPlayerMenu/BtnPlayClip");
            EngineHost.RunFrames(3);
            Host.Run("click UI/UIAnimationMenu/UIAnimationPlayerMenu/BtnStopClip");
            var state = animancer.States.Current;
            Assert.Equal((false, 0f), (state.IsPlaying, state.Time));
        }

        [Fact]
        public void EmotionPose_SequenceAndLipsyncPreview_DriveTheCharactersFaceAndVoice()
        {
            StartViewer();
            LoadToken(0);
            PickLabel("UI/UIAnimationMenu/UIEmotionMenu/uiPhoneme", "A");
            PickLabel("UI/UIAnimationMenu/UIEmotionMenu/uiEmotion", "Joy");
            EngineHost.RunFrames(20);
            Assert.Equal(100f, Weight("smile"), 1);
            Assert.True(Weight("mouth_a") > 0);

            Host.Run("click UI/UIAnimationMenu/UIEmotionSequencerMenu/_addTemplateBtn");
            var template = Find("UI/UIAnimationMenu/UIEmotionSequencerMenu").GetComponentInChildren<SolriBex.Viewer.UIEmotionSequencerTemplate>();
            PickLabel(SceneKit.PathOf(template.transform.GetComponentInChildren<VelreLin.Tool.UI.UISettingDropdown>(true).transform), "Sadness");
            Host.Run("click UI/UIAnimationMenu/UIEmotionSequencerMenu/_playBtn");
            Assert.True(EngineHost.RunUntil(() => Body().GetComponent<CharacterBlendshape>().CurrentEmotion == NewEmotion.Sadness, 100));

            PickLabel("UI/UIAnimationMenu/UILipsyncPreviewMenu/selectClipDropDown", "test_voice_long");
            Host.Run("click UI/UIAnimationMenu/UILipsyncPreviewMenu/goBtnPlay");
            Host.Run("slide UI/UIAnimationMenu/UILipsyncPreviewMenu/pitchSlider/slider 1.5");
            var voice = Body().GetComponent<CharacterEntity>().audioSource;
            Assert.True(voice.isPlaying);
            Assert.Equal("test_voice_long", voice.clip.name);
            Assert.Equal(1.5f, voice.pitch, 3);
        }

        [Fact]
        public void GraphicsAndAmbience_ChangeThePipelineAndTheLight()
        {
            StartViewer();
            Host.Run("toggle UI/UISettingMenu/UISettingGraphicMenu/uiHDR/toggle off");
            Assert.False(((UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset)UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline).supportsHDR);
            Host.Run("slide UI/UIAmbienceMenu/uiLightIntensity/slider 0.5");
            Assert.Equal(0.5f, Find("Viewer/Directional Light").GetComponent<Light>().intensity, 3);
            Host.Run("toggle UI/UISettingMenu/UISettingGraphicMenu/uiPostProcessing/toggle off");
            Assert.False(Find("Viewer/CameraManager/Virtual Camera").GetComponent<UnityEngine.Rendering.Volume>().enabled);
            Host.Run("click UI/UIAmbienceMenu/uiCameraBackgroundColor/UISettingColorItem-red");
            Assert.Equal(Color.red, Find("Viewer/CameraManager/Background Camera").GetComponent<Camera>().backgroundColor);
            Host.Run("click UI/UIAmbienceMenu/uiLightColor/UISettingColorItem-blue");
            Assert.Equal(Color.blue, Find("Viewer/Directional Light").GetComponent<Light>().color);
        }
    
        [Fact]
        public void BlendShapeOverride_SetsTheWeightOnTheBody()
        {
            StartViewer();
            LoadToken(0);
            Host.Run("click UI/UIAssetMenu/AssetList-skin/BtnRefreshAssetSettings");
            PickLabel("UI/UIAssetSettingMenu/UIAssetBlendShapeOverride/uiBlendShapeSelect", "smile");
            Host.Run("click UI/UIAssetSettingMenu/UIAssetBlendShapeOverride/uiAddNew");
            var item = Find("UI/UIAssetSettingMenu/UIAssetBlendShapeOverride").GetComponentsInChildren<SolriBex.Viewer.UIAssetBlendShapeOverrideItem>().Last();
            Host.Run("slide " + SceneKit.PathOf(item.transform) + "/uiWeight/slider 40");
            EngineHost.RunFrames(3);
            Assert.Equal(40f, Weight("smile"), 1);
        }
    
        [Fact]
        public void CharacterPreset_OfTheToken_IsShown()
        {
            StartViewer();
            LoadToken(0);
            Assert.True(Find("UI/UICharacterPreset/goExists").activeSelf);
            Assert.Equal("az_0_preset", Text("UI/UICharacterPreset/txtExistingPresetName"));
        }
    }
}
