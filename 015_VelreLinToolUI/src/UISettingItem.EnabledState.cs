/*
 * Shared members for setting rows. Enabled swaps the optional enabled and disabled objects. After
 * EnableWithOverride(true), SetOverride also drives Enabled from the override state.
 * ToggleOverride reapplies the toggle's current state and then reports it through OnOverrideEdit.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using VelreLin.Extension;

namespace VelreLin.Tool.UI
{
	public partial class UISettingItem : MonoBehaviour
	{
		public Action<bool> OnOverrideEdit;

		[SerializeField]
		private GameObject goDisabled;
		[SerializeField]
		private GameObject goEnabled;
		[SerializeField]
		private Toggle toggleOverride;
		private bool enableWithOverride;

		public void Enabled(bool state)
		{
			// Either object may be unassigned; each is checked separately.
			if (goDisabled)
			{
				goDisabled.SetActive(!state);
			}

			if (goEnabled)
			{
				goEnabled.SetActive(state);
			}
		}

		public bool GetOverride()
		{
			return toggleOverride.isOn;
		}

		public void EnableWithOverride(bool state)
		{
			this.enableWithOverride = state;
		}

		public void SetOverride(bool state)
		{
			toggleOverride.Set(state);

			if (enableWithOverride)
			{
				this.Enabled(state);
			}
		}

		public void State(bool state)
		{
			this.gameObject.SetActive(state);
		}

		public void ToggleOverride()
		{
			SetOverride(toggleOverride.isOn);
			OnOverrideEdit?.Invoke(toggleOverride.isOn);
		}
	}
}
