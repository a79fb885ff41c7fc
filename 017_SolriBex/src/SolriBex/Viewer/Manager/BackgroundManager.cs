/*
 * Places a background object under a configured parent, remembers it as the current background,
 * and lets callers destroy it, read the parent, or show and hide the whole parent. UI backgrounds
 * are stretched to fill the parent, while other objects are reparented and passed to the Reset
 * extension.
 */
using VelreLin.Extension;
using UnityEngine;

namespace SolriBex.Viewer.Manager
{
    public class BackgroundManager : MonoBehaviour
    {
        [SerializeField] Transform trParent = null;

        /// <summary>
        /// Holds only the most recent object from Set. Earlier ones stay under the parent, and
        /// Clear no longer reaches them.
        /// </summary>
        GameObject goBackground = null;

        //--- Background Service ------

        public void Set(GameObject go)
        {
            // Clean up clone keyword in object's name.
            go.name = go.name.Replace("(Clone)", "");

            // Store object as current background top.
            goBackground = go;

            RectTransform rt = go.GetComponent<RectTransform>();
            if (rt)
            {
                Debug.Log("Background as UI: "+ go.name);
                rt.SetParent(trParent);
                rt.Reset();
                // Anchoring at the parent's corners with zero offsets makes the rect cover the
                // parent exactly.
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.offsetMin = Vector2.zero;
                rt.offsetMax = Vector2.zero;
            }
            else
            {
                go.transform.parent = trParent;
                go.transform.Reset();
            }
        }

        public GameObject GetRoot()
        {
            return trParent.gameObject;
        }

        /// <summary>
        /// All NFT background clear up.
        /// </summary>
        public void Clear()
        {
            if (!goBackground) return;
            Destroy(goBackground);            
        }

        public void Visibility(bool state)
        {
            trParent.gameObject.SetActive(state);
        }

        public void SelectInScene()
        {
            Debug.Log("Editor Feature only.");
        }
    }
}
