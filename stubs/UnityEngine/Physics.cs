// Stand-in for the Unity engine's physics: bodies and joints hold their values; nothing is simulated.
using System;

namespace UnityEngine
{
    public partial class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }

    public partial class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
    }
}
