using UnityEngine;

namespace VelreLin.Tool.UI
{
    /// <summary>
    /// Common base type for every setting control in a tab section.
    /// </summary>
    public partial class UISettingItem : MonoBehaviour
    {
        
    }
}
