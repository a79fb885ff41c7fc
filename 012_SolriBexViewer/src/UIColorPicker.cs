/*
 * Wraps a child ColorPicker as a popup. Open loads a starting color and a callback, every picker
 * change is forwarded to that callback, and closing clears the callback and hides the object. Init
 * must run first because it finds the picker and subscribes to it once.
 */
using System;
using HSVPicker;
using UnityEngine;

namespace SolriBex.Viewer
{
    public class UIColorPicker : MonoBehaviour 
    {
        private ColorPicker colorPicker;
        private Action<Color> onColorEdit;
        
        public void Init()
        {
            Debug.Log(gameObject.name);
            colorPicker = gameObject.GetComponentInChildren<ColorPicker>(true);
            colorPicker.onValueChanged.AddListener(OnColorChanged);
            State(false);
        }

        public void Open(Color color, Action<Color> onColorEdit)
        {
            colorPicker.AssignColor(color);
            this.onColorEdit = onColorEdit;
            State(true);
        }

        private void OnColorChanged(Color color)
        {
            if (onColorEdit != null)
            {
                onColorEdit(color);
            }
        }

        private void State(bool state)
        {
            gameObject.SetActive(state);
        }

        public void BtnClose()
        {
            // The callback is cleared before hiding, so any picker change raised after closing
            // reaches no one.
            onColorEdit = null;
            State(false);
        }
    }
}
