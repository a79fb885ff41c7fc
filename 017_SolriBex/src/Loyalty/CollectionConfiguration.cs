namespace Loyalty
{
    using SolriBex.Viewer;
    using SolriBex.DataManagement.Enum;
    using Cysharp.Threading.Tasks;
    using Sirenix.OdinInspector;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.AddressableAssets;
    
    /// <summary>
    /// Asset that holds per-collection settings; the Odin serialized base lets the dictionary
    /// fields below be saved and edited in the inspector.
    /// </summary>
    [CreateAssetMenu( fileName = "New Collection Configuration" , menuName = "SolriBex/New Collection Configuration...")]
    public class CollectionConfiguration : SerializedScriptableObject
    {
        public NFTGroup group;
        public string slug;
    
        /// <summary>
        /// The primary NFT trait type.
        /// </summary>
        public string baseModelTrait = "skin";
    
        /// <summary>
        /// Used if naming of assetbundles in editor follows collection naming convention.
        /// </summary>
        public bool disableDefaultNaming = false;
    
        /// <summary>
        /// Traits to skip by gacha.
        /// </summary>
        public List<string> unusedTraits = new List<string> { "background"} ;
        
        /// <summary>
        /// Keyed by trait name; each value is an addressable asset reference.
        /// </summary>
        public Dictionary<string, AssetReference> sharedTraits	= new ();
        
        /// <summary>
        /// Traits to use with loaded addressable, the key is the name of the asssetbundle from loaded addressable.
        /// </summary>
        public Dictionary<string, string> mappedTraits	= new ();
    
        /// <summary>
        /// At most one camera setup per orientation, since the key is unique.
        /// </summary>
        public Dictionary<CameraOrientation, TargetedCameraData> cameraData = new ();
    }
    
    /// <summary>
    /// Serializable so Unity can store lists of these inside other assets.
    /// </summary>
    [System.Serializable]
    public class TraitValueList
    {
        public string type;
        public bool isBlacklisted;
        public List<string> values;
    }
}
