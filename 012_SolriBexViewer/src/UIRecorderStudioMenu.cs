/*
 * Builds the recorder studio's settings panel: preset picking and saving, camera output size,
 * overscan and background, the animation clip and frame rate, emotion values, single-sequence
 * recording, and a child batch-render panel. It stores no presets itself; every action is raised
 * through public Action fields, and the host answers, for example by calling SetData after
 * OnLoadPreset or by invoking the callback passed with OnSavePreset. GetPresetData assembles a
 * RecordStudioData from the current widget values and returns null after a prompt when no preset
 * name is set, so each button handler checks for null before raising its event.
 */
using System;
using System.Collections.Generic;
using SolriBex.DataManagement.Data;
using VelreLin.Tool.UI;
using UnityEngine;

namespace SolriBex.Viewer {
	public class UIRecorderStudioMenu : MonoBehaviour {
		public Action<string, string> OnPrompt;
		public Action<RecordStudioData> OnEditSettings;
		public Action<string> OnLoadPreset;
		public Action<RecordStudioData, Action<RecordStudioData>> OnSavePreset;
		public Action<string> OnSelectPresetFolderInProject;
		public Action<string> OnOpenSingleRenderOutputFolder;
		public Action<RecordStudioData> OnRecordSequence;
		public Action OnSelectMainCamera;
		public Action<bool> OnOverrideBackgroundState;
		public Action<Color> OnOverrideBackgroundColor;
		public Action OnOpenBatchRenderOutputFolderRoot;
		public Action<string> OnOpenBatchRenderOutputFolder;
		public Action<RecordStudioBatchData> OnBatchRender;

		[Header("==== LOAD PRESET ====")]
		[SerializeField] private UISettingDropdown uiPresetFiles = null;
		[SerializeField] private UISettingItemValueString uiSaveNewPreset = null;
		
		[Header("==== CAMERA ====")]
		[SerializeField] private UISettingButtonSub uiBtnSelectCamera = null;
		[SerializeField] private UISettingItemToggle uiRenderGateVisibility = null;
		[SerializeField] private UIRecorderStudioPreview uiRenderGatePreview = null;
		[SerializeField] private UISettingItemValueVector2 uiVideoDimension = null;
		[SerializeField] private UISettingItemValueInput uiVideoOverscan = null;
		[SerializeField] private UISettingItemToggle uiOverrideBackgroundColor = null;
		[SerializeField] private UISettingItemColor uiBackgroundColor = null;
		
		[Header("==== ANIMATION ====")]
		[SerializeField] private UISettingItemValueString uiClipName = null;
		[SerializeField] private UISettingItemValueString uiClipDuration = null;
		[SerializeField] private UISettingItemValueInput uiVideoFramerate = null;
		[SerializeField] private UISettingItemValueString uiTotalFrameOutput = null;
		
		[Header("==== SAVE PRESET ====")]
		[SerializeField] private UISettingItemValueString uiActivePresetName = null;
		[SerializeField] private UISettingButtonSub uiBtnSavePreset = null;
		
		[Header("==== RECORD SINGLE SEQUENCE ====")]
		[SerializeField] private UISettingButtonSub uiBtnRecordSequence = null;

		[Header("==== !!! Runtime Debug Only !!! ====")]
		private UIRecorderStudioBatchRender uiBatchRender = null;
		private UIAnimationPlayerMenu uiAnimPlayer = null;
		private UIEmotionMenu uiEmotion = null;

		private float clipDuration;
		/// <summary>
		/// Frame rate shown in the frame-rate input and pushed to the batch panel at startup.
		/// </summary>
		private int defaultFPS = 30;

		/// <summary>
		/// uiBatchRender is looked up last, so handlers registered earlier that use it only work
		/// for events that fire after Init has finished.
		/// </summary>
		public void Init() {
			LoadPresetInit();
			
			CameraInit();
			
			AnimationInit();
			
			EmotionInit();
			
			PresetSavePresetInit();
			
			RenderSingleSequenceInit();
			
			RenderBatchSequenceInit();
		}

