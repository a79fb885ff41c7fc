/*
 * Fades a FinalIK limb solver's position weight in and out based on how far its target sits from
 * its parent. Update eases toward full weight when that distance reaches _limit and toward zero
 * when it is below it.
 */
using RootMotion.FinalIK;
using UnityEngine;

namespace SolriBex.Studio
{
    public class LimbIKController : MonoBehaviour
    {
        [SerializeField] private float _limit = 1;
        [SerializeField] private float _speedSmooth = 10;
        
        private LimbIK _limbIK;

        [SerializeField] float _magnitude;

        private void Start()
        {
            _limbIK = GetComponent<LimbIK>();
        }

        private void Update()
        {
            if (_limbIK == null) return;

            _magnitude = _limbIK.solver.target.localPosition.magnitude;
            // Example: with _limit 1, a target 0.8 units out gives weight 0 and one 1.2 units out
            // gives weight 1.
            var targetWeight = _magnitude < _limit ? 0 : 1;
            // Blending back to 0 runs at 35% of the blend-in rate, so the limb leaves IK more
            // slowly than it enters.
            var speed = targetWeight == 1 ? _speedSmooth : _speedSmooth * 0.35f;
            _limbIK.solver.IKPositionWeight = Mathf.Lerp(_limbIK.solver.IKPositionWeight, targetWeight, Time.deltaTime * speed);
        }
    }
}
