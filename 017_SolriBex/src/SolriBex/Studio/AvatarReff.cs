/*
 * Holds inspector references to an avatar's wrist bones and to its follow components for the head,
 * pelvis, hands and hand bends, so other code can reach them from one place.
 */
using UnityEngine;

namespace SolriBex.Studio
{
    public class AvatarReff : MonoBehaviour
    {
        public Transform leftWrist;
        public Transform rightWrist;
        public TransferTargetTransform head;
        public TransferTargetTransform pelvis;
        
        [Space]
        public TransferTargetTransform leftHand;
        public TransferTargetTransform rightHand;
        public TransferTargetTransform leftHandBend;
        public TransferTargetTransform rightHandBend;
    }
}
