/*
 * Shows a string in a serialized text component; SetValue replaces that text.
 */
using TMPro;
using UnityEngine;

namespace VelreLin.Tool.UI
{
	public partial class UISettingItemLabelSub : UISettingItem
	{
		[SerializeField]
		private TMP_Text text;

		public void SetValue(string value)
		{
			this.text.text = value;
		}
	}
}
