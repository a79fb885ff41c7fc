/*
 * Drives a single TextMeshPro subtitle label, and every method logs an error and does nothing when
 * the label is unassigned. Text and visibility are separate: ShowSubtitle and HideSubtitle only
 * set the text, with null or empty text clearing it, while SetSubtitleVisibility activates or
 * deactivates the label's parent object. Initialize clears the text and hides that parent.
 */
using TMPro;
using UnityEngine;

namespace SolriBex.Dojo.UI
{
    public class UISubtitle : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI subtitleText;

        public void Initialize()
        {
            if (subtitleText == null)
            {
                Debug.LogError("Subtitle TextMeshProUGUI is not assigned in the inspector.");
                return;
            }

            HideSubtitle();
            SetSubtitleVisibility(false);
        }

        public void ShowSubtitle(string text)
        {
            if (subtitleText == null)
            {
                Debug.LogError("Subtitle TextMeshProUGUI is not assigned in the inspector.");
                return;
            }

            if (string.IsNullOrEmpty(text))
            {
                HideSubtitle();
                return;
            }

            subtitleText.text = text;
        }

        public void HideSubtitle()
        {
            if (subtitleText == null)
            {
                Debug.LogError("Subtitle TextMeshProUGUI is not assigned in the inspector.");
                return;
            }

            subtitleText.text = string.Empty;
        }

        public void SetSubtitleVisibility(bool isVisible)
        {
            if (subtitleText == null)
            {
                Debug.LogError("Subtitle TextMeshProUGUI is not assigned in the inspector.");
                return;
            }

            // The parent, not the label, is toggled, so the label must sit under a container
            // object.
            subtitleText.transform.parent.gameObject.SetActive(isVisible);
        }
    }
}
