/*
 * Builds a character for a render request and manages the scene background and lighting around it.
 * Load clears the spawn point and any previous character, then keeps only the traits whose
 * Addressables key exists. It instantiates the base model, equips the remaining traits and applies
 * volume, background and shader data in that order. All Addressables awaits in a load share
 * _loadCancellation, which StopLoad or a later Load cancels. The background can come from a
 * colour, a URL image (an Addressables background matched by slug, or a downloaded and cached
 * texture) or the collection's default background, with _currentLightingConfigSource and
 * _externalVolumeAdded deciding which lighting SetVolume keeps.
 */
using SolriBex.DataManagement;
using SolriBex.DataManagement.Enum;
using SolriBex.DataManagement.Data;
using SolriBex.Dojo.Domain;
using SolriBex.Manager;
using SolriBex.Utilities;
using SolriBex.Utilities.Logging;
using SolriBex.Viewer.Manager;
using Cinemachine;
using Cysharp.Threading.Tasks;
using MagicaCloth2;
using ZalroVia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.UI;
using Logger = SolriBex.Utilities.Logging.Logger;
using Loyalty;
 
 
namespace SolriBex.Manager
{

    /// <summary>
    /// An execution order of -1 makes this Awake run before the Awake of scripts at the default
    /// order 0, so the helper components it adds already exist when those scripts start.
    /// </summary>
    [DefaultExecutionOrder(-1)]
    public class RenderManager : Singleton<RenderManager>
    {
        /// <summary>
        /// The request's unfiltered trait data; Check reads it and builds a filtered copy, leaving
        /// this instance as received.
        /// </summary>
        TraitsData _data;
        CollectionConfiguration _config;
        /// <summary>
        /// Replaced by CancelDownloadProcess before each background change, so a newer colour or
        /// image request cancels the download or default-background load still running for an older
        /// one.
        /// </summary>
        CancellationTokenSource _imageDownloadCancellation;
        /// <summary>
        /// One source per Load; StopLoad cancels it and sets it to null, and the next Load replaces
        /// it.
        /// </summary>
        CancellationTokenSource _loadCancellation;
        VolumeManager _volume;
        AmbienceManager _ambience;
        GraphicManager _graphic;
        CollectionManager _collectionManager;
        BackgroundManager _background;
        AssetManager _assetManager;
        DataManager _dataManager;

        /// <summary>
        /// Filled by AddConfig; LoadConfigFromUrl takes the first entry whose slug occurs in the
        /// image file name, so insertion order decides ties.
        /// </summary>
        List<CollectionConfiguration> _configs = new List<CollectionConfiguration>();
        /// <summary>
        /// Holds the equipped non-background traits of the current character; Load clears it before
        /// LoadAdditionalTraits refills it, and SetVolume reads it for per-item volume overrides.
        /// </summary>
        List<EquippedData> _equippedDataList = new List<EquippedData>();

        CharacterEntity _currentCharacter;
        /// <summary>
        /// Volume profile of a URL-chosen background, kept only while _externalVolumeAdded is true,
        /// so SetVolume can reapply it after a new character loads.
        /// </summary>
        VolumeProfile _currentVolumeBackground = null;
        bool _externalVolumeAdded = false;
        /// <summary>
        /// URL means the background lighting came from an image URL, and ReloadDefaultIfNotUrl then
        /// leaves it alone; Default and Uninitialized let it reload the collection default.
        /// </summary>
        LightingConfigSource _currentLightingConfigSource = LightingConfigSource.Uninitialized;
        [SerializeField] Image _imageBackground;

        /// <summary>
        /// Downloaded textures keyed by the full image URL; DownloadImageAsync adds one after a
        /// successful download, and LoadConfigFromUrl reuses it so the same URL is not requested
        /// again.
        /// </summary>
        Dictionary<string, Texture2D> _memoryCache = new Dictionary<string, Texture2D>();

        bool _stopLoad;

        public static List<CollectionConfiguration> Configs => Singleton<RenderManager>.Instance._configs;

        /// <summary>
        /// Set by LoadAdditionalTraits to the attribute that was taken as the base model.
        /// </summary>
        public NFTAttribute BaseModel { get; private set; }
        public List<EquippedData> GetEquippedDataList => _equippedDataList;
        /// <summary>
        /// The last trait listed in the config's unusedTraits that loaded as a GameObject; Load
        /// shows it through SetBackground after SetVolume.
        /// </summary>
        public EquippedData BackgroundData { get; private set; }

