/*
 * Binds the graphics widgets to the Action fields: HDR and post-processing toggles, an
 * anti-aliasing dropdown, and a quality dropdown whose options arrive later through
 * SetQualityLevels. The delegates are copied at Init, so they must be set before it runs.
 */
using System;
using VelreLin.Tool.UI;
using UnityEngine;

namespace SolriBex.Viewer {
	public class UISettingGraphicMenu : MonoBehaviour {
		public Action<bool> OnSetHDRState;
		public Action<int> OnSetAntiAliasingLevel;
		public Action<bool> OnSetPostProcessingState;
		public Action<string> OnSetQualityLevel;
		
		[Header("UI")]
		[SerializeField] private UISettingItemToggle uiHDR;
		[SerializeField] private UISettingDropdown uiAntiAliasingLevel;
		[SerializeField] private UISettingItemToggle uiPostProcessing;
		[SerializeField] private UISettingDropdown uiQualityLevel;
		
		public void Init() {
			uiAntiAliasingLevel.Enabled(true);
			uiAntiAliasingLevel.Init();
			// Sample counts as strings; InternalOnSetAntiAliasingLevel parses the choice back to
			// an int, so "4" becomes 4.
			uiAntiAliasingLevel.SetValues(new[] {"0", "2", "4", "8"});
			uiAntiAliasingLevel.OnDropdownSelected = InternalOnSetAntiAliasingLevel;
			
			uiQualityLevel.Enabled(true);
			uiQualityLevel.Init();
			uiQualityLevel.OnDropdownSelected = OnSetQualityLevel;
			
			uiHDR.Enabled(true);
			uiHDR.OnEdit = OnSetHDRState;

			uiPostProcessing.Enabled(true);
			// Post-processing starts checked, and OnEdit is only assigned afterwards.
			uiPostProcessing.SetValue(true);
			uiPostProcessing.OnEdit = OnSetPostProcessingState;
		}

		/// <summary>
		/// Expects 0, 2, 4 or 8 so that the text matches a dropdown entry.
		/// </summary>
		public void SetAntiAliasingLevel(int level) {
			uiAntiAliasingLevel.SetValue(level.ToString(), false);
		}
		
		public void SetHDRState(bool state) {
			uiHDR.SetValue(state);
		}
		
		public void SetQualityLevel(string level) {
			uiQualityLevel.SetValue(level.ToString(), false);
		}
		
		public void SetQualityLevels(string[] levels) {
			uiQualityLevel.SetValues(levels);
		}
		
		public void InternalOnSetAntiAliasingLevel(string value) {
			OnSetAntiAliasingLevel(Int32.Parse(value));
		}
	}
}
