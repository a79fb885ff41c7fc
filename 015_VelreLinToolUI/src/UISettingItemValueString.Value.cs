/*
 * A single text field. Start falls back to a TMP_InputField on the same object when none is
 * serialized, hooks the select and deselect events, keeps the mobile input visible and records the
 * default colour. Edits report the field's current text through onEdit.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VelreLin.Extension;
using Debug = UnityEngine.Debug;

namespace VelreLin.Tool.UI
{
	public partial class UISettingItemValueString : UISettingItem
	{
		private Action<string> onEdit;
		[SerializeField]
		private TMP_InputField inputValue;
		
		/// <summary>
		/// Captured in Start, so calling SetTextColorToDefault before Start applies default(Color),
		/// which is all zeros.
		/// </summary>
		private Color defaultTextColor;

		void Start()
		{
			if (inputValue == null)
			{
				inputValue = GetComponent<TMP_InputField>();
			}

			inputValue.onSelect.AddListener(OnInputFieldSelected);
			inputValue.onDeselect.AddListener(OnInputFieldDeselected);
			inputValue.shouldHideMobileInput = false;
			inputValue.keyboardType = TouchScreenKeyboardType.Default;

			defaultTextColor = inputValue.colors.normalColor;
		}

		public void Init(string value, Action<string> onEdit)
		{
			SetValue(value);
			this.onEdit = onEdit;
		}

		public string GetValue()
		{
			return inputValue.text;
		}

		public void SetValue(string value)
		{
			SetInputFieldValue(value);
		}

		public void ShowKeyboard() { }

		public void SetTextColorToDefault()
		{
			// ColorBlock is a struct, so the copy is changed and then assigned back; changing
			// colors directly would not reach the field. normalColor is the Selectable tint, not
			// the glyph colour.
			var c = inputValue.colors;
			c.normalColor = defaultTextColor;
			inputValue.colors = c;
		}

		public void SetTextColor(Color color)
		{
			var c = inputValue.colors;
			c.normalColor = color;
			inputValue.colors = c;
		}

		private void SetInputFieldValue(string value)
		{
			// Null becomes an empty string.
			inputValue.Set(value != null ? value : "");
		}
		
		public void OnInputValueChanged(string value)
		{
			// Ignores its argument and reads the field instead.
			onEdit?.Invoke(GetValue());
		}

		private void OnInputFieldSelected(string value) {
		}

		private void OnInputFieldDeselected(string value) { }
	}
}
