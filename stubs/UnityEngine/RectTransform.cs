// Stand-in for Unity (absent here): RectTransform holding anchors, pivot, size and anchored position; its rect comes from the parent's rect, and its local position is kept at the anchored place.
namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f), anchorMaxValue = new Vector2(0.5f, 0.5f), pivotValue = new Vector2(0.5f, 0.5f);
        private Vector2 sizeDeltaValue = new Vector2(100f, 100f), anchoredValue;

        public Vector2 anchorMin { get => anchorMinValue; set { anchorMinValue = value; Changed(); } }
        public Vector2 anchorMax { get => anchorMaxValue; set { anchorMaxValue = value; Changed(); } }
        public Vector2 pivot { get => pivotValue; set { pivotValue = value; Changed(); } }
        public Vector2 sizeDelta { get => sizeDeltaValue; set { sizeDeltaValue = value; Changed(); } }
        public Vector2 anchoredPosition { get => anchoredValue; set { anchoredValue = value; Changed(); } }

        public Vector2 offsetMin
        {
            get => new Vector2(anchoredValue.x - sizeDeltaValue.x * pivotValue.x, anchoredValue.y - sizeDeltaValue.y * pivotValue.y);
            set
            {
                Vector2 current = offsetMin;
                var offset = new Vector2(value.x - current.x, value.y - current.y);
                sizeDeltaValue = new Vector2(sizeDeltaValue.x - offset.x, sizeDeltaValue.y - offset.y);
                anchoredValue = new Vector2(anchoredValue.x + offset.x * (1f - pivotValue.x), anchoredValue.y + offset.y * (1f - pivotValue.y));
                Changed();
            }
        }

        public Vector2 offsetMax
        {
            get => new Vector2(anchoredValue.x + sizeDeltaValue.x * (1f - pivotValue.x), anchoredValue.y + sizeDeltaValue.y * (1f - pivotValue.y));
            set
            {
                Vector2 current = offsetMax;
                var offset = new Vector2(value.x - current.x, value.y - current.y);
                sizeDeltaValue = new Vector2(sizeDeltaValue.x + offset.x, sizeDeltaValue.y + offset.y);
                anchoredValue = new Vector2(anchoredValue.x + offset.x * pivotValue.x, anchoredValue.y + offset.y * pivotValue.y);
                Changed();
            }
        }

        // The parent's rect in the parent's space: a parent RectTransform's rect, else a zero rect at the origin.
        private Rect ParentRect => parent is RectTransform parentRect ? parentRect.rect : new Rect(0f, 0f, 0f, 0f);

        public Rect rect
        {
            get
            {
                Vector2 size;
                var canvas = GetComponent<Canvas>();
                if (canvas && !(parent is RectTransform) && canvas.renderMode != RenderMode.WorldSpace)
                    size = new Vector2(Screen.width, Screen.height);
                else
                {
                    Rect parentRect = ParentRect;
                    size = new Vector2(parentRect.width * (anchorMaxValue.x - anchorMinValue.x) + sizeDeltaValue.x,
                                       parentRect.height * (anchorMaxValue.y - anchorMinValue.y) + sizeDeltaValue.y);
                }
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect parentRect = ParentRect;
            int i = (int)axis;
            float parentSize = i == 0 ? parentRect.width : parentRect.height;
            float anchorSpan = i == 0 ? anchorMaxValue.x - anchorMinValue.x : anchorMaxValue.y - anchorMinValue.y;
            sizeDeltaValue = i == 0 ? new Vector2(size - parentSize * anchorSpan, sizeDeltaValue.y) : new Vector2(sizeDeltaValue.x, size - parentSize * anchorSpan);
            Changed();
        }

        // Places the pivot at the anchored position: local x/y = anchor reference point (anchors lerped by pivot, in the parent's rect) + anchoredPosition.
        private void Place()
        {
            Rect parentRect = ParentRect;
            float refX = parentRect.x + parentRect.width * (anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x);
            float refY = parentRect.y + parentRect.height * (anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y);
            Vector3 local = localPosition;
            var placed = new Vector3(refX + anchoredValue.x, refY + anchoredValue.y, local.z);
            if (placed != local) localPosition = placed;
        }

        // A change moves this rect and, through the rect, its children.
        private void Changed()
        {
            Place();
            for (int i = 0; i < childCount; i++) if (GetChild(i) is RectTransform child) child.Changed();
        }

        private void PlaceChain()
        {
            if (parent is RectTransform parentRect) parentRect.PlaceChain();
            Place();
        }

        /// <summary>
        /// Private in this stub, though Unity's GetLocalCorners is public.
        /// </summary>
        private void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        /// <summary>
        /// Unity logs an error and returns when the array is null or shorter than four. This stub
        /// writes straight into it, so such an array throws instead.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            PlaceChain();
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
    }
}
