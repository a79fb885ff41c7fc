/*
 * Holds two Transform references, set through virtual setters that subclasses may override, and
 * logs each Init and assignment under the object's name.
 */
using UnityEngine;

namespace VelreLin.Utility.Runtime
{
    public class VelreLinUtilityRuntimeBase : MonoBehaviour
    {
        [Header("===== Runtime Debug ONLY =====")]
        [SerializeField] private Transform transform1;
        [SerializeField] private Transform transform2;
        
        public virtual void Init() => Debug.Log(name + ".Init()");
        /// <summary>
        /// Unity's bool test treats destroyed Transforms as null, so "null" is logged; the object
        /// cast gives both branches one type.
        /// </summary>
        public virtual void SetTransform1(Transform tr) { Debug.Log(name + ".SetTransform1(" + (tr ? (object)tr : "null") + ")"); transform1 = tr; }
        public virtual void SetTransform2(Transform tr) { Debug.Log(name + ".SetTransform2(" + (tr ? (object)tr : "null") + ")"); transform2 = tr; }
    }
}
