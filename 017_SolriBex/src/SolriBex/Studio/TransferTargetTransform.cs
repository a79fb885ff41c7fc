/*
 * Makes this object follow a target Transform each LateUpdate, copying its position and rotation
 * plus fixed offsets. SetTarget supplies the target, and SetData loads the offsets, the per-axis
 * overdrive factors and the on/off flags from an OffsetData. With no target nothing moves.
 */
using UnityEngine;

namespace SolriBex.Studio
{
    public class TransferTargetTransform : MonoBehaviour
    {

        [SerializeField] private Transform _target;
        [SerializeField] private Vector3 posOffset;
        [SerializeField] private Vector3 rotOffset;
        [SerializeField] private Vector3 positionOverdrive;
        [SerializeField] private Vector3 rotationOverdrive;
        [SerializeField] private bool _usePositionOverdrive;
        [SerializeField] private bool _useRotationOverdrive;
        
        /// <summary>
        /// These are used as Lerp factors, and Vector3.Lerp and Quaternion.Lerp clamp t to 0..1, so
        /// 5 acts as 1 and the follow snaps fully to its goal every frame.
        /// </summary>
        private float _smoothPos = 5f;
        private float _smoothRot = 5f;
        
        [SerializeField] private bool _transferPot = true;
        [SerializeField] private bool _transferRot = true;
        
        private Vector3 positionResult;
        private Vector3 rotationResult;
        
        public Transform Target => _target;

        public void SetTransferRot(bool v)
        {
            _transferRot = v;
        }
        
        public void SetTransferPos(bool v)
        {
            _transferPot = v;
        }
        
        internal void SetData(OffsetData offsetData)
        {
            posOffset = offsetData.posOffset;
            rotOffset = offsetData.rotOffset;
  
            _transferPot = offsetData.transferPos;
            _transferRot = offsetData.transferRot;
            
            positionOverdrive=  offsetData.posOverdrive;
            _usePositionOverdrive= offsetData.usePostOverdrive ;
            rotationOverdrive =   offsetData.rotOverdrive;;
            _useRotationOverdrive =    offsetData.useRotOverdrive ;
        }
        
        internal void SetTarget(Transform target)
        {
            _target = target;
        }

        /// <summary>
        /// Runs after Update, so the target has already moved this frame before it is copied.
        /// </summary>
        void LateUpdate()
        {
            if (_target == null)
            {
                return;
            }

            if (_transferPot)
            {
                // A second Lerp below moves toward the same goal or the overdriven one; with t
                // clamped to 1, that later assignment decides the final position.
                transform.position =
                    Vector3.Lerp(transform.position, _target.position + posOffset, _smoothPos);
                
            }
            
            if (_usePositionOverdrive)
            {
                // Multiplies the two vectors component by component: overdrive (1, 0, 2) on a
                // target at (3, 4, 5) gives (3, 0, 10), and posOffset is then added.
                positionResult = new Vector3(positionOverdrive.x * _target.position.x,
                    positionOverdrive.y * _target.position.y, positionOverdrive.z * _target.position.z);

                if (_transferPot)
                {
                    transform.position =
                        Vector3.Lerp(transform.position, positionResult + posOffset, _smoothRot);

                }
            }
            else
            {
                if (_transferPot)
                {
                    transform.position = Vector3.Lerp(transform.position, _target.position + posOffset, _smoothRot);
                }
            }
            

            
            
            if (_useRotationOverdrive)
            {
                // eulerAngles reports angles in 0..360, so a factor of 0.5 on a yaw of 270 yields
                // 135, not half of -90.
                rotationResult = new Vector3(rotationOverdrive.x * _target.eulerAngles.x,
                    rotationOverdrive.y * _target.eulerAngles.y, rotationOverdrive.z * _target.eulerAngles.z);

                if (_transferRot)
                {
                    transform.rotation = Quaternion.Lerp(transform.rotation,
                        Quaternion.Euler(rotationResult) * Quaternion.Euler(rotOffset), _smoothRot);

                }
            }
            else
            {
                if (_transferRot)
                {
                    // The offset is multiplied on the right, so it rotates about the target's own
                    // local axes rather than the world axes.
                    transform.rotation = Quaternion.Lerp(transform.rotation, _target.rotation* Quaternion.Euler(rotOffset), _smoothRot);
                }
            }
        }
    }
}
