// Stand-in for RoR2 (absent here): Highlight, an outline over a set of renderers (holds its settings; nothing is drawn).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class Highlight : MonoBehaviour
    {
        public enum HighlightColor { interactive, teleporter, pickup, custom, unavailable }

        public Renderer targetRenderer;
        public float strength = 1f;
        public HighlightColor highlightColor;
        public Color CustomColor = Color.white;
        public bool isOn;
        public bool useForPingHighlight = true;
        private readonly List<Renderer> targetRenderers = new List<Renderer>();

        public void SetTargetRendererList(List<Renderer> renderers)
        {
            targetRenderers.Clear();
            if (renderers != null) targetRenderers.AddRange(renderers);
            targetRenderer = targetRenderers.Count > 0 ? targetRenderers[0] : null;
        }
    }
}
