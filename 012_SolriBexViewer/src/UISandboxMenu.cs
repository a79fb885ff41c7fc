/*
 * Wires the sandbox panel: the clear button and the child asset bundle menu receive this class's
 * Action fields at Init, which copies the delegates held at that moment, so the host must assign
 * them before calling Init.
 */
using System;
using VelreLin.Tool.UI;
using UnityEngine;


namespace SolriBex.Viewer {
	public class UISandboxMenu : MonoBehaviour {
		public Action OnClearScene;
		public Action<string, Action, Action<string>> OnLoadAssetBundleFromURL;
		public Action<string, string> OnPromptMessage;
		
		[SerializeField] private UISettingButtonSub uiBtnClearScene = null;
		
		private UISandboxAssetBundleMenu uiAssetBundle;
		
		public void Init() {
			uiBtnClearScene.OnPressed = OnClearScene;
			uiBtnClearScene.Enabled(true);
			
			uiAssetBundle = gameObject.GetComponentInChildren<UISandboxAssetBundleMenu>(true);
			uiAssetBundle.OnLoadAssetBundleFromURL = OnLoadAssetBundleFromURL;
			uiAssetBundle.OnPromptMessage = OnPromptMessage;
			uiAssetBundle.Init();
		}
	}
}
