/*
 * Collects every VelreLinUtilityRuntimeBase on this GameObject and its children, then prepares
 * each one in turn. For each, it fills up to two transform slots using the host's callbacks,
 * choosing the lookup key from the serialized insert types, and then calls the utility's own Init.
 */
using System;
using VelreLin.Utility.Runtime;
using UnityEngine;

namespace Viewer.Utility.Runtime
{
    /// <summary>
    /// Prepares every VelreLinUtilityRuntimeBase under this object; the host must assign
    /// OnGetTransform1/OnGetTransform2 before Init when the matching insert type is set.
    /// </summary>
    public class VelreLinUtilityRuntimeBaseControl : MonoBehaviour
    {
        public enum InsertType
        {
            /// <summary>
            /// None leaves that slot's transform unset.
            /// </summary>
            None,

            Loc_Body_A,
            Loc_Head_A,
            Loc_Neck_A,
        }

        public Func<InsertType, Transform> OnGetTransform1;
        public Func<InsertType, Transform> OnGetTransform2;

        [SerializeField] private InsertType insertToTransform1;
        [SerializeField] private InsertType insertToTransform2;

        public void Init()
        {
            // Passing true also collects components on inactive children.
            var all = gameObject.GetComponentsInChildren<VelreLinUtilityRuntimeBase>(true);
            foreach (var baseControl in all)
            {
                InitUtility(baseControl);
            }
        }

        private void InitUtility(VelreLinUtilityRuntimeBase utility)
        {
            if (insertToTransform1 != InsertType.None)
            {
                // The callback runs once per utility, so each utility gets its own lookup result.
                utility.SetTransform1(OnGetTransform1.Invoke(insertToTransform1));
            }

            if (insertToTransform2 != InsertType.None)
            {
                utility.SetTransform2(OnGetTransform2.Invoke(insertToTransform2));
            }

            // Init runs only after both slots have been filled.
            utility.Init();
        }
    }
}
