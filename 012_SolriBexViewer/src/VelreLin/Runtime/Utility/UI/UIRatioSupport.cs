/*
 * Holds inspector references to a desktop root object and a smartphone ratio root object; Init has
 * an empty body.
 */
using UnityEngine;

namespace VelreLin.Runtime.Utility.UI
{
    public class UIRatioSupport : MonoBehaviour
    {
        
        [Header("=== Platorm Support ===")]
        [SerializeField]
        private GameObject desktopRatioRoot;
        [SerializeField]
        private GameObject smartphonRatioRoot;
        public void Init() {}
    }
}
