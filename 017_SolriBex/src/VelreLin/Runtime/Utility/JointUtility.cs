/*
 * Invokes the onStart event set in the inspector once, on Start. AssignParentAsConnectedBody
 * connects Joint to the parent's Rigidbody and adds a kinematic one when the parent has none.
 */
using UnityEngine;
using UnityEngine.Events;

namespace VelreLin.Runtime.Utility
{
    public class JointUtility : MonoBehaviour
    {
        public Joint Joint;
        [SerializeField] private UnityEvent onStart;

        private void Start()
        {
            onStart.Invoke();
        }

        public void AssignParentAsConnectedBody()
        {
            // Needs a parent transform and an assigned Joint; an added Rigidbody is made
            // kinematic, so the joint cannot move the parent by physics.
            if (!transform.parent.TryGetComponent(out Rigidbody parentRigidbody))
            {
                parentRigidbody = transform.parent.gameObject.AddComponent<Rigidbody>();
                parentRigidbody.isKinematic = true;
            }
            Joint.connectedBody = parentRigidbody;
        }
    }
}
