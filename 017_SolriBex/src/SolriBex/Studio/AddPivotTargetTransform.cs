/*
 * Makes this object follow a target transform each late frame. It copies the target's rotation and
 * either scales the target's position per axis or copies it directly. Both use a fixed offset, and
 * the scaled path also adds how far a pivot has moved since Start. The result can then be clamped
 * to a world-space box.
 */
using UnityEngine;

namespace SolriBex.Studio
{
    public class AddPivotTargetTransform : MonoBehaviour
    {
        [SerializeField] private Transform _target;
        [SerializeField] private Transform _pivotTrans;
        [SerializeField] Vector3 posOffset;
        [SerializeField] Vector3 positionOverdrive;
        [SerializeField] private bool isLeft;
     
        /// <summary>
        /// Each transfer flag gates one channel independently, so rotation can follow while
        /// position stays put, or the other way round.
        /// </summary>
        [SerializeField] private bool _transferPot = true;
        [SerializeField] private bool _transferRot = true;
     
        [SerializeField] private bool _usePositionOverdrive = false;
     
        Vector3 positionResult;

        /// <summary>
        /// Vector3.Lerp clamps its t to 0..1, so a value of 5 behaves like 1 and the overdrive path
        /// lands on its target every frame.
        /// </summary>
        private float _smoothPos = 5;

        private Vector3 _defaultPivotPos;
        [SerializeField] bool _useLimit;
        [SerializeField] Vector3 _limitMin;
        [SerializeField] Vector3 _limitMax;
     

        void Start()
        {
            if (_pivotTrans != null)
            {
                // The pivot's world position at Start is the baseline every later frame measures
                // against; it is only captured when a pivot is assigned.
                _defaultPivotPos = _pivotTrans.position;
                Debug.Log($"Default Pivot Position - {_pivotTrans.name}: {_defaultPivotPos}");
            }
        }
     
        void LateUpdate()
        {
            Vector3 diff = Vector3.zero;
            if (_pivotTrans != null)
            {
                // isLeft flips the sign so mirrored sides move the same way: a pivot going from
                // (0,1,0) to (0.2,1,0) gives diff (0.2,0,0), or (-0.2,0,0) when isLeft is set.
                diff = !isLeft ? _pivotTrans.position - _defaultPivotPos : _defaultPivotPos - _pivotTrans.position;
            }

            if (_transferRot)
            {
                transform.rotation = _target.rotation;
            }
            
            if (_usePositionOverdrive)
            {
                // Per-axis product, not a uniform scale: overdrive (2,1,0) on a target at (1,3,5)
                // yields (2,3,0).
                positionResult = new Vector3(
                    positionOverdrive.x * _target.position.x,
                    positionOverdrive.y * _target.position.y,
                    positionOverdrive.z * _target.position.z
                );
                if (_transferPot)
                {
                    transform.position = Vector3.Lerp(transform.position, positionResult + posOffset + diff, _smoothPos);
                }
            }
            else
            {
                if (_transferPot)
                {
                    // This branch writes the target's world position plus offset into
                    // localPosition, and the pivot diff is not added here.
                    transform.localPosition = _target.position + posOffset;
                }
            }

            if (_useLimit)
            {
                // The clamp runs after either branch and on world position, so it bounds the final
                // placement whatever the flags chose.
                transform.position = new Vector3(
                    Mathf.Clamp(transform.position.x, _limitMin.x, _limitMax.x),
                    Mathf.Clamp(transform.position.y, _limitMin.y, _limitMax.y),
                    Mathf.Clamp(transform.position.z, _limitMin.z, _limitMax.z)
                );
            }
        }
    }
}
