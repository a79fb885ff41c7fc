/*
 * Toggles a target object's active state when O, P and 1 all register as pressed down in the same
 * frame.
 */
using UnityEngine;

namespace Loyalty
{
    public class DebugActivator : MonoBehaviour
    {
        public GameObject targetToActive;

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.O) && Input.GetKeyDown(KeyCode.P) && Input.GetKeyDown(KeyCode.Alpha1))
            {
                if (targetToActive != null) targetToActive.SetActive(!targetToActive.activeSelf);
            }
        }
    }
}
