using UnityEngine;

namespace VelreLin.Tool.UI
{
    /// <summary>
    /// Holds no behaviour; it marks a string value row.
    /// </summary>
    public partial class UISettingItemValueString : UISettingItem
    {
        
    }
}
