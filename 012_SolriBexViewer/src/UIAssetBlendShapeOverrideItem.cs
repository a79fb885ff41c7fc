/*
 * Shows one editable row of the blend-shape override list. Init gives the weight input 100, 0 and
 * 100 with the edit handler and wires the remove button. SetData then puts the shape name on the
 * label and the GameObject and writes the weight into the input. Each weight edit is raised as
 * OnValueEdit together with the row's shape name. GetValue reads the weight back from the input,
 * not from a stored field.
 */
using UnityEngine;
using VelreLin.Tool.UI;
using System;
using TMPro;

namespace SolriBex.Viewer
{
    public class UIAssetBlendShapeOverrideItem : MonoBehaviour
    {
        #region EVENT
        public Action<string, float> OnValueEdit;
        public Action<UIAssetBlendShapeOverrideItem> OnRemove;
        #endregion
        #region editor
        [Header("=== UI Structure ===")]
        [SerializeField] TextMeshProUGUI txtBlendShapeName;
        [SerializeField] UISettingItemValueInput uiWeight;
        [SerializeField] UISettingButtonSub uiRemove;

        #endregion
        #region private variable
        /// <summary>
        /// Set only by SetData; it names the shape in OnValueEdit and GetName.
        /// </summary>
        string blendShape;
        #endregion

        #region interface
        public void Init()
        {
            uiWeight.Enabled(true);
            uiWeight.Init(100f, 0f, 100f, InternalOnEditWeight);
            uiRemove.OnPressed = InternalOnDeleteItem;
        }
        #endregion
        #region event handler
        void InternalOnEditWeight(float value)
        {
            // Reports the name from the last SetData call, so the receiver can tell which shape
            // changed.
            OnValueEdit(blendShape, value);
        }

        void InternalOnDeleteItem()
        {
            OnRemove(this);
        }
        #endregion
        #region private

        public void SetData(string blendShape, float value)
        {
            this.blendShape = blendShape;
            txtBlendShapeName.text = blendShape;
            uiWeight.SetValue(value);
            gameObject.name = blendShape;
        }
        #endregion
        public string GetName()
        {
            return blendShape;
        }

        public float GetValue()
        {
            // Reads the input's current value, so edits made after SetData are included when the
            // list saves.
            return uiWeight.GetValue();
        }
    }
}
