/*
 * Normalises trait values and types so they match addressable keys. PatchTraitName lowercases a
 * value and turns spaces, apostrophes and ampersands into underscores, and PatchTraitType maps the
 * base model trait to "default". PatchTraitTypeByConfig applies both rules to a whole TraitsData
 * in place. It then strips configured shared-trait markers out of values and appends an attribute
 * taken from each marker's addressable location.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine.AddressableAssets;
using Loyalty;

namespace SolriBex.Utilities
{
    public class AssetPatcher
    {
        /// <summary>
        /// Example: "Rock &amp; Roll's" becomes "rock___roll_s"; each replaced character leaves its
        /// own underscore.
        /// </summary>
        public static string PatchTraitName(string itemValue) =>
            itemValue.Replace(" ", "_").Replace("'", "_").Replace("&", "_").ToLower();

        public static string PatchTraitType(NFTAttribute attr, CollectionConfiguration config)
        {
            // The rename is written back into attr.trait_type, while other trait types are
            // returned lowercased without changing the attribute.
            if (attr.trait_type.ToLower() == config.baseModelTrait && !config.disableDefaultNaming)
            {
                return attr.trait_type = "default";
            }

            return attr.trait_type.ToLower();
        }

        public static void PatchTraitTypeByConfig(CollectionConfiguration config, ref TraitsData finalData)
        {
            // Returns the primary key of the first location found by the first locator that knows
            // this reference's runtime key, or null.
            static string GetAddressableGroupName(AssetReference assetReference)
            {
                if (assetReference.RuntimeKeyIsValid())
                {
                    foreach (var locator in Addressables.ResourceLocators)
                    {
                        if (locator.Locate(assetReference.RuntimeKey.ToString(), typeof(object), out var locations))
                        {
                            foreach (var location in locations)
                            {
                                return location.PrimaryKey.ToString();
                            }
                        }
                    }
                }

                return null;
            }

            foreach (var item in finalData.attributes)
            {
                if (item.value != null)
                {
                    // Values are patched first, so the underscore split below sees lowercased,
                    // underscore-separated parts.
                    item.value = PatchTraitName(item.value);
                }

                // Unlike PatchTraitType, the trait type is compared here without lowercasing.
                if (item.trait_type != null && item.trait_type == config.baseModelTrait && !config.disableDefaultNaming)
                {
                    item.trait_type = "default";
                }
            }

            var addressableGroupNames = new List<string>();
            foreach (var shared in config.sharedTraits)
            {
                var groupName = GetAddressableGroupName(shared.Value);
                if (!string.IsNullOrEmpty(groupName))
                {
                    foreach (var item in finalData.attributes)
                    {
                        // Contains matches substrings, but only parts exactly equal to the key are
                        // removed. Shared key "gold" turns "gold_hat" into "hat", while
                        // "golden_hat" stays the same yet still adds the group name.
                        if (item.value != null && item.value.Contains(shared.Key, System.StringComparison.OrdinalIgnoreCase))
                        {
                            item.value = string.Join("_", item.value.Split("_")
                                .Where(part => !part.Equals(shared.Key, System.StringComparison.OrdinalIgnoreCase)));
                            // Added once per matching attribute, so two matches append the same
                            // attribute twice below.
                            addressableGroupNames.Add(groupName);
                        }
                    }
                }
            }

            foreach (var groupName in addressableGroupNames)
            {
                var splitGroupName = groupName.Split("/");
                // Example: primary key "grp/hat/crown" adds trait_type "hat" with value "crown";
                // keys with fewer than three parts are skipped.
                if (splitGroupName.Length >= 3)
                {
                    finalData.attributes.Add(new NFTAttribute
                    {
                        trait_type = splitGroupName[1],
                        value = splitGroupName[2]
                    });
                }
            }
        }
    }
}
