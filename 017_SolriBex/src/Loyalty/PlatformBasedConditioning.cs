/*
 * Adjusts UI by platform. DeactivateByPlatform hides its GameObject at Start unless the running
 * platform is listed. PlatformBasedText writes its mac string into a TextMeshProUGUI on the same
 * object at Start, whatever the platform.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

namespace Loyalty
{
    public class DeactivateByPlatform : MonoBehaviour
    {
        [SerializeField]
        private List<RuntimePlatform> allowedPlatforms;

        void Start()
        {
            // An empty list hides the object on every platform.
            if (!allowedPlatforms.Contains(Application.platform))
            {
                // Set the GameObject to inactive if the device's platform is not in the allowed list
                gameObject.SetActive(false);
            }
        }
    }

    public class PlatformBasedText : MonoBehaviour
    {
        [SerializeField] private string windows = "";
        [SerializeField] private string mac = "";

        void Start()
        {
            var manager = GetComponent<TextMeshProUGUI>();

            if (manager)
            {
                manager.text = mac;
            }
        }
    }
}
