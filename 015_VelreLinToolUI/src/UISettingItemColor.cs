using UnityEngine;

namespace VelreLin.Tool.UI
{
    /// <summary>
    /// Holds no behaviour; it marks a colour setting row.
    /// </summary>
    public partial class UISettingItemColor : UISettingItem
    {
        
    }
}