        [SerializeField] CollectionData collectionData;

        /// <summary>
        /// Unity's overloaded null check makes this false again once the current character's object
        /// has been destroyed.
        /// </summary>
        public static bool IsRunning => Singleton<RenderManager>.Instance._currentCharacter != null;
        public static int ConfigsCount => Singleton<RenderManager>.Instance._configs.Count;

        /// <summary>
        /// AssetManager gets its DataManager before any load can use it; BackgroundManager is
        /// looked up in the scene rather than added, so it can be null, which is why its calls use
        /// ?.
        /// </summary>
        void Awake()
        {
            _volume = gameObject.AddComponent<VolumeManager>();
            _ambience = gameObject.AddComponent<AmbienceManager>();
            _graphic = gameObject.AddComponent<GraphicManager>();
            _background = FindObjectOfType<BackgroundManager>();
            _assetManager = gameObject.AddComponent<AssetManager>();
            _dataManager = new DataManager();
            _assetManager.SetDataManager(_dataManager);
            _collectionManager = gameObject.AddComponent<CollectionManager>();
            _graphic.Init();
        }

        public void AddConfig(CollectionConfiguration config)
        {
            _configs.Add(config);
        }

        /// <summary>
        /// The steps run in a fixed order: clear old objects, filter traits, build the base model,
        /// place it, wait for a camera, equip traits, apply volume, show the background, then
        /// convert shaders. Each failure or cancellation returns early and resets _stopLoad, so
        /// only a complete run reaches the shader step.
        /// </summary>
        public async UniTask Load(RenderRequest req)
        {

            // Destroy is deferred to the end of the frame, so the short wait lets the old children
            // disappear before new ones are added under the same parent.
            if (req.spawnPoint.childCount > 0)
            {
                req.spawnPoint.DestroyAllChild();
                Logger.Log("wait clear");
                await UniTask.WaitForSeconds(0.1f);
            }
            Logger.Log("_stopLoad: " + _stopLoad);
            // A StopLoad call made while no load was running is consumed here: the flag is reset
            // and this request is dropped without building anything. One made while a load runs
            // is meant for that load, which consumes it when it ends.
            if (_stopLoad)
            {
                _stopLoad = false;
                return;
            }

            // The wait ends once the character's targeted camera object has been destroyed along
            // with it, which Unity's null comparison reports as null.
            if (_currentCharacter != null)
            {
                CameraShowcaseManager cam = _currentCharacter.targetedCamera;
                Destroy(_currentCharacter.gameObject);

                Logger.Log("wait destroy");
                await UniTask.WaitUntil(() => cam == null);
                await UniTask.WaitForSeconds(0.1f);
            }


            _config = req.config;
            Logger.Log("config: " + _config.group);
            _data = req.data;

            // Cancelling the previous source makes any load still awaiting Addressables with its
            // token stop, so two loads do not build into the scene at once.
            if (_loadCancellation != null)
            {
                _loadCancellation?.Cancel();
                _loadCancellation?.Dispose();
            }

            _loadCancellation = new CancellationTokenSource();
            CancellationToken loadToken = _loadCancellation.Token;

            // These three calls receive the request's attribute list before Check reads it, so
            // whatever they change is what the filtering sees.
            _assetManager.DirtyPatchValuesFix(_config.group, _data.attributes);
            _assetManager.SkinCheckAndFix(_config.group, _data.attributes);
            _assetManager.GenderCheckAndFix(_config.group, _data.attributes);


            // Check can return null when an item throws, for instance on cancellation; the load
            // then stops here without building anything.
            TraitsData newData = await Check(req.onError);
            if (newData == null)
            {
                _stopLoad = false;
                return;
            }

            // Callers receive the filtered data, without the traits that have no Addressables
            // location.
            req.onCheck?.Invoke(newData);
            _assetManager?.ClearAssets();

            // Trait types are lowercased here so the asset manager knows which asset types this
            // build expects.
            List<string> traitTypes = new List<string>();
            foreach (var i in newData.attributes)
            {
                traitTypes.Add(i.trait_type.ToLower());
            }

            _assetManager?.SetAssetsToLoad(traitTypes.ToArray());

            // If no base trait is found or its load fails, _currentCharacter stays null or still
            // refers to the destroyed previous character; both count as null in the check below.
            await GenerateBaseModel(newData, req.onError, req.spawnPoint);
            if (_currentCharacter == null)
            {
                _stopLoad = false;
                return;
            }

            ProcessCharacter(req.spawnPoint);

            // Reset before the trait loop so leftovers from the previous character never reach
            // SetVolume or SetBackground.
            _equippedDataList.Clear();
            BackgroundData = null;
            await GetTargetCamera();
            // The token captured above reports cancellation from StopLoad or from a later Load,
            // even after the source has been disposed.
            if (loadToken.IsCancellationRequested)
            {
                _stopLoad = false;
                return;
            }

            await LoadAdditionalTraits(newData, req.onAllAdditionalAssetLoaded, req.onError);
            if (loadToken.IsCancellationRequested)
            {
                _stopLoad = false;
                return;
            }

            // Runs after the traits are equipped so each equipped item's volume override is
            // applied on top of the base or URL profile.
            await SetVolume();


            // SetBackground also applies the background asset's own volume profile and light data,
            // so this step comes after SetVolume.
            if (BackgroundData != null)
            {
                SetBackground(BackgroundData.traitName, BackgroundData.obj);
            }


            _assetManager?.CharacterBuildComplete();

            collectionData = _collectionManager.LoadData(_config.group);

            // The character is converted to the collection's shader pipeline before its shader
            // settings are assigned, so the settings land on the converted materials.
            _graphic.ConvertCharacterToNewShaderPipeline(_config.group, _currentCharacter.gameObject);
            SetCollectionShaderData(_config.group, _collectionManager.Data.ShaderSetting);
            // Cleared at the end, so a StopLoad made during this load is consumed by it and does
            // not drop the next request.
            _stopLoad = false;
        }
        /// <summary>
        /// Being async void, callers cannot await it; the character is only destroyed, and
        /// IsRunning turns false once Unity has destroyed the object.
        /// </summary>
        public async void Unload()
        {
            if (_currentCharacter != null)
            {
                CameraShowcaseManager cam = _currentCharacter.targetedCamera;
                Destroy(_currentCharacter.gameObject);
                Logger.Log("wait destroy");
                await UniTask.WaitUntil(() => cam == null);
                await UniTask.WaitForSeconds(0.1f);
            }
        }
        void SetCollectionShaderData(NFTGroup collection, SolriBexShaderData data)
        {
            _graphic.AssignShaderData(collection, _currentCharacter.gameObject, data, true);
        }

