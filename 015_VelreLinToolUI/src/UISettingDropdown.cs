/*
 * Fills a TextMeshPro dropdown from an int array or from an integer or float min/max range, then
 * turns each selection back into a typed value. Each SetDataList first runs Init, which finds the
 * dropdown and input field, clears old options and listeners and records the type. It then adds
 * one option per value and one listener. The listener reads the chosen option's text and, by type,
 * passes it to the string, int or float action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Extension;

namespace VelreLin.Tool.UI
{
    public enum UISettingDropdownItemDataType
    {
        STRING,
        INT,
        FLOAT,
        LIST_STRING,
        LIST_INT,
        LIST_FLOAT,
        VECTOR2
    }

    public class UISettingDropdown : UISettingItem
    {
        /// <summary>
        /// A serializable data holder; UISettingDropdownItem.Init reads dataString, dataInt or
        /// dataFloat according to the type it is given.
        /// </summary>
        [Serializable]
        public class UISettingDropdownItemData
        {
            public List<string> dataString;
            public List<int> dataInt;
            public List<float> dataFloat;

            public RangeInt valueRangeInt;
            public RangeFloat valueRangeFloat;
        }

        /// <summary>
        /// Set by Init, while the listeners switch on their own captured type argument, which holds
        /// the same value.
        /// </summary>
        UISettingDropdownItemDataType type;

        /// <summary>
        /// These are serialized references, but Init replaces both with the first matching
        /// components found on this object or its children.
        /// </summary>
        [SerializeField] TMP_Dropdown dropdownComponent;

        [SerializeField] TMP_InputField inputFieldComponent;
        [SerializeField] RangeInt rangeInt;
        [SerializeField] RangeFloat rangeFloat;
        [SerializeField] UISettingDropdownItemDataType defaultInputType;

        public Action<string> OnDropdownSelectString;
        public Action<int> OnDropdownSelectInt;
        public Action<float> OnDropdownSelectFloat;

        public Action<string> OnDropdownInputString;
        public Action<int> OnDropdownInputInt;
        public Action<float> OnDropdownInputFloat;
        public Action<Vector2> OnDropdownInputVector2;

        /// <summary>
        /// Writes the label into the first TextMeshProUGUI found on this object or its children and
        /// stores the type as defaultInputType; it leaves the dropdown options untouched.
        /// </summary>
        public void PreSetInput(UISettingDropdownItemDataType type, string label)
        {
            gameObject.GetComponentInChildren<TextMeshProUGUI>().text = label;

            defaultInputType = type;
        }

        /// <summary>
        /// Each int becomes one option in array order, and an empty array leaves the dropdown with
        /// no options but still adds the listener.
        /// </summary>
        public void SetDataList(UISettingDropdownItemDataType type, int[] data)
        {
            // Init clears the options and earlier listeners, so calling SetDataList again
            // replaces them.
            Init(type);

            for (int i = 0; i < data.Length; i++)
            {
                this.dropdownComponent.options.Add(new TMP_Dropdown.OptionData(data[i].ToString()));
            }

            // The listener captures the type argument and invokes that type's action without a
            // null check, so the action must be set before the user picks an option; VECTOR2 falls
            // to default and raises nothing.
            this.dropdownComponent.onValueChanged.AddListener(delegate
            {
                switch (type)
                {
                    case UISettingDropdownItemDataType.STRING:
                    case UISettingDropdownItemDataType.LIST_STRING:
                        // STRING types pass the option text unchanged, so numeric options can
                        // still be delivered as strings.
                        OnDropdownSelectString(this.dropdownComponent.options[this.dropdownComponent.value].text);
                        break;
                    case UISettingDropdownItemDataType.INT:
                    case UISettingDropdownItemDataType.LIST_INT:
                        // Example: with options 5, 6, 7 and value 1 the text is "6", so
                        // OnDropdownSelectInt receives 6.
                        OnDropdownSelectInt(Convert.ToInt32(this.dropdownComponent.options[this.dropdownComponent.value].text));
                        break;
                    case UISettingDropdownItemDataType.FLOAT:
                    case UISettingDropdownItemDataType.LIST_FLOAT:
                        OnDropdownSelectFloat(float.Parse(this.dropdownComponent.options[this.dropdownComponent.value].text));
                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// The range is stored in rangeInt before the options are built from it; if max is below
        /// min, the loop never runs and no options are added.
        /// </summary>
        public void SetDataList(UISettingDropdownItemDataType type, RangeInt data)
        {
            Init(type);
            this.rangeInt = data;

            // The loop runs from min to max inclusive, so options are min, min+1, ... max;
            // min 5 with max 7 gives 5, 6, 7.
            for (int i = 0; i <= this.rangeInt.max - this.rangeInt.min; i++)
            {
                this.dropdownComponent.options.Add(new TMP_Dropdown.OptionData((this.rangeInt.min + i).ToString()));
            }

            // This is the same listener as in the array overload; with min 5, picking value 2
            // gives the text "7", and for INT that becomes 7.
            this.dropdownComponent.onValueChanged.AddListener(delegate
            {
                switch (type)
                {
                    case UISettingDropdownItemDataType.STRING:
                    case UISettingDropdownItemDataType.LIST_STRING:
                        OnDropdownSelectString(this.dropdownComponent.options[this.dropdownComponent.value].text);
                        break;
                    case UISettingDropdownItemDataType.INT:
                    case UISettingDropdownItemDataType.LIST_INT:
                        OnDropdownSelectInt(Convert.ToInt32(this.dropdownComponent.options[this.dropdownComponent.value].text));
                        break;
                    case UISettingDropdownItemDataType.FLOAT:
                    case UISettingDropdownItemDataType.LIST_FLOAT:
                        OnDropdownSelectFloat(float.Parse(this.dropdownComponent.options[this.dropdownComponent.value].text));
                        break;
                    default:
                        break;
                }
            });
        }


        /// <summary>
        /// The range is kept in rangeFloat, and a min above max adds no options.
        /// </summary>
        public void SetDataList(UISettingDropdownItemDataType type, RangeFloat data)
        {
            Init(type);
            this.rangeFloat = data;

            // Floats step by 1.0 the same way; min 0.5 with max 3 gives 0.5, 1.5, 2.5, and the
            // last option stays at or below max.
            for (int i = 0; this.rangeFloat.min + i <= this.rangeFloat.max; i++)
            {
                this.dropdownComponent.options.Add(new TMP_Dropdown.OptionData((this.rangeFloat.min + i).ToString()));
            }

            // This is the same listener; for FLOAT, picking value 1 from 0.5, 1.5, 2.5 parses the
            // text "1.5" back into a float.
            this.dropdownComponent.onValueChanged.AddListener(delegate
            {
                switch (type)
                {
                    case UISettingDropdownItemDataType.STRING:
                    case UISettingDropdownItemDataType.LIST_STRING:
                        OnDropdownSelectString(this.dropdownComponent.options[this.dropdownComponent.value].text);
                        break;
                    case UISettingDropdownItemDataType.INT:
                    case UISettingDropdownItemDataType.LIST_INT:
                        OnDropdownSelectInt(Convert.ToInt32(this.dropdownComponent.options[this.dropdownComponent.value].text));
                        break;
                    case UISettingDropdownItemDataType.FLOAT:
                    case UISettingDropdownItemDataType.LIST_FLOAT:
                        OnDropdownSelectFloat(float.Parse(this.dropdownComponent.options[this.dropdownComponent.value].text));
                        break;
                    default:
                        break;
                }
            });
        }


        void Init(UISettingDropdownItemDataType type)
        {
            dropdownComponent = gameObject.GetComponentInChildren<TMP_Dropdown>();
            inputFieldComponent = gameObject.GetComponentInChildren<TMP_InputField>();

            // Clearing options and listeners first keeps a repeat call from appending to the old ones.
            dropdownComponent.ClearOptions();
            dropdownComponent.onValueChanged.RemoveAllListeners();

            this.type = type;
        }
    }
}
