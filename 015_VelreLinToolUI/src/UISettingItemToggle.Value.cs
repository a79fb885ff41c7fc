/*
 * Wraps a Toggle. Init writes the starting value and then stores the callback. ToggleEditValue
 * ignores its argument and reports toggle.isOn through OnEdit.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using VelreLin.Extension;

namespace VelreLin.Tool.UI
{
	public partial class UISettingItemToggle : UISettingItem
	{
		public Action<bool> OnEdit;
		[SerializeField]
		private Toggle toggle;

		public void Init(bool value, Action<bool> onEdit)
		{
			SetValue(value);
			this.OnEdit = onEdit;
		}

		public void SetValue(bool value)
		{
			toggle.Set(value);
		}

		public bool GetValue()
		{
			return toggle.isOn;
		}

		public void ToggleEditValue(bool value)
		{
			OnEdit?.Invoke(toggle.isOn);
		}
	}
}
