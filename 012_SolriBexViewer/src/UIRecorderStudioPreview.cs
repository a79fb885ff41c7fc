/*
 * Sizes an on-screen frame that previews the output region. The output dimension is scaled to fit
 * the screen, multiplied by overscan, converted to canvas units and applied to rectRenderGate,
 * while labels show the resolution and overscan. The size is recomputed in every LateUpdate, so it
 * follows screen changes.
 */
using System;
using VelreLin.Extension;
using TMPro;
using UnityEngine;

namespace SolriBex.Viewer {
	public class UIRecorderStudioPreview : MonoBehaviour {
		[SerializeField] private GameObject goRenderInfoRoot = null;
		[SerializeField] private RectTransform rectRenderGate = null;
		[SerializeField] private TextMeshProUGUI txtResolution = null;
		[SerializeField] private TextMeshProUGUI txtOverscan = null;
		
		private RectTransform rectCanvas = null;
		
		private float overscan = 0;
		private Vector2 renderDimension;
		
		public void Init() {
			// Init must run first; until rectCanvas is found, UpdateRenderGate logs a warning and
			// does nothing.
			rectCanvas = gameObject.GetComponentInParent<Canvas>().gameObject.GetComponent<RectTransform>();
			
			State(false);
		}
		
		private void LateUpdate() {
			UpdateRenderGate(renderDimension);
		}

		public RectTransform GetRenderGateTransform() {
			return rectRenderGate;
		}
		
		public void SetOverscan(float overscan) {
			// Overscan is kept between 0.1 and 2.
			this.overscan = Mathf.Clamp(overscan, 0.1f, 2f);
			
			RefreshLabel();
		}

		public void RefreshRenderGate(Vector2 renderDimension) {
			this.renderDimension = renderDimension;
			
			RefreshLabel();
			UpdateRenderGate(this.renderDimension);
		}
		
		public void RenderState(bool state) {
			// The info labels are hidden while state is true.
			goRenderInfoRoot.SetActive(!state);
		}

		public void State(bool state) {
			gameObject.SetActive(state);
		}
		
		private void RefreshLabel() {
			txtResolution.text = ((int)renderDimension.x).ToString() + " x " + ((int)renderDimension.y).ToString();
			txtOverscan.text = "(overscan : " + Math.Round(overscan, 2) + ")";
		}
		
		public void UpdateRenderGate(Vector2 renderDimension) {
			
			if (!rectCanvas) {
				Debug.LogWarning(gameObject.name + ".RefreshRenderGate(): rectCanvas not assigned.");
				return;
			}
			
			float scaleW = Screen.width / renderDimension.x;
			float scaleH = Screen.height / renderDimension.y;
			// Fit to screen: a 1280x720 output on a 1920x1080 screen gives 1.5 on both axes, so
			// with overscan 1 the gate is 1920x1080 pixels.
			float scale = Mathf.Min(scaleW, scaleH) * overscan;

			int width = (int)(renderDimension.x * scale);
			int height = (int)(renderDimension.y * scale);
 
			// Pixels become canvas units by dividing by the canvas scale, so a scale of 2 turns
			// 1920x1080 into a 960x540 rect.
			float scaleFactor = rectCanvas.localScale.x;
			rectRenderGate.SetWidth(width / scaleFactor);
			rectRenderGate.SetHeight(height / scaleFactor);
		}
	}
}
