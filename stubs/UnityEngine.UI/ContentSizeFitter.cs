// Stand-in for Unity (absent here): ContentSizeFitter holding its fit modes; a layout rebuild sizes the rect to its layout size.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit { get; set; } = FitMode.Unconstrained;
        public FitMode verticalFit { get; set; } = FitMode.Unconstrained;

        internal void Fit()
        {
            var rect = transform as RectTransform;
            if (horizontalFit != FitMode.Unconstrained)
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, horizontalFit == FitMode.MinSize ? LayoutUtility.GetMinWidth(rect) : LayoutUtility.GetPreferredWidth(rect));
            if (verticalFit != FitMode.Unconstrained)
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, verticalFit == FitMode.MinSize ? LayoutUtility.GetMinHeight(rect) : LayoutUtility.GetPreferredHeight(rect));
        }
    }
}
