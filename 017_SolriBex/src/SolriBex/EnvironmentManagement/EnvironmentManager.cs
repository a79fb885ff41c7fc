/*
 * A singleton that starts Addressables and selects which EnvironmentConfig the static lookups
 * read. Awake begins Addressables initialisation unless initOnAwake is off, and the result arrives
 * later through the Completed callback. SetEnvironment stores its match in the static
 * CurrentEnvironment, which GetEnvironmentValue reads, so lookups return null until an environment
 * has been set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace SolriBex.EnvironmentManagement
{
    public class EnvironmentManager : Singleton<EnvironmentManager>
    {
        [SerializeField]
        bool initOnAwake = true;

        void Awake()
        {
            if (!initOnAwake) return;

            InitializeAddressables(
                onComplete: () => { Debug.Log("InitializeAddressables() >>> SUCCESSFUL"); },
                onError: (error) => { Debug.LogError(error); }
            );
        }

        [SerializeField] private EnvironmentConfig defaultEnvironment;
        [SerializeField] private List<EnvironmentConfig> environments;
        public static EnvironmentConfig CurrentEnvironment { get; set; }

        private bool isAddressablesInitialized = false;

        public void InitializeAddressables(Action onComplete, Action<string> onError)
        {
            Debug.Log($"InitializeAddressables()");

            // Only Succeeded and Failed are handled; isAddressablesInitialized is set on success
            // before onComplete runs.
            Addressables.InitializeAsync().Completed += (AsyncOperationHandle<IResourceLocator> operation) =>
            {
                if (operation.Status == AsyncOperationStatus.Succeeded)
                {
                    Debug.Log("Addressables initialization succeeded");
                    isAddressablesInitialized = true;
                    onComplete?.Invoke();
                }
                else if (operation.Status == AsyncOperationStatus.Failed)
                {
                    string error = $"Error initializing Addressables: {operation.OperationException?.Message ?? "Unknown error"}";
                    Debug.LogError(error);
                    onError?.Invoke(error);
                }
            };
        }

        public void SetEnvironment(string environmentName, Action<string> onError)
        {
            Debug.Log($"SetEnvironment({environmentName})");

            // Matching is exact and case-sensitive, and with duplicate names the first in the list
            // wins.
            CurrentEnvironment = environments.FirstOrDefault(env => env.environmentName == environmentName);

            if (CurrentEnvironment != null)
            {
                Debug.Log($"Environment set to: {CurrentEnvironment.environmentName}");
            }
            else
            {
                // An unknown name falls back to defaultEnvironment but still reports the error
                // through onError.
                string error = $"Environment '{environmentName}' not found. Fallback to default: {defaultEnvironment.environmentName}";
                if (CurrentEnvironment != defaultEnvironment)
                {
                    CurrentEnvironment = defaultEnvironment;
                }

                Debug.LogWarning(error);
                onError?.Invoke(error);
            }
        }

        public static string GetEnvironmentValue(string key, Action<string> onError = null)
        {
            return GetEnvironmentValue(key, CurrentEnvironment, onError);
        }

        /// <summary>
        /// Callers can tell two failures apart: null when no config is given, and an empty string
        /// from GetValue when the key is missing.
        /// </summary>
        public static string GetEnvironmentValue(string key, EnvironmentConfig config, Action<string> onError)
        {
            if (config != null)
            {
                return config.GetValue(key, onError);
            }
            else
            {
                string error = "No environment is set.";
                onError?.Invoke(error);
                Debug.LogWarning(error);
                return null;
            }
        }
    }

}
