/*
 * Sets a Toggle's state; assigning isOn raises the Toggle's onValueChanged when the value changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VelreLin.Tool.UI
{
    public class UISettingItemToggle : UISettingItem
    {
        [SerializeField] Toggle toggle;

        public void SetToggleValue(bool state)
        {
            toggle.isOn = state;
        }
    }
}
