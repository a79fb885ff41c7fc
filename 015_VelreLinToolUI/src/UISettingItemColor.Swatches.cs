/*
 * Swatch picker. Init gathers every UISettingItemColorItem under this object, including inactive
 * ones, indexes them by key and routes their presses to selection. A selection made by press, key
 * or index marks only that swatch, copies its colour into the preview and raises OnEdit.
 * SetValue(Color) changes only the preview and leaves swatch marks and OnEdit alone.
 * SetValueAndCallback also raises OnEdit. Start and SetValue(key) run Init only if it has not run
 * yet.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace VelreLin.Tool.UI
{
	public partial class UISettingItemColor : UISettingItem
	{
		public Action<Color> OnEdit;
		public Action OnColorPicker;
		[Header("=== UI ===")]
		[SerializeField]
		private Image imgColorPreview;

		private Dictionary<string, UISettingItemColorItem> itemsByKey;
		private List<UISettingItemColorItem> items;

		private UISettingItemColorItem selectedItem;

		private void Start()
		{
			if(itemsByKey == null)
			{
				Init();
			}
		}

		public void Init()
		{
			UISettingItemColorItem[] colorItems = this.gameObject.GetComponentsInChildren<UISettingItemColorItem>(true);
			items = new List<UISettingItemColorItem>();
			itemsByKey = new Dictionary<string, UISettingItemColorItem>();

			foreach (UISettingItemColorItem colorItem in colorItems)
			{
				items.Add(colorItem);
				// Dictionary.Add throws on a duplicate key: children named
				// "UISettingColorItem-Red" and "UISettingColorItem-red" both give "red".
				itemsByKey.Add(colorItem.GetKey(), colorItem);
				colorItem.OnPressed = InternalOnItemSelected;
			}
		}

		public Color GetValue()
		{
			// This may hold a colour set through SetValue(Color) rather than one from a swatch.
			return imgColorPreview.color;
		}

		/// <summary>
		/// Selects the swatch, shows its colour in the preview and raises `OnEdit`.
		/// </summary>
		public Color SelectItem(int idx)
		{
			// idx follows the child order Init found; an index out of range throws.
			SetValue(items[idx].GetKey());
			return items[idx].GetColor();
		}

		public void SetValue(Color value)
		{
			imgColorPreview.color = value;
		}

		public void SetValueAndCallback(Color value)
		{
			imgColorPreview.color = value;
			OnEdit?.Invoke(GetValue());
		}

		public void SetValue(string key)
		{
			if (itemsByKey == null)
			{
				Init();
			}

			// Keys are lower-cased and the lookup is case-sensitive, so "Red" logs not found while
			// "red" succeeds.
			if (!itemsByKey.ContainsKey(key))
			{
				Debug.Log("<color=red>" + this.gameObject.name + ".</color>SetValue(" + key + ") : Item no found.");
				return;
			}

			SetSelectedItem(itemsByKey[key]);
		}

		private void InternalOnItemSelected(UISettingItemColorItem item)
		{
			SetSelectedItem(item);
		}

		private void SetSelectedItem(UISettingItemColorItem selectedItem)
		{
			this.selectedItem = selectedItem;

			foreach (UISettingItemColorItem item in itemsByKey.Values)
			{
				item.SelectedState(selectedItem == item);
			}

			imgColorPreview.color = selectedItem.GetColor();

			OnEdit?.Invoke(selectedItem.GetColor());
		}

		public void BtnColorPicker()
		{
			OnColorPicker?.Invoke();
		}
	}
}
