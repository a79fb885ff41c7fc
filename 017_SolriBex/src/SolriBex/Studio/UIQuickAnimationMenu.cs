/*
 * Forwards the quick-animation menu's open, close and tooltip-close buttons and its show-active
 * toggle to Action fields once Initialize has hooked them up. The owner assigns handlers to those
 * fields, and the menu itself keeps no state.
 */
#nullable enable
using UnityEngine;
using UnityEngine.UI;
using System;

namespace SolriBex.Studio
{
    public class UIQuickAnimationMenu : MonoBehaviour
    {
        public Action OnOpen;

        public Action OnClose;

        public Action OnCloseTooltip;

        public Action<bool> OnShowActiveChanged;

        [SerializeField]
        private Button btnOpen;

        [SerializeField]
        private Button btnClose;

        [SerializeField]
        private Toggle toggleShowActive;

        [SerializeField]
        private Button btnCloseTooltip;

        [SerializeField]
        private Transform tooltip;

        /// <summary>
        /// Listeners are appended rather than replaced, so this should run once per instance. The
        /// lambdas read the Action fields at click time, so handlers assigned after Initialize are
        /// still reached.
        /// </summary>
        public void Initialize()
        {
            btnOpen.onClick.AddListener(() =>
            {
                OnOpen?.Invoke();
            });

            btnClose.onClick.AddListener(() =>
            {
                OnClose?.Invoke();
            });

            btnCloseTooltip.onClick.AddListener(() =>
            {
                OnCloseTooltip?.Invoke();
            });
            
            toggleShowActive.onValueChanged.AddListener((value) =>
            {
                OnShowActiveChanged?.Invoke(value);
            });
        }
    }
}
