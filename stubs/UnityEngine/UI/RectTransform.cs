// Stand-in for the Unity engine's RectTransform: anchors, pivot and size, and the rectangle they give inside the parent's.
namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        private Vector2 sizeDeltaValue = new Vector2(100f, 100f);

        /// <summary>The parent's rectangle, in the parent's local space; a parent without a RectTransform gives an empty one.</summary>
        private Rect ParentRect => parent is RectTransform p ? p.rect : default;

        /// <summary>The point in the parent's space that anchoredPosition is measured from.</summary>
        private Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                var a = anchorMinValue + Vector2.Scale(anchorMaxValue - anchorMinValue, pivotValue);
                return new Vector2(pr.x + a.x * pr.width, pr.y + a.y * pr.height);
            }
        }

        public Vector2 anchorMin { get => anchorMinValue; set { var ap = anchoredPosition; anchorMinValue = value; anchoredPosition = ap; } }
        public Vector2 anchorMax { get => anchorMaxValue; set { var ap = anchoredPosition; anchorMaxValue = value; anchoredPosition = ap; } }
        public Vector2 pivot { get => pivotValue; set { var ap = anchoredPosition; pivotValue = value; anchoredPosition = ap; } }
        public Vector2 sizeDelta { get => sizeDeltaValue; set => sizeDeltaValue = value; }

        public Vector2 anchoredPosition
        {
            get { var lp = localPosition; var r = AnchorReference; return new Vector2(lp.x - r.x, lp.y - r.y); }
            set { var r = AnchorReference; localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDeltaValue, pivotValue);
            set
            {
                var offset = value - offsetMin;
                var ap = anchoredPosition;
                sizeDeltaValue -= offset;
                anchoredPosition = ap + Vector2.Scale(offset, Vector2.one - pivotValue);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue);
            set
            {
                var offset = value - offsetMax;
                var ap = anchoredPosition;
                sizeDeltaValue += offset;
                anchoredPosition = ap + Vector2.Scale(offset, pivotValue);
            }
        }

        /// <summary>The rectangle in this transform's own space: size from sizeDelta and the anchors' share of the parent, placed by the pivot.</summary>
        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                float w = sizeDeltaValue.x + (anchorMaxValue.x - anchorMinValue.x) * pr.width;
                float h = sizeDeltaValue.y + (anchorMaxValue.y - anchorMinValue.y) * pr.height;
                return new Rect(-pivotValue.x * w, -pivotValue.y * h, w, h);
            }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in this transform's space.</summary>
        private void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
    }
}