		private void LoadPresetInit() {
			uiPresetFiles.Init();
			uiPresetFiles.Enabled(true);
			// Loading a preset raises OnLoadPreset with the chosen name, mirrors the name into the
			// active-name label and reveals the render gate.
			uiPresetFiles.OnDropdownSelected = (value) => {
				OnLoadPreset.Invoke(value);
				SetPresetName(value);
				ForceShowRenderGate();
			};
			
			uiSaveNewPreset.Enabled(true);
			uiSaveNewPreset.SetValue("My New Preset");
		}
		
		private void CameraInit() {
			uiBtnSelectCamera.Enabled(true);
			uiBtnSelectCamera.OnPressed = BtnSelectCamera;
			
			uiRenderGateVisibility.Enabled(true);
			uiRenderGateVisibility.SetValue(false);
			// Turning visibility on first refreshes the gate from the current size and overscan;
			// the preview is then shown or hidden to match the toggle.
			uiRenderGateVisibility.OnEdit += (value) => {
				if (value) ForceShowRenderGate();
				uiRenderGatePreview.State(value);
			};
			
			uiVideoDimension.SetValue(new Vector2(1280f, 720f));
			uiVideoDimension.Enabled(true);
			// Each size edit both notifies the host with fresh settings and resizes the gate.
			uiVideoDimension.OnEdit += (value) => InternalOnEditSetting();
			uiVideoDimension.OnEdit += (value) => ForceShowRenderGate();

			// UIRecorderStudioPreview.SetOverscan clamps whatever this input yields to between 0.1
			// and 2.
			uiVideoOverscan.Init(1, .1f, 5f);
			uiVideoOverscan.SetValue(1);
			uiVideoOverscan.Enabled(true);
			uiVideoOverscan.OnEdit += (value) => ForceShowRenderGate();
			
			uiOverrideBackgroundColor.Enabled(true);
			uiOverrideBackgroundColor.SetValue(false);
			// The colour picker is editable only while the override is on, and the host is told of
			// every state change.
			uiOverrideBackgroundColor.OnEdit += (value) => { 
				uiBackgroundColor.Enabled(value);
				OnOverrideBackgroundState.Invoke(value);
			}; 
			
			uiBackgroundColor.Enabled(false);
			// Adds the delegate held in OnOverrideBackgroundColor at this moment, so that field
			// must be assigned before Init; a later reassignment is not seen here.
			uiBackgroundColor.OnEdit += OnOverrideBackgroundColor;
		}
		
		private void AnimationInit() {
			uiAnimPlayer = gameObject.GetComponentInChildren<UIAnimationPlayerMenu>(true);
			// Playing a clip updates both this panel's clip display and the batch panel's image
			// estimate.
			uiAnimPlayer.OnPlayClip += (clip) => {
				SetClip(clip);
				uiBatchRender.SetClip(clip);
			};
			
			uiVideoFramerate.Init(30, 5, 60);
			uiVideoFramerate.SetValue(defaultFPS);
			uiVideoFramerate.Enabled(true);
			uiVideoFramerate.OnEdit += (value) => InternalOnEditSetting();
		}
		
		private void EmotionInit() {
			uiEmotion = gameObject.GetComponentInChildren<UIEmotionMenu>(true);
			
			uiEmotion.Init();
		}
		
		private void PresetSavePresetInit() {
			uiBtnSavePreset.Enabled(true);
			uiBtnSavePreset.OnPressed = BtnSavePreset;
		}
		
		private void RenderSingleSequenceInit() {
			uiBtnRecordSequence.Enabled(true);
			uiBtnRecordSequence.OnPressed = BtnRecordSequence;
		}
		
