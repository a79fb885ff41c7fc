/*
 * Resolves trait attributes against addressable keys of the form "<group>/<trait_type>/<value>".
 * Check keeps only the attributes that have at least one resource location. Generate loads the
 * base model prefab and passes it, with its own arguments, to a callback whose parameters line up
 * with AssetGenerator.Generate. Check uses the config given to the constructor, while Generate
 * uses the config passed to it.
 */
using System;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceLocations;
using SolriBex.Utilities.Logging;
using Loyalty;
using Logger = SolriBex.Utilities.Logging.Logger;

namespace SolriBex.Utilities
{
    public class AssetLoader
    {
        private readonly CollectionConfiguration _config;

        public AssetLoader(CollectionConfiguration config) => _config = config;

        /// <summary>
        /// Kept attributes are the same objects, in their original order. Returns null when the
        /// list is empty or when any lookup throws or is cancelled, because count then never
        /// reaches the total: with 3 attributes and one failure, count stops at 2.
        /// </summary>
        public async UniTask<TraitsData> Check(TraitsData data, CancellationTokenSource loadCancellation)
        {
            var count = 0;
            var newData = new TraitsData()
            {
                id = data.id,
                name = data.name,
                attributes = new()
            };

            foreach (NFTAttribute item in data.attributes)
            {
                // Unlike Generate, this key uses the trait type and value as given, without
                // lowercasing or PatchTraitName.
                var addressableKey = _config.group.ToString().ToLower() + "/" + item.trait_type + "/" + item.value;
                Logger.Log("=> " + addressableKey);
                try
                {
                    var operationHandle = await Addressables.LoadResourceLocationsAsync(addressableKey)
                        .ToUniTask(cancellationToken: loadCancellation.Token);
                    if (operationHandle?.Count > 0) newData.attributes.Add(item);

                    count++;
                    if (count == data.attributes.Count) return newData;
                }
                catch (OperationCanceledException)
                {
                    Logger.Log("Loading resource locations was canceled.");
                }
                catch (Exception ex)
                {
                    Logger.LogError("Error loading resource locations: " + ex.Message);
                }

            }
            return null;
        }

        public async UniTaskVoid Generate(CollectionConfiguration config, TraitsData data, Transform spawnPoint,
            CancellationTokenSource loadCancellation, Action<CollectionConfiguration, TraitsData, GameObject, CancellationTokenSource, Transform> OnSuccessLoad)
        {
            Logger.Log("config base Model Trait: " + config.baseModelTrait);
            // Takes the first attribute whose lowercased type equals baseModelTrait or "default";
            // without one nothing is loaded and the callback never runs.
            var defaultItem = data.attributes.Find(x => x.trait_type.ToLower() == config.baseModelTrait || x.trait_type.ToLower() == "default");

            if (defaultItem == null)
            {
                Logger.Log("Base model not found.");
                return;
            }

            string newValue = AssetPatcher.PatchTraitName(defaultItem.value);
            // Example: with default naming on and value "Blue Skin", the key is
            // "<group>/default/blue_skin"; with disableDefaultNaming set, the middle part is
            // baseModelTrait instead.
            string addressableKey = config.group.ToString().ToLower() + "/" + (!config.disableDefaultNaming ? "default" : config.baseModelTrait) + "/" + newValue;
            
            try
            {
                var asset = await Addressables.LoadAssetAsync<GameObject>(addressableKey)
                     .ToUniTask(cancellationToken: loadCancellation.Token);

                if (asset)
                {
                    Reporter.AddSuccess($"=> {addressableKey} => SUCCESS");
                    // The callback receives the data exactly as passed in, not a filtered copy.
                    OnSuccessLoad?.Invoke(config, data, asset, loadCancellation, spawnPoint);
                }
                else
                {
                    Logger.Log("Load error or process cancelled");
                }
            }
            catch (OperationCanceledException)
            {
                Logger.Log("Loading was canceled.");
            }
            catch (Exception ex)
            {
                Logger.LogError("Error loading addressable: " + ex.Message);
                Reporter.AddSuccess($"=> {addressableKey} => FAILED");
            }


        }
    }
}
