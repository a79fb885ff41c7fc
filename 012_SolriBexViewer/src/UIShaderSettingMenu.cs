/*
 * Edits one shader preset through dropdowns, toggles, color fields and number fields, and keeps
 * the loaded preset apart from a working copy. Init binds every control to a shared edit handler
 * and sets defaults and ranges. SetData then stores the preset, copies it into runtimeData and
 * pushes its values and override flags into the controls. Each edit reads all controls back into
 * runtimeData and sends it to OnEditPreset, and GetData returns a copy of that refreshed state.
 * BtnReset reloads the stored preset and reports it through OnGetData.
 */
using System;
using SolriBex.DataManagement.Data;
using VelreLin.Tool.UI;
using TMPro;
using UnityEngine;

namespace SolriBex.Viewer
{
    public class UIShaderSettingMenu : MonoBehaviour
    {
        /// <summary>
        /// Receives the field's current working color and the field's SetValueAndCallback, which
        /// applies whichever color is chosen.
        /// </summary>
        public Action<Color, Action<Color>> OnColorPicker;

        /// <summary>
        /// Invoked by BtnReset with the stored preset, not with the working copy.
        /// </summary>
        public Action<SolriBexShaderData> OnGetData;
        /// <summary>
        /// Receives the live runtimeData after each control edit; it is invoked without a null
        /// check, so it must be assigned before the first edit.
        /// </summary>
        public Action<SolriBexShaderData> OnEditPreset;
        /// <summary>
        /// Root of the settings panel that SettingVisibility shows or hides; it is separate from
        /// this component's own game object.
        /// </summary>
        [SerializeField] private GameObject goSettingRoot;

        [Header("=== Header ===")] [SerializeField]
        private TextMeshProUGUI txtTitle;

        
        [Header("=== Debug ===")] [SerializeField]
        private UISettingDropdown uiDebugMode;

        [Header("=== Global Setting ===")]
        [SerializeField] private UISettingItemValueInput uiRenderQueue;
        [SerializeField] private UISettingDropdown uiZTest;
        [SerializeField] private UISettingDropdown uiCullMode;
        
        
        [Header("=== Base Texture ===")] 
        [SerializeField] private UISettingItemColor uiBaseTextureColor;

        [Header("=== Fake Light ===")] 
        [SerializeField] private UISettingItemToggle uiUseCastedShadow;
        [SerializeField] private UISettingItemColor uiCastedShadowColor;
        [SerializeField] private UISettingItemColor uiFakeLightAmbientColor;
        [SerializeField] private UISettingItemValueInput uiFakeLightIntensity;
        [SerializeField] private UISettingItemValueInput uiFakeLightDirectionX;
        [SerializeField] private UISettingItemValueInput uiFakeLightDirectionY;
        [SerializeField] private UISettingItemValueInput uiFakeLightDirectionZ;

        [Header("=== Rim ===")] 
        [SerializeField] private UISettingItemToggle uiUseTexturedRim;
        [SerializeField] private UISettingItemColor uiRimColor;
        [SerializeField] private UISettingItemValueInput uiRimIntensity;
        [SerializeField] private UISettingItemValueInput uiRimPower;
        [SerializeField] private UISettingItemValueInput uiRimSoftness;
        [SerializeField] private UISettingItemValueInput uiRimShadow;
        [SerializeField] private UISettingItemValueInput uiRimOffsetX;
        [SerializeField] private UISettingItemValueInput uiRimOffsetY;

        [Header("=== Specular ===")] 
        [SerializeField] private UISettingItemToggle uiUseTexturedSpecular;
        [SerializeField] private UISettingItemColor uiSpecularColor;
        [SerializeField] private UISettingItemValueInput uiSpecularIntensity;
        [SerializeField] private UISettingItemValueInput uiSpecularPow;
        [SerializeField] private UISettingItemValueInput uiSpecularSoftness;

        [Header("=== Shadow ===")] 
        [SerializeField] private UISettingItemToggle uiUseTexturedShadow;
        [SerializeField] private UISettingItemColor uiShadowColor;
        [SerializeField] private UISettingItemValueInput uiShadowIntensity;
        [SerializeField] private UISettingItemValueInput uiShadowPow;
        [SerializeField] private UISettingItemValueInput uiShadowSoftness;
        
