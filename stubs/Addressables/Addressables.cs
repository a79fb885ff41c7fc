// Stand-in for Unity Addressables: keys resolve only through the loaded catalogues (the player's own lists the content built into it), a URL location is fetched, the asset is the content the host registers by address; every operation completes on the player loop.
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
    /// and scenes by address, optionally with a GUID (what an AssetReference holds). Only what is built into the player
    /// is listed by the player's own catalogue; the rest is reached through the catalogues that the code loads. Cleared by EngineHost.Reset.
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
            internal bool BuiltIn;
        }

        private static readonly List<Entry> entries = new List<Entry>();

        internal static IReadOnlyList<Entry> Entries => entries;

        /// <summary>Makes an asset loadable under the address (and the GUID, when given), where a catalogue lists it; builtIn lists it in the player's own.</summary>
        public static void Register(string address, Object asset, string guid = null, string internalId = null, bool builtIn = false)
        {
            Unregister(address);
            entries.Add(new Entry { Address = address, Guid = guid, InternalId = internalId ?? address, Asset = asset, BuiltIn = builtIn });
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
            locators.Add(new ContentLocator("AddressablesMainContentCatalog", () => AddressableContent.Entries.Where(e => e.BuiltIn)
                .SelectMany(e => new[] { e.Address, e.Guid }.Where(k => k != null).Select(k => new KeyValuePair<string, string>(k, e.InternalId)))));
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

        /// <summary>The locations that the loaded catalogues list for the key.</summary>
        private static List<ContentLocation> Resolve(object key, Type type)
        {
            EnsureInitialized();
            return locators.SelectMany(l => l.Locate(Evaluate(key), type, out var found) ? found : new IResourceLocation[0]).Cast<ContentLocation>().ToList();
        }

        /// <summary>
        /// Loads the key's content: its first location, whose bundle is fetched first when its internal id is a URL (through
        /// WebRequestOverride); the content registered for it, or the failure of a missing bundle.
        /// </summary>
        private static void Load<T>(ResourceOperation<T> op, object key, Type type, Func<AddressableContent.Entry, bool> usable, Action<AddressableContent.Entry> loaded)
        {
            var location = Resolve(key, type).FirstOrDefault() ?? throw new InvalidKeyException(Evaluate(key), type);
            void Open()
            {
                var entry = location.Entry(type);
                if (entry == null || !usable(entry)) throw new Exception("Unable to load asset bundle from : " + location.InternalId);
                loaded(entry);
            }
            if (!Uri.TryCreate(location.InternalId, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                Open();
                return;
            }
            var request = UnityWebRequest.Get(location.InternalId);
            WebRequestOverride?.Invoke(request);
            request.SendWebRequest().completed += _ =>
            {
                try
                {
                    if (request.result != UnityWebRequest.Result.Success)
                        throw new Exception("RemoteProviderException : Unable to load asset bundle from : " + location.InternalId + "\nUnityWebRequest result : " + request.result + " : " + request.error);
                    Open();
                }
                catch (Exception e) { op.Fail(e); }
                finally { request.Dispose(); }
            };
        }

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
        {
            EnsureInitialized();
            return Start<IResourceLocator>("InitializationOperation", op => op.Succeed(locators.FirstOrDefault()));
        }

        /// <summary>Reads the catalogue file and adds a locator over its keys (m_Keys), each at its m_InternalIds entry.</summary>
        public static AsyncOperationHandle<IResourceLocator> LoadContentCatalogAsync(string catalogPath, string providerSuffix = null)
        {
            EnsureInitialized();
            return Start<IResourceLocator>("LoadContentCatalogAsync " + catalogPath, op =>
            {
                if (string.IsNullOrEmpty(catalogPath) || !File.Exists(catalogPath))
                    throw new Exception("Unable to load ContentCatalogData from location " + catalogPath);
                KeyValuePair<string, string>[] keys;
                try
                {
                    var catalog = JObject.Parse(File.ReadAllText(catalogPath));
                    var ids = catalog["m_InternalIds"].Select(i => (string)i).ToArray();
                    keys = catalog["m_Keys"].Select((k, i) => new KeyValuePair<string, string>((string)k, ids[i])).ToArray();
                }
                catch (Exception e) { throw new Exception("Unable to load ContentCatalogData from location " + catalogPath + ": " + e.Message); }
                var locator = new ContentLocator(catalogPath + (providerSuffix ?? ""), () => keys);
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
                op.Succeed(Resolve(key, type).Cast<IResourceLocation>().ToList()));
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            return Start<TObject>("LoadAssetAsync " + Evaluate(key), op =>
                Load(op, key, typeof(TObject), e => e.Asset != null, e => op.Succeed((TObject)(object)e.Asset)));
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null, bool trackHandle = true)
        {
            return Start<GameObject>("InstantiateAsync " + Evaluate(key), op =>
                Load(op, key, typeof(GameObject), e => e.Asset != null, e => op.Succeed(Object.Instantiate((GameObject)e.Asset, position, rotation, parent))));
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            return Start<GameObject>("InstantiateAsync " + Evaluate(key), op =>
                Load(op, key, typeof(GameObject), e => e.Asset != null, e => op.Succeed(Object.Instantiate((GameObject)e.Asset, parent, instantiateInWorldSpace))));
        }

        /// <summary>Loads a registered scene through SceneManager; the handle completes once the scene has loaded.</summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            return Start<SceneInstance>("LoadSceneAsync " + Evaluate(key), started => Load(started, key, typeof(SceneInstance), e => e.SceneName != null, entry =>
            {
                var load = SceneManager.LoadSceneAsync(entry.SceneName, loadMode);
                load.completed += _ => started.Succeed(new SceneInstance { Scene = SceneManager.GetSceneByName(entry.SceneName) });
            }));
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