        /// <summary>
        /// Sets _stopLoad so the next Load returns early, unless a load is running, and cancels the
        /// current token so running Addressables awaits stop.
        /// </summary>
        internal void StopLoad()
        {
            _loadCancellation?.Cancel();
            _loadCancellation?.Dispose();
            _loadCancellation = null;
            _stopLoad = true;
        }
        /// <summary>
        /// Keeps each attribute whose key "group/type/value" has at least one Addressables location
        /// and returns the copy once every attribute has been counted. An item that throws is not
        /// counted, so the total is never reached and null comes back after the loop: with five
        /// attributes and one failure, count ends at four and Check returns null. An empty
        /// attribute list also returns null, because the loop never runs.
        /// </summary>
        async UniTask<TraitsData> Check(Action<string> onError)
        {
            int count = 0;
            TraitsData newData = new TraitsData()
            {
                id = _data.id,
                name = _data.name,
                attributes = new List<NFTAttribute>()
            };

            Logger.Log("Check: " + _data.attributes);
            foreach (var item in _data.attributes)
            {
                string cleanTraitType = AssetManager.OriginalNameToAddressable(item.trait_type);
                string cleanTraitValue = AssetManager.OriginalNameToAddressable(item.value);
                // For a group whose name lowercases to "alpha", a converted type "hat" and a
                // converted value "red", the key is "alpha/hat/red".
                string finalName = _config.group.ToString().ToLower() + "/" + cleanTraitType + "/" + cleanTraitValue;

                Logger.Log("=> " + finalName);
                try
                {
                    IList<IResourceLocation> locations = await Addressables.LoadResourceLocationsAsync(finalName).ToUniTask(cancellationToken: _loadCancellation.Token);

                    if (locations != null && locations.Count > 0)
                    {
                        newData.attributes.Add(item);
                    }

                    count++;
                    if (count == _data.attributes.Count)
                    {
                        return newData;
                    }
                }
                catch (OperationCanceledException)
                {
                    string msg = "Loading resource locations was canceled.";
                    onError?.Invoke(msg);
                }
                catch (Exception e)
                {
                    string msg = "Error loading resource locations: " + e.Message;
                    onError?.Invoke(msg);
                }
            }
            return null;
        }
        /// <summary>
        /// Picks the first attribute whose lowercased type equals baseModelTrait or "default", so
        /// baseModelTrait matches only if it is written in lowercase. The key's middle folder is
        /// "default" unless disableDefaultNaming is set, in which case it is baseModelTrait. The
        /// value goes through AssetPatcher.PatchTraitName rather than OriginalNameToAddressable.
        /// </summary>
        async UniTask GenerateBaseModel(TraitsData data, Action<string> onError, Transform spawnPoint = null)
        {

            Logger.Log("config base Model Trait: " + _config.baseModelTrait + ", c:" + data.attributes.Count);
            foreach (var i in data.attributes)
            {
                Logger.Log("Trait: " + i.trait_type.ToString().ToLower());
            }

            NFTAttribute nftAttribute = data.attributes.Find(x => x.trait_type.ToLower() == _config.baseModelTrait || x.trait_type.ToLower() == "default");
            if (nftAttribute == null)
            {

                string msg = "Base model not found.";
                onError?.Invoke(msg);
                return;
            }

            string valFromAsset = AssetPatcher.PatchTraitName(nftAttribute.value);

            string finalName = _config.group.ToString().ToLower() + "/" + (!_config.disableDefaultNaming ? "default" : _config.baseModelTrait) + "/" + valFromAsset;
            Logger.Log("finalName: " + finalName);

            try
            {
                var handle = await Addressables.LoadAssetAsync<GameObject>(finalName).ToUniTask(cancellationToken: _loadCancellation.Token);

                // UnityEngine.Object's bool conversion is false for a null or destroyed object;
                // only the generic exception path below reports the key as failed.
                if (handle)
                {
                    InstantiateBaseModel(handle, spawnPoint);
                    Reporter.AddNFTSuccess(finalName);
                    return;
                }

                string msg = "Load error or process cancelled";
                onError?.Invoke(msg);
            }
            catch (OperationCanceledException)
            {
                string msg = "Loading was canceled.";
                onError?.Invoke(msg);
            }
            catch (Exception e)
            {
                string msg = "Error loading addressable: " + e.Message;
                onError?.Invoke(msg);
                Reporter.AddNFTFailed(finalName);
            }
        }

