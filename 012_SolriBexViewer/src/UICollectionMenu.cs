/*
 * Edits a collection's camera defaults and shader settings through five numeric inputs and a
 * shader submenu, and writes them back into the held CollectionData. Init wires every input to one
 * change handler and passes the color picker and shader callbacks to the shader menu, so
 * OnColorPicker and OnEditShaderData must be assigned before Init. SetData loads values into the
 * inputs. Any edit, and any GetData call, copies all inputs back into that same object before it
 * is passed on.
 */
using System;
using SolriBex.DataManagement.Data;
using VelreLin.Tool.UI;
using UnityEngine;

namespace SolriBex.Viewer
{
    public class UICollectionMenu : MonoBehaviour
    {
        [Header("=== Camera ===")]
        [SerializeField] private UISettingItemValueInput uiCameraFOV;
        [SerializeField] private UISettingItemValueInput uiCameraBodyZoomDefault;
        [SerializeField] private UISettingItemValueInput uiCameraBodyPosYDefault;
        [SerializeField] private UISettingItemValueInput uiCameraHeadZoomDefault;
        [SerializeField] private UISettingItemValueInput uiCameraHeadPosYDefault;

        [Header("==== DEBUG ONLY ====")]
        [SerializeField] private CollectionData data;
        
        [SerializeField] UIShaderSettingMenu uiShader;

        public Action<Color, Action<Color>> OnColorPicker;
        public Action<CollectionData> OnEditPreset;
        public Action<CollectionData> OnSavePreset;
        public Action OnSelectPreset;
        public Action<SolriBexShaderData> OnEditShaderData;
        public void Init()
        {
            // Every input reports through the float overload of InternalOnEditPreset, so one
            // handler serves all five inputs.
            uiCameraFOV.Init(15, 0.1f, 50, InternalOnEditPreset);
            uiCameraFOV.Enabled(true);

            uiCameraBodyZoomDefault.Init(15, 3, 150, InternalOnEditPreset);
            uiCameraBodyZoomDefault.Enabled(true);
            
            uiCameraBodyPosYDefault.Init(1, 0, 3, InternalOnEditPreset);
            uiCameraBodyPosYDefault.Enabled(true);
            
            uiCameraHeadZoomDefault.Init(15, 1, 30, InternalOnEditPreset);
            uiCameraHeadZoomDefault.Enabled(true);
            
            uiCameraHeadPosYDefault.Init(1, 0, 3, InternalOnEditPreset);
            uiCameraHeadPosYDefault.Enabled(true);

            uiShader.OnColorPicker = OnColorPicker;
            uiShader.OnEditPreset = OnEditShaderData;
            uiShader.Init();
        }

        public void SetData(CollectionData data)
        {
            if (data == null)
            {
                Debug.LogError("UICollectionMenu.SetData(): CollectionData is null.");
                return;
            }
            this.data = data;
            
            uiCameraFOV.SetValue(data.CameraFOV);
            uiCameraBodyZoomDefault.SetValue(data.CameraBody.ZoomDefault);
            uiCameraBodyPosYDefault.SetValue(data.CameraBody.PosYDefault);
            uiCameraHeadZoomDefault.SetValue(data.CameraHead.ZoomDefault);
            uiCameraHeadPosYDefault.SetValue(data.CameraHead.PosYDefault);

            uiShader.SetData(data.ShaderSetting);
        }

        public CollectionData GetData()
        {
            UpdateDataFromUI();
            return data;
        }

        /// <summary>
        /// The value is ignored because UpdateDataFromUI rereads every input, not only the one that
        /// changed.
        /// </summary>
        private void InternalOnEditPreset(float value)
        {
            InternalOnEditPreset();
        }

        /// <summary>
        /// OnEditPreset is invoked directly, so it must be set before any input can change.
        /// </summary>
        private void InternalOnEditPreset()
        {
            UpdateDataFromUI();
            OnEditPreset.Invoke(data);
        }

        /// <summary>
        /// Copies each input into the held data and replaces ShaderSetting with the shader menu's
        /// current result. It relies on SetData having stored an object first, because a null
        /// argument to SetData returns early and keeps the previous data.
        /// </summary>
        private void UpdateDataFromUI()
        {
            data.CameraFOV = uiCameraFOV.GetValue();
            data.CameraBody.PosYDefault = uiCameraBodyPosYDefault.GetValue();
            data.CameraBody.ZoomDefault = uiCameraBodyZoomDefault.GetValue();

            data.CameraHead.PosYDefault = uiCameraHeadPosYDefault.GetValue();
            data.CameraHead.ZoomDefault = uiCameraHeadZoomDefault.GetValue();
            
            data.ShaderSetting = uiShader.GetData();
        }

        /// <summary>
        /// Saving goes through GetData, so the preset passed on matches the latest input values
        /// rather than the last edit event.
        /// </summary>
        public void BtnSavePreset()
        {
            OnSavePreset(GetData());
        }

        public void BtnSelectPreset()
        {
            OnSelectPreset();
        }
    }
}
