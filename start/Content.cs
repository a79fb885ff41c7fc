using System.Collections.Generic;
using System.IO;
using System.Linq;
using Loyalty;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolriBex.DataManagement.Enum;
using SolriBex.EnvironmentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using TraitType = SolriBex.DataManagement.Enum.TraitType;

namespace Start
{
    /// <summary>
    /// The assets that the scenes refer to, built from the data files that ship with the main code: the environment
    /// configurations (values from the settings file), the collection configurations, and the addressable content
    /// named by the asset rows, as blank placeholder prefabs.
    /// </summary>
    public static class Content
    {
        /// <summary>The Resources data folder that ships with the code (Resources/data under the output).</summary>
        public static string DataFolder => Path.Combine(Resources.SearchFolders[0], "data");

        public static EnvironmentConfig Environment(Settings settings, string name)
        {
            var config = ScriptableObject.CreateInstance<EnvironmentConfig>();
            config.name = name;
            config.environmentName = name;
            config.keyBasedData = settings.Environment(name);
            return config;
        }

        /// <summary>The scene's EnvironmentManager, with every environment of the settings file, the first one the default.</summary>
        public static EnvironmentManager Environments(Settings settings)
        {
            var manager = SceneKit.Node<EnvironmentManager>("EnvironmentManager");
            var environments = settings.Environments.Keys.Select(name => Environment(settings, name)).ToList();
            SceneKit.Wire(manager, "environments", environments);
            SceneKit.Wire(manager, "defaultEnvironment", environments.FirstOrDefault());
            return manager;
        }

        /// <summary>The collection configurations (collection_configurations.json beside the data, or the file given).</summary>
        public static IEnumerable<CollectionConfiguration> Configurations(string file = null)
        {
            file ??= Path.Combine(DataFolder, "collection", "collection_configurations.json");
            foreach (var item in JArray.Parse(File.ReadAllText(file)))
            {
                var config = ScriptableObject.CreateInstance<CollectionConfiguration>();
                JsonConvert.PopulateObject(item.ToString(), config);
                config.name = config.group.ToString();
                yield return config;
            }
        }

