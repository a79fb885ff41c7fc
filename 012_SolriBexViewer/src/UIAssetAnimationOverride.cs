/*
 * Builds a settings panel for animation clip overrides. The panel has an enable toggle that shows
 * or hides a root container, a viewer-preview toggle and an auto-map button whose handlers are
 * this class's public events, and a count label and dropdown filled from the clip list. Init must
 * run first: it wires those handlers, finds the hidden row template and starts with the panel
 * collapsed. SetClips stores the list, makes the toggle usable only when there is at least one
 * clip, turns preview off, and fills the count and the sorted name dropdown. AddItem clones the
 * template as a row, keeps it in items, and destroys it again when that row's remove button fires.
 */
using System.Collections.Generic;
using VelreLin.Tool;
using VelreLin.Tool.UI;
using Sirenix.Utilities;
using System.Linq;
using VelreLin.Extension;
using UnityEngine;
using System;
using UnityEngine.Animations.Rigging;

namespace SolriBex.Viewer
{
    public class UIAssetAnimationOverride : MonoBehaviour
    {
        #region EVENT
        /// <summary>
        /// Assigned as the auto-map button's press handler in Init, so it must be set before Init
        /// runs; a later reassignment of this field does not reach the button.
        /// </summary>
        public Action OnAutoMapToEmotion;
        /// <summary>
        /// Copied to the preview toggle in Init in the same way, so it too must be set before Init.
        /// </summary>
        public Action<bool> OnViewerPreviewState;
        #endregion
        #region editor
        [Header("=== UI Structure ===")]
        [SerializeField] 
        UISettingItemToggle uiEnable;
        /// <summary>
        /// Shown or hidden as a whole by AnimationState.
        /// </summary>
        [SerializeField] GameObject goRoot;
        [SerializeField] 
        UISettingItemToggle uiViewerPreviewState;
        [SerializeField] 
        UISettingItemValueString uiClipDirectory;
        [SerializeField] 
        UISettingItemValueString uiClipCount;
        [SerializeField] 
        UISettingDropdown uiClipList;
        [SerializeField] 
        UISettingButtonSub uiAutoMap;

        [Header("=== DEBUG ONLY ===")]
        [SerializeField]
        List<UIAssetAnimationOverrideItem> items = new List<UIAssetAnimationOverrideItem>();
        /// <summary>
        /// Found in Init; every row AddItem creates is a clone of it, so Init must run before
        /// AddItem.
        /// </summary>
        UIAssetAnimationOverrideItem itemTemplate;
        #endregion
        #region private variable

        Dictionary<string, float> animationDatas;
        /// <summary>
        /// Keeps the same list object SetClips received, including null.
        /// </summary>
        List<AnimationClip> clips;
        #endregion

        #region interface
        public void Init()
        {
            uiEnable.OnEdit =
                InternalOnAnimationEnabled;

            uiViewerPreviewState.OnEdit = OnViewerPreviewState;
            uiViewerPreviewState.Enabled(true);

            uiAutoMap.OnPressed = OnAutoMapToEmotion;
        
            // Passing true also searches inactive children, so the template can stay disabled in
            // the scene; it is hidden here so only clones are visible.
            itemTemplate = gameObject.GetComponentInChildren<UIAssetAnimationOverrideItem>(true);
            itemTemplate.gameObject.SetActive(false);

            uiClipList.Init();

            // Starts with the toggle off and the root hidden until clips arrive.
            AnimationEnabled(false);
        }

        public void SetAnimationFolder(string folder)
        {
            uiClipDirectory.SetValue(folder);
        }

        public void SetClips(List<AnimationClip> clips)
        {
            // A null list is logged with a count of 0.
            Debug.Log("SetClips(" + (clips != null ? clips.Count : 0) + ")");
            this.clips = clips;

            // Example: three clips give true, so the toggle is usable and the root shown; null or
            // an empty list gives false, hides the root and returns below, leaving the count and
            // dropdown with their earlier values.
            bool enableSetting = clips != null && clips.Count > 0;

            uiEnable.Enabled(enableSetting);
            uiViewerPreviewState.SetValue(false);
            AnimationState(enableSetting);

            if (clips == null || clips.Count == 0)
                return;


            uiClipCount.SetValue(clips.Count.ToString());

            string[] clipNames = clips.Select(x => x.name).ToArray();
            // The dropdown lists names in sorted order, not in the order of the clip list.
            clipNames.Sort();
            uiClipList.SetValues(clipNames);
            uiClipList.Enabled(true);
        }
        #endregion
        #region event handler

        void InternalOnAddNewItem()
        {
            AddItem(uiClipList.GetValue(), 100f);
        }

        void InternalOnAnimationEnabled(bool state)
        {
            AnimationState(state);
        }
        #endregion
        #region private variable

        /// <summary>
        /// Unlike AnimationState, this also sets the toggle's value, so the toggle and the root
        /// visibility match.
        /// </summary>
        void AnimationEnabled(bool state)
        {
            uiEnable.SetValue(state);
            AnimationState(state);
        }

        void AnimationState(bool state)
        {
            goRoot.SetActive(state);
        }


        public void AddItem(string clipName, float  value)
        {
            UIAssetAnimationOverrideItem item =
                Instantiate(itemTemplate)
                .GetComponent<UIAssetAnimationOverrideItem>();

            RectTransform item_rect =
                item.GetComponent<RectTransform>();
            // Placed under the template's parent so clones become siblings of the template in the
            // same layout.
            item_rect.SetParent(itemTemplate.transform.parent);
            item_rect.Reset();

            item.gameObject.SetActive(true);

            // Reset
            item.Init();
            item.SetData(clipName, value);

            // The row reports its remove press here; the handler destroys the row and drops it
            // from items.
            item.OnRemove = InternalOnRemoveItem;

            items.Add(item);
        }

        void InternalOnRemoveItem(UIAssetAnimationOverrideItem item)
        {
            // Unity defers the actual destroy to the end of the frame, so removing the reference
            // from items right after still works on the live object.
            Destroy(item.gameObject);
            items.Remove(item);
        }
        #endregion
    }
}
