// Stand-in for Addressables' resource locations, locators and scene instances.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    /// <summary>Where an addressed asset lives: its address (primary key) and its internal id.</summary>
    public interface IResourceLocation
    {
        string PrimaryKey { get; }
        string InternalId { get; }
        Type ResourceType { get; }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        public SceneManagement.Scene Scene { get; internal set; }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    using UnityEngine.ResourceManagement.ResourceLocations;

    /// <summary>A loaded catalogue: maps keys (addresses, GUIDs) to locations.</summary>
    public interface IResourceLocator
    {
        string LocatorId { get; }
        IEnumerable<object> Keys { get; }
        bool Locate(object key, Type type, out IList<IResourceLocation> locations);
    }

    /// <summary>
    /// A loaded catalogue: its keys, each at the internal id of its location (the main catalogue's are the content that
    /// the host built into the player). A location's asset is the content registered for its key.
    /// </summary>
    internal sealed class ContentLocator : IResourceLocator
    {
        private readonly Func<IEnumerable<KeyValuePair<string, string>>> keys;

        public string LocatorId { get; }

        internal ContentLocator(string id, Func<IEnumerable<KeyValuePair<string, string>>> keys)
        {
            LocatorId = id;
            this.keys = keys;
        }

        public IEnumerable<object> Keys => keys().Select(k => (object)k.Key).Distinct().ToArray();

        /// <summary>The key's locations whose registered content is of the type (a location with none registered may be of any).</summary>
        public bool Locate(object key, Type type, out IList<IResourceLocation> locations)
        {
            string k = key?.ToString();
            var found = keys().Where(p => p.Key == k)
                .Where(p => !AddressableContent.Find(k, null).Any() || AddressableContent.Find(k, type).Any())
                .Select(p => (IResourceLocation)new ContentLocation(k, p.Value)).ToList();
            locations = found.Count > 0 ? found : null;
            return found.Count > 0;
        }
    }

    internal sealed class ContentLocation : IResourceLocation
    {
        private readonly string key;

        internal ContentLocation(string key, string internalId)
        {
            this.key = key;
            InternalId = internalId;
        }

        /// <summary>The content registered for the location's key, if any.</summary>
        internal AddressableContent.Entry Entry(Type type) => AddressableContent.Find(key, type).FirstOrDefault();

        public string PrimaryKey => Entry(null)?.Address ?? key;
        public string InternalId { get; }
        public Type ResourceType => Entry(null) is AddressableContent.Entry e ? (e.Asset != null ? e.Asset.GetType() : typeof(SceneManagement.Scene)) : typeof(object);
        public override string ToString() => PrimaryKey;
    }
}
