/*
 * Keeps a number field and a slider in step. Init sets the range, value and callback, then applies
 * whole-number mode to the slider and the field's content type. Slider drags round the value,
 * write the field and raise OnEdit only. Ending an edit in the field parses, rounds and clamps the
 * value, writes both controls and raises OnEdit then OnEditEnd. GetValue parses the field text, so
 * text that is not a number throws.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VelreLin.Extension;
using Debug = UnityEngine.Debug;

namespace VelreLin.Tool.UI
{
	public partial class UISettingItemValueInput : UISettingItem
	{
		public Action<float> OnEdit;
		public Action<float> OnEditEnd;
		[SerializeField]
		private bool wholeNumbers;
		[SerializeField]
		private int roundValue = -1;
		[SerializeField]
		private TMP_InputField inputValue;
		[SerializeField]
		private Slider slider;

		public void Init(float value, float min, float max, Action<float> onEdit = null)
		{
			SetMinMax(min, max);
			SetValue(value);
			OnEdit = onEdit;

			slider.wholeNumbers = wholeNumbers;
			inputValue.contentType = wholeNumbers ? TMP_InputField.ContentType.IntegerNumber : TMP_InputField.ContentType.DecimalNumber;
		}

		public void SetMinMax(float min, float max)
		{
			slider.minValue = min;
			slider.maxValue = max;
		}

		public void SetValue(float value)
		{
			this.SetInputFieldValue(value);
			slider.Set(value);
		}

		public float GetValue()
		{
			return float.Parse(inputValue.text);
		}

		public int GetValueInt()
		{
			// The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
			return (int)GetValue();
		}

		public Byte GetValueByte()
		{
			return (Byte)GetValue();
		}

		private void SetInputFieldValue(float value)
		{
			inputValue.Set(value.ToString());
		}

		/// <summary>
		/// roundValue counts decimal places: with 2, 3.14159 becomes 3.14. A value of 0 or -1
		/// leaves it unrounded.
		/// </summary>
		private float RoundValue(float value)
		{
			if(roundValue > 0)
			{
				return (float)Math.Round(value, roundValue);
			}

			return value;
		}

		/// <summary>
		/// Rounded, then clamped, for example 150 in a 0–100 range becomes 100. Non-numeric text,
		/// such as an empty field, puts the slider's value back and reports nothing. This reports
		/// through `OnEdit`, then `OnEditEnd`.
		/// </summary>
		public void OnInputOnEditEnd(string value)
		{
			if (!float.TryParse(value, out float parsed))
			{
				SetInputFieldValue(slider.value);
				return;
			}
			float val = RoundValue(parsed);
			val = Mathf.Clamp(val, slider.minValue, slider.maxValue);
			inputValue.Set(val.ToString());
			slider.Set(val);
			OnEdit?.Invoke(val);
			OnEditEnd?.Invoke(val);
		}

		public void OnSliderDrag(float value)
		{
			// The slider is not set back to the rounded value; only the field shows it.
			var val = RoundValue(value);

			SetInputFieldValue(val);
			OnEdit?.Invoke(val);
		}
	}
}
