/*
 * Wraps one labelled asset dropdown filled in one of two ways: with AssetData records, which bring
 * validation info, link buttons and a status display, or with plain name/address pairs. Each entry
 * is keyed by a short alias in one of two dictionaries, and a selection is turned back into an
 * address and reported through the public delegates the owner assigns. Init must run first, since
 * it finds the child dropdown and wires DropdownEdited, before AddItem calls fill the list.
 * SetAsset and DropdownEdited keep currentAssetData in step with the selection so the button
 * handlers can act on it. Sub-filters hide options through the dropdown's keep-hidden list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using SolriBex.Viewer;
using VelreLin.Tool.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace SolriBex.Viewer
{
    public class UIAssetList : MonoBehaviour
    {
        // catching functions to send to controller
        public Func<string, bool> OnAddressableExists;
        /// <summary>
        /// Receives the resolved address of a chosen entry, or this list's key when the None option
        /// is chosen.
        /// </summary>
        public Action<string> OnItemSelected;
        public Action<string, string>   OnSelectPrefab;
        public Action<AssetData> OnRefreshAssetSettings;
        public Action<AssetData> OnPreOrderFilter;
        
        /// <summary>
        /// Alias to address for entries added by name and address. Empty addresses are not stored.
        /// </summary>
        private Dictionary<string, string> assets = new();
        /// <summary>
        /// Alias to record for entries added from AssetData. AddItem's fallback chain keeps the
        /// aliases unique.
        /// </summary>
        private Dictionary<string, AssetData> assetDatas = new();

        [Header("=== UI Structre ===")]
        [SerializeField] private GameObject goValidationDataRoot;
        [SerializeField] private TextMeshProUGUI txtLabel;
        [SerializeField] private TextMeshProUGUI txtAssetCount;
        [SerializeField] private Button btnNotion;
        [SerializeField] private Button btnNFT;
        [SerializeField] private Button btnHDrive;
        [SerializeField] private Button btnPreOrderFilter;
        [SerializeField] private Button btnStatus;
        [SerializeField] private Button btnProgress;
        [SerializeField] private GameObject goBtnSetAssetSetting;
        [SerializeField] private GameObject goBtnSelectPrefab;

        private UISettingDropdown dropdown;
        public  string Key { get { return key; } }

        private string key;
        private string filter;
        /// <summary>
        /// Record behind the current selection, or null. The link, filter and refresh buttons read
        /// it.
        /// </summary>
        [SerializeField] private AssetData currentAssetData;
        
        /// <summary>
        /// Resolves the dropdown selection to an address. Record entries take precedence, and
        /// "None" is returned when neither dictionary holds the selected key.
        /// </summary>
        public string SelectedAsset { 
            get {
                var value = dropdown.Selected; 
                if(assetDatas != null && assetDatas.ContainsKey(value))
                {
                    return assetDatas[value].AddressableGrp;
                }
                if(assets.ContainsKey(value))
                {
                    return assets[value];
                }
                return "None";
            } }

        /// <summary>
        /// A null or empty key keeps the previous key and label. The dropdown is found among
        /// children, inactive ones included, and renamed with this object's name as a suffix. Its
        /// callback is replaced by assignment before its own Init runs, and the detail buttons and
        /// validation panel start hidden.
        /// </summary>
        public void Init(string key = null)
        {
            if (!string.IsNullOrEmpty(key))
            {
                this.key = key;
                txtLabel.text = key;
            }
            dropdown = gameObject.GetComponentInChildren<UISettingDropdown>(true);
            dropdown.gameObject.name += "-" + gameObject.name;
            dropdown.OnDropdownSelected = DropdownEdited;
            dropdown.Init();
            dropdown.Enabled(true);
            goBtnSelectPrefab.SetActive(false);
            goBtnSetAssetSetting.SetActive(false);
            goValidationDataRoot.SetActive(false);
        }


        /// <summary>
        /// Picks a unique alias from the last path segment of AddressableGrp (or the Id as text if
        /// that is empty), then OriginalName, then the Id. Example: records at "chars/hero" and
        /// "props/hero" get "hero" and then the second record's OriginalName. If every candidate is
        /// taken, the record is logged and dropped.
        /// </summary>
        public void AddItem(AssetData data)
        {
            string assetName = AssetShortName(data.AddressableGrp);
            if (string.IsNullOrEmpty(assetName))
            {
                assetName = data.Id + "";
            }
            if (assetDatas.ContainsKey(assetName))
            {
                assetName = data.OriginalName;
                if (assetDatas.ContainsKey(assetName))
                {
                    assetName = data.Id + "";
                    if (assetDatas.ContainsKey(assetName))
                    {
                        LogError("Already contains: " + assetName);
                        return;
                    }
                }
            }

            assetDatas.Add(assetName, data);

            // Existence is checked by the owner's delegate. A false result colours the entry red.
            data.AddressableExists = OnAddressableExists(data.AddressableGrp);


            // The dropdown key is the dictionary alias, so lookups by dropdown key find this
            // record even when the alias fell back to OriginalName or Id. The text stays the last
            // path segment.
            string[] chunks = data.AddressableGrp.Split('/');
            string name = chunks[chunks.Length - 1];
            dropdown.AddNewItem(new UISettingDropdown.UISettingDropdownItemData
            {
                Key       = assetName,
                Text      = name,
                TextColor = data.AddressableExists ? Color.white : Color.red
            });

            // The count shown reflects records only.
            SetAssetCount(assetDatas.Count);
            goValidationDataRoot.SetActive(true);
        }

        /// <summary>
        /// The option is always added, even for an empty address or a duplicate name, but only a
        /// new name that has an address is stored and counted.
        /// </summary>
        public void AddItem(string itemName, string address)
        {
            // no more valiation 
            goValidationDataRoot.SetActive(false);

            dropdown.AddNewItem(new UISettingDropdown.UISettingDropdownItemData
            {
                Key = itemName,
                Text = itemName,
                TextColor = Color.white
            });

            if (string.IsNullOrEmpty(address))
            {
                // skip none
                return;
            }

            if (assets.ContainsKey(itemName))
            {
                Debug.LogWarning( key + " already contains : " + address);
                return;
            }
            assets.Add(itemName, address);

            SetAssetCount(assets.Count);
        }

        /// <summary>
        /// Selects the given placeholder option and hides the prefab button and validation panel.
        /// currentAssetData is left as it was.
        /// </summary>
        public void SetNull(string nullItemName)
        {
            goBtnSelectPrefab.SetActive(false);
            goValidationDataRoot.SetActive(false);
            dropdown.SetValue(nullItemName, false);
        }

        /// <summary>
        /// Selects an entry by name or path, reducing a path to its last segment, then loads the
        /// matching record's links, status and progress into the buttons. Only record aliases fill
        /// currentAssetData; a plain entry or None leaves it null and hides the panel and the
        /// settings button.
        /// </summary>
        public void SetAsset(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                goValidationDataRoot.SetActive(false);
                Debug.LogError("SetAsset(" + name + "): Asset No found.");
                return;
            }

            // Keys are looked up as given, in the case that the aliases in assetDatas keep.
            string key = AssetShortName(name);
            // This branch is entered only for the literal "None" with no matching option. A
            // matching "None" skips the assetDatas lookup below.
            if (name == "None" && !dropdown.Contains(key))
            {
                goValidationDataRoot.SetActive(false);
                Debug.LogError("SetAsset(" + name + "): Asset No found.");
                return;
            }

            dropdown.SetValue(key, false);

            // Cleared before the lookup so a failed lookup does not leave the previous record
            // shown.
            currentAssetData = null;
            if (assetDatas != null && assetDatas.Count > 0 && key != "None")
            {
                if (assetDatas.ContainsKey(key))
                {
                    currentAssetData = assetDatas[key];
                    // Each link button is enabled only when its field is non-empty.
                    btnNotion.interactable = !string.IsNullOrEmpty(currentAssetData.NotionUrl);
                    btnNFT.interactable = !string.IsNullOrEmpty(currentAssetData.NFTUrl);
                    btnHDrive.interactable = !string.IsNullOrEmpty(currentAssetData.HDrive);

                    SetStatusButton(currentAssetData.Status);
                    btnProgress.GetComponentInChildren<TextMeshProUGUI>(true).text = currentAssetData.Progress;

                }
                else
                {
                    Debug.LogError("SetAsset(" + name + "): key no found in the assetDatas.");
                }
            }

            goBtnSetAssetSetting.SetActive(currentAssetData != null);
            goValidationDataRoot.SetActive(currentAssetData != null);
        }

        #region Filter

        /// <summary>
        /// Hides every alias that lacks "_" plus the lowercased filter. For "Red" the needle is
        /// "_red", so "hat_red" stays and "hat_blue" is passed, lowercased, to the hidden list. Any
        /// prior filter is cleared first, and an empty filter leaves everything shown.
        /// </summary>
        public void SetSubFilter(string filter)
        {
            ClearSubFilter();
            Debug.Log("SetSubFilter(" + filter + ")");

            if (string.IsNullOrEmpty(filter))
            {
                return;
            }

            filter = "_" + filter.ToLower();

            foreach (string asset in assets.Keys.Concat(assetDatas.Keys))
            {
                Debug.Log("asset = " + asset);
                if (!asset.Contains(filter))
                {
                    Debug.Log("TO HIDE : " + asset);
                    dropdown.AddKeepHiddenValue(asset.ToLower());
                }
            }


        }
        public void ClearSubFilter()
        {
            dropdown.ClearKeepHidden();
            dropdown.ShowAllOptions();
        }
        #endregion

        /// <summary>
        /// Writes the status name on the button and tints it per status. A value not listed in the
        /// switch stays white.
        /// </summary>
        private void SetStatusButton(TicketStatus status)
        {
            btnStatus.GetComponentInChildren<TextMeshProUGUI>(true).text = status.ToString();
            Color color = Color.white;
            switch (status)
            {
                case TicketStatus.ToStart:
                    color = Color.grey;
                    break;
                case TicketStatus.TeamChecking:
                    color = Color.cyan;
                    break;
                case TicketStatus.ProducerPending:
                    color = Color.magenta;
                    break;
                case TicketStatus.wip:
                    color = Color.yellow;
                    break;
                case TicketStatus.done:
                    color = Color.green;
                    break;
            }
            btnStatus.GetComponent<Image>().color = color;
        }

        /// <summary>
        /// Returns the text after the last '/', or the whole string if there is none. "a/b/c" gives
        /// "c", "a/" gives "", and null or empty input gives null.
        /// </summary>
        private string AssetShortName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            string[] chunks = name.Split('/');
            return chunks[chunks.Length - 1];
        }
        private void SetAssetCount(int value)
        {
            txtAssetCount.text = "x" + value;
        }

        private void Alert(string label)
        {
        }

        #region Button
        /// <summary>
        /// Reports this list's key together with the dropdown's current value.
        /// </summary>
        public void BtnSelectPrefab()
        {
            OnSelectPrefab(key, dropdown.GetValue());
        }

        /// <summary>
        /// None, in any letter case, hides the prefab button and reports this list's key instead of
        /// an address. Otherwise the alias is resolved, with a plain entry overriding a record of
        /// the same alias, and a non-empty result is reported.
        /// </summary>
        public void DropdownEdited(string label)
        {
            string itemAlias = label;
            if (itemAlias.ToLower() == "None".ToLower())
            {
                goBtnSelectPrefab.SetActive(false);
                OnItemSelected(key);
                return;
            }

            string item = "";
            if(assetDatas != null && assetDatas.ContainsKey(itemAlias) && !string.IsNullOrEmpty(assetDatas[itemAlias].AddressableGrp))
            {
                item = assetDatas[itemAlias].AddressableGrp;
            }
            if(assets != null && assets.ContainsKey(itemAlias))
            {
                item = assets[itemAlias];
            }
            if (!string.IsNullOrEmpty(item))
            {

                OnItemSelected(item);
            }
            
            

            // Runs even when no address was found, so the detail panel is refreshed or hidden for
            // every non-None pick.
            SetAsset(itemAlias);


        }

        /// <summary>
        /// Requires a selected record, which SetAsset sets. An empty link stops before anything is
        /// opened.
        /// </summary>
        public void BtnNotion()
        {
            if (string.IsNullOrEmpty(currentAssetData.NotionUrl))
            {
                Alert("Notion URL not available.");
                return;
            }

            Application.OpenURL( currentAssetData.NotionUrl);
        }

        public void BtnNFT()
        {
            if (string.IsNullOrEmpty(currentAssetData.NFTUrl))
            {
                Alert("NFT URL not available.");
                return;
            }

            Application.OpenURL(currentAssetData.NFTUrl);
        }

        public void BtnHDrive()
        {
            if (string.IsNullOrEmpty(currentAssetData.HDrive))
            {
                Alert("H:/ drive path not available.");
                return;
            }
            // Each backslash is doubled before opening, so "a\b" becomes "a\\b".
            string path = currentAssetData.HDrive.Replace("\\", "\\\\");
            Debug.Log(path);
            Application.OpenURL(path);
        }

        public void BtnPreOrderFilter()
        {
            // Passes the current record to the owner, null if nothing is selected.
            OnPreOrderFilter( currentAssetData);
        }

        public void BtnStatus()
        {
            Debug.Log("@Alex: TODO");
        }

        public void BtnProgress()
        {
            Debug.Log("@Alex: TODO");
        }

        public void BtnRefreshAssetSettings()
        {
            // Hands the current record to the owner, which may be null when no record entry is
            // selected.
            OnRefreshAssetSettings( currentAssetData);
        }
        #endregion Button

        private void LogError(string log)
        {
            // Logs at normal level in red rich text, prefixed by this object's name.
            Debug.Log("<color=red>" + gameObject.name + " : " + log + "</color>");
        }

    }

}
