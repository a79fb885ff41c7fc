/*
 * Drives per-finger Animator layer weights from the bend values of a left and a right HandPuppet.
 * Awake looks up the ten finger layers by name on the Animator found on the same GameObject.
 * Puppets arrive later through SetHandPuppet. Each Update reads every finger's current layer
 * weight and works out a target from the puppet's bend value, using thresholds that differ by
 * finger and side. It then eases the layer toward that target, so weights change over several
 * frames instead of jumping.
 */
using Tracking4All;
using UnityEngine;

namespace SolriBex.Studio
{
    public class AvatarHandSolver : MonoBehaviour
    {
        /// <summary>
        /// Sets the easing rate for the left hand only; the right-hand block uses a fixed rate of
        /// 10 and ignores this value.
        /// </summary>
        [SerializeField] private float _smoothingValue = 10;
        public float SmoothingValue
        {
            get { return _smoothingValue; }
            set { _smoothingValue = value; }
        }

        /// <summary>
        /// Taken from the same GameObject in Awake, so an Animator must be attached there before
        /// any Update runs.
        /// </summary>
        private Animator _animator;

        int _thumbLeftLayerIndex;
        int _indexLeftLayerIndex;
        int _middleLeftLayerIndex;
        int _ringLeftLayerIndex;
        int _pinkyLeftLayerIndex;
     
        int _thumbRightLayerIndex;
        int _indexRightLayerIndex;
        int _middleRightLayerIndex;
        int _ringRightLayerIndex;
        int _pinkyRightLayerIndex;

        private HandPuppet _rightHandPuppet;
        private HandPuppet _leftHandPuppet;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
            
            // Layer names must match the Animator Controller exactly; GetLayerIndex returns -1 for
            // a name it does not find.
            _thumbLeftLayerIndex = _animator.GetLayerIndex("ThumbLeft");
            _indexLeftLayerIndex = _animator.GetLayerIndex("IndexLeft");
            _middleLeftLayerIndex = _animator.GetLayerIndex("MiddleLeft");
            _ringLeftLayerIndex = _animator.GetLayerIndex("RingLeft");
            _pinkyLeftLayerIndex = _animator.GetLayerIndex("PinkyLeft");
            
            _thumbRightLayerIndex = _animator.GetLayerIndex("ThumbRight");
            _indexRightLayerIndex = _animator.GetLayerIndex("IndexRight");
            _middleRightLayerIndex = _animator.GetLayerIndex("MiddleRight");
            _ringRightLayerIndex = _animator.GetLayerIndex("RingRight");
            _pinkyRightLayerIndex = _animator.GetLayerIndex("PinkyRight");
        }

        /// <summary>
        /// Either puppet may be null; a null side is skipped in Update and its finger layers keep
        /// their last weights.
        /// </summary>
        internal void SetHandPuppet(HandPuppet rightHandPuppet, HandPuppet leftHandPuppet)
        {
            _rightHandPuppet = rightHandPuppet;
            _leftHandPuppet = leftHandPuppet;
        }

