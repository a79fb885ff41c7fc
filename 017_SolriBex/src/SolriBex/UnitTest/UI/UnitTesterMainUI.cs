/*
 * Holds the tester's three panels: a main menu with a group dropdown and two check buttons, a
 * trait-check panel and an NFT-check panel. A controller drives them. The AddOnClick methods
 * attach caller callbacks to buttons. Each call adds another listener and none are removed, so
 * registering twice runs the callback twice. The SetActive…SaveBtn methods show one of a panel's
 * stop and back buttons and hide the other, and the stop and back listeners swap them after
 * running the caller's action.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.UnitTest.UI
{
    public class UnitTesterMainUI : MonoBehaviour
    {
        [SerializeField] private GameObject _mainMenuContainer;
        [SerializeField] private TMP_Dropdown _nftGroupDD;
        [SerializeField] private Button _checkByTraitBtn;
        [SerializeField] private Button _checkByPerNFTBtn;

        [SerializeField] private GameObject _traitMenuContainer;
        [SerializeField] private TMP_Text _traitTitleT;
        [SerializeField] private TMP_Text _traitInfoT;
        [SerializeField] private Button _stopCheckTraitBtn;
        [SerializeField] private Button _backCheckTraitBtn;
        [SerializeField] private Button _copyPathTraitsToClipboardBtn;

        [SerializeField] private GameObject _nftMenuContainer;
        [SerializeField] private TMP_Text _nftTitleT;
        [SerializeField] private TMP_Text _nftInfoT;
        [SerializeField] private Button _stopCheckNFTBtn;
        [SerializeField] private Button _backCheckNFTBtn;
        [SerializeField] private Button _copyPathNFTsToClipboardBtn;


        /// <summary>
        /// Replaces the dropdown's options with the given labels. The callback receives the
        /// selected option's index, for example 1 for the second label. Clearing the options leaves
        /// earlier listeners attached.
        /// </summary>
        public void InitNFTGroupDD(List<string> strings, Action<int> action)
        {
            _nftGroupDD.options.Clear();
            _nftGroupDD.AddOptions(strings);
            _nftGroupDD.onValueChanged.AddListener(e => action(e));
        }

        public void AddOnClickCheckByTrait(Action action)
        {
            _checkByTraitBtn.onClick.AddListener(() => action());
        }
        
        public void AddOnClickCheckByNFT(Action action)
        {
            _checkByPerNFTBtn.onClick.AddListener(() => action());
        }

        internal void SetActiveMainMenu(bool v)
        {
            _mainMenuContainer.SetActive(v);
        }

        /// <summary>
        /// The caller's action runs first; then the panel swaps to the back button and reveals the
        /// copy-result button.
        /// </summary>
        public void AddOnClickStopCheckByTrait(Action action)
        {
            _stopCheckTraitBtn.onClick.AddListener(() => action());
            _stopCheckTraitBtn.onClick.AddListener(() =>
            {
                SetActiveTraitSaveBtn(false);
                SetActiveCopyResultTraitsBtn(true);
            });
        }
        
        /// <summary>
        /// Reverses the stop listener: the stop button returns and the copy-result button is hidden
        /// again.
        /// </summary>
        public void AddOnClickBackCheckByTrait(Action action)
        {
            _backCheckTraitBtn.onClick.AddListener(() => action());
            _backCheckTraitBtn.onClick.AddListener(() =>
            {
                SetActiveTraitSaveBtn(true);
                SetActiveCopyResultTraitsBtn(false);
            });
        }

        public void AddOnClickCopyResultTraitPath(Action action)
        {
            _copyPathTraitsToClipboardBtn.onClick.AddListener(() => action());
        }

        internal void SetActiveTraitMenu(bool v)
        {
            _traitMenuContainer.SetActive(v);
        }

        internal void SetTraitTitleText(string v)
        {
            _traitTitleT.text = v;
        }

        internal void SetTraitText(string v)
        {
            _traitInfoT.text = v;
        }

        /// <summary>
        /// True shows the stop button and hides back; false does the opposite.
        /// </summary>
        internal void SetActiveTraitSaveBtn(bool v)
        {
            _stopCheckTraitBtn.gameObject.SetActive(v);
            _backCheckTraitBtn.gameObject.SetActive(!v);
        }

        internal void SetActiveCopyResultTraitsBtn(bool v)
        {
            _copyPathTraitsToClipboardBtn.gameObject.SetActive(v);
        }


        /// <summary>
        /// Unlike the trait panel, stopping here swaps to the back button but leaves the
        /// copy-result button as it was; SetActiveCopyResultNFTBtn is the separate way to show it.
        /// </summary>
        public void AddOnClickStopCheckByNFT(Action action)
        {
            _stopCheckNFTBtn.onClick.AddListener(() => action());
            _stopCheckNFTBtn.onClick.AddListener(() =>
            {
                SetActiveNFTSaveBtn(false);
            });
        }

        public void AddOnClickBackCheckByNFT(Action action)
        {
            _backCheckNFTBtn.onClick.AddListener(() => action());
            _backCheckNFTBtn.onClick.AddListener(() =>
            {
                SetActiveNFTSaveBtn(true);
            });
        }

        public void AddOnClickCopyResultNFTPath(Action action)
        {
            _copyPathNFTsToClipboardBtn.onClick.AddListener(() => action());
        }

        internal void SetActiveNFTMenu(bool v)
        {
            _nftMenuContainer.SetActive(v);
        }

        internal void SetNFTTitleText(string v)
        {
            _nftTitleT.text = v;
        }

        internal void SetNFTInfoText(string v)
        {
            _nftInfoT.text = v;
        }

        internal void SetActiveNFTSaveBtn(bool v)
        {
            _stopCheckNFTBtn.gameObject.SetActive(v);
            _backCheckNFTBtn.gameObject.SetActive(!v);
        }

        internal void SetActiveCopyResultNFTBtn(bool v)
        {
            _copyPathNFTsToClipboardBtn.gameObject.SetActive(v);
        }
    }
}
