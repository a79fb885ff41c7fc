/*
 * Wires the Spout settings menu. Its two toggles forward their state through OnToggleSpout and
 * OnToggleActivateSpout, and the main toggle also shows or hides the settings panel. Its buttons
 * open the installer address or show and hide a tutorial pop-up. The GameObject starts hidden, and
 * the sub-menus are initialized before any listener is attached.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UISpoutMenu : MonoBehaviour
    {
        public Action<bool> OnToggleActivateSpout;
        public Action<bool> OnToggleSpout;
        public Action OnInstallSpout;
        public Action OnLearnMore;

        [SerializeField] private Toggle toggleSpout;
        [SerializeField] private Toggle toggleActivateSpout;
        [SerializeField] private Button btnInstallSpout;

        [SerializeField] string installURL = "https://downloads.example/Apps/OBS_Spout2_Plugin_Install_v1.8.exe";
        [SerializeField] private Button btnLearnMore;

        [SerializeField] private UIResponsiveMenu panelSpout;
        [SerializeField] private UIResponsiveMenu popUpSpoutTutorial;
        [SerializeField] private Button btnOk;

        /// <summary>
        /// Each call adds another set of listeners, so calling it twice makes every click run its
        /// handler twice.
        /// </summary>
        public void Initialize()
        {
            gameObject.SetActive(false);

            panelSpout?.Initialize();
            popUpSpoutTutorial?.Initialize();

            toggleSpout.onValueChanged.AddListener(val =>
            {
                // The panel is shown or hidden before subscribers hear of the change.
                if (val == true)
                    panelSpout?.ShowMenu();
                else
                    panelSpout?.HideMenu();

                OnToggleSpout?.Invoke(val);
            });

            toggleActivateSpout.onValueChanged.AddListener(val =>
            {
                OnToggleActivateSpout?.Invoke(val);
            });

            btnInstallSpout.onClick.AddListener(() =>
                            {
                                Application.OpenURL(installURL);
                            });
            btnLearnMore.onClick.AddListener(() =>
            {
                popUpSpoutTutorial?.ShowMenu();
            });

            btnOk.onClick.AddListener(() =>
            {
                popUpSpoutTutorial?.HideMenu();
            });
        }
    }
}
