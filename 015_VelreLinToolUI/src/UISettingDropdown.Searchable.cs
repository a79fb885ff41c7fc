/*
 * Keeps a list of option data and shows one row per entry, each cloned from a hidden template row
 * found under this object. Init must run before rows are added or the list is shown. Typing in the
 * input field opens the list and filters the rows by key. Picking a row stores it as the
 * selection, raises OnDropdownSelected with its key, closes the list and writes the key into the
 * field. Opening the list destroys the rows and rebuilds them from the data. After each filter,
 * clear or rebuild, rows whose lower-cased label is in keepHiddenKeys are hidden again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreLin.Extension;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace VelreLin.Tool.UI
{
	public class UISettingDropdown : UISettingItem
	{
		public Action<string> OnDropdownSelected;

		[Header("==== Settings ====")]
		[SerializeField]
		private GameObject goDropdownListRoot;
		[SerializeField]
		private GameObject goBtnOpenList;
		[SerializeField]
		private GameObject goBtnClearSearch;
		[Header("==== Settings ====")]
		[SerializeField]
		private bool clearOnWrongFilter = true;
		
		private List<UISettingDropdownItem> items = new List<UISettingDropdownItem>();
		private List<UISettingDropdownItemData> datas = new List<UISettingDropdownItemData>();
		[SerializeField]
		private List<string> keepHiddenKeys = new List<string>();
		private RectTransform rectDropdownList;
		private TMP_InputField inputField;
		private Color inputFieldColorDefault;
		private UISettingDropdownItem dropdownItemTemplate;

		private UISettingDropdownItem lastSelectedItem;

		/// <summary>
		/// Falls back to the first row's key when nothing is selected; with no rows, items[0]
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		public string Selected { get { return lastSelectedItem != null ? lastSelectedItem.Key : this.items[0].Key; } }

		public bool Contains(string value)
		{
			// Matches Text, not Key, exactly and case-sensitively.
			return datas.Where(k => k.Text == value).ToList().Count > 0;
		}

		public class UISettingDropdownItemData
		{
			public string Key;
			public string Text;
			public Color TextColor;
			public bool Enabled = true;
		}

		public void Init()
		{
			rectDropdownList = goDropdownListRoot.GetComponent<RectTransform>();
			DropdownMenuState(false);
			goBtnClearSearch.SetActive(false);
			goBtnOpenList.SetActive(true);

			inputField = gameObject.GetComponentInChildren<TMP_InputField>(true);
			inputFieldColorDefault = inputField.textComponent.color;

			dropdownItemTemplate = gameObject.GetComponentInChildren<UISettingDropdownItem>(true);
			dropdownItemTemplate.gameObject.SetActive(false);
		}

		public void AddNewItem(string name)
		{
			AddNewItem(new UISettingDropdownItemData()
			{
				Key = name,
				Text = name,
				TextColor = Color.white,
			});
		}

		public void AddNewItem(UISettingDropdownItemData data)
		{
			datas.Add(data);
			AddItem(data);
			// Uses rectDropdownList, so Init must have run first.
			DropdownMenuState(false);
		}

		public void SetValues(string[] values)
		{
			ClearOptions();

			foreach (string v in values)
			{
				AddNewItem(new UISettingDropdownItemData()
				{
					Key = v,
					Text = v,
					TextColor = Color.white,
				});
			}
		}

		/// <summary>
		/// The key match ignores case, but the field shows value as passed: "apple" selects key
		/// "Apple" and displays "apple". With no match the text turns red and the selection is
		/// cleared. The callback receives value, not the matched key.
		/// </summary>
		public void SetValue(string value, bool triggerCallback = false)
		{
			if (!inputField)
			{
				inputField = gameObject.GetComponentInChildren<TMP_InputField>(true);
			}

			// An empty value clears the field and returns early, keeping the previous selection
			// and raising no callback.
			if (string.IsNullOrEmpty(value))
			{
				inputField.Set("");
				Debug.LogWarning(this.gameObject.name + ".SetValue(null or empty);");
				return;
			}

			lastSelectedItem = null;

			foreach (UISettingDropdownItem item in items)
			{
				if (item.Key.ToLower() == value.ToLower())
				{
					lastSelectedItem = item;
					break;
				}
			}

			inputField.Set(value);
			inputField.textComponent.color = lastSelectedItem != null ? inputFieldColorDefault : Color.red;

			if (triggerCallback)
			{
				OnDropdownSelected?.Invoke(value);
			}
		}

		/// <summary>
		/// Takes the first row in list order whose key contains value, ignoring case. With keys
		/// "Pineapple", "Apple", the value "app" picks "Pineapple". SetValue then gets that row's
		/// exact key.
		/// </summary>
		public void SetContainsValue(string value, bool triggerCallback = false)
		{
			value = value.ToLower();

			foreach (UISettingDropdownItem item in this.items)
			{
				if (item.Key.ToLower().Contains(value))
				{
					SetValue(item.Key, triggerCallback);
					return;
				}
			}

			Debug.LogWarning("SetContainsValue(" + value + "): No matching value found.");
		}

		public void ShowAllOptions()
		{
			foreach (UISettingDropdownItem item in items)
			{
				item.State(true);
			}
		}

		/// <summary>
		/// Adds the lower-cased value only if some row's label matches it, ignoring case. The same
		/// value can be added more than once. Rows are not hidden until the next CheckKeepHidden.
		/// </summary>
		public void AddKeepHiddenValue(string value)
		{
			value = value.ToLower();

			foreach (UISettingDropdownItem item in items)
			{
				Debug.Log("item: " + item.Label.ToLower());
				if (item.Label.ToLower() == value)
				{
					Debug.Log("FOUND: " + item.Label.ToLower());
					this.keepHiddenKeys.Add(value);
					return;
				}
			}
		}

		public void ClearKeepHidden()
		{
			keepHiddenKeys.Clear();

			foreach (UISettingDropdownItem item in items)
			{
				if (keepHiddenKeys.Contains(item.Label.ToLower()))
				{
					item.State(true);
				}
			}
		}

		/// <summary>
		/// Runs after every visibility change, so forced-hidden rows override the filter. It
		/// matches on Label (Text), while FilterItems matches on Key.
		/// </summary>
		private void CheckKeepHidden()
		{
			foreach (UISettingDropdownItem item in items)
			{
				if (keepHiddenKeys.Contains(item.Label.ToLower()))
				{
					item.State(false);
				}
			}
		}

		/// <summary>
		/// Raw field text, which may be typed text that matches no key.
		/// </summary>
		public string GetValue()
		{
			return inputField.text;
		}

		public string[] GetValues()
		{
			return datas.Select(k => k.Text).ToArray();
		}

		public void ClearOptions()
		{
			ClearDropdownList();
			datas.Clear();
		}

		private void ClearDropdownList()
		{
			foreach (UISettingDropdownItem ddItem in items)
			{
				if (ddItem)
				{
					// The Unity null check skips rows whose objects are already destroyed.
					GameObject.Destroy(ddItem.gameObject);
				}
			}

			items.Clear();
		}

		/// <summary>
		/// The parameter shadows the field of the same name. BtnOpenDropdown passes that field.
		/// </summary>
		private void BuildDropDownMenu(List<UISettingDropdownItemData> datas)
		{
			ClearDropdownList();

			foreach (UISettingDropdownItemData data in datas)
			{
				UISettingDropdownItem item = AddItem(data);

				if (lastSelectedItem != null)
				{
					item.CheckmarkState(item.Key == lastSelectedItem.Key);

					// The old row is destroyed, so the selection moves to its new row.
					if (item.Key == lastSelectedItem.Key)
					{
						lastSelectedItem = item;
					}
				}
			}
		}

		private UISettingDropdownItem AddItem(UISettingDropdownItemData data)
		{
			if (!dropdownItemTemplate)
			{
				Debug.Log(gameObject.name + "AddItem(): dropdownItemTemplate no found. Did you Init()?");
				return null;
			}

			// Clones the template and parents the clone under the template's parent, so rows sit
			// beside it in the same layout. The clone is activated because the template stays
			// inactive.
			UISettingDropdownItem newItem = UnityEngine.GameObject.Instantiate(dropdownItemTemplate.gameObject).GetComponent<UISettingDropdownItem>();
			newItem.Init(data);
			newItem.OnSelected = DropdownSelected;
			newItem.gameObject.SetActive(true);
			newItem.gameObject.name = data.Text;
			RectTransform rectTransform = newItem.GetComponent<RectTransform>();
			rectTransform.SetParent(dropdownItemTemplate.transform.parent);
			rectTransform.Reset();
			items.Add(newItem);

			return newItem;
		}

		/// <summary>
		/// Case-insensitive substring test on each key: "ap" keeps "Apple" and "Grape". An empty
		/// filter keeps every row.
		/// </summary>
		private void FilterItems(string filter)
		{
			filter = filter.ToLower();

			foreach (UISettingDropdownItem item in items)
			{
				item.State(item.Key.ToLower().Contains(filter));
			}

			CheckKeepHidden();
		}

		private void ClearFilter()
		{
			Debug.Log("ClearFilter(): lastSelectedItem = " + lastSelectedItem + ";");
			// Restores the selected key, else the first row's key. Only when there are no rows
			// does clearOnWrongFilter choose between an empty field and the typed text in a red
			// rich-text tag.
			inputField.Set(lastSelectedItem != null ? lastSelectedItem.Key : items != null && items.Count > 0 ? items[0].Key : (clearOnWrongFilter ? "" : "<color=red>" + inputField.text + "</color>"));

			foreach (UISettingDropdownItem item in items)
			{
				item.State(true);
			}

			CheckKeepHidden();
		}

		private void DropdownMenuState(bool state)
		{
			goDropdownListRoot.SetActive(state);
			// When opened, the list root moves under the nearest parent Canvas with its world
			// position kept. When closed, it returns under this object.
			rectDropdownList.SetParent(state ? gameObject.GetComponentInParent<Canvas>().transform : transform, true);
		}

		public void BtnOpenDropdown()
		{
			BuildDropDownMenu(this.datas);
			CheckKeepHidden();
			DropdownMenuState(true);
		}

		public void DropdownSelected(UISettingDropdownItem item)
		{
			goBtnClearSearch.SetActive(false);
			goBtnOpenList.SetActive(true);
			this.lastSelectedItem = item;
			// The callback runs before the field is updated, so a handler that calls GetValue
			// still sees the old text.
			this.OnDropdownSelected?.Invoke(item.Key);
			DropdownMenuState(false);
			inputField.Set(item.Key);
		}

		public void BtnClearSearch()
		{
			ClearFilter();
			DropdownMenuState(false);
			goBtnClearSearch.SetActive(false);
			goBtnOpenList.SetActive(true);
		}

		public void BtnCloseDropDown()
		{
			BtnClearSearch();
		}

		/// <summary>
		/// Each edit reopens the list and swaps the open button for the clear-search button.
		/// </summary>
		public void TextInputEdited(string value)
		{
			DropdownMenuState(true);
			FilterItems(value);
			goBtnClearSearch.SetActive(true);
			goBtnOpenList.SetActive(false);
		}

		public void TextInputEditEnd(string value)
		{
		}
	}
}
