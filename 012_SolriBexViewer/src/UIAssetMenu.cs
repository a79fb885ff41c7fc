/*
 * Drives the asset selection menu. It has a collection list, one dropdown list per trait built
 * from asset rows, source and server-version dropdowns, and an NFT index field with previous, next
 * and apply controls. Its data comes from and goes back through the Func and Action events;
 * several of them are copied into child controls when Init or NewAssetList runs, so they must be
 * assigned before those calls. Picking a collection raises OnSetCollection, then RefreshView saves
 * each trait's selection, destroys the trait lists, rebuilds them from OnGetAssetDatas and
 * OnGetHiddenTraits, reads the NFT total, and restores the saved selections for traits that still
 * exist.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using SolriBex.Viewer;
using VelreLin.Extension;
using System;
using SolriBex.DataManagement.Enum;
using SolriBex.DataManagement;
using SolriBex.DataManagement.Data;
using Sirenix.Utilities;
using System.Linq;
using VelreLin.Tool;
using VelreLin.Tool.UI;


namespace SolriBex.Viewer
{
    public partial class UIAssetMenu : MonoBehaviour
    {
        /// <summary>
        /// Label of the empty entry added first to every trait list; SetNull uses it to clear
        /// selections.
        /// </summary>
        public const string NONE_ITEM = "None";

        #region event
        public Action<string> OnAssetServerVersionEdited;
        public Action<string> OnJsonSourceEdited;
        public Action<string> OnPrefabSourceEdited;
        public Func<string, bool> OnAddressableExists;
        public Action<AssetDataSource> OnAssetDataSource;
        public Action<string, string> OnSelectPrefab;
        public Action<string> OnAssetSelected;
        public Func<string, AssetData[]> OnGetAssetDatas;
        public Func<Action<AssetData[]>, bool> OnGetAssetDatasFromPreOrder;
        public Func<string, int> OnGetTotalNft;
        public Action<int> OnForceNftIdx;
        public Action<string> OnSetCollection;
        public Action<AssetData> OnRefreshAssetSettings;
        public Func<string, Dictionary<string, string[]>> OnGetHiddenTraits;
        public Action<AssetData> OnPreOrderFilter;
        #endregion
        #region editor
        [Header("=== UI Structre ===")]
        [SerializeField] GameObject goRoot;
        [SerializeField] GameObject goBtnShow;
        [SerializeField] GameObject goBtnHide;
        [SerializeField] TextMeshProUGUI txtAssetCount;
        [SerializeField] UIAssetList collectionList;
        [SerializeField] UIAssetList assetListTemplate;
        [SerializeField] UISettingDropdown assetServerVersion;
        [SerializeField] UISettingDropdown dropdownJsonSource;
        [SerializeField] UISettingDropdown dropdownPrefabSource;
        [Header("=== UI NFT Field ===")]
        [SerializeField] TMP_InputField inputNftId;
        [SerializeField] TextMeshProUGUI txtNFTCount;
        [SerializeField] GameObject goNftFieldState;
        

        #endregion
        #region private variable
        /// <summary>
        /// Trait lists keyed by lowercased trait name for rows; hidden-trait keys are used exactly
        /// as given, so a hidden trait with different casing gets a list of its own.
        /// </summary>
        Dictionary<string, UIAssetList> uiAssets = new Dictionary<string, UIAssetList>();
        Dictionary<string, string> addressables;
        /// <summary>
        /// The current collection; its ToString is the key passed to OnGetAssetDatas, OnGetTotalNft
        /// and the collection list.
        /// </summary>
        NFTGroup collection;
        /// <summary>
        /// Trait-to-selection snapshot that RefreshView takes before the lists are destroyed.
        /// </summary>
        Dictionary<string, string> assetsBackup;
        int currentNftIdx = 0;
        /// <summary>
        /// Stays 999 until SetAssetDataSource reads the real total; IncrementNftIndex wraps against
        /// it.
        /// </summary>
        int maxNftIdx = 999;
        #endregion

        #region interface
        public void Init()
        {
            collectionList.Init();
            collectionList.OnItemSelected =
                DropdownCollectionEdited;
            collectionList.OnRefreshAssetSettings =
                OnRefreshAssetSettings;

            assetListTemplate.gameObject.SetActive(false);


            assetServerVersion.Init();
            assetServerVersion.OnDropdownSelected = OnAssetServerVersionEdited;
            assetServerVersion.Enabled(true);

            dropdownPrefabSource.Init();
            // An Addressable prefab source calls State(false) on the server-version dropdown and
            // any other source calls State(true); the host is told afterwards.
            dropdownPrefabSource.OnDropdownSelected = (value) =>
            {
                assetServerVersion.State(value !=
                    PrefabSource.Addressable.ToString());

                OnPrefabSourceEdited(value);
            };
            dropdownPrefabSource.Enabled(true);

            dropdownJsonSource.Init();
            dropdownJsonSource.OnDropdownSelected =
                DropdownJsonSourceEdited;
            dropdownJsonSource.Enabled(true);

            // A true state hides goNftFieldState; that object is shown only for false.
            NFTFieldState(true);
            UIVisibility(true);
        }

        public void SetServerAssetVersions(string[] versions)
        {
            assetServerVersion.SetValues(versions);
        }

        public void SetServerAssetVersion(string version)
        {
            assetServerVersion.SetValue(version, false);
        }

        public void SetCollections(string[] collections)
        {
            foreach(string collection in collections)
            {
                collectionList.AddItem(collection, collection);
            }
        }

        public void SetJsonSourceItems(string[] items, string selectedItem)
        {
            dropdownJsonSource.SetValues(items);
            dropdownJsonSource.SetValue(selectedItem, false);
        }

        public void SetJsonSource(string value)
        {
            dropdownJsonSource.SetValue(value, false);
        }

        public void SetPrefabSourceItems(string[] items, string selectedItem)
        {
            dropdownPrefabSource.SetValues(items);
            dropdownPrefabSource.SetValue(selectedItem, false);
        }

        public void SetAssetSource(string value)
        {
            dropdownPrefabSource.SetValue(value, false);
        }

        void BackupAssets()
        {
            assetsBackup = GetAssets();
        }

        /// <summary>
        /// Matches by exact key: every trait list whose key is in assets gets that address, and
        /// every other list gets null. Example: with lists hair and eyes and assets {hair: a, skin:
        /// b}, hair is set to a and eyes to null; skin has no list and is ignored.
        /// </summary>
        void SetAssets(Dictionary<string, string> assets)
        {
            List<string> found = new List<string>();

            foreach (string key in uiAssets.Keys)
            {
                foreach (string asset in assets.Keys)
                {
                    if (key == asset)
                    {
                        found.Add(asset);
                        SetAsset(asset, assets[asset]);
                    }
                }
            }

            // Not found
            foreach (string key in uiAssets.Keys)
            {
                if (found.Contains(key) == false)
                {
                    SetAsset(key, null);
                }
            }
        }

        /// <summary>
        /// Rows come from OnGetAssetDatas; hidden traits are added first, so their entries come
        /// before the rows in any list both share.
        /// </summary>
        void BuildFromGoogleSheet(string collection)
        {
            Debug.Log("BuildFromGoogleSheet(" + collection + ")");
            AssetData[] assetRows = OnGetAssetDatas(collection);
            // An empty collection sets the count to 0 and returns before hidden traits are added
            // and before NFTFieldState runs, so no trait lists are built.
            if(assetRows == null || assetRows.Length == 0)
            {
                SetAssetCount(0);

                Debug.Log("BuildFromGoogleSheet(" + collection + "): Collection is empty.");
                return;
            }

            AddHiddenTraits(collection);

            foreach (AssetData asset in assetRows)
            {
                // Row traits are lowercased, so rows whose traits differ only by case share one
                // list.
                string trait = asset.TraitType.ToString().ToLower();

                // A list is created the first time a trait appears; later rows with the same trait
                // are added to it.
                if (uiAssets.ContainsKey(trait) == false)
                {
                    uiAssets.Add(trait, NewAssetList(trait));
                }


                uiAssets[trait].AddItem(asset);
            }

            NFTFieldState(true);
            // Counts only rows from OnGetAssetDatas; hidden entries are not included.
            SetAssetCount(assetRows.Length);
        }

        void AddHiddenTraits(string collection)
        {
            Debug.Log("AddHiddenTraits(" + collection + ")");
            Dictionary<string, string[]> hidden_traits = OnGetHiddenTraits(collection);

            if (hidden_traits == null)
                return;

            foreach (string trait in hidden_traits.Keys)
            {
                if (uiAssets.ContainsKey(trait) == false)
                {
                    uiAssets.Add(trait, NewAssetList(trait));
                }

                foreach (string asset in hidden_traits[trait])
                {
                    // Hidden entries are built from the trait and name alone, with the name passed
                    // in two constructor positions; the group joins them, so trait eyes and name
                    // glow give eyes/glow.
                    AssetData hiddenAsset = new AssetData("UNKNOW", trait, asset, null, null, asset);
                    hiddenAsset.AddressableGrp = trait + "/" + asset;
                    uiAssets[trait].AddItem(hiddenAsset);
                }
            }
        }

        UIAssetList NewAssetList(string name)
        {
            UIAssetList asset = Instantiate(assetListTemplate)
                .gameObject.GetComponent<UIAssetList>();
            asset.gameObject.SetActive(true);
            asset.name = "AssetList-" + name;

            asset.OnAddressableExists = OnAddressableExists;
            asset.OnItemSelected = DropdownAssetEdited;
            asset.OnSelectPrefab = OnSelectPrefab;
            asset.OnRefreshAssetSettings = OnRefreshAssetSettings;
            asset.OnPreOrderFilter = OnPreOrderFilter;
            asset.Init(name);

            // Every list starts with a NONE_ITEM entry that has no asset.
            asset.AddItem(NONE_ITEM, null);

            RectTransform item_rect = asset.GetComponent<RectTransform>();
            // Clones are placed next to the template so they share its layout.
            item_rect.SetParent(assetListTemplate.transform.parent);
            item_rect.Reset();
            return asset;
        }

        void SetAssetCount(int value)
        {
            txtAssetCount.text = "x" + value;
        }

        /// <summary>
        /// Destroys every trait list but not the collection list, and empties uiAssets so the next
        /// build creates them anew.
        /// </summary>
        void Clear()
        {
            foreach (UIAssetList entry in uiAssets.Values)
            {
                Destroy(entry.gameObject);
            }
            uiAssets.Clear();
        }

        /// <summary>
        /// Wraps around in both directions. maxNftIdx is the last token id (the collection's
        /// total, which counts from 0 to it inclusive): with maxNftIdx 10, stepping back from 0
        /// gives 10, and stepping forward from 10 gives 0.
        /// </summary>
        void IncrementNftIndex(int value)
        {
            currentNftIdx += value;
            if (currentNftIdx < 0)
            {
                currentNftIdx = maxNftIdx;
            }
            else if (currentNftIdx > maxNftIdx)
            {
                currentNftIdx = 0;
            }

            // The field is updated and BtnApplyNft parses it again and raises OnForceNftIdx, so
            // each step is applied at once.
            inputNftId.Set(currentNftIdx.ToString());
            BtnApplyNft();
        }

        AssetDataSource ParseDataSource(string value)
        {
            try
            {
                // Enum.Parse throws on null, empty or unknown names; any such failure logs a
                // warning and falls back to Json.
                return (AssetDataSource)Enum.Parse(typeof(AssetDataSource), value);
            }
            catch
            {
                Debug.LogWarning("Couldn't parse AssetDataSource in " + value + ".");
            }

            return AssetDataSource.Json;
        }

        void NFTFieldState(bool state)
        {
            Debug.Log("NFTFieldState(" + state + ")");
            goNftFieldState.SetActive(!state);   
        }
        #endregion
        #region public variable
        /// <summary>
        /// Sets the index and field text without a range check and without raising OnForceNftIdx;
        /// from an index above maxNftIdx, either step goes to 0, because 1200 gives 1201 or 1199,
        /// both above 999.
        /// </summary>
        public void ForceNftId(int nftId)
        {
            currentNftIdx = nftId;
            inputNftId.Set(nftId.ToString());
        }

        /// <summary>
        /// Takes each trait list's SelectedAsset under the same key as uiAssets; RefreshView uses
        /// it as the backup.
        /// </summary>
        public Dictionary<string, string> GetAssets()
        {
            Dictionary<string, string> requiredEntries = new Dictionary<string, string>();

            foreach (string key in uiAssets.Keys)
            {
                requiredEntries.Add(key, uiAssets[key].SelectedAsset);
            }
            return requiredEntries;
        }

        public void SetCollection(NFTGroup collection)
        {
            Debug.Log("UIAssetMenu.SetCollection(" + collection + ")");
            // Skips only when the same collection is set again and no trait lists exist; otherwise
            // it clears and rebuilds, and unlike RefreshView it does not restore earlier
            // selections.
            if (collection == this.collection && uiAssets != null && uiAssets.Count == 0)
                return;

            this.collection = collection;
            Clear();
            collectionList.SetAsset(collection.ToString());

            SetAssetDataSource();
        }

        public void SetAsset(string key, string entryAddress)
        {
            if (uiAssets.ContainsKey(key) == false)
            {
                Debug.LogWarning(gameObject.name + "SetAsset(" + key + "): Key no found");
                return;
            }

            uiAssets[key].SetAsset(entryAddress);
        }

        public void SetNull()
        {
            // Resets every trait list to its NONE_ITEM entry.
            foreach (KeyValuePair<string, UIAssetList> kvp in uiAssets)
            {
                uiAssets[kvp.Key].SetNull(NONE_ITEM);
            }
        }

        public int GetCurrentNftIndex()
        {
            return currentNftIdx;
        }

        void RefreshView()
        {
            Debug.Log("UIAssetMenu.RefreshView()");

            // The order matters: the snapshot has to be taken before Clear destroys the lists, and
            // SetAssets has to run after the rebuild so there are lists to write into.
            BackupAssets();
            Clear();
            SetAssetDataSource();
            SetAssets(assetsBackup);
        }

        void SetAssetDataSource()
        {
            Debug.Log("UIAssetMenu.SetAssetDataSource();");
            BuildFromGoogleSheet(collection.ToString());
            // The total also becomes maxNftIdx, the wrap bound for previous and next.
            maxNftIdx = OnGetTotalNft(collection.ToString());
            txtNFTCount.text = "x" + maxNftIdx;
        }

        void UIVisibility(bool state)
        {
            goBtnShow.SetActive(!state);
            goBtnHide.SetActive(state);
            goRoot.SetActive(state);
        }

        #endregion
        #region event register
        public void BtnPreviousNft()
        {
            IncrementNftIndex(-1);
        }

        public void BtnNextNft()
        {
            IncrementNftIndex(1);
        }

        public void BtnApplyNft()
        {
            // An empty field means 0; other text goes through int.Parse, which throws on
            // non-numeric text or values outside the int range, and then OnForceNftIdx is not
            // raised.
            ForceNftId(string.IsNullOrEmpty(inputNftId.text) ? 0 :
                int.Parse(inputNftId.text));
            OnForceNftIdx(currentNftIdx);
        }
        #endregion
        #region event handler

        /// <summary>
        /// Handle dropdown box value change
        /// </summary>
        /// <param name="value"></param>
        public void DropdownCollectionEdited(string value)
        {
            // Raises OnSetCollection before RefreshView rebuilds from the collection field.
            OnSetCollection(value);
            RefreshView();
        }

        void DropdownJsonSourceEdited(string value)
        {
            OnJsonSourceEdited(value);
        }

        /// <summary>
        /// Catch asset edited
        /// and pass UIAnimationList to main.
        /// </summary>
        /// <param name="value"></param>

        public void DropdownAssetEdited(string value)
        {
            // The value is split on '/'. Example: Gender/Female or gender/male filters every other
            // trait list by female or male and stops; gender alone clears the filter with null;
            // gender/other or hair/x goes on to OnAssetSelected.
            string[] args = value.Split('/');

            if (args[0].ToLower() == "gender")
            {
                if (args.Length < 2)
                {
                    SetSubFilter(args[0].ToLower(), null);
                    return;
                }
                else
                {
                    switch (args[1].ToLower())
                    {
                        case "female":
                            SetSubFilter(args[0].ToLower(), "female");
                            return;

                        case "male":
                            SetSubFilter(args[0].ToLower(), "male");
                            return;
                    }
                }
            }

            OnAssetSelected(value);
        }

        public void SetSubFilter(string ignoreTrait, string filter)
        {
            // The comparison ignores case, so the gender list itself is never filtered.
            foreach(string key in uiAssets.Keys)
            {
                if(key.ToLower() != ignoreTrait.ToLower())
                {
                    uiAssets[key].SetSubFilter(filter);
                }
            }
        }

        public void BtnShow()
        {
            UIVisibility(true);
        }

        public void BtnHide()
        {
            UIVisibility(false);
        }

        public void State(bool state)
        {
            gameObject.SetActive(state);
        }

        void LogError(string log)
        {
            // Logs at info level with a rich-text color tag, not as an error entry.
            Debug.Log("<color=red>" + log + "</color>");
        }

        /// <summary>
        /// For each row it takes the first addressable key whose value contains the row's original
        /// file name, or an empty string when none does. When file names repeat, the first match is
        /// kept. Only the joined results are logged.
        /// </summary>
        void MatchAssetGroupFromPrefabName(AssetData[] datas)
        {
            Dictionary<string, string> foundAssets = new Dictionary<string, string>();
            foreach (AssetData asset in datas)
            {
                Debug.Log("Checking: " + asset.OriginalFileName + "(" + asset.Id + " >> : " + asset.HDrive + ")");
                foreach(string addressable in addressables.Keys)
                {
                    if(addressables[addressable].Contains(asset.OriginalFileName) &&
                        foundAssets.ContainsKey(asset.OriginalFileName) == false)
                    {
                        foundAssets.Add(asset.OriginalFileName, addressable);
                        break;
                    }
                }

                if (foundAssets.ContainsKey(asset.OriginalFileName) == false)
                {
                    foundAssets.Add(asset.OriginalFileName, "");
                }
            }

            Debug.Log(string.Join("\n", foundAssets.Values));
        }
        #endregion
    }
}