		private void RenderBatchSequenceInit() {
			uiBatchRender = gameObject.GetComponentInChildren<UIRecorderStudioBatchRender>(true);
			// Batch panel requests are completed here; opening the preset folder and batch
			// rendering both need the current preset and stop when GetPresetData returns null.
			uiBatchRender.OnOpenOutputFolderRoot = () => OnOpenBatchRenderOutputFolderRoot.Invoke();
			uiBatchRender.OnOpenOutputFolder = () => {
				RecordStudioData preset = GetPresetData();
				if (preset == null) return;
				OnOpenBatchRenderOutputFolder.Invoke(preset.PresetName);
			};
			uiBatchRender.OnBatchRender = (data) => {
				// Fills in the preset, its name and its clip before the batch data is handed to
				// the host.
				data.RenderPreset = GetPresetData();
				if (data.RenderPreset == null) return;
				
				data.RenderPresetName = data.RenderPreset.PresetName;
				data.ClipName = data.RenderPreset.ClipName;
				data.Clip = data.RenderPreset.Clip;
				
				OnBatchRender.Invoke(data);
			};
			uiBatchRender.Init();
			// Seeds the batch panel with the same default frame rate as the input.
			uiBatchRender.SetFPS(defaultFPS);
		}

		public void Reset() {
		}

		/// <summary>
		/// Pushes a loaded preset into every widget. The background callbacks are raised directly
		/// so the scene matches the preset. The batch panel is updated last, which also enables its
		/// process button.
		/// </summary>
		public void SetData(RecordStudioData data) {
			#region Camera
			uiRenderGatePreview.RefreshRenderGate(data.VideoDimension);

			uiVideoDimension.SetValue(data.VideoDimension);
			uiVideoOverscan.SetValue(data.Overscan);

			uiVideoFramerate.SetValue(data.FrameRate);
			
			uiOverrideBackgroundColor.SetValue(data.OverrideBackgroundColor);
			uiBackgroundColor.SetValue(data.BackgroundColor);
			OnOverrideBackgroundState(data.OverrideBackgroundColor);
			OnOverrideBackgroundColor(data.BackgroundColor);
			#endregion
			
			#region Animation
			uiAnimPlayer.SetValue(data.Clip);
			clipDuration = data.ClipDuration;
			
			uiAnimPlayer.SetValue(data.ClipName);
			uiClipName.SetValue(data.ClipName);
			uiClipDuration.SetValue(data.ClipDuration + "s");
			
			// Shows the frame count for the preset's own duration and rate; 2.5 s at 30 fps gives
			// x75.
			SetTotalFrameOutput(data.ClipDuration, data.FrameRate);
			#endregion

			uiEmotion.SetValues(data.EmotionName, data.EmotionPhoneme, data.EmotionCoef);
			
			
			uiBatchRender.SetData(data);
		}
		
		public void SetPresetList(List<string> presets) {
			uiPresetFiles.SetValues(presets.ToArray());
		}

		public void SetTotalPreOrder(int totalPreOrder) {
			uiBatchRender.SetTotalPreOrder(totalPreOrder);
		}

		public void RenderState(bool state) {
			
		}

		private void SetPresetName(string presetName) {
			uiPresetFiles.SetValue(presetName, false);
			uiActivePresetName.SetValue(presetName);
		}
		
		/// <summary>
		/// Recomputes the gate from the current size and overscan, shows it, and switches the
		/// visibility toggle on so the two agree.
		/// </summary>
		private void ForceShowRenderGate() {
			uiRenderGatePreview.RefreshRenderGate(uiVideoDimension.GetValue());
			uiRenderGatePreview.SetOverscan(uiVideoOverscan.GetValue());
			uiRenderGatePreview.State(true);
			uiRenderGateVisibility.SetValue(true);
		}

		/// <summary>
		/// Runs after size or frame-rate edits: the host receives a fresh snapshot, and both frame
		/// counts follow the new rate.
		/// </summary>
		private void InternalOnEditSetting() {
			OnEditSettings.Invoke(GetPresetData());
			RefreshTotalFrameOutput();
			uiBatchRender.SetFPS(uiVideoFramerate.GetValueInt());
		}

		private RecordStudioData GetPresetData() {
			return GetPresetData(uiPresetFiles.GetValue());
		}

