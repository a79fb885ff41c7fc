/*
 * Lists one shader-override row per material of the current asset, each row a clone of a hidden
 * UIShaderOverrideItem template placed next to it. Init must run before SetData: it finds and
 * hides the template and disables the material-count field. Each SetData call destroys the
 * previous rows and builds new ones. Every row receives this panel's callbacks at creation, so the
 * delegate fields must be set before SetData.
 */
using System;
using System.Collections.Generic;
using SolriBex.DataManagement.Data;
using HSVPicker;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VelreLin.Extension;
using VelreLin.Tool.UI;

namespace SolriBex.Viewer
{
    public class UIAssetShaderOverride : MonoBehaviour
    {
        /// <summary>
        /// Handed to each row when the row is created; rows built earlier keep the delegate they
        /// were given.
        /// </summary>
        public Action<Color, Action<Color>> OnColorPicker;
        public Action OnRefreshUI;
        public Action<Material, SolriBexShaderData> OnSetShaderToMaterial;
        public Action<Material, SolriBexShaderData> OnApplyShaderDataToMaterialInProject;
        public Action<Material> OnSelectMaterialInProject;

        [SerializeField]
        private UISettingItemValueString uiMaterialCount;

        /// <summary>
        /// Hidden template found in Init; clones are parented to the template's own parent.
        /// </summary>
        private UIShaderOverrideItem uiShaderSettingTemplate;
        /// <summary>
        /// Maps each material to its row so Reset can destroy every row.
        /// </summary>
        private Dictionary<Material, UIShaderOverrideItem> uiShaderSettings = new();

        private SolriBexShaderData collectionShaderData;
        private Dictionary<Material, SolriBexShaderData> assetShaderData;

        public void Init()
        {
            uiMaterialCount.Enabled(false);
            uiShaderSettingTemplate = gameObject.GetComponentInChildren<UIShaderOverrideItem>(true);
            uiShaderSettingTemplate.gameObject.SetActive(false);
        }

        /// <summary>
        /// assetShaderData must not be null, since its Count is read at once. With three materials
        /// the count field shows "x3" and three rows are built. Keys come from a dictionary, so Add
        /// cannot meet a duplicate.
        /// </summary>
        public void SetData(SolriBexShaderData collectionShaderData, Dictionary<Material, SolriBexShaderData> assetShaderData)
        {
            Debug.Log(gameObject.name + ".UIAssetShaderOverride.SetData(x" + assetShaderData.Count + ")");
            this.collectionShaderData = collectionShaderData;
            this.assetShaderData = assetShaderData;

            uiMaterialCount.SetValue("x" + assetShaderData.Count);
            Reset();

            //Fill ScrollView

            foreach (var shader in assetShaderData)
            {
                uiShaderSettings.Add(shader.Key, NewSetting(shader.Key, shader.Value));
            }
        }

        /// <summary>
        /// Clones the template, shows it, names it after the template plus the material name and
        /// parents it beside the template before wiring it.
        /// </summary>
        private UIShaderOverrideItem NewSetting(Material material, SolriBexShaderData data)
        {

            UIShaderOverrideItem settingItem = GameObject.Instantiate(uiShaderSettingTemplate.gameObject).GetComponent<UIShaderOverrideItem>();
            settingItem.gameObject.SetActive(true);
            settingItem.name = uiShaderSettingTemplate.name + "-" + material.name;
            RectTransform r = settingItem.GetComponent<RectTransform>();
            r.SetParent(uiShaderSettingTemplate.transform.parent);
            r.Reset();

            // This covers every UISettingItem anywhere under the panel, inactive ones included,
            // not only those of the new row, and it runs once per material.
            foreach (var childItem in gameObject.GetComponentsInChildren<UISettingItem>(true))
            {
                childItem.EnableWithOverride(true);
            }

            settingItem.OnColorPicker = OnColorPicker;
            settingItem.OnEditPreset = OnSetShaderToMaterial;
            settingItem.OnApplyShaderDataToMaterialInProject = OnApplyShaderDataToMaterialInProject;
            settingItem.OnRefreshUI = OnRefreshUI;
            settingItem.OnSelectMaterialInProject = OnSelectMaterialInProject;

            // Init runs after the callbacks are assigned and before SetData, so the row already
            // has its delegates when it fills itself.
            settingItem.Init();
            settingItem.SetData(material, data);

            return settingItem;
        }


        /// <summary>
        /// Destroy removes the objects later, but the map is emptied at once, so SetData can add
        /// the same materials again right away.
        /// </summary>
        private void Reset()
        {
            foreach (var settingItem in uiShaderSettings.Values)
            {
                GameObject.Destroy(settingItem.gameObject);
            }

            uiShaderSettings.Clear();
        }
    }
}
