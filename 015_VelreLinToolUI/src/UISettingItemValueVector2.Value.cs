/*
 * Two fields hold X and Y. GetValue parses both and throws if either is not a number.
 * OnInputValueChanged uses TryParse and reports only when both parse: X "1.5" with an empty Y
 * reports nothing until Y holds a number. Start keeps the mobile input visible on both fields and
 * hooks their select and deselect events.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VelreLin.Extension;
using Debug = UnityEngine.Debug;
using Vector2 = UnityEngine.Vector2;

namespace VelreLin.Tool.UI
{
	public partial class UISettingItemValueVector2 : UISettingItem
	{
		public Action<Vector2> OnEdit;
		[SerializeField]
		private bool isIntef;
		[SerializeField]
		private TMP_InputField inputValueX;
		[SerializeField]
		private TMP_InputField inputValueY;
		
		private Color defaultTextColor;

		void Start()
		{
			inputValueX.onSelect.AddListener(OnInputFieldSelected);
			inputValueX.onDeselect.AddListener(OnInputFieldDeselected);

			inputValueY.onSelect.AddListener(OnInputFieldSelected);
			inputValueY.onDeselect.AddListener(OnInputFieldDeselected);

			inputValueX.shouldHideMobileInput = false;
			inputValueX.keyboardType = TouchScreenKeyboardType.Default;

			inputValueY.shouldHideMobileInput = false;
			inputValueY.keyboardType = TouchScreenKeyboardType.Default;
		}

		public void Init(Vector2 value, Action<Vector2> onEdit)
		{
			// The value is written before the callback is stored.
			SetValue(value);
			this.OnEdit = onEdit;
		}

		public Vector2 GetValue()
		{
			return new Vector2(float.Parse(inputValueX.text), float.Parse(inputValueY.text));
		}

		public void SetValue(Vector2 value)
		{
			SetInputFieldValue(value);
		}

		public void ShowKeyboard() { }

		private void SetInputFieldValue(Vector2 value)
		{
			// Each component uses float.ToString, and GetValue parses the text back with
			// float.Parse.
			inputValueX.Set(value.x.ToString());
			inputValueY.Set(value.y.ToString());
		}
		
		/// <summary>
		/// Called for either field; the argument is ignored and both texts are read.
		/// </summary>
		public void OnInputValueChanged(string value)
		{
			if (!float.TryParse(inputValueX.text, out float x) || !float.TryParse(inputValueY.text, out float y))
				return;
			OnEdit?.Invoke(new Vector2(x, y));
		}

		private void OnInputFieldSelected(string value) {
		}

		private void OnInputFieldDeselected(string value) { }
	}
}