        /// <summary>
        /// Without a spawn point the model is placed at the world origin. The prefab must carry a
        /// ComponentAsset, which is initialised and registered with the asset manager under its own
        /// trait type.
        /// </summary>
        void InstantiateBaseModel(GameObject handle, Transform _spawnPoint)
        {
            _currentCharacter = null;
            GameObject instantiatedObj = _spawnPoint ? GameObject.Instantiate<GameObject>(handle, _spawnPoint) : GameObject.Instantiate<GameObject>(handle, Vector3.zero, Quaternion.identity);
            _currentCharacter = instantiatedObj.GetComponent<CharacterEntity>();
            ComponentAsset asset = instantiatedObj.GetComponent<ComponentAsset>();
            asset.Init();
            _assetManager.AddAsset(asset.TraitType, asset);
        }
        /// <summary>
        /// Skips the base trait, which is recorded in BaseModel. Each other trait that loads as a
        /// GameObject either becomes the background candidate or is instantiated and equipped. A
        /// loaded asset that is not a GameObject is skipped without a report. Cancellation, or an
        /// equipped prefab lacking a ComponentAsset, returns before onAllAdditionalAssetLoaded;
        /// other exceptions report the error and move on to the next trait.
        /// </summary>
        async UniTask LoadAdditionalTraits(TraitsData data, Action<CharacterEntity, CollectionConfiguration> onAllAdditionalAssetLoaded, Action<string> onError)
        {
            Logger.Log("LoadAdditionalTraits: " + data.attributes);
            foreach (var nftAttribute in data.attributes)
            {

                Logger.Log("== " + nftAttribute.trait_type.ToLower() + " = " + _config.baseModelTrait + " || unusedTrait: " + _config.unusedTraits.Contains(nftAttribute.trait_type.ToLower()));

                if ((nftAttribute.trait_type.ToLower() == _config.baseModelTrait) || nftAttribute.trait_type.ToLower() == "default")
                {
                    BaseModel = nftAttribute;
                    continue;
                }

                EquippedData equippedData = new EquippedData();

                string cleanTraitType = AssetManager.OriginalNameToAddressable(nftAttribute.trait_type);
                string cleanTraitValue = AssetManager.OriginalNameToAddressable(nftAttribute.value);
                string finalName = _config.group.ToString().ToLower() + "/" + cleanTraitType + "/" + cleanTraitValue;
                // traitName holds the full key and traitvalue only the converted value;
                // SetBackground later logs the key.
                equippedData.traitvalue = cleanTraitValue;
                equippedData.traitName = finalName;

                Logger.Log("==> finalName: " + finalName);



                try
                {
                    var handle = await Addressables.LoadAssetAsync<UnityEngine.Object>(finalName).ToUniTask(cancellationToken: _loadCancellation.Token);

                    if (handle)
                    {
                        if (handle is GameObject asset)
                        {
                            Debug.Log("unusedTraits: " + _config.unusedTraits.Contains(nftAttribute.trait_type.ToLower()));
                            if (_config.unusedTraits.Contains(nftAttribute.trait_type.ToLower()))
                            {
                                // A later background trait replaces an earlier one and clears
                                // whatever the background manager is still showing, so only the
                                // last one is kept.
                                if (BackgroundData != null)
                                {
                                    BackgroundData = null;
                                    _background?.Clear();
                                    _background?.Visibility(false);
                                }
                                equippedData.traitName = finalName;
                                equippedData.traitvalue = cleanTraitValue;
                                equippedData.obj = asset;
                                BackgroundData = equippedData;
                            }
                            else
                            {
                                GameObject instantiatedAsset = GameObject.Instantiate(asset);


                                ComponentAsset componentAsset = instantiatedAsset.GetComponent<ComponentAsset>();
                                if (!componentAsset)
                                {
                                    Debug.Log("Component Asset no found on " + instantiatedAsset.name);
                                    return;
                                }
                                componentAsset.Init();
                                // The dresser returns the object it equipped, and that object is
                                // what SetVolume later reads for a volume override.
                                var instAsset = _currentCharacter.dresser.Equip(instantiatedAsset);
                                equippedData.obj = instAsset;

                                _assetManager.AddAsset(componentAsset.TraitType, componentAsset);
                                // Physics on the equipped item is turned off here.
                                ComponentAssetPhysic assetPhysic = componentAsset.GetComponentInChildren<ComponentAssetPhysic>();
                                if (assetPhysic)
                                {
                                    assetPhysic.SetEnablePhysicAssets(componentAsset.gameObject, false);
                                }
                                _equippedDataList.Add(equippedData);
                            }

                            Reporter.AddNFTSuccess(finalName);
                            continue;
                        }
                    }
                    else
                    {
                        string msg = "Load error or process cancelled on LoadAdditionalTraits";
                        onError?.Invoke(msg);
                    }
                }
                catch (OperationCanceledException)
                {
                    string msg = "Loading was canceled on LoadAdditionalTraits";
                    onError?.Invoke(msg);
                    return;
                }
                catch (Exception e)
                {
                    string msg = "Error loading addressable: " + e.Message + "\n" + finalName;
                    onError?.Invoke(msg);
                    Reporter.AddNFTFailed(finalName);
                }
            }

            // Reached only when the loop finishes without an early return.
            onAllAdditionalAssetLoaded?.Invoke(_currentCharacter, _config);
        }

