using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cinemachine;
using SolriBex.DataManagement.Enum;
using SolriBex.Manager;
using SolriBex.Tester;
using SolriBex.UnitTest.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The asset tester's scene: UnitTesterManager with its spawn point, light and trait lists (data/tester/traits_*.json),
    /// the collection configurations as addressable assets, the render manager, the main camera and the tester's UI
    /// (a main menu with the collection dropdown, and the "by trait" and "by NFT" panels).
    /// </summary>
    public static class TesterScene
    {
        [Scene("tester")]
        public static void Build(Settings settings)
        {
            Content.RegisterAll(settings);
            DojoScene.RegisterCharacters();
            var configs = DojoScene.RegisterConfigurations(Content.Configurations());
            var environments = Content.Environments(settings);

            var camera = SceneKit.Node<Camera>("Main Camera");
            camera.tag = "MainCamera";
            camera.gameObject.AddComponent<CinemachineBrain>();
            var light = SceneKit.Node<Light>("Directional Light");
            SceneKit.Node<RenderManager>("RenderManager");

            SceneKit.Node<UnityEngine.EventSystems.EventSystem>("EventSystem");
            var ui = SceneKit.Node("UI", null, true);
            ui.AddComponent<Canvas>();
            var controller = SceneKit.Node<UnitTesterMainUIController>(nameof(UnitTesterMainUIController), ui.transform);
            var view = SceneKit.Node<UnitTesterMainUI>(nameof(UnitTesterMainUI), ui.transform);
            SceneKit.Wire(controller, "_view", view);
            Panel(view, "_mainMenuContainer", "MainMenu", "_nftGroupDD", "_checkByTraitBtn", "_checkByPerNFTBtn");
            Panel(view, "_traitMenuContainer", "TraitMenu", "_traitTitleT", "_traitInfoT", "_stopCheckTraitBtn", "_backCheckTraitBtn", "_copyPathTraitsToClipboardBtn");
            Panel(view, "_nftMenuContainer", "NFTMenu", "_nftTitleT", "_nftInfoT", "_stopCheckNFTBtn", "_backCheckNFTBtn", "_copyPathNFTsToClipboardBtn");
            view.gameObject.SetActive(false);

            var root = SceneKit.Node("UnitTester");
            root.SetActive(false);
            var tester = root.AddComponent<UnitTesterManager>();
            SceneKit.Wire(tester, "_spawnPoint", SceneKit.Node("SpawnPoint", root.transform).transform);
            SceneKit.Wire(tester, "_mainLight", light);
            SceneKit.Wire(tester, "_configsAsset", configs);
            SceneKit.Wire(tester, "_enviConfig", SceneKit.Read(environments, "defaultEnvironment"));
            SceneKit.Wire(tester, "_maxIndexNFT", 2);
            var lists = Directory.GetFiles(Path.Combine(Content.DataFolder, "tester"), "traits_*.json").OrderBy(f => f)
                .Select(f => new TextAssetData { type = Path.GetFileNameWithoutExtension(f).Substring("traits_".Length), data = new TextAsset(File.ReadAllText(f)) { name = Path.GetFileName(f) } });
            SceneKit.Wire(tester, "_dataAssetList", lists.ToList());
            SceneKit.Fill(tester);
            root.SetActive(true);
        }

        /// <summary>A panel of the view: its container object and its widgets under it, named as the view's fields.</summary>
        static void Panel(UnitTesterMainUI view, string field, string name, params string[] widgets)
        {
            var container = SceneKit.Node(name, view.transform, true);
            SceneKit.Wire(view, field, container);
            foreach (var widget in widgets)
            {
                var type = ((System.Reflection.FieldInfo)typeof(UnitTesterMainUI).GetField(widget, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)).FieldType;
                if (type == typeof(TMP_Text)) type = typeof(TextMeshProUGUI);
                var node = SceneKit.Node(widget, container.transform, true);
                SceneKit.Wire(view, widget, node.AddComponent(type));
            }
        }
    }
}