        [Header("=== Outline ===")]
        [SerializeField] private UISettingDropdown uiOutlineCullMode;
        [SerializeField] private UISettingItemColor uiOutlineColor;
        [SerializeField] private UISettingItemValueInput uiOutlineThickness;
        [SerializeField] private UISettingItemValueInput uiOutlineZOffset;
        
        [SerializeField] private UISettingItemToggle uiZWrite;
        [SerializeField] private UISettingItemValueInput uiMaterialIndex;
        [SerializeField] private UISettingItemToggle uiOutlineStrictlyOutside;
        

        /// <summary>
        /// Preset given to the last SetData call; edits leave it as it is, and BtnReset uses it to
        /// restore the panel.
        /// </summary>
        [SerializeField] private SolriBexShaderData data;
        /// <summary>
        /// Working copy made from data in SetData and overwritten from the controls by
        /// RefreshRuntimeDataFromUI; color pickers read their starting color from it.
        /// </summary>
        [SerializeField] private SolriBexShaderData runtimeData;

        /// <summary>
        /// Must run once, before SetData. Toggles subscribe with +=, so each further call adds
        /// another handler, and one edit then fires OnEditPreset several times. Default dropdown
        /// entries are picked by fixed index, so CUL_MODE needs at least 3 entries, Z_TEST at least
        /// 5 and OUTLINE_CUL_MODE at least 2.
        /// </summary>
        public void Init()
        {
            uiDebugMode.Init();
            uiDebugMode.Enabled(true);
            uiDebugMode.SetValues(SolriBexShaderData.DEBUG_MODE);
            uiDebugMode.SetValue(SolriBexShaderData.DEBUG_MODE[0], false);
            // Dropdowns and color fields hook their handlers by plain assignment, which replaces
            // any earlier handler, unlike the += used for toggles.
            uiDebugMode.OnDropdownSelected = InternalOnEditPreset;
            
            // Numeric fields get three numbers followed by the handler. In every call here the
            // first number lies between the other two, e.g. -1 within -1 to 5000 for the render
            // queue.
            uiRenderQueue.Init(-1, -1, 5000f, InternalOnEditPreset);
            uiRenderQueue.Enabled(true);
            uiCullMode.Init();
            uiCullMode.Enabled(true);
            uiCullMode.SetValues(SolriBexShaderData.CUL_MODE);
            uiCullMode.SetValue(SolriBexShaderData.CUL_MODE[2], false);
            uiCullMode.OnDropdownSelected = InternalOnEditPreset;

            // ZWrite gets no Init call here; it is only enabled and hooked to the edit handler,
            // and SetData gives it its value.
            uiZWrite.Enabled(true);
            uiZWrite.OnEdit += InternalOnEditPreset;
            uiZTest.Init();
            uiZTest.Enabled(true);
            uiZTest.SetValues(SolriBexShaderData.Z_TEST);
            uiZTest.SetValue(SolriBexShaderData.Z_TEST[4], false);
            uiZTest.OnDropdownSelected = InternalOnEditPreset;
            
            // base

            uiBaseTextureColor.Enabled(true);
            // The lambda reads runtimeData when the picker opens, not when Init runs, so the
            // picker starts from the color of the last refresh or SetData.
            uiBaseTextureColor.OnColorPicker = () => OnColorPicker.Invoke(runtimeData.BaseTextureColor, uiBaseTextureColor.SetValueAndCallback);
            uiBaseTextureColor.OnEdit = InternalOnEditPreset;

            // fake light
            uiUseCastedShadow.Enabled(true);
            uiUseCastedShadow.OnEdit += InternalOnEditPreset;
            uiCastedShadowColor.Enabled(true);
            uiCastedShadowColor.OnColorPicker = () => OnColorPicker.Invoke(runtimeData.CastedShadowColor, uiCastedShadowColor.SetValueAndCallback);
            uiCastedShadowColor.OnEdit = InternalOnEditPreset;
            uiFakeLightAmbientColor.Enabled(true);
            uiFakeLightAmbientColor.OnColorPicker = () => OnColorPicker.Invoke(runtimeData.FakeLightAmbientColor, uiFakeLightAmbientColor.SetValueAndCallback);
            uiFakeLightAmbientColor.OnEdit = InternalOnEditPreset;
            uiFakeLightIntensity.Init(1f, 0.1f, 2f, InternalOnEditPreset);
            uiFakeLightIntensity.Enabled(true);
            uiFakeLightDirectionX.Init(-0.5f, -3f, 3f, InternalOnEditPreset);
            uiFakeLightDirectionX.Enabled(true);
            uiFakeLightDirectionY.Init(-0.5f, -3f, 3f, InternalOnEditPreset);
            uiFakeLightDirectionY.Enabled(true);
            uiFakeLightDirectionZ.Init(0.6f, -3f, 3f, InternalOnEditPreset);
            uiFakeLightDirectionZ.Enabled(true);

            //rim
            uiUseTexturedRim.Enabled(true);
            uiUseTexturedRim.OnEdit += InternalOnEditPreset;
            uiRimColor.Enabled(true);
            uiRimColor.OnColorPicker = () => OnColorPicker.Invoke(runtimeData.RimColor, uiRimColor.SetValueAndCallback);
            uiRimColor.OnEdit = InternalOnEditPreset;
            uiRimIntensity.Init(0.1f, 0f, 1f, InternalOnEditPreset);
            uiRimIntensity.Enabled(true);
            uiRimPower.Init(1f, 0, 1f, InternalOnEditPreset);
            uiRimPower.Enabled(true);
            uiRimSoftness.Init(0f, 0f, 1f, InternalOnEditPreset);
            uiRimSoftness.Enabled(true);
            uiRimShadow.Init(0f, 0f, 1f, InternalOnEditPreset);
            uiRimShadow.Enabled(true);
            uiRimOffsetX.Init(0f, -1f, 1f, InternalOnEditPreset);
            uiRimOffsetX.Enabled(true);
            uiRimOffsetY.Init(0f, -1f, 1f, InternalOnEditPreset);
            uiRimOffsetY.Enabled(true);

            //specular
            uiUseTexturedSpecular.Enabled(true);
            uiUseTexturedSpecular.OnEdit += InternalOnEditPreset;
            uiSpecularColor.Enabled(true);
            uiSpecularColor.OnColorPicker =() => OnColorPicker.Invoke(runtimeData.SpecularColor, uiSpecularColor.SetValueAndCallback);
            uiSpecularColor.OnEdit = InternalOnEditPreset;
            uiSpecularIntensity.Init(0.1f, 0, 1f, InternalOnEditPreset);
            uiSpecularIntensity.Enabled(true);
            uiSpecularPow.Init(0.98f, 0, 1f, InternalOnEditPreset);
            uiSpecularPow.Enabled(true);
            uiSpecularSoftness.Init(0f, 0f, 1f, InternalOnEditPreset);
            uiSpecularSoftness.Enabled(true);
            
            //shadow
            uiUseTexturedShadow.Enabled(true);
            uiUseTexturedShadow.OnEdit += InternalOnEditPreset;
            uiShadowColor.Enabled(true);
            uiShadowColor.OnColorPicker = () => OnColorPicker.Invoke(runtimeData.ShadowColor, uiShadowColor.SetValueAndCallback);
            uiShadowColor.OnEdit = InternalOnEditPreset;
            uiShadowIntensity.Init(1f, 0f, 1f, InternalOnEditPreset);
            uiShadowIntensity.Enabled(true);
            uiShadowPow.Init(0f, 0, 1f, InternalOnEditPreset);
            uiShadowPow.Enabled(true);
            uiShadowSoftness.Init(0f, 0f, 1f, InternalOnEditPreset);
            uiShadowSoftness.Enabled(true);
            
            //outline
            uiOutlineColor.Enabled(true);
            uiOutlineColor.OnColorPicker = () => OnColorPicker.Invoke(runtimeData.OutlineColor, uiOutlineColor.SetValueAndCallback);
            uiOutlineColor.OnEdit = InternalOnEditPreset;
            uiOutlineCullMode.Init();
            uiOutlineCullMode.Enabled(true);
            uiOutlineCullMode.SetValues(SolriBexShaderData.OUTLINE_CUL_MODE);
            uiOutlineCullMode.SetValue(SolriBexShaderData.OUTLINE_CUL_MODE[1], false);
            uiOutlineCullMode.OnDropdownSelected = InternalOnEditPreset;
            uiOutlineThickness.Init(2.5f, 0f, 30f, InternalOnEditPreset);
            uiOutlineThickness.Enabled(true);
            uiOutlineZOffset.Init(0.1f, -15f, 15f, InternalOnEditPreset);
            uiOutlineZOffset.Enabled(true);
            // Starts checked; SetData later works out the checked state from the preset's indices.
            uiOutlineStrictlyOutside.Init(true, InternalOnEditPreset);
            uiOutlineStrictlyOutside.Enabled(true);
            // This single index field feeds both OutlineIndex and BodyIndex when the controls are
            // read back.
            uiMaterialIndex.Init(1f, 0f, 16f, InternalOnEditPreset);
            uiMaterialIndex.Enabled(true);
        }

