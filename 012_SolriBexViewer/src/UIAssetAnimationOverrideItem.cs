/*
 * Shows one animation override row. SetData stores the clip name and shows it as the label and the
 * GameObject name, and Init wires the remove button so that a press raises OnRemove with this row.
 * The value passed to SetData is not stored.
 */
using UnityEngine;
using VelreLin.Tool.UI;
using System;
using TMPro;

namespace SolriBex.Viewer
{
    public class UIAssetAnimationOverrideItem : MonoBehaviour
    {
        #region EVENT
        public Action<string, float> OnValueEdit;
        public Action<UIAssetAnimationOverrideItem> OnRemove;
        #endregion
        #region editor
        [Header("=== UI Structure ===")]
        [SerializeField] TextMeshProUGUI txtAnimationName;
        [SerializeField] UISettingButtonSub uiRemove;

        #endregion
        #region private variable
        string clip;
        #endregion

        #region interface
        public void Init()
        {
            uiRemove.OnPressed = InternalOnDeleteItem;
        }
        #endregion
        #region private variable

        void InternalOnDeleteItem()
        {
            // OnRemove has to be assigned before the button is pressed; the list does this right
            // after Init.
            OnRemove(this);
        }

        public void SetData(string clipName, float value)
        {
            clip = clipName;
            txtAnimationName.text = clipName;
            gameObject.name = clipName;
        }
        #endregion
        public string GetName()
        {
            return clip;
        }
    }
}
