using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InternalTool;
using Newtonsoft.Json.Linq;
using SolriBex.Viewer;
using SolriBex.Viewer.Manager;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The internal render tool's scene: the viewer's roots, and the tool's (InternalDemoManager with its act list, the
    /// mode switch of InternalRenderToolManager, the camera setup and the local avatar loader), joined to the viewer's
    /// asset builder, spawn point and asset menu as their serialized references say.
    /// </summary>
    public static class RenderToolScene
    {
        static readonly Color[] backgrounds = { Color.green, Color.blue, Color.white, Color.black };

        [Scene("render-tool")]
        public static void Build(Settings settings)
        {
            ViewerScene.Build(settings);
            Characters();
            var viewer = SceneKit.Find("Viewer");
            var builder = viewer.GetComponent<AssetBuilder>();
            var spawnPoint = (Transform)SceneKit.Read(viewer.GetComponent<ViewerManager>(), "spawnPoint");

            var root = SceneKit.Node("RenderTool", null, true);
            root.SetActive(false);
            root.AddComponent<Canvas>();
            var demo = root.AddComponent<InternalDemoManager>();
            var data = Path.Combine(AppContext.BaseDirectory, "Data", "internal_tool");
            SceneKit.Wire(demo, "_voiceDataCsv", new TextAsset(File.ReadAllText(Path.Combine(data, "voices.csv"))) { name = "voices" });
            SceneKit.Wire(demo, "_characterAnimDatas", AnimationDatas());
            SceneKit.Wire(demo, "_spawnPoint", spawnPoint);
            SceneKit.Wire(demo, "_actDataUiParent", SceneKit.Node("Acts", root.transform, true).transform);
            SceneKit.Wire(demo, "_actDataUiPrefab", ActRow());
            SceneKit.Wire(demo, "_bgColorPresets", backgrounds);
            SceneKit.Wire(demo, "_colorPresetBtns", backgrounds.Select((c, i) =>
            {
                var button = SceneKit.Node<Button>("BgPreset-" + i, root.transform, true);
                button.targetGraphic = button.gameObject.AddComponent<Image>();
                return button;
            }).ToArray());
            SceneKit.Wire(demo, "_defaultBackgroundColor", Color.grey);
            SceneKit.Wire(demo, "_countdownDuration", 3f);
            SceneKit.Wire(demo, "_endDelayDuration", 2f);

            var mode = SceneKit.Node<InternalRenderToolManager>("ModeSwitch", root.transform, true);
            SceneKit.Wire(mode, "_internalDemoManager", demo);
            SceneKit.Wire(mode, "_assetBuilder", builder);
            SceneKit.Wire(mode, "_uiAssetMenu", SceneKit.Find("UI/UIAssetMenu").GetComponent<UIAssetMenu>());

            var cameraSetup = SceneKit.Node<CameraSetupInternalTool>("CameraSetup", root.transform, true);
            SceneKit.Wire(cameraSetup, "assetBuilder", builder);
            var avatars = SceneKit.Node<LocalLoadAvatarInternalTool>("LocalAvatar", root.transform, true);
            SceneKit.Wire(avatars, "assetBuilder", builder);
            SceneKit.Wire(avatars, "loadParentPos", spawnPoint);
            SceneKit.Wire(avatars, "cameraUI", cameraSetup.gameObject);
            SceneKit.Wire(avatars, "facePrefabs", BodyRows().Select(r => Character(Content.AssetPrefab(r.Address, r.Trait, true))).ToList());
            SceneKit.Fill(root);
            // The chat and delay toggles are one choice of the act's input: the scene holds them in one toggle group.
            var inputTypes = root.AddComponent<ToggleGroup>();
            foreach (var toggle in new[] { "_chatToggle", "_delayToggle" }) ((Toggle)SceneKit.Read(demo, toggle)).group = inputTypes;

            root.SetActive(true);
        }

        static IEnumerable<(string Address, string Trait)> BodyRows() =>
            Directory.GetFiles(Content.DataFolder, "asset_data_*.json")
                .SelectMany(file => JObject.Parse(File.ReadAllText(file))["data"] as JArray ?? new JArray())
                .Where(row => (bool?)row["is_body"] == true)
                .Select(row => ((string)row["addressable_grp"], (string)row["trait_type"]))
                .OrderBy(row => row.Item1);

        /// <summary>The base models as the tool's character prefabs hold them: the character's own components on the root, a showcase camera.</summary>
        static void Characters()
        {
            foreach (var (address, trait) in BodyRows())
                AddressableContent.Register(address, Character(Content.AssetPrefab(address, trait, true)), builtIn: true);
        }

        static GameObject Character(GameObject prefab)
        {
            prefab.SetActive(false);
            foreach (var type in new[] { typeof(AudioSource), typeof(uLipSync.uLipSync), typeof(CharacterBlink), typeof(CharacterBlendshape), typeof(CharacterDirection), typeof(CharacterEntity) })
                if (!prefab.GetComponent(type)) prefab.AddComponent(type);
            var entity = prefab.GetComponent<CharacterEntity>();
            entity.GetSelf();
            entity.targetedCamera = Content.ShowcaseCamera(prefab.transform);
            SceneKit.Fill(prefab);
            return EngineHost.Prefab(prefab);
        }

        /// <summary>Each collection's animations for the act rows: the clips of the characters' emotion rules.</summary>
        static List<CharacterAnimationData> AnimationDatas()
        {
            var clips = Content.AnimationMap().emotionActList.SelectMany(rule => rule.unmixable.Select(t => t.clip.Clip)).ToList();
            return Content.Configurations().Select(config =>
            {
                var animations = ScriptableObject.CreateInstance<CharacterAnimationData>();
                animations.name = config.group.ToString();
                SceneKit.Wire(animations, "_characterName", config.group.ToString());
                SceneKit.Wire(animations, "_characterAnimations", clips);
                return animations;
            }).ToList();
        }

        /// <summary>An act row's prefab: its controller with the widgets of its fields.</summary>
        static GameObject ActRow()
        {
            var row = SceneKit.Node("ActRow", null, true);
            row.SetActive(false);
            SceneKit.Fill(row.AddComponent<ActDataUiController>());
            return EngineHost.Prefab(row);
        }
    }
}