        /// <summary>
        /// Shows the material's name as the title, then loads the preset exactly like the overload
        /// below.
        /// </summary>
        public void SetData(Material mat, SolriBexShaderData data)
        {
            txtTitle.text = mat.name;
            SetData(data);
        }

        public void SetData(SolriBexShaderData data)
        {
            // The log runs before the null check, which is why the color is read through ?.
            Debug.Log($"UIShaderSettingMenu.SetData({data}): {data?.BaseTextureColor.ToString()}");
            
            // A null preset is replaced by a newly constructed one, which then also becomes what
            // BtnReset restores.
            if(data == null)
            {
                Debug.LogWarning($"UIShaderSettingMenu.SetData(): CollectionShaderData is null will assign new one.");
                data = new SolriBexShaderData();
            }
            // data keeps the preset object as given, while runtimeData gets the result of Copy, so
            // edits are written to that object rather than to data.
            this.data = data;
            runtimeData = data.Copy();


            //debug
            uiDebugMode.SetValue(data.DebugMode, false);
            
            // global setting

            uiRenderQueue.SetValue(data.RenderQueue);
            // Each of these settings gets both a value and an override flag from the preset. The
            // flags are only pushed into the controls here; RefreshRuntimeDataFromUI never reads
            // them back, so runtimeData keeps the flags it copied.
            uiRenderQueue.SetOverride(data.RenderQueueOverride);
            
            uiCullMode.SetOverride(data.CullModeOverride);
            uiCullMode.SetValue(data.CullMode, false);
            
            uiZWrite.SetOverride(data.ZWriteOverride);
            uiZWrite.SetValue(data.ZWrite);
            
            uiZTest.SetOverride(data.ZTestOverride);
            uiZTest.SetValue(data.ZTest, false);

            // base
            uiBaseTextureColor.SetValue(data.BaseTextureColor);
            uiBaseTextureColor.SetOverride(data.BaseTextureColorOverride);

            // fake light
            uiUseCastedShadow.SetValue(data.UseCastedShadow);
            // Fake light controls and UseCastedShadow receive values only; no override flag is
            // applied to them.
            uiCastedShadowColor.SetValue(data.CastedShadowColor);
            uiFakeLightAmbientColor.SetValue(data.FakeLightAmbientColor);
            uiFakeLightIntensity.SetValue(data.FakeLightIntensity);
            // The direction vector is split across three fields and rebuilt as a new Vector3 when
            // the controls are read back.
            uiFakeLightDirectionX.SetValue(data.FakeLightDirection.x);
            uiFakeLightDirectionY.SetValue(data.FakeLightDirection.y);
            uiFakeLightDirectionZ.SetValue(data.FakeLightDirection.z);
            
            // rim
            uiUseTexturedRim.SetValue(data.UseTexturedRim);
            uiUseTexturedRim.SetOverride(data.UseTexturedRimOverride);
            uiRimColor.SetValue(data.RimColor);
            uiRimColor.SetOverride(data.RimColorOverride);
            uiRimIntensity.SetValue(data.RimIntensity);
            uiRimIntensity.SetOverride(data.RimIntensityOverride);
            uiRimPower.SetValue(data.RimPower);
            uiRimPower.SetOverride(data.RimPowOverride);
            uiRimSoftness.SetValue(data.RimSoftness);
            uiRimSoftness.SetOverride(data.RimSoftnessOverride);
            uiRimShadow.SetValue(data.RimShadow);
            uiRimShadow.SetOverride(data.RimShadowOverride);
            uiRimOffsetX.SetValue(data.RimOffsetX);
            uiRimOffsetX.SetOverride(data.RimOffsetXOverride);
            uiRimOffsetY.SetValue(data.RimOffsetY);
            uiRimOffsetY.SetOverride(data.RimOffsetYOverride);
            
            // specular
            uiUseTexturedSpecular.SetValue(data.UseTexturedSpecular);
            uiUseTexturedSpecular.SetOverride(data.UseTexturedSpecularOverride);
            uiSpecularColor.SetValue(data.SpecularColor);
            uiSpecularColor.SetOverride(data.SpecularColorOverride);
            uiSpecularIntensity.SetValue(data.SpecularIntensity);
            uiSpecularIntensity.SetOverride(data.SpecularIntensityOverride);
            uiSpecularPow.SetValue(data.SpecularPow);
            uiSpecularPow.SetOverride(data.SpecularPowOverride);
            uiSpecularSoftness.SetValue(data.SpecularSoftness);
            uiSpecularSoftness.SetOverride(data.SpecularSoftnessOverride);
            
            // shadow
            uiUseTexturedShadow.SetValue(data.UseTexturedShadow);
            uiUseTexturedShadow.SetOverride(data.UseTexturedShadowOverride);
            uiShadowColor.SetValue(data.ShadowColor);
            uiShadowColor.SetOverride(data.ShadowColorOverride);
            uiShadowIntensity.SetValue(data.ShadowIntensity);
            uiShadowIntensity.SetOverride(data.ShadowIntensityOverride);
            uiShadowPow.SetValue(data.ShadowPow);
            uiShadowPow.SetOverride(data.ShadowPowOverride);
            uiShadowSoftness.SetValue(data.ShadowSoftness);
            uiShadowSoftness.SetOverride(data.ShadowSoftnessOverride);
            
            //outline
            uiOutlineCullMode.SetValue(data.OutlineCullMode, false);
            uiOutlineCullMode.SetOverride(data.OutlineCullModeOverride);
            uiOutlineColor.SetValue(data.OutlineColor);
            uiOutlineColor.SetOverride(data.OutlineColorOverride);
            uiOutlineThickness.SetValue(data.OutlineThickness);
            uiOutlineThickness.SetOverride(data.OutlineThicknessOverride);
            uiOutlineZOffset.SetValue(data.OutlineZOffset);
            uiOutlineZOffset.SetOverride(data.OutlineZOffsetOverride);
            
            // The checkbox is not stored directly. It is checked when OutlineIndex equals
            // BodyIndex, e.g. 2 and 2 checks it, while 3 and 2 leaves it clear.
            bool outlineStrictlyOutside = data.OutlineIndex == data.BodyIndex;
            uiOutlineStrictlyOutside.SetValue(outlineStrictlyOutside);

            // Only OutlineIndex goes into the index field; BodyIndex is worked out again from this
            // field and the checkbox on read back.
            uiMaterialIndex.SetValue(data.OutlineIndex);
        }
        
