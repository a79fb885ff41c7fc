/*
 * Hides a banner for good once its close button is clicked, remembering that in PlayerPrefs under
 * "Banner" plus bannerId.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UIBanner : MonoBehaviour
    {
        [SerializeField] private string bannerId;
        [SerializeField] private Button closeButton;

        private void Awake()
        {
            // Checked in Awake, so a banner closed in an earlier session never shows and never
            // gets a listener.
            if (PlayerPrefs.HasKey("Banner" + bannerId))
            {
                gameObject.SetActive(false);
                return;
            }

            closeButton.onClick.AddListener(() =>
            {
                PlayerPrefs.SetInt("Banner" + bannerId, 1);
                PlayerPrefs.Save();
                gameObject.SetActive(false);
            });
        }
    }
}
