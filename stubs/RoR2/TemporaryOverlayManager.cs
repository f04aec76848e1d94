// Stand-in for RoR2 (absent here): TemporaryOverlayManager, creates temporary overlays and ticks them each frame.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static partial class TemporaryOverlayManager
    {
        public partial class Runner : MonoBehaviour
        {
            private void Update()
            {
                foreach (var overlay in new List<TemporaryOverlayInstance>(instances)) overlay.Tick(Time.deltaTime);
            }
        }

        private static readonly List<TemporaryOverlayInstance> instances = new List<TemporaryOverlayInstance>();
        private static Runner runner;

        public static TemporaryOverlayInstance AddOverlay(GameObject gameObject)
        {
            if (!runner) runner = new GameObject("TemporaryOverlayManager").AddComponent<Runner>();
            var overlay = new TemporaryOverlayInstance(gameObject);
            instances.Add(overlay);
            return overlay;
        }

        internal static void Remove(TemporaryOverlayInstance overlay) => instances.Remove(overlay);
    }
}
