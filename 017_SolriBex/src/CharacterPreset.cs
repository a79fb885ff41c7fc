/*
 * Finds a character preset by parsing each assigned text asset in turn and returning the first
 * whose CharacterIdx matches. Empty slots and unparsable text are logged and skipped.
 */
using SolriBex.DataManagement.Data;
using System.Collections.Generic;
using UnityEngine;

public class CharacterPreset : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private List<TextAsset> presets = new List<TextAsset>();

    /// <summary>
    /// Every call parses the assets again, so each caller gets a fresh object. Its Name is replaced
    /// by the asset name, and null comes back when nothing matches.
    /// </summary>
    public CharacterPresetData GetPreset(int characterIdx)
    {
        Debug.Log($"GetPreset({characterIdx})");
        foreach (var preset in presets)
        {
            if (!preset)
            {
                Debug.LogError($"{gameObject.name}.GetPreset({characterIdx}): empty value found from the presets field. TO BE CLEANED.");
                continue;
            }

            var parsedPreset = CharacterPresetData.Deserialize(preset.text);
            if (parsedPreset == null)
            {
                Debug.Log($"GetPreset({characterIdx}): cannot parse data  ({preset.name}) :  \n" + preset.text);
                continue;
            }
            // When two assets share an index, the one listed first wins.
            if (parsedPreset.CharacterIdx == characterIdx)
            {
                parsedPreset.Name = preset.name;
                return parsedPreset;
            }
        }

        Debug.LogWarning($"GetPreset({characterIdx}): No Preset found on {gameObject.name};");
        return null;
    }

    public void AddPreset(string collection, int characterIdx, CharacterPresetData preset)
    {
        
    }
}
