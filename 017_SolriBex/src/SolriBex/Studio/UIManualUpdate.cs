/*
 * Update-required menu. Its one button opens the url field in the browser, then quits the app.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UIManualUpdate : UIResponsiveMenu
    {
        public Action OnManualUpdate;
        [SerializeField] private Button btnGo;
        public string url = "https://www.vantal.example/";

        public override void Initialize()
        {
            base.Initialize();
            btnGo.onClick.AddListener(() =>
            {
                // The URL is opened before Quit runs.
                Application.OpenURL(url);
                Application.Quit();
            });
        }
    }
}
