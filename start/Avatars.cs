using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Cinemachine;
using Newtonsoft.Json.Linq;
using SolriBex;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Start
{
    /// <summary>
    /// The content that a character is built from, as blank prefabs that carry the components that the build looks up:
    /// each asset row's address as a part (ComponentAsset), and each body row's base model under
    /// "{slug}/default/{value}" (CharacterEntity, ComponentAsset, MagicaDresser and a showcase camera).
    /// </summary>
    public static class Avatars
    {
        public static void RegisterAll()
        {
            foreach (var file in Directory.GetFiles(Content.DataFolder, "asset_data_*.json"))
            {
                foreach (var row in JObject.Parse(File.ReadAllText(file))["data"] as JArray ?? new JArray())
                {
                    string address = (string)row["addressable_grp"];
                    if (string.IsNullOrEmpty(address)) continue;
                    var part = Content.Prefab(address, typeof(ComponentAsset));
                    Deserialized(part.GetComponent<ComponentAsset>());
                    AddressableContent.Register(address, part);
                    var parts = address.Split('/');
                    if ((bool?)row["is_body"] == true && parts.Length == 3)
                        AddressableContent.Register(parts[0] + "/default/" + parts[2], BaseModel(parts[0] + "_" + parts[2]));
                }
            }
        }

        /// <summary>A base model: the character's root, its dresser and its showcase camera (a child, as the prefab holds it).</summary>
        public static GameObject BaseModel(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            Deserialized(go.AddComponent<ComponentAsset>());
            var dresser = go.AddComponent<MagicaDresser>();
            dresser.targetAvatar = SceneKit.Node("Armature", go.transform);
            SceneKit.Node("Hips", dresser.targetAvatar.transform);
            var entity = go.AddComponent<CharacterEntity>();
            entity.dresser = dresser;
            entity.audioSource = go.AddComponent<AudioSource>();
            var cam = SceneKit.Node("Showcase Camera", go.transform);
            var freeLook = cam.AddComponent<CinemachineFreeLook>();
            var offset = cam.AddComponent<CinemachineCameraOffset>();
            var targeted = cam.AddComponent<TargetedCamera>();
            SceneKit.Wire(targeted, "_freeLookCamera", freeLook);
            SceneKit.Wire(targeted, "_cameraOffset", offset);
            var data = ScriptableObject.CreateInstance<TargetedCameraData>();
            SceneKit.Wire(data, "_camFocusData", new System.Collections.Generic.List<CamFocusData>());
            SceneKit.Wire(targeted, "_initialCameraData", data);
            SceneKit.Wire(targeted, "_initialPotraitCameraData", data);
            entity.targetedCamera = targeted;
            return EngineHost.Prefab(go);
        }

        /// <summary>What the engine's serializer gives a component's unset fields: empty arrays, lists and strings.</summary>
        static void Deserialized(Component c)
        {
            for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.GetValue(c) != null || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))) continue;
                    if (f.FieldType.IsArray) f.SetValue(c, System.Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, System.Activator.CreateInstance(f.FieldType));
                    else if (f.FieldType == typeof(string)) f.SetValue(c, "");
                }
        }
    }
}
