/*
 * Applies character presets by editing materials under a character's hierarchy. GetPreset fetches
 * preset data from a CharacterPreset component for a token index. ApplyPreset then matches each
 * material override against the materials collected by GetMaterials and writes the parsed value
 * through a SolriBexShaderData. No state is kept between calls.
 */
using UnityEngine;
using System.Collections.Generic;
using SolriBex.DataManagement.Enum;
using SolriBex.DataManagement.Data;

namespace SolriBex.Viewer.Manager
{
    public class CharacterManager
    {
        public void Init()
        {
        }

        #region Presets

        /// <summary>
        /// Searches inactive children too, and returns null with a warning when no CharacterPreset
        /// exists under the root.
        /// </summary>
        public CharacterPresetData GetPreset(GameObject goCharacterRoot, int nftIdx)
        {
            CharacterPreset characterPreset = goCharacterRoot.GetComponentInChildren<CharacterPreset>(true);
            if (!characterPreset) { Debug.LogWarning($"CharacterPreset no found"); return null; }

            return characterPreset.GetPreset(nftIdx);
        }

        /// <summary>
        /// Builds a key from the enum name and the index: an enum value named Alpha with index 12
        /// gives "Alpha_12".
        /// </summary>
        string PresetName(NFTGroup collection, int characterIdx)
        {
            return collection.ToString() + "_" + characterIdx.ToString();
        }

        public void AddNewPreset(NFTGroup collection, int characterIdx, string originalPrefabName, System.Action<string> onError)
        {
        }

        public void ApplyPreset(GameObject goRoot, CharacterPresetData preset)
        {
            string logPrefix = "<color=magenta>ApplyPreset(" + goRoot.name + ", " + preset.Name + ")</color> : ";
            Debug.Log(logPrefix + "START");

            List<Material> materials = GetMaterials(goRoot);

            SolriBexShaderData shaderData = new SolriBexShaderData();

            foreach (var item in preset.Overrides)
            {
                Debug.Log(logPrefix + item.DataType.ToString() + "." + item.SettingName + ";");

                if (item.DataType != CharacterPresetDataType.MaterialSetting) { continue; }

                bool matFound = false;
                foreach (Material mat in materials)
                {
                    // Matching uses Contains rather than equality because materials read through
                    // Renderer.materials are per-renderer instances whose names carry an added
                    // suffix; a short AssetName can therefore also match longer names.
                    if (!mat.name.Contains(item.AssetName)) { continue; }

                    matFound = true;

                    Debug.Log(logPrefix + "Material FOUND: " + mat.name);

                    // _RenderQueue is not a shader property, so it is written to
                    // Material.renderQueue before the HasProperty check can reject it.
                    if (item.SettingName == "_RenderQueue")
                    {
                        mat.renderQueue = int.Parse(item.Value);
                        break;
                    }

                    if (!mat.HasProperty(item.SettingName))
                    {
                        Debug.LogError(logPrefix + item.SettingName + " property no found on " + mat.name + ";");
                        // This break and the one after the switch stop at the first material whose
                        // name matches, so each override changes at most one material, and a
                        // missing property is not retried on later matches.
                        break;
                    }

                    // Float values are parsed with the invariant culture, so "0.5" reads the same
                    // whatever the machine's decimal separator.
                    switch (item.SettingType)
                    {
                        case "float":
                            shaderData.SetProperty(mat, item.SettingName, float.Parse(item.Value, System.Globalization.CultureInfo.InvariantCulture));
                            break;

                        case "int":
                            shaderData.SetProperty(mat, item.SettingName, int.Parse(item.Value));
                            break;

                        default:
                            Debug.Log(logPrefix + "Unhandled type: " + item.SettingType + ". Contact @Jordan;");
                            break;
                    }

                    break;
                }


                if (!matFound) { Debug.Log(logPrefix + "Material NO found: " + item.AssetName + ";"); }
            }

            Debug.Log(logPrefix + " >> END");
        }


        /// <summary>
        /// Collects every material slot of every renderer under the root, inactive ones included,
        /// so duplicates are possible. Reading Renderer.materials gives instanced copies, so
        /// ApplyPreset edits those instances rather than shared material assets.
        /// </summary>
        List<Material> GetMaterials(GameObject goRoot)
        {
            List<Material> materials = new List<Material>();
            Renderer[] meshes = goRoot.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer mesh in meshes)
            {
                materials.AddRange(mesh.materials);
            }
            return materials;
        }

        #endregion

    }
}
