/*
 * Assembles a character from per-trait ComponentAsset instances, then wires them together once
 * every expected trait has reported ready. A caller lists the trait names to wait for with
 * SetAssetsToLoad, then hands each spawned asset to AddAsset. AddAsset stores the asset by trait
 * and remembers the body's SkinnedMeshRenderer and blend-shape names. It then calls AssetReady at
 * once, or, for a seat-colour asset with a 2D controller, when that controller's init event fires.
 * When the pending list empties, CharacterBuildComplete runs blend-shape overrides, super
 * overrides, shared cloth colliders, VFX, volume checks and runtime utilities in a fixed order,
 * then raises OnCharacterReady. Static helpers normalise NFT attribute names and build folder and
 * file paths for an AssetData from its collection, trait type, gender and original file name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SolriBex.DataManagement;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using System.IO;
using MagicaCloth2;
using Viewer.Utility.Runtime; // MagicaDresser
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Loyalty;
using Debug = UnityEngine.Debug;

#region Assets Manager

namespace SolriBex.Viewer.Manager
{
    /// <summary>
    /// Holds the state of one character at a time: ClearAssets must run before a new set of traits
    /// is loaded, because AddAsset rejects a trait that is already stored.
    /// </summary>
    public class AssetManager: MonoBehaviour
    {
        public const string ART_FOLDER_NAME = "Art";
        public const string CLIP_FOLDER_NAME = "anim";
        public const string PROJECT_ROOT_FOLDER = "_SolriBex";
        public const string PREFABS_FOLDER_ROOT = "Prefabs";
        /// <summary>
        /// Resolves to "_SolriBex/Art/", a path relative to the Unity Assets folder; the collection
        /// helpers below append to it, and CreateFolderIfNotExisting puts Application.dataPath in
        /// front of such paths.
        /// </summary>
        public const string ART_FOLDER = PROJECT_ROOT_FOLDER + "/" + ART_FOLDER_NAME + "/";
        public const string ASSET_SOURCE_PREFAB_FOLDER = "prefab";

        // For editor usage
        private const string ASSET_DIRECTORY = "asset/";
        /// <summary>
        /// Unlike ART_FOLDER, this one includes the "Assets/" prefix, so it is relative to the
        /// project root rather than to the Assets folder.
        /// </summary>
        public const string PROJECT_DIRECTORY = "Assets/" + PROJECT_ROOT_FOLDER  + "/";
        private const string PREFAB_DIRECTORY = PREFABS_FOLDER_ROOT + "/nft_asset/";


        // ===== PROPERTIES =====
        private static readonly string SETTING_FOLDER_NAME = "setting";
        private static readonly string CHARACTER_PRESET_FOLDER = "character_preset";
        private static readonly string RECORDSTUDIO_PRESET_FOLDER = "recordstudio_preset";
        public static readonly string NFT_PREFAB_FOLDER  = "nft_asset";

        private static readonly string PREFAB_SUFFIX = "_main";
        /// <summary>
        /// Appended to the original file name by NftAssetBlendShapeOverrideFile to name the
        /// override .asset file.
        /// </summary>
        private static readonly string BLENDSHAPEOVERRIDE_SUFFIX = "-blendshapeOverride";

        /// <summary>
        /// Normalised names of the traits still awaited; AssetReady removes entries, and the build
        /// completes when the list becomes empty.
        /// </summary>
        [SerializeField]
        private List<string> traitsToLoad = new List<string>();
        /// <summary>
        /// One spawned asset per trait; AddAsset refuses a second entry for the same key.
        /// </summary>
        private Dictionary<TraitType, ComponentAsset> assets = new Dictionary<TraitType, ComponentAsset>();
        /// <summary>
        /// SuperOverride values gathered from each added asset that declares one, then pushed to
        /// all assets by ForceSuperOverrides.
        /// </summary>
        [SerializeField]
        private List<SuperOverride> superOverrides = new List<SuperOverride>();

        // ===== DEBUG PROPERTIES =====
        [Header("===== DEBUG ONLY =====")]
        private DataManager dataManager;
        /// <summary>
        /// Set by AddAsset for the body asset; BlendShapeOverride writes weights on it, so
        /// overrides only take effect after a body has been added.
        /// </summary>
        private SkinnedMeshRenderer bodyRenderer;
        private ComponentAsset bodyAsset;
        /// <summary>
        /// Blend-shape names read from the body renderer; a name's position in this list is the
        /// index passed to SetBlendShapeWeight.
        /// </summary>
        [SerializeField]
        private List<string> blendShapes;
        private ComponentAsset editedAsset;
        /// <summary>
        /// Set only by AddAsset when a seat-colour asset carries a 2D character controller; the
        /// ready flag flips in that controller's init callback.
        /// </summary>
        private bool hasCharacter2DCore, character2DCoreReady;
        /// <summary>
        /// Invoked once for each stored asset near the end of the build, by VolumeOverrideInit.
        /// </summary>
        public Action<ComponentAsset> OnCheckForVolumeOverride;

        /// <summary>
        /// Raised as the last step of CharacterBuildComplete.
        /// </summary>
        public Action OnCharacterReady;
        // ===== NFT DATA =====
        public void SetDataManager(DataManager dataManager)
        {
            this.dataManager = dataManager;
        }

        /// <summary>
        /// Returns null when no asset is stored for the trait, otherwise that asset's Versioning
        /// string.
        /// </summary>
        public string GetAssetVersioning(TraitType traitType) {
            if (!assets.ContainsKey(traitType))
                return null;
            return assets[traitType].Versioning;
            
        }
        

        /// <summary>
        /// Needs SetDataManager to have been called first; the key is lower-cased before the lookup
        /// in GameData.
        /// </summary>
        public AssetData[] GetAssetDatas(string key)
        {
            Debug.Log("GetAssetDatas(" + key + ")");
            key = key.ToLower();
            Debug.Log(dataManager);
            Debug.Log(dataManager.GameData);
            return dataManager.GameData.GetAssetDatas(key);
        }

        AssetData GetAssetDatas(NFTGroup nftGroup, string addressableBaseName) {
            foreach (AssetData data in GetAssetDatas(nftGroup.ToString()))
            {
            }
            return null;
        }

        // ===== CONTENT BUILDER =====
        public void ClearAssets()
        {
            // Must run before the dictionary is cleared, because DepthClear walks assets.Values to
            // destroy each spawned object.
            DepthClear();
            traitsToLoad.Clear();
            assets.Clear();
            superOverrides.Clear();
        }

        void DepthClear()
        {
            foreach (var asset in assets.Values)
            {
                // Entries whose component or GameObject is already gone are skipped with a warning
                // instead of being destroyed again.
                if (asset == null || asset.gameObject == null)
                {
                    UnityEngine.Debug.LogWarning("AssetManager.DepthClear(): Asset or GameObject is null, skipping destruction.");
                    continue;
                }

                asset.Destroy();
            }

            // Once the objects are destroyed, unreferenced resources are unloaded and the GC runs
            // twice, with finalizers awaited in between so objects released by finalizers are
            // reclaimed by the second pass.
            Resources.UnloadUnusedAssets();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Replaces the pending list. Example: {"Long Hair", "None", ""} yields just "long_hair".
        /// Names must equal TraitType.ToString().ToLower() as used in AssetReady, or that entry is
        /// never removed and the build never completes.
        /// </summary>
        public void SetAssetsToLoad(string[] traitTypes)
        {
            traitsToLoad.Clear();

            foreach (var traitType in traitTypes)
            {
                if (string.IsNullOrEmpty(traitType)) continue;
                if (traitType.ToLower() == "none") continue;

                traitsToLoad.Add(traitType.ToLower().Replace(" ", "_"));
            }

            Debug.Log("SetAssetsToLoad(x" + traitsToLoad.Count + "): traitsToLoad: " + string.Join(",", traitsToLoad));
        }

        public void SetEditedAsset(TraitType traitType)
        {
            // Throws KeyNotFoundException if no asset is stored for the trait.
            editedAsset = assets[traitType];
        }

        public void AddAsset(TraitType traitType, ComponentAsset asset)
        {
            // The rename happens before the duplicate check, so even a rejected asset loses its
            // "(Clone)" suffix.
            CleanupAssetName(asset);
            if (assets.ContainsKey(traitType))
            {
                // A rejected duplicate never reaches AssetReady, so it does not tick anything off
                // the pending list.
                Debug.LogError("AddAsset(" + traitType + "): Already exists in assets;");
                return;
            }
            assets.Add(traitType, asset);

            if (asset.SuperOverride != SuperOverride.None)
            {
                Debug.Log("SuperOverride found: " + asset.SuperOverride);
                superOverrides.Add(asset.SuperOverride);
            }

            // Trying to find Mesh Skin Renderer
            if (asset.IsBody)
            {
                if (blendShapes != null)
                    blendShapes.Clear();

                // 1. Check directly on the root GameObject.
                bodyRenderer = asset.GetComponent<SkinnedMeshRenderer>();

                // When the root has no renderer, a single child renderer is taken as is. Among
                // several, the last one whose GameObject name contains "body" wins. The search
                // includes inactive children.
                if (!bodyRenderer)
                {
                    // 2. Only look using the components
                    var renderers = asset.GetComponentsInChildren<SkinnedMeshRenderer>(true);

                    switch (renderers.Length)
                    {
                        case 0:
                            Debug.LogError("No Skinned Mesh found on " + asset.gameObject.name + ";");
                            break;
                        case 1:
                            bodyRenderer = renderers[0];
                            break;
                        default:
                            foreach (var renderer in renderers)
                                if (renderer.gameObject.name.Contains("body"))
                                    bodyRenderer = renderer;
                            break;
                    }

                    if (!bodyRenderer) Debug.LogError("Body Renderer no found on " + asset.gameObject.name + ";");
                }

                // bodyAsset is replaced only when a renderer was found, so a later body asset
                // without one leaves the earlier bodyAsset in place.
                if (bodyRenderer)
                    bodyAsset = asset;

                blendShapes = asset.GetBlendShapes(bodyRenderer);
            }

            // A seat-colour asset holding a TwoDimensionalCharacterController waits for the
            // controller's OnLive2dInitDone event before it reports ready; the return inside stops
            // the immediate AssetReady below.
            if (asset.TraitType == TraitType.SEAT_COLOR)
            {
                var controller2D = asset.gameObject.GetComponentInChildren<TwoDimensionalCharacterController>(true);
                if (controller2D)
                {
                    hasCharacter2DCore = true;
                    character2DCoreReady = false;
                    controller2D.OnLive2dInitDone += () =>
                    {
                        character2DCoreReady = true;
                        AssetReady(TraitType.SEAT_COLOR);
                    };
                    return;
                }
            }
            
            // Uses the asset's own TraitType, not the dictionary key passed in, to tick the
            // pending list.
            AssetReady(asset.TraitType);
        }

        public void AssetReady(TraitType traitType)
        {
            DebugLog("AssetReady(" + traitType + "): traitsToLoad x" + traitsToLoad.Count, false);
            // The enum name is lower-cased to match the normalised entries; List.Remove drops only
            // the first match and does nothing if the trait was not listed. Example: with pending
            // {"seat_color","background"}, AssetReady(SEAT_COLOR) leaves {"background"}, and a
            // later AssetReady(Background) empties the list and starts the build.
            traitsToLoad.Remove(traitType.ToString().ToLower());
            // The build runs every time the list is empty after a removal, including when it was
            // already empty before the call.
            if (traitsToLoad.Count == 0)
            {
                CharacterBuildComplete();
            }
            else
            {
                DebugLog("AssetReady(" + traitType + ") Trait left x" + traitsToLoad.Count + ": " + string.Join(", ", traitsToLoad) + ";", false);
                
            }
        }

        public bool ContainsTrait(TraitType traitType)
        {
            return assets.ContainsKey(traitType);
        }

        // ===== ASSETS METHODS =====
        public List<string> GetBlendShapeNames()
        {
            return blendShapes;
        }
        /// <summary>
        /// Both source helpers delegate to the static path builders further down.
        /// </summary>
        public string GetAssetSourceName(AssetData data)
        {
            return GetSourceFBXFileFromNftAsset(data);
        }

        public string GetAssetSourceFolder(AssetData data)
        {
            return GetSourceFBXFolderFromNftAsset(data);
        }

        public string GetTraitValue(AssetData data)
        {
            // Example: "Long Hair" becomes "long_hair"; then each AssetGender name, prefixed by
            // "_", is removed. Replace is case-sensitive against the lower-cased text, so only
            // enum names spelled in lower case can match.
            string traitValue = OriginalNameToAddressable(data.OriginalName);

            foreach (string genderName in Enum.GetNames(typeof(AssetGender)))
            {
                traitValue = traitValue.Replace("_" + genderName, "");
            }

            return traitValue;
        }

        // ===== BLENDSHAPE OVERRIDES =====
        void BlendShapeOverrideInit()
        {
            // Load from default
            foreach (var traitType in assets.Keys)
            {
                // Traits without override data return null, which SetBlendShapeOverrides ignores.
                SetBlendShapeOverrides(GetBlendShapeOverride(traitType));
            }

        }

        public bool BlendShapeOverrideCheckSettingFileExists(AssetData data)
        {
            string assetSettingFolder = SourceAssetSettingFolder(data);
            string settingFile = NftAssetBlendShapeOverrideFile(data);
            // Application.dataPath ends in "/Assets", so swapping that for "/" gives the project
            // root, and the "Assets/..." setting folder is appended to it. Example: "/proj/Assets"
            // becomes "/proj/", and the file path becomes "/proj/Assets/_SolriBex/Art/...". Every
            // "/Assets" in dataPath is replaced, not only the last one.
            string overrideFilePath = Application.dataPath.Replace("/Assets", "/") + assetSettingFolder + settingFile;
            Debug.Log("BlendShapeOverrideCheckSettingFileExists(" + data.NftCollection + ", " + data.TraitType + ", " + data.TraitValue + "): filePath = " + overrideFilePath + " (Exist = " + File.Exists(overrideFilePath) + ")");
            return File.Exists(overrideFilePath);
        }
        public void SelectBlendShapeOverrideSettingFile(AssetData data)
        {
            string settingFolder = SourceAssetSettingFolder(data);
            string file = NftAssetBlendShapeOverrideFile(data);
            // Unlike the existence check, this path stays project-relative and starts with
            // "Assets/".
            string filePath = settingFolder + file;

            Debug.Log("SelectBlendShapeOverrideSettingFile(" + data.NftCollection + ", " + data.TraitType + ", " + data.TraitValue + "): filePath = " + filePath + ";");
            SelectAssetInProjectWindow(filePath);
        }

        public Dictionary<string, float> GetBlendShapeOverride(TraitType traitType)
        {
            return BlendShapeOverrides(traitType);
        }

        /// <summary>
        /// A null dictionary is ignored; each pair is applied through the same name check as
        /// SetBlendShapeOverride.
        /// </summary>
        public void SetBlendShapeOverrides(Dictionary<string, float> overrides)
        {
            if (overrides == null) return;

            foreach (var blendShape in overrides.Keys)
            {
                SetBlendShapeOverride(blendShape, overrides[blendShape]);
            }
        }

        public void SetBlendShapeOverride(string blendShape, float value)
        {
            BlendShapeOverride(blendShape, value);
        }

        public void SetBlendShapeOverrideSave(AssetData data, Dictionary<string, float> save)
        {
            SaveBlendShapeOverride(data, save);
        }

        // ===== PRIVATE SUB METHOD =====
        private Dictionary<string, float> BlendShapeOverrides(TraitType traitType)
        {
            // Returns null both when the trait has no asset and when the asset has no override
            // data, so callers must handle null.
            if (!assets.ContainsKey(traitType))
            {
                Debug.Log("AssetManager.BlendShapeOverrides(" + traitType + "): No blendshape override found;");
                return null;
            }

            var blendshapeOverrides = assets[traitType].GetBlendShapeOverrideData();

            if (blendshapeOverrides == null)
            {
                Debug.Log("AssetManager.BlendShapeOverrides(" + traitType + "): Override is null.");
            }
            return blendshapeOverrides;
        }

        private void BlendShapeOverride(string blendShape, float value)
        {
            // Unknown names are logged and skipped, so one bad key does not stop the remaining
            // overrides. This needs blendShapes and bodyRenderer, which are set only when a body
            // asset is added.
            if (!blendShapes.Contains(blendShape))
            {
                Debug.LogError("BlendShape name no found: " + blendShape + ";");
                return;
            }

            // The name's index in blendShapes is used as the renderer's blend-shape index, so the
            // list must follow the mesh's order.
            bodyRenderer.SetBlendShapeWeight(blendShapes.IndexOf(blendShape), value);
        }

        private void SaveBlendShapeOverride(AssetData data, Dictionary<string, float> values)
        {
            Debug.Log("SaveBlendShapeOverride(): Editor supported feature only.");
        }

        private void SetBlendShapeOverride(AssetData data, Dictionary<string, float> save)
        {
            Debug.Log("SetBlendShapeOverride(" + data.NftCollection + ", " + data.TraitType + ", " + data.TraitValue + "," + data.Gender + ")");
        }

        // ===== HELPER (EDITOR ONLY) =====
        GameObject PrefabFromGuid(string guid)
        {
            return null;
        }


        // DIRTY PATCHS during testing
        public void DirtyPatchValuesFix(NFTGroup nftCollection, List<NFTAttribute> attributes)
        {
            // For each attributes, do a quick check for empty space detection or unsupported string
            var safeValue = "";
            foreach (var attribute in attributes)
            {
                // Each value is normalised in place. Example: "Rock & Roll" becomes "rock___roll".
                safeValue = OriginalNameToAddressable(attribute.value);
                if (safeValue != attribute.value)
                    attribute.value = safeValue;
            }
        }

        /// <summary>
        /// Turns a display name into a lower-case addressable key by replacing each space, &amp;,
        /// hyphen and apostrophe with an underscore. Example: "Lil' Cap-2" gives "lil__cap_2". A
        /// trailing space is logged as an error but still converted. value must not be null.
        /// </summary>
        public static string OriginalNameToAddressable(string value)
        {
            // Empty space test
            if (value.Length > 0 && char.IsWhiteSpace(value[value.Length-1])) Debug.LogError("Empty Space detected to the end of the name");
            
            if (value.Contains(" ")) value = value.Replace(" ", "_");
            if (value.Contains("&")) value = value.Replace("&", "_");
            if (value.Contains("-")) value = value.Replace("-", "_");
            if (value.Contains("'")) value = value.Replace("'", "_");

            return value.ToLower();
        }
        public void GenderCheckAndFix(NFTGroup nftCollection, List<NFTAttribute> attributes)
        {
            // Returns none when there is no Gender attribute, and then nothing changes. Enum.Parse
            // is case-sensitive and throws on a value that is not an AssetGender name.
            var gender = IncludeGender(attributes);
            if (gender == AssetGender.none)
                return;

            // Background, Gender and PROP values keep their names; every other attribute gets "_"
            // plus the gender name appended, so "cap" becomes "cap_" followed by that name.
            List<string> excludeFromCorrection = new List<string>()
            {
                TraitType.Background.ToString(),
                TraitType.Gender.ToString(),
                TraitType.PROP.ToString()
            };

            foreach (var attribute in attributes)
            {
                if (!excludeFromCorrection.Contains(attribute.trait_type))
                {
                    attribute.value = attribute.value + "_" + gender;
                }
            }
        }

        public void SkinCheckAndFix(NFTGroup nftCollection, List<NFTAttribute> attributes)
        {
            // The Skin attribute supplies the suffix, and only the first SkinColor attribute
            // receives it. Example: Skin "Pale" with SkinColor "blue" gives "blue_pale".
            var skinValue = IncludeSkinColor(attributes);
            if (string.IsNullOrEmpty(skinValue))
                return;

            skinValue = skinValue.ToLower();
            foreach (var attribute in attributes)
            {
                if (attribute.trait_type == TraitType.SkinColor.ToString())
                {
                    attribute.value = attribute.value + "_" + skinValue;
                    return;
                }
            }
        }

        // ===== ADDRESSABLES =====
        public Dictionary<string, string[]> GetHiddenTraits(string collectionStr)
        {
            // Convert name to enum
            NFTGroup collection = NFTGroup.None;
            try
            {
                // The string is upper-cased before parsing, so "hbversions" resolves to
                // HBVERSIONS. Any failure, including a null string throwing inside the try, lands
                // in the catch and returns null.
                collection = (NFTGroup)Enum.Parse(typeof(NFTGroup), collectionStr.ToUpper());
            }
            catch
            {
                Debug.LogError("GetHiddenTraits(" + collectionStr + ") Can't be parsed;");
                return null;
            }

            return GetHiddenTraits(collection);
        }

        public Dictionary<string, string[]> GetHiddenTraits(NFTGroup collection)
        {
            // Call the relevant enum parser
            switch (collection)
            {
                // Only HBVERSIONS has hidden traits: its Gender trait with the values "male" and
                // "female". Every other collection yields null.
                case NFTGroup.HBVERSIONS:
                    Dictionary<string, string[]> _hbVersion = new Dictionary<string, string[]>();
                    _hbVersion.Add(TraitType.Gender.ToString(), new string[] { "male", "female" });
                    return _hbVersion;
                default:
                    Debug.Log("No hidden traits for this collection");
                    return null;
            }
        }

        public void SelectPrefabInProject(NFTGroup nftCollection, string traitType, string traitValue)
        {
        }

        #region ===== HELPER (ADDRESSABLES) =====
        public static string OriginalPrefabDirectory(AssetData data)
        {
            // The source folder already ends with "/", so Combine simply appends "prefab/".
            return System.IO.Path.Combine(GetSourceFBXFolderFromNftAsset(data), "prefab/");
        }

        public static GameObject OriginalPrefab(AssetData data)
        {
            return null;
        }

        public static string OriginalPrefabPath(AssetData data)
        {
            return null;
        }

        public static string OriginalPrefabName(AssetData data)
        {
            return data.OriginalFileName;
        }
        #endregion

        // ===== FILLED CALLBACK FOR COMPONENTASSET =====
        private void CleanupAssetName(ComponentAsset asset)
        {
            // Unity appends "(Clone)" to instantiated objects; this strips it so the name matches
            // the source object's name.
            asset.gameObject.name = asset.gameObject.name.Replace("(Clone)", "");
        }

        #region ===== CHARACTER READY CALLBACKS =====
        public void CharacterBuildComplete()
        {
            Debug.Log("CharacterBuildComplete()");
            // VFX Set GetBodySkinnedMeshes
            foreach (var asset in assets.Values)
            {
                // These callbacks are set before any init step, so code in the assets can query
                // the body's skinned meshes and root during the steps below.
                asset.OnGetBodySkinnedMeshes = GetBodySkinnedMeshes;
                asset.OnGetBodyRoot = GetBodyRoot;
            }

            // The steps run in this fixed order, each over all stored assets or over the body, and
            // OnCharacterReady is raised only after the last one returns.
            BlendShapeOverrideInit();
            ForceSuperOverrides();
            InitPhysic();
            InitVfx();
            VolumeOverrideInit();
            InitRuntimeUtility();

            // Construction complete
            OnCharacterReady?.Invoke();
        }

        #region ===== SUB ROUTINE FOR CHARACTER BUILT =====
        void InitRuntimeUtility()
        {
            // Without a body asset nothing is initialised, because the utilities are searched for
            // on the body and their anchors are resolved from it.
            if (!bodyAsset)
            {
                Debug.LogError("InitRuntimeUtility(): bodyAsset no set. Process aborded.");
                return;
            }

            var utilities = bodyAsset.GetComponentsInChildren<VelreLinUtilityRuntimeBaseControl>(true);

            if (utilities.Length > 0)
            {
                Debug.Log("================= Init RuntimeUtility(): utilities x" + utilities.Length + " =================\n- " + string.Join("\n- ", utilities.Select(a => a.gameObject.name)));
            }
            else
            {
                Debug.Log("================= Init RuntimeUtility(): no utility found in " + bodyAsset.gameObject.name + " =================");
            }


            foreach (var utility in utilities)
            {
                // Both transform callbacks share one resolver that maps the insert type's name to
                // an anchor on the body; they are assigned before Init is called.
                utility.OnGetTransform1 = AssignTransformToRuntimeUtility;
                utility.OnGetTransform2 = AssignTransformToRuntimeUtility;
                utility.Init();
            }
        }

        Transform AssignTransformToRuntimeUtility(VelreLinUtilityRuntimeBaseControl.InsertType type)
        {
            // None means no anchor; any other type is looked up on the body by its enum name.
            if (type == VelreLinUtilityRuntimeBaseControl.InsertType.None)
                return null;

            return bodyAsset.GetAnchorTransform(type.ToString());
        }

        private void VolumeOverrideInit()
        {
            foreach (var asset in assets.Values)
            {
                OnCheckForVolumeOverride?.Invoke(asset);
            }
        }

        SkinnedMeshRenderer[] GetBodySkinnedMeshes()
        {
            if (!bodyAsset)
                return null;

            // Requires a MagicaDresser somewhere under the body, inactive children included.
            return bodyAsset.GetComponentInChildren<MagicaDresser>(true).SkinnedMeshRenderers;
        }

        GameObject GetBodyRoot()
        {
            if (!bodyAsset)
                return null;

            return bodyAsset.gameObject;
        }

        void ForceSuperOverrides()
        {
            foreach (var asset in assets.Values)
            {
                // Every asset receives the full list gathered from all assets, not just its own
                // override.
                asset.ForceSuperOverrides(superOverrides);
            }
        }

        /// <summary>
        /// Runs PhysicInit on each asset and pools their MagicaCloth colliders without duplicates,
        /// then gives the pooled list to every asset so cloth on one asset can collide with
        /// colliders from another. Example: a body with colliders {A,B} and a hat with {B,C} give
        /// every asset {A,B,C}.
        /// </summary>
        void InitPhysic()
        {
            // Get All Colliders
            var colliders = new List<ColliderComponent>();
            foreach (var asset in assets.Values)
            {
                asset.PhysicInit();

                var assetColliders = asset.GetMagicaClothColliders();
                if (assetColliders != null)
                {
                    foreach (var collider in assetColliders)
                    {
                        if (!colliders.Contains(collider))
                            colliders.Add(collider);
                    }
                }
            }

            // With no colliders at all, the assignment pass is skipped.
            if (colliders == null || colliders.Count == 0)
            {
                Debug.Log("InitPhysic(): no collider found.");
                return;
            }

            foreach (var asset in assets.Values)
            {
                Debug.Log(asset.gameObject.name);
                asset.AssignMagicaClothColliders(colliders);
                asset.RemoveIgnoreColliders();
            }
        }

        void InitVfx()
        {
            foreach (var asset in assets.Values)
            {
                asset.OnGetBodySkinnedMeshes = GetBodySkinnedMeshes;
                asset.VfxInit();
            }
        }

        // ===== SUB METHODS =====

        AssetGender IncludeGender(List<NFTAttribute> attributes)
        {
            foreach (var attribute in attributes)
            {
                if (attribute.trait_type == TraitType.Gender.ToString())
                {
                    return (AssetGender)Enum.Parse(typeof(AssetGender), attribute.value);
                }
            }

            return AssetGender.none;
        }
        string IncludeSkinColor(List<NFTAttribute> attributes)
        {
            foreach (var attribute in attributes)
            {
                // Only the first Skin attribute is used; null means SkinCheckAndFix adds no
                // suffix.
                if (attribute.trait_type == TraitType.Skin.ToString())
                {
                    return attribute.value;
                }
            }

            return null;
        }
        #endregion
        #endregion

        #region ===== EDITOR ONLY API METHODS ============================================================================
        // ===== SELECT PROJECT IN UNITY PROJECT EDITOR =====
        public void SelectFolderSourceInProject(string folder)
        {
            folder = folder.TrimStart('/').TrimEnd('/');
        }

        public void SelectPrefabSourceInProject(string folder, string file)
        {
            string[] errorCheck = folder.Split('/');
            if (errorCheck[errorCheck.Length - 1] != ASSET_SOURCE_PREFAB_FOLDER)
                folder += "prefab/";

            string pathInProject = folder.TrimStart('/').TrimEnd('/') + "/" + file + ".prefab";
        }

        // =====  HELPER ===============================================
        public static void SelectAssetInProjectWindow(string fullPath, System.Action<string> onError = null)
        {
        }


        // ======================================================
        #region === NEW ASSET LOADER

        public void BackgroundAssetState(bool state)
        {
            // Warns and returns when no background asset is stored.
            if (!assets.ContainsKey(TraitType.Background))
            {
                Debug.LogWarning("BackgroundAssetState(" + state + ")");
                return;
            }

            assets[TraitType.Background].gameObject.SetActive(state);
        }

        public ComponentAsset GetBodyAsset()
        {
            return bodyAsset;
        }

        #region CHARACTER PRESET

        public static string CollectionCharacterPresetFolder(NFTGroup collection, bool createIfNoExisting = false)
        {
            Debug.Log("CollectionCharacterPresetFolder(" + collection + ", " + createIfNoExisting +")");
            // Example: HBVERSIONS gives "_SolriBex/Art/HBVERSIONS/setting/character_preset/",
            // relative to the Assets folder.
            var presetFolder = CollectionSettingFolder(collection) + CHARACTER_PRESET_FOLDER + "/";
            if (createIfNoExisting)
                CreateFolderIfNotExisting(presetFolder);

            return presetFolder;
        }

        public static string CollectionRecordStudioPresetFolder(NFTGroup collection, bool createIfNoExisting = false)
        {
            Debug.Log("CollectionCharacterPresetFolder(" + collection + ", " + createIfNoExisting +")");
            var presetFolder = CollectionSettingFolder(collection) + RECORDSTUDIO_PRESET_FOLDER + "/";
            if (createIfNoExisting)
                CreateFolderIfNotExisting(presetFolder);

            return presetFolder;
        }

        static void CreateFolderIfNotExisting(string folder)
        {
            // The folder is relative to Assets, so Application.dataPath goes in front;
            // Directory.CreateDirectory also creates any missing parent folders.
            var fullPath = Application.dataPath + "/" + folder;
            if (!Directory.Exists(fullPath))
            {
                Directory.CreateDirectory(fullPath);
                Debug.LogWarning("New folder Created: " + fullPath);
            }
        }
        #endregion
        #region COLLECTION

        public static string CollectionSettingFolder(NFTGroup collection)
        {
            Debug.Log("CollectionSettingFolder(" + collection + ")");
            // Gives e.g. "_SolriBex/Art/HBVERSIONS/setting/" with the collection in upper case.
            return ART_FOLDER + collection.ToString().ToUpper() + "/" + SETTING_FOLDER_NAME + "/";
        }


        public static string CollectionAnimationFolder(NFTGroup collection)
        {
            Debug.Log("CollectionSettingFolder(" + collection + ")");
            // Example: HBVERSIONS gives "_SolriBex/Art/HBVERSIONS/anim/".
            return ART_FOLDER + collection.ToString().ToUpper() + "/" + CLIP_FOLDER_NAME + "/";
        }

        /// <summary>
        /// Same result as SourceAssetSettingFolder: the asset's source folder plus "setting/",
        /// starting with "Assets/".
        /// </summary>
        public static string CollectionSettingFolder(AssetData data)
        {
            Debug.Log("SourceAssetSettingFolder(" + data.NftCollection + ", " + data.TraitType + ", " + data.TraitValue + ")");
            return GetSourceFBXFolderFromNftAsset(data) + SETTING_FOLDER_NAME + "/";
        }
        #endregion

        #region SOURCE ASSET

        public static string SourceAssetSettingFolder(AssetData data)
        {
            Debug.Log("SourceAssetSettingFolder(" + data.NftCollection + ", " + data.TraitType + ", " + data.TraitValue + ")");
            return GetSourceFBXFolderFromNftAsset(data) + SETTING_FOLDER_NAME + "/";
        }

        public static string NftAssetBlendShapeOverrideFile(AssetData data)
        {
            var allowEmptyTrait = data.TraitValue;

            // Example: the original file "hbversions_background_sky" gives
            // "hbversions_background_sky-blendshapeOverride.asset".
            return GetSourceFBXFileFromNftAsset(data) + BLENDSHAPEOVERRIDE_SUFFIX + ".asset";
        }

        public static string GetSourceFBXFileFromNftAsset(AssetData data)
        {
            return data.OriginalFileName;
        }

        static string GetSourceFBXFolderFromNftAsset(AssetData data)
        {
            Debug.Log("GetSourceFBXFolderFromNftAsset(" + data.NftCollection + ", " + data.TraitType + ", " + data.TraitValue + ")");

            // Builds "Assets/_SolriBex/Art/<collection>/asset/<trait in lower case>/", plus
            // "<gender>/" when a gender is set; the collection keeps its enum casing.
            var folder = "Assets/_SolriBex/Art/" + data.NftCollection.ToString() + "/" + "asset/" + data.TraitType.ToString().ToLower() + "/" + (data.Gender == AssetGender.none?"":data.Gender.ToString() + "/");
            Debug.Log(folder);

            string fixedName = "";
            // The lower-case "<collection>_<trait>" prefix is stripped from the file name to get
            // the asset's own folder. Example: HBVERSIONS, Background and
            // "hbversions_background_sky" give "sky", so the result ends in ".../background/sky/".
            // The second branch handles a prefix without a trailing underscore:
            // "hbversions_backgroundsky" gives "sky". Both Contains checks are case-sensitive.
            string test = data.NftCollection.ToString().ToLower() + "_" + data.TraitType.ToString().ToLower();
            if (data.OriginalFileName.Contains(test + "_"))
            {
                Debug.Log(">>>>>>>>>>>>> Default case detected.");
                fixedName = data.OriginalFileName.Replace(test + "_", "");
            }
            else if (data.OriginalFileName.Contains(test))
            {
                Debug.Log(">>>>>>>>>>>>> LP Knight case detected.");
                fixedName = data.OriginalFileName.Replace(test, "");
            }
            else
            {
                Debug.LogError("couldn't process");
            }
            Debug.Log(fixedName);

            // Remove unncecessary Gender flag
            if (data.Gender != AssetGender.none)
            {
                // The lower-case "_<gender>" tag is removed from the folder name, since the gender
                // already has its own folder level above it.
                fixedName = fixedName.Replace("_" + data.Gender.ToString().ToLower(), "");
            }

            folder = folder + fixedName + "/";
            Debug.Log("folder = " + folder + ";");
            return folder;
        }


        #endregion

        #region ASSET LOADER
        public GameObject GetCurrentObject(TraitType traitType)
        {
            // Logs an error and returns null when the trait has no stored asset.
            if (!assets.ContainsKey(traitType))
            {
                Debug.LogError("AssetManager.GetCurrentObject(" + traitType + ") : assets doesn't content matching key.");
                return null;
            }
            return assets[traitType].gameObject;
        }
        #endregion

        //  ALL BY TRAIT TYPE === USES DataManager / GetFileByTraitType 

        // NAME / SOURCE FROM FBX === USES BUILD / ADDRESSABLES ASSET

        // ==================================================================================================
        // ==================================================================================================
        // USING ADDRESSABLES (TEST)

        public static string NftPrefabFolder()
        {
            // Gives "_SolriBex/Prefabs/nft_asset/", relative to the Assets folder.
            return  PROJECT_ROOT_FOLDER + "/"  + PREFABS_FOLDER_ROOT + "/" + NFT_PREFAB_FOLDER + "/";
        }

        public static string NftPrefabFolder(NFTGroup collection)
        {
            // Here the collection is lower-cased, e.g. "_SolriBex/Prefabs/nft_asset/hbversions/".
            return NftPrefabFolder() + collection.ToString().ToLower() + "/";
        }

        public static AssetData[] GetAssetDataFromFBXName(string baseName) {
            // Example: "HBVERSIONS_Background_Sky_MDL_FIN" becomes "hbversions_background_sky".
            // Matching then keeps every AssetData whose lower-cased original file name contains
            // that text, so a short base name can match several entries.
            baseName = baseName.ToLower().Replace("_mdl_fin","").Replace("_rig_fin","");

            var collection = GetCollectionAssetsDataFromBaseName(baseName);
            if (collection == null)
            {
                Debug.LogError("Unsupported NFT collection: " + baseName);
                return null; // No matching collection found
            }

            // Build collection of eventual matches
            List<AssetData> matches = new List<AssetData>();
            
            foreach (var data in collection)
            {
                if (data.OriginalFileName.ToLower().Contains(baseName))
                    matches.Add(data);
            }

            if (matches.Count == 0)
            {
                Debug.LogError("No matching AssetData for '" + baseName + "', contact @Alex for more info.");
                return null;
            }

            return matches.ToArray();
        }

        private static AssetData[] GetCollectionAssetsDataFromBaseName(string baseName)
        {
            return GetCollectionAssetsDataFromCollection(GetNFTCollection(baseName));
        }

        private static AssetData[] GetCollectionAssetsDataFromCollection(NFTGroup collection) {
            // A fresh DataManager is loaded from the project data folder on every call, so this
            // static path needs no instance of this class.
            var dataManager = new DataManager();
            dataManager.LoadData("Assets/_SolriBex/Resources/data/", null);
            return dataManager.GameData.GetAssetDatas(collection.ToString());
        }

        static string GetNftTraitType(string fbxName)
        {
            // Example: for "background_sky", the first segment "background" matches
            // TraitType.Background in lower case, so "Background" is returned. An unmatched
            // segment is returned lower-cased, and a name without an underscore returns null.
            var split = fbxName.Split("_");
            if (split.Length <= 1)
            {
                Debug.LogError("FBX file name too short to be parsed: can't even try to read the TraiType from name");
                return null;
            }

            // Do we currently handle this TraitType?
            foreach (var type in Enum.GetValues(typeof(TraitType)))
            {
                if (split[0] == ((TraitType)type).ToString().ToLower())
                    return ((TraitType)type).ToString();
            }

            return split[0].ToLower();
        }

        public static NFTGroup GetNFTCollection(string baseName) {
            // Directories are dropped, and the text before the first underscore is upper-cased.
            // Example: "path/hbversions_background_sky" gives HBVERSIONS; an unknown prefix logs
            // an error and returns NFTGroup.None.
            string collection = Path.GetFileName(baseName).Split('_')[0].ToUpper();
            try {
                return (NFTGroup) Enum.Parse(typeof(NFTGroup), collection);
            }
            catch {
                Debug.LogError("Not able to find matching NFTGroup in " + collection + " from " + baseName + ".");
            }
            return NFTGroup.None;
        }

        #endregion
        #endregion

        void DebugLog(object log, bool isError = false)
        {
        }

    }


}
#endregion
