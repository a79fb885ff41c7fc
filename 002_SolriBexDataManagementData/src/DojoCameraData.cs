/*
 * Holds camera settings for one view as a plain value type read from JSON: zoom, clip, offset,
 * pan, rig and focus numbers, two strings for orientation and focus type, and four runtime-only
 * flags that never reach the JSON.
 */
using SolriBex.DataManagement.Data;
using Newtonsoft.Json;
using UnityEngine;

namespace SolriBex.DataManagement.Data
{
	[System.Serializable]
	public struct DojoCameraData
	{
		[JsonProperty("fov")]
		public float Fov;

		[JsonProperty("zoom_amount")]
		public float ZoomAmount;

		/// <summary>
		/// Nothing here checks that a min value stays below its max partner; values arrive exactly
		/// as the JSON gives them.
		/// </summary>
		[JsonProperty("min_zoom_offset")]
		public float MinZoomOffset;

		[JsonProperty("max_zoom_offset")]
		public float MaxZoomOffset;

		[JsonProperty("nearclip")]
		public float NearClip;

		[JsonProperty("farclip")]
		public float FarClip;

		[JsonProperty("head_y_offset")]
		public float HeadYOffset;

		[JsonProperty("cam_z_offset")]
		public float CamZOffset;

		[JsonProperty("pan_x_limit")]
		public float PanXLimit;

		[JsonProperty("pan_y_limit")]
		public float PanYLimit;

		[JsonProperty("min_zoom_target_offset")]
		public float MinZoomTargetOffset;

		[JsonProperty("max_zoom_target_offset")]
		public float MaxZoomTargetOffset;

		[JsonProperty("top_rig_height")]
		public float TopRigHeight;

		[JsonProperty("top_rig_radius")]
		public float TopRigRadius;

		[JsonProperty("mid_rig_height")]
		public float MiddleRigHeight;

		[JsonProperty("mid_rig_radius")]
		public float MiddleRigRadius;

		[JsonProperty("bot_rig_height")]
		public float BottomRigHeight;

		[JsonProperty("bot_rig_radius")]
		public float BottomRigRadius;

		[JsonProperty("focus_center_x")]
		public float CenterFocusX;

		[JsonProperty("focus_center_y")]
		public float CenterFocusY;


		[JsonProperty("focus_right_x")]
		public float RightFocusX;

		[JsonProperty("focus_right_y")]
		public float RightFocusY;


		[JsonProperty("focus_left_x")]
		public float LeftFocusX;

		[JsonProperty("focus_left_y")]
		public float LeftFocusY;

		[JsonProperty("orientation")]
		public string CameraOrientation;
		[JsonProperty("focus_type")]
		public string CameraFocusType;

		/// <summary>
		/// The four toggles carry JsonIgnore, so they start false after each load and are dropped
		/// on save.
		/// </summary>
		[JsonIgnore]
		public bool CanZoomToggled;
		
		[JsonIgnore]
		public bool CanRotateToggled;
		
		[JsonIgnore]
		public bool CanPanToggled;
		
		[JsonIgnore]
		public bool FocusCamToggled;
	}
}
