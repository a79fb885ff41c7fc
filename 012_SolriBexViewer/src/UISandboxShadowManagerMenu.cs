/*
 * Fills two dropdowns with fixed shadow resolution and blur quality options and selects the first
 * entry of each. The selection handlers only log a warning when the chosen value is not in its
 * list; they raise no event and change no setting.
 */
using System;
using VelreLin.Tool.UI;
using UnityEngine;

namespace SolriBex.Viewer {
	public class UISandboxShadowManagerMenu : MonoBehaviour {
		public static readonly string[] RESOLUTION = new[] {"128", "256", "512", "1024", "2048", "4096"};
		public static readonly string[] BLUR_QUALITY = new[] {"low", "medium", "high"};
		
		[Header("==== Asset Bundle ====")]
		[SerializeField] private UISettingDropdown uiResolution = null;
		[SerializeField] private UISettingDropdown uiBlurQuality = null;
		
		public void Init() {
			uiResolution.Init();
			uiResolution.Enabled(true);
			uiResolution.SetValues(RESOLUTION);
			// The initial selections are 128 and low.
			uiResolution.SetValue(RESOLUTION[0], false);
			uiResolution.OnDropdownSelected = OnUpdateShadowResolution;
			
			uiBlurQuality.Init();
			uiBlurQuality.Enabled(true);
			uiBlurQuality.SetValues(BLUR_QUALITY);
			uiBlurQuality.SetValue(BLUR_QUALITY[0], false);
			uiBlurQuality.OnDropdownSelected = OnUpdateShadowBlurQuality;
		}
		
		private void OnUpdateShadowResolution(string resolution) {
			// Array.IndexOf returns -1 for a value that is not in the list, such as "3000", and
			// that triggers the warning.
			if (Array.IndexOf(RESOLUTION, resolution) < 0) {
				Debug.LogWarning("Resolution '" + resolution + "' not found in RESOLUTION array.");
			}
		}
		
		private void OnUpdateShadowBlurQuality(string blurQuality) {
			if (Array.IndexOf(BLUR_QUALITY, blurQuality) < 0) {
				Debug.LogWarning("Blur quality '" + blurQuality + "' not found in BLUR_QUALITY array.");
			}
		}
	}
}
