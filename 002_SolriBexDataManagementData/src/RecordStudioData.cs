/*
 * Describes one recording setup that round-trips through Newtonsoft JSON: Deserialize builds it
 * from text, Serialize writes it back and Copy makes an independent duplicate. Colour and video
 * size live as raw floats in private fields and are exposed as Unity Color and Vector2 values
 * built on each access.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace SolriBex.DataManagement.Data
{
	[Serializable]
	public class RecordStudioData
	{
		#region --- FIELDS ---

		[OnDeserialized]
		private void OnDeserializedMethod(StreamingContext context)
		{
		}

		[OnSerializing]
		private void OnSerializingMethod(StreamingContext context)
		{
		}

		private void DataCheckAndFix()
		{
		}

		/// <summary>
		/// Stored as an RGBA array so it serializes as plain numbers; the default 0, 1, 0, 1 reads
		/// back as Color(0, 1, 0, 1), opaque green.
		/// </summary>
		[JsonProperty("backgrond_color")]
		private float[] backgroundColor = new[] { 0.0f, 1.0f, 0.0f, 1.0f };

		[JsonProperty("video_dimension_x")]
		private float videoDimensionX;

		[JsonProperty("video_dimension_y")]
		private float videoDimensionY;

		[JsonProperty("output_file_format")]
		public string OutputFileFormat = "png";

		[JsonProperty("overscan")]
		public float Overscan = 0f;

		[JsonProperty("camera_position_y")]
		public float CameraPositionY = 0f;

		[JsonProperty("camera_eulerangle_y")]
		public float CameraEulerAnglesY = 0f;

		[JsonProperty("camera_zoom")]
		public float CameraZoom = 0f;

		[JsonProperty("override_background")]
		public bool OverrideBackgroundColor = false;

		[JsonProperty("clip_name")]
		public string ClipName;

		[JsonProperty("clip_duration")]
		public float ClipDuration;

		[JsonProperty("framerate")]
		public int FrameRate;

		[JsonProperty("emotion_name")]
		public string EmotionName;

		[JsonProperty("emotion_phoneme")]
		public string EmotionPhoneme;

		[JsonProperty("emotion_coef")]
		public float EmotionCoef;

		[JsonIgnore]
		public AnimationClip Clip;

		[JsonIgnore]
		public string PresetName;

		[JsonIgnore]
		public string OutputFolder = null;
		
		#endregion

		#region --- PROPERTIES ---
		
		[JsonIgnore]
		public Color BackgroundColor
		{
			// Reads indexes 0 to 3, so a loaded array must hold at least four entries.
			get => new Color(backgroundColor[0], backgroundColor[1], backgroundColor[2], backgroundColor[3]);
			// Assigns a fresh array rather than writing into the old one, which Copy relies on.
			set => backgroundColor = new[] { value.r, value.g, value.b, value.a };
		}

		[JsonIgnore]
		public Vector2 VideoDimension
		{
			get => new Vector2(videoDimensionX, videoDimensionY);
			set
			{
				videoDimensionX = value.x;
				videoDimensionY = value.y;
			}
		}

		#endregion

		#region --- METHODS ---

		/// <summary>
		/// Copies every setting; the background colour gets an array of its own.
		/// </summary>
		public RecordStudioData Copy()
		{
			RecordStudioData copy = (RecordStudioData)this.MemberwiseClone();
			// MemberwiseClone leaves both objects sharing one colour array; going through the
			// setter gives the copy its own array, while the Clip reference stays shared.
			copy.BackgroundColor = this.BackgroundColor;

			return copy;
		}

		public static RecordStudioData Deserialize(string json)
		{
			try
			{
				return JsonConvert.DeserializeObject<RecordStudioData>(json);
			}
			catch (Exception exception)
			{
				// A parse failure is logged with the full JSON text and reported as null, so
				// callers must check the result.
				Debug.LogError("RecordStudioData.Deserialize(): cannot Deserialize Object. " + exception.Message + ".See Json below:\n====== START ======\n\n" + json + "\n====== END ======");

				return null;
			}
		}

		public string Serialize(Newtonsoft.Json.Formatting format)
		{
			return JsonConvert.SerializeObject(this, format);
		}	

		#endregion
	}
}
