using UnityEngine;
using UnityEngine.EventSystems;

namespace SolriBex.Studio
{
// Attach this script to your tooltip trigger object.
    public class UITooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [Tooltip("The GameObject to show/hide as tooltip.")]
        public GameObject targetTooltip;

        private void Start()
        {
            // Ensure tooltip is hidden at start.
            if (targetTooltip != null)
                targetTooltip.SetActive(false);
        }

        /// <summary>
        /// The tooltip appears and disappears immediately, with no delay. An unassigned target
        /// makes every handler here a no-op.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (targetTooltip != null)
                targetTooltip.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (targetTooltip != null)
                targetTooltip.SetActive(false);
        }

        // In case the object gets disabled, hide the tooltip.
        void OnDisable()
        {
            if (targetTooltip != null)
                targetTooltip.SetActive(false);
        }
    }
}
