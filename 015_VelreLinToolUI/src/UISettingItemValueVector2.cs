using UnityEngine;

namespace VelreLin.Tool.UI
{
    /// <summary>
    /// Holds no behaviour; it marks a Vector2 value row.
    /// </summary>
    public partial class UISettingItemValueVector2 : UISettingItem
    {
        
    }
}
