/*
 * Shows the build's environment and version in a label. On the staging environment only, it also
 * shows a banner whose text scrolls sideways on a loop.
 */
using System.Collections.Generic;
using MEC;
using TMPro;
using UnityEngine;
using SolriBex.EnvironmentManagement;

namespace SolriBex.Studio
{
    public class UIVersionBanner : MonoBehaviour
    {
        [SerializeField] private GameObject bannerGameObject;
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private TextMeshProUGUI versionText;
        [SerializeField] private float speed;
        [SerializeField] private float to = 50;

        private void Start()
        {
            var env = EnvironmentManager.CurrentEnvironment.environmentName;
            // "production" is shortened to "prod" before being put into the version label.
            if (env == "production")
            {
                env = "prod";
            }

            versionText.SetText($"{env}MAC_2.0.9.8.Livestream".ToUpper());
            // Every environment other than "staging" hides the banner and skips the scroll
            // coroutine.
            if (env != "staging")
            {
                bannerGameObject.SetActive(false);
                return;
            }
            
            // CancelWith ties the endless coroutine to this GameObject, so it stops when the
            // object is destroyed or disabled.
            Timing.RunCoroutine(SlideRoutine().CancelWith(gameObject));
            text.SetText($"===STAGING 2.0.9.8.Livestream===");
        }

        private IEnumerator<float> SlideRoutine()
        {
            // The left margin sweeps from -to up to to and then wraps; with to 50 and speed 100
            // one pass covers 100 units in about one second.
            var startX = -to;
            while (true)
            {
                startX += Timing.DeltaTime * speed;
                text.margin = new Vector4(startX, 0, 0, 0);
                yield return Timing.WaitForOneFrame;

                if (startX >= to)
                {
                    startX = -to;
                }
            }
        }
    }
}
