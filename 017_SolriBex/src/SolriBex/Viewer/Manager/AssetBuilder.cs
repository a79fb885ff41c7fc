/*
 * Builds a character from a collection's trait list by loading Addressables assets.
 * RefreshJsonSource and RefreshPrefabSource pick the data source and the environment, and the
 * prefab path gathers the catalog keys into a map. LoadByIndex then fetches one item's traits from
 * the server or from local JSON. The traits pass through NftDataReceived and GeneratePreview,
 * which patch the attributes, use Check to drop any whose address has no resource location, and
 * hand the rest to Generate. Generate loads the base model first and makes it the body, so
 * LoadAddressable can equip the other traits onto it. Rebuild drives the same pipeline from a map
 * of address strings; the asset, NFT and server managers, the spawn point and the web loader must
 * be set through their setters first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using SolriBex.Viewer.DataManagement.Data;
using SolriBex.Viewer.DataManagement.Enum;
using SolriBex.EnvironmentManagement;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using ZalroVia;
using VelreLin.Factory;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.UI;
using Loyalty;
using Debug = UnityEngine.Debug;

namespace SolriBex.Viewer.Manager
{
    public class AssetBuilder : MonoBehaviour
    {
        public Action<string, float> OnDownloadingAsset;
        public Action<string, string> OnError;
        public Action<Sprite> OnNftPictureDownloaded; 
        /// <summary>
        /// Receives the second and third segments of an asset address, the trait type and the trait
        /// value, as split by AssignAssetToCharacter.
        /// </summary>
        public Action<string,string> OnAssignAssetToCharacter;
        public Action<GameObject> OnBackgroundLoaded;
        public Action<GameObject> OnBaseModelLoaded;
        public Action OnClearAsset;
        public Action<string> OnServerJsonDownloaded;
        /// <summary>
        /// Raised by GeneratePreview with the patched input traits first and, second, the subset
        /// whose addresses have a resource location.
        /// </summary>
        public Action<TraitsData, TraitsData> OnSetAssetInformation;
        public Action<string> OnSetServerSource;
        public Action<string> OnSetServerUrl;
        /// <summary>
        /// Receives the primary key to internal id map once LoadAddressableData has rebuilt it from
        /// the catalog.
        /// </summary>
        public Action<Dictionary<string, string>> OnSetAddressable;
        
        // ######################################
        //
        // NEW VARIABLES
        //
        // ######################################   
        
        
        // Tordelio Server Parameters
        // ######################################
        [Header("Tordelio Data")]
        [SerializeField] private EnvironmentConfig staggingEnv;
        /// <summary>
        /// Serves the release sources in both refresh methods; staggingEnv covers the staging and
        /// test sources.
        /// </summary>
        [SerializeField] private EnvironmentConfig productionEnv;
        
        // OFFLINE-ONLINE IMPLEMENTATION
        // ######################################
        [SerializeField] private List<CollectionConfiguration> configs;
        /// <summary>
        /// Read only by the start log of LoadAddressableData; the TEST prefab source sets it to
        /// false.
        /// </summary>
        [SerializeField] private bool simulateOnlineLoad = false;

        /// <summary>
        /// Each entry is matched to a collection through its group field; GeneratePreview, Check
        /// and Generate each stop when no entry matches the requested group.
        /// </summary>
        public List<CollectionConfiguration> Configs => this.configs;

        // Avatar Helper Objects
        // ######################################
        private Transform spawnPoint;               // Spawn point of the character
        /// <summary>
        /// Maps each catalog primary key to its internal id; it is rebuilt from scratch by
        /// LoadAddressablesDataFromCatalog and stays null until that has run.
        /// </summary>
        private Dictionary<string, string> addressables;
        /// <summary>
        /// Set by SetAssetManager and used to patch attributes, to declare which trait types are
        /// being loaded, and to register each loaded ComponentAsset under its trait type.
        /// </summary>
        private AssetManager assetManager;      
        private NftManager nftManager;
        private ServerManager server;
        private WWWLoaderFactory wwwLoader;
            
        // Addressables Data
        // ######################################
        private AddressableConfigurator configurator; 
        
        // ######################################
        //
        // OLD VARIABLES
        //
        // ######################################
        [SerializeField] private List<TraitsData> configData;

        // Avatar Data
        [SerializeField] private GameObject currentBodyModel;

        [SerializeField] private int selectedNFTIndex;
        /// <summary>
        /// Collection used by LoadByIndex for server and local lookups; Rebuild overwrites it with
        /// the collection parsed from the asset addresses.
        /// </summary>
        [SerializeField] private NFTGroup selectedNFTGroup;
        
        // ######################################
        // GETTERS AND SETTERS
        // ######################################
        public List<TraitsData> ConfigData => configData;
        public GameObject CurrentBodyModel
        {
            get => currentBodyModel;
            set => currentBodyModel = value;
        }
        public NFTGroup SelectedNFTGroup => selectedNFTGroup;

        public async void Init()
        {
           
        }

        public void SetAssetManager(AssetManager assetManager)
        {
            this.assetManager = assetManager;
        }
        
        public void SetNftManager(NftManager nftManager)
        {
            this.nftManager = nftManager;
        }

        public void SetServerManager(ServerManager server)
        {
            this.server = server;
        }

        public void SetSpawnPoint(Transform trSpawn)
        {
            this.spawnPoint = trSpawn;
        }

        public void SetWWWLoader(WWWLoaderFactory wwwLoader)
        {
            this.wwwLoader = wwwLoader;
        }

        /// <summary>
        /// ClearAllAssets raises OnClearAsset and empties lastAssets before the body object, if
        /// any, is destroyed.
        /// </summary>
        public void DestroyCharacter()
        {
            ClearAllAssets();
            if (currentBodyModel) Destroy(currentBodyModel);
        }
        
        public void SetCollection(NFTGroup nft)
        {
            selectedNFTGroup = nft;
        }

        public void SetSelectedNftIndex(int index)
        {
            selectedNFTIndex = index;
        }

        /// <summary>
        /// Picks the environment by JSON source and calls onComplete right after SetEnvironment
        /// returns; onError is handed to SetEnvironment and is not called here directly.
        /// </summary>
        public void RefreshJsonSource(JsonSource jsonSource, Action onComplete, Action<string> onError)
        {
            Debug.Log($"RefreshJsonSource({jsonSource.ToString()}) >> START");

            switch (jsonSource)
            {
                case JsonSource.Tordelio_Release:
                    
                    configurator = new AddressableConfigurator();
                    // Without an EnvironmentManager the method logs a warning and returns, so
                    // neither onComplete nor onError runs.
                    if (EnvironmentManager.HasReference)
                    {
                        EnvironmentManager.Instance.SetEnvironment(productionEnv.environmentName, onError);             
                    }
                    else
                    {
                        Debug.LogWarning($"RefreshJsonSource({jsonSource.ToString()}): EnvironmentManager no found. Set environment first!");
                        return;
                    }

                    break;
                
                case JsonSource.Tordelio_Stagging:
                case JsonSource.SERVER_TEST:
                case JsonSource.TEST:
                case JsonSource.CUSTOM:
                    
                    configurator = new AddressableConfigurator();
                    if (EnvironmentManager.HasReference)
                    {
                        EnvironmentManager.Instance.SetEnvironment(staggingEnv.environmentName, onError);             
                    }
                    else
                    {
                        Debug.LogWarning($"RefreshJsonSource({jsonSource.ToString()}): EnvironmentManager no found. Set environment first!");
                        return;
                    }

                    break;
            }
            
            // Also reached for any source not listed in the switch, which changes nothing but
            // still reports completion.
            onComplete.Invoke();
            
            Debug.Log($"RefreshJsonSource({jsonSource.ToString()}, buildCharacter = ) >> END");
        }

        /// <summary>
        /// Stores the prefab source on the server, switches environment when the source needs one,
        /// and then loads the catalog map; completion and errors come back through the two
        /// callbacks.
        /// </summary>
        public void RefreshPrefabSource(PrefabSource source, Action onComplete, Action<string> onError)
        {
            Debug.Log($"RefreshPrefabSource({source.ToString()}, buildCharacter = ) >> START");

            if (!server)
            {
                string error = $"server is null";
                Debug.LogError(error);
                onError?.Invoke(error);
                return;
            }
            
            server.SetPrefabSource(source);
            
            // The switch reads the source back from the server instead of using the argument, so
            // it acts on whatever SetPrefabSource stored.
            switch (server.GetPrefabsSource())
            {

                case PrefabSource.Tordelio_Release:
                {
                    configurator = new AddressableConfigurator();
                    
                    configurator.ChangeEnvironment(productionEnv, () =>
                        {
                            // This code will be executed after the environment is changed
                            RefreshPrefabSourceSuccess(onComplete,onError);
                        },
                        onError);
                }
                    // Returning here leaves completion to the ChangeEnvironment callback, which is
                    // why the END log below is only written for the other sources.
                    return;
                
                case PrefabSource.Tordelio_Stagging:
                {
                    configurator = new AddressableConfigurator();
                    
                    configurator.ChangeEnvironment(staggingEnv, () =>
                        {
                            // This code will be executed after the environment is changed
                            RefreshPrefabSourceSuccess(onComplete,onError);
                        },
                        onError);
                }

                    return;
                
                case PrefabSource.TEST: // Simulate server load
                    simulateOnlineLoad = false;
                    break;
            }
            // Every other source skips the environment change and goes straight to loading the
            // catalog map.
            RefreshPrefabSourceSuccess(onComplete,onError);

            Debug.Log($"RefreshPrefabSource({source.ToString()}) >> END");
        }

        /// <summary>
        /// The UniTask is not awaited, so the caller returns before the catalog walk ends and
        /// learns of completion only through onComplete.
        /// </summary>
        private void RefreshPrefabSourceSuccess(Action onComplete, Action<string> onError)
        {
            LoadAddressableData(onComplete,onError).Forget();
        }

        /// <summary>
        /// Destroys the current body, then starts LoadByIndex without awaiting it and with a null
        /// spawn point, so this task finishes before the load does.
        /// </summary>
        public async UniTask LoadByID(int index, Action onComplete, Action<string> onError, bool downloadOnlineData)
        {
            if (currentBodyModel) Destroy(currentBodyModel);
            LoadByIndex(index, onComplete, onError, null, downloadOnlineData).Forget();            
        }

        /// <summary>
        /// Clears the current assets, reports the JSON source, and then gets the traits for nftId
        /// from the server or from local JSON, depending on the server's JSON source.
        /// </summary>
        public async UniTask LoadByIndex(int nftId, Action onComplete, Action<string> onError, Transform spawnPoint, bool downloadOnlineData)
        {
            Debug.Log($"LoadByIndex({nftId}, {spawnPoint})");
            
            ClearAllAssets();

            //Opensea BYPASS WITH [downloadOnlineData]            
            if (downloadOnlineData && !nftManager.BlockchainUnrelated(selectedNFTGroup))
            {
                server.LoadOpenSeaData(selectedNFTGroup,nftId);   
            }
            // Invoked without a null check, so a handler must be attached before this runs.
            OnSetServerSource(server.GetNftJsonSource().ToString());
            
            switch (server.GetNftJsonSource())
            {
                case JsonSource.Tordelio_Stagging:
                case JsonSource.Tordelio_Release:
                    // Only starts the server request; this method starts no build for the Tordelio
                    // sources.
                    server.LoadTordelioData(selectedNFTGroup, nftId);
                    break;
                
                // The online sources build where ServerManager.LoadOpenSeaData hands the data on.
                case JsonSource.BlockchainOnline:
                case JsonSource.OpenSea:
                case JsonSource.OceanOnline:
                    break;

                case JsonSource.Local_Json_Blockchain:
                case JsonSource.Local_Json_Tordelio:
                case JsonSource.SERVER_TEST:
                case JsonSource.TEST:
                    // A null result means the collection or source has no local JSON, which is
                    // reported through onError before any build starts.
                    OpenSeaData jsonData = nftManager.LocalData(server.GetNftJsonSource(), selectedNFTGroup, nftId);
                    
                    if (jsonData == null)
                    {
                        string error = $"LoadByIndex({nftId}): Unsupported Json. Contact @Jordan";
                        Debug.LogError(error);
                        onError.Invoke(error);
                        return;
                    }

                    //Opensea BYPASS WITH [downloadOnlineData]
                    if (downloadOnlineData && !nftManager.BlockchainUnrelated(selectedNFTGroup))
                    {
                        // Load OpensSea thumbmail
                        wwwLoader.Request(jsonData.ImageURL(), WWWLoaderFactory.DataType.Sprite,
                            null,
                            (float progress) =>
                            {
                            },
                            (WWWLoaderFactory.RequestData data) => { OnNftPictureDownloaded.Invoke(data.DataSprite); },
                            null);
                    }
                 
                    // Build errors from here go to Debug.LogError rather than to the caller's
                    // onError.
                    NftDataReceived(selectedNFTGroup, nftManager.OpenSeaToTraitData(jsonData,nftId), onComplete, Debug.LogError);
                    break;
                
                // CUSTOM does nothing here, and neither callback runs.
                case JsonSource.CUSTOM:
                    break;
                
                default:
                    string errorMessage = $"LoadByIndex({nftId}): Unhandled Nft Json Source: {server.GetNftJsonSource().ToString()};)";
                    Debug.LogError(errorMessage);
                    onError.Invoke(errorMessage);
                    break;
            }
        }

        void OpenSeaAttributesToTraitData(OpenSeaAttribute attributes)
        {
            
        }

        /// <summary>
        /// Publishes the traits as indented JSON through OnServerJsonDownloaded and then builds
        /// them under the stored spawn point.
        /// </summary>
        public void NftDataReceived(NFTGroup nftCollection, TraitsData traitsData, Action onComplete, Action<string> onError)
        {
            string jsonDataString = JsonConvert.SerializeObject(traitsData, Formatting.Indented);
            OnServerJsonDownloaded.Invoke(jsonDataString);
            GeneratePreview(traitsData, nftCollection, spawnPoint, onComplete, onError);
        }

        // >>> NEW PREVIEW GENERATION
        public void GeneratePreview(TraitsData data, NFTGroup nftCollection, Transform spawnPoint, Action onComplete, Action<string> onError)
        {
            if (currentBodyModel) Destroy(currentBodyModel);

            Debug.Log(nftCollection+" >> BEFORE: "+string.Join(" - ",data.attributes.Select((a => {return a.trait_type+"."+a.value;}))));

            // Fix data
            assetManager.DirtyPatchValuesFix(nftCollection, data.attributes);
            assetManager.SkinCheckAndFix(nftCollection, data.attributes);
            assetManager.GenderCheckAndFix(nftCollection, data.attributes);
            
            Debug.Log(nftCollection+" >> AFTER: "+string.Join(" - ",data.attributes.Select((a => {return a.trait_type+"."+a.value;}))));

            // Empties the stored spawn point, not the spawnPoint argument, which is only passed on
            // to Generate.
            if (this.spawnPoint)
            {
                this.spawnPoint.DestroyAllChild();
            }
            
            currentBodyModel = null;
            
            // Checked before Check runs so that a missing configuration reaches onError; Check
            // itself returns silently in that case.
            var col = configs.Find(x => x.group == nftCollection);
            if (col == null)
            {
                string error = $"No config file found for:{nftCollection.ToString()}";
                Debug.LogError(error);
                onError.Invoke(error);
                return;
            }
            
            // The build waits for Check: Generate gets only the attributes that have a resource
            // location, while the event gets both lists.
            Check(data, nftCollection, (newData) =>
            {
                Generate(newData, nftCollection, spawnPoint);   
                OnSetAssetInformation.Invoke(data, newData);
            });
        }
        
        /// <summary>
        /// Looks up a resource location for each attribute's address and calls onCheckingDone with
        /// a copy that keeps only the attributes whose address resolved.
        /// </summary>
        public async void Check(TraitsData data, NFTGroup nftGroup, Action<TraitsData> onCheckingDone = null, Action<float> onProgressUpdate = null) 
        {
            // load config information
            var col = configs.Find(x => x.group == nftGroup);
            // Returns with no callback when the group has no configuration.
            if (col == null) return;

            int totalAttributes = data.attributes.Count;
            int count = 0;
            
            // A new TraitsData keeps the caller's object intact; only id, name and the kept
            // attributes are carried over.
            var newData = new TraitsData();
            newData.id = data.id;
            newData.name = data.name;
            newData.attributes = new List<NFTAttribute>();

            List<AsyncOperationHandle<IList<IResourceLocation>>> operations = new List<AsyncOperationHandle<IList<IResourceLocation>>>();
                    
            
            foreach (var item in data.attributes)
            {
                Debug.Log("Check().item = "+item.value);
                // Make asset names lowercase and remove spaces such as: > White Female >> white_female
                string cleanTraitType = AssetManager.OriginalNameToAddressable(item.trait_type);
                string cleanTraitValue = AssetManager.OriginalNameToAddressable(item.value);
                // The address is the lowercase group name, the cleaned trait type and the cleaned
                // trait value joined by slashes, the same pattern used by Generate and split by
                // Rebuild and AssignAssetToCharacter.
                string finalName = GetAddressableGrpPrefix(nftGroup).ToLower() + "/" + cleanTraitType + "/" + cleanTraitValue;

                Debug.Log("finalName = "+finalName);
                
                var handle = Addressables.LoadResourceLocationsAsync(finalName);
                
                operations.Add(handle);

                int opCount = operations.Count;

                // Completions may arrive in any order, so kept attributes are appended in
                // completion order rather than input order.
                handle.Completed += (value) =>
                {
                    bool exist;
                    PreviewManager_Completed(value, finalName, out exist);

                    if (exist)
                    {
                        newData.attributes.Add(item);
                    }

                    // Each completion adds one step: with 4 attributes, the third completion
                    // reports 3 / 4 = 0.75.
                    float progress = (float)(++count) / totalAttributes;
                    onProgressUpdate?.Invoke(progress);

                    // Fires once, on whichever completion brings the count to the total; with an
                    // empty attribute list no handle is created and it never fires.
                    if(count == totalAttributes)
                    {
                        onCheckingDone?.Invoke(newData);
                    }
                };
            }
            // Only logs the combined handle progress; callers get progress through
            // onProgressUpdate from the completion handlers instead.
            MonitorProgress(operations, totalAttributes, (progress) =>
            {
                Debug.Log("MonitorProgress: " + progress);
            });
        }

        /// <summary>
        /// Polls the handles until a pass finds all of them done, reporting the mean progress on
        /// each pass; it returns at once when there is no callback.
        /// </summary>
        private async void MonitorProgress(List<AsyncOperationHandle<IList<IResourceLocation>>> operations,
            int totalOperations, Action<float> onProgressUpdate)
        {
            if(onProgressUpdate == null) return;
            
            bool allCompleted = false;

            while (!allCompleted)
            {
                allCompleted = true;
                float totalProgress = 0f;

                foreach (var op in operations)
                {
                    if (!op.IsDone)
                    {
                        allCompleted = false;
                        totalProgress += op.PercentComplete;
                    }
                    else totalProgress += 1; // Add 1 for completed operation
                }

                // Calculate the mean progress
                float meanProgress = totalProgress / operations.Count;
                onProgressUpdate?.Invoke(meanProgress); // Output progress as percentage
                // Yields between passes so that polling does not block the main thread; the last
                // report comes from the pass that finds every handle done.
                await System.Threading.Tasks.Task.Yield();
            }
        }
        
        /// <summary>
        /// Sets exist to true only when the lookup succeeded and returned at least one location; a
        /// failed lookup yields false with no warning.
        /// </summary>
        private void PreviewManager_Completed(AsyncOperationHandle<IList<IResourceLocation>> handle, string loadedData, out bool exist)
        {
            exist = true;
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                IList<IResourceLocation> result = handle.Result;
                if (result == null || result.Count <= 0)
                {
                    exist = false;
                    Debug.LogWarning("ViewerManager.PreviewManager_Completed: " + loadedData + " doesn't exist.");
                }
            }
            else
            {
                exist = false;
            }
        }

        /// <summary>
        /// Returns the upper-case enum name; every address builder here lowercases it again.
        /// </summary>
        string GetAddressableGrpPrefix(NFTGroup nftGroup)
        {
            return nftGroup.ToString().ToUpper();
        }

        /// <summary>
        /// Loads the trait assets for one character, with the base model trait first when the data
        /// has one, so the remaining traits can be equipped onto it.
        /// </summary>
        public void Generate(TraitsData data, NFTGroup nftGroup, Transform spawnPoint = null)
        {
            Debug.Log($"Generate({nftGroup.ToString()}): {string.Join(", ",data.attributes.Select(a => a.trait_type.ToString()))}");
            
            CollectionConfiguration config = configs.Find(x =>
            {
                return x.group == nftGroup;
            });

            if (config == null)
            {
                return;
            }

            // Declares the lowercase trait types about to load before any load starts.
            string[] names = data.attributes.Select(a =>
            {
                return a.trait_type.ToString().ToLower();
            }).ToArray();
            assetManager.SetAssetsToLoad(names);
            // The base model is the attribute whose lowercase trait type equals the
            // configuration's baseModelTrait.
            NFTAttribute baseModel = data.attributes.Find(x => x.trait_type.ToString().ToLower() == config.baseModelTrait);
        
            if (baseModel != null)
            {
               string cleanTraitType = AssetManager.OriginalNameToAddressable(config.baseModelTrait);
               string cleanTraitValue = AssetManager.OriginalNameToAddressable(baseModel.value);

               // The type segment is config.baseModelTrait as configured, while the value segment
               // is cleaned like the other traits.
               string finalName = GetAddressableGrpPrefix(nftGroup).ToLower() + "/" + config.baseModelTrait + "/" + cleanTraitValue;

                currentBodyModel = null;
                Addressables.LoadAssetAsync<GameObject>(finalName).Completed += (AsyncOperationHandle<GameObject> result) =>
                {
                    if (result.Status == AsyncOperationStatus.Succeeded)
                    {
                        // Parents the model under the spawnPoint argument when given, otherwise
                        // under the stored spawn point.
                        GameObject currentBaseModel = Instantiate(result.Result, spawnPoint ? spawnPoint.transform : this.spawnPoint.transform);
                        
                        ComponentAsset asset = currentBaseModel.GetComponent<ComponentAsset>();
                        assetManager.AddAsset(asset.TraitType, asset);

                        AssignAssetToCharacter(finalName, currentBaseModel);
                        
                        Debug.Log(">>> currentBaseModel : "+currentBaseModel);
                        
                        if (!spawnPoint)
                        {
                           // With no spawnPoint argument, the model is parented under the stored
                           // spawn point but moved to the world origin.
                           currentBaseModel.transform.position = Vector3.zero;
                        }
                        
                        SetBodyModel(currentBaseModel);

                        // The other traits start loading only after the body is set, so each
                        // LoadAddressable call can find the MagicaDresser on it; the base model
                        // attribute itself is skipped.
                        foreach (NFTAttribute attrib in data.attributes)
                        {
                            if (attrib != baseModel)
                            {
                                // Load by addressables
                                string cleanTraitTypeInternal = AssetManager.OriginalNameToAddressable(attrib.trait_type);
                                string cleanTraitValueInternal = AssetManager.OriginalNameToAddressable(attrib.value);
                                string finalNameInternal = GetAddressableGrpPrefix(nftGroup).ToLower() + "/" + cleanTraitTypeInternal + "/" + cleanTraitValueInternal;

                                LoadAddressable(finalNameInternal, Debug.Log, (string assetName, string error) =>
                                {
                                    Debug.Log($"{assetName} >> {error}");
                                });
                            }
                        }
                        // Raised while the remaining trait loads may still be running, since each
                        // of those completes on its own.
                        OnBaseModelLoaded.Invoke(currentBaseModel);
                        return;
                    }
                    // On failure only this log is written; no body is set and no other trait is
                    // loaded.
                    Debug.Log("Load error");
                };
                // Returning here makes the loop below run only when the data has no base model
                // attribute.
                return;
            }

            // Without a base model each trait loads independently; when no body is set,
            // LoadAddressable instantiates each one under the stored spawn point.
            foreach (NFTAttribute attrib in data.attributes)
            {
                string cleanTraitType = AssetManager.OriginalNameToAddressable(attrib.trait_type);
                string cleanTraitValue = AssetManager.OriginalNameToAddressable(attrib.value);
                string finalName = GetAddressableGrpPrefix(nftGroup).ToLower() + "/" + cleanTraitType + "/" + cleanTraitValue;

                LoadAddressable(finalName, Debug.Log, (string assetName, string error) =>
               {
                   Debug.Log($"{assetName} >> {error}");
               });
            }            
        }
        
        void SetBodyModel(GameObject go)
        {
            Debug.Log($"SetBodyModel({go.name})");
            currentBodyModel = go;
        }

        /// <summary>
        /// Rebuilds the catalog map and then raises OnSetAddressable with it before calling
        /// onComplete.
        /// </summary>
        public async UniTask LoadAddressableData(Action onComplete, Action<string> onError)
        {
            Debug.Log($"LoadAddressableData(): simulateOnlineLoad = {simulateOnlineLoad}; >>> START");

           LoadAddressablesDataFromCatalog(()=>

               {
                   Debug.Log("LoadAddressableData() >>> END");
                   OnSetAddressable.Invoke(addressables);
                   onComplete.Invoke();
               }, onError).Forget();
        }

        /// <summary>
        /// Walks every key of every registered resource locator and records each location's primary
        /// key and internal id in the addressables map.
        /// </summary>
        public async UniTask LoadAddressablesDataFromCatalog(Action onComplete, Action<string> onError)
        {
            Debug.Log($"[ADDLOAD] Add from Catalog");
            
            // A fresh map each call, so keys from an earlier catalog load do not remain.
            addressables = new Dictionary<string, string>();
            
            foreach (var locator in Addressables.ResourceLocators)
            {
                foreach (var key in locator.Keys)
                {
                    // Resolve the location for this key
                    var locationsHandle = Addressables.LoadResourceLocationsAsync(key);
                    // Each key is resolved and awaited before the next, so the walk takes one
                    // async round per catalog key.
                    await locationsHandle.ToUniTask();

                    if (locationsHandle.Status == AsyncOperationStatus.Succeeded)
                    {
                        foreach (var loc in locationsHandle.Result)
                        {
                            // The first location seen for a primary key wins, and primary keys
                            // containing ".bundle" are left out.
                            if (!addressables.ContainsKey(loc.PrimaryKey) && !loc.PrimaryKey.Contains(".bundle"))
                                addressables.Add(loc.PrimaryKey, loc.InternalId);
                        }
                    }

                    // Released after reading, since only the key and id strings copied into the
                    // map are kept.
                    Addressables.Release(locationsHandle);
                }
            }
            onComplete.Invoke();
            
        }

        /// <summary>
        /// Turns a map whose values are addresses of the form collection/type/value into
        /// attributes, takes the collection from the addresses, and builds a preview, keeping the
        /// map as lastAssets.
        /// </summary>
        public async UniTaskVoid Rebuild(Dictionary<string, string> assets)
        {
            Debug.Log("Rebuild(). Check log below from whole traits:\n- " + string.Join("\n- ",
                assets.Select(a => {return a.Key+" : "+a.Value;})));
            
            // Copied before ClearAllAssets, which empties lastAssets.
            Dictionary<string, string> previousAssets = new Dictionary<string, string>(lastAssets);
            ClearAllAssets();

            NFTGroup nftGroup = selectedNFTGroup;

            foreach (string key in assets.Keys)
            {
                // Case-insensitive here: a "none" value is skipped unless its key is "Default",
                // which instead tries to fall back to the previous address.
                if (assets[key].ToLower() == "none")
                {
                    if (key == "Default")
                    {
                        if (previousAssets != null && previousAssets.ContainsKey(key))
                        {
                            Debug.Log("<color=red> Detected wrong body (default) asset: Will assign previous one");
                            // Reuses the Default address from the previous Rebuild, so the body
                            // stays the same when the new map has none.
                            assets[key] = previousAssets[key];
                        }
                        else // AUSNAHM: When new model is loaded with previous default BODY !! Error
                        {
                            // With no previous Default the value stays "none" and still falls
                            // through to the split below.
                            Debug.LogError("Critical issue: not available body found: Character can't be created");
                            Debug.Log($"Available Asset:" + string.Join("\n", previousAssets.Select(a =>
                            {
                                return a.Key + " : " + a.Value;
                            })));
                        }
                    }
                    else
                    {
                        continue;
                    }
                    
                }
                string[] data = assets[key].Split('/');
                // Overwritten on each pass, so the collection of the last address processed
                // decides the group.
                nftGroup = StringToCollection(data[0]);
            }

            List<NFTAttribute> attributes = new List<NFTAttribute>();

            foreach (string key in assets.Keys)
            {
                // Exact upper-case match here, unlike the case-insensitive test in the first pass.
                if (assets[key] == "NONE")
                {
                    continue;
                }

                // An address such as "grp/hair/red" gives trait type "hair" and value "red";
                // values with fewer than three segments are skipped.
                string[] data = assets[key].Split('/');

                // Ignore the key index 0: that holds the collection
                if (data.Length <= 2)
                {
                    continue;
                }

                string traitName = data[1];
                string traitValue = data[2];

                attributes.Add(new NFTAttribute {trait_type = traitName, value = traitValue});
            }

            // Declares the trait types to load here, and Generate declares them again from the
            // filtered list.
            assetManager.SetAssetsToLoad(attributes.Select(a => { return a.trait_type; }).ToArray());
            Debug.Log(JsonConvert.SerializeObject(attributes, Formatting.Indented));
            selectedNFTGroup = nftGroup;

            // Goes through GeneratePreview, so the rebuilt traits are patched and filtered by
            // Check just like server data.
            GeneratePreview(new TraitsData()
            {
                collectionID = selectedNFTGroup.ToString().ToLower(),
                attributes = attributes
            },
            nftGroup, spawnPoint, () => { }, Debug.LogError);
            
            // Stored after the preview starts, for the Default fallback in the next Rebuild.
            lastAssets = new Dictionary<string, string>(assets);
        }

        /// <summary>
        /// Last input to Rebuild, kept so that a "none" Default entry can reuse the previous body
        /// address; ClearAllAssets empties it.
        /// </summary>
        [Header("===== RUNTIME DEBUG ONLY =====")]
        Dictionary<string, string> lastAssets = new Dictionary<string, string>();

        /// <summary>
        /// Parses the name, upper-cased, as an NFTGroup; on failure it logs the error and returns
        /// default(NFTGroup), the enum's zero value.
        /// </summary>
        NFTGroup StringToCollection(string name)
        {
            NFTGroup nftGroup = default;

            try
            {
                nftGroup = (NFTGroup) Enum.Parse(typeof(NFTGroup), name.ToUpper());
            }
            catch (Exception e)
            {
                Debug.LogError($"StringToCollection({name}):{e};");
            }

            return nftGroup;
        }
        
        /// <summary>
        /// Loads one asset by address and routes it by kind: backgrounds go out by event, traits
        /// are equipped onto the body when it has a MagicaDresser, and otherwise they are
        /// instantiated under the stored spawn point.
        /// </summary>
        private void LoadAddressable(string finalName, Action<string> onComplete, Action<string, string> onError)
        {
            // The frame count prefix ties the START and END logs of one address together across
            // frames.
            string logPrefix = Time.frameCount.ToString() + " LoadAddressable("+finalName+") - " ;            
            Debug.Log($"{logPrefix}START");
            Addressables.LoadAssetAsync<UnityEngine.Object>(finalName).Completed += (AsyncOperationHandle<UnityEngine.Object> value) =>
            {
                Debug.Log($"{logPrefix}LoadAssetAsync :{finalName} >> {value.Status}");
                switch (value.Status)
                {
                    case (AsyncOperationStatus.Succeeded):
                        
                        // Results that are not GameObjects go to onError, and nothing is
                        // instantiated for them.
                        if (value.Result is GameObject loaded)
                        {
                            ComponentAsset asset = loaded.GetComponent<ComponentAsset>();
                           
                            // A prefab without ComponentAsset is rejected before Init, so nothing
                            // is instantiated or registered.
                            if (!asset)
                            {
                                Debug.Log($"{logPrefix}Component Asset no found on {loaded.name} >> - END");
                                onError.Invoke(finalName, "Component Asset no found");
                                return;
                            }
                            
                            asset.Init();
                            GameObject go = null;
                            // Backgrounds are instantiated with no parent, are not registered with
                            // the asset manager, and leave through OnBackgroundLoaded.
                            if (asset.TraitType == TraitType.Background)
                            {                                
                                go = Instantiate(loaded);

                                OnBackgroundLoaded.Invoke(go);
                                
                                Debug.Log($"{logPrefix}BACKGROUND - END");

                                onComplete.Invoke(finalName);
                                return;
                            }

                            Debug.Log("Loaded GameObject = "+loaded);
                            
                            // When the body has a MagicaDresser, the object returned by Equip is
                            // the one registered, not the loaded prefab.
                            if (currentBodyModel)
                            {
                                MagicaDresser body = currentBodyModel.GetComponent<MagicaDresser>();
                                
                                if (body)
                                {
                                    AssignAssetToCharacter(finalName, loaded);
                                    loaded = body.Equip(loaded);
                                    assetManager.AddAsset(asset.TraitType, loaded.GetComponent<ComponentAsset>());
                                    
                                    Debug.Log($"{logPrefix}EQUIP - END");
                                    onComplete.Invoke(finalName);
                                    return;
                                }
                            }

                            
                            // Fallback when there is no body or it has no MagicaDresser: the
                            // prefab is instantiated under the stored spawn point and the copy's
                            // ComponentAsset is registered.
                            go = Instantiate(loaded, spawnPoint);
                            AssignAssetToCharacter(finalName, loaded);
                            assetManager.AddAsset(asset.TraitType, go.GetComponent<ComponentAsset>());
                            Debug.Log($"{logPrefix}EQUIP - END");
                            Debug.Log($"{Time.frameCount.ToString()} LoadAddressable({finalName}) - ASSIGN - END");
                        }
                        else
                        {
                            onError.Invoke(finalName, "Unknow object type");
                            break;
                        }
                        onComplete.Invoke(finalName);
                        Debug.Log($"{logPrefix}END");
                        break;
                    
                    // None and Failed both pass the status name to onError as the error text.
                    case (AsyncOperationStatus.None):
                        onError.Invoke(finalName, AsyncOperationStatus.None.ToString());
                        break;
                    
                    case (AsyncOperationStatus.Failed):
                        onError.Invoke(finalName, AsyncOperationStatus.Failed.ToString());
                        break;
                }
            };
        }
        
        /// <summary>
        /// Splits the address on "/" and passes segments 1 and 2 to the event, so "grp/hair/red"
        /// gives "hair" and "red"; the address needs at least three segments.
        /// </summary>
        private void AssignAssetToCharacter(string entryAddress, GameObject go)
        {
            Debug.Log($"AssignAssetToCharacter({entryAddress}, {go.name})");
            string[] address = entryAddress.Split("/");
            string type = address[1];
            OnAssignAssetToCharacter.Invoke(type, address[2]);
            return;
        }

        /// <summary>
        /// Empties lastAssets and raises OnClearAsset, which has no null check, so a handler must
        /// be attached first.
        /// </summary>
        private void ClearAllAssets()
        {
            Debug.Log("ClearAllAssets()");
            lastAssets.Clear();
            OnClearAsset.Invoke();
            return;
        }
    }
}
