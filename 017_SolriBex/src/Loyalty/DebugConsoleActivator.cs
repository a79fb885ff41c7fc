/*
 * Shows or hides the in-game debug console object while either Control key is held, D and B are
 * held, and G is pressed down that frame.
 */
namespace Loyalty
{
    using UnityEngine;
    
    public class DebugConsoleActivator : MonoBehaviour
    {
        [SerializeField]
        private GameObject _InGameDebugConsole;
    
        private void Update()
        {
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                if (Input.GetKey(KeyCode.D) && Input.GetKey(KeyCode.B) && Input.GetKeyDown(KeyCode.G))
                {
                    this._InGameDebugConsole.SetActive(!this._InGameDebugConsole.activeSelf);
                }
            }
        }
    }
}
