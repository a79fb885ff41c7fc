using System.Linq;
using SolriBex.Dojo;
using SolriBex.SceneManagement.SceneLoader;
using SolriBex.Websocket.Core;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace Start
{
    /// <summary>
    /// The scene loader: its manager (socket on, as its inspector sets it), the event processor, the websocket receiver
    /// and the environments; every scene of the start is registered by its name as an addressable scene. A scene loaded
    /// alone replaces this one, all but the receiver, which the code keeps across loads.
    /// </summary>
    public static class SceneLoaderScene
    {
        [Scene("scene-loader")]
        public static void Build(Settings settings)
        {
            foreach (var name in SceneKit.SceneNames.Where(n => n != "scene-loader")) AddressableContent.RegisterScene(name);
            var receiver = SceneKit.Node<WebSocketReceiver>("WebSocketReceiver");
            Content.Environments(settings);
            var root = SceneKit.Node("SceneLoader");
            root.SetActive(false);
            root.AddComponent<SceneAddressableManager>().useWebsocket = true;
            SceneKit.Node<DojoEventProcessor>("DojoEventProcessor", root.transform);
            root.SetActive(true);
            void Loaded(Scene scene, LoadSceneMode mode)
            {
                SceneManager.sceneLoaded -= Loaded;
                if (mode == LoadSceneMode.Single)
                    foreach (var other in EngineHost.Roots.Where(r => r != receiver.gameObject)) Object.Destroy(other);
                SceneKit.Build(scene.name, settings);
            }
            SceneManager.sceneLoaded += Loaded;
        }
    }
}
