// Stand-in for RoR2 (absent here): ScoreboardController, the scoreboard: one ScoreboardStrip per player master under its container.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.UI
{
    public partial class ScoreboardController : MonoBehaviour
    {
        public RectTransform container;
        public readonly List<ScoreboardStrip> stripAllocator = new List<ScoreboardStrip>();

        private void OnEnable() => Rebuild();

        private void Update() => Rebuild();

        private void Rebuild()
        {
            if (!container) return;
            stripAllocator.RemoveAll(strip => !strip);
            List<CharacterMaster> masters = new List<CharacterMaster>();
            foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
                if (player && player.master) masters.Add(player.master);
            while (stripAllocator.Count > masters.Count)
            {
                ScoreboardStrip last = stripAllocator[stripAllocator.Count - 1];
                stripAllocator.RemoveAt(stripAllocator.Count - 1);
                if (last) Destroy(last.gameObject);
            }
            while (stripAllocator.Count < masters.Count)
            {
                // Each strip is a bare object holding only an item display, unlike RoR2, which
                // copies a strip prefab, so it has no name, portrait or money text.
                GameObject go = new GameObject("ScoreboardStrip", typeof(RectTransform));
                go.transform.SetParent(container, false);
                ScoreboardStrip strip = go.AddComponent<ScoreboardStrip>();
                GameObject items = HUD.StandInChild(go.transform, "ItemInventoryDisplay");
                strip.itemInventoryDisplay = items.AddComponent<ItemInventoryDisplay>();
                stripAllocator.Add(strip);
            }
            for (int i = 0; i < masters.Count; i++)
                if (stripAllocator[i].master != masters[i]) stripAllocator[i].SetMaster(masters[i]);
        }
    }
}
