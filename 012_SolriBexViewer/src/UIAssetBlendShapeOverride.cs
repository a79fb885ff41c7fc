/*
 * Edits a list of blend-shape weight overrides. It has a dropdown of available shape names, rows
 * created from saved data or by the add button, and a save button that gathers every row into a
 * name-to-weight dictionary. Init must run first to wire the buttons and toggle and find the
 * hidden row template; Init itself raises OnRefreshUI, so that event has to be assigned before
 * Init. Rows send weight edits straight to OnValueEdit. SetDatas rebuilds all rows from a
 * dictionary, and InternalOnSave reads them back, hands the result to OnSave and then asks
 * OnCheckSettingFileExists whether to show the select-file button.
 */
using System.Collections.Generic;
using VelreLin.Tool;
using VelreLin.Tool.UI;
using Sirenix.Utilities;
using System.Linq;
using VelreLin.Extension;
using UnityEngine;
using System;

namespace SolriBex.Viewer
{
    public class UIAssetBlendShapeOverride : MonoBehaviour
    {
        #region EVENT
        public Action OnRefreshUI;
        public Action<string, float> OnValueEdit;
        public Action<Dictionary<string, float>> OnSave;
        /// <summary>
        /// Its result directly sets whether the select-setting-file button is active.
        /// </summary>
        public Func<bool> OnCheckSettingFileExists;
        public Action OnSelectSettingFile;
        #endregion
        #region editor
        [Header("=== UI Structure ===")]
        [SerializeField] 
        UISettingItemToggle uiEnable;
        [SerializeField] GameObject goRoot;
        [SerializeField] 
        UISettingDropdown uiBlendShapeSelect;
        [SerializeField] 
        UISettingButtonSub uiAddNew;
        [SerializeField] 
        UISettingButtonSub uiSave;
        [SerializeField]
        GameObject goBtnSelectSettingFile;

        [Header("=== DEBUG ONLY ===")]
        [SerializeField]
        List<UIAssetBlendShapeOverrideItem> items = new List<UIAssetBlendShapeOverrideItem>();
        UIAssetBlendShapeOverrideItem itemTemplate;
        #endregion
        #region private variable

        /// <summary>
        /// Holds the dictionary last passed to SetDatas, not a copy.
        /// </summary>
        Dictionary<string, float> blendShapeDatas;
        List<string> blendShapeValues;
        #endregion

        #region interface
        public void Init()
        {
            uiAddNew.OnPressed = InternalOnAddNewItem;
            uiEnable.OnEdit = InternalOnBlendShapeEnabled;
            uiSave.OnPressed = InternalOnSave;
            
            // Passing true also finds the template while it is inactive; it is then hidden so only
            // clones show.
            itemTemplate = gameObject.GetComponentInChildren<UIAssetBlendShapeOverrideItem>(true);
            itemTemplate.gameObject.SetActive(false);

            // The toggle starts usable here, but SetBlendShapeValues later sets it from whether
            // any shape names exist.
            uiEnable.Enabled(true);

            uiBlendShapeSelect.Init();
            uiBlendShapeSelect.Enabled(true);

            BlendShapeEnabled(false);
        }

        public void SetBlendShapeValues(List<string> blendShapeValues)
        {
            this.blendShapeValues = blendShapeValues;

            // Example: the names Smile and Blink make the toggle usable, show the root and fill
            // the dropdown as Blink, Smile; null or an empty list hides the root and leaves the
            // dropdown's old entries.
            bool enableSetting = blendShapeValues != null && blendShapeValues.Count > 0;

            uiEnable.Enabled(enableSetting);
            BlendShapeState(enableSetting);

            if (blendShapeValues == null || blendShapeValues.Count == 0)
                return;

            string[] blendShapes = blendShapeValues.ToArray();
            blendShapes.Sort();
            uiBlendShapeSelect.SetValues(blendShapes);
        }

        public void SetDatas(Dictionary<string, float> datas)
        {
            Debug.Log("UIAssetBlendShapeOverride.SetDatas(" + (datas?.Count.ToString() ?? "null") + ")");
            blendShapeDatas = datas;

            // Old rows are destroyed before the rebuild, so calling this twice with the same data
            // does not duplicate rows; a null dictionary leaves the list empty and returns without
            // a final refresh.
            Clear();

            if (datas == null || datas.Keys == null)
                return;

            // Each AddItem already raises OnRefreshUI, so the call after the loop is one more
            // refresh on top of those.
            foreach (string key in datas.Keys)
            {
                AddItem(key, datas[key]);
            }

            OnRefreshUI();
        }

        public void Clear()
        {
            // Destroy only takes effect at the end of the frame and does not change items, so the
            // loop runs over the whole list; it is emptied afterwards.
            foreach (UIAssetBlendShapeOverrideItem entry in items)
            {
                Destroy(entry.gameObject);
            }
            items.Clear();
        }
        #endregion
        #region event handler

        void InternalOnAddNewItem()
        {
            // A new row uses the dropdown's current name with a weight of 100.
            AddItem(uiBlendShapeSelect.GetValue(), 100f);
        }

        void InternalOnBlendShapeEnabled(bool state)
        {
            BlendShapeState(state);
        }

        #endregion
        #region private variable

        /// <summary>
        /// Unlike BlendShapeState, this also sets the toggle's value so it matches the root's
        /// visibility.
        /// </summary>
        void BlendShapeEnabled(bool state)
        {
            uiEnable.SetValue(state);
            BlendShapeState(state);
        }

        void BlendShapeState(bool state)
        {
            goRoot.SetActive(state);
            OnRefreshUI();
        }
        public void AddItem(string blendShape, float  value)
        {
            UIAssetBlendShapeOverrideItem item =
                Instantiate(itemTemplate)
                .GetComponent<UIAssetBlendShapeOverrideItem>();

            RectTransform item_rect =
                item.GetComponent<RectTransform>();
            item_rect.SetParent(itemTemplate.transform.parent);
            item_rect.Reset();

            item.gameObject.SetActive(true);

            // Reset
            item.Init();
            item.SetData(blendShape, value);

            item.OnRemove = InternalOnRemoveItem;

            // The row keeps whatever OnValueEdit holds at this moment; reassigning the event later
            // does not reach existing rows.
            item.OnValueEdit = OnValueEdit;
            items.Add(item);
            OnRefreshUI();
        }

        void InternalOnSave()
        {
            Debug.Log("InternalOnSave() x" + items.Count);
            // Example: rows Blink 40 and Smile 100 give {Blink: 40, Smile: 100}; with no rows an
            // empty dictionary is still passed to OnSave.
            Dictionary<string, float> datas = new Dictionary<string, float>();
            foreach (UIAssetBlendShapeOverrideItem item in items)
            {
                // For a duplicate shape name, the later row's value is kept.
                datas[item.GetName()] = item.GetValue();
            }

            OnSave(datas);
            // Runs after OnSave returns, so the button reflects the file check made after saving.
            CheckSettingFileExists();
        }

        void InternalOnRemoveItem(UIAssetBlendShapeOverrideItem item)
        {
            Destroy(item.gameObject);
            items.Remove(item);
            OnRefreshUI();
        }
        #endregion

        public void CheckSettingFileExists()
        {
            goBtnSelectSettingFile.SetActive(
                OnCheckSettingFileExists());
        }

        #region events
        /// <summary>
        /// Forwards the select-file button press to OnSelectSettingFile.
        /// </summary>
        public void BtnSelectSettingFile()
        {
            OnSelectSettingFile();
        }
        #endregion
    }
}
