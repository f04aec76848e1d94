// Stand-in for Unity (absent here): HorizontalOrVerticalLayoutGroup, a plain one-axis layout: children in order from the top-left corner inside the padding, sized by their layout sizes when the group controls them.
namespace UnityEngine.UI
{
    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;

        internal abstract int Axis { get; }

        private float Sum(int axis, System.Func<RectTransform, int, float> size)
        {
            var children = Children();
            float total = axis == 0 ? padding.horizontal : padding.vertical;
            if (axis == Axis)
            {
                foreach (var child in children) total += size(child, axis);
                return total + spacing * Mathf.Max(0, children.Count - 1);
            }
            float most = 0f;
            foreach (var child in children) most = Mathf.Max(most, size(child, axis));
            return total + most;
        }

        private bool Controls(int axis) => axis == 0 ? childControlWidth : childControlHeight;
        private bool Expands(int axis) => axis == 0 ? childForceExpandWidth : childForceExpandHeight;
        private float ChildMin(RectTransform child, int axis) => Controls(axis) ? LayoutUtility.GetMinSize(child, axis) : (axis == 0 ? child.rect.width : child.rect.height);
        private float ChildPreferred(RectTransform child, int axis) => Controls(axis) ? LayoutUtility.GetPreferredSize(child, axis) : (axis == 0 ? child.rect.width : child.rect.height);
        private float ChildFlexible(RectTransform child, int axis)
        {
            float flexible = Controls(axis) ? LayoutUtility.GetFlexibleSize(child, axis) : 0f;
            return Expands(axis) ? Mathf.Max(flexible, 1f) : flexible;
        }

        public override float minWidth => Sum(0, ChildMin);
        public override float preferredWidth => Sum(0, ChildPreferred);
        public override float minHeight => Sum(1, ChildMin);
        public override float preferredHeight => Sum(1, ChildPreferred);

        internal override void Arrange()
        {
            var children = Children();
            Rect own = rectTransform.rect;
            int axis = Axis, cross = 1 - axis;
            float inner = axis == 0 ? own.width - padding.horizontal : own.height - padding.vertical;
            float crossInner = cross == 0 ? own.width - padding.horizontal : own.height - padding.vertical;

            var sizes = new float[children.Count];
            float used = spacing * Mathf.Max(0, children.Count - 1), flexibleTotal = 0f;
            for (int i = 0; i < children.Count; i++)
            {
                sizes[i] = ChildPreferred(children[i], axis);
                used += sizes[i];
                flexibleTotal += ChildFlexible(children[i], axis);
            }
            // Children keep their preferred sizes even when they don't fit, so they run past the
            // padding; Unity first shrinks them toward their min sizes.
            float extra = Mathf.Max(0f, inner - used);
            float position = axis == 0 ? padding.left : padding.top;
            float crossStart = cross == 0 ? padding.left : padding.top;
            for (int i = 0; i < children.Count; i++)
            {
                var child = children[i];
                float share = flexibleTotal > 0f ? extra * ChildFlexible(child, axis) / flexibleTotal : 0f;
                float size = sizes[i] + (Controls(axis) ? share : 0f);
                // On the cross axis a child here fills the inner size only when the group
                // force-expands, and may end up smaller than its min size. Unity also fills the
                // inner size for a child with a flexible size, and never sizes a child below its
                // min.
                float crossSize = !Controls(cross) ? (cross == 0 ? child.rect.width : child.rect.height)
                    : Expands(cross) ? crossInner : Mathf.Min(crossInner, ChildPreferred(child, cross));
                if (axis == 0) Place(child, position, crossStart, size, crossSize);
                else Place(child, crossStart, position, crossSize, size);
                position += sizes[i] + share + spacing;
            }
        }

        // Puts a child at (x, y) from the group's top-left corner with the given size.
        private static void Place(RectTransform child, float x, float y, float width, float height)
        {
            child.anchorMin = new Vector2(0f, 1f);
            child.anchorMax = new Vector2(0f, 1f);
            child.sizeDelta = new Vector2(width, height);
            child.anchoredPosition = new Vector2(x + child.pivot.x * width, -(y + (1f - child.pivot.y) * height));
        }
    }
}
