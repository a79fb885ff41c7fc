/*
 * Animates a panel in or out by fading its CanvasGroup, scaling its transform and tweening its
 * height over one shared duration. The panel's content fitter and layout group are switched off
 * while it hides and are only restored after a show finishes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TheraBytes.BetterUi;

namespace SolriBex.Studio
{
    public class UIReactiveHide : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private RectTransform rectTransform;

        [SerializeField]
        private BetterContentFitter contentFitter;

        [SerializeField]
        private VerticalLayoutGroup layoutGroup;

        [SerializeField]
        private float duration;

        private Vector2 _sizeDelta;

        private void Awake()
        {
            // The width is captured once here and reused by every ShowDelay call, so only the
            // height animates. Awake must run before ShowDelay.
            _sizeDelta = rectTransform.sizeDelta;
        }

        public void ShowDelay(bool isActive)
        {
            canvasGroup.DOFade(isActive ? 1 : 0, duration)
                .SetEase(Ease.InOutQuad);

            var scaleTween = transform.DOScale(isActive ? 1 : 0, duration)
                .SetEase(Ease.InOutQuad);

            // Target heights are fixed whatever the content: showing grows the rect to 200 units
            // tall, and hiding collapses it to 0.
            int y = isActive ? 200 : 0;

            Debug.Log("y: " + y);

            rectTransform.DOSizeDelta(new Vector2(_sizeDelta.x, y), duration)
                .SetEase(Ease.InOutQuad);

            // When hiding, the fitter and layout group are disabled as the scale tween starts.
            // When showing, they keep their current state until completion, where both cases set
            // them to isActive, so a show ends with them enabled.
            if (!isActive)
            {
                scaleTween.OnStart(() =>
                {
                    contentFitter.enabled = isActive;
                    layoutGroup.enabled = isActive;
                });
            }

            scaleTween.OnComplete(() =>
            {
                contentFitter.enabled = isActive;
                layoutGroup.enabled = isActive;
            });

        }
    }
}
