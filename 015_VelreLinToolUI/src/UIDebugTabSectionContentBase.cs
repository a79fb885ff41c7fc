/*
 * Base for tab content; UIDebug calls Init and SetCallback on each one, and both do nothing unless
 * overridden.
 */
using UnityEngine;

namespace VelreLin.Tool.UI
{
    public class UIDebugTabSectionContentBase : MonoBehaviour
    {
        public virtual void Init() { }
        public virtual void SetCallback(UIDebugTabActionInfo callback) { }
    }
}
