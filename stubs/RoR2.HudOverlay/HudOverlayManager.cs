// Stand-in for RoR2 (absent here): HudOverlayManager, the requested HUD overlays: each HUD viewing an overlay's target gets a copy of its prefab under the named part.
using System.Collections.Generic;
using RoR2.UI;
using UnityEngine;

namespace RoR2.HudOverlay
{
    public static partial class HudOverlayManager
    {
        private static readonly List<OverlayController> overlays = new List<OverlayController>();

        public static OverlayController AddOverlay(GameObject target, OverlayCreationParams overlayCreationParams)
        {
            OverlayController controller = new OverlayController(target, overlayCreationParams);
            overlays.Add(controller);
            foreach (HUD hud in HUD.readOnlyInstanceList) StandInSync(hud);
            return controller;
        }

        public static void RemoveOverlay(OverlayController overlayController)
        {
            if (overlayController == null) return;
            overlays.Remove(overlayController);
            overlayController.RemoveAll();
        }

        // Called by each HUD every frame: copies for the overlays of the body it views, none for others.
        internal static void StandInSync(HUD hud)
        {
            GameObject viewed = hud.targetBodyObject;
            for (int i = overlays.Count - 1; i >= 0; i--)
            {
                OverlayController controller = overlays[i];
                if (!controller.owner)
                {
                    overlays.RemoveAt(i);
                    controller.RemoveAll();
                    continue;
                }
                bool wanted = viewed && controller.owner == viewed && controller.creationParams.prefab;
                bool has = controller.instanceByHud.TryGetValue(hud, out GameObject instance);
                if (has && !instance) { controller.RemoveInstance(hud); has = false; }
                if (wanted && !has)
                {
                    Transform parent = hud.FindEntry(controller.creationParams.childLocatorEntry);
                    if (parent) controller.AddInstance(hud, parent);
                }
                else if (!wanted && has) controller.RemoveInstance(hud);
            }
        }
    }
}