        /// <summary>
        /// Enables or disables the ambient color, intensity and direction controls together; the
        /// casted shadow toggle and color stay as they are.
        /// </summary>
        public void FakeLightSettingsEnabled(bool state)
        {
            uiFakeLightAmbientColor.Enabled(state);
            uiFakeLightIntensity.Enabled(state);
            uiFakeLightDirectionX.Enabled(state);
            uiFakeLightDirectionY.Enabled(state);
            uiFakeLightDirectionZ.Enabled(state);
        }

        /// <summary>
        /// Hides only the settings panel root, so the menu component itself stays active.
        /// </summary>
        public void SettingVisibility(bool state)
        {
            goSettingRoot.SetActive(state);
        }

        /// <summary>
        /// Reads the controls first, so the result matches what is on screen even without a prior
        /// edit event. It then returns what Copy produces rather than the runtimeData object that
        /// the menu keeps editing.
        /// </summary>
        public SolriBexShaderData GetData()
        {
            RefreshRuntimeDataFromUI();
            
            return runtimeData.Copy();
        }
        
        /// <summary>
        /// Shared edit handler: it ignores which control changed and re-reads every control into
        /// runtimeData. It then passes that same runtimeData object to OnEditPreset, so a listener
        /// that keeps the reference also sees later edits.
        /// </summary>
        private void InternalOnEditPreset()
        {
            Debug.Log("InternalOnEditPreset()");
            RefreshRuntimeDataFromUI();
            OnEditPreset.Invoke(runtimeData);
        }

