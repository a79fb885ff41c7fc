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

    /// <summary>A catalogue over the content registered in AddressableContent.</summary>
    internal sealed class ContentLocator : IResourceLocator
    {
        public string LocatorId { get; }

        internal ContentLocator(string id) { LocatorId = id; }

        public IEnumerable<object> Keys => AddressableContent.Entries.SelectMany(e => e.Guid == null ? new object[] { e.Address } : new object[] { e.Address, e.Guid }).ToArray();

        public bool Locate(object key, Type type, out IList<IResourceLocation> locations)
        {
            var found = AddressableContent.Find(key, type).Select(e => (IResourceLocation)new ContentLocation(e)).ToList();
            locations = found.Count > 0 ? found : null;
            return found.Count > 0;
        }
    }

    internal sealed class ContentLocation : IResourceLocation
    {
        private readonly AddressableContent.Entry entry;

        internal ContentLocation(AddressableContent.Entry entry) { this.entry = entry; }

        public string PrimaryKey => entry.Address;
        public string InternalId => entry.InternalId;
        public Type ResourceType => entry.Asset != null ? entry.Asset.GetType() : typeof(SceneManagement.Scene);
        public override string ToString() => PrimaryKey;
    }
}
