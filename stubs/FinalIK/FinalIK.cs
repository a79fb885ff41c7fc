// Stand-in for Final IK (RootMotion.FinalIK): the IK components and solvers the project sets up; they hold their references and weights and solve nothing.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    /// <summary>The bones of a biped, as a full-body IK is set up from them.</summary>
    [Serializable]
    public class BipedReferences
    {
        public Transform root;
        public Transform pelvis;
        public Transform leftThigh;
        public Transform leftCalf;
        public Transform leftFoot;
        public Transform rightThigh;
        public Transform rightCalf;
        public Transform rightFoot;
        public Transform leftUpperArm;
        public Transform leftForearm;
        public Transform leftHand;
        public Transform rightUpperArm;
        public Transform rightForearm;
        public Transform rightHand;
        public Transform head;
        public Transform[] spine = new Transform[0];
    }

    /// <summary>One limb chain of the full-body solver: how hard it pulls the body and how far it reaches.</summary>
    [Serializable]
    public class FBIKChain
    {
        public float pull = 1f;
        public float reach;
    }

    /// <summary>How much the solved limb is mapped back onto the bones.</summary>
    [Serializable]
    public class IKMappingLimb
    {
        public float weight = 1f;
    }

    [Serializable]
    public class IKSolverFullBodyBiped
    {
        public Transform rootNode;
        public FBIKChain leftArmChain = new FBIKChain();
        public FBIKChain rightArmChain = new FBIKChain();
        public IKMappingLimb leftArmMapping = new IKMappingLimb();
        public IKMappingLimb rightArmMapping = new IKMappingLimb();
    }

    public class FullBodyBipedIK : MonoBehaviour
    {
        public BipedReferences references = new BipedReferences();
        public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();

        /// <summary>Sets the solver up again from the references: its chains and mappings start from their defaults, its root node stays.</summary>
        public void Reinitiate()
        {
            var rootNode = solver.rootNode;
            solver = new IKSolverFullBodyBiped { rootNode = rootNode };
        }
    }

    /// <summary>Turns the head and bends the spine of a full-body IK toward the head's target.</summary>
    public class FBBIKHeadEffector : MonoBehaviour
    {
        [Serializable]
        public class BendBone
        {
            public Transform transform;
        }

        public FullBodyBipedIK ik;
        public BendBone[] bendBones = new BendBone[0];
        public Transform[] CCDBones = new Transform[0];
    }

    [Serializable]
    public class IKSolverLimb
    {
        public Transform target;
        public float IKPositionWeight = 1f;
    }

    /// <summary>Three-bone limb IK reaching for solver.target.</summary>
    public class LimbIK : MonoBehaviour
    {
        public IKSolverLimb solver = new IKSolverLimb();
    }

    /// <summary>Spreads a bone's twist between its parent and children.</summary>
    [Serializable]
    public class TwistSolver
    {
        public Transform transform;
        public Transform parent;
        public Transform[] children = new Transform[0];
        public float weight = 1f;
        public float parentChildCrossfade = 0.5f;
        public float twistAngleOffset;
    }
}
