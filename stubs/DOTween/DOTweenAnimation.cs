// Stand-in for DOTween Pro's DOTweenAnimation component: one tween set up on the object, played forwards or backwards on demand.
using UnityEngine;
using UnityEngine.Events;

namespace DG.Tweening
{
    /// <summary>What a DOTweenAnimation tweens on its target.</summary>
    public enum DOTweenAnimationType { None, Move, LocalMove, AnchorPos, Scale, Fade }

    /// <summary>
    /// Tweens its target (a Transform, RectTransform or CanvasGroup; its own when unset) from the value the target has
    /// when the tween is made to the end value. Made on Start when autoPlay is set, else on the first DOPlayForward.
    /// </summary>
    public class DOTweenAnimation : MonoBehaviour
    {
        public DOTweenAnimationType animationType;
        public Component target;
        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        public float endValueFloat;
        public Vector3 endValueV3;
        public bool autoPlay = true;
        public bool autoKill = true;
        public UnityEvent onComplete = new UnityEvent();

        private Tween tween;

        private void Start()
        {
            if (autoPlay) DOPlayForward();
        }

        private Tween CreateTween()
        {
            Tween made;
            switch (animationType)
            {
                case DOTweenAnimationType.Move:
                {
                    var t = target as Transform ?? transform;
                    made = DOTween.To(() => t.position, x => t.position = x, endValueV3, duration).SetTarget(t);
                    break;
                }
                case DOTweenAnimationType.LocalMove:
                {
                    var t = target as Transform ?? transform;
                    made = DOTween.To(() => t.localPosition, x => t.localPosition = x, endValueV3, duration).SetTarget(t);
                    break;
                }
                case DOTweenAnimationType.AnchorPos:
                {
                    var t = target as RectTransform ?? GetComponent<RectTransform>();
                    if (t == null) return null;
                    made = DOTween.To(() => t.anchoredPosition, x => t.anchoredPosition = x, (Vector2)endValueV3, duration).SetTarget(t);
                    break;
                }
                case DOTweenAnimationType.Scale:
                {
                    var t = target as Transform ?? transform;
                    made = DOTween.To(() => t.localScale, x => t.localScale = x, endValueV3, duration).SetTarget(t);
                    break;
                }
                case DOTweenAnimationType.Fade:
                {
                    var g = target as CanvasGroup ?? GetComponent<CanvasGroup>();
                    if (g == null) return null;
                    made = g.DOFade(endValueFloat, duration);
                    break;
                }
                default:
                    return null;
            }
            made.delay = delay;
            made.autoKill = autoKill;
            made.SetEase(easeType).OnComplete(() => onComplete.Invoke());
            return made;
        }

        /// <summary>Plays the tween towards its end (making it first if needed).</summary>
        public void DOPlayForward()
        {
            if (tween == null || !tween.IsActive()) tween = CreateTween();
            tween?.Play(true);
        }

        /// <summary>Plays the tween back towards its start.</summary>
        public void DOPlayBackwards()
        {
            if (tween != null && tween.IsActive()) tween.Play(false);
        }
    }
}
