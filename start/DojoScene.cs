using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Animancer;
using Cinemachine;
using Loyalty;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolriBex;
using SolriBex.DataManagement.Enum;
using SolriBex.Dojo;
using SolriBex.Dojo.UI;
using SolriBex.Manager;
using SolriBex.Viewer.Manager;
using SolriBex.Websocket.Core;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The dojo's scene: the manager with its serialized references, the event processor, the render manager, the
    /// websocket receiver, the lip-sync profiles, the environments, the viewer's background manager, the main camera,
    /// the subtitles and the debug panel; the collection configurations and the characters' content as addressable assets.
    /// </summary>
    public static class DojoScene
    {
        [Scene("dojo")]
        public static void Build(Settings settings)
        {
            Content.RegisterAll(settings);
            RegisterCharacters();
            var configs = RegisterConfigurations();

            var root = SceneKit.Node("Dojo");
            root.SetActive(false);
            var camera = SceneKit.Node<Camera>("Main Camera");
            camera.tag = "MainCamera";
            camera.gameObject.AddComponent<CinemachineBrain>();

            var background = SceneKit.Node<BackgroundManager>("BackgroundManager");
            SceneKit.Wire(background, "trParent", SceneKit.Node("Backgrounds", background.transform).transform);
            Content.Environments(settings);

            var render = SceneKit.Node("RenderManager");
            render.SetActive(false);
            var backgroundCanvas = SceneKit.Node<Canvas>("BackgroundCanvas", render.transform, true);
            var image = SceneKit.Node<Image>("ImageBackground", backgroundCanvas.transform, true);
            SceneKit.Wire(render.AddComponent<RenderManager>(), "_imageBackground", image);
            render.SetActive(true);

            SceneKit.Node<WebSocketReceiver>("WebSocketReceiver");
            SceneKit.Node<LipsyncProfileManager>("LipsyncProfileManager");

            SceneKit.Node<UnityEngine.EventSystems.EventSystem>("EventSystem");
            var ui = SceneKit.Node("UI", null, true);
            ui.AddComponent<Canvas>();
            var landscape = Subtitle("LandscapeSubtitle", ui.transform);
            var portrait = Subtitle("PortraitSubtitle", ui.transform);

            var dojo = root.AddComponent<DojoManager>();
            SceneKit.Node<DojoEventProcessor>("DojoEventProcessor", root.transform);
            var voice = SceneKit.Node<VoiceCreator>("VoiceCreator", root.transform);
            voice.globalSource = SceneKit.Node<AudioSource>("GlobalSource", voice.transform);
            var floor = SceneKit.Node("Floor", root.transform);
            SceneKit.Wire(dojo, "floorParent", floor);
            SceneKit.Wire(dojo, "darkModeFloor", SceneKit.Node("DarkModeFloor", floor.transform));
            SceneKit.Wire(dojo, "lightModeFloor", SceneKit.Node("LightModeFloor", floor.transform));
            SceneKit.Wire(dojo, "landscapeSubtitle", landscape);
            SceneKit.Wire(dojo, "portraitSubtitle", portrait);
            SceneKit.Wire(dojo, "voiceCreator", voice);
            SceneKit.Wire(dojo, "spawnPoint", SceneKit.Node("SpawnPoint", root.transform).transform);
            SceneKit.Wire(dojo, "mainLight", SceneKit.Node<Light>("Directional Light", root.transform));
            SceneKit.Wire(dojo, "configsAsset", configs);
            SceneKit.Wire(dojo, "copyData", Copy());
            var debug = SceneKit.Node("DebugWindow", ui.transform, true);
            debug.SetActive(false);
            SceneKit.Wire(dojo, "debugWindow", debug);
            var queuer = SceneKit.Node<EventQueuer>(nameof(EventQueuer), debug.transform, true);
            queuer.websocketManager = dojo;
            SceneKit.Fill(debug);
            SceneKit.Fill(dojo);
            root.SetActive(true);
        }

        static UISubtitle Subtitle(string name, Transform parent)
        {
            var subtitle = SceneKit.Node<UISubtitle>(name, parent, true);
            var panel = SceneKit.Node("Panel", subtitle.transform, true);
            SceneKit.Wire(subtitle, "subtitleText", SceneKit.Node<TextMeshProUGUI>("subtitleText", panel.transform, true));
            return subtitle;
        }

        /// <summary>The scene's own copy texts (the remote copy.json overrides them key by key): dojo/copy.json of the data.</summary>
        static Dictionary<string, string> Copy() =>
            JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(Content.DataFolder, "dojo", "copy.json")));

        /// <summary>Each collection configuration (the dojo's own too: the default character's) as an addressable asset; the references that the dojo lists.</summary>
        static List<AssetReference> RegisterConfigurations()
        {
            var references = new List<AssetReference>();
            foreach (var config in Content.Configurations().Concat(Content.Configurations(Path.Combine(Content.DataFolder, "dojo", "collection_configurations.json"))))
            {
                string guid = new Guid(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes("config/" + config.slug))).ToString("N");
                AddressableContent.Register("config/" + config.slug, config, guid);
                references.Add(new AssetReference(guid));
            }
            return references;
        }

        /// <summary>
        /// The characters' content: a base model under "group/default/value" for each body row of the asset data (the dojo's own too), and each
        /// row's part under its address, as blank prefabs with the components that the render manager looks up.
        /// </summary>
        public static void RegisterCharacters()
        {
            foreach (var file in Directory.GetFiles(Content.DataFolder, "asset_data_*.json").Concat(Directory.GetFiles(Path.Combine(Content.DataFolder, "dojo"), "asset_data_*.json")))
            {
                foreach (var row in (JObject.Parse(File.ReadAllText(file))["data"] as JArray) ?? new JArray())
                {
                    string address = (string)row["addressable_grp"];
                    if (string.IsNullOrEmpty(address)) continue;
                    var traitType = Enum.TryParse((string)row["trait_type"], true, out TraitType t) ? t : TraitType._Undefined;
                    AddressableContent.Register(address, Part(address, traitType));
                    if ((bool?)row["is_body"] == true)
                    {
                        var parts = address.Split('/');
                        string model = parts[0] + "/default/" + parts[2];
                        AddressableContent.Register(model, Character(model, traitType));
                    }
                }
            }
        }

        static GameObject Part(string address, TraitType traitType)
        {
            var prefab = Blank(address, typeof(ComponentAsset));
            prefab.GetComponent<ComponentAsset>().TraitType = traitType;
            SceneKit.Fill(prefab);
            return EngineHost.Prefab(prefab);
        }

        /// <summary>The character's animation map: for each act, a neutral rule that plays a blank one-second clip named after it.</summary>
        static NewMapGroup Acts()
        {
            var mapper = ScriptableObject.CreateInstance<NewMapGroup>();
            mapper.emotionActList = new List<NewEmotionRuleSO>();
            foreach (NewAct act in Enum.GetValues(typeof(NewAct)))
            {
                var clip = new AnimationClip { name = "Neutral " + act };
                clip.SetCurve("", typeof(Transform), "localPosition.y", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0)));
                var rule = ScriptableObject.CreateInstance<NewEmotionRuleSO>();
                rule.act = act;
                rule.mixable = new List<WeightedClipTransition> { new WeightedClipTransition { clip = new ClipTransition { Clip = clip } } };
                mapper.emotionActList.Add(rule);
            }
            return mapper;
        }

        static GameObject Blank(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>A base model: the character's components on its root (as its GetSelf button sets them), a showcase camera.</summary>
        static GameObject Character(string address, TraitType traitType)
        {
            var prefab = Blank(address, typeof(AnimancerComponent), typeof(AudioSource), typeof(NewBodyController), typeof(uLipSync.uLipSync),
                typeof(MagicaDresser), typeof(CharacterBlink), typeof(CharacterBlendshape), typeof(CharacterDirection), typeof(ComponentAsset), typeof(CharacterEntity));
            var asset = prefab.GetComponent<ComponentAsset>();
            asset.TraitType = traitType;
            asset.IsBody = true;
            SceneKit.Node("HeadLevel", prefab.transform);
            var showcase = SceneKit.Node("Showcase Camera", prefab.transform);
            var camera = showcase.AddComponent<TargetedCamera>();
            SceneKit.Wire(camera, "_freeLookCamera", showcase.AddComponent<CinemachineFreeLook>());
            SceneKit.Wire(camera, "_cameraOffset", showcase.AddComponent<CinemachineCameraOffset>());
            var entity = prefab.GetComponent<CharacterEntity>();
            entity.GetSelf();
            entity.targetedCamera = camera;
            entity.BodyControl.animationMapper = Acts();
            entity.audioSource.outputAudioMixerGroup = new UnityEngine.Audio.AudioMixerGroup { audioMixer = new UnityEngine.Audio.AudioMixer() };
            SceneKit.Fill(prefab);
            return EngineHost.Prefab(prefab);
        }
    }
}
