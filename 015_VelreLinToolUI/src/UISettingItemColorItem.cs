/*
 * A setting entry that shows a text label and a coloured background image.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace VelreLin.Tool.UI
{
    public partial class UISettingItemColorItem : UISettingItem
    {
        [SerializeField] Image imgBtnBackground;

        public void SetText(string text)
        {
            // Writes to the first TextMeshProUGUI found on this object or its children.
            gameObject.GetComponentInChildren<TextMeshProUGUI>().text = text;
        }

        public void SetColor(Color color)
        {
            imgBtnBackground.color = color;
        }
    }
}
