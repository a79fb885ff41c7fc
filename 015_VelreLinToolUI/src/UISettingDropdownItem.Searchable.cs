/*
 * One dropdown row. Init stores its data entry, shows its text and colour in the first
 * TextMeshProUGUI child, and sets the first Button child's enabled flag from Enabled. Key and
 * Label read that entry, so Init must come first. BtnSelect passes the row to OnSelected, which
 * the dropdown assigns when it creates the row.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace VelreLin.Tool.UI
{
	public class UISettingDropdownItem : MonoBehaviour
	{
		public Action<UISettingDropdownItem> OnSelected;

		[SerializeField]
		public Image imgBackground;
		[SerializeField]
		private GameObject goCheckmark;

		private TextMeshProUGUI txtLabel;
		private UISettingDropdown.UISettingDropdownItemData data;

		public string Key { get { return this.data.Key; } }
		public string Label { get { return this.data.Text; } }

		public void Init(UISettingDropdown.UISettingDropdownItemData data)
		{
			this.data = data;

			if (!txtLabel)
			{
				txtLabel = gameObject.GetComponentInChildren<TextMeshProUGUI>(true);
			}

			txtLabel.text = data.Text;
			txtLabel.color = data.TextColor;
			gameObject.GetComponentInChildren<Button>(true).enabled = data.Enabled;
			// New rows start unchecked; BuildDropDownMenu sets the checkmark afterwards.
			CheckmarkState(false);
		}

		public void CheckmarkState(bool state)
		{
			goCheckmark.SetActive(state);
		}

		public void State(bool state)
		{
			if (!this.gameObject)
			{
				Debug.LogError(Key + " Been destroyed. >>> NOT NORMAL.");
			}

			this.gameObject.SetActive(state);
		}

		public void BtnSelect()
		{
			this.OnSelected(this);
		}
	}
}
