// Stand-in for KlakSpout's SpoutSender: no Spout here; the component only holds its enabled state.
using UnityEngine;

namespace Klak.Spout
{
    public class SpoutSender : MonoBehaviour
    {
    }
}
