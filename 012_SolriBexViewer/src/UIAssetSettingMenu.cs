/*
 * Shows the read-only details of one AssetData and hosts three child panels: animation,
 * blend-shape and shader overrides. Init must run first: it finds the child panels, including
 * inactive ones, hands them the public delegate fields and shows the "unavailable" view. SetData
 * then stores the asset in assetData, fills the text fields through the lookup delegates and
 * switches to the "available" view. Some delegates are handed to the children directly, so they
 * must be assigned before Init. Others are wrapped in lambdas that read assetData when they fire,
 * so they always act on the most recently set asset. Two layout-refresh paths, RefreshCanvas and
 * RefreshUI, force Unity's auto-layout to recompute after the children change size.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VelreLin.Extension;
using VelreLin.Tool.UI;
using System;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;

namespace SolriBex.Viewer
{
    public class UIAssetSettingMenu : MonoBehaviour
    {
        /// <summary>
        /// Copied into the blend-shape panel in Init, so a later reassignment here does not reach
        /// that panel.
        /// </summary>
        public Action<string, float> OnBlendShapeOverrideEdit;
        /// <summary>
        /// Called through a lambda built in Init, which adds whatever assetData holds at save time.
        /// </summary>
        public Action<AssetData, Dictionary<string, float>> OnBlendShapeOverrideSave;
        public Func<AssetData, bool> OnBlendShapeOverrideCheckSettingFileExists;
        public Action<AssetData> OnSelectBlendShapeOverrideSettingFile;
        public Action<bool> OnViewerAnimOverridePreviewState;
        public Action<AssetData> OnAutoMapAnimationToEmotion;
        public Func<AssetData, string> OnGetAssetSourceName;
        public Func<AssetData, string> OnGetAssetSourceFolder;
        public Action<string> OnSelectFolderSource;
        public Action<string, string> OnSelectPrefabSource;
        /// <summary>
        /// Keyed by the asset's TraitType; a null or empty result is shown as "Unavailable".
        /// </summary>
        public Func<TraitType, string> OnGetAssetVersioning;
        // Shader
        public Action<Color, Action<Color>> OnColorPicker;
        public Action<Material> OnSelectMaterialInProject;
        public Action<Material, SolriBexShaderData> OnSetShaderToMaterial;
        public Action<Material, SolriBexShaderData> OnApplyShaderDataToMaterialInProject;

        /// <summary>
        /// goAssetAvailable and goAssetUnavaible are only switched together by AssetAvailable,
        /// always to opposite states.
        /// </summary>
        [Header("=== UI Structure ===")]
        [SerializeField]
        private GameObject goAssetAvailable;
        [SerializeField]
        private GameObject goAssetUnavaible;

        /// <summary>
        /// All UISettingItem fields below are display-only; Init disables each of them.
        /// </summary>
        [SerializeField]
        private UISettingItemValueString txtVersioning;
        [SerializeField]
        private UISettingItemValueString txtCollectionName;

        [SerializeField]
        private UISettingItemValueString txtOriginalName;
        [SerializeField]
        private UISettingItemValueString txtAddressableGrp;

        /// <summary>
        /// Besides displaying values, these two are read back by BtnSelectFolderSource and
        /// BtnSelectPrefabSource.
        /// </summary>
        [SerializeField]
        private UISettingItemValueString txtAssetSourceFolder;
        [SerializeField]
        private UISettingItemValueString txtAssetSourceName;

        [SerializeField]
        private UISettingItemValueString txtTraitType;
        [SerializeField]
        private UISettingItemValueString txtTraitValue;
        [SerializeField]
        private UISettingItemToggle txtIsBody;
        [SerializeField]
        private UISettingItemValueString txtAnchor;
        [SerializeField]
        private UISettingItemValueString txtSuperOverride;

        /// <summary>
        /// Resolved in Init; every method that uses these panels needs Init to have run.
        /// </summary>
        private UIAssetAnimationOverride uiAnimationOverride;
        private UIAssetBlendShapeOverride uiBlendShapeOverride;
        private UIAssetShaderOverride uiShaderOverride;

        /// <summary>
        /// Null until SetData is given a non-null asset; the callback lambdas read it at call time,
        /// not at Init time.
        /// </summary>
        private AssetData assetData;

        public void Init()
        {
            txtVersioning.Enabled(false);
            txtCollectionName.Enabled(false);

            txtOriginalName.Enabled(false);
            txtAddressableGrp.Enabled(false);


            txtAssetSourceFolder.Enabled(false);
            txtAssetSourceName.Enabled(false);

            txtTraitType.Enabled(false);
            txtTraitValue.Enabled(false);
            txtIsBody.Enabled(false);
            txtAnchor.Enabled(false);
            txtSuperOverride.Enabled(false);

            // Passing true to GetComponentInChildren also finds inactive children, so the panels
            // are found even while hidden.
            uiAnimationOverride = gameObject.GetComponentInChildren<UIAssetAnimationOverride>(true);
            uiAnimationOverride.OnViewerPreviewState = OnViewerAnimOverridePreviewState;
            uiAnimationOverride.OnAutoMapToEmotion = () => OnAutoMapAnimationToEmotion(assetData);
            uiAnimationOverride.Init();

            uiBlendShapeOverride = gameObject.GetComponentInChildren<UIAssetBlendShapeOverride>(true);
            // The blend-shape panel refreshes through the delayed two-pass RefreshUI; the shader
            // panel uses RefreshCanvas instead.
            uiBlendShapeOverride.OnRefreshUI = RefreshUI;
            uiBlendShapeOverride.OnValueEdit = OnBlendShapeOverrideEdit;
            uiBlendShapeOverride.OnSave = (Dictionary<string, float> save) => OnBlendShapeOverrideSave(assetData, save);
            uiBlendShapeOverride.OnSelectSettingFile = () => OnSelectBlendShapeOverrideSettingFile(assetData);
            uiBlendShapeOverride.OnCheckSettingFileExists = () => OnBlendShapeOverrideCheckSettingFileExists(assetData);
            uiBlendShapeOverride.Init();

            uiShaderOverride = gameObject.GetComponentInChildren<UIAssetShaderOverride>(true);
            uiShaderOverride.OnColorPicker = OnColorPicker;
            uiShaderOverride.OnRefreshUI = RefreshCanvas;
            uiShaderOverride.OnSelectMaterialInProject = OnSelectMaterialInProject;
            uiShaderOverride.OnSetShaderToMaterial = OnSetShaderToMaterial;
            uiShaderOverride.OnApplyShaderDataToMaterialInProject = OnApplyShaderDataToMaterialInProject;
            uiShaderOverride.Init();

            // Must come after the blend-shape panel is resolved, because AssetAvailable calls its
            // Clear.
            AssetAvailable(false);
        }
        /// <summary>
        /// Switches between the two views and empties the blend-shape panel either way.
        /// </summary>
        private void AssetAvailable(bool state)
        {
            goAssetAvailable.SetActive(state);
            goAssetUnavaible.SetActive(!state);
            uiBlendShapeOverride.Clear();
        }

        /// <summary>
        /// GetComponentsInChildren without true skips inactive fitters. Reversing the parent-first
        /// order makes nested fitters start their rebuild before their parents.
        /// </summary>
        private void RefreshCanvas()
        {
            Debug.Log("RefreshContentHeight()");
            Canvas.ForceUpdateCanvases();

            ContentSizeFitter[] csfArray = gameObject.GetComponentsInChildren<ContentSizeFitter>();
            Array.Reverse(csfArray);

            foreach (var csf in csfArray)
            {
                StartCoroutine(UpdateLayoutGroupEndOfFrame(csf));
            }
        }

        /// <summary>
        /// Disabling the fitter for one frame and then re-enabling it forces it to measure its
        /// content again; the immediate rebuild then applies the new size.
        /// </summary>
        IEnumerator UpdateLayoutGroupEndOfFrame(ContentSizeFitter layout)
        {
            layout.enabled = false;
            //brutally force layout to recalculate
            yield return new WaitForEndOfFrame();

            layout.enabled = true;
            LayoutRebuilder.ForceRebuildLayoutImmediate(layout.GetComponent<RectTransform>());
            Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// Always clears first, so a null asset leaves the unavailable view with no stale values.
        /// For a non-null asset, OnGetAssetVersioning, OnGetAssetSourceFolder and
        /// OnGetAssetSourceName must be assigned.
        /// </summary>
        public void SetData(AssetData data)
        {
            assetData = data;
            AssetAvailable(false);
            uiBlendShapeOverride.Clear();
            if (data == null)
                return;
            // Runs after assetData is set because the panel's existence check calls back through a
            // lambda that reads assetData.
            uiBlendShapeOverride.CheckSettingFileExists();

            string versioning = OnGetAssetVersioning(data.TraitType);

            // For example, a versioning result of "" shows "Unavailable", while "v2" is shown
            // unchanged.
            txtVersioning.SetValue(string.IsNullOrEmpty(versioning) ? "Unavailable" : versioning);
            txtCollectionName.SetValue(data.NftCollection.ToString());

            txtOriginalName.SetValue(data.OriginalName);
            txtAddressableGrp.SetValue(data.AddressableGrp);

            txtAssetSourceFolder.SetValue(OnGetAssetSourceFolder(assetData));
            txtAssetSourceName.SetValue(OnGetAssetSourceName(assetData));

            txtTraitType.SetValue(data.TraitType.ToString());
            txtTraitValue.SetValue(data.TraitValue.ToString());
            txtIsBody.SetValue(data.IsBody);
            txtAnchor.SetValue(data.AnchorType.ToString());
            txtSuperOverride.SetValue(data.SuperOverride.ToString());

            // Reached only after every field is filled, so the available view never shows a partly
            // filled asset.
            AssetAvailable(true);
        }

        /// <summary>
        /// Forwards to the animation panel; the four setters below likewise pass their data
        /// straight to one child panel.
        /// </summary>
        public void SetAnimationFolder(string folder)
        {
            uiAnimationOverride.SetAnimationFolder(folder);
        }

        public void SetOverrideClips(List<AnimationClip> clips)
        {
            uiAnimationOverride.SetClips(clips);
        }

        public void SetBlendShapesName(List<string> blendShapes)
        {
            uiBlendShapeOverride.SetBlendShapeValues(blendShapes);
        }


        public void SetBlendShapeOverride(Dictionary<string, float> datas)
        {
            uiBlendShapeOverride.SetDatas(datas);
        }


        public void SetShaderShaderOverride(SolriBexShaderData collectionShaderData, Dictionary<Material, SolriBexShaderData> assetShaderData)
        {
            uiShaderOverride.SetData(collectionShaderData, assetShaderData);
        }

        /// <summary>
        /// StartCoroutine cannot run on an inactive object, so the refresh is skipped with a
        /// warning when this panel is hidden.
        /// </summary>
        private void RefreshUI()
        {
            if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Cannot RefreshUI()");
                return;
            }

            // Refreshes the content of the first ScrollRect found under this panel, inactive ones
            // included.
            StartCoroutine(ForceRefreshLayoutDelayed(gameObject.GetComponentInChildren<ScrollRect>(true).content));
        }

        /// <summary>
        /// Rebuilds every VerticalLayoutGroup first and then every ContentSizeFitter under the
        /// root, inactive ones included, and finally flushes all canvases.
        /// </summary>
        public static void ForceRefreshLayout(Transform rootTransform)
        {
            var lgArray = rootTransform.GetComponentsInChildren<VerticalLayoutGroup>(true);
            var csfArray = rootTransform.GetComponentsInChildren<ContentSizeFitter>(true);
            foreach (var lg in lgArray)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(lg.GetComponent<RectTransform>());
            }
            foreach (var csf in csfArray)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(csf.GetComponent<RectTransform>());
            }
            Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// Waits for the end of the frame before each of two rebuild passes, so the second pass
        /// works from the sizes the first one produced.
        /// </summary>
        public static IEnumerator ForceRefreshLayoutDelayed(Transform rootTransform)
        {
            yield return new WaitForEndOfFrame();
            ForceRefreshLayout(rootTransform);
            yield return new WaitForEndOfFrame();
            ForceRefreshLayout(rootTransform);
        }

        /// <summary>
        /// Passes whatever the source-folder field currently shows, which is the value from the
        /// last SetData.
        /// </summary>
        public void BtnSelectFolderSource()
        {
            OnSelectFolderSource(txtAssetSourceFolder.GetValue());
        }
        public void BtnSelectPrefabSource()
        {
            OnSelectPrefabSource(txtAssetSourceFolder.GetValue(), txtAssetSourceName.GetValue());
        }
    }
}
