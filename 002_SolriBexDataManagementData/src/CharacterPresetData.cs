/*
 * Stores a named character preset: a collection, a character index and a list of override items,
 * with JSON round-tripping and a deep copy.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace SolriBex.DataManagement.Data
{
    [Serializable]
    public class CharacterPresetData
    {
        /// <summary>
        /// Has no JsonProperty, so it is written under the key "Name", not a lowercase name.
        /// </summary>
        public string Name;

        [JsonProperty("collection")]
        public string Collection;
        [JsonProperty("character_idx")]
        public int CharacterIdx;

        /// <summary>
        /// Starts empty so a preset built in code can add items at once. An explicit null in the
        /// JSON replaces this list, and Copy then needs a non-null list.
        /// </summary>
        [JsonProperty("overrides")]
        public List<CharacterPresetDataItem> Overrides = new List<CharacterPresetDataItem>();

        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
        }
        [System.Runtime.Serialization.OnSerializing]
        private void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
        }


        /// <summary>
        /// Copies the fields and each override, so editing the copy's overrides leaves this one untouched.
        /// </summary>
        public CharacterPresetData Copy()
        {
            return new CharacterPresetData() { Name = Name, Collection = Collection, CharacterIdx = CharacterIdx, Overrides = Overrides.ConvertAll(o => o.Copy()) };
        }


        /// <summary>
        /// Returns null and logs the whole input on malformed JSON, so callers must check for null.
        /// The JSON literal null also yields null, without a log.
        /// </summary>
        public static CharacterPresetData Deserialize(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<CharacterPresetData>(json);
            }
            catch
            {
                Debug.LogError("CharacterPresetData.Deserialize(): cannot Deserialize Object. See Json below:\n====== START ======\n\n" + json + "\n====== END ======");
                return null;
            }
        }


        /// <summary>
        /// Pass Formatting.Indented for readable output or Formatting.None for a single line.
        /// </summary>
        public string Serialize(Formatting format)
        {
            return JsonConvert.SerializeObject(this, format);
        }
    }
}