        /// <summary>
        /// Orients the character's camera data for the current screen and parents the character to
        /// the spawn point, which must be non-null whenever a character exists.
        /// </summary>
        void ProcessCharacter(Transform spawnPoint)
        {
            if (_currentCharacter)
            {
                CameraOrientation cameraOrientation = ScreenUtils.GetCameraOrientation();
                Logger.Log("Orientation ==> " + cameraOrientation);
                _currentCharacter.SetTargetedCameraData(cameraOrientation);
                _currentCharacter.transform.parent = spawnPoint.transform;
            }
            _collectionManager.LoadData(_config.group);
        }

        /// <summary>
        /// With an external volume added, the saved URL profile is reapplied; otherwise the
        /// collection's default background lighting is reloaded. Each equipped item with a volume
        /// override then adds it.
        /// </summary>
        async UniTask SetVolume()
        {
            Logger.Log("externalVolumeAdded: " + _externalVolumeAdded);
            if (_externalVolumeAdded)
            {
                _volume.SetVolumeProfile(_currentVolumeBackground);
            }
            else
            {
                await ReloadDefaultIfNotUrl();
            }

            foreach (var equippedData in GetEquippedDataList)
            {
                ComponentAsset c = equippedData.obj.GetComponent<ComponentAsset>();
                if (c)
                {
                    Logger.Log("equippedData: " + equippedData.traitvalue + " = " + c.GetVolumeProfileOverride());
                    if (c.GetVolumeProfileOverride())
                    {
                        _volume.SetVolumeProfileOverride(c.GetVolumeProfileOverride());
                    }
                }
            }
        }
        /// <summary>
        /// Requires Camera.main to carry a CinemachineBrain. Having no active virtual camera yet is
        /// logged as an error, but the method still waits until one becomes active, then waits a
        /// further 0.1 s.
        /// </summary>
        async UniTask GetTargetCamera()
        {
            CinemachineBrain cb = Camera.main.GetComponent<CinemachineBrain>();

            if (cb.ActiveVirtualCamera == null)
            {
                Logger.LogError("Active Virtual Camera no found from CinemachineBrain.", false);
            }

            Logger.Log("wait camera.");
            await UniTask.WaitUntil(() => cb.ActiveVirtualCamera != null);
            await UniTask.WaitForSeconds(0.1f);
        }
        /// <summary>
        /// Forwards the light to the ambience manager together with a fixed value of 180.
        /// </summary>
        public void SetAmbienceLight(Light light)
        {
            _ambience.Init(light, 180);
        }
        public void SetLightingConfigSource(LightingConfigSource lightConfig)
        {
            _currentLightingConfigSource = lightConfig;
        }
        /// <summary>
        /// Leaves URL-sourced lighting untouched; otherwise it cancels any pending background
        /// download and loads the default, switching to Default on success, or resetting lighting
        /// and volume and switching to Uninitialized on failure.
        /// </summary>
        async UniTask ReloadDefaultIfNotUrl()
        {
            if (_currentLightingConfigSource != LightingConfigSource.URL)
            {
                CancelDownloadProcess();
                bool defaultDataLoaded = await LoadDefaultConfig(_imageDownloadCancellation.Token);
                if (defaultDataLoaded)
                {
                    _currentLightingConfigSource = LightingConfigSource.Default;
                }
                else
                {
                    ResetToInitial();
                    _currentLightingConfigSource = LightingConfigSource.Uninitialized;
                }
            }
        }
        /// <summary>
        /// Cancelling and disposing before replacing the source lets only the newest background
        /// request keep a live token.
        /// </summary>
        void CancelDownloadProcess()
        {
            if (_imageDownloadCancellation != null)
            {
                _imageDownloadCancellation.Cancel();
                _imageDownloadCancellation.Dispose();

            }
            _imageDownloadCancellation = new CancellationTokenSource();
        }
        /// <summary>
        /// Looks up "group/background/default" and loads it only when a location exists, so a
        /// collection without a default returns false instead of a failed load. It also returns
        /// false before any Load has set _config. Cancellation exceptions are not caught here and
        /// reach the caller.
        /// </summary>
        async UniTask<bool> LoadDefaultConfig(CancellationToken cancellationToken)
        {
            if (_config != null)
            {

                var defaultResourceName = _config.group.ToString().ToLower() + "/background/default";
                Logger.Log("Default resource name >> " + defaultResourceName);
                IList<IResourceLocation> locations = await Addressables.LoadResourceLocationsAsync(defaultResourceName).ToUniTask(cancellationToken: cancellationToken);
                if (locations.Count > 0)
                {
                    GameObject asset = await Addressables.LoadAssetAsync<GameObject>(defaultResourceName).ToUniTask(cancellationToken: cancellationToken);
                    if (asset)
                    {
                        ApplyComponentAssetOverrides(asset);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads overrides from the prefab asset itself, not from an instance. A volume profile
        /// replaces the current one, and the ambience main light is set when light data is present.
        /// </summary>
        void ApplyComponentAssetOverrides(GameObject asset)
        {
            {
                ComponentAsset componentAsset = asset.GetComponent<ComponentAsset>();
                if (componentAsset)
                {
                    VolumeProfile volume = componentAsset.GetVolumeProfileOverride();
                    AmbienceData ambience = componentAsset.GetAmbienceDataOverride();
                    if (volume)
                    {
                        _volume.SetVolumeProfile(volume);
                        // ChangeBackgroundImage sets _externalVolumeAdded before loading, so a URL
                        // background's profile is stored here; a default background loaded while
                        // the flag is false stores null.
                        _currentVolumeBackground = _externalVolumeAdded ? volume : null;
                        if (_externalVolumeAdded)
                        {
                            Logger.Log("setCurrentVolume: " + _currentVolumeBackground);
                        }

                    }
                    if (ambience != null)
                    {
                        _ambience.SetLightData(ambience.MainLight);
                    }
                }
            }
        }
        /// <summary>
        /// The light is always reset, but the volume is cleared and _externalVolumeAdded dropped
        /// only once Load has assigned a config.
        /// </summary>
        public void ResetToInitial()
        {
            Logger.Log("ResetToInitial");
            _ambience.ResetLightToInitial();
            if (_config)
            {
                _volume.SelectVolumeProfile(null);
                _volume.Clear();
                _externalVolumeAdded = false;
            }
        }

        /// <summary>
        /// An invalid hex string still activates the image with no sprite and hides the 3D
        /// background, but keeps the old colour and does not reload lighting. A valid one marks the
        /// lighting source Uninitialized so that ReloadDefaultIfNotUrl, started without awaiting,
        /// loads the default background lighting.
        /// </summary>
        internal void ChangeBackgroundColor(WebsocketEvent<ChangeBackgroundColorRequest> req)
        {
            if (_imageBackground != null)
            {
                _imageBackground.sprite = null;
                _imageBackground.gameObject.SetActive(true);
                Color newColor;
                if (ColorUtility.TryParseHtmlString(req.data.hexColor, out newColor))
                {
                    _imageBackground.color = newColor;
                    _imageBackground.sprite = null;
                    _currentLightingConfigSource = LightingConfigSource.Uninitialized;
                    ReloadDefaultIfNotUrl().Forget();
                }
                _background?.Clear();
                _background?.Visibility(false);
                _externalVolumeAdded = false;
            }
        }
        /// <summary>
        /// LoadConfigFromUrl returns true only for an Addressables background. When the URL falls
        /// back to a downloaded or cached image, it returns false, so the default lighting below is
        /// loaded alongside the image.
        /// </summary>
        internal async UniTaskVoid ChangeBackgroundImage(WebsocketEvent<ChangeBackgroundImageRequest> req)
        {
            _externalVolumeAdded = true;
            CancelDownloadProcess();
            var loaded = await LoadConfigFromUrl(req.data.imageUri, _imageDownloadCancellation.Token);

            if (loaded)
            {
                _currentLightingConfigSource = LightingConfigSource.URL;
                Logger.Log("Assigned from >> " + _currentLightingConfigSource);
                return;
            }
            //LoadConfigFromUrl fails at this point;
            bool isDefault = await LoadDefaultConfig(_imageDownloadCancellation.Token);
            Logger.Log("isDefault Set: " + isDefault);
            if (isDefault)
            {
                _currentLightingConfigSource = LightingConfigSource.Default;
            }
            else
            {
                ResetToInitial();
                _currentLightingConfigSource = LightingConfigSource.Uninitialized;
            }
            Logger.Log("Assigned from >> " + _currentLightingConfigSource);
        }

        /// <summary>
        /// Matches the file name against config slugs and turns it into a background key. For
        /// example, ".../myslug-bg-01.png" with slug "myslug" becomes "myslug-bg-01", then
        /// "myslug_bg_01", then "&lt;group&gt;/background/bg_01". Without a match or an asset, the
        /// image comes from the memory cache or is downloaded, and the result stays false in both
        /// cases.
        /// </summary>
        async UniTask<bool> LoadConfigFromUrl(string imageUrl, CancellationToken cancellationToken)
        {
            string extractedName = GetFileNameWithoutExtension(imageUrl);

            CollectionConfiguration config = null;

            foreach (var item in Configs)
            {
                if (extractedName.Contains(item.slug))
                {
                    config = item;
                    break;
                }
            }


            bool textureSet = false;
            if (config != null)
            {
                extractedName = extractedName.Replace("-", "_");
                extractedName = extractedName.Replace(config.slug + "_", config.group.ToString().ToLower() + "/background/");

                IList<IResourceLocation> locations = await Addressables.LoadResourceLocationsAsync(extractedName).ToUniTask(cancellationToken: cancellationToken);

                if (locations.Count > 0)
                {
                    GameObject backgroundAsset = await Addressables.LoadAssetAsync<GameObject>(extractedName).ToUniTask(cancellationToken: cancellationToken);
                    if (backgroundAsset)
                    {

                        SetBackground(extractedName, backgroundAsset);
                        textureSet = true;
                    }
                }
            }

            if (!textureSet)
            {
                if (_memoryCache.TryGetValue(imageUrl, out Texture2D backgroundTexture))
                {
                    Logger.Log("Loaded image from cache.");
                    SetBackgroundImage(backgroundTexture);
                }
                else
                {
                    await DownloadImageAsync(imageUrl);
                }
            }
            return textureSet;
        }

        /// <summary>
        /// Overrides are taken from the prefab before instantiating, and the previous background is
        /// cleared first so only one instance is handed to the background manager.
        /// </summary>
        void SetBackground(string extractedName, GameObject backgroundAsset)
        {
            _background?.Clear();
            Logger.Log("extractedName: " + extractedName);
            ApplyComponentAssetOverrides(backgroundAsset);

            GameObject instance = Instantiate(backgroundAsset);
            _background?.Set(instance);
            _background?.Visibility(true);
        }
        string GetFileNameWithoutExtension(string url)
        {
            return Path.GetFileNameWithoutExtension(Path.GetFileName(url));
        }
        /// <summary>
        /// Uses the download token current at call time, so a newer background request cancels it.
        /// The "orientation" response header is parsed case-insensitively; when it fails to parse,
        /// the out value is the enum's default. A cancelled or failed download leaves the
        /// background unchanged and caches nothing.
        /// </summary>
        async UniTask DownloadImageAsync(string imageUrl)
        {
            using UnityWebRequest www = UnityWebRequestTexture.GetTexture(imageUrl);
            {
                try
                {
                    await www.SendWebRequest().ToUniTask(cancellationToken: _imageDownloadCancellation.Token);

                    if (www.result != UnityWebRequest.Result.Success)
                    {
                        Logger.LogError("Failed to download image: " + www.error, false);
                        return;
                    }
                    Dictionary<string, string> responseHeaders = www.GetResponseHeaders();
                    ExifOrientation orientation = ExifOrientation.Undefined;
                    if (responseHeaders.ContainsKey("orientation"))
                    {
                        Enum.TryParse<ExifOrientation>(responseHeaders["orientation"], true, out orientation);
                    }

                    byte[] textureBytes = www.downloadHandler.data;

                    Texture2D backgroundTexture = DownloadHandlerTexture.GetContent(www);

                    backgroundTexture = ImageProcessor.AdjustTextureForExifOrientation(backgroundTexture, orientation);

                    SetBackgroundImage(backgroundTexture);
                    _memoryCache[imageUrl] = backgroundTexture;
                }
                catch (OperationCanceledException)
                {
                    Logger.Log("Image download canceled.");
                }
                catch (Exception e)
                {
                    Logger.LogError("Failed to download image: " + e.Message, false);
                }
            }
        }
        /// <summary>
        /// Needs _imageBackground assigned. The sprite covers the whole texture with a centred
        /// pivot, and the colour is reset to white so an earlier background colour does not tint
        /// it.
        /// </summary>
        public void SetBackgroundImage(Texture2D texture)
        {
            _background?.Visibility(false);
            _imageBackground.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            _imageBackground.color = Color.white;
        }

        /// <summary>
        /// Same effect as the valid-colour path of ChangeBackgroundColor, and does nothing when no
        /// image background is assigned.
        /// </summary>
        public void SetBackgroundColor(Color color)
        {
            if (_imageBackground != null)
            {
                _imageBackground.gameObject.SetActive(true);
                _imageBackground.sprite = null;
                _imageBackground.color = color;
                _currentLightingConfigSource = LightingConfigSource.Uninitialized;
                ReloadDefaultIfNotUrl().Forget();
                _background?.Clear();
                _background?.Visibility(false);
                _externalVolumeAdded = false;
            }
        }
        /// <summary>
        /// Changes the ImageBackground's color using an HTML color string (e.g., "#FF0000" for red).
        /// </summary>
        /// <param name="hexColor">The HTML color string.</param>
        public void SetBackgroundColor(string hexColor)
        {
            Color newColor;
            // An unparsable string is ignored entirely, unlike ChangeBackgroundColor, which still
            // hides the 3D background.
            if (ColorUtility.TryParseHtmlString(hexColor, out newColor))
            {
                SetBackgroundColor(newColor);
            }
        }
    }
}
