using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UniCam;
using Cysharp.Threading.Tasks;
using VelreLin.Factory;
using Animancer;
using TMPro;
using UnityEngine.Rendering;
using UnityEngine.Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelreLin.Utility.GoogleSheet;
using VelreLin.Shader.Shadow;
using DreamTeamMobile;

using static VelreLin.Extension.GeneralExtension;
using Sirenix.Utilities;
using DG.Tweening;
using SolriBex.Build;
using SolriBex.DataManagement;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Data.Model;
using SolriBex.DataManagement.Enum;
using SolriBex.EnvironmentManagement;
using SolriBex.Viewer.DataManagement.Data;
using SolriBex.Viewer.DataManagement.Enum;
using Loyalty;
using static uLipSync.TargetBlendShapeNameListLoader;
using static VelreLin.Utility.GoogleSheet.CSVParser;

namespace SolriBex.Viewer.Manager
{
    // This bunch of code is messy and no structured at all. Needs a proper rework and refactoring.
    public class ViewerManager : MonoBehaviour
    {
        /// <summary>
        /// When set, AsyncInitComplete removes the login screen once start-up finishes, but only
        /// while running inside the Unity editor.
        /// </summary>
        [Header("=== Admin Setting ===")]
        [SerializeField] bool destroyLoginIfEditor;

        #region CACHE MANAGER

        /// <summary>
        /// Object that receives the ViewerManagerUI component in UIInit; UIInit cannot run without
        /// it.
        /// </summary>
        [Header("=== UI ===")]
        [SerializeField] GameObject goUIManagerRoot;
        /// <summary>
        /// Canvas handed to ui.Init at the end of UIInit, after all UI callbacks have been bound.
        /// </summary>
        [SerializeField] Canvas uiCanvas;

        /// <summary>
        /// spawnPoint is the parent of the built character: emotion, lipsync and shader calls
        /// search its children for the character controller, and the asset builder receives it as
        /// its spawn point.
        /// </summary>
        [Header("Scene Settings")]
        [SerializeField] Transform spawnPoint;
        /// <summary>
        /// Optional prefab; GraphicInit instantiates it and initializes its ShadowManager, or just
        /// logs when it is empty.
        /// </summary>
        [SerializeField] GameObject goShadowManagerPrefab;

        // Editor only Feature
        public Button btnToggleVisibility;
        /// <summary>
        /// Text targets for InternalOnSetAssetInformation: this one lists the traits the builder
        /// found, assetInformationError lists the requested traits that were not found. Both stay
        /// untouched when assetInformation is unassigned.
        /// </summary>
        public TextMeshProUGUI assetInformation;
        public TextMeshProUGUI assetInformationError;
        /// <summary>
        /// Objects switched on or off together by btnToggleVisibility through OnToggleVisibility.
        /// </summary>
        public List<GameObject> toHideOnToggle;

        // Scripts reference
        ViewerManagerUI ui;
        /// <summary>
        /// Manager references here are filled in ManagersInit, except ui (UIInit), dataManager
        /// (DataInit), recordStudioManager (RecordingStudioInit) and shadowManager (GraphicInit,
        /// only when its prefab is set); code must not use one before the step that creates it has
        /// run.
        /// </summary>
        AmbienceManager ambience;
        AnimationManager animation;
        AssetBundleManager assetBundle;
        AssetBuilder assetBuilder;
        AssetManager assetManager;
        BackgroundManager background;
        BlockchainManager blockchainManager;
        CameraManager cameraManager;
        CharacterManager characterManager;
        CollectionManager collectionManager;
        DataManager dataManager;
        DojoCameraManager dojoCamManager;
        GitManager git;
        GraphicManager graphic;
        JsonToServer jsonToServer;
        NftManager nftManager;
        RecordStudioManager recordStudioManager;
        ServerManager server;
        ShadowManager shadowManager;
        UserManager userManager;
        WWWLoaderFactory wwwLoader;
        LipsyncPreviewManager lipsyncPreviewManager;
        DllEnabler dllEnabler;

        // Variables
        CharacterUpdateType characterUpdateType;
        Dictionary<string, string> addressables; // Key: address group name, value: FULL PATH asset reference | GetModelRuntimePath()
        /// <summary>
        /// Persisted preferences (collection, NFT ID, JSON and prefab sources, credentials); loaded
        /// in ManagersInit and written back through SaveUserPref after each change.
        /// </summary>
        UserPref userPref;
        /// <summary>
        /// Preset of the active collection, replaced by SetCollection with whatever
        /// collectionManager.LoadData returns; SetCollection stops early when that is null. Shader,
        /// camera and dojo settings are read from it.
        /// </summary>
        [SerializeField] CollectionData collectionData;
        /// <summary>
        /// Current visibility of toHideOnToggle; Init sets it to true, so the first button press
        /// hides those objects.
        /// </summary>
        bool visibilityToggle;

        /// <summary>
        /// Tells AssignAssetToCharacter whether a build comes from loading a whole NFT, where trait
        /// choices are copied into the UI, or from editing a single asset in the UI, where the UI
        /// already holds the choices.
        /// </summary>
        private enum CharacterUpdateType
        {
            WholeBody,
            SingleAsset
        }
        #endregion

        #region VIEWER_ASYNC_INITIALIZATION

        [Header("======= Async Viewer Initialization =======")]
        [SerializeField] int frameBetweenEachStep = 1;
        /// <summary>
        /// Frame number at which Update may start the next step; it starts at 0, so the first step
        /// runs on the first enabled Update. Example: with frameBetweenEachStep = 1 and a step
        /// started at frame 10, the next may start at frame 11 at the earliest, and only once the
        /// step has completed.
        /// </summary>
        int nextFrameStep;

        /// <summary>
        /// Step most recently started; ProcessNextStepInit increments it before dispatching, so it
        /// equals START only before the first step.
        /// </summary>
        [SerializeField] LoadingStep currentLoadingStep;

        /// <summary>
        /// Declaration order is the execution order, because ProcessNextStepInit walks it with ++.
        /// START and AsyncInitComplete bound the sequence; a new value needs a matching switch
        /// case, and InitializationProgressLog derives its total from the value count.
        /// </summary>
        private enum LoadingStep
        {
            START,
            Managers,
            UIInit,
            Addressable,
            CameraInit,
            AssetManagerInit,
            AssetBundleBInit,
            AssetBuilderInit,
            GitInit,
            AmbienceInit,
            AnimationInit,
            BlockChainInit,
            GaphicInit,
            NftInit,
            DataInit,
            RecordingStudioInit,
            ServerInit,
            SetDefaultValue,
            CoreReady,
            AsyncInitComplete
        }
        #endregion

        #region VIEWER_MANAGER_UI_REPORT

        /// <summary>
        /// Shows the logged-in name and access level in the UI; used after login, after logout and
        /// when defaults are set.
        /// </summary>
        void SetUser(string username, UserAccess userAccess) => ui.SetUser(username, userAccess);

        #endregion

        #region TOOL

        /// <summary>
        /// Converts CSV text into an indented JSON string shaped as an object with a single data
        /// array, holding whatever CSVParser.ParseCSV builds from the lines. Used for downloaded
        /// asset data sheets and for the user login sheet.
        /// </summary>
        public string CSVToJson(string csvText)
        {           
            // The CRLF pair is listed first so Split treats a Windows line ending as one break
            // rather than two; None keeps empty lines, such as the empty entry after a trailing
            // newline.
            string[] lines = csvText.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            JArray jArray = new CSVParser().ParseCSV(lines);

            // Create a new JSON object
            JObject jsonObject = new JObject();
            jsonObject.Add("data", jArray);

            // Serialize the JSON object to a string
            return JsonConvert.SerializeObject(jsonObject, Formatting.Indented);
        }
        #endregion

        #region VIEWER_MANAGER

        /// <summary>
        /// Switches the viewer to a collection: stores the choice, clears the scene, points the
        /// builder at the collection and loads its preset. With no preset, onError receives the
        /// message and onComplete is not called, which leaves start-up unfinished when called from
        /// AsyncInitComplete. Otherwise the UI gets NFT and pre-order counts, the pre-order
        /// calendar and dojo camera data, and SetCollectionData applies the preset's camera values
        /// before onComplete runs.
        /// </summary>
        async UniTask SetCollection(SolriBex.DataManagement.Enum.NFTGroup collection, Action onComplete = null, Action<string> onError = null)
        {
            Debug.Log($"SetCollection({collection})");
            userPref.Collection = collection;
            SaveUserPref();
            // Clear runs after saving so the previous collection's assets, background and camera
            // state are gone before the new collection's data is applied.
            Clear();

            userPref.Collection = collection;
            assetBuilder.SetCollection(collection);

            collectionData = collectionManager.LoadData(collection);

            if (collectionData == null)
            {
                string commentLog = $"SetCollection({collection}): This collection has not been fully integrated. The Collection preset is missing. Process aborted.";
                Debug.LogError(commentLog);
                onError?.Invoke(commentLog);
                return;
            }
            Debug.Log($"collectionData >> BaseTextureColor: {collectionData.ShaderSetting.BaseTextureColor}");
            ui.SetCollection(collection);
            ui.SetTotalLocalNFT(nftManager.GetTotalLocal(collection));
            ui.SetTotalPreOrder(dataManager.GameData.GetPreOrderDatas(collection).Length);
            ui.SetCalendar(dataManager.GameData.GetPreOrderDatas(collection), dataManager.GameData.GetPreOrderLastUpdate(collection));
            Debug.Log($"{userPref.Collection} // {userPref.NFtId}");
            ui.SetDojoCameraData(collectionData);
            ui.SetDojoCameraToDefault();
            SetCollectionData(collectionData);
            onComplete?.Invoke();
        }

        /// <summary>
        /// Flips visibilityToggle and applies it to every object in toHideOnToggle, so all of them
        /// end up in one shared state whatever their individual state was before.
        /// </summary>
        void OnToggleVisibility()
        {
            visibilityToggle = !visibilityToggle;
            foreach (var item in toHideOnToggle)
            {
                item.SetActive(visibilityToggle);
            }
        }

