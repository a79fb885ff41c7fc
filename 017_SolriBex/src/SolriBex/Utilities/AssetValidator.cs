/*
 * Filters a TraitsData to the attributes whose addressable key has a resource location, skipping
 * traits listed as unused. Along the way it lowercases each trait type in the input and renames
 * the base model trait to "default", so the caller's attributes change too.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceLocations;
using SolriBex.Utilities.Logging;
using Loyalty;

namespace SolriBex.Utilities
{
    public class AssetValidator
    {
        private readonly CollectionConfiguration _config;

        public AssetValidator(CollectionConfiguration config) => _config = config;

        public async UniTask<TraitsData> Check(TraitsData data)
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
                var val = item.value.ToLower();
                var addressableKey = "";
                // Unused traits count toward the total but are never kept.
                if (_config.unusedTraits.Contains(item.trait_type.ToLower()))
                {
                    if (++count == data.attributes.Count) return newData;
                    continue;
                }

                // Apostrophes are removed rather than replaced, so "Rock's Hat" gives "rocks_hat".
                // The result only builds the key and is not written back to item.value.
                val = val.Replace(" ", "_").Replace("'", "");
                item.trait_type = item.trait_type.ToLower();
                if (item.trait_type == _config.baseModelTrait && !_config.disableDefaultNaming)
                {
                    item.trait_type = "default";
                }

                addressableKey = _config.group.ToString().ToLower() + "/" + item.trait_type + "/" + val;

                try
                {
                    var operationHandle = await Addressables.LoadResourceLocationsAsync(addressableKey);
                    if (operationHandle?.Count > 0) newData.attributes.Add(item);

                    // As in AssetLoader.Check, any lookup that throws stops count short of the
                    // total, so the method returns null; an empty list also returns null.
                    if (++count == data.attributes.Count) return newData;
                }
                catch (Exception ex)
                {
                    Logger.LogError("Error loading resource locations: " + ex.Message);
                }
            }
            return null;
        }
    }
}
