// Stand-in for Unity (absent here): LayoutRebuilder; a rebuild fits sizes and places children from the given rect down (marking only notes the rect; nothing rebuilds later on its own).
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public partial class LayoutRebuilder
    {
        private static readonly HashSet<RectTransform> marked = new HashSet<RectTransform>();

        public static void MarkLayoutForRebuild(RectTransform rect) => marked.Add(rect);

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            marked.Remove(layoutRoot);
            Rebuild(layoutRoot);
        }

        private static void Rebuild(RectTransform rect)
        {
            if (!rect || !rect.gameObject.activeInHierarchy) return;
            foreach (var fitter in rect.GetComponents<ContentSizeFitter>()) if (fitter.isActiveAndEnabled) fitter.Fit();
            foreach (var group in rect.GetComponents<LayoutGroup>()) if (group.isActiveAndEnabled) group.Arrange();
            for (int i = 0; i < rect.childCount; i++) if (rect.GetChild(i) is RectTransform child) Rebuild(child);
        }
    }
}