        /// <summary>
        /// Resets the loaded assets, background and camera and empties the UI's ambience, asset
        /// inspector and server panels. Also given to the asset builder as OnClearAsset, so the
        /// builder can wipe the scene itself.
        /// </summary>
        void Clear()
        {
            assetManager.ClearAssets();
            background.Clear();
            cameraManager.Clear();
            ui.AmbienceClear();
            ui.SetAssetData(null);
            ui.ServerDataClear();
        }

        /// <summary>
        /// Returns a new dictionary built in trait-priority order. Example: priority [Body, Head]
        /// and keys hat, Head, Body, arm give Body, Head, arm, hat: listed traits first by list
        /// position, then the rest alphabetically ignoring case. Duplicate names in traitsPriority
        /// make the comparer's ToDictionary throw.
        /// </summary>
        public static Dictionary<string, string> OrderAssetsByTraitPriority(Dictionary<string, string> assets, string[] traitsPriority)
        {
            var traitPriorityComparer = new TraitPriorityComparer(traitsPriority);

            return assets
                .OrderBy(x => x.Key, traitPriorityComparer)
                .ToDictionary(x => x.Key, x => x.Value);
        }


        /// <summary>
        /// Priority lookup uses the dictionary's default case-sensitive comparer while the fallback
        /// ordering ignores case, so a key written body is not matched by Body in the list and is
        /// sorted among the unlisted keys.
        /// </summary>
        private class TraitPriorityComparer : IComparer<string>
        {
            /// <summary>
            /// Maps each trait name to its index in the priority array; a lower index sorts
            /// earlier.
            /// </summary>
            private readonly Dictionary<string, int> _priorityMap;

            public TraitPriorityComparer(string[] traitsPriority)
            {
                // Build a mapping for O(1) lookup
                _priorityMap = traitsPriority
                    .Select((trait, index) => new { trait, priority = index })
                    .ToDictionary(x => x.trait, x => x.priority);
            }

            /// <summary>
            /// A negative result puts x first. Listed keys precede unlisted ones, so with priority
            /// [Body], Compare of Body and arm returns -1 even though arm is alphabetically
            /// earlier.
            /// </summary>
            public int Compare(string x, string y)
            {
                bool xInPriority = _priorityMap.TryGetValue(x, out int xIndex);
                bool yInPriority = _priorityMap.TryGetValue(y, out int yIndex);

                if (xInPriority && yInPriority)
                {
                    // Both are in priority list, compare their positions
                    return xIndex.CompareTo(yIndex);
                }
                else if (xInPriority)
                {
                    // Only x is in priority list, so it should come first
                    return -1;
                }
                else if (yInPriority)
                {
                    // Only y is in priority list, so it should come first
                    return 1;
                }
                else
                {
                    // Neither x nor y in priority list, sort alphabetically
                    return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
                }
            }
        }

        void AssetLoaded(ComponentAsset asset)
        {
        }

        void InternalSaveAmbiencePreset()
        {
            var data = ui.GetAmbienceData(); // editor data
            var body = background.GetRoot().GetComponentInChildren<ComponentAsset>(true);
            Debug.LogError("Editor supported feature only.");
        }

        /// <summary>
        /// Merges the dojo camera values from the dojo panel into the collection data the UI holds,
        /// then saves the combined preset through the collection manager.
        /// </summary>
        void InternalPrepareForSaveData()
        {
            Debug.Log($"InternalPrepareForSaveData()");

            var uiData = ui.GetUiCollectionData();
            var dojoData = ui.GetDojoCameraData();

            uiData.DojoCameraData = dojoData.DojoCameraData;
                                        
            collectionManager.SaveData(uiData);
        }

        /// <summary>
        /// Matches the requested name against NFTGroup names ignoring case, so livingteddy selects
        /// LivingTeddy; a name with no match does nothing. The LivingTeddy collection enables the
        /// Live2D assemblies before its data is loaded.
        /// </summary>
        async void InternalOnSetCollection(string collection)
        {
            collection = collection.ToLower();
            foreach (NFTGroup nftType in Enum.GetValues(typeof(NFTGroup)))
            {
                if (nftType.ToString().ToLower() == collection)
                {
                    if(nftType == NFTGroup.LivingTeddy)
                        dllEnabler.EnableLive2DDll();
                    await SetCollection(nftType);
                    break;
                }
            }

        }

        /// <summary>
        /// Loads one asset into the inspector. A null asset clears the inspector and stops;
        /// otherwise the asset is tagged with the current collection and trait value, shown, marked
        /// as the edited asset, and the Characters tab is brought forward with its blend shape,
        /// shader and animation override data. An unknown trait type stops after the inspector is
        /// filled, with an error logged.
        /// </summary>
        void InternalOnRefreshAssetSetting(AssetData assetData)
        {
            if (assetData != null)
            {
                assetData.NftCollection = userPref.Collection;
                assetData.TraitValue = assetManager.GetTraitValue(assetData);
            }

            // Runs before the null check so passing null empties the inspector.
            ui.SetAssetData(assetData);

            if (assetData == null)
            {
                return;
            }

            if (!assetManager.ContainsTrait(assetData.TraitType))
            {
                Debug.LogError($"No asset found for:{assetData.TraitType};");
                return;
            }
            assetManager.SetEditedAsset(assetData.TraitType);

            ui.ForceTab(UISectionType.Characters);

            ui.SetBlendShapesName(assetManager.GetBlendShapeNames());
            ui.SetBlendShapeOverride(assetManager.GetBlendShapeOverride(assetData.TraitType));
            // Shader data is read from the object currently loaded for this trait in the active
            // collection, alongside the collection preset's shader settings.
            ui.SetShaderShaderOverride(collectionManager.Data.ShaderSetting, graphic.GetShaderData(collectionData.Collection, assetManager.GetCurrentObject(assetData.TraitType)));

            ui.SetInspectorAnimationFolder(animation.GetAnimDirectory(userPref.Collection));
            ui.SetInspectorOverrideClipList(animation.GetExistingOverrideClip(userPref.Collection, assetData.TraitType, assetData.OriginalFileName));
            // The stored blend shape overrides for this trait are applied to the asset as well, so
            // the preview matches what the inspector lists.
            assetManager.SetBlendShapeOverrides(assetManager.GetBlendShapeOverride(assetData.TraitType));
        }

        /// <summary>
        /// Enum.Parse here is case-sensitive and throws when the name is not an NFTGroup member,
        /// unlike InternalOnSetCollection which matches ignoring case.
        /// </summary>
        int InternalOnGetTotalNft(string collection)
        {
            return BlockchainManager.TotalNft((NFTGroup)Enum.Parse(typeof(NFTGroup), collection));
        }

        /// <summary>
        /// Stores the chosen NFT ID, then rebuilds that NFT; errors are shown in a prompt titled
        /// Set Nft #.
        /// </summary>
        void InternalOnSetNftIdx(int nftId)
        {            
            SetUserPref(nftId);
            PreviewCharacter(nftId, () => { }, error => ui.Prompt("Set Nft #", error)); // Preview & Load the ID onto Editor
        }

        /// <summary>
        /// Rebuilds the character for one NFT ID: sets the dojo camera UI off, stores and shows the
        /// ID, starts the builder progress display, clears the scene and marks the build as
        /// WholeBody. It then checks the NFT's JSON source and, on success, lets
        /// assetBuilder.LoadByID do the loading, passing downloadOnlineData through (the recording
        /// studio passes false). Both failure paths mark the progress as failed, and a JSON source
        /// failure also flags the ID as unsupported.
        /// </summary>
        void PreviewCharacter(int nftId, Action onComplete, Action<string> onError, bool downloadOnlineData = true)
        {
            Debug.Log($"ViewerManager.PreviewCharacter({nftId})");
            ui.SetDojoCameraState(false);
            // SetUserPref writes the preference to storage, and AssetBuilderInit hands the stored
            // ID to the builder at the next start.
            SetUserPref(nftId);
            ui.SetNftId(nftId);
            ui.CharacterBuilderProgressStart();
            assetBuilder.SetSelectedNftIndex(nftId);
            Clear();
            // WholeBody makes AssignAssetToCharacter copy each trait the builder assigns into the
            // UI.
            characterUpdateType = CharacterUpdateType.WholeBody;
            GetJsonDataFromSource(nftId,
                (openSeaData) =>
                {
                    // LoadByID is started without awaiting (Forget), so PreviewCharacter returns
                    // at once and the result arrives through the callbacks.
                    assetBuilder.LoadByID(nftId,
                        () =>
                        {
                            Debug.Log($"PreviewCharacter() >>> COMPLETE.");
                            onComplete();
                        },
                        (error) =>
                        {
                            ui.CharacterBuilderProgressError();
                            onError(error);
                        },
                        downloadOnlineData).Forget();
                },
                (error) =>
                {
                    ui.CharacterBuilderProgressError();
                    ui.UnSupportedNftId(nftId);
                    onError(error);                   
                }
            );
        }

        /// <summary>
        /// Decides whether the current JSON source can serve this NFT. Online sources succeed
        /// immediately with null data, since fetching happens later in the builder. Local sources
        /// look the NFT up in nftManager for the current collection and fail with a message if it
        /// is missing; any other source value fails as unhandled. Exactly one of onComplete or
        /// onError is called.
        /// </summary>
        void GetJsonDataFromSource(int nftId, Action<OpenSeaData> onComplete, Action<string> onError)
        {
            OpenSeaData data = null;
            string error;

            switch (server.GetNftJsonSource())
            {
                case JsonSource.BlockchainOnline:
                case JsonSource.OpenSea:
                case JsonSource.OceanOnline:
                case JsonSource.Tordelio_Stagging:
                case JsonSource.Tordelio_Release:
                    onComplete(data); // online data will be loaded via assetBuilder.LoadByID()
                    return;
                case JsonSource.Local_Json_Tordelio:
                case JsonSource.Local_Json_Blockchain:
                    data = nftManager.LocalData(server.GetNftJsonSource(), userPref.Collection, nftId);
                    if (data != null)
                    {
                        onComplete(data);
                        return;
                    }
                    error = $"NFT #{nftId} Unsupported from {server.GetNftJsonSource()}. Contact @Morgan";
                    break;
                default:
                    error = $"Unhandled Nft Json Source: {server.GetNftJsonSource()};)";
                    break;
            }
            Debug.LogError(error);
            onError(error);

        }

