// Stand-in for Unity (absent here): LayoutGroup holding its padding; the children it places are the active ones not ignoring layout.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract partial class LayoutGroup : UIBehaviour, ILayoutElement
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public RectTransform rectTransform => transform as RectTransform;

        public virtual float minWidth => padding.horizontal;
        public virtual float preferredWidth => padding.horizontal;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => padding.vertical;
        public virtual float preferredHeight => padding.vertical;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;

        internal List<RectTransform> Children()
        {
            var children = new List<RectTransform>();
            for (int i = 0; i < transform.childCount; i++)
                if (transform.GetChild(i) is RectTransform child && child.gameObject.activeInHierarchy && !LayoutUtility.IgnoresLayout(child))
                    children.Add(child);
            return children;
        }

        // Sizes and places the children along the group's axis.
        internal abstract void Arrange();
    }
}
