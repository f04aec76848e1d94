// Stand-in for RoR2 (absent here): OverlayCreationParams, what a HUD overlay shows (a prefab) and where (a HUD part by name).
using UnityEngine;

namespace RoR2.HudOverlay
{
    public partial struct OverlayCreationParams
    {
        public GameObject prefab;
        public string childLocatorEntry;
    }
}