        /// <summary>
        /// Handles a JSON source chosen in the UI: parses the name (case-sensitive), saves it to
        /// preferences, sets it on the server manager, refreshes the builder, then rebuilds the
        /// stored NFT so the view reflects the new source. An unparsable name is logged and nothing
        /// changes.
        /// </summary>
        void InternalOnJsonSourceEdited(string source)
        {
            Debug.Log($"InternalOnJsonSourceEdited({source}) >> START");
            JsonSource jsonSource = default;

            try
            {
                jsonSource = (JsonSource)Enum.Parse(typeof(JsonSource), source);
                userPref.JsonSource = jsonSource;
                SaveUserPref();
            }
            catch
            {
                Debug.LogError($"InternalOnJsonSourceEdited({source}): Can't parse JsonSource.");
                return;
            }
            // Placed after the try block so the server manager is switched only once the name has
            // parsed and the preference was saved.
            server.SetNftJsonSource(jsonSource);
            assetBuilder.RefreshJsonSource(jsonSource, () =>
            {
                Debug.Log($"RefreshJsonSource({source}): END & SUCCESS");
                // The ID is read from preferences when the refresh completes, not when the request
                // was made.
                var nftId = userPref.NFtId;

                PreviewCharacter(nftId, () => { }, error => ui.Prompt("Edit Json Source: Set Nft #", error));
            }, error =>
            {
                ui.Prompt($"RefreshJsonSource({source}) END", error);               
            });
        }

        /// <summary>
        /// Same flow as InternalOnJsonSourceEdited for the prefab source: a loading popup stays
        /// open until the builder's refresh reports, then the stored NFT is rebuilt; a refresh
        /// error is shown in the popup.
        /// </summary>
        void SetPrefabSource(string source)
        {
            ui.NowLoadingOpen($"Now Creating new Character : #{userPref.NFtId}. Please wait...");
            PrefabSource prefabSource = (PrefabSource)Enum.Parse(typeof(PrefabSource), source);
            Debug.Log($"SetPrefabSource({source})");
            userPref.PrefabSource = prefabSource;
            SaveUserPref();

            assetBuilder.RefreshPrefabSource(prefabSource, () =>
            {
                var debugLog = $"SetPrefabSource({source}) >> SUCCESS";
                ui.NowLoadingClose(debugLog);
                Debug.Log(debugLog);
                var nftId = userPref.NFtId;
                PreviewCharacter(nftId, () => { }, error => ui.Prompt("Edit Asset Source: Set Nft #", error));
            }, error =>
            {
                Debug.Log(error);
                ui.NowLoadingError(error);
            });
        }

        /// <summary>
        /// Reports whether the builder's addressable map has the group; null or empty names return
        /// false without a lookup.
        /// </summary>
        bool InternalOnAddressableExists(string grpName)
        {
            if (string.IsNullOrEmpty(grpName))
            {
                return false;
            }
            return addressables.ContainsKey(grpName);
        }

        /// <summary>
        /// Rebuilds the character from the trait choices currently held by the UI. SingleAsset
        /// tells AssignAssetToCharacter not to write those choices back into the UI during the
        /// rebuild.
        /// </summary>
        void InternalOnAssetSelected(string assetName)
        {
            Debug.Log(">>>>>>>>>>>>>>>>>>> Internal asset selected!!");
            characterUpdateType = CharacterUpdateType.SingleAsset;
            // Rebuild is not awaited; the method returns before the new assets are in place.
            assetBuilder.Rebuild(ui.GetAssets()).Forget();
        }

        string AddressableName(string nftGrp, string traitType, string traitValue, string gender = null)
        {
            return $"{nftGrp}/{traitType}/{traitValue}" + (!string.IsNullOrEmpty(gender) ? "_" + gender : "");
        }

        /// <summary>
        /// Reapplies whatever emotion, phoneme and weight the UI currently shows; called when a new
        /// base model loads.
        /// </summary>
        void RefreshEmotion()
        {
            InternalOnSetEmotion(ui.GetEmotionStr(), ui.GetEmotionPhoneme(), ui.GetEmotionValue());
        }

        /// <summary>
        /// Poses the character with an emotion, phoneme and weight. An empty or None emotion or
        /// phoneme leaves the character as it is. The emotion name must match a NewEmotion member
        /// exactly, since Enum.Parse is case-sensitive here and throws otherwise. The call goes to
        /// the first character controller found under spawnPoint, inactive ones included.
        /// </summary>
        void InternalOnSetEmotion(string emotionStr, string phoneme, float value)
        {
            if (string.IsNullOrEmpty(emotionStr) || emotionStr == "None")
            {
                return;
            }

            if (string.IsNullOrEmpty(phoneme) || phoneme == "None")
            {
                return;
            }

            NewEmotion emotionEnum = (NewEmotion)Enum.Parse(typeof(NewEmotion), emotionStr);

            IcharacterController[] controller = spawnPoint.GetComponentsInChildren<IcharacterController>(true);

            if (controller.Length == 0)
            {
                Debug.LogError("");
                return;
            }

            controller[0].StartPose(emotionEnum, phoneme, value);
        }

        /// <summary>
        /// Switches animation override preview on or off, then re-reads the character's clip list
        /// into the UI so it matches the new state.
        /// </summary>
        void InternalOnViewerAnimOverridePreviewState(bool state)
        {
            animation.SetPreviewAnimation(state);
            ui.SetClipsFromCharacter(animation.GetClipsListFromCharacter());
        }

        /// <summary>
        /// Triggers an emotion's blend shape setting on the first controller under spawnPoint;
        /// unlike InternalOnSetEmotion it takes no phoneme or weight, and empty or None is ignored.
        /// </summary>
        void InternalPlayEmotionSequence(string emotionStr)
        {
            if (string.IsNullOrEmpty(emotionStr) || emotionStr == "None")
            {
                return;
            }

            NewEmotion emotionEnum = (NewEmotion)Enum.Parse(typeof(NewEmotion), emotionStr);

            IcharacterController[] controller = spawnPoint.GetComponentsInChildren<IcharacterController>(true);

            if (controller.Length == 0)
            {
                Debug.LogError("");
                return;
            }

            controller[0].SetBlendshape(emotionEnum);
        }

        /// <summary>
        /// Enables the character's lipsync state and then plays the clip through the lipsync
        /// preview manager; with no character controller under spawnPoint the clip is not played at
        /// all.
        /// </summary>
        void InternalPlayAudioLipsync(AudioClip clip)
        {
            var ic = spawnPoint.GetComponentInChildren<IcharacterController>(true);

            if(ic!=null)
            {
                ic.SetLipsyncState(true);
                lipsyncPreviewManager.PlayAudioClip(clip);
            }
            
        }

        /// <summary>
        /// Mirror of InternalPlayAudioLipsync: turns lipsync off and stops the clip, and does
        /// nothing without a character.
        /// </summary>
        void InternalStopAudioLipsync()
        {
            var ic = spawnPoint.GetComponentInChildren<IcharacterController>(true);

            if (ic != null)
            {
                ic.SetLipsyncState(false);
                lipsyncPreviewManager.StopAudioClip();
            }
        }

        /// <summary>
        /// Checks a login. When the user table is not loaded yet, it downloads the sheet with a
        /// loading popup, stores it through UserLoginDataDownloadComplete and calls itself again
        /// with the same arguments. With data present, unknown credentials report user is null;
        /// valid ones are stored in preferences with their access level, made current, shown in the
        /// UI and tracked as a UserLogin analytics event before onComplete.
        /// </summary>
        void InternalOnCheckUserLogin(string userName, string pwd, Action onComplete, Action<string> onError)
        {
            if (userManager.Datas == null)
            {
                wwwLoader.Request(UserManager.ONLINE_DATA, WWWLoaderFactory.DataType.Text, () => { ui.NowLoadingOpen("Loading User Login Data"); }, progress => { ui.NowLoadingProgress("Loading User Login Data", progress); }, (data) =>
                {
                    UserLoginDataDownloadComplete(data);
                    ui.NowLoadingClose("");
                    // The second pass expects userManager.Datas to be filled by the store above
                    // and goes straight to the credential check.
                    InternalOnCheckUserLogin(userName, pwd, onComplete, onError);
                }, (error) => {
                    UserLoginDataDownloadError(error);
                    onError(error);
                }, false);
                return;
            }

            UserData userData = userManager.CheckLoging(userName, pwd);

            if (userData == null)
            {
                var error = "user is null";
                UserLoginDataDownloadError(error);
                onError(error);
                return;
            }

            // Credentials go into preferences, from which SetDefaultValues pre-fills the login
            // form at the next start.
            userPref.UserName = userName;
            userPref.Password = pwd;
            userPref.UserAccess = userData.UserAccess;
            userManager.SaveUserPrefs(userPref);
            userManager.SetUser(userData);
            SetUser(userData.UserName, userData.UserAccess);
            GoogleAnalytics.Instance.TrackEvent("UserLogin", new Dictionary<string, object>{ { "user_name", userData.UserName} });
            onComplete();
        }

        /// <summary>
        /// Downgrades to Guest: the stored name becomes the text of UserAccess.Guest and the access
        /// level Guest, then preferences are saved and the UI updated.
        /// </summary>
        void InternalOnUserLogout()
        {
            userPref.UserName = UserAccess.Guest.ToString();
            userPref.UserAccess = UserAccess.Guest;
            userManager.SaveUserPrefs(userPref);

            SetUser(userPref.UserName, userPref.UserAccess);
        }

