/*
 * Shows an expandable row of shader settings for one material and passes user actions out through
 * public callbacks. Init finds the child settings menu, wires it up and starts the row collapsed.
 * SetData then gives the menu the material and its shader data. Opening the row re-runs the layout
 * fitters at the end of the frame and, after a short delay, calls OnRefreshUI. Reset loads the
 * stored data back into the menu, while Save passes the menu's current data to the apply callback.
 */
using System;
using System.Linq;
using SolriBex.DataManagement.Data;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Viewer
{
    public class UIShaderOverrideItem : MonoBehaviour
    {
        public Action<Color, Action<Color>> OnColorPicker;
        public Action OnRefreshUI;
        public Action<Material, SolriBexShaderData> OnEditPreset;
        public Action<Material> OnSelectMaterialInProject;
        public Action<Material, SolriBexShaderData> OnApplyShaderDataToMaterialInProject;

        [Header("=== UI ===")]
        [SerializeField] GameObject goBtnOpened;
        [SerializeField] GameObject goBtnClosed;


        UIShaderSettingMenu uiSetting;
        Material material;
        SolriBexShaderData shaderData;
        
        
        public void Init()
        {
            uiSetting = gameObject.GetComponentInChildren<UIShaderSettingMenu>(true); 
            uiSetting.Init();
            uiSetting.FakeLightSettingsEnabled(false);
            // OnColorPicker is copied into the menu here, so it must be assigned before Init; a
            // later assignment does not reach the menu.
            uiSetting.OnColorPicker = OnColorPicker;
            
            // Wraps the menu's one-argument edit event so the owner also receives this row's
            // material.
            uiSetting.OnEditPreset = InternalOnEditPreset;
            VisibilityState(false);
        }

        public void SetData(Material material, SolriBexShaderData shaderData)
        {
            this.material = material;
            this.shaderData = shaderData;
            uiSetting.SetData(material, shaderData);
        }

        void VisibilityState(bool state)
        {
            uiSetting.SettingVisibility(state);
            goBtnClosed.SetActive(!state);
            goBtnOpened.SetActive(state);                        
            
            // Closing stops here; only opening starts the relayout coroutines and the later
            // OnRefreshUI call.
            if (!state) return;
            
            Canvas.ForceUpdateCanvases();

            var layout = gameObject.GetComponentsInChildren<ContentSizeFitter>();
            layout.Reverse();

            foreach (var contentSizeFitter in layout)
            {
                StartCoroutine(UpdateLayoutGroupEndOfFrame(contentSizeFitter));
            }
            
            StartCoroutine(WaitEndOfFrameToRefreshUI());

        }
        
        System.Collections.IEnumerator UpdateLayoutGroupEndOfFrame(ContentSizeFitter layout)
        {
            // Turning the fitter off now and back on after the frame ends makes it recompute its
            // size once the opened content is active.
            layout.enabled = false;
		    
            yield return new WaitForEndOfFrame();

            layout.enabled = true;
            Canvas.ForceUpdateCanvases();
        }
        
        System.Collections.IEnumerator WaitEndOfFrameToRefreshUI()
        {
            Canvas.ForceUpdateCanvases();
            
            // Waits 0.05 seconds before the final canvas update and the owner's refresh.
            yield return new WaitForSeconds(0.05f);
            
            Canvas.ForceUpdateCanvases();
            OnRefreshUI();
        }

        void InternalOnEditPreset(SolriBexShaderData data)
        {
            OnEditPreset(material, data);
        }
        
        

        #region BUTTON

        public void BtnOpen()
        {
            VisibilityState(true);
        }

        public void BtnClose()
        {
            VisibilityState(false);
        }

        public void BtnSelectMaterialInProject()
        {
            OnSelectMaterialInProject(material);
        }

        public void BtnReset()
        {
            // Restores the menu from the data given in SetData and reports it as the edited
            // preset, dropping unsaved changes in the menu.
            uiSetting.SetData(material, shaderData);
            OnEditPreset(material, shaderData);
        }

        public void BtnSave()
        {
            // Sends the menu's current values, not the shaderData stored by SetData.
            OnApplyShaderDataToMaterialInProject(material, uiSetting.GetData());
        }
        #endregion
    }
}
