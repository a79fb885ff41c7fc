using System.IO;
using Servers;
using SolriBex.Manager;
using Start;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>The asset tester's scene, against the content server (catalogue and token metadata).</summary>
    public class TesterTests : EngineTest
    {
        readonly ContentServer content = new ContentServer();

        public TesterTests() => content.Start(0);

        public override void Dispose()
        {
            content.Stop();
            base.Dispose();
        }

        void StartTester()
        {
            var settings = Settings.Load();
            settings.Servers["content"] = "127.0.0.1:" + content.Port;
            TesterScene.Build(settings);
            Assert.True(EngineHost.RunUntil(() => SceneKit.Find("UI/UnitTesterMainUI/MainMenu").activeInHierarchy && RenderManager.ConfigsCount == 2, 500));
            Host.Run("pick UI/UnitTesterMainUI/MainMenu/_nftGroupDD 1");
        }

        /// <summary>Clicks the check's button and gives its report once written.</summary>
        static string Check(string button, string folder)
        {
            Host.Run("click UI/UnitTesterMainUI/MainMenu/" + button);
            string report = Path.Combine(Application.persistentDataPath, folder, "AZ.txt");
            Assert.True(EngineHost.RunUntil(() => File.Exists(report), 3000));
            return File.ReadAllText(report);
        }

        [Fact]
        public void CheckByTrait_ReportsTheTraitTheCatalogueLacks_AndCopiesThePath()
        {
            StartTester();
            var text = Check("_checkByTraitBtn", "ResultTraitsData");
            // long_female has an asset row (its content is there) but the catalogue doesn't list it.
            Assert.Contains("az/hair/short_male", text);
            Assert.Matches("\"failedList\": \\[\\s*\"az/hair/long_female\"\\s*\\]", text);
            Host.Run("click UI/UnitTesterMainUI/TraitMenu/_copyPathTraitsToClipboardBtn");
            Assert.Equal(Path.Combine(Application.persistentDataPath, "ResultTraitsData", "AZ.txt"), GUIUtility.systemCopyBuffer);
        }

        [Fact]
        public void CheckByTrait_StartedAgainMidRun_ReportsEachTraitOnce()
        {
            StartTester();
            Host.Run("click UI/UnitTesterMainUI/MainMenu/_checkByTraitBtn");
            Assert.True(EngineHost.RunUntil(() => SceneKit.Find("UI/UnitTesterMainUI/TraitMenu/_traitInfoT").GetComponent<TMPro.TMP_Text>().text.StartsWith("Checking az/"), 3000));
            Host.Run("click UI/UnitTesterMainUI/TraitMenu/_backCheckTraitBtn");
            var text = Check("_checkByTraitBtn", "ResultTraitsData");
            Assert.Equal(8, System.Text.RegularExpressions.Regex.Matches(text, "\"az/").Count);
        }

        [Fact]
        public void CheckByNft_BuildsEachTokenFromItsMetadata()
        {
            StartTester();
            var text = Check("_checkByPerNFTBtn", "ResultNFTsData");
            Assert.Contains("\"1\":{\"successList\":[\"az/default/blue\",\"az/hair/black_spiky\"]", text);
            Assert.Contains("\"2\":{\"successList\":[\"az/default/human\",\"az/clothing/hoodie\"]", text);
            Assert.Equal("SpawnPoint", Object.FindObjectOfType<CharacterEntity>().transform.parent.name);
        }
    }
}
