/*
 * Fills a dropdown from the list in UISettingDropdownItemData that matches a STRING, INT or FLOAT
 * type, and adds a listener that sends the chosen option back as that type; any other type leaves
 * the dropdown empty with no listener.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace VelreLin.Tool.UI
{
    public class UISettingDropdownItem : UISettingItem
    {
        public Action<string> OnDropdownSelectString;
        public Action<int> OnDropdownSelectInt;
        public Action<float> OnDropdownSelectFloat;

        public void Init(UISettingDropdownItemDataType type, UISettingDropdown.UISettingDropdownItemData data)
        {
            // Uses the first TMP_Dropdown on this object or its children, and the listeners below
            // capture it.
            TMP_Dropdown dropdown = gameObject.GetComponentInChildren<TMP_Dropdown>();
            dropdown.ClearOptions();

            switch (type)
            {
                case UISettingDropdownItemDataType.STRING:
                    // Only the list for the given type is read, so that list must be non-null, and
                    // the other lists are ignored.
                    for (int i = 0; i < data.dataString.Count; i++)
                    {
                        dropdown.options.Add(new TMP_Dropdown.OptionData(data.dataString[i]));
                    }

                    dropdown.onValueChanged.AddListener(delegate
                    {
                        OnDropdownSelectString(dropdown.options[dropdown.value].text);
                    });
                    break;

                case UISettingDropdownItemDataType.INT:
                    for (int i = 0; i < data.dataInt.Count; i++)
                    {
                        dropdown.options.Add(new TMP_Dropdown.OptionData(data.dataInt[i].ToString()));
                    }

                    dropdown.onValueChanged.AddListener(delegate
                    {
                        // Example: dataInt 10, 20 gives the options "10" and "20", and choosing
                        // value 1 passes 20 to OnDropdownSelectInt.
                        OnDropdownSelectInt(Convert.ToInt32(dropdown.options[dropdown.value].text));
                    });
                    break;

                case UISettingDropdownItemDataType.FLOAT:
                    for (int i = 0; i < data.dataFloat.Count; i++)
                    {
                        dropdown.options.Add(new TMP_Dropdown.OptionData(data.dataFloat[i].ToString()));
                    }

                    dropdown.onValueChanged.AddListener(delegate
                    {
                        // The matching action is invoked without a null check, so it must be
                        // assigned before the first selection.
                        OnDropdownSelectFloat(float.Parse(dropdown.options[dropdown.value].text));
                    });
                    break;

                default:
                    break;
            }
        }
    }
}
