/*
 * Mirrors the dictionary into parallel key and value lists that Unity can serialize, and rebuilds
 * the dictionary from them after loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SolriBex.Utilities
{
    /// <summary>
    /// Allows dictionaries to be serialized in Unity to be used within the inspector.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField]
        private List<TKey> keys = new List<TKey>();

        [SerializeField]
        private List<TValue> values = new List<TValue>();

        public void OnBeforeSerialize()
        {
            keys.Clear();
            values.Clear();
            foreach (var kvp in this)
            {
                keys.Add(kvp.Key);
                values.Add(kvp.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            // A count mismatch throws after clearing, leaving the dictionary empty. Assigning
            // through the indexer means a repeated key keeps its last value instead of throwing.
            Clear();

            if (keys.Count != values.Count)
            {
                throw new Exception("Mismatched keys and values in SerializableDictionary");
            }

            for (int i = 0; i < keys.Count; i++)
            {
                this[keys[i]] = values[i];
            }
        }
    }
}
