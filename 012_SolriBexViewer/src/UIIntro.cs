/*
 * Intro screen that shows the version, a user name and access rank, and switches between a loading
 * indicator and a ready state. Start puts it in the loading state. ViewerReady(true) reveals the
 * ready panel, and the start button hides the whole screen.
 */
using SolriBex.DataManagement.Enum;
using TMPro;
using UnityEngine;

namespace SolriBex.Viewer
{
    public class UIIntro : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI txtVersion;    
        [SerializeField] private TextMeshProUGUI txtUserName;
        [SerializeField] private TextMeshProUGUI txtUserRank;
        [SerializeField] private GameObject goUser;
        [SerializeField] private GameObject goLoading;
        [SerializeField] private GameObject goViewerReady;

        public void Start()
        {
            ViewerReady(false);
        }
        
        public void SetVersion(string version)
        {
            txtVersion.text = version;
            txtVersion.gameObject.SetActive(true);
        }

        public void SetUser(string userName, UserAccess rank)
        {
            txtUserName.text = "==== " + userName + " ====";
            // The rank is shown as the name of the enum member, through ToString.
            txtUserRank.text = rank.ToString();
            goUser.SetActive(true);
        }

        public void ViewerReady(bool state)
        {
            goLoading.SetActive(!state);
            goViewerReady.SetActive(state);
        }

        public void State(bool state)
        {
            gameObject.SetActive(state);
        }

        public void BtnPressStart()
        {
            State(false);
        }
    }
}
