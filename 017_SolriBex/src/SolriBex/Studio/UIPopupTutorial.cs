/*
 * Tutorial popup that sets itself up in Awake. The close button and a click outside both hide it,
 * and a third button opens a download page.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UIPopupTutorial : UIResponsiveMenu
    {
        [SerializeField] private Button closeButton;
        [SerializeField] private Button clickAwayButton;
        [SerializeField] private Button btnDownloadOBS;

        private void Awake()
        {
            // Sets itself up in Awake, so it needs no Initialize call from outside.
            Initialize();
            closeButton.onClick.AddListener(() =>{ HideMenu();});
            clickAwayButton.onClick.AddListener(() =>{ HideMenu();});
            btnDownloadOBS.onClick.AddListener(() => { Application.OpenURL("https://obsproject.com/");});
        }

        
    }
}