        /// <summary>
        /// Applies a collection preset's camera settings: field of view plus default height and
        /// zoom for the head and full-body views, then refreshes the camera panel. Also bound to
        /// the UI's OnEditCollectionData so edits take effect as they are made.
        /// </summary>
        void SetCollectionData(CollectionData data)
        {
            cameraManager.SetCameraFOV(data.CameraFOV);
            cameraManager.SetCameraPosition(CameraViewType.Head, data.CameraHead.PosYDefault);
            cameraManager.SetCameraZoom(CameraViewType.Head, data.CameraHead.ZoomDefault);
            
            cameraManager.SetCameraPosition(CameraViewType.FullBody, data.CameraBody.PosYDefault);
            cameraManager.SetCameraZoom(CameraViewType.FullBody, data.CameraBody.ZoomDefault);

            ui.RefreshViewerCameraSetting();
            ui.SetCollectionData(collectionData);
            ui.RefreshViewerCameraSetting();
        }

        /// <summary>
        /// Applies shader data to the character hierarchy under spawnPoint for the given
        /// collection; used after a character build and when the UI edits the collection's shader
        /// settings.
        /// </summary>
        void SetCollectionShaderData(NFTGroup collection, SolriBexShaderData data)
        {
            graphic.AssignShaderData(collection, spawnPoint.gameObject, data, true);
        }

        /// <summary>
        /// Server traits for an NFT go to the builder for loading, with errors only logged, and
        /// jsonToServer keeps them as the current traits.
        /// </summary>
        void InternalOnServerUpdate(NFTGroup collection, TraitsData traitsData)
        {
            assetBuilder.NftDataReceived(collection, traitsData, () => { }, e => Debug.LogError(e));
            jsonToServer.SetCurrentTraitsData(traitsData);
        }

        /// <summary>
        /// Replaces the whole addressable map; InternalOnAddressableExists reads from it.
        /// </summary>
        void InternalOnSetAddressable(Dictionary<string, string> addressables)
        {
            this.addressables = addressables;
        }

        /// <summary>
        /// Called by the builder for each trait it assigns. During a WholeBody build the trait and
        /// value are cached in the UI so later single-asset edits start from them; a SingleAsset
        /// build came from the UI's own choices, so nothing is written back.
        /// </summary>
        void AssignAssetToCharacter(string traitType, string traitValue)
        {
            switch (characterUpdateType)
            {
                case CharacterUpdateType.WholeBody:

                    // Cached the values for on Edit
                    ui.SetAsset(traitType, traitValue);
                    break;

                case CharacterUpdateType.SingleAsset:
                    break;
            }
        }

        void InternalOnSetServerSource(string serverSource)
        {
            ui.SetServerSource(serverSource);
        }

        void InternalOnSetServerUrl(string serverUrl)
        {
            ui.ServerSetUrl(null);
        }

        /// <summary>
        /// Clears every trait selection before handing over the new JSON, so traits absent from it
        /// do not carry over from the previous NFT.
        /// </summary>
        void InternalOnServerJsonDownloaded(string json)
        {
            ui.ResetAllAssets();
            ui.ServerJsonDownloaded(json);
        }

        /// <summary>
        /// Fills the two information texts. Example: requested attributes [Hat] Red and [Eyes] Blue
        /// with found attributes [Hat] Red give a first text of [Hat] Red exist and a second of
        /// [Eyes] Blue not exist, where missing entries are those Contains does not find in the
        /// found list.
        /// </summary>
        void InternalOnSetAssetInformation(TraitsData data, TraitsData newData)
        {
            if (assetInformation != null)
            {
                // Information existed
                var information = string.Empty;

                foreach (var answer in newData.attributes)
                {
                    information += $"[{answer.trait_type}] {answer.value} exist";

                    // Compared against the last element so entries are joined by line breaks with
                    // none after the final one.
                    if (answer != newData.attributes.Last())
                        information += "\n";
                }

                assetInformation.text = information;

                information = string.Empty;

                foreach (var answer in data.attributes)
                {
                    if (!newData.attributes.Contains(answer))
                    {
                        information += $"[{answer.trait_type}] {answer.value} not exist";

                        if (answer != data.attributes.Last())
                            information += "\n";
                    }
                }

                assetInformationError.text = information;
            }
        }

        /// <summary>
        /// Prepares the newly loaded base model: the animation manager is bound to it, character
        /// and project clip lists and the collection's recording presets go to the UI, and the
        /// camera is placed from the skeleton. RefreshEmotion runs last so the UI's current emotion
        /// shows on the new model.
        /// </summary>
        void InternalOnBaseModelLoaded(GameObject go)
        {
            animation.Init(go); // load all clips available in project Animation folder
            ui.SetClipsFromCharacter(animation.GetClipsListFromCharacter());
            ui.SetClipsFromProject(animation.GetClipsListFromProject(userPref.Collection));
            ui.SetRecordingStudioPresetList(recordStudioManager.GetPresetList(userPref.Collection));
            cameraManager.SetCameraPositionFromSkeleton(go.transform);
            RefreshEmotion();
        }

        /// <summary>
        /// Sets up a loaded background object, which must carry a ComponentAsset: its ambience and
        /// volume profile overrides are applied, the background manager takes it, and it is
        /// registered in the asset manager under its trait type. A background with its own volume
        /// profile is also listed in the ambience UI.
        /// </summary>
        void InternalOnBackgroundLoaded(GameObject go)
        {
            var asset = go.GetComponent<ComponentAsset>();

            ambience.SetData(asset.GetAmbienceDataOverride()); // First try to apply data attach to the Ids, otherwise, the SO else the default
            background.Set(go);
            cameraManager.SetVolumeProfile(asset.GetVolumeProfileOverride());
            ui.AddVolumeProfile(asset.GetVolumeProfileOverride());

            // UnityEngine.Object converts to false when null or destroyed, so this branch runs
            // only for backgrounds with their own volume profile.
            if (asset.GetVolumeProfileOverride())
            {
                // Builds the display name by removing the lower-case collection and trait
                // prefixes. Example: collection LivingTeddy and a trait type whose name
                // lower-cases to background turn livingteddy_background_night into night.
                string bgName = go.name.Replace(userPref.Collection.ToString().ToLower() + "_", "").Replace(asset.TraitType.ToString().ToLower() + "_", "");
                ui.SetData(bgName, asset.GetAmbienceDataOverride().Copy(), asset.GetVolumeProfileOverride());
            }
            assetManager.AddAsset(asset.TraitType, asset);
        }

        /// <summary>
        /// Given an asset from the asset manager, one with its own volume profile overrides the
        /// camera's volume and is added to the UI's profile list; other assets change nothing.
        /// </summary>
        void InternalOnCheckForVolumeOverride(ComponentAsset asset)
        {
            if (asset.GetVolumeProfileOverride())
            {
                cameraManager.SetVolumeProfileOverride(asset.GetVolumeProfileOverride());
                ui.AddVolumeProfile(asset.GetVolumeProfileOverride());
            }
        }

        /// <summary>
        /// Finishes a build. Materials under spawnPoint are first converted to the new shader
        /// pipeline and only then get the collection's shader settings, so the settings land on
        /// converted materials. Next the body asset's character preset for the current NFT ID is
        /// looked up and applied if found; a missing body disables presets and prompts. The builder
        /// progress display is closed last.
        /// </summary>
        void InternalOnCharacterReady()
        {     
            graphic.ConvertCharacterToNewShaderPipeline(userPref.Collection, spawnPoint.gameObject);
            SetCollectionShaderData(collectionData.Collection, collectionData.ShaderSetting);

            var bodyAsset = assetManager.GetBodyAsset();

            if (bodyAsset)
            {
                ui.CharacterPresetEnabled(true);
                var preset = characterManager.GetPreset(bodyAsset.gameObject, userPref.NFtId);

                ui.CharacterPresetSetName(preset?.Name);
                ui.CharacterPresetExists(preset != null);

                if (preset != null)
                {
                    characterManager.ApplyPreset(spawnPoint.gameObject, preset);
                }
                else
                {
                    Debug.LogWarning($"No [{userPref.NFtId}] preset found on {bodyAsset.gameObject.name}");
                }
            }
            else
            {
                ui.CharacterPresetEnabled(false);
                var err = "Body Asset is null. Can't load the Character Preset list.";
                Debug.LogWarning(err);
                ui.Prompt("Character Preset", err);
            }
            ui.SetAdminNftId(userPref.NFtId);
            ui.CharacterBuilderProcessComplete();
        }

        /// <summary>
        /// Keeps the dojo focus camera and the viewer camera controls exclusive: turning the dojo
        /// camera on turns the viewer camera UI off, and the reverse.
        /// </summary>
        void DojoCameraState(bool state)
        {
            dojoCamManager.HandleFocusCamToggle(state);
            ui.ViewerCameraState(!state);
        }

        /// <summary>
        /// Stores the NFT ID and writes preferences at once.
        /// </summary>
        void SetUserPref(int nftId)
        {
            userPref.NFtId = nftId;
            SaveUserPref();
        }

        void SaveUserPref()
        {
            userManager.SaveUserPrefs(userPref);
        }

        /// <summary>
        /// Destroys the built character and drops all asset bundles; bound to the UI's clear scene
        /// action. Unlike Clear it does not reset the UI panels.
        /// </summary>
        void ClearScene()
        {
            assetBuilder.DestroyCharacter();
            assetBundle.ClearAll();         
        }
        #endregion

        #region CORE_PROCESS

        /// <summary>
        /// Init turns the component back on once the first step is armed.
        /// </summary>
        void Start()
        {
            enabled = false;
            Init();
        }

        /// <summary>
        /// Resets time scale, caps the frame rate at 60, and arms the step machine at START;
        /// because nextFrameStep is 0, the next Update starts the Managers step.
        /// </summary>
        void Init()
        {
            Time.timeScale = 1f; // For fun!
            Application.targetFrameRate = 60;

            visibilityToggle = true;

            btnToggleVisibility?.onClick.AddListener(OnToggleVisibility);
            currentLoadingStep = LoadingStep.START;
            enabled = true;
        }

