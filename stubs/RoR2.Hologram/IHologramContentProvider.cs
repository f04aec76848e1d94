// Stand-in for RoR2 (absent here): IHologramContentProvider, something that shows a floating hologram (e.g. a price) to nearby viewers.
using UnityEngine;

namespace RoR2.Hologram
{
    public partial interface IHologramContentProvider
    {
        bool ShouldDisplayHologram(GameObject viewer);
        GameObject GetHologramContentPrefab();
        void UpdateHologramContent(GameObject hologramContentObject, Transform viewerBody);
    }
}