        /// <summary>
        /// The typed overloads let controls with Color, bool, string or float callbacks use the
        /// same handler; the passed value is dropped because every control is re-read anyway.
        /// </summary>
        private void InternalOnEditPreset(Color value)
        {
            InternalOnEditPreset();
        }

        private void InternalOnEditPreset(bool value)
        {
            InternalOnEditPreset();
        }
        
        private void InternalOnEditPreset(string value)
        {
            InternalOnEditPreset();
        }

        private void InternalOnEditPreset(float value)
        {
            InternalOnEditPreset();
        }

        /// <summary>
        /// Copies each listed control's current value into runtimeData; override flags keep
        /// whatever SetData copied in.
        /// </summary>
        private void RefreshRuntimeDataFromUI()
        {
            runtimeData.DebugMode = uiDebugMode.GetValue();
            
            // The render queue field holds a float and is rounded to the nearest int, e.g. 2450.6
            // becomes 2451; Mathf.RoundToInt sends exact halves to the even neighbour, so 2450.5
            // becomes 2450.
            runtimeData.RenderQueue = Mathf.RoundToInt(uiRenderQueue.GetValue());
            runtimeData.CullMode = uiCullMode.GetValue();
            runtimeData.ZTest = uiZTest.GetValue();
            runtimeData.ZWrite = uiZWrite.GetValue();
            
            // base
            runtimeData.BaseTextureColor = uiBaseTextureColor.GetValue();
            
            // fake light
            runtimeData.UseCastedShadow = uiUseCastedShadow.GetValue();
            runtimeData.CastedShadowColor = uiCastedShadowColor.GetValue();
            runtimeData.FakeLightAmbientColor = uiFakeLightAmbientColor.GetValue();
            runtimeData.FakeLightIntensity = uiFakeLightIntensity.GetValue();
            runtimeData.FakeLightDirection = new Vector3(uiFakeLightDirectionX.GetValue(), uiFakeLightDirectionY.GetValue(), uiFakeLightDirectionZ.GetValue());
            
            // rim
            runtimeData.UseTexturedRim = uiUseTexturedRim.GetValue();
            runtimeData.RimColor = uiRimColor.GetValue();
            runtimeData.RimIntensity = uiRimIntensity.GetValue();
            runtimeData.RimPower = uiRimPower.GetValue();
            runtimeData.RimSoftness = uiRimSoftness.GetValue();
            runtimeData.RimShadow = uiRimShadow.GetValue();
            runtimeData.RimOffsetX = uiRimOffsetX.GetValue();
            runtimeData.RimOffsetY = uiRimOffsetY.GetValue();
            
            // specular
            runtimeData.UseTexturedSpecular = uiUseTexturedSpecular.GetValue();
            runtimeData.SpecularColor = uiSpecularColor.GetValue();
            runtimeData.SpecularIntensity = uiSpecularIntensity.GetValue();
            runtimeData.SpecularPow = uiSpecularPow.GetValue();
            runtimeData.SpecularSoftness = uiSpecularSoftness.GetValue();
            
            // shadow
            runtimeData.UseTexturedShadow = uiUseTexturedShadow.GetValue();
            runtimeData.ShadowColor = uiShadowColor.GetValue();
            runtimeData.ShadowIntensity = uiShadowIntensity.GetValue();
            runtimeData.ShadowPow = uiShadowPow.GetValue();
            runtimeData.ShadowSoftness = uiShadowSoftness.GetValue();

            runtimeData.OutlineCullMode = uiOutlineCullMode.GetValue();
            runtimeData.OutlineColor = uiOutlineColor.GetValue();
            runtimeData.OutlineThickness = uiOutlineThickness.GetValue();
            runtimeData.OutlineZOffset = uiOutlineZOffset.GetValue();
            
            bool outlineStrictlyOutside = uiOutlineStrictlyOutside.GetValue();
            runtimeData.OutlineStricktlyOutside = outlineStrictlyOutside;
            runtimeData.OutlineIndex = uiMaterialIndex.GetValue();
            // BodyIndex follows from the index field and the checkbox: index 4 checked gives
            // BodyIndex 4, and unchecked gives 3. SetData only recognises equal indices, so once
            // the controls are read back, a preset whose indices had any other gap is rewritten to
            // a gap of one.
            runtimeData.BodyIndex = outlineStrictlyOutside?uiMaterialIndex.GetValue():uiMaterialIndex.GetValue()-1;
        }

        /// <summary>
        /// Restores the controls and a fresh runtimeData from the stored preset before calling
        /// OnGetData, so listeners run when the panel already shows the restored values; OnGetData
        /// must be assigned.
        /// </summary>
        public void BtnReset()
        {
            SetData(data);
            OnGetData.Invoke(data);
        }
    }
}
