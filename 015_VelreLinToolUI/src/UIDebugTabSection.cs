/*
 * The content panel of one tab, shown or hidden as its tab item's selection changes.
 */
using UnityEngine;

namespace VelreLin.Tool.UI
{
    public class UIDebugTabSection : MonoBehaviour
    {
        public void State(bool state)
        {
            gameObject.SetActive(state);
        }
    }
}
