/*
 * Turns a serialized Spout sender on or off by enabling or disabling its component.
 */
using Klak.Spout;
using UnityEngine;

namespace Loyalty
{
    public class SpoutManager : MonoBehaviour
    {
        [SerializeField]
        private SpoutSender sender;

        public void SetSenderState(bool state)
        {
            sender.enabled = state;
        }
    }
}
