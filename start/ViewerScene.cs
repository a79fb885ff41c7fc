using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Loyalty;
using SolriBex.DataManagement.Enum;
using SolriBex.EnvironmentManagement;
using SolriBex.Viewer;
using SolriBex.Viewer.Manager;
using SolriBex.Viewer.DataManagement.Enum;
using UnityEngine;
using UnityEngine.Rendering;
using VelreLin.Shader.Shadow;
using VelreLin.Tool.UI;

namespace Start
{
    /// <summary>The viewer's scene: the manager's object with its children, the main camera, the environment, the UI.</summary>
    public static class ViewerScene
    {
        /// <summary>The panels that ViewerManagerUI looks up under the UI root; the animation menu holds its own four.</summary>
        static readonly System.Type[] panels =
        {
            typeof(UIAdminMenu), typeof(UIAmbienceMenu), typeof(UIAssetMenu), typeof(UIAssetSettingMenu), typeof(UICalendarMenu),
            typeof(UICameraMenu), typeof(UICharacterBuilderProgress), typeof(UICharacterBuilderProgressWidget), typeof(UICharacterPreset),
            typeof(UIColorPicker), typeof(UIDojoCameraMenu), typeof(UICollectionMenu), typeof(UIIntro), typeof(UIServerData), typeof(UIPrompt),
            typeof(UIUserLogin), typeof(UIUserInfo), typeof(UITopBar), typeof(UINowLoading), typeof(UIRecorderStudioMenu),
            typeof(UIRecorderStudioPreview), typeof(UISettingMenu), typeof(UISandboxMenu), typeof(UIDebug), typeof(UIDebugTab),
        };

        static readonly System.Type[] animationPanels =
        {
            typeof(UIAnimationPlayerMenu), typeof(UIEmotionMenu), typeof(UIEmotionSequencerMenu), typeof(UILipsyncPreviewMenu),
        };

        [Scene("viewer")]
        public static void Build(Settings settings)
        {
            Content.RegisterAll(settings, true);
            ProjectAssets.Copy();
            var root = SceneKit.Node("Viewer");
            root.SetActive(false);
            var viewer = root.AddComponent<ViewerManager>();
            var builder = root.AddComponent<AssetBuilder>();
            SceneKit.Wire(builder, "staggingEnv", Content.Environment(settings, "Staging"));
            SceneKit.Wire(builder, "productionEnv", Content.Environment(settings, "Production"));
            SceneKit.Wire(builder, "configs", Content.Configurations().ToList());

            var background = SceneKit.Node<BackgroundManager>("BackgroundManager", root.transform);
            SceneKit.Wire(background, "trParent", SceneKit.Node("Backgrounds", background.transform).transform);

            var cameraManager = SceneKit.Node<CameraManager>("CameraManager", root.transform);
            var positionY = SceneKit.Node("PositionY", cameraManager.transform).transform;
            var rotationY = SceneKit.Node("RotationY", positionY).transform;
            var zoom = SceneKit.Node("Zoom", rotationY).transform;
            var camera = SceneKit.Node<Camera>("Main Camera", zoom);
            camera.tag = "MainCamera";
            camera.gameObject.AddComponent<CinemachineBrain>();
            SceneKit.Wire(cameraManager, "trCamera", camera.transform);
            SceneKit.Wire(cameraManager, "trPositionY", positionY);
            SceneKit.Wire(cameraManager, "trRotationY", rotationY);
            SceneKit.Wire(cameraManager, "trZoom", zoom);
            SceneKit.Wire(cameraManager, "cameraBackground", SceneKit.Node<Camera>("Background Camera", cameraManager.transform));

            // The post-processing volume of the virtual camera, below the camera manager.
            SceneKit.Node<CinemachineVirtualCamera>("Virtual Camera", cameraManager.transform).gameObject.AddComponent<Volume>();
            // The showcase camera that the Dojo camera panel drives (the project's TargetedCamera and its free-look rig),
            // and the event system whose pointer it asks about.
            var showcase = SceneKit.Node("CameraShowcase");
            showcase.SetActive(false);
            SceneKit.Fill(Content.ShowcaseCamera(showcase.transform));
            SceneKit.Node<UnityEngine.EventSystems.EventSystem>("EventSystem");
            SceneKit.Node<Light>("Directional Light", root.transform);
            // The project's graphics settings: the render pipeline asset.
            GraphicsSettings.defaultRenderPipeline = ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset>();
            SceneKit.Wire(viewer, "spawnPoint", SceneKit.Node("SpawnPoint", root.transform).transform);
            var shadowPrefab = SceneKit.Node("ShadowManager");
            shadowPrefab.SetActive(false);
            shadowPrefab.AddComponent<ShadowManager>();
            SceneKit.Wire(viewer, "goShadowManagerPrefab", EngineHost.Prefab(shadowPrefab));

            var ui = SceneKit.Node("UI", null, true);
            ui.SetActive(false);
            var canvas = ui.AddComponent<Canvas>();
            foreach (var panel in panels) SceneKit.Node(panel.Name, ui.transform).AddComponent(panel);
            var tabs = ui.GetComponentInChildren<UIDebugTab>(true).transform;
            foreach (var section in System.Enum.GetNames(typeof(UISectionType))) SceneKit.Node<UIDebugTabItem>(section, tabs);
            var animation = SceneKit.Node<UIAnimationMenu>(nameof(UIAnimationMenu), ui.transform);
            foreach (var panel in animationPanels) SceneKit.Node(panel.Name, animation.transform).AddComponent(panel);
            // The record studio's render gate preview is the UI's own preview panel.
            SceneKit.Wire(ui.GetComponentInChildren<UIRecorderStudioMenu>(true), "uiRenderGatePreview", ui.GetComponentInChildren<UIRecorderStudioPreview>(true));
            SceneKit.Fill(ui);
            // What the scene sets in the inspector: the phonemes of the emotion menus, the lip-sync test clips.
            foreach (var menu in ui.GetComponentsInChildren<UIEmotionMenu>(true)) SceneKit.Wire(menu, "letters", new[] { "A", "I", "U", "E", "O", "N" });
            SceneKit.Wire(ui.GetComponentInChildren<UILipsyncPreviewMenu>(true), "clipsForTest",
                new List<AudioClip> { AudioClip.Create("test_voice_short", 44100, 1, 44100, false), AudioClip.Create("test_voice_long", 3 * 44100, 1, 44100, false) });
            SceneKit.Wire(viewer, "goUIManagerRoot", ui);
            SceneKit.Wire(viewer, "uiCanvas", canvas);
            SceneKit.Fill(viewer);

            Content.Environments(settings);
            ui.SetActive(true);
            // Of the two virtual cameras of equal priority, the viewer's is enabled last, so it is live until the showcase is focused.
            showcase.SetActive(true);
            root.SetActive(true);
        }
    }
}
