/*
 * Panel for one server data source. It shows a title, the downloaded JSON text and a picture, and
 * offers a button that opens the source URL through Application.OpenURL when one is set. Download
 * progress and completion are forwarded to OnDownloadProgress and OnDownloadComplete, which must
 * be assigned before those calls. SetUrl is what makes the panel visible.
 */
using System;
using VelreLin.Tool.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Viewer
{
    public class UIServerData : MonoBehaviour
    {
        [Header("=== UI ===")]
        [SerializeField] private TextMeshProUGUI txtTitle;
        [SerializeField] private UISettingButtonSub uiBtnRefreshJsnFromAssetSettings;
        [SerializeField] private UISettingButtonSub uiBtnExportJsonToLocal;
        [SerializeField] private GameObject goBtnUrl;
        [SerializeField] private TextMeshProUGUI txtNftData;
        [SerializeField] private Image uiNft;

        private string url;
        
        public Action<string, float> OnDownloadProgress;
        public Action<string> OnDownloadComplete;

        public void Init()
        {
            State(false);
        }

        public void SetSource(string serverSource)
        {
            txtTitle.text = serverSource;
        }

        public void Clear()
        {
            // Empties the text and hides the image, but leaves the stored URL and the panel's
            // visibility unchanged.
            txtNftData.text = "";
            uiNft.gameObject.SetActive(false);
        }

        public void SetUrl(string url)
        {
            State(true);
            // A null or empty URL hides the open-URL button while the panel itself still shows.
            goBtnUrl.SetActive(!string.IsNullOrEmpty(url));
            this.url = url;
        }

        public void LoadingProgress(string description, float progress)
        {
            OnDownloadProgress(description, progress);
        }

        public void JsonDownloaded(string json)
        {
            txtNftData.text = json;
        }

        public void PictureDownloaded(Sprite texture)
        {
            uiNft.gameObject.SetActive(true);
            uiNft.sprite = texture;
            OnDownloadComplete("Picture Downloaded");
        }

        private void State(bool state)
        {
            gameObject.SetActive(state);
        }

        public void BtnOpenUrl()
        {
            Application.OpenURL(url);
        }

        public void BtnClose()
        {
            State(false);
        }
    }
}
