/*
 * Runs the admin panel. It shows the signed-in user, their role, the collection, the current NFT
 * and the local NFT count. It turns button presses into calls on public delegates that another
 * component assigns. Init wires the buttons and must run before anything else. SetUser then gates
 * the three sections by role, and SetCollection stores the collection that trait updates and data
 * downloads act on. The New Collection buttons instead read their collection from a dropdown
 * filled with NFTGroup names. Asset and pre-order downloads show a shared download indicator,
 * which their success or failure callback hides again.
 */
using System;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using VelreLin.Tool.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Viewer
{
    public class UIAdminMenu : MonoBehaviour
    {
        /// <summary>
        /// Each delegate must be assigned before its button is pressed, because the handlers call
        /// it directly.
        /// </summary>
        public Action<NFTGroup> OnUpdateCurrentTraits;
        public Action<NFTGroup> OnUpdateAllTraits;
        /// <summary>
        /// The three-argument delegates receive the collection, a success callback, and a failure
        /// callback that takes an error message.
        /// </summary>
        public Action<NFTGroup, Action, Action<string>> OnDownloadBlockchainJsonToLocal;
        public Action<NFTGroup, Action, Action<string>> OnDownloadBlockchainPictureToLocal;
        public Action<NFTGroup> OnExportNftJsonToAssetDataCSV;
        public Action<NFTGroup> OnExportNftJsonToPreOrderCSV;
        public Action<NFTGroup, Action, Action<string>> OnDownloadAssetData;
        public Action<NFTGroup, Action, Action<string>> OnDownloadPreOrderData;
        public Action OnUpdateMissingJsonFromPreOrder;
        
        [Header("==== Global Info ====")]
        [SerializeField]
        private UISettingItemValueString txtUserName;
        [SerializeField]
        private UISettingItemValueString txtUserAuthority;
        [SerializeField]
        private UISettingItemValueString txtCollectionName;
        [SerializeField]
        private UISettingItemValueString txtCurrentNFT;
        [SerializeField]
        private UISettingItemValueString txtTotalNft;

        [Header("==== Json To Stagging ====")]
        [SerializeField]
        private UIAdminMenuSection sectionJsonToStagging;
        [SerializeField]
        private UISettingButtonSub _updateCurrentBtn;
        [SerializeField]
        private UISettingButtonSub _updateAllBtn;
        [SerializeField]
        private GameObject _traitsUpdateStatus;
        
        [Header("==== New Collection ====")]
        [SerializeField]
        private UIAdminMenuSection sectionNewCollection;
        [SerializeField]
        private UISettingDropdown dropdownCollection;
        [SerializeField]
        private UISettingButtonSub btnDownloadBlockchainJsonToLocal;
        [SerializeField]
        private UISettingButtonSub btnDownloadBlockchainPictureToLocal;
        [SerializeField]
        private UISettingButtonSub btnExportGGsheetData;
        [SerializeField]
        private UISettingButtonSub btnPreOrderSheetFromJsonData;

        [Header("==== Collectiom Data ====")]
        [SerializeField]
        private UIAdminMenuSection sectionCollectionData;
        [SerializeField]
        private UISettingButtonSub btnDownloadAssetsData;
        [SerializeField]
        private UISettingButtonSub btnDownloadPreOrderData;
        [SerializeField]
        private UISettingButtonSub btnUpdateMissingJsonFromPreOrder;
        
        [Header("==== Misc ====")]
        [SerializeField]
        private GameObject goDownload;

        /// <summary>
        /// SetCollection sets this; until then it holds NFTGroup's default value. The trait-update
        /// handlers and the asset and pre-order download handlers all read it.
        /// </summary>
        private NFTGroup currentCollection;
        
        public void Init()
        {
            // Hides the download indicator so the panel starts idle.
            DownloadState(false);
            
            txtUserName.Enabled(false);
            txtUserAuthority.Enabled(false);
            txtCollectionName.Enabled(false);
            txtCurrentNFT.Enabled(false);
            txtTotalNft.Enabled(false);
            _traitsUpdateStatus.SetActive(false);
            
            // Plain assignment replaces any earlier handler, while each += below adds one more per
            // Init call, so a second Init would fire those handlers twice.
            _updateAllBtn.OnPressed = InternalOnUpdateAllPressed;
            _updateCurrentBtn.OnPressed = InternalOnUpdateCurrentPressed;
            _updateAllBtn.Enabled(true);
            _updateCurrentBtn.Enabled(true);
            
            dropdownCollection.Init();
            // The dropdown holds only the enum names, so GetCollectionFromDropDown can parse the
            // selection back into an NFTGroup.
            dropdownCollection.SetValues(Enum.GetNames(typeof(NFTGroup)));
            dropdownCollection.Enabled(true);
            // These lambdas read the delegate fields at press time, so their delegates may be
            // assigned after Init.
            btnExportGGsheetData.OnPressed += () => OnExportNftJsonToAssetDataCSV(GetCollectionFromDropDown());
            btnPreOrderSheetFromJsonData.OnPressed += () => OnExportNftJsonToPreOrderCSV(GetCollectionFromDropDown());
            // Failure goes to InternalOnDownloadFail, which hides the download indicator and logs
            // the error.
            btnDownloadBlockchainJsonToLocal.OnPressed += () => OnDownloadBlockchainJsonToLocal(GetCollectionFromDropDown(), InternalOnNftDownloadComplete, InternalOnDownloadFail);
            btnDownloadBlockchainPictureToLocal.OnPressed += () => OnDownloadBlockchainPictureToLocal(GetCollectionFromDropDown(), InternalOnNftDownloadComplete, InternalOnDownloadFail);

            btnDownloadAssetsData.Enabled(true);
            btnDownloadAssetsData.OnPressed += InternalOnDownloadAssetData;
            btnDownloadPreOrderData.Enabled(true);
            btnDownloadPreOrderData.OnPressed += InternalOnDownloadPreOrderData;
            // Unlike the lambdas above, this subscribes the delegate value held at Init time, so
            // OnUpdateMissingJsonFromPreOrder must be assigned before Init; a later assignment is
            // not seen.
            btnUpdateMissingJsonFromPreOrder.OnPressed += OnUpdateMissingJsonFromPreOrder;
        }

        public void SetUser(string username, UserAccess userAccess)
        {
            Debug.Log("SetUser(" + username + ", " + userAccess.ToString() + ");");
            txtUserName.SetValue(username);
            // Underscores are stripped from the enum name for display, so a value named A_B shows
            // as AB.
            txtUserAuthority.SetValue((userAccess.ToString()).Replace("_", ""));
            // Admin and Marketing can use all three sections, Developer only Collection Data, and
            // Art only Json To Stagging. Any other role gets the no-access overlay on all three.
            sectionNewCollection.Access(userAccess == UserAccess.Admin || userAccess == UserAccess.Marketing);
            sectionCollectionData.Access(userAccess == UserAccess.Admin || userAccess == UserAccess.Developer || userAccess == UserAccess.Marketing);
            sectionJsonToStagging.Access(userAccess == UserAccess.Admin || userAccess == UserAccess.Art || userAccess == UserAccess.Marketing);
        }
        
        public void SetCollection(NFTGroup collection)
        {
            currentCollection = collection;
            txtCollectionName.SetValue(collection.ToString());
        }
        
        public void SetNftId(int id)
        {
            // Negative ids such as -1 display as "n/a"; zero and above display as the number.
            txtCurrentNFT.SetValue(id >= 0 ? id.ToString() : "n/a");
        }
        
        public void SetTotalLocalNft(int value)
        {
            txtTotalNft.SetValue(value.ToString());
        }

        public void SetJsonUploadStatus(UpdateStatus status, string message)
        {
            // Cancelling first stops a hide scheduled by an earlier Success or Failed call from
            // closing this newer status early. Invoke finds HideUpdateStatus by name, so renaming
            // that method stops the auto-hide.
            CancelInvoke("HideUpdateStatus");
            _traitsUpdateStatus.SetActive(true);
            
            // The lookups run after activation because GetComponentInChildren skips inactive
            // objects by default; the first Image and TMP_Text found under the banner are used.
            var image = _traitsUpdateStatus.GetComponentInChildren<Image>();
            var text = _traitsUpdateStatus.GetComponentInChildren<TMPro.TMP_Text>();
            switch(status)
            {
                // Ongoing uses translucent grey and stays up until the next status call. Success
                // and Failed use translucent green or red (alpha 76 of 255) and hide after 5
                // seconds.
                case UpdateStatus.Ongoing:
                    image.color = new Color32(53,53,53,76);
                    text.SetText(message, true);
                    break;
                case UpdateStatus.Success:
                    image.color = new Color32(0, 255, 0, 76);
                    text.SetText("Update Successfull! " + message, true);
                    Invoke("HideUpdateStatus", 5f);
                    break;
                case UpdateStatus.Failed:
                    image.color = new Color32(255, 0, 0, 76);
                    text.SetText("Update Failed! " + message, true);
                    Invoke("HideUpdateStatus", 5f);
                    break;
            }
        }
        
        private void InternalOnUpdateCurrentPressed()
        {
            // The banner shows "Processing..." before the delegate runs, so a status call made by
            // the handler itself replaces it.
            SetJsonUploadStatus(UpdateStatus.Ongoing, "Processing...");
            OnUpdateCurrentTraits(currentCollection);
        }
        
        private void InternalOnUpdateAllPressed()
        {
            OnUpdateAllTraits(currentCollection);
        }
        
        private void HideUpdateStatus()
        {
            _traitsUpdateStatus.SetActive(false);
        }

        private void InternalOnNftDownloadComplete()
        {
            
        }

        /// <summary>
        /// Shared failure path for all four downloads: it hides the indicator and logs the message
        /// as an error.
        /// </summary>
        private void InternalOnDownloadFail(string error)
        {
            DownloadState(false);
            Debug.LogError(error);
        }

        private NFTGroup GetCollectionFromDropDown()
        {
            // Enum.Parse throws if the dropdown text is not an exact NFTGroup name; this holds as
            // long as the options come only from Enum.GetNames in Init.
            return (NFTGroup)Enum.Parse(typeof(NFTGroup), dropdownCollection.GetValue());
        }

        /// <summary>
        /// The indicator turns off through either the success or the failure callback.
        /// </summary>
        private void InternalOnDownloadAssetData()
        {
            // Acts on the stored currentCollection, not on the dropdown selection.
            DownloadState(true);
            OnDownloadAssetData(currentCollection, () => DownloadState(false), InternalOnDownloadFail);
        }
        
        private void InternalOnDownloadPreOrderData()
        {
            DownloadState(true);
            // Same flow as the asset download, also acting on currentCollection.
            OnDownloadPreOrderData(currentCollection, () => DownloadState(false), InternalOnDownloadFail);
        }

        private void DownloadState(bool state)
        {
            // Both downloads share one indicator object, so when one finishes it hides the
            // indicator even if the other is still running.
            goDownload.SetActive(state);
        }
    }
}
