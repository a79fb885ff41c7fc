/*
 * Switches the tester view between its main menu and its trait and NFT panels. Start hides all
 * three. Show activates the view with its main menu, and each Show…Menu method hides the main menu
 * and opens one panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.UnitTest.UI
{
    public class UnitTesterMainUIController : MonoBehaviour
    {
        [SerializeField]
        private UnitTesterMainUI _view = default;
        public UnitTesterMainUI View { get => _view; }

        private void Start()
        {
            _view.SetActiveMainMenu(false);
            _view.SetActiveTraitMenu(false);
            _view.SetActiveNFTMenu(false);
        }

        internal void Show()
        {
            _view.gameObject.SetActive(true);
            _view.SetActiveMainMenu(true);
        }

        internal void Hide()
        {
            _view.gameObject.SetActive(false);
            _view.SetActiveMainMenu(false);
        }

        /// <summary>
        /// Only the main menu is hidden, so the NFT panel keeps whatever state it had.
        /// </summary>
        internal void ShowTraitMenu()
        {
            _view.SetActiveMainMenu(false);
            _view.SetActiveTraitMenu(true);
        }

        internal void ShowNFTMenu()
        {
            _view.SetActiveMainMenu(false);
            _view.SetActiveNFTMenu(true);
        }

        internal void ShowMainMenu()
        {
            _view.SetActiveMainMenu(true);
            _view.SetActiveTraitMenu(false);
            _view.SetActiveNFTMenu(false);
        }
    }
}
