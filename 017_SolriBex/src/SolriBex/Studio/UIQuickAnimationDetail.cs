/*
 * Relays one quick-animation entry's preview button, hotkey button and active toggle to public
 * Action fields, so an owner subscribes to those fields rather than to the Unity controls.
 */
#nullable enable
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UIQuickAnimationDetail : MonoBehaviour
    {

        public Action OnPreview;

        public Action OnChangeHotkey;

        public Action<bool> OnToggleActive;

        [SerializeField]
        private Button btnPreview;

        [SerializeField]
        private Button btnChangeHotkey;

        [SerializeField]
        private Toggle toggleActive;

        /// <summary>
        /// Listeners are appended, so this should run once: a second call makes each click invoke
        /// the owner's handler twice. The null-conditional invoke lets clicks pass harmlessly while
        /// no handler is assigned.
        /// </summary>
        public void Initialize()
        {
            btnPreview.onClick.AddListener(() =>
            {
                OnPreview?.Invoke();
            });

            btnChangeHotkey.onClick.AddListener(() =>
            {
                OnChangeHotkey?.Invoke();
            });
            
            toggleActive.onValueChanged.AddListener((value) =>
            {
                OnToggleActive?.Invoke(value);
            });
        }
    }
}
