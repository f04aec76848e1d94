// Stand-in for Unity (absent here): LayoutUtility reading a rect's layout sizes from its enabled layout elements (highest priority wins, then the largest; unset values are negative).
namespace UnityEngine.UI
{
    public static partial class LayoutUtility
    {
        public static float GetLayoutProperty(RectTransform rect, System.Func<ILayoutElement, float> property, float defaultValue)
        {
            if (!rect) return 0f;
            float best = defaultValue;
            int bestPriority = int.MinValue;
            foreach (Component component in rect.GetComponents<Component>())
            {
                if (!(component is ILayoutElement element) || (component is Behaviour behaviour && !behaviour.isActiveAndEnabled)) continue;
                float value = property(element);
                if (value < 0f) continue;
                if (element.layoutPriority > bestPriority) { bestPriority = element.layoutPriority; best = value; }
                else if (element.layoutPriority == bestPriority && value > best) best = value;
            }
            return best;
        }

        public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0f);
        public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0f);
        public static float GetPreferredWidth(RectTransform rect) => Mathf.Max(GetMinWidth(rect), GetLayoutProperty(rect, e => e.preferredWidth, 0f));
        public static float GetPreferredHeight(RectTransform rect) => Mathf.Max(GetMinHeight(rect), GetLayoutProperty(rect, e => e.preferredHeight, 0f));
        public static float GetFlexibleWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleWidth, 0f);
        public static float GetFlexibleHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleHeight, 0f);

        public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);

        internal static bool IgnoresLayout(RectTransform rect)
        {
            foreach (Component component in rect.GetComponents<Component>())
                if (component is ILayoutIgnorer ignorer && component is Behaviour behaviour && behaviour.isActiveAndEnabled && ignorer.ignoreLayout) return true;
            return false;
        }
    }
}
