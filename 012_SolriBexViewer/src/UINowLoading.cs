/*
 * A loading overlay with a fill bar and a description, plus an error panel that takes the bar's
 * place. Progress opens the overlay when it is hidden. Every open or close through State resets it
 * to the loading view, so an error stays visible only until the next State call.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Viewer
{
    public class UINowLoading : MonoBehaviour
    {
        [Header("=== Loading ==")]
        [SerializeField] private GameObject goLoadingRoot;
        [SerializeField] private Image imgLoadingBar;
        [SerializeField] private TextMeshProUGUI txtDescription;

        [Header("=== Error ==")] 
        [SerializeField] private GameObject goErrorRoot;
        [SerializeField] private TextMeshProUGUI txtErrorLog;

        public void Init()
        {
            State(false);
        }

        /// <summary>
        /// State runs before Progress, so the object is already active and Progress does not call
        /// Open again.
        /// </summary>
        public void Open(string log)
        {
            Debug.Log("UINowLoading.Open(): " + log + ";");
            State(true);
            Progress(log, 0);
        }

        public void Close(string log)
        {
            State(false);
        }


        public void Progress(string description, float progress)
        {
            if (!gameObject.activeSelf)
            {
                Open(description);
            }
            
            txtDescription.text = description;
            // progress becomes the image fill amount, where 0 is empty and 1 is full; for example,
            // 0.25 fills a quarter of the bar.
            imgLoadingBar.fillAmount = progress;
        }

        public void Error(string log)
        {
            ErrorState(true);
            txtErrorLog.text = log;
            Debug.LogError(log);
        }

        private void State(bool state)
        {
            gameObject.SetActive(state);
            ErrorState(false);
        }

        private void ErrorState(bool state)
        {
            goErrorRoot.SetActive(state);
            goLoadingRoot.SetActive(!state);
        }

        public void BtnClose()
        {
            State(false);
        }
    }
}
