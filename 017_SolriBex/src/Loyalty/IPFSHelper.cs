/*
 * Loads per-collection JSON from StreamingAssets and exposes it for lookup. The collection enum,
 * lowercased, names a subfolder. TryLoadConfig reads fileName from there into configData, and
 * TryLoadByID then finds an entry by id and logs it as JSON. TryLoadTraits reads traits.json and
 * hands the parsed list to the AddressableAutomator. Lookups find nothing until the config load
 * has finished, since both loaders run as coroutines that wait one frame before parsing.
 * TraitsData and NFTAttribute compare attribute lists by trait type and value.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Loyalty
{
    using SolriBex.DataManagement.Enum;

    public class IPFSGetter : Singleton<IPFSGetter>
    {
        public string fileName = "all.json";
        public NFTGroup collection;

        /// <summary>
        /// Id of the entry to look up. 0 is the default fetch.
        /// </summary>
        public int id = 0;

        /// <summary>
        /// Stays null until the config coroutine has parsed its file; TryLoadByID returns early
        /// while it is null or empty.
        /// </summary>
        public List<TraitsData> configData = null;

        public AddressableAutomator automator;

        public void TryLoadConfig()
        {
            StartCoroutine(LoadDataFromStreamingAssets());
        }
        
        public void TryLoadTraits()
        {
            StartCoroutine(LoadTraits());
        }

        public void TryLoadByID(int targetId)
        {
            // Check if configData is null or empty
            if (configData == null || configData.Count == 0) return;

            // Find the first data based on ID
            TraitsData data = configData.Find(x => x.id == targetId);

            // Find returns null when no entry has that id, so an unknown id logs nothing.
            if (data != null)
            {
                var json = JsonConvert.SerializeObject(data);
                
                Debug.Log(json);
            }
        }

        /// <summary>
        /// Uses the serialized id field, which defaults to 0.
        /// </summary>
        public void TryLoadByID()
        {
            TryLoadByID(id);
        }


        IEnumerator LoadTraits()
        {
            // The enum value's name is lowercased into the folder name, so a value X reads
            // <StreamingAssets>/x/traits.json.
            string filePath = Path.Combine(Application.streamingAssetsPath, collection.ToString().ToLower()) + "/traits.json";

            if (File.Exists(filePath))
            {
                string jsonResponse = File.ReadAllText(filePath);
                
                // Yields one frame between reading and parsing; the file read itself is
                // synchronous.
                yield return null;
                
                var deserialized = JsonConvert.DeserializeObject<List<NFTByType>>(jsonResponse);
                
                // Unity's object truth test skips the hand-off when no automator is assigned or it
                // has been destroyed.
                if (automator)
                {
                    automator.LoadFromJSON(collection, deserialized);
                }
            }
            else
            {
                Debug.LogError("File not found: " + filePath);
            }
        }
        
        IEnumerator LoadDataFromStreamingAssets()
        {
            string filePath = Path.Combine(Application.streamingAssetsPath, collection.ToString().ToLower()) + "/" + fileName;

            if (File.Exists(filePath))
            {
                string jsonResponse = File.ReadAllText(filePath);
                
                yield return null;
                
                configData = JsonConvert.DeserializeObject<List<TraitsData>>(jsonResponse);

                Debug.Log("Count : " + configData.Count);
                
                Debug.Log("Received data from " + filePath + ": " + JsonConvert.SerializeObject(configData, Formatting.Indented));
            }
            else
            {
                Debug.LogError("File not found: " + filePath);
            }
        }
    }

    [System.Serializable]
    public class ServerResponse
    {
        public string traits { get; set; }
    }

    [System.Serializable]
    public class TraitsData
    {
        public string voiceID { get; set; }
        
        /// <summary>
        /// No Voice Description to server as page counter or just an identifier.
        /// </summary>
        public string noResultText { get; set; }
        public string collectionID { get; set; }

        public int id { get; set; }

        public string name { get; set; }

        public List<NFTAttribute> attributes { get; set; }


        /// <summary>
        /// Extension function can be used instead.
        /// </summary>
        /// <param name="incomingAttributes"></param>
        /// <returns></returns>
        public bool AreAttributesEqual(List<NFTAttribute> incomingAttributes)
        {
            // A null list on either side counts as unequal rather than throwing.
            if (attributes == null || incomingAttributes == null)
            {
                Debug.LogError("EQUAL ==> Attributes are null");
                return false;
            }

            // Comparison is positional, so the same attributes in a different order are unequal;
            // the lengths must match first.
            if (attributes.Count != incomingAttributes.Count)
            {
                Debug.LogError("EQUAL ==> Attributes count are not equal");
                return false;
            }

            for (int i = 0; i < attributes.Count; i++)
            {
                var a = attributes[i];
                var b = incomingAttributes[i];

                // Case-insensitive on each field, unlike Equals below, which uses case-sensitive
                // ==; "Skin" and "skin" match here but not there.
                if (!string.Equals(a.trait_type, b.trait_type, System.StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(a.value, b.value, System.StringComparison.OrdinalIgnoreCase)
                   )
                {
                    Debug.Log("EQUAL ==> Attributes are not equal [LOOP] " + a.trait_type + " - " + b.trait_type +
                              " | " + a.value + " - " + b.value);
                    return false;
                }
            }

            return true;
        }
    }

    [System.Serializable]
    public class ServerNFTData
    {
        public TraitsData traits;
    }
    
    [System.Serializable]
    public class NFTAttribute
    {
        public string trait_type { get; set; }
        public string value { get; set; }

        // Override Equals
        public override bool Equals(object obj)
        {
            var other = obj as NFTAttribute;
            // Case-sensitive match on both fields; two null fields count as equal.
            return other != null && this.trait_type == other.trait_type && this.value == other.value;
        }

        // Override GetHashCode
        public override int GetHashCode()
        {
            // Hashes the same two fields as Equals, so equal attributes land in the same bucket of
            // a HashSet or Dictionary.
            return (trait_type, value).GetHashCode();
        }
    }
}
