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

        public static readonly List<Highlight> highlightList = new List<Highlight>();

        public IReadOnlyList<Renderer> targetRendererList => targetRenderers;

        public void SetTargetRendererList(List<Renderer> renderers)
        {
            targetRenderers.Clear();
            if (renderers != null) targetRenderers.AddRange(renderers);
            targetRenderer = targetRenderers.Count > 0 ? targetRenderers[0] : null;
        }

        public Color GetColor()
        {
            switch (highlightColor)
            {
                case HighlightColor.interactive: return new Color(0.9f, 0.8f, 0.2f, 1f);
                case HighlightColor.teleporter: return new Color(0.9f, 0.3f, 0.3f, 1f);
                case HighlightColor.pickup: return new Color(0.7f, 0.9f, 1f, 1f);
                case HighlightColor.unavailable: return new Color(0.4f, 0.4f, 0.4f, 1f);
                default: return CustomColor;
            }
        }

        private void OnEnable() => highlightList.Add(this);

        private void OnDisable() => highlightList.Remove(this);
    }
}
