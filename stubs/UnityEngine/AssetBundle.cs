// Stand-in for the Unity engine's AssetBundle: a bundle is JSON text whose scenes list their objects, loadable by name while the bundle is loaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The bundle's form: {"scenes": [{"path": "Assets/.../Name.unity", "objects": [{"name": "...", "position": [x, y, z],
    /// "components": ["Light", ...], "children": [...]}]}]}. Component names are the engine's own types. Bytes that are
    /// not that JSON give a bundle with no scenes.
    /// </summary>
    public partial class AssetBundle : Object
    {
        /// <summary>The scenes of the loaded bundles, by name, and the roots that loading each one built.</summary>
        static readonly Dictionary<string, JArray> scenes = new Dictionary<string, JArray>();
        static readonly Dictionary<string, List<GameObject>> built = new Dictionary<string, List<GameObject>>();

        readonly string[] scenePaths = new string[0];

        public AssetBundle() { }

        internal AssetBundle(byte[] bytes)
        {
            JObject json;
            try { json = JObject.Parse(Encoding.UTF8.GetString(bytes)); }
            catch (Newtonsoft.Json.JsonException) { return; }
            var list = new List<string>();
            foreach (var scene in json["scenes"] as JArray ?? new JArray())
            {
                string path = (string)scene["path"];
                if (string.IsNullOrEmpty(path)) continue;
                list.Add(path);
                scenes[Path.GetFileNameWithoutExtension(path)] = scene["objects"] as JArray ?? new JArray();
            }
            scenePaths = list.ToArray();
        }

        public string[] GetAllScenePaths() => scenePaths;

        /// <summary>Builds the objects of a bundled scene that is being loaded; nothing for other scenes.</summary>
        internal static void BuildScene(string name)
        {
            if (!scenes.TryGetValue(name, out var objects)) return;
            built[name] = objects.Select(o => Build((JObject)o, null)).ToList();
        }

        /// <summary>The roots that a bundled scene's loading built and that are still its own (null for other scenes).</summary>
        internal static GameObject[] SceneRoots(string name) =>
            name != null && built.TryGetValue(name, out var roots) ? roots.Where(r => r != null && r.transform.parent == null).ToArray() : null;

        /// <summary>Unloading a bundled scene destroys the roots still in it.</summary>
        internal static void UnloadScene(string name)
        {
            foreach (var root in SceneRoots(name) ?? new GameObject[0]) Destroy(root);
            built.Remove(name);
        }

        static GameObject Build(JObject o, Transform parent)
        {
            var go = new GameObject((string)o["name"] ?? "GameObject");
            if (parent != null) go.transform.SetParent(parent, false);
            if (o["position"] is JArray p && p.Count == 3) go.transform.localPosition = new Vector3((float)p[0], (float)p[1], (float)p[2]);
            foreach (var c in o["components"] as JArray ?? new JArray())
            {
                var type = typeof(GameObject).Assembly.GetType("UnityEngine." + (string)c);
                if (type != null && typeof(Component).IsAssignableFrom(type)) go.AddComponent(type);
            }
            foreach (var child in o["children"] as JArray ?? new JArray()) Build((JObject)child, go.transform);
            return go;
        }
    }
}