        void Update()
        {
            if (_leftHandPuppet != null)
            {
                // Every finger follows the same pattern: read the current weight, pick a target,
                // then Lerp by deltaTime times the rate. With current 0, target 0.8, deltaTime
                // 0.016 and rate 10, t is 0.16 and the new weight is 0.128.
                var thumbCurrentWeight = _animator.GetLayerWeight(_thumbLeftLayerIndex);
                // The thumb works the opposite way to the other fingers: above 0.35 it snaps to
                // full weight 1, and below that it passes the raw bend through.
                var thumbWeight = _leftHandPuppet.ThumbBendWeight > 0.35f ? 1 : _leftHandPuppet.ThumbBendWeight;
                var thumbResult = Mathf.Lerp(thumbCurrentWeight, thumbWeight, Time.deltaTime * _smoothingValue);
                _animator.SetLayerWeight(_thumbLeftLayerIndex, thumbResult);

                var indexCurrentWeight = _animator.GetLayerWeight(_indexLeftLayerIndex);
                // Bends under 0.2 count as a straight finger (weight 0), which keeps small
                // tracking noise from curling the index.
                var indexWeight = _leftHandPuppet.IndexBendWeight < 0.2f ? 0 : _leftHandPuppet.IndexBendWeight;
                var indexResult = Mathf.Lerp(indexCurrentWeight, indexWeight, Time.deltaTime * _smoothingValue);
                _animator.SetLayerWeight(_indexLeftLayerIndex, indexResult);
                
                var middleCurrentWeight = _animator.GetLayerWeight(_middleLeftLayerIndex);
                // The middle and pinky dead zones are 0.4 and the ring's is 0.3, on both hands.
                var middleWeight = _leftHandPuppet.MiddleBendWeight < 0.4f ? 0 : _leftHandPuppet.MiddleBendWeight;
                var middleResult = Mathf.Lerp(middleCurrentWeight, middleWeight, Time.deltaTime * _smoothingValue);
                _animator.SetLayerWeight(_middleLeftLayerIndex, middleResult);
                
                var ringCurrentWeight = _animator.GetLayerWeight(_ringLeftLayerIndex);
                var ringWeight = _leftHandPuppet.RingBendWeight < 0.3f ? 0 : _leftHandPuppet.RingBendWeight;
                var ringResult = Mathf.Lerp(ringCurrentWeight, ringWeight, Time.deltaTime * _smoothingValue);
                _animator.SetLayerWeight(_ringLeftLayerIndex, ringResult);
                
                var pinkyCurrentWeight = _animator.GetLayerWeight(_pinkyLeftLayerIndex);
                var pinkyWeight = _leftHandPuppet.PinkyBendWeight < 0.4f ? 0 : _leftHandPuppet.PinkyBendWeight;
                var pinkyResult = Mathf.Lerp(pinkyCurrentWeight, pinkyWeight, Time.deltaTime * _smoothingValue);
                _animator.SetLayerWeight(_pinkyLeftLayerIndex, pinkyResult);
            }
            
            if (_rightHandPuppet != null)
            {
                var thumbCurrentWeight = _animator.GetLayerWeight(_thumbRightLayerIndex);
                // The right thumb saturates above 0.4 instead of the left's 0.35.
                var thumbWeight = _rightHandPuppet.ThumbBendWeight > 0.4f ? 1 : _rightHandPuppet.ThumbBendWeight;
                var thumbResult = Mathf.Lerp(thumbCurrentWeight, thumbWeight, Time.deltaTime * 10);
                _animator.SetLayerWeight(_thumbRightLayerIndex, thumbResult);

                var indexCurrentWeight = _animator.GetLayerWeight(_indexRightLayerIndex);
                // The right index has no dead zone, so any bend value is passed through unchanged.
                var indexWeight = _rightHandPuppet.IndexBendWeight;
                var indexResult = Mathf.Lerp(indexCurrentWeight, indexWeight, Time.deltaTime * 10);
                _animator.SetLayerWeight(_indexRightLayerIndex, indexResult);
                
                var middleCurrentWeight = _animator.GetLayerWeight(_middleRightLayerIndex);
                var middleWeight = _rightHandPuppet.MiddleBendWeight < 0.4f ? 0 : _rightHandPuppet.MiddleBendWeight;
                var middleResult = Mathf.Lerp(middleCurrentWeight, middleWeight, Time.deltaTime * 10);
                _animator.SetLayerWeight(_middleRightLayerIndex, middleResult);
                
                var ringCurrentWeight = _animator.GetLayerWeight(_ringRightLayerIndex);
                var ringWeight = _rightHandPuppet.RingBendWeight < 0.3f ? 0 : _rightHandPuppet.RingBendWeight;
                var ringResult = Mathf.Lerp(ringCurrentWeight, ringWeight, Time.deltaTime * 10);
                _animator.SetLayerWeight(_ringRightLayerIndex, ringResult);
                
                var pinkyCurrentWeight = _animator.GetLayerWeight(_pinkyRightLayerIndex);
                var pinkyWeight = _rightHandPuppet.PinkyBendWeight < 0.4f ? 0 : _rightHandPuppet.PinkyBendWeight;
                var pinkyResult = Mathf.Lerp(pinkyCurrentWeight, pinkyWeight, Time.deltaTime * 10);
                _animator.SetLayerWeight(_pinkyRightLayerIndex, pinkyResult);
            }
        }
    }
}
