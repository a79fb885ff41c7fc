/*
 * A swatch's key is its object name with the prefix removed and lower-cased:
 * "UISettingColorItem-Blue" gives "blue", and a name without the prefix is only lower-cased. A
 * press passes the swatch to OnPressed, which the picker sets in Init.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace VelreLin.Tool.UI
{
	public partial class UISettingItemColorItem : UISettingItem
	{
		[SerializeField]
		private Image imgColor;
		[SerializeField]
		private GameObject goSelected;

		public Action<UISettingItemColorItem> OnPressed;

		public string GetKey()
		{
			return this.gameObject.name.Replace("UISettingColorItem-", "").ToLower();
		}

		public Color GetColor()
		{
			return imgColor.color;
		}

		public void SelectedState(bool state)
		{
			goSelected.SetActive(state);
		}

		public void BtnPressed()
		{
			this.OnPressed(this);
		}
	}
}