        /// <summary>
        /// Advances start-up. The component is disabled before a step runs and re-enabled by
        /// SubStepInitComplete, so a step that finishes later (data loading, downloads) blocks the
        /// next one, and a step that never completes stops start-up there. After the final step
        /// Update is left disabled.
        /// </summary>
        void Update()
        {
            if (currentLoadingStep != LoadingStep.AsyncInitComplete && Time.frameCount >= nextFrameStep)
            {
                enabled = false;
                // Sets the earliest frame for the following step; the wait counts from this step's
                // start, not its end.
                nextFrameStep = Time.frameCount + frameBetweenEachStep;
                ProcessNextStepInit();
            }
        }

        /// <summary>
        /// Moves to the next LoadingStep and runs its initializer with SubStepInitComplete as the
        /// callback. Update never calls this at AsyncInitComplete, so the increment stays within
        /// Managers to AsyncInitComplete and START needs no case.
        /// </summary>
        void ProcessNextStepInit()
        {
            currentLoadingStep++;
            InitializationProgressLog("START");
            switch (currentLoadingStep)
            {
                case LoadingStep.Managers:
                    ManagersInit(SubStepInitComplete);
                    break;
                case LoadingStep.UIInit:
                    UIInit(SubStepInitComplete);
                    break;
                case LoadingStep.Addressable:
                    AddressableInit(SubStepInitComplete);
                    break;
                case LoadingStep.CameraInit:
                    CameraInit(SubStepInitComplete);
                    break;
                case LoadingStep.AssetManagerInit:
                    AssetManagerInit(SubStepInitComplete);
                    break;
                case LoadingStep.AssetBundleBInit:
                    AssetBundleInit(SubStepInitComplete);
                    break;
                case LoadingStep.AssetBuilderInit:
                    AssetBuilderInit(SubStepInitComplete);
                    break;
                case LoadingStep.GitInit:
                    GitInit(SubStepInitComplete);
                    break;
                case LoadingStep.AmbienceInit:
                    AmbienceInit(SubStepInitComplete);
                    break;
                case LoadingStep.AnimationInit:
                    AnimationInit(SubStepInitComplete);
                    break;
                case LoadingStep.BlockChainInit:
                    BlockChainInit(SubStepInitComplete);
                    break;
                case LoadingStep.GaphicInit:
                    GraphicInit(SubStepInitComplete);
                    break;
                case LoadingStep.NftInit:
                    NftInit(SubStepInitComplete);
                    break;
                case LoadingStep.DataInit:
                    DataInit(SubStepInitComplete);
                    break;
                case LoadingStep.RecordingStudioInit:
                    RecordingStudioInit(SubStepInitComplete);
                    break;
                case LoadingStep.ServerInit:
                    ServerInit(SubStepInitComplete);
                    break;
                case LoadingStep.SetDefaultValue:
                    SetDefaultValues(SubStepInitComplete);
                    break;
                case LoadingStep.CoreReady:
                    CoreReady(SubStepInitComplete);
                    break;
                case LoadingStep.AsyncInitComplete:
                    AsyncInitComplete(SubStepInitComplete);
                    break;
                default:
                    Debug.LogError($"Unhandled Loading step: {currentLoadingStep};");
                    break;
            }
        }

        /// <summary>
        /// Reports progress to the loading popup and the log. Nothing is reported while ui is null,
        /// so the Managers step and the start of UIInit are silent. Example: 20 LoadingStep values
        /// give a total of 19, so CoreReady (18) shows 18/19, about 0.95, and AsyncInitComplete
        /// reaches 1.
        /// </summary>
        void InitializationProgressLog(string status)
        {
            if (ui != null)
            {
                int enumCount = Enum.GetValues(typeof(LoadingStep)).Length - 1; // ignore AsyncInitComplete
                var log = $"Viewer Initialization: {(int)currentLoadingStep}/{enumCount}(Now: {currentLoadingStep}) - {status}";
                ui.NowLoadingProgress(log, (float)currentLoadingStep / enumCount);
                AsyncLoadingLog(log);
            }
        }

        /// <summary>
        /// Shared completion callback for every step. Re-enabling the component lets Update start
        /// the next step; at AsyncInitComplete it stays off, ending the machine.
        /// </summary>
        void SubStepInitComplete()
        {
            InitializationProgressLog("END");

            if (currentLoadingStep == LoadingStep.AsyncInitComplete)
                return;

            enabled = true;
        }

        /// <summary>
        /// Creates or locates the managers. assetBuilder, background and cameraManager must already
        /// exist: the first on this GameObject, the other two in its children, inactive ones
        /// included. AssetBundleManager gets its own new GameObject, CharacterManager is a plain
        /// object, and the rest are added to this GameObject. Preferences load last because they
        /// need userManager.
        /// </summary>
        void ManagersInit(Action onComplete)
        {
            ambience = gameObject.AddComponent<AmbienceManager>();
            animation = gameObject.AddComponent<AnimationManager>();
            assetBuilder = gameObject.GetComponent<AssetBuilder>();
            assetBundle = new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
            assetManager = gameObject.AddComponent<AssetManager>();
            background = gameObject.GetComponentInChildren<BackgroundManager>(true);
            blockchainManager = gameObject.AddComponent<BlockchainManager>();
            cameraManager = gameObject.GetComponentInChildren<CameraManager>(true);
            characterManager = new CharacterManager();
            collectionManager = gameObject.AddComponent<CollectionManager>();
            dllEnabler = gameObject.AddComponent<DllEnabler>();
            dojoCamManager = gameObject.AddComponent<DojoCameraManager>();
            jsonToServer = gameObject.AddComponent<JsonToServer>();
            graphic = gameObject.AddComponent<GraphicManager>();
            git = gameObject.AddComponent<GitManager>();
            nftManager = gameObject.AddComponent<NftManager>();
            server = gameObject.AddComponent<ServerManager>();
            wwwLoader = gameObject.AddComponent<WWWLoaderFactory>();
            lipsyncPreviewManager = gameObject.AddComponent<LipsyncPreviewManager>();
            userManager = gameObject.AddComponent<UserManager>();

            userPref = userManager.LoadUserPref();

            onComplete();
        }

        /// <summary>
        /// Camera setup runs after UIInit; the UI receives camera data later, in SetDefaultValues.
        /// </summary>
        void CameraInit(Action onComplete)
        {
            cameraManager.Init();
            onComplete();
        }

