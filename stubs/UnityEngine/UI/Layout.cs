// Stand-in for uGUI's layout (VerticalLayoutGroup, ContentSizeFitter, AspectRatioFitter, LayoutRebuilder): values are held; a forced rebuild stacks a group's children and fits the size.
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class LayoutGroup : UIBehaviour
    {
        /// <summary>Places the active children and returns the size the content needs.</summary>
        internal abstract Vector2 Arrange();

        protected RectTransform[] LayoutChildren => transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).OfType<RectTransform>().ToArray();
    }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        /// <summary>Children placed one after another from the top-left corner (downwards when vertical, rightwards when not).</summary>
        protected Vector2 Stack(bool vertical)
        {
            float along = 0f, across = 0f;
            foreach (var c in LayoutChildren)
            {
                var size = c.rect.size;
                c.anchorMin = c.anchorMax = new Vector2(0f, 1f);
                var corner = vertical ? new Vector2(0f, -along) : new Vector2(along, 0f);
                c.anchoredPosition = corner + new Vector2(c.pivot.x * size.x, -(1f - c.pivot.y) * size.y);
                along += vertical ? size.y : size.x;
                across = Mathf.Max(across, vertical ? size.x : size.y);
            }
            return vertical ? new Vector2(across, along) : new Vector2(along, across);
        }
    }

    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override Vector2 Arrange() => Stack(true);
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        [SerializeField] private FitMode m_HorizontalFit;
        [SerializeField] private FitMode m_VerticalFit;

        internal FitMode horizontalFit => m_HorizontalFit;
        internal FitMode verticalFit => m_VerticalFit;
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class AspectRatioFitter : UIBehaviour
    {
        [SerializeField] private float m_AspectRatio = 1f;

        public float aspectRatio { get => m_AspectRatio; set => m_AspectRatio = value; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Lays out the children first, then this one: a layout group places its children, and a ContentSizeFitter set to a fit mode takes the size they need.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            foreach (Transform child in layoutRoot)
                if (child is RectTransform rt && child.gameObject.activeSelf) ForceRebuildLayoutImmediate(rt);
            var group = layoutRoot.GetComponent<LayoutGroup>();
            if (group == null || !group.enabled) return;
            var needed = group.Arrange();
            var fitter = layoutRoot.GetComponent<ContentSizeFitter>();
            if (fitter == null || !fitter.enabled) return;
            var size = layoutRoot.sizeDelta;
            if (fitter.horizontalFit != ContentSizeFitter.FitMode.Unconstrained) size.x = needed.x;
            if (fitter.verticalFit != ContentSizeFitter.FitMode.Unconstrained) size.y = needed.y;
            layoutRoot.sizeDelta = size;
        }
    }
}
