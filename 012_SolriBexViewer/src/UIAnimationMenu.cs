/*
 * Init and Reset are empty; Unity's editor also calls Reset.
 */
using TMPro;
using UnityEngine;

namespace SolriBex.Viewer
{
    public class UIAnimationMenu : MonoBehaviour
    {
        public void Init() { }
        public void Reset() { }
    }
}
