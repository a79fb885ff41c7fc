// Stand-in for MintzuWorks' BoneRelaxer: the component that holds a rig's twist solvers (plain: nothing is solved).
using RootMotion.FinalIK;
using UnityEngine;

namespace MintzuWorks
{
    public class BoneRelaxer : MonoBehaviour
    {
        public TwistSolver[] twistSolvers = new TwistSolver[0];

        public void SetTwisters(TwistSolver[] twisters) => twistSolvers = twisters;
    }
}
