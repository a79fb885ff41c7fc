// Stand-in for UnityEngine.SceneManagement's SceneManager: the host builds the scenes (on sceneLoaded), so loading records the scene as loaded, raises sceneLoaded and completes the operation on the player loop.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public partial struct Scene
    {
        /// <summary>The roots of a loaded scene (the host's roots); a scene that is not loaded has none.</summary>
        public int rootCount => isLoaded ? EngineHost.Roots.Count() : 0;
    }

    public static partial class SceneManager
    {
        private static readonly List<Scene> loaded = new List<Scene>();
        private static Scene active = new Scene { name = "Main", buildIndex = 0, isLoaded = true };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        public static Scene GetSceneByName(string name)
        {
            if (active.name == name) return active;
            return loaded.FirstOrDefault(s => s.name == name);
        }

        /// <summary>As in the engine, the scene is loaded in the next frame.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new SceneOperation();
            void Complete()
            {
                EngineHost.OnFrame -= Complete;
                var scene = Record(sceneName, mode);
                AssetBundle.BuildScene(sceneName);
                // The host builds the scene's objects on sceneLoaded, so they are there when the operation completes.
                EngineCallbacks.Run(() => sceneLoaded?.Invoke(scene, mode));
                op.Finish();
            }
            EngineHost.OnFrame += Complete;
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new SceneOperation();
            void Complete()
            {
                EngineHost.OnFrame -= Complete;
                int i = loaded.FindIndex(s => s.name == scene.name);
                if (i >= 0) loaded.RemoveAt(i);
                AssetBundle.UnloadScene(scene.name);
                op.Finish();
            }
            EngineHost.OnFrame += Complete;
            return op;
        }

        private static Scene Record(string sceneName, LoadSceneMode mode)
        {
            var scene = new Scene { name = sceneName, buildIndex = -1, isLoaded = true };
            if (mode == LoadSceneMode.Single)
            {
                loaded.Clear();
                active = scene;
            }
            else
            {
                loaded.RemoveAll(s => s.name == sceneName);
                loaded.Add(scene);
            }
            return scene;
        }

        private sealed class SceneOperation : AsyncOperation
        {
            internal void Finish() { isDone = true; RaiseCompleted(); }
        }
    }
}
