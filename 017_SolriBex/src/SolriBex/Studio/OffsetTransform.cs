/*
 * Adds a fixed local position offset and local rotation offset on top of whatever local pose the
 * transform holds at LateUpdate, every frame.
 */
using UnityEngine;

namespace SolriBex.Studio
{
    public class OffsetTransform : MonoBehaviour
    {
        [SerializeField] private Vector3 _posOffset;
        [SerializeField] private Vector3 _rotOffset;

        private void LateUpdate()
        {
            transform.localPosition = transform.localPosition + _posOffset;
            transform.localRotation = transform.localRotation * Quaternion.Euler(_rotOffset);
        }
    }
}
