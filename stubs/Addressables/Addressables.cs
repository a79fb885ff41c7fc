// Stand-in for Unity Addressables: loads resolve against content the host registers by address; unknown keys fail; every operation completes on the player loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    /// <summary>
    /// The content that the stand-in's catalogues serve (the assets are not here): the host or a test registers objects
    /// and scenes by address, optionally with a GUID (what an AssetReference holds). Cleared by EngineHost.Reset.
    /// </summary>
    public static class AddressableContent
    {
        internal sealed class Entry
        {
            internal string Address;
            internal string Guid;
            internal string InternalId;
            internal Object Asset;
            internal string SceneName;
        }

        private static readonly List<Entry> entries = new List<Entry>();

        internal static IReadOnlyList<Entry> Entries => entries;

        /// <summary>Makes an asset loadable under the address (and the GUID, when given).</summary>
        public static void Register(string address, Object asset, string guid = null, string internalId = null)
        {
            Unregister(address);
            entries.Add(new Entry { Address = address, Guid = guid, InternalId = internalId ?? address, Asset = asset });
        }

        /// <summary>Makes a scene loadable under the address; loading it loads the named scene (the address by default) through SceneManager.</summary>
        public static void RegisterScene(string address, string sceneName = null, string guid = null)
        {
            Unregister(address);
            entries.Add(new Entry { Address = address, Guid = guid, InternalId = address, SceneName = sceneName ?? address });
        }

        public static void Unregister(string address) => entries.RemoveAll(e => e.Address == address);

        public static void Clear() => entries.Clear();

        internal static IEnumerable<Entry> Find(object key, Type type)
        {
            string k = key?.ToString();
            return entries.Where(e => (e.Address == k || (e.Guid != null && e.Guid == k))
                && (type == null || type == typeof(object) || (e.Asset != null ? type.IsInstanceOfType(e.Asset) : type == typeof(SceneInstance))));
        }
    }

    /// <summary>Thrown (as the failed operation's exception) when no location matches the key and type.</summary>
    public class InvalidKeyException : Exception
    {
        public object Key { get; }
        public Type Type { get; }

        public InvalidKeyException(object key, Type type)
            : base("Exception of type 'UnityEngine.AddressableAssets.InvalidKeyException' was thrown., Key=" + key + ", Type=" + type)
        {
            Key = key;
            Type = type;
        }
    }

    public static class Addressables
    {
        private static readonly List<IResourceLocator> locators = new List<IResourceLocator>();
        private static readonly List<Action> pending = new List<Action>();
        private static bool initialized;
        private static bool hooked;

        static Addressables()
        {
            EngineHost.OnReset += () =>
            {
                pending.Clear();
                hooked = false;
                locators.Clear();
                initialized = false;
                WebRequestOverride = null;
                AddressableContent.Clear();
            };
        }

        /// <summary>Called with each web request that the content system would send, to change it (URL, headers).</summary>
        public static Action<UnityWebRequest> WebRequestOverride { get; set; }

        public static IEnumerable<IResourceLocator> ResourceLocators
        {
            get
            {
                EnsureInitialized();
                return locators.ToArray();
            }
        }

        private static void EnsureInitialized()
        {
            if (initialized) return;
            initialized = true;
            locators.Add(new ContentLocator("AddressablesMainContentCatalog"));
        }

        /// <summary>Runs the work on the next frame of the player loop.</summary>
        private static AsyncOperationHandle<T> Start<T>(string debugName, Action<ResourceOperation<T>> work)
        {
            var op = new ResourceOperation<T>(debugName);
            pending.Add(() =>
            {
                try { work(op); }
                catch (Exception e) { op.Fail(e); }
            });
            if (!hooked)
            {
                hooked = true;
                EngineHost.OnFrame += Tick;
            }
            return new AsyncOperationHandle<T>(op);
        }

        private static void Tick()
        {
            var now = pending.ToArray();
            pending.Clear();
            foreach (var work in now) work();
        }

        private static object Evaluate(object key) => key is AssetReference reference ? reference.RuntimeKey : key;

        /// <summary>The entries that the loaded catalogues resolve for the key.</summary>
        private static List<AddressableContent.Entry> Resolve(object key, Type type)
        {
            EnsureInitialized();
            if (locators.Count == 0) return new List<AddressableContent.Entry>();
            return AddressableContent.Find(Evaluate(key), type).ToList();
        }

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
        {
            EnsureInitialized();
            return Start<IResourceLocator>("InitializationOperation", op => op.Succeed(locators.FirstOrDefault()));
        }

        /// <summary>Reads the catalogue file; when it is there and holds JSON, a locator over the registered content is added.</summary>
        public static AsyncOperationHandle<IResourceLocator> LoadContentCatalogAsync(string catalogPath, string providerSuffix = null)
        {
            EnsureInitialized();
            return Start<IResourceLocator>("LoadContentCatalogAsync " + catalogPath, op =>
            {
                if (string.IsNullOrEmpty(catalogPath) || !File.Exists(catalogPath))
                    throw new Exception("Unable to load ContentCatalogData from location " + catalogPath);
                try { JToken.Parse(File.ReadAllText(catalogPath)); }
                catch (Exception e) { throw new Exception("Unable to load ContentCatalogData from location " + catalogPath + ": " + e.Message); }
                var locator = new ContentLocator(catalogPath + (providerSuffix ?? ""));
                locators.RemoveAll(l => l.LocatorId == locator.LocatorId);
                locators.Add(locator);
                op.Succeed(locator);
            });
        }

        public static void ClearResourceLocators()
        {
            EnsureInitialized();
            locators.Clear();
        }

        /// <summary>Succeeds with the matching locations; with none, the list is empty.</summary>
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
        {
            return Start<IList<IResourceLocation>>("LoadResourceLocationsAsync " + Evaluate(key), op =>
                op.Succeed(Resolve(key, type).Select(e => (IResourceLocation)new ContentLocation(e)).ToList()));
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            return Start<TObject>("LoadAssetAsync " + Evaluate(key), op =>
            {
                var entry = Resolve(key, typeof(TObject)).FirstOrDefault(e => e.Asset != null);
                if (entry == null) throw new InvalidKeyException(Evaluate(key), typeof(TObject));
                op.Succeed((TObject)(object)entry.Asset);
            });
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null, bool trackHandle = true)
        {
            return Start<GameObject>("InstantiateAsync " + Evaluate(key), op =>
            {
                var entry = Resolve(key, typeof(GameObject)).FirstOrDefault(e => e.Asset != null);
                if (entry == null) throw new InvalidKeyException(Evaluate(key), typeof(GameObject));
                op.Succeed(Object.Instantiate((GameObject)entry.Asset, position, rotation, parent));
            });
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            return Start<GameObject>("InstantiateAsync " + Evaluate(key), op =>
            {
                var entry = Resolve(key, typeof(GameObject)).FirstOrDefault(e => e.Asset != null);
                if (entry == null) throw new InvalidKeyException(Evaluate(key), typeof(GameObject));
                op.Succeed(Object.Instantiate((GameObject)entry.Asset, parent, instantiateInWorldSpace));
            });
        }

        /// <summary>Loads a registered scene through SceneManager; the handle completes once the scene has loaded.</summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            return Start<SceneInstance>("LoadSceneAsync " + Evaluate(key), started =>
            {
                var entry = Resolve(key, typeof(SceneInstance)).FirstOrDefault(e => e.SceneName != null);
                if (entry == null) throw new InvalidKeyException(Evaluate(key), typeof(SceneInstance));
                var load = SceneManager.LoadSceneAsync(entry.SceneName, loadMode);
                load.completed += _ => started.Succeed(new SceneInstance { Scene = SceneManager.GetSceneByName(entry.SceneName) });
            });
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            if (handle.IsValid()) handle.MarkReleased();
        }

        public static void Release<TObject>(TObject obj) { }

        /// <summary>Destroys an object made by InstantiateAsync.</summary>
        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance == null) return false;
            Object.Destroy(instance);
            return true;
        }
    }

    /// <summary>A serialized reference to an addressed asset, by GUID.</summary>
    [Serializable]
    public class AssetReference
    {
        [SerializeField] private string m_AssetGUID = "";

        public AssetReference() { }

        public AssetReference(string guid) { m_AssetGUID = guid ?? ""; }

        public virtual string AssetGUID => m_AssetGUID;

        public virtual object RuntimeKey => m_AssetGUID ?? "";

        public virtual bool RuntimeKeyIsValid() => Guid.TryParse(RuntimeKey.ToString(), out _);

        public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>() => Addressables.LoadAssetAsync<TObject>(RuntimeKey);

        public override string ToString() => "[" + m_AssetGUID + "]";
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReference
    {
        public AssetReferenceGameObject(string guid) : base(guid) { }
    }
}