        /// <summary>
        /// A trait's blank prefab, with what the loaders look up on it: its ComponentAsset (trait type, body or not), a
        /// skinned mesh with its material; a body also carries the dresser that equips the other parts, and the
        /// animation component with its animator.
        /// </summary>
        public static GameObject AssetPrefab(string address, string traitType, bool isBody)
        {
            var go = new GameObject(address);
            go.SetActive(false);
            var asset = go.AddComponent<SolriBex.ComponentAsset>();
            System.Enum.TryParse(traitType, out TraitType trait);
            SceneKit.Wire(asset, "traitType", trait);
            SceneKit.Wire(asset, "isbody", isBody);
            SceneKit.Wire(asset, "goGraphicRoot", SceneKit.Node("Graphic", go.transform).gameObject);
            SceneKit.Wire(asset, "goVfxRoot", SceneKit.Node("Vfx", go.transform).gameObject);
            SceneKit.Wire(asset, "goPhysicRoot", SceneKit.Node("Physic", go.transform).gameObject);
            SceneKit.Serialized(asset);
            var mesh = SceneKit.Node<SkinnedMeshRenderer>(isBody ? "body" : "Mesh", go.transform.Find("Graphic"));
            mesh.sharedMesh = new Mesh { name = address };
            // The collection's own toon shader, as the art's materials use it.
            System.Enum.TryParse(address.Split('/')[0], true, out NFTGroup group);
            mesh.sharedMaterial = new Material(Shader.Find(SolriBex.DataManagement.Data.SolriBexShaderData.ShaderName(group))) { name = address };
            // A material of that shader holds the shader's properties (the names that the shader data writes).
            foreach (var property in typeof(SolriBex.DataManagement.Data.SolriBexShaderData).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Where(f => f.IsLiteral && f.Name.StartsWith("PROP_")))
                mesh.sharedMaterial.SetFloat((string)property.GetRawConstantValue(), 0f);
            SceneKit.Wire(asset, "selfSkinnedMeshes", new[] { mesh });
            SceneKit.Wire(asset, "bodySkinnedMeshes", new SkinnedMeshRenderer[0]);
            if (isBody)
            {
                SceneKit.Fill(go.AddComponent<MagicaDresser>());
                // The bones that the camera looks up by name.
                var head = SceneKit.Node("head", go.transform).transform;
                head.localPosition = new Vector3(0, 1.6f, 0);
                SceneKit.Node("head_m_end_def", head).transform.localPosition = new Vector3(0, 0.2f, 0);
                go.AddComponent<Animator>();
                go.AddComponent<Animancer.AnimancerComponent>();
                go.AddComponent<NewBodyController>().animationMapper = AnimationMap();
                Face(go, mesh);
                // The presets of the collection's characters (character_presets/<collection>_*.json beside the code).
                var presets = Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "Data", "character_presets"), address.Split('/')[0] + "_*.json")
                    .Select(f => new TextAsset(File.ReadAllText(f)) { name = Path.GetFileNameWithoutExtension(f) }).ToList();
                SceneKit.Wire(go.AddComponent<CharacterPreset>(), "presets", presets);
            }
            return EngineHost.Prefab(go);
        }

        /// <summary>
        /// The body's face (character_face.json beside the code): the blend shapes of its mesh, the lip-sync keys per
        /// phoneme and the body keys per emotion; and the character's components that drive them.
        /// </summary>
        static void Face(GameObject body, SkinnedMeshRenderer mesh)
        {
            var face = JObject.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Data", "character_face.json")));
            foreach (string shape in face["blendShapes"]) mesh.sharedMesh.AddBlendShapeFrame(shape, 100f, new Vector3[0], new Vector3[0], new Vector3[0]);
            List<NewEmotion> Emotions(JToken item) => item["emotions"].Select(e => (NewEmotion)System.Enum.Parse(typeof(NewEmotion), (string)e)).ToList();
            var blendshape = body.AddComponent<CharacterBlendshape>();
            blendshape.lipsyncData = face["lipsync"].Select(item => new LipsyncEmoji
            {
                emotions = Emotions(item),
                blendshapeKeys = new List<RendererBlendshapeKeyValuePair>
                {
                    new RendererBlendshapeKeyValuePair
                    {
                        Renderer = mesh,
                        BlendshapeKeys = item["keys"].Select(k => new LipsyncBlendshapeKeys { phoneme = (string)k["phoneme"], key = (string)k["key"], maxWeight = (float)k["maxWeight"], renderer = mesh }).ToList(),
                    },
                },
            }).ToList();
            blendshape.bodyBlendshapeData = face["body"].Select(item => new EmotionBasedBody
            {
                emotions = Emotions(item),
                blendshapeKeys = new List<BodyBlendshapeKeyValuePair>
                {
                    new BodyBlendshapeKeyValuePair
                    {
                        Renderer = mesh,
                        BlendshapeKeys = item["keys"].Select(k => new BlendshapeKeys { key = (string)k["key"], maxWeight = (float)k["maxWeight"], renderer = mesh }).ToList(),
                    },
                },
            }).ToList();
            blendshape.renderers = new List<SkinnedMeshRenderer> { mesh };
            SceneKit.Serialized(blendshape);
            var entity = body.AddComponent<CharacterEntity>();
            entity.animancer = body.GetComponent<Animancer.AnimancerComponent>();
            entity.audioSource = body.AddComponent<AudioSource>();
            entity.BodyControl = body.GetComponent<NewBodyController>();
            entity.uLipSync = blendshape.uli = body.AddComponent<uLipSync.uLipSync>();
            entity.dresser = body.GetComponent<MagicaDresser>();
            entity.characterBlendshape = blendshape;
        }

        /// <summary>The character's showcase camera, as its prefab holds it: a targeted camera with its free-look rig and offset.</summary>
        public static TargetedCamera ShowcaseCamera(Transform character)
        {
            var camera = SceneKit.Node<TargetedCamera>("Showcase Camera", character);
            SceneKit.Wire(camera, "_freeLookCamera", camera.gameObject.AddComponent<Cinemachine.CinemachineFreeLook>());
            SceneKit.Wire(camera, "_cameraOffset", camera.gameObject.AddComponent<Cinemachine.CinemachineCameraOffset>());
            return camera;
        }

        static NewMapGroup animationMap;

        /// <summary>
        /// The characters' emotion rules and their clips (character_animations.json beside the code): each clip a blank
        /// one of the given length.
        /// </summary>
        public static NewMapGroup AnimationMap()
        {
            if (animationMap) return animationMap;
            var file = Path.Combine(System.AppContext.BaseDirectory, "Data", "character_animations.json");
            animationMap = ScriptableObject.CreateInstance<NewMapGroup>();
            animationMap.emotionActList = new List<NewEmotionRuleSO>();
            foreach (var item in JObject.Parse(File.ReadAllText(file))["rules"])
            {
                var rule = ScriptableObject.CreateInstance<NewEmotionRuleSO>();
                rule.emotion = (NewEmotion)System.Enum.Parse(typeof(NewEmotion), (string)item["emotion"]);
                rule.act = (NewAct)System.Enum.Parse(typeof(NewAct), (string)item["act"]);
                rule.name = rule.emotion + "-" + rule.act;
                rule.lowerEmotion = new List<WeightedEmotion>();
                rule.mixable = new List<WeightedClipTransition>();
                rule.unmixable = item["clips"].Select(c =>
                {
                    var clip = new AnimationClip { name = (string)c["name"] };
                    clip.SetCurve("", typeof(Transform), "localPosition.x", new AnimationCurve(new Keyframe(0, 0), new Keyframe((float)c["length"], 0)));
                    return new WeightedClipTransition { clip = new Animancer.ClipTransition { Clip = clip } };
                }).ToList();
                animationMap.emotionActList.Add(rule);
            }
            return animationMap;
        }

        /// <summary>Each address that an asset row names (and the key it is loaded under), and each collection's base models, as a blank prefab; builtIn: built into the scene's player.</summary>
        public static void RegisterAll(Settings settings, bool builtIn = false)
        {
            foreach (var file in Directory.GetFiles(DataFolder, "asset_data_*.json"))
            {
                var rows = JObject.Parse(File.ReadAllText(file))["data"] as JArray;
                foreach (var row in rows ?? new JArray())
                {
                    string address = (string)row["addressable_grp"];
                    if (string.IsNullOrEmpty(address)) continue;
                    foreach (var key in new[] { address, LoadKey(file, address) }.Distinct())
                        AddressableContent.Register(key, AssetPrefab(key, (string)row["trait_type"], (bool?)row["is_body"] == true), builtIn: builtIn);
                }
            }
        }

        /// <summary>The key that the renderers load a row under: a "trait/value" address (the gender rows') gets its file's collection first, "az/gender/male".</summary>
        public static string LoadKey(string file, string address) =>
            address.Split('/').Length == 2 ? Path.GetFileNameWithoutExtension(file).Substring("asset_data_".Length).ToLowerInvariant() + "/" + address : address;
    }
}
