/*
 * Snaps this object to a target's world position and rotation in every LateUpdate, after Update
 * scripts have moved the target that frame. When the target is unset or destroyed, the component
 * disables itself.
 */
using UnityEngine;

namespace VelreLin.Runtime
{
    public class ComponentAssetConstraint : MonoBehaviour
    {
        [Header("==== Runtime DEBUG ONLY ====")]
        [SerializeField] private Transform trTarget;

        private void LateUpdate()
        {
            // Unity's bool conversion is false for destroyed objects too, so a destroyed target
            // also stops the follow.
            if (!trTarget)
            {
                State(false);
                return;
            }
            transform.position = trTarget.position;
            transform.eulerAngles = trTarget.eulerAngles;
        }
        
        /// <summary>
        /// Only stores the reference; a component that has already disabled itself stays disabled.
        /// </summary>
        public void SetTarget(Transform trTarget)
        {
            this.trTarget = trTarget;
        }

        private void State(bool state)
        {
            enabled = state;
        }
    }
}
