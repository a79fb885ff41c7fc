/*
 * Shows or hides a dialog by switching its game object on or off, and subclasses may override
 * this.
 */
using UnityEngine;

namespace SolriBex.Viewer
{
    public class UIDialog : MonoBehaviour
    {
        

        public virtual void State(bool state)
        {
            gameObject.SetActive(state);
        }
    }
}
