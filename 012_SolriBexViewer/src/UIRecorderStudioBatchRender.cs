/*
 * Drives the batch-render panel. It shows the active clip, the frame rate and how many pre-orders
 * will be rendered. It keeps an estimated image count equal to pre-orders times frames per clip.
 * When the process button is pressed, it builds a RecordStudioBatchData for the owner's
 * OnBatchRender handler. The owner calls Init once and then feeds the panel through SetFPS,
 * SetClip, SetTotalPreOrder and SetData; each of these recomputes the image count from the cached
 * clipLength, fps and totalPreOrder fields. The render-all toggle decides whether totalPreOrder
 * comes from the owner-supplied total or from the inclusive range in the Vector2 field.
 */
using System.Collections.Generic;
using SolriBex.DataManagement.Data;
using VelreLin.Extension;
using VelreLin.Tool.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Viewer {
	public class UIRecorderStudioBatchRender : MonoBehaviour {
		public System.Action OnOpenOutputFolder;
		public System.Action OnOpenOutputFolderRoot;
		public System.Action<RecordStudioBatchData> OnBatchRender;
		[SerializeField] private Toggle uiToggleRenderAll = null;
		[SerializeField] private UISettingItemValueVector2 uiRenderPreOrderRange = null;
		[SerializeField] private UISettingItemValueString uiTotalPreOrder = null;
		[SerializeField] private UISettingItemValueString uiClipName = null;
		[SerializeField] private UISettingItemValueString uiClipDuration = null;
		[SerializeField] private UISettingItemValueString uiVideoFramerate = null;
		[SerializeField] private UISettingItemValueString uiTotalImages = null;
		[SerializeField] private UISettingButtonSub uiBtnProcess = null;
		private RecordStudioData data;
		private AnimationClip clip;
		private float clipLength = 0;
		private int fps = 0;
		/// <summary>
		/// Count used in the image estimate; it holds either the range size or totalPreOrderAll,
		/// depending on the toggle.
		/// </summary>
		private int totalPreOrder = 0;
		/// <summary>
		/// Total supplied by the owner through SetTotalPreOrder, kept so that switching back to
		/// render-all can restore it.
		/// </summary>
		private int totalPreOrderAll = 0;
		
		/// <summary>
		/// Starts in render-all mode, so the range field is disabled, and the process button stays
		/// off until SetData supplies a preset.
		/// </summary>
		public void Init() {
			uiToggleRenderAll.Set(true);
			
			uiRenderPreOrderRange.Enabled(false);
			uiRenderPreOrderRange.SetValue(new Vector2(10f, 100f));
			uiRenderPreOrderRange.OnEdit += (value) => { RefreshTotalPreOrderRange(); };
			
			uiTotalPreOrder.Enabled(false);
			
			uiClipName.Enabled(false);
			uiClipName.SetValue("- no clip selected -");
			
			uiClipDuration.Enabled(false);
			uiClipDuration.SetValue("- no clip selected -");
			
			uiVideoFramerate.Enabled(false);
			uiTotalImages.SetValue("No Preset selected");
			uiTotalImages.Enabled(false);
			
			uiBtnProcess.Enabled(false);
			uiBtnProcess.OnPressed += ProcessBatchRender;
		}
		
		public void SetFPS(int fps) {
			this.fps = fps;
			uiVideoFramerate.SetValue(fps.ToString());
			
			RefreshTotalImages();
		}
		
		public void SetClip(AnimationClip clip) {
			this.clip = clip;
			
			uiClipName.SetValue(clip.name);
			uiClipDuration.SetValue(clip.length.ToString() + "s");
			clipLength = clip.length;
			
			RefreshTotalImages();
		}
		
		private void RefreshTotalPreOrderRange() {
			// The range is inclusive, so (10, 100) gives 100 - 10 + 1 = 91; a fractional
			// difference is truncated after subtracting.
			totalPreOrder = (int)(uiRenderPreOrderRange.GetValue().y - uiRenderPreOrderRange.GetValue().x) + 1;
			uiTotalPreOrder.SetValue("x" + totalPreOrder.ToString());
			
			RefreshTotalImages();
		}
		
		private void RefreshTotalPreOrderAll() {
			totalPreOrder = totalPreOrderAll;
			uiTotalPreOrder.SetValue("x" + totalPreOrder.ToString());
			
			// Unity's object test skips the refresh while no clip has been set or the clip has
			// been destroyed.
			if (clip)
				RefreshTotalImages();
		}
		
		public void SetTotalPreOrder(int total) {
			totalPreOrderAll = total;
			RefreshTotalPreOrderAll();
		}

		public void RefreshTotalImages() {
			Debug.Log("RefreshTotalImages(): \n- totalPreOrder * (int)(clipLength * fps)\n- " + totalPreOrder.ToString() + " * " + clipLength.ToString() + " * " + fps.ToString());
			// Frames per clip are truncated before multiplying: 91 pre-orders with a 2.5 s clip at
			// 30 fps gives 91 * 75 = 6825.
			SetTotalImages(totalPreOrder * (int)(clipLength * fps));
		}
		
		public void SetTotalImages(int total) {
			uiTotalImages.SetValue("x" + total.ToString());
		}

		public void SetData(RecordStudioData data) {
			this.data = data;

			SetClip(data.Clip);
			SetTotalFrameOutput(data.ClipDuration, data.FrameRate);
			uiBtnProcess.Enabled(true);
		}
		
		private void SetTotalFrameOutput(float clipLength, int frameRate) {
			// Uses the preset's duration and frame rate rather than the cached fields, together
			// with whatever totalPreOrder is current.
			SetTotalImages(totalPreOrder * (int)(clipLength * frameRate));
		}

		private void ProcessBatchRender() {
			RecordStudioBatchData data = new RecordStudioBatchData();
			
			// In render-all mode CharactersIdx is left as the new object's default; otherwise it
			// lists every integer from the range start to the range end inclusive, so 10..100
			// gives 91 entries.
			if (!uiToggleRenderAll.isOn) {
				List<int> characters = new List<int>();
				for (int i = (int)uiRenderPreOrderRange.GetValue().x; i <= (int)uiRenderPreOrderRange.GetValue().y; i++) {
					characters.Add(i);
				}
				
				data.CharactersIdx = characters.ToArray();
			}
			
			OnBatchRender.Invoke(data);
		}
		
		public void BtnOpenOutputFolder() {
			OnOpenOutputFolder.Invoke();
		}
		
		public void BtnOpenOutputFolderRoot() {
			OnOpenOutputFolderRoot.Invoke();
		}
		
		/// <summary>
		/// Meant to be wired to the toggle's change event; the range field is editable only while
		/// render-all is off, and the count is recomputed from whichever source is now active.
		/// </summary>
		public void ToggleRenderAll() {
			uiRenderPreOrderRange.Enabled(!uiToggleRenderAll.isOn);
			
			if (uiToggleRenderAll.isOn)
				RefreshTotalPreOrderAll();
			else
				RefreshTotalPreOrderRange();
		}
	}
}
