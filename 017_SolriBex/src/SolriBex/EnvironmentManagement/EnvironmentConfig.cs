/*
 * An asset holding one environment's name and string key-value settings; it derives from Odin's
 * SerializedScriptableObject so the Dictionary can be serialized. GetValue returns the stored
 * value, or, for a missing key, invokes onError, logs a warning and returns an empty string.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Sirenix.OdinInspector;

namespace SolriBex.EnvironmentManagement
{
    [CreateAssetMenu(fileName = "Environment Config", menuName = "SolriBex/Environment Config")]
    public class EnvironmentConfig : SerializedScriptableObject
    {
        [SerializeField, Tooltip("The name of the environment, e.g., Production, Staging, Sandbox")]
        public string environmentName;

        [SerializeField, Tooltip("Key-value pairs for environment-specific settings")]
        public Dictionary<string, string> keyBasedData = new Dictionary<string, string>();

        public string GetValue(string key, Action<string> onError)
        {
            if (keyBasedData.TryGetValue(key, out var value))
            {
                return value;
            }

            string error = $"Key '{key}' not found in environment '{environmentName}'.";
            onError?.Invoke(error);
            Debug.LogWarning(error);
            return string.Empty;
        }
    }
}
