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

            Host.Run("click UI/UIUserInfo/uiBtnLogout");
            EngineHost.RunFrames(5);
            Assert.Equal("Guest(Guest)", Text("UI/UIUserInfo/txtUserName"));
        }

        [Fact]
        public void ChooseCollection_ListsItsTraitsAndCalendar()
        {
            StartViewer();
            Host.Run("pick UI/UIAssetMenu/collectionList " + (int)SolriBex.DataManagement.Enum.NFTGroup.AZ);
            Assert.True(EngineHost.RunUntil(() => Find("UI/UIAssetMenu/AssetList-skin") != null, 200));
            Assert.Equal(new[] { "gender", "skin", "hair", "clothing" },
                Find("UI/UIAssetMenu").GetComponentsInChildren<SolriBex.Viewer.UIAssetList>().Where(l => l.name.StartsWith("AssetList-")).Select(l => l.Key));
            Assert.True(EngineHost.RunUntil(() => Find("UI/UICalendarMenu").GetComponentsInChildren<SolriBex.Viewer.UICalendarNftItem>().Length == 3, 200));
        }
    
        void ChooseAz()
        {
            Host.Run("pick UI/UIAssetMenu/collectionList " + (int)SolriBex.DataManagement.Enum.NFTGroup.AZ);
            Assert.True(EngineHost.RunUntil(() => Find("UI/UIAssetMenu/AssetList-skin") != null, 200));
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
            Assert.True(EngineHost.RunUntil(() => Parts().Contains("az/skin/blue"), 300));

            Host.Run("type UI/UIAssetMenu/inputNftId 7");
            Host.Run("click UI/UIAssetMenu/BtnApplyNft");
            Assert.True(EngineHost.RunUntil(() => Find("UI/UINowLoading/txtErrorLog").GetComponent<TMPro.TMP_Text>().text.Contains("404"), 300));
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
        }
    }
}
