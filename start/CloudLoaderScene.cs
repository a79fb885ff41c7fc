using System;
using System.IO;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// The cloud-loader's test scene: GoogleCloudLoader with its staging key (a service-account key made for the
    /// stand-in, stand-in-service-account.json beside the start) and the key that Space loads, over the content that
    /// the asset rows name.
    /// </summary>
    public static class CloudLoaderScene
    {
        [Scene("cloud-loader")]
        public static void Build(Settings settings)
        {
            Content.RegisterAll(settings);
            var key = ScriptableObject.CreateInstance<StringContainer>();
            key.name = "stg";
            key.value = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "stand-in-service-account.json"));
            var loader = SceneKit.Node<GoogleCloudLoader>("GoogleCloudLoader");
            loader.stg = key;
            loader.keyToLoad = "az/hair/pink_hairband";
        }
    }
}
