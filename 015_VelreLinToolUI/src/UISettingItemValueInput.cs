using UnityEngine;
using TMPro;

namespace VelreLin.Tool.UI
{
    /// <summary>
    /// Holds no behaviour; it marks a value input row.
    /// </summary>
    public partial class UISettingItemValueInput : UISettingItem
    {
        
    }
}
