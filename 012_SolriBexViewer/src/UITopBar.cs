/*
 * Fills a top bar with build and runtime details. On Start it shows the text of a bundled version
 * asset, the running platform and the current local time; callers can also set the branch name and
 * the version.
 */
using System;
using System.Globalization;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using TMPro;
using UnityEngine;

namespace SolriBex.Viewer
{
    public class UITopBar : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI txtVersion;
        [SerializeField] private TextMeshProUGUI txtGitBranch;
        [SerializeField] private TextMeshProUGUI txtPlatform;
        [SerializeField] private TextMeshProUGUI txtDateNow;

        private void Start()
        {
            // Resources.Load returns null when the asset is missing, and the as cast does the same
            // for a non-text asset; the version label then keeps its existing text.
            var versionAsset = Resources.Load("viewer/viewer_version") as TextAsset;
            if (versionAsset)
            {
                SetVersion(versionAsset.text);
            }
            
            txtPlatform.text = Application.platform.ToString();
            // A fixed en-US culture keeps the date format the same whatever the device locale.
            txtDateNow.text = DateTime.Now.ToString(new CultureInfo("en-US"));
        }

        public void SetVersion(string version)
        {
            txtVersion.text = version;
        }

        public void SetGitBranchName(string branchName)
        {
            txtGitBranch.text = branchName;
        }

        public void State(bool state)
        {
            gameObject.SetActive(state);
        }
    }
}
