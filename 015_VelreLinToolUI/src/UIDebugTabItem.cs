/*
 * A tab button that reports presses to its owning tab and, when told, shows or hides its highlight
 * and its section.
 */
using System;
using UnityEngine;

namespace VelreLin.Tool.UI
{
    public class UIDebugTabItem : MonoBehaviour
    {
        public Action<UIDebugTabItem> OnSelected;

        [SerializeField] GameObject goSelected;
        [SerializeField] UIDebugTabSection childSection;

        public void SelectedState(bool state)
        {
            goSelected.SetActive(state);
            childSection.State(state);
        }

        /// <summary>
        /// OnSelected is assigned by UIDebugTab.Start.
        /// </summary>
        public void BtnPressed() => OnSelected(this);
    }
}
