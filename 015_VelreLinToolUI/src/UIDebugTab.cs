/*
 * Keeps one debug tab selected among its UIDebugTabItem children. It also defines the callback
 * bundle that UIDebug.SetCallback hands to every tab content component.
 */
using System;
using UnityEngine;

namespace VelreLin.Tool.UI
{
    public class UIDebugTab : MonoBehaviour
    {
        UIDebugTabItem[] items;

        void Start()
        {
            // Inactive items are included, each item's press is wired to OnTabSelected, and then
            // the first item is selected, so at least one item must exist.
            items = gameObject.GetComponentsInChildren<UIDebugTabItem>(true);
            for (int i = 0; i < items.Length; i++) { items[i].OnSelected = OnTabSelected; }
            OnTabSelected(items[0]);
        }

        public void SelectTab(int index)
        {
            // The index must lie within the items collected in Start.
            OnTabSelected(items[index]);
        }

        public void State(bool state)
        {
            gameObject.SetActive(state);
        }

        void OnTabSelected(UIDebugTabItem selectedItem)
        {
            // The chosen item gets true and every other item gets false, so only its section stays
            // shown.
            for (int i = 0; i < items.Length; i++) { items[i].SelectedState(items[i] == selectedItem); }
        }
    }

    public class UIDebugTabActionInfo
    {
        public UIDebugTabActionGraphic Graphic;
        public UIDebugTabActionMisc Misc;

        public UIDebugTabActionInfo(UIDebugTabActionGraphic graphic, UIDebugTabActionMisc misc)
        {
            Graphic = graphic;
            Misc = misc;
        }
    }

    public class UIDebugTabActionGraphic
    {
        public Action<bool> OnLightEnabled;
        public Action<bool> OnShadowEnabled;
    }

    public class UIDebugTabActionMisc
    {
        public Action<bool> OnDisplayFrameEnabled;
    }
}