        /// <summary>
        /// Adds the UI component and binds its callbacks to manager methods or local handlers, then
        /// initializes the UI with the canvas. Managers must exist already, which is why
        /// ManagersInit runs first. Lambdas that use dataManager or collectionData read those
        /// fields when invoked, so they depend on DataInit and SetCollection having run by then.
        /// </summary>
        void UIInit(Action onComplete)
        {
            ui = goUIManagerRoot.AddComponent<ViewerManagerUI>();
            ui.OnSaveAmbiencePreset = InternalSaveAmbiencePreset;
            ui.OnSelectLight = ambience.SelectMainLightInScene;
            ui.OnSetLightEulerAngleX = ambience.SetLightEulerAngleX;
            ui.OnSetLightEulerAngleY = ambience.SetLightEulerAngleY;
            ui.OnSetLightIntensity = ambience.SetLightIntensity;
            ui.OnSetLightColor = ambience.SetLightColor;
            ui.OnSetVolumeState = cameraManager.SetVolumesState;
            ui.OnGetClipHierarchy = animation.GetClipHierarchy;
            ui.OnGetClipList = animation.GetClipsListFromCharacter;
            ui.OnAnimationPlay = animation.Play;
            ui.OnAnimationPause = animation.Pause;
            ui.OnAnimationStop = animation.Stop;
            ui.OnAnimationPlayClip = animation.PlayClip;
            ui.OnSetClipNormalizedTime = animation.SetClipNormalizedTime;
            ui.OnGetClipNormalizedTime = animation.GetClipNormalizedTime;
            ui.OnSetEmotion = InternalOnSetEmotion;
            ui.OnPlayAudioClip = InternalPlayAudioLipsync;
            ui.OnPauseAudioClip = lipsyncPreviewManager.PauseAudioClip;
            ui.OnStopAudioClip = InternalStopAudioLipsync;
            ui.OnPitchAudioChanged = lipsyncPreviewManager.ChangePitchAudioClip;
            ui.OnVolumeAudioChanged = lipsyncPreviewManager.ChangeVolumeAudioClip;
            ui.OnPlayEmotionSequencer = InternalPlayEmotionSequence;
            // The chosen asset server version goes into the static
            // AppVersionConfig.RuntimeAppVersion, which CoreReady also shows in the UI.
            ui.OnAssetServerVersionEdited = (version) => { AppVersionConfig.RuntimeAppVersion = version; };
            ui.OnJsonSourceEdited = InternalOnJsonSourceEdited;
            ui.OnPrefabSourceEdited = SetPrefabSource;
            ui.OnAddressableExists = InternalOnAddressableExists;
            ui.OnAssetSelected = InternalOnAssetSelected;
            ui.OnSelectPrefab = (traitType, traitValue) => { assetManager.SelectPrefabInProject(userPref.Collection, traitType, traitValue); };
            ui.OnForceNftIdx = InternalOnSetNftIdx;
            ui.OnGetAssetDatas = assetManager.GetAssetDatas;
            ui.OnGetAssetDatas = assetManager.GetAssetDatas;
            // Rebuilding JSON files from pre-order data is limited to users the user manager
            // allows to edit JSON data; others get a logged error and no work is started.
            ui.OnGetAssetDatasFromPreOrder = (onComplete) => {
                if (!userManager.CurrentUserCanEditJsonData())
                {
                    Debug.LogError($"Only {UserAccess.Admin} can use this feature");
                    return false;
                }
                var collection = userPref.Collection;
                nftManager.BuildJsonsFromPreOrder(collection, dataManager.GameData.GetAssetDatas(collection), dataManager.GameData.GetPreOrderDatas(collection), onComplete);
                return false;
            };
            ui.OnGetTotalNft = InternalOnGetTotalNft;
            ui.OnSetCollection = InternalOnSetCollection;
            ui.OnGetHiddenTraits = assetManager.GetHiddenTraits;
            ui.OnRefreshAssetSettings = InternalOnRefreshAssetSetting;
            ui.OnGetAssetSourceFolder = assetManager.GetAssetSourceFolder;
            ui.OnGetAssetSourceName = assetManager.GetAssetSourceName;
            ui.OnSelectFolderSource = assetManager.SelectFolderSourceInProject;
            ui.OnSelectPrefabSource = assetManager.SelectPrefabSourceInProject;
            ui.OnGetAssetVersioning = assetManager.GetAssetVersioning;
            ui.OnSetShaderToMaterial = (mat, data) => { graphic.AssignShaderData(collectionData.Collection, mat, data, false); };
            ui.OnSelectMaterialInProject = graphic.SelectMaterialInProject;
            ui.OnApplyShaderDataToMaterialInProject = (mat, data) => { graphic.ApplyShaderDataToMaterialInProject(collectionData.Collection, mat, data); };
            // Filters the pre-order calendar to entries matching the given asset and switches to
            // the pre-order tab.
            ui.OnPreOrderFilter = (assetData) => {
                ui.SetCalendar(nftManager.PreOrderFilter(dataManager.GameData.GetPreOrderDatas(userPref.Collection), assetData).ToArray(), dataManager.GameData.GetPreOrderLastUpdate(userPref.Collection));
                ui.ForceTab(UISectionType.PreOrder);
            };
            ui.OnBlendShapeOverrideEdit = assetManager.SetBlendShapeOverride;
            ui.OnBlendShapeOverrideSave = assetManager.SetBlendShapeOverrideSave;
            ui.OnBlendShapeOverrideCheckSettingFileExists = assetManager.BlendShapeOverrideCheckSettingFileExists;
            ui.OnSelectBlendShapeOverrideSettingFile = assetManager.SelectBlendShapeOverrideSettingFile;
            ui.OnAutoMapAnimationToEmotion = animation.AutoMapAnimationToEmotion;
            ui.OnViewerAnimOverridePreviewState = InternalOnViewerAnimOverridePreviewState;
            ui.OnLoadPreOrderCharacter = (data) => { InternalOnSetNftIdx(data.NftID); };
            ui.OnSelectViewerCamera = cameraManager.SelectInScene;
            ui.OnSelectVolumeProfile = cameraManager.SelectVolumeProfile;
            ui.OnSetViewerCameraView = cameraManager.SetViewType;
            ui.OnSetCameraBgColor = cameraManager.SetBackgroundColor;
            ui.OnSetViewerCameraPosition = cameraManager.SetCameraPosition;
            ui.OnSetViewerCameraRotation = cameraManager.SetCameraRotation;
            ui.OnSetViewerCameraZoom = cameraManager.SetCameraZoom;
            ui.OnDojoCameraDataEdit = dojoCamManager.SetShowcaseData; // This one use what's is set in UI
            // Works like InternalPrepareForSaveData but takes the dojo values from the passed data
            // instead of the dojo panel.
            ui.OnDojoCameraDataSave = (data) => {
                var uiData = ui.GetUiCollectionData();
                uiData.DojoCameraData = data.DojoCameraData; // This one use what's is set in editor

                collectionManager.SaveData(uiData);
            };
            ui.OnFocusCamToggled = DojoCameraState;
            ui.OnSelectBackground = background.SelectInScene;
            ui.OnBackgroundVisibility = background.Visibility;
            // A new character preset requires a body asset; without one the user is prompted and
            // nothing is added. The preset is created for the current collection and NFT ID.
            ui.OnCharacterPresetNew = (presetName) => {
                if (!assetManager.GetBodyAsset())
                {
                    var err = $"Body Asset Not defined in Asset Manager.\nCannot add new preset";
                    ui.Prompt("Character Preset", err);
                    Debug.LogError(err);
                    return;
                }
                characterManager.AddNewPreset(userPref.Collection, userPref.NFtId, "", (error) => ui.Prompt("Character Preset", error));
            };
            ui.OnCharacterPresetSelect = (presetName) => { };
            ui.OnEditCollectionData = SetCollectionData;
            ui.OnSaveCollectionData = (data) => { InternalPrepareForSaveData(); };
            ui.OnSelectCollectionPreset = collectionManager.SelectPresetInProject;
            ui.OnEditCollectionShaderData = (data) => { SetCollectionShaderData(collectionData.Collection, data); };
            ui.OnLoadAssetBundleFromURL = assetBundle.DownloadAssetBundle;
            ui.OnClearScene = ClearScene;
            ui.OnUserLogin = InternalOnCheckUserLogin;
            ui.OnUserLogout = InternalOnUserLogout;
            ui.OnDownloadBlockchainJsonToLocal = blockchainManager.DownloadAllJsonsToLocal;
            ui.OnDownloadBlockchainPictureToLocal = blockchainManager.DownloadAllPicturesToLocal;
            ui.OnExportNftJsonToAssetDataCSV = nftManager.ExportNftJsonToAssetDataCSV;
            ui.OnExportNftJsonToPreOrderCSV = nftManager.ExportNftJsonToPreOrderCSV;
            ui.OnUpdateAllTraits = jsonToServer.UpdateAllTraits;
            ui.OnUpdateCurrentTraits = jsonToServer.UpdateCurrentNftTraits;
            // Downloads the asset data sheet as text, converts the CSV with CSVToJson and saves it
            // into the project's resources; download failures go straight to onError.
            ui.OnDownloadAssetDataToUnityProject = (collection, onComplete, onError) => {
                wwwLoader.Request(dataManager.GameData.GetAssetDataURL(collection), WWWLoaderFactory.DataType.Text, null, null, (data) => {
                    AsyncLoadingLog($"Downloaded");
                    dataManager.GameData.SaveAssetDataToUnityResources(collection, CSVToJson(data.DataText));
                    onComplete();
                }, onError);
            };
            // Pre-order sheets go through GameDataModel.PreOrderCsvToJson instead of CSVToJson
            // before being saved into resources.
            ui.OnDownloadPreOrderDataToUnityProject = (collection, onComplete, onError) =>
            {
                wwwLoader.Request(dataManager.GameData.GetPreOrderDataURL(collection), WWWLoaderFactory.DataType.Text, null, null, (data) => {
                    dataManager.GameData.SavePreOrderDataToUnityResources(collection, GameDataModel.PreOrderCsvToJson(data.DataText));
                    onComplete();
                }, onError);
            };
            ui.OnUpdateMissingJsonFromPreOrder = () => {
                var collection = userPref.Collection;
                nftManager.BuildJsonsFromPreOrder(collection, dataManager.GameData.GetAssetDatas(collection), dataManager.GameData.GetPreOrderDatas(collection), (_) => { ui.NowLoadingClose(""); });
            };
            // Unlike the previous download, this one replaces the pre-order data held in memory
            // and redraws the calendar, without writing into the project.
            ui.OnDownloadPreOrderDataToLocal = (collection, onComplete, onError) => {
                AsyncLoadingLog(dataManager.GameData.GetPreOrderDataURL(collection));
                wwwLoader.Request(dataManager.GameData.GetPreOrderDataURL(collection), WWWLoaderFactory.DataType.Text, null, null, (data) => {
                    dataManager.GameData.UpdatePreOrderData(collection, GameDataModel.PreOrderCsvToJson(data.DataText));
                    ui.SetCalendar(dataManager.GameData.GetPreOrderDatas(collection), dataManager.GameData.GetPreOrderLastUpdate(collection));
                    onComplete?.Invoke();
                }, onError);
            };
            ui.OnSetHDRState = graphic.SetHDRState;
            ui.OnSetAntiAliasingLevel = graphic.SetAntiAliasingLevel;
            ui.OnSetPostProcessingState = cameraManager.SetPostProcessingState;
            ui.OnSetQualityLevel = graphic.SetGraphicQualityLevel;

            // ui.Init comes after the bindings, so all of them are in place when the UI
            // initializes.
            ui.Init(uiCanvas);
            onComplete();
        }

        /// <summary>
        /// Initializes addressables through the scene's EnvironmentManager. Without one, or when
        /// initialization fails, onComplete is not called and start-up stops at this step; the
        /// failure case is also prompted.
        /// </summary>
        void AddressableInit(Action onComplete)
        {
            var env = FindObjectOfType<EnvironmentManager>();
            if (!env)
            {
                Debug.LogError("AddressableInit(): EnvironmentManager no found;");
                return;
            }
            env.InitializeAddressables(onComplete, (error) =>
            {
                Debug.LogError(error);
                ui.Prompt("Initialization Error", error);
            });
        }

        /// <summary>
        /// Injects managers, spawn point and loader into the asset builder and binds its callbacks
        /// to this class's handlers. OnNftPictureDownloaded points to ui, so UIInit must have run.
        /// A missing builder logs an error and stops start-up here.
        /// </summary>
        void AssetBuilderInit(Action onComplete)
        {
            if (assetBuilder == null)
            {
                Debug.LogError("assetBuilder no found");
                return;
            }

            assetBuilder.SetSelectedNftIndex(userPref.NFtId);
            assetBuilder.SetAssetManager(assetManager);
            assetBuilder.SetNftManager(nftManager);
            assetBuilder.SetServerManager(server);
            assetBuilder.SetSpawnPoint(spawnPoint);
            assetBuilder.SetWWWLoader(wwwLoader);
            assetBuilder.OnAssignAssetToCharacter = AssignAssetToCharacter;
            assetBuilder.OnBackgroundLoaded = InternalOnBackgroundLoaded;
            assetBuilder.OnBaseModelLoaded = InternalOnBaseModelLoaded;
            assetBuilder.OnClearAsset = Clear;
            assetBuilder.OnServerJsonDownloaded = InternalOnServerJsonDownloaded;
            assetBuilder.OnSetAssetInformation = InternalOnSetAssetInformation;
            assetBuilder.OnSetAddressable = InternalOnSetAddressable;
            assetBuilder.OnSetServerSource = InternalOnSetServerSource;
            assetBuilder.OnSetServerUrl = InternalOnSetServerUrl;
            assetBuilder.OnNftPictureDownloaded = ui.OpenSeaPictureDownloaded;

            onComplete();
        }

