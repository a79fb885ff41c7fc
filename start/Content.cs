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

        /// <summary>A blank prefab: an asset object out of the scene, with the given components.</summary>
        public static GameObject Prefab(string name, params System.Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (var type in components) go.AddComponent(type);
            return EngineHost.Prefab(go);
        }

        /// <summary>Each address that an asset row names, and each collection's base models, as a blank prefab.</summary>
        public static void RegisterAll(Settings settings)
        {
            foreach (var file in Directory.GetFiles(DataFolder, "asset_data_*.json"))
            {
                var rows = JObject.Parse(File.ReadAllText(file))["data"] as JArray;
                foreach (var row in rows ?? new JArray())
                {
                    string address = (string)row["addressable_grp"];
                    if (!string.IsNullOrEmpty(address)) AddressableContent.Register(address, Prefab(address));
                }
            }
        }
    }
}
