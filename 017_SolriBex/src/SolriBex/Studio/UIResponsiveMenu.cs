/*
 * Base for menus shown and hidden through a CanvasGroup. Initialize starts the menu hidden and
 * collects the DOTweenAnimation components on this GameObject. ShowMenu plays them forward and
 * HideMenu plays them backward; when there are none, both set alpha directly. Subclasses override
 * these methods and call the base versions.
 */
#nullable enable
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{

    public class UIResponsiveMenu: MonoBehaviour
    {
        [SerializeField]
        [Range(0f, 1f)]
        protected float matchValue;

        [SerializeField]
        protected CanvasGroup canvasGroup;
        protected DOTweenAnimation[] _tweenAnimations;
        protected CanvasScaler _scaler;
        protected float _originalMatch;
        protected bool _isHide;
        public bool IsHide => _isHide;

        /// <summary>
        /// This must run before ShowMenu or HideMenu for the tweens to be used. Until then
        /// _tweenAnimations is null and both methods fall back to snapping alpha.
        /// </summary>
        public virtual void Initialize()
        {
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            _scaler = GetComponentInParent<CanvasScaler>();
            _tweenAnimations = GetComponents<DOTweenAnimation>();
        }

        /// <summary>
        /// Interaction is enabled at once, before any fade-in completes, so the menu accepts input
        /// while it is still appearing.
        /// </summary>
        public virtual void ShowMenu()
        {
            canvasGroup.gameObject.SetActive(true);
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;

            if (_tweenAnimations == null || _tweenAnimations.Length == 0)
                canvasGroup.alpha = 1f;
            else
                for (int i = 0; i < _tweenAnimations.Length; i++)
                    _tweenAnimations[i].DOPlayForward();
        }

        /// <summary>
        /// Unlike ShowMenu, this leaves the GameObject active. Only alpha, interactivity and
        /// raycast blocking change.
        /// </summary>
        public virtual void HideMenu()
        {
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;

            if (_tweenAnimations == null || _tweenAnimations.Length == 0)
                canvasGroup.alpha = 0f;
            else
                for (int i = 0; i < _tweenAnimations.Length; i++)
                    _tweenAnimations[i].DOPlayBackwards();   
        }

        protected void OnRectTransformDimensionsChange()
        {
        }
    }
}
