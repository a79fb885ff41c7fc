/*
 * Popup that offers to install the virtual camera and then asks for a restart. Initialize binds
 * two install buttons to one event and binds the restart button to quitting the app. ShowMenu
 * always opens on the install view. ShowRestartPopup swaps to the restart view in place.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UIVirtualCameraPopup : UIResponsiveMenu
    {
        public Action OnInstallVirtualCamera;
        
        [SerializeField] private Button btnInstall;
        [SerializeField] private Button btnInstall2;
        [SerializeField] private Button btnRestart;
        [SerializeField] private GameObject objInstall;
        [SerializeField] private GameObject objRestart;
        [SerializeField] private GameObject windowsPopup;
        [SerializeField] private GameObject macPopup;
        
        public override void Initialize()
        {
            base.Initialize();

            // Both install buttons raise the same OnInstallVirtualCamera event, leaving the
            // install itself to whoever subscribes.
            btnInstall.onClick.AddListener(() =>
            {
                OnInstallVirtualCamera?.Invoke();
            });
            btnInstall2.onClick.AddListener(() =>
            {
                OnInstallVirtualCamera?.Invoke();
            });
            btnRestart.onClick.AddListener(() =>
            {
                // Restart here means quitting the application; the user reopens it themselves.
                Application.Quit();
            });
            
            // Initialize always shows the Mac popup and hides the Windows one.
            windowsPopup.SetActive(false);
            macPopup.SetActive(true);
        }
        
        public override void ShowMenu()
        {
            objInstall.gameObject.SetActive(true);
            objRestart.SetActive(false);
            // The content is reset to the install view before the base class shows the menu, so it
            // never opens on a stale restart view.
            base.ShowMenu();
        }

        /// <summary>
        /// Changes content only, without calling ShowMenu, so it expects the popup to be open
        /// already.
        /// </summary>
        public void ShowRestartPopup()
        {
            objInstall.gameObject.SetActive(false);
            objRestart.SetActive(true);
        }
    }
}
