/*
 * Wraps a color picker and its two menus. Initialization finds missing references among the
 * children and forwards picker changes through OnColorChange. ShowColorPicker shows or hides both
 * menus together, and OnDestroy drops the picker's listeners.
 */
using VelreLin.Tool.UI;
using UnityEngine;

namespace SolriBex.Studio
{
    public class ColorPickerManager : MonoBehaviour
    {
        [SerializeField] FlexibleColorPicker colorPicker;

        [SerializeField] UIResponsiveMenu widgetColorPicker;
        [SerializeField] UIColorPickerMenu colorPickerMenu;

        public System.Action<Color> OnColorChange;

        public Color CurrentColor => colorPicker.color;

        public void Initialization()
        {
            // widgetColorPicker is never searched for, so it must be assigned in the Inspector
            // before ShowColorPicker runs.
            widgetColorPicker?.Initialize();

            if (colorPicker == null)
            {
                // Passing true includes inactive children, so a hidden picker is still found.
                colorPicker = GetComponentInChildren<FlexibleColorPicker>(true);
            }

            if(colorPickerMenu == null)
            {
                colorPickerMenu = GetComponentInChildren<UIColorPickerMenu>(true);
            }

            // Each call to Initialization adds another listener, so calling it twice raises every
            // change twice.
            colorPicker.onColorChange.AddListener(color =>
            {
                OnColorChange?.Invoke(color);
            });
        }

        public void ShowColorPicker(bool isActive)
        {
            if(isActive)
            {
                colorPickerMenu.ShowMenu();
                widgetColorPicker.ShowMenu();
            }
            else
            {
                colorPickerMenu.HideMenu();
                widgetColorPicker.HideMenu();
            }
        }

        private void OnDestroy()
        {
            if(colorPicker)
            {
                // RemoveAllListeners also removes any listeners that other code attached to this
                // picker's event.
                colorPicker.onColorChange.RemoveAllListeners();
            }
        }
    }

}
