/*
 * Shows the no-access overlay object when Access gets false, and hides it when Access gets true.
 */
using UnityEngine;

namespace SolriBex.Viewer
{
    public class UIAdminMenuSection : MonoBehaviour
    {
        [Header("==== Global Info ====")]
        [SerializeField]
        private GameObject goNoAccess;

        public void Access(bool state)
        {
            goNoAccess.SetActive(!state);
        }
    }
}
