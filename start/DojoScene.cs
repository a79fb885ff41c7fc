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
using SolriBex.AILivestream;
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
            var configs = RegisterConfigurations(Content.Configurations().Concat(Content.Configurations(Path.Combine(Content.DataFolder, "dojo", "collection_configurations.json"))));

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

            SceneKit.Fill(SceneKit.Node<AvatarTrackerManager>("AvatarTrackerManager"));
            SceneKit.Node<WebSocketReceiver>("WebSocketReceiver");
            var lipsync = SceneKit.Node<LipsyncProfileManager>("LipsyncProfileManager");
            var profile = ScriptableObject.CreateInstance<uLipSync.Profile>();
            profile.name = "Default";
            SceneKit.Wire(lipsync, "_defaultLipsyncProfile", profile);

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
            LiveChat(ui.transform, settings);
            SceneKit.Fill(debug);
            SceneKit.Fill(dojo);
            root.SetActive(true);
        }

        /// <summary>The live chat panel: the readers with the streams its inspector names, and a button for each Start/Stop call.</summary>
        static void LiveChat(Transform parent, Settings settings)
        {
            var panel = SceneKit.Node<LiveChatDebug>("LiveChat", parent, true);
            var streams = new (string reader, Type type, string field, string id)[]
            {
                ("youtubeChatReader", typeof(YouTubeLiveChatReader), "youtubeVideoId", "dojo-live"),
                ("tiktokChatReader", typeof(TikTokLiveChatReader), "tiktokHostId", "dojo-live"),
                ("instagramChatReader", typeof(InstagramLiveChatReader), "instagramStreamId", "dojo-ig-live"),
                ("twitchChatReader", typeof(TwitchLiveChatReader), "twitchChannelId", "dojo-live"),
            };
            foreach (var (reader, type, field, id) in streams)
            {
                var component = SceneKit.Node(type.Name, panel.transform, true).AddComponent(type);
                if (component is YouTubeLiveChatReader) SceneKit.Wire(component, "apiKey", settings.Value("YOUTUBE_API_KEY") ?? "");
                SceneKit.Wire(panel, reader, component);
                SceneKit.Wire(panel, field, id);
            }
            foreach (var method in typeof(LiveChatDebug).GetMethods().Where(m => m.DeclaringType == typeof(LiveChatDebug) && m.GetParameters().Length == 0))
                SceneKit.Persist(SceneKit.Node<Button>(method.Name, panel.transform, true).onClick, panel, method.Name);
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

        /// <summary>Each configuration as an addressable asset under a GUID of its slug (the catalogues list it); the references to them.</summary>
        public static List<AssetReference> RegisterConfigurations(IEnumerable<CollectionConfiguration> configs)
        {
            var references = new List<AssetReference>();
            foreach (var config in configs)
            {
                string guid = new Guid(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes("config/" + config.slug))).ToString("N");
                AddressableContent.Register("config/" + config.slug, config, guid);
                references.Add(new AssetReference(guid));
            }
            return references;
        }

        /// <summary>
        /// The characters' content: a base model under "group/default/value" for each body row of the asset data (the dojo's own too), and each
        /// row's part under its address (and the key it is loaded under), as blank prefabs with the components that the render manager looks up.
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
                    foreach (var key in new[] { address, Content.LoadKey(file, address) }.Distinct())
                        AddressableContent.Register(key, Part(key, traitType));
                    if ((bool?)row["is_body"] == true)
                    {
                        var parts = address.Split('/');
                        string model = parts[0] + "/default/" + parts[2];
                        AddressableContent.Register(model, Character(model, traitType));
                    }
                }
            }
        }

        /// <summary>
        /// A part: its physics root (a cloth under "physic_to_Head", which goes to the body's head bone), its effects root
        /// (a particle system that emits from the body) and its variants (the default one for no super override).
        /// </summary>
        static GameObject Part(string address, TraitType traitType)
        {
            var prefab = Blank(address, typeof(ComponentAsset));
            var asset = prefab.GetComponent<ComponentAsset>();
            asset.TraitType = traitType;
            var physic = SceneKit.Node<ComponentAssetPhysic>("Physic", prefab.transform);
            SceneKit.Wire(physic, "subRoots", new[] { SceneKit.Node<MagicaCloth2.MagicaCloth>("physic_to_Head", physic.transform).gameObject });
            var vfx = SceneKit.Node<ComponentAssetVfx>("Vfx", prefab.transform);
            SceneKit.Wire(vfx, "setSkinnedMeshRenderer", new[] { SceneKit.Node<ParticleSystem>("Particles", vfx.transform) });
            var variants = SceneKit.Node<ComponentAssetSuperOverride>("Variants", prefab.transform);
            var standard = SceneKit.Node("Default", variants.transform);
            standard.SetActive(false);
            SceneKit.Wire(variants, "settings", new[] { new SolriBex.DataManagement.Data.SelfOverrideData { SuperOverride = SuperOverride.None, goTarget = standard } });
            SceneKit.Wire(asset, "goPhysicRoot", physic.gameObject);
            SceneKit.Wire(asset, "goVfxRoot", vfx.gameObject);
            SceneKit.Wire(asset, "constraintBonesToBodySkeleton", new Transform[0]);
            return EngineHost.Prefab(prefab);
        }

        /// <summary>
        /// The tracking rig on a character, as its setup leaves it: the tracker with its avatar and its data (the head's
        /// path), the "Head IK" that follows the head's position and the head that takes the Head IK's rotation, the
        /// fingers' solver with its animator.
        /// </summary>
        static void Rig(GameObject character, Transform head)
        {
            character.AddComponent<Animator>();
            character.AddComponent<SolriBex.Studio.AvatarHandSolver>();
            var avatar = character.AddComponent<Tracking4All.Avatar>();
            character.AddComponent<Tracking4All.AvatarSkeleton>();
            var data = ScriptableObject.CreateInstance<CharacterTrackerData>();
            data.boneDatas.Add(new BoneData { boneName = "head_m_def", bonePath = "Armature/Hips/Spine/Head" });
            var tracker = character.AddComponent<CharacterTracker>();
            SceneKit.Wire(tracker, "_avatar", avatar);
            SceneKit.Wire(tracker, "_trackerData", data);
            var headIK = SceneKit.Node<SolriBex.Studio.TransferTargetTransform>("Head IK", character.transform);
            SceneKit.Wire(headIK, "_target", head);
            headIK.SetTransferRot(false);
            var transfer = head.gameObject.AddComponent<SolriBex.Studio.TransferTargetTransform>();
            SceneKit.Wire(transfer, "_target", headIK.transform);
            transfer.SetTransferPos(false);
        }

        /// <summary>The character's animation map: for each act, a Neutral, a Joy and a Sadness rule that plays a blank one-second clip named after them ("Joy Talking").</summary>
        static NewMapGroup Acts()
        {
            var mapper = ScriptableObject.CreateInstance<NewMapGroup>();
            mapper.emotionActList = new List<NewEmotionRuleSO>();
            foreach (var emotion in new[] { NewEmotion.Neutral, NewEmotion.Joy, NewEmotion.Sadness })
            foreach (NewAct act in Enum.GetValues(typeof(NewAct)))
            {
                var clip = new AnimationClip { name = emotion + " " + act };
                clip.SetCurve("", typeof(Transform), "localPosition.y", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0)));
                var rule = ScriptableObject.CreateInstance<NewEmotionRuleSO>();
                rule.emotion = emotion;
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
            SceneKit.Wire(asset, "bodyAsset", asset);
            SceneKit.Node("HeadLevel", prefab.transform);
            var head = SceneKit.Node("Head", SceneKit.Node("Spine", SceneKit.Node("Hips", SceneKit.Node("Armature", prefab.transform).transform).transform).transform);
            head.AddComponent<MagicaCloth2.ColliderComponent>();
            SceneKit.Wire(asset, "goPhysicRoot", SceneKit.Node<ComponentAssetPhysic>("Physic", prefab.transform).gameObject);
            var body = SceneKit.Node<SkinnedMeshRenderer>("body", prefab.transform);
            body.sharedMesh = new Mesh { name = "body" };
            body.sharedMaterial = new Material(Shader.Find("Standard")) { name = "body" };
            body.bones = head.GetComponentsInParent<Transform>(true).Reverse().Skip(2).ToArray();
            Rig(prefab, head.transform);
            var bodyData = typeof(MagicaDresser).GetNestedType("SkinnedMeshData", System.Reflection.BindingFlags.NonPublic);
            var bodyList = (System.Collections.IList)SceneKit.Read(prefab.GetComponent<MagicaDresser>(), "skinnedMeshDatas");
            bodyList.Add(Activator.CreateInstance(bodyData, ScriptableObject.CreateInstance<BodyPartType>(), body));
            var entity = prefab.GetComponent<CharacterEntity>();
            entity.GetSelf();
            entity.targetedCamera = Content.ShowcaseCamera(prefab.transform);
            entity.BodyControl.animationMapper = Acts();
            entity.audioSource.outputAudioMixerGroup = new UnityEngine.Audio.AudioMixerGroup { audioMixer = new UnityEngine.Audio.AudioMixer() };
            SceneKit.Fill(prefab);
            return EngineHost.Prefab(prefab);
        }
    }
}
