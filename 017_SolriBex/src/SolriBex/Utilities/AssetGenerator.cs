/*
 * Spawns a character prefab and equips it with the addressable assets named by its trait
 * attributes. Generate instantiates the prefab and stores the config and cancellation source in
 * fields. It then awaits LoadAdditionalTraits, which reads those fields and loads one asset per
 * attribute in order. Each loaded GameObject goes to the character's dresser and is sorted into
 * the base model, a background slot or the equipped list. Since Generate returns nothing
 * awaitable, callers learn that loading is done through OnCheckAllLoadedAssetFinished.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Cysharp.Threading.Tasks;
using SolriBex.Utilities.Logging;
using Loyalty;
using Logger = SolriBex.Utilities.Logging.Logger;

namespace SolriBex.Utilities
{
    public class AssetGenerator : MonoBehaviour
    {
        /// <summary>
        /// Raised once per Generate after every attribute has been tried, including when some loads
        /// failed or were cancelled.
        /// </summary>
        public Action<CharacterEntity, CollectionConfiguration> OnCheckAllLoadedAssetFinished;

        [SerializeField]
        private Transform spawnPoint;

        private CharacterEntity _currentCharacter;
        private CancellationTokenSource _loadCancellation;
        private CollectionConfiguration _config;
        private List<EquippedData> _equippedDataList = new List<EquippedData>();

        public List<EquippedData> GetEquippedDataList => _equippedDataList;

        public EquippedData BackgroundData { get; private set; }

        public NFTAttribute BaseModel { get; private set; }

        public void SetSpawnPoint(Transform point)
        {
            spawnPoint = point;
        }

        /// <summary>
        /// The spawnPoint parameter shadows the serialized field; this.spawnPoint is the fallback
        /// used when the argument is null.
        /// </summary>
        public async UniTaskVoid Generate(
            CollectionConfiguration config,
            TraitsData data,
            GameObject handle,
            CancellationTokenSource loadCancellation,
            Transform spawnPoint = null)
        {
            _loadCancellation = loadCancellation;
            _config = config;

            // Resets per-character results before loading. BaseModel is not reset here and only
            // changes when the new data holds a base-model attribute.
            _equippedDataList.Clear();
            BackgroundData = null;
            _currentCharacter = null;

            var mainHandle = UnityEngine.Object.Instantiate(
                handle,
                spawnPoint ? spawnPoint : this.spawnPoint
            );

            // With no spawn point passed, the instance is moved to the world origin even when it
            // is parented to the serialized field.
            if (!spawnPoint)
            {
                mainHandle.transform.position = Vector3.zero;
            }

            // Every equip below goes through this component's dresser, so the prefab must carry a
            // CharacterEntity.
            _currentCharacter = mainHandle.GetComponent<CharacterEntity>();

            await LoadAdditionalTraits(data);
        }

        private async UniTask LoadAdditionalTraits(TraitsData data)
        {
            foreach (NFTAttribute item in data.attributes)
            {
                Debug.Log($"== {item.trait_type.ToLower()} = {_config.baseModelTrait} || unusedTrait: {_config.unusedTraits.Contains(item.trait_type.ToLower())}");

                // The lowercased trait type is compared, so it matches only if baseModelTrait is
                // stored in lowercase. The base attribute is recorded here but not loaded.
                if (item.trait_type.ToLower() == _config.baseModelTrait || item.trait_type.ToLower() == "default")
                {
                    BaseModel = item;
                    continue;
                }

                var equippedData = new EquippedData();
                string traitValue = AssetPatcher.PatchTraitName(item.value);
                // Example: trait_type "Hat" with value "Top Hat" gives traitValue "top_hat" and
                // key "<group>/hat/top_hat", with the group lowercased.
                string finalName = $"{_config.group.ToString().ToLower()}/{item.trait_type.ToLower()}/{traitValue}";
                equippedData.traitvalue = traitValue;
                equippedData.traitName = finalName;
                
                Logger.Log("==> finalName: " + finalName);

                try
                {
                    UnityEngine.Object asset = await Addressables
                        .LoadAssetAsync<UnityEngine.Object>(finalName)
                        .ToUniTask(cancellationToken: _loadCancellation.Token);

                    if (asset)
                    {
                        // Assets of any other type are skipped and not recorded.
                        if (asset is GameObject obj)
                        {
                            Reporter.AddSuccess($"=> {finalName} => SUCCESS");

                            _currentCharacter.dresser.Equip(obj);
                            equippedData.obj = obj;

                            // Traits listed as unused are still equipped, but are stored as
                            // BackgroundData instead of in the equipped list; a later such trait
                            // replaces an earlier one.
                            if (_config.unusedTraits.Contains(item.trait_type.ToLower()))
                            {
                                BackgroundData = equippedData;
                                continue;
                            }

                            _equippedDataList.Add(equippedData);
                        }
                    }
                    else
                    {
                        Logger.Log("Load error or process cancelled");
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation only skips this attribute; the loop goes on to the rest and the
                    // finished event still fires.
                    Logger.Log("Loading was canceled.");
                }
                catch (Exception ex)
                {
                    Logger.LogError("Error loading addressable: " + ex.Message + "\n" + finalName);
                    Reporter.AddSuccess($"=> {finalName} => FAILED");
                }
            }

            OnCheckAllLoadedAssetFinished?.Invoke(_currentCharacter, _config);
        }
    }

    /// <summary>
    /// Record of one equipped trait: the patched value, the full addressable key and the loaded
    /// prefab.
    /// </summary>
    [Serializable]
    public class EquippedData
    {
        public string traitvalue;
        public string traitName;
        public GameObject obj;
    }
}