        /// <summary>
        /// OnCharacterReady is assigned with =, replacing any handler; builds started by the
        /// recording studio later add one-shot handlers with +=, so a reassignment after that would
        /// drop them.
        /// </summary>
        void AssetManagerInit(Action onComplete)
        {
            assetManager.OnCharacterReady = InternalOnCharacterReady;
            assetManager.OnCheckForVolumeOverride = InternalOnCheckForVolumeOverride;
            onComplete();
        }

        /// <summary>
        /// The bundle manager downloads through the shared loader.
        /// </summary>
        void AssetBundleInit(Action onComplete)
        {
            assetBundle.wwwFactory = wwwLoader;
            onComplete();
        }

        void GitInit(Action onComplete)
        {
            git.Init();
            onComplete();
        }

        /// <summary>
        /// Callbacks are set before ambience.Init, so any values Init reports already reach the UI.
        /// </summary>
        void AmbienceInit(Action onComplete)
        {
            ambience.OnSetLightData = ui.SetLightData;
            ambience.OnSetVolumeProfile = ui.AddVolumeProfile;
            ambience.OnLightColorChanged = ui.SetLightColor;
            ambience.OnLightEulerAnglesChanged = ui.SetLightEulerAngles;
            ambience.OnLightIntensityChanged = ui.SetLightIntensity;

            ambience.Init();
            onComplete();
        }

        /// <summary>
        /// Only hooks animation callbacks to the UI; the animation manager gets a character later,
        /// in InternalOnBaseModelLoaded.
        /// </summary>
        void AnimationInit(Action onComplete)
        {
            animation.OnErrorLoadingClips = ui.ErrorLoadingClips;
            animation.OnSetAnimator = ui.SetAnimator;

            onComplete();
        }

        /// <summary>
        /// Blockchain downloads share the loader and report progress and completion in the loading
        /// popup.
        /// </summary>
        void BlockChainInit(Action onComplete)
        {
            blockchainManager.WwwLoader = wwwLoader;
            blockchainManager.OnDownloadProgress = ui.NowLoadingProgress;
            blockchainManager.OnDownloadComplete = ui.NowLoadingClose;

            onComplete();
        }

        /// <summary>
        /// The shadow manager is optional; graphic.Init runs either way.
        /// </summary>
        void GraphicInit(Action onComplete)
        {
            if (goShadowManagerPrefab)
            {
                shadowManager = Instantiate(goShadowManagerPrefab).GetComponent<ShadowManager>();
                shadowManager.Init();
            }
            else
            {
                Debug.Log("goShadowManagerPrefab is null.");
            }

            graphic.Init();
            onComplete();
        }

        void NftInit(Action onComplete)
        {
            nftManager.WwwLoader = wwwLoader;
            nftManager.OnDownloadProgress = ui.NowLoadingProgress;
            nftManager.OnDownloadComplete = ui.NowLoadingClose;
            onComplete();
        }

        /// <summary>
        /// Completes when DataManager.LoadData calls back, so start-up waits for the data files to
        /// load.
        /// </summary>
        void DataInit(Action onComplete)
        {
            dataManager = new DataManager();
            dataManager.LoadData("Assets/_SolriBex/Resources/data/", onComplete);
        }

        /// <summary>
        /// Creates the recording studio manager and wires both directions: the manager can build
        /// characters, force emotions, play clips and override the background, and the UI's record
        /// studio actions load, save and render presets. The manager is initialized after the
        /// bindings and then given the UI's render gate transform.
        /// </summary>
        void RecordingStudioInit(Action onComplete)
        {
            recordStudioManager = gameObject.AddComponent<RecordStudioManager>();
            // Builds a character for rendering without downloading online data (false).
            recordStudioManager.OnBuildCharacter = (nftId, onComplete, onError) => {
                Action onReady = null;
                // onReady removes itself from OnCharacterReady before running, so it reacts to one
                // ready event only.
                onReady = () => {
                    assetManager.OnCharacterReady -= onReady;
                    onComplete();
                };
                assetManager.OnCharacterReady += onReady;
                PreviewCharacter(nftId, onComplete, onError, false);
            };
            recordStudioManager.OnForceEmotion = InternalOnSetEmotion;
            recordStudioManager.OnPlayCharacterClipAtTime = animation.PlayClipAtCurrentTime;
            recordStudioManager.OnOverrideBackgroundColor = (color) => {
                assetManager.BackgroundAssetState(false);
                cameraManager.SetBackgroundColor(color);
            };
            recordStudioManager.OnForceUIForRendering = () => { ui.RenderSequenceState(true); };

            ui.OnRecordStudioEditSettings = (data) => { };
            ui.OnOpenSingleRenderOutputFolder = (presetName) => { recordStudioManager.OpenSingleRenderOutputFolder(presetName, (error) => { ui.Prompt("Open Folder", error); }); };            
            ui.OnSelectRecordStudioPresetFileInProject = (presetName) => { recordStudioManager.SelectPresetFileInProject(userPref.Collection, presetName, (error) => { ui.Prompt("Open Folder Root", error); }); };
            // Loading a preset plays its clip, applies its emotion, switches to the recording
            // studio camera with the preset's height, rotation and zoom, and syncs the UI. A
            // missing preset prompts; a missing clip stops after GetRecordStudioClip has prompted.
            ui.OnRecordStudioLoadPreset = (presetName) => {
                var data = recordStudioManager.LoadPreset(userPref.Collection, presetName);

                if (data == null)
                {
                    ui.Prompt("Record Studio Error", "Null data");
                    return;
                }
                var clip = GetRecordStudioClip(data.ClipName);
                
                if (!clip)
                {
                    return;
                }
                data.Clip = clip;
                animation.PlayClip(clip);
                InternalOnSetEmotion(data.EmotionName, data.EmotionPhoneme, data.EmotionCoef);
                cameraManager.SetViewType(CameraViewType.RecordingStudio);
                cameraManager.SetCameraPosition(CameraViewType.RecordingStudio, data.CameraPositionY);
                cameraManager.SetCameraRotation(CameraViewType.RecordingStudio, data.CameraEulerAnglesY);
                cameraManager.SetCameraZoom(CameraViewType.RecordingStudio, data.CameraZoom);
                ui.SelectViewerCameraView(CameraViewType.RecordingStudio);
                ui.SetViewerCameraData(CameraViewType.RecordingStudio, cameraManager.GetData(CameraViewType.RecordingStudio));
                ui.SetRecordingStudioData(data);
            };
            ui.OnRecordStudioSavePreset = (data, onComplete) => {
                // PresetName settles the name for the collection before the existence check; an
                // existing preset is overwritten only after the user answers YES.
                data.PresetName = recordStudioManager.PresetName(userPref.Collection, data.PresetName);

                if (recordStudioManager.PresetExists(userPref.Collection, data.PresetName))
                {
                    ui.Prompt("Save Preset", $"\"{data.PresetName}\" preset already exists. \nDo you want to replace?", "YES", () => {
                        RecordStudioSavePresetProcess(data, onComplete);
                    }, "NO", null);
                    return;
                }
                RecordStudioSavePresetProcess(data, onComplete);
            };
            // Renders the preset as saved: the data is reloaded by name, so unsaved edits in the
            // UI are not used. The viewer camera is off during the render and is turned back on
            // after success, failure or a missing clip.
            ui.OnRecordStudioRecordSequence = data => {
                data = recordStudioManager.LoadPreset(userPref.Collection, data.PresetName);
                
                if (data == null)
                {
                    ui.Prompt("Record Studio Error", $"Null data.\nRecording Process Aborted.");
                    return;
                }
                cameraManager.ViewerCameraState(false);
                cameraManager.SetViewType(CameraViewType.RecordingStudio);
                cameraManager.SetCameraPosition(CameraViewType.RecordingStudio, data.CameraPositionY);
                cameraManager.SetCameraRotation(CameraViewType.RecordingStudio, data.CameraEulerAnglesY);

                var clip = GetRecordStudioClip(data.ClipName);

                if (!clip)
                {
                    cameraManager.ViewerCameraState(true);
                    return;
                }

                recordStudioManager.ProcessSingleRender(cameraManager.MainCamera(), data, clip,
                    () => { 
                        cameraManager.ViewerCameraState(true);
                        ui.NowLoadingClose(null);
                        ui.RenderSequenceState(false);
                    },
                    (progress, texture) => { Debug.Log($"\"Record Studio Render: \" + texture.name: ( {progress}%)"); },
                    error => {
                        cameraManager.ViewerCameraState(true);
                        ui.RenderSequenceState(false);
                        ui.Prompt("Record Studio - ERROR", error);
                    });
            };
            ui.OnOpenBatchRenderOutputFolder = (presetName) => { recordStudioManager.OpenBatchRenderOutputFolder(userPref.Collection, presetName, (error) => { ui.Prompt("Open Folder", error); }); };
            ui.OnOpenBatchRenderOutputFolderRoot = () => { recordStudioManager.OpenBatchRenderOutputFolderRoot(userPref.Collection, (error) => { ui.Prompt("Open Folder", error); }); };            
            // Batch rendering switches the server manager to the local blockchain JSON source and,
            // when no IDs are given, renders every pre-order NFT ID of the collection. The clip is
            // resolved once and set on both the data and its render preset.
            ui.OnBatchRender = data => {
                server.SetNftJsonSource(JsonSource.Local_Json_Blockchain);
                cameraManager.ViewerCameraState(false);
                if (data.CharactersIdx == null)
                {
                    Debug.Log($"OnBatchRender () >> data.CharactersIdx is null");
                    data.CharactersIdx = dataManager.GameData.GetPreOrderDatas(userPref.Collection).Select(a => a.NftID).ToArray();
                }
                
                data.Clip = GetRecordStudioClip(data.ClipName);
                
                if (!data.Clip)
                {
                    cameraManager.ViewerCameraState(true);
                    return;
                }
                data.RenderPreset.Clip = data.Clip;

                recordStudioManager.BatchRender(cameraManager.MainCamera(), userPref.Collection, data,
                    () => { 
                        cameraManager.ViewerCameraState(true);
                        ui.NowLoadingClose(null);
                        ui.RenderSequenceState(false);
                        ui.Prompt("Batch Render", "Render complete successfuly.\nCheck report log for more information.");
                    },
                error => {
                    cameraManager.ViewerCameraState(true);
                    ui.RenderSequenceState(false);
                    ui.Prompt("Batch Render - ERROR", error);
                });
            };
            ui.OnSelectMainCamera = () => { cameraManager.SetViewType(CameraViewType.RecordingStudio); };
            ui.OnOverrideBackgroundState = state => { assetManager.BackgroundAssetState(!state); };
            ui.OnOverrideBackgroundColor = color => { cameraManager.SetBackgroundColor(color); }; 

            recordStudioManager.Init();
            recordStudioManager.SetRenderGateTransform(ui.GetRenderGateTransform()); // Need to Init before setting

            onComplete();
        }

