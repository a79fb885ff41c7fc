using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SolriBex.DataManagement.Enum;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Loyalty;

public class AddressableAutomator : MonoBehaviour
{
    public string targetDirectory = "Assets/YourTargetDirectory";
    public bool addSuffix = true;
    public List<CollectionConfiguration> configs;
    
    private NFTGroup group;
    
    /// <summary>
    /// Traits are sorted by most underscore-separated parts first, then by longest name, so more
    /// specific names are tried before shorter names they contain.
    /// </summary>
    public void LoadFromJSON(NFTGroup group, List<NFTByType> jsonData)
    {
        this.group = group;
        // Sort each trait list in jsonData
        foreach (var item in jsonData)
        {
            item.traits = item.traits
                .OrderByDescending(trait => trait.Split('_').Length)
                .ThenByDescending(trait => trait.Length)
                .ToList();

            Debug.Log($"Type: {item.type}, Sorted Traits: {string.Join(", ", item.traits)}");
        }
        
        string setName = string.Empty;
        switch (group)
        {
            case NFTGroup.BA:
                // Backslash separators, so the suffixed path only resolves on Windows-style paths;
                // any other group adds no suffix.
                setName = "\\02_BA";
                break;
            case NFTGroup.PP:
                setName = "\\01_PP";
                break;
        }
        // Call a method to find prefabs in a specified directory that match the JSON data
        FindPrefabsInDirectory(targetDirectory + (addSuffix ? setName : ""), jsonData);
    }

    /// <summary>
    /// Scans every prefab under the directory and matches it to each JSON type whose mapped key
    /// appears in its folder path, then to each trait whose parts all occur in the file name in any
    /// order.
    /// </summary>
    public void FindPrefabsInDirectory(string directory, List<NFTByType> jsonList)
    {
        // Get all prefab files in the directory
        string[] prefabPaths = Directory.GetFiles(directory, "*.prefab", SearchOption.AllDirectories);

        foreach (string prefabPath in prefabPaths)
        {
            // Extract the file name and directory without the extension
            string prefabFileName = Path.GetFileNameWithoutExtension(prefabPath);
            string prefabDirectory = Path.GetDirectoryName(prefabPath);

            // Check if the prefab file name contains "conflict" and skip if true
            if (Regex.IsMatch(prefabFileName, @"conflict", RegexOptions.IgnoreCase))
            {
                Debug.Log("Found conflict in prefab name");
                // Skip prefabs containing "conflict" in their name
                continue;
            }

            // Check if there are any non-directory files in the prefab directory
            string variantDirectory = Path.Combine(prefabDirectory, "variant");
            Debug.Log("Prefab Dir : " + variantDirectory);
            // A prefab is skipped when a non-empty "variant" folder sits beside it; an empty one
            // does not count.
            if (Directory.Exists(variantDirectory))
            {
                
                if (Directory.GetFiles(variantDirectory).Length > 0 || Directory.GetDirectories(variantDirectory).Length > 0)
                {
                    Debug.Log($"Skipping '{prefabFileName}' because 'variant' directory exists with files in it.");
                    // Skip this prefab folder if there are files or subdirectories in it.
                    continue;
                }
            }


            // Throws if no config matches the group, because currConfig would be null.
            var currConfig = configs.Find((x) => x.group == group);

            // Loop through each element in the JSON list
            foreach (var jsonElement in jsonList)
            {
                var keyName = jsonElement.type;
                if (currConfig.mappedTraits.ContainsKey(jsonElement.type))
                {
                    keyName = currConfig.mappedTraits[jsonElement.type];
                }

                bool isBaseModelTrait = false;
                // The base-model type is looked up in folders named "default" and registered under
                // that name.
                if (jsonElement.type == currConfig.baseModelTrait)
                {
                    isBaseModelTrait = true;
                    keyName = "default";
                }

                // Check if the current JSON element's type is part of the prefab's path
                if (prefabDirectory != null && prefabDirectory.Contains(keyName, StringComparison.OrdinalIgnoreCase))
                {
                    // Loop through each trait in the current JSON element
                    foreach (string trait in jsonElement.traits)
                    {
                        string[] traitSplitArray = trait.Split('_');
                        string builtPattern = BuildPattern(traitSplitArray);
                        
                        Debug.Log("Finding : " + trait + "with pattern : " + builtPattern);
                        // Check if the prefab file name matches the regex pattern for this trait
                        if (Regex.IsMatch(prefabFileName, builtPattern, RegexOptions.IgnoreCase))
                        {
                            Debug.Log($"Found '{trait}' for type '{keyName}' in prefab '{prefabPath}'");
                            // Pass the matching prefab and its metadata to a method that adds it to the Addressables system
                            AddToAddressables(prefabPath, (isBaseModelTrait) ? keyName : jsonElement.type, trait);
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Builds an alternation of every ordering of the parts, each joined by ".*". The parts are not
    /// escaped, and n parts give n! alternatives, so 3 parts give 6 and 6 parts give 720.
    /// </summary>
    private string BuildPattern(string[] parts)
    {
        var patterns = new List<string>();

        // Generate all permutations of the parts
        foreach (var permutation in GetPermutations(parts, parts.Length))
        {
            string permutedPattern = string.Join(".*", permutation);
            string fullPattern = $".*{permutedPattern.ToLower()}.*";
            patterns.Add(fullPattern); // Wrap each permutation with .* for a partial match
        }

        // Combine patterns to create a single regex pattern
        return string.Join("|", patterns);
    }

    /// <summary>
    /// Excludes elements by equality, so duplicate parts such as "a_a" yield no full-length
    /// permutation and an empty pattern, which matches every name.
    /// </summary>
    private IEnumerable<IEnumerable<T>> GetPermutations<T>(T[] list, int length)
    {
        if (length == 1) return list.Select(t => new T[] { t });

        return GetPermutations(list, length - 1)
            .SelectMany(t => list.Where(e => !t.Contains(e)),
                (t1, t2) => t1.Concat(new T[] { t2 }));
    }
    

    private void Permute(string[] parts, int left, int right, List<string> patterns)
    {
        if (left == right)
        {
            string joined = string.Join(".*", parts);
            patterns.Add(joined);
        }
        else
        {
            for (int i = left; i <= right; i++)
            {
                Swap(ref parts[left], ref parts[i]);
                Permute(parts, left + 1, right, patterns);
                Swap(ref parts[left], ref parts[i]); // backtrack
            }
        }
    }

    void Swap(ref string a, ref string b)
    {
        string temp = a;
        a = b;
        b = temp;
    }
    
    void AddToAddressables(string prefabPath, string type, string trait)
    {
    }

}
