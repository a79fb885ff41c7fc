/*
 * Drives two asset-verification runs for an NFT group chosen in a dropdown. Start waits one
 * second, then switches the environment, which reloads collection configurations through
 * Addressables. The trait run walks a bundled JSON list of trait types and values. It loads each
 * value as an Addressable keyed group/type/value, records success or failure in Reporter, and
 * saves a report at the end or on stop. The NFT run fetches metadata for each index from 0 to
 * _maxIndexNFT, renders it through RenderManager, and advances one second after the character's
 * extra assets load. _loadCancellation also acts as the trait run's "still active" flag.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SolriBex.Manager;
using System.Threading;
using Cysharp.Threading.Tasks;
using MEC;
using UnityEngine.AddressableAssets;
using System.Collections;
using SolriBex.Viewer.Manager;
using UnityEngine.Rendering;
using System;
using SolriBex.Dojo.Domain;
using SolriBex.DataManagement.Enum;
using Utilities.WebRequestRest;
using SolriBex.Domain;
using SolriBex.EnvironmentManagement;
using SolriBex.Shared;
using SolriBex.UnitTest.UI;
using SolriBex.Utilities;
using SolriBex.Utils;
using SolriBex.Utilities.Logging;
using Loyalty;
using Logger = SolriBex.Utilities.Logging.Logger;

namespace SolriBex.Tester
{
    /// <summary>
    /// Pairs a name, matched against NFTGroup.ToString(), with a JSON text asset holding a list of
    /// NFTByType entries for the trait run.
    /// </summary>
    [System.Serializable]
    public class TextAssetData
    {
        public string type;
        public TextAsset data;
    }

    public class UnitTesterManager : MonoBehaviour
    {
        [SerializeField] CheckType _CheckType;
        [SerializeField] private Transform _spawnPoint;
        [SerializeField] private Light _mainLight;

        private BackgroundManager _background;
        private UnitTesterMainUIController _uiController;
        private AddressableConfigurator _configurator;

        [SerializeField] private NFTGroup _NFTGroup;
        [SerializeField] private List<AssetReference> _configsAsset;
        [SerializeField] private List<TextAssetData> _dataAssetList;

        private List<CollectionConfiguration> _configs;

        /// <summary>
        /// Index of the NFT being checked. Each NFT run resets it to 0.
        /// </summary>
        [Range(0, 10000), SerializeField]
        private int _indexNFT;
        /// <summary>
        /// Inclusive upper bound. CheckNextNFT increments only while the index is below it, so a
        /// value of 10000 checks indices 0 through 10000.
        /// </summary>
        [SerializeField] int _maxIndexNFT = 10000;
        private bool _isChangingProcess;

        private TraitsData _previousRequest;
        private CharacterEntity _currentCharacter;
        private bool isHidden;
        private VolumeProfile _currentVolumeBackground;
        private bool _externalVolumeAdded;
        private CollectionConfiguration _currentCollectionConfig;
        private LightingConfigSource _currentLightingConfigSource;
        [SerializeField] Material _globalOutlineMat;
        private CancellationTokenSource _imageDownloadCancellation;
        private CancellationTokenSource _loadCancellation;

        private List<NFTByType> _traitsData;
        /// <summary>
        /// Position in _traitsData. ClickCheckTraits resets it to 0 before every run, so the
        /// initial 1 is never used for a run.
        /// </summary>
        int _indexTraitType = 1;
        private int _indexTraitValue;
        /// <summary>
        /// Kept so a stop or a restart can kill the trait-list coroutine.
        /// </summary>
        private CoroutineHandle _loadTraitsJSONHandle;
        [SerializeField] EnvironmentConfig _enviConfig;
        /// <summary>
        /// True only after an environment switch has loaded every configuration.
        /// </summary>
        private bool _environmentSet;
        public DojoProductType CurrentDojoProduct { get; set; }

        /// <summary>
        /// OnSetEnvironment does not wait for the configuration load started in its callback.
        /// Showing the UI therefore does not depend on that load finishing.
        /// </summary>
        private async void Start()
        {
            Init();
            await UniTask.WaitForSeconds(1f);
            // The environment event is serialized here and parsed back in OnSetEnvironment, in the
            // same shape as a websocket message.
            await OnSetEnvironment(JsonConvert.SerializeObject(new WebsocketEvent<string>()
            {
                eventName = "app/set-environment",
                data = this._enviConfig.environmentName
            }));

            _uiController.Show();
        }

        /// <summary>
        /// Must run before OnSetEnvironment, which uses _configurator. The dropdown wiring needs
        /// _uiController to be found first.
        /// </summary>
        private void Init()
        {
            _configurator = new AddressableConfigurator();

            RenderManager.Instance.SetAmbienceLight(_mainLight);
            RenderManager.Instance.SetLightingConfigSource(_currentLightingConfigSource);

            _background = FindObjectOfType<BackgroundManager>();
            _uiController = FindObjectOfType<UnitTesterMainUIController>();

            var listGroup = new List<string>(Enum.GetNames(typeof(NFTGroup)));
            _uiController.View.InitNFTGroupDD(listGroup, OnChangeNFTDropdown);
            // Dropdown indices are cast straight to NFTGroup. Selecting index 0 picks whichever
            // group has value 0, and the check buttons ignore NFTGroup.None.
            OnChangeNFTDropdown(0);

            _uiController.View.AddOnClickCheckByTrait(ClickCheckTraits);
            _uiController.View.AddOnClickCheckByNFT(ClickCheckNFTs);

            _uiController.View.AddOnClickStopCheckByTrait(ClickStopCheckTraits);
            _uiController.View.AddOnClickBackCheckByTrait(ClickBackFromCheck);
            _uiController.View.AddOnClickCopyResultTraitPath(ClickCopyUrlPath);

            _uiController.View.AddOnClickStopCheckByNFT(ClickStopCheckNFT);
            _uiController.View.AddOnClickBackCheckByNFT(ClickBackFromCheckNFT);

            _uiController.View.AddOnClickCopyResultNFTPath(ClickCopyUrlPath);
        }

        private void ClickCopyUrlPath()
        {
            CopyToClipboard.Copy(Reporter.GetPath);
        }

        private void ClickBackFromCheck()
        {
            _uiController.ShowMainMenu();
        }
        /// <summary>
        /// Leaving the NFT view also destroys the last rendered character, if there is one.
        /// </summary>
        private void ClickBackFromCheckNFT()
        {
            ClickBackFromCheck();
            if (_currentCharacter)
            {
                Destroy(_currentCharacter.gameObject);
            }
        }
        /// <summary>
        /// Setting _loadCancellation to null is what makes the next CheckTraitCount save and stop.
        /// A LoadTraits that is in flight catches the cancellation, then calls CheckTraitCount.
        /// </summary>
        private void ClickStopCheckTraits()
        {
            Timing.KillCoroutines(_loadTraitsJSONHandle);
            _loadCancellation?.Cancel();
            _loadCancellation?.Dispose();
            _loadCancellation = null;
        }
        /// <summary>
        /// Saves the report immediately. CheckNextNFT returns early whenever
        /// RenderManager.IsRunning is false.
        /// </summary>
        private void ClickStopCheckNFT()
        {
            RenderManager.Instance.StopLoad();
            SaveNFTData();
            
            _uiController.View.SetActiveNFTSaveBtn(false);
            _uiController.View.SetActiveCopyResultNFTBtn(true);
        }
        /// <summary>
        /// Indices and the Reporter are reset before the run starts, so each run reports only its
        /// own results.
        /// </summary>
        private void ClickCheckTraits()
        {
            if (_NFTGroup == NFTGroup.None)
            {
                return;
            }
            _indexTraitType = 0;
            _indexTraitValue = 0;
            Reporter.Clear();
            DoCheckPerTraits();
            _uiController.ShowTraitMenu();
        }
        private void ClickCheckNFTs()
        {
            if (_NFTGroup == NFTGroup.None)
            {
                return;
            }
            Reporter.Clear();
            _indexNFT = 0;
            DoCheckPerNFT();
            _uiController.ShowNFTMenu();
        }

        private void OnChangeNFTDropdown(int v)
        {
            _NFTGroup = (NFTGroup)v;
        }
        
        /// <summary>
        /// _environmentSet stays false from here until LoadConfigs reports success.
        /// </summary>
        private async UniTask OnSetEnvironment(string e)
        {
            var data = JsonConvert.DeserializeObject<WebsocketEvent<string>>(e);
            if (data != null)
            {
                if (EnvironmentManager.HasReference)
                {
                    _environmentSet = false;
                    Logger.Log($"Setting up to => {data.data}");
                    EnvironmentManager.Instance.SetEnvironment(data.data, Debug.LogWarning);
                    
                    _configurator.ChangeEnvironment(() =>
                    {
                        LoadConfigs(true);
                    }, Debug.LogError);
                }
            }
        }

        /// <summary>
        /// Marks the environment ready only when both the caller's flag and the configuration load
        /// succeed.
        /// </summary>
        private async UniTask LoadConfigs(bool result)
        {
            var success = await LoadConfigsAsync();
            if (result && success)
            {
                _environmentSet = true;
                Logger.Log("Environment catalog loaded successfully");
            }
            else
            {
                _environmentSet = false;
                Logger.LogError("Environment catalog not loaded!");
            }
        }

        /// <summary>
        /// Rebuilds _configs on each call and skips null references. It returns false at the first
        /// load failure. Configurations loaded before that failure stay in _configs and
        /// RenderManager.
        /// </summary>
        private async UniTask<bool> LoadConfigsAsync()
        {
            _configs = new List<CollectionConfiguration>();
            foreach (var assetReference in _configsAsset)
            {
                if (assetReference != null)
                {
                    try
                    {
                        var config =
                            await assetReference.LoadAssetAsync<CollectionConfiguration>().ToUniTask(timing: PlayerLoopTiming
                                .Update);

                        RenderManager.Instance.AddConfig(config);
                        _configs.Add(config);
                    }
                    catch
                    {
                        Logger.LogError($"Failed to load configuration: {assetReference}");
                        return false;
                    }
                }
            }

            Logger.Log($"Loaded {RenderManager.ConfigsCount} configurations.");
            return true;
        }

        /// <summary>
        /// Restarting while a run is active kills the old coroutine and cancels its source. A
        /// LoadTraits still awaiting from the old run then sees a different source and stops
        /// without advancing.
        /// </summary>
        private void DoCheckPerTraits()
        {
            if (_loadCancellation != null)
            {
                Timing.KillCoroutines(_loadTraitsJSONHandle);
                _loadCancellation?.Cancel();
                _loadCancellation?.Dispose();
            }

            _loadCancellation = new CancellationTokenSource();
            _uiController.View.SetTraitText("Checking..");
            // The coroutine is tied to this GameObject through CancelWith.
            _loadTraitsJSONHandle = Timing.RunCoroutine(LoadTraitsDataList().CancelWith(gameObject));
        }

        /// <summary>
        /// Finds the data asset whose type equals the group name, waits 0.5 s, parses the list, and
        /// starts the CheckTraitCount chain. With no matching asset, only an error is logged.
        /// </summary>
        private IEnumerator<float> LoadTraitsDataList()
        {
            var data = _dataAssetList.FirstOrDefault(d => d.type == _NFTGroup.ToString());
            if (data != null)
            {
                string jsonResponse = data.data.text;

                yield return Timing.WaitForSeconds(0.5f);
                _traitsData = JsonConvert.DeserializeObject<List<NFTByType>>(jsonResponse);

                CheckTraitCount();
              
            }
            else
            {
                Logger.LogError($"Data asset not found for type: {_NFTGroup}");
            }
        }
       

        /// <summary>
        /// Advances through the trait list, which has one level per type and one per value.
        /// Example: types A with 2 values and B with 0. It loads A0, then A1. At A index 2, it
        /// moves to B. At B index 0, which equals the count of 0, it moves on to index 2, which is
        /// past the list, so it saves. It recurses directly only past exhausted types; loads resume
        /// it after their await.
        /// </summary>
        private void CheckTraitCount()
        {
            if (_loadCancellation == null)
            {
                Logger.Log("Stop and Save data");
                SaveTraitsData();
                return;
            }
            Logger.Log($"==> tc: {_indexTraitType} < {_traitsData.Count}");

            if (_indexTraitType < _traitsData.Count)
            {
                _uiController.View.SetTraitTitleText($"Checking Assets {_NFTGroup}" + $" {_traitsData[_indexTraitType].type}" + $" [{_indexTraitValue}/{_traitsData[_indexTraitType].traits.Count}]");
                Logger.Log($"==> tv: {_indexTraitValue} < {_traitsData[_indexTraitType].traits.Count}");
                if (_indexTraitValue < _traitsData[_indexTraitType].traits.Count)
                {
                    LoadTraits(_traitsData[_indexTraitType]).Forget();
                }
                else
                {
                    _indexTraitType++;
                    _indexTraitValue = 0;
                    CheckTraitCount();
                }
            }
            else
            {
                Logger.Log("Finish and Save data");
                SaveTraitsData();
                _uiController.View.SetActiveCopyResultTraitsBtn(true);
                _uiController.View.SetActiveTraitSaveBtn(false);
            }
        }

        /// <summary>
        /// Production renames are written back into the shared _traitsData entry. Dogs "mouth"
        /// values lose their "unshaven_" prefix, so "unshaven_smile" becomes "smile". TranquiliTea
        /// "skin" and Dogs "fur" types become "default".
        /// </summary>
        private async UniTask LoadTraits(NFTByType data)
        {
            if(_enviConfig.environmentName == "production")
            {
                if (_NFTGroup == NFTGroup.TranquiliTea && data.type.ToLower() == "skin")
                {
                    data.type = "default";
                }
                else if(_NFTGroup == NFTGroup.Dogs)
                {
                    if (data.type.ToLower() == "fur")
                    {
                        data.type = "default";
                    }
                    else if(data.type.ToLower() == "mouth" && data.traits[_indexTraitValue].ToLower().Contains("unshaven_"))
                    {
                        data.traits[_indexTraitValue] = data.traits[_indexTraitValue].Replace("unshaven_", "");
                    }
                }
            }
            Logger.Log($"{_indexTraitType} = {data.type.ToLower()} = {data.traits[_indexTraitValue]}");
            // The key is fully lowercased. For example, Dogs, fur and "Blue" in production give
            // "dogs/default/blue".
            string finalName = _NFTGroup.ToString().ToLower() + "/" + data.type.ToLower() + "/" + data.traits[_indexTraitValue].ToLower();


            Logger.Log("==> finalName: " + finalName);
            _uiController.View.SetTraitText("Checking " + finalName + " => ...");
            // Captures this run's source so a restart during the awaits below can be detected.
            var loadCancellation = _loadCancellation;
            try
            {
                var result = await Addressables.LoadAssetAsync<UnityEngine.Object>(finalName).ToUniTask(
                        null,
                        PlayerLoopTiming.Update,
                        _loadCancellation.Token);

                // Only a GameObject result counts as a success. Any other non-null asset is
                // recorded neither as success nor as failure.
                if (result)
                {
                    if (result is GameObject)
                    {
                        Logger.Log($"<color=#26fc5f>Load {finalName} = SUCCESS</color>");
                        _uiController.View.SetTraitText("Checking " + finalName + " => <color=#26fc5f>SUCCESS</color>");
                        Reporter.AddSuccess(finalName);
                    }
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
                Logger.LogError($"Error loading addressable: {ex.Message}\n{finalName}");
                _uiController.View.SetTraitText("Checking " + finalName + " => <color=#fc2626>FAILED!</color>");
                Reporter.AddFailed(finalName);
            }

            // Pauses 0.25 s between assets. The check below treats a null source, meaning stopped,
            // as the same run, so a stop still advances and triggers the save.
            await UniTask.WaitForSeconds(0.25f);
            if (_loadCancellation != null && _loadCancellation != loadCancellation)
            {
                return;
            }
            _indexTraitValue++;
            CheckTraitCount();
        }

        /// <summary>
        /// Builds baseUrl/index/slug from the environment keys NFT_METADATA_URL and
        /// SLUG_&lt;group&gt;. If either is empty, it logs and returns, and nothing is fetched or
        /// saved.
        /// </summary>
        private void DoCheckPerNFT()
        {
            _uiController.View.SetNFTTitleText($"Checking Assets {_NFTGroup}" + $" [{_indexNFT}/{_maxIndexNFT}]");
            _uiController.View.SetNFTInfoText("Checking..");

            Reporter.SetCurrentIdNFT = _indexNFT.ToString();

            string baseUrl = EnvironmentManager.GetEnvironmentValue("NFT_METADATA_URL");
            string slug = EnvironmentManager.GetEnvironmentValue("SLUG_" + _NFTGroup.ToString());
            
            Logger.Log(slug);
            Logger.Log(baseUrl);
            if (string.IsNullOrEmpty(baseUrl) || string.IsNullOrEmpty(slug))
            {
                Logger.Log($">> Backend URL / Slug empty");
                return;
            }

            var nftIndex = _indexNFT.ToString();
            string finalURL = baseUrl + "/" + nftIndex + "/" + slug;
            LoadNFTsJSON(finalURL).Forget();
        }
      
        /// <summary>
        /// A null payload falls back to a Dojo body with the trait "default". The configuration is
        /// looked up first by slug equal to collectionID, then by parsing collectionID as an
        /// NFTGroup name. Enum.Parse is case-sensitive and throws when no name matches. When called
        /// from LoadNFTsJSON, that exception ends the run through finishCheckNFT.
        /// </summary>
        private void OnChangeCharacterByTraits(string e)
        {
            var data = JsonConvert.DeserializeObject<WebsocketEvent<TraitsData>>(e);
            if(data != null)
            {
                var finalData = data.data;
                if(finalData == null)
                {
                    Logger.Log("final data is null");
                    finalData = new TraitsData()
                    {
                        collectionID = NFTGroup.Dojo.ToString().ToLower(),
                        attributes = new List<NFTAttribute>()
                        {
                            new NFTAttribute()
                            {
                                trait_type = "body",
                                value = "default"
                            }
                        }
                    };
                }
               
                _previousRequest = finalData;
                Logger.Log("finalData collectionID: " + finalData.collectionID);
                CollectionConfiguration targetConfig = RenderManager.Configs.Find(x => x.slug == finalData.collectionID);
                Logger.Log("config baseModelTrait: " + targetConfig?.baseModelTrait);
                if (targetConfig == null)
                {
                    var nftType = (NFTGroup)Enum.Parse(typeof(NFTGroup), finalData.collectionID);
                    targetConfig = _configs.Find(x => x.group == nftType);
                    if (targetConfig == null)
                    {
                        // With no configuration, no render starts, and the run does not advance,
                        // because only OnAllAdditionalAssetLoaded schedules the next NFT.
                        return;
                    }
                }
                
                _isChangingProcess = true;

                // OnCheck logs the traits found. OnAllAdditionalAssetLoaded continues the NFT run.
                var request = new RenderRequest(targetConfig, finalData, OnCheck, OnAllAdditionalAssetLoaded,
                    error => { OnError(error); }, _spawnPoint);
                RenderManager.Instance.Load(request).Forget();
                isHidden = false;
            }
        }

        private void OnError(string error)
        {
            Logger.LogError(error);
        }

        /// <summary>
        /// Keeps the character so leaving the view can destroy it, then schedules the next index.
        /// </summary>
        private void OnAllAdditionalAssetLoaded(CharacterEntity entity, CollectionConfiguration configuration)
        {
            _currentCharacter = entity;
            _currentCollectionConfig = configuration;
           
            SetNextTime().Forget();
        }

        private void OnCheck(TraitsData data)
        {
            foreach (var d in data.attributes)
            {
                Logger.Log("R==>[" + d.trait_type + "] " + d.value + " exist");
            }
        }

        /// <summary>
        /// Stops advancing once RenderManager is no longer running.
        /// </summary>
        private void CheckNextNFT()
        {
            if (!RenderManager.IsRunning)
            {
                return;
            }
            if (_indexNFT < _maxIndexNFT)
            {
                _indexNFT++;
                DoCheckPerNFT();
            }
            else
            {
                finishCheckNFT();
            }
        }

        private async UniTaskVoid SetNextTime()
        {
            await UniTask.WaitForSeconds(1);
            CheckNextNFT();
        }

        private void finishCheckNFT()
        {
            SaveNFTData();
          
            _uiController.View.SetActiveNFTSaveBtn(false);
            _uiController.View.SetActiveCopyResultNFTBtn(true);
        }

      

        /// <summary>
        /// The body is a ServerResponse whose traits field is itself a JSON string, so it is
        /// deserialized twice. A failed Validate calls finishCheckNFT, yet execution still reaches
        /// the Successful check. Any later exception also saves through finishCheckNFT.
        /// </summary>
        private async UniTask LoadNFTsJSON(string finalURL)
        {
            try
            {
                global::Utilities.WebRequestRest.Response response =
                    await Rest.GetAsync(finalURL);

                try
                {
                    Rest.Validate(response, true, "DoCheckPerNFT");
                }
                catch (Exception e)
                {
                    Logger.LogError(e.Message);
                    finishCheckNFT();
                }


                if (response.Successful)
                {
                    var finalData = JsonConvert.DeserializeObject<TraitsData>(JsonConvert.DeserializeObject<ServerResponse>(response.Body).traits);
                    OnChangeCharacterByTraits(JsonConvert.SerializeObject(new WebsocketEvent<TraitsData>()
                    {
                        eventName = "app/change-character-by-traits",
                        data = finalData
                    }));
                }
                else
                {
                    Logger.Log("Failed to load");
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e.Message);
                finishCheckNFT();
            }

          
        }

        /// <summary>
        /// The report is written under ResultTraitsData as &lt;group&gt;.txt. Its path is shown in
        /// the trait view.
        /// </summary>
        private void SaveTraitsData()
        {
            Reporter.SaveToFile("ResultTraitsData", _NFTGroup.ToString() + ".txt", Reporter.GetReport());
            _uiController.View.SetTraitText("File Success saved at " + Reporter.GetPath);
        }

        /// <summary>
        /// The NFT report is written under ResultNFTsData as &lt;group&gt;.txt. Both stopping and
        /// finishing a run call this method.
        /// </summary>
        private void SaveNFTData()
        {
            Reporter.SaveToFile("ResultNFTsData", _NFTGroup.ToString() + ".txt", Reporter.GetNFTReport());
            _uiController.View.SetNFTInfoText("File Success saved at " + Reporter.GetPath);
        }
    }
    
    
}