        /// <summary>
        /// Sets server defaults (OpenSea JSON, addressable prefabs) and routes its download
        /// progress, errors, URLs, pictures and NFT data to the UI and handlers. CoreReady later
        /// replaces the JSON source.
        /// </summary>
        void ServerInit(Action onComplete)
        {
            server.SetWWWLoader(wwwLoader);
            server.SetNftJsonSource(JsonSource.OpenSea); // OpenSea      
            server.SetPrefabSource(PrefabSource.Addressable);
            server.OnDownloadComplete = ui.NowLoadingClose;
            server.OnDownloadProgress = ui.ServerLoadingProgress;
            server.OnDownloadError = ui.ServerLoadingError;
            server.OnSetNftJsonUrl = ui.ServerSetUrl;
            server.OnNftPictureDownloaded = ui.OpenSeaPictureDownloaded;
            server.OnNftDataReceived = InternalOnServerUpdate;
            server.OnTryGetLocal = nftManager.GetLocalJsonBlockchain;
            server.OnErrorPromptUser = ui.Prompt;
            jsonToServer.OnTraitsUpdateDone = ui.SetJsonUploadStatus;

            onComplete();
        }

        /// <summary>
        /// Pushes starting values into the UI: graphics settings, collection names, viewer version
        /// from the viewer/viewer_version text resource, git branch, user, camera data for all
        /// three views, emotions, login credentials and the source dropdowns selected from
        /// preferences. Also routes camera refreshes to the UI.
        /// </summary>
        void SetDefaultValues(Action onComplete)
        {
            ui.AmbienceClear();
            ui.SetAntiAliasingLevel(graphic.GetAntiAliasingLevel());
            ui.SetHDRState(graphic.GetHDRState());
            ui.SetQualityLevels(graphic.GetGraphicQualityLevels());
            ui.SetQualityLevel(graphic.GetGraphicQualityLevelName());
            ui.SetCollections(Enum.GetNames(typeof(NFTGroup)));
            var resource = Resources.Load("viewer/viewer_version") as TextAsset;
            ui.SetViewerVersion(resource.text);
            ui.SetGitBranchName(GitManager.GetBranchName());
            SetUser(userPref.UserName, userPref.UserAccess);
            ui.SetViewerCameraData(CameraViewType.FullBody, cameraManager.GetData(CameraViewType.FullBody));
            ui.SetViewerCameraData(CameraViewType.Head, cameraManager.GetData(CameraViewType.Head));
            ui.SetViewerCameraData(CameraViewType.RecordingStudio, cameraManager.GetData(CameraViewType.RecordingStudio));
            ui.SetEmotionValues(Enum.GetNames(typeof(NewEmotion)));
            cameraManager.OnRefreshCameraUI = ui.RefreshViewerCameraSetting;            
            ui.SetJsonSourceItems(GetJsonSourceValues(), userPref.JsonSource.ToString());
            ui.SetAssetSourceItems(GetAssetSourceValues(), userPref.PrefabSource.ToString());
            ui.SetUserCredential(userPref.UserName, userPref.Password);
            onComplete();
        }

        /// <summary>
        /// The dropdown offers every JsonSource name except Local_Json_Blockchain and
        /// Local_Json_Tordelio; List.Remove drops the first match of each name.
        /// </summary>
        string[] GetJsonSourceValues()
        {
            List<string> stringValues = new List<string>(Enum.GetNames(typeof(JsonSource)));
            stringValues.Remove(JsonSource.Local_Json_Blockchain.ToString());
            stringValues.Remove(JsonSource.Local_Json_Tordelio.ToString());
            return stringValues.ToArray();
        }

        /// <summary>
        /// Same as GetJsonSourceValues for PrefabSource, leaving Local out.
        /// </summary>
        string[] GetAssetSourceValues()
        {
            List<string> stringValues = new List<string>(Enum.GetNames(typeof(PrefabSource)));
            stringValues.Remove(PrefabSource.Local.ToString());
            return stringValues.ToArray();
        }

        /// <summary>
        /// Turns the downloaded user sheet into login data: CSV to JSON, parsed into user records,
        /// filtered to those marked Available, converted to a dictionary and handed to userManager.
        /// Uses dataManager, so it relies on DataInit having run.
        /// </summary>
        void UserLoginDataDownloadComplete(WWWLoaderFactory.RequestData data)
        {
            UserDatas usersData = userManager.ParseUserDatas(CSVToJson(data.DataText));
            dataManager.GameData.UserDatas = usersData.Datas.Where(a => a.Available).ToArray();
            dataManager.GameData.Users = dataManager.GameData.UserDataToDico(dataManager.GameData.UserDatas);
            userManager.SetData(dataManager.GameData.Users);
        }
        
        void UserLoginDataDownloadError(string log)
        {
            ui.NowLoadingError(log);
        }

        /// <summary>
        /// Final setup before loading content: default ambience, empty background, data manager
        /// given to the asset manager, full-body camera view and server asset versions shown, then
        /// JSON source BlockchainOnline and prefab source Addressable set on the server and UI. The
        /// builder refreshes the JSON source and then the prefab source; onComplete runs only after
        /// both succeed, so a failure in either stops start-up (the JSON failure is prompted, the
        /// prefab failure only logged).
        /// </summary>
        void CoreReady(Action onComplete)
        {
            Debug.Log($"CoreReady()");
            ambience.NewDefault();

            background.Clear();
            assetManager.SetDataManager(dataManager);
            // This local server shadows the ServerManager field, which is why the field is written
            // as this.server below.
            var server = JsonSource.Local_Json_Blockchain;
            var assetSource = PrefabSource.Local;

            cameraManager.SetViewType(CameraViewType.FullBody);
            ui.SelectViewerCameraView(cameraManager.GetViewType());
            ui.SetViewerCameraBackgroundColor(cameraManager.GetBackgroundColor());

            ui.SetServerAssetVersions(AppVersionConfig.APP_VERSIONS);
            ui.SetServerAssetVersion(AppVersionConfig.RuntimeAppVersion);

            server = JsonSource.BlockchainOnline;
            assetSource = PrefabSource.Addressable;

            this.server.SetNftJsonSource(server);
            ui.SetJsonSource(server.ToString());

            this.server.SetPrefabSource(assetSource);
            ui.SetAssetSource(assetSource.ToString());
            Debug.Log($"CoreReady() >> A");
            assetBuilder.RefreshJsonSource(server, () => {
                Debug.Log($"assetBuilder.RefreshJsonSource >> SUCCESS");
                assetBuilder.RefreshPrefabSource(assetSource, () => {
                    ui.ViewerCoreReady(true);
                    onComplete();
                }, error => { Debug.LogError(error); });
            }, error => { ui.Prompt("Refresh Json Source", error); });

            // Can print before the refresh callbacks above have run, since they complete whenever
            // the builder reports.
            Debug.Log($"CoreReady() >> B");
        }   

        /// <summary>
        /// Last step: loads the collection saved in preferences. Only on success is the builder
        /// initialized, the step completed and the loading popup closed; on failure the error is
        /// logged and the popup stays open.
        /// </summary>
        async void AsyncInitComplete(Action onComplete)
        {
            await SetCollection(userPref.Collection,
            () => {
                assetBuilder.Init();
                onComplete();
                ui.NowLoadingClose("Done");
                if (destroyLoginIfEditor && Application.isEditor) ui.DestroyLogin();
            }, error => { Debug.LogError(error); });
        }


        /// <summary>
        /// Tags start-up log lines with the current frame number, which shows how the steps spread
        /// over frames.
        /// </summary>
        void AsyncLoadingLog(string log)
        {
            Debug.Log($"================[{Time.frameCount}] AsyncLoadingLog(): {log} ================");
        }

        #endregion
        #region REWORK_MIGRATION_ZONES

        /// <summary>
        /// Captures the current camera height, Y rotation and zoom into the preset before saving it
        /// for the collection, then returns the updated data.
        /// </summary>
        void RecordStudioSavePresetProcess(RecordStudioData data, Action<RecordStudioData> onComplete)
        {
            data.CameraPositionY = cameraManager.GetPositionY();
            data.CameraEulerAnglesY = cameraManager.GetEulerAngleY();
            data.CameraZoom = cameraManager.GetZoom();
            recordStudioManager.SavePreset(userPref.Collection, data);
            onComplete(data);
        }

        /// <summary>
        /// Looks up a clip first among the character's clips, then in the collection's project clip
        /// folder. When neither has it, the user is prompted and null is returned, which each
        /// caller treats as a reason to abort.
        /// </summary>
        AnimationClip GetRecordStudioClip(string clipName)
        {
            var clip = animation.GetClip(clipName);
            
            if (clip)
            {
                return clip;
            }
            clip = animation.GetClipFromProject(userPref.Collection, clipName);
            
            if (clip)
            {
                return clip;
            }
            ui.Prompt("Record Sequence", $"Process Aborted.\nCouldn't find the following clip either in Character Emotion nor Project's {userPref.Collection} clip folder: '{clipName}'.");
            return null;
        }
        #endregion
    }
}
