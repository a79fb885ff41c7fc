/*
 * Top of the settings menu. It finds the graphics child, inactive ones included, copies its four
 * Action fields into it and initialises it, then forwards each setter unchanged. Because the
 * delegates are copied at Init, the host must assign them first.
 */
using System;
using UnityEngine;

namespace SolriBex.Viewer {
	public class UISettingMenu : MonoBehaviour {
		public Action<bool> OnSetHDRState;
		public Action<int> OnSetAntiAliasingLevel;
		public Action<bool> OnSetPostProcessingState;
		public Action<string> OnSetQualityLevel;
		
		private UISettingGraphicMenu uiGraphic;
		
		public void Init() {
			uiGraphic = gameObject.GetComponentInChildren<UISettingGraphicMenu>(true);
			uiGraphic.OnSetHDRState = OnSetHDRState;
			uiGraphic.OnSetAntiAliasingLevel = OnSetAntiAliasingLevel;
			uiGraphic.OnSetPostProcessingState = OnSetPostProcessingState;
			uiGraphic.OnSetQualityLevel = OnSetQualityLevel;
			uiGraphic.Init();
		}
		
		public void SetAntiAliasingLevel(int level) {
			uiGraphic.SetAntiAliasingLevel(level);
		}
		
		public void SetHDRState(bool state) {
			uiGraphic.SetHDRState(state);
		}

		public void SetQualityLevels(string[] levels) {
			uiGraphic.SetQualityLevels(levels);
		}
		
		public void SetQualityLevel(string level) {
			uiGraphic.SetQualityLevel(level);
		}
	}
}
