/*
 * Sets the text of the first TextMeshProUGUI found on this object or its children.
 */
using TMPro;

namespace VelreLin.Tool.UI
{
    public partial class UISettingItemLabelSub : UISettingItem
    {
        public void SetText(string text)
        {
            gameObject.GetComponentInChildren<TextMeshProUGUI>().text = text;
        }
    }
}
