/*
 * Gives an avatar's tracked head, hands and elbow-bend transforms their per-part offsets. Init
 * stores the offset data and the five target transforms taken from the avatar references, then
 * passes each target its matching offset entry through SetData.
 */
using SolriBex.Studio;
using UnityEngine;

namespace SolriBex.Dojo
{
    public class AvatarOffsetManager : MonoBehaviour
    {
        [SerializeField]
        private CharacterOffsetData _characterOffsetData;
        [SerializeField]
        private TransferTargetTransform _head;
        [Space]
        [SerializeField]
        private TransferTargetTransform _leftHand;
        [SerializeField]
        private TransferTargetTransform _rightHand;
        [SerializeField]
        private TransferTargetTransform _leftHandBend;
        [SerializeField]
        private TransferTargetTransform _rightHandBend;

        /// <summary>
        /// Both arguments are dereferenced without a check, so both must be non-null. The targets
        /// are replaced before SetData runs, so the offsets go to the transforms passed in here
        /// rather than to ones set in the Inspector. The hand-bend targets receive the elbow offset
        /// entries.
        /// </summary>
        public void Init(CharacterOffsetData characterOffsetData, AvatarReff avatarReff)
        {
            _characterOffsetData = characterOffsetData;
            _head = avatarReff.head;
            _leftHand = avatarReff.leftHand;
            _rightHand = avatarReff.rightHand;
            _leftHandBend = avatarReff.leftHandBend;
            _rightHandBend = avatarReff.rightHandBend;
            _head.SetData(_characterOffsetData.headOffsetData);
            _leftHand.SetData(_characterOffsetData.leftHandOffsetData);
            _rightHand.SetData(_characterOffsetData.rightHandOffsetData);
            _leftHandBend.SetData(_characterOffsetData.leftElbowOffsetData);
            _rightHandBend.SetData(_characterOffsetData.rightElbowOffsetData);
        }
    }
}
