/*
 * Lets the user enter an asset bundle URL and request a download. Pressing the button shows the
 * downloading indicator and passes the URL, with a success callback and a failure callback, to
 * OnLoadAssetBundleFromURL. Either callback prompts the user with a result message and hides the
 * indicator again.
 */
using System;
using VelreLin.Tool.UI;
using UnityEngine;

namespace SolriBex.Viewer {
	public class UISandboxAssetBundleMenu : MonoBehaviour {
		public Action<string, Action, Action<string>> OnLoadAssetBundleFromURL;
		public Action<string, string> OnPromptMessage;
		
		[Header("==== Asset Bundle ====")]
		[SerializeField] private UISettingItemValueString uiBundleUrl = null;
		[SerializeField] private UISettingButtonSub uiBundleUrlValid = null;
		[SerializeField] private GameObject goDownloading = null;
		
		public void Init() {
			// Starts with an empty URL field and the indicator hidden.
			uiBundleUrl.SetValue("");
			uiBundleUrl.Enabled(true);
			
			uiBundleUrlValid.OnPressed = InternalOnDownloadAssetBundle;
			uiBundleUrlValid.Enabled(true);
			
			DownloadStatus(false);
		}
		
		private void DownloadStatus(bool status) {
			goDownloading.SetActive(status);
		}
		
		private void InternalOnDownloadAssetBundle() {
			DownloadStatus(true);
			OnLoadAssetBundleFromURL(uiBundleUrl.GetValue(), OnDownloadAssetBundleSuccess, InternalOnDownloadFailed);
		}
		
		private void OnDownloadAssetBundleSuccess() {
			OnPromptMessage("AssetBundle", "Download Successful.");
			DownloadStatus(false);
		}
		
		private void InternalOnDownloadFailed(string errorMsg) {
			OnPromptMessage("AssetBundle", errorMsg);
			DownloadStatus(false);
		}
	}
}
