/*
 * Drives a debug panel by initialising every tab content component beneath it and switching the
 * panel root, the show/hide root and a pair of show and hide buttons. The button handlers go
 * either to State, which toggles both roots together, or to UIVisibility, which toggles the panel
 * root and flips the two buttons.
 */
using UnityEngine;

namespace VelreLin.Tool.UI
{
    public class UIDebug : MonoBehaviour
    {
        [SerializeField] bool destroyIfNotDevBuild;
        /// <summary>
        /// Assigned in Start, so it stays null until this component's Start has run, and a UIDebug
        /// that starts later overwrites it.
        /// </summary>
        public static UIDebug Instance;

        [Header("=== UI Structre ===")]
        [SerializeField] GameObject goRoot;
        [SerializeField] GameObject goShowHideRoot;
        [SerializeField] GameObject goBtnShow;
        [SerializeField] GameObject goBtnHide;

        [SerializeField] bool initOnStart;

        void Start()
        {
            Instance = this;

            if (initOnStart) { Init(); }
        }

        public void Init()
        {
            // Passing true includes inactive children, so content on tabs that are currently
            // hidden still gets initialised.
            UIDebugTabSectionContentBase[] items = gameObject.GetComponentsInChildren<UIDebugTabSectionContentBase>(true);
            foreach (UIDebugTabSectionContentBase item in items) { item.Init(); }

            UIVisibility(true);
        }

        public void SetCallback(UIDebugTabActionInfo callback)
        {
            UIDebugTabSectionContentBase[] items = gameObject.GetComponentsInChildren<UIDebugTabSectionContentBase>(true);
            foreach (UIDebugTabSectionContentBase item in items) { item.SetCallback(callback); }
        }

        public void State(bool state)
        {
            goRoot.SetActive(state);
            goShowHideRoot.SetActive(state);
        }

        void UIVisibility(bool state)
        {
            goBtnShow.SetActive(!state);
            goBtnHide.SetActive(state);

            goRoot.SetActive(state);
        }

        #region === Button Callback ===

        public void BtnOpen()
        {
            State(true);
        }

        public void BtnClose()
        {
            State(false);
        }

        public void BtnShow()
        {
            UIVisibility(true);
        }

        public void BtnHide()
        {
            UIVisibility(false);
        }

        #endregion
    }
}
