/*
 * Holds a root bone reference set in the Inspector. GetChildBones walks a transform's hierarchy
 * depth-first, adding each node before its children, so a parent always precedes its descendants.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Loyalty
{
    public class BoneDebuggerSetup : MonoBehaviour
    {
        public Transform rootBone; // Assign the "root_tr" bone in the Inspector
        
        void Start()
        {
        }


        public void AddBones()
        {
        }

        // Recursive function to gather child bones
        private void GetChildBones(Transform parent, List<Transform> boneTransforms)
        {
            // A null start adds nothing to the list.
            if (parent == null)
            {
                return;
            }

            boneTransforms.Add(parent);

            foreach (Transform child in parent)
            {
                GetChildBones(child, boneTransforms);
            }
        }
    }
}