		/// <summary>
		/// A null or empty name prompts through OnPrompt, logs an error and returns null. Otherwise
		/// the snapshot from GetSetting is extended with the background, the selected clip with its
		/// name and length, and the emotion values, and PresetName is set to the given name rather
		/// than the dropdown's.
		/// </summary>
		private RecordStudioData GetPresetData(string presetName) {
			if (String.IsNullOrEmpty(presetName)) {
				string err = "Preset Name is Null. \n\nDouble check your preset name from the Record Studio Settings.";
				OnPrompt("Error", err);
				Debug.LogError(err);
				return null;
			}
			
			RecordStudioData data = GetSetting();
			data.PresetName = presetName;
			
			data.OverrideBackgroundColor = uiOverrideBackgroundColor.GetValue();
			data.BackgroundColor = uiBackgroundColor.GetValue();

			AnimationClip clip = uiAnimPlayer.GetSelectedClip();
			data.Clip = clip;
			data.ClipName = clip.name;
			data.ClipDuration = clip.length;
			
			data.EmotionName = uiEmotion.GetEmotion();
			data.EmotionPhoneme = uiEmotion.GetPhoneme();
			data.EmotionCoef = uiEmotion.GetCoef();
			
			return data;
		}
		
		/// <summary>
		/// Captures only size, overscan, frame rate and the dropdown's name; GetPresetData adds the
		/// rest.
		/// </summary>
		public RecordStudioData GetSetting() {
			return new RecordStudioData {
				VideoDimension = uiVideoDimension.GetValue(),
				Overscan = uiVideoOverscan.GetValue(),
				
				FrameRate = uiVideoFramerate.GetValueInt(),
				
				PresetName = uiPresetFiles.GetValue()
			};
		}
		
		public void SetClip(AnimationClip clip) {
			clipDuration = clip.length;
			
			uiClipName.SetValue(clip.name);
			uiClipDuration.SetValue(clipDuration + "s");
			
			RefreshTotalFrameOutput();
		}
		
		/// <summary>
		/// Keeps this panel's frame count and the batch panel's image estimate in step.
		/// </summary>
		private void RefreshTotalFrameOutput() {
			SetTotalFrameOutput(clipDuration, uiVideoFramerate.GetValueInt());
			
			uiBatchRender.RefreshTotalImages();
		}
		
		/// <summary>
		/// Truncates rather than rounds: 2.99 s at 30 fps gives 89.7, shown as x89.
		/// </summary>
		private void SetTotalFrameOutput(float clipLength, int frameRate) {
			uiTotalFrameOutput.SetValue("x" + (int)(clipLength * frameRate));
		}

		/// <summary>
		/// Passed to OnSavePreset as the completion callback. A new name is added to the dropdown
		/// only once, then selected and copied into the new-preset field.
		/// </summary>
		private void InternalOnPresetSaved(RecordStudioData data) {
			if (!uiPresetFiles.Contains(data.PresetName))
				uiPresetFiles.AddNewItem(data.PresetName);

			uiPresetFiles.SetValue(data.PresetName, false);
			uiSaveNewPreset.SetValue(data.PresetName);
		}
		
		//=== BUTTONS ===
		public void BtnSaveNewPreset() {
			// Saves under the name typed in the new-preset field, not the dropdown's selection.
			RecordStudioData data = GetPresetData(uiSaveNewPreset.GetValue());
			
			if (data == null) return;
			
			data.PresetName = uiSaveNewPreset.GetValue();
			OnSavePreset(data, InternalOnPresetSaved);
		}
		
		public void BtnSelectPresetFolderInProject() {
			OnSelectPresetFolderInProject(uiPresetFiles.GetValue());
		}
		
		public void BtnOpenSingleRenderOutputFolder() {
			OnOpenSingleRenderOutputFolder(uiPresetFiles.GetValue());
		}

		public void BtnSelectCamera() {
			OnSelectMainCamera();
		}

		public void BtnSavePreset() {
			RecordStudioData data = GetPresetData();
			
			if (data == null) return;
			
			OnSavePreset(data, InternalOnPresetSaved);
		}

		public void BtnRecordSequence() {
			RecordStudioData data = GetPresetData();
			
			if (data == null) return;
			
			OnRecordSequence(data);
		}
	}
}
