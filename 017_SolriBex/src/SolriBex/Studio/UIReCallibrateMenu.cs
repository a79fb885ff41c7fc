/*
 * Starts landmark recalibration on the scene's PosePuppet when the recalibrate button is pressed.
 */
#nullable enable
using Tracking4All;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UIReCallibrateMenu : MonoBehaviour
    {
        [SerializeField]
        private Button btnReCallibrate;

        private PosePuppet _posePuppet;

        /// <summary>
        /// SetTargetAvatar must have run first, because _posePuppet stays null until then.
        /// </summary>
        private void OnReCallibrate()
        {
            _posePuppet.RecalibrateLandmarks();
        }

        public void Initialize()
        {
            btnReCallibrate.onClick.AddListener(OnReCallibrate);
        }

        internal void SetTargetAvatar(CharacterEntity currentEntity)
        {
            // The true argument includes inactive objects in the search, so a puppet whose
            // GameObject is disabled is still found.
            _posePuppet = FindObjectOfType<PosePuppet>(true);
        }
    }
}
