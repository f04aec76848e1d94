// Stand-in for RoR2 (absent here): OverlayController, one requested HUD overlay for a target body, with its instances on the HUDs that view that body.
using System;
using System.Collections.Generic;
using RoR2.UI;
using UnityEngine;

namespace RoR2.HudOverlay
{
    public partial class OverlayController
    {
        public readonly GameObject owner;
        public readonly OverlayCreationParams creationParams;
        public readonly List<GameObject> instancesList = new List<GameObject>();
        internal readonly Dictionary<HUD, GameObject> instanceByHud = new Dictionary<HUD, GameObject>();

        public event Action<OverlayController, GameObject> onInstanceAdded;
        public event Action<OverlayController, GameObject> onInstanceRemove;

        public OverlayController(GameObject owner, OverlayCreationParams creationParams)
        {
            this.owner = owner;
            this.creationParams = creationParams;
        }

        internal void AddInstance(HUD hud, Transform parent)
        {
            GameObject instance = UnityEngine.Object.Instantiate(creationParams.prefab, parent, false);
            instanceByHud[hud] = instance;
            instancesList.Add(instance);
            onInstanceAdded?.Invoke(this, instance);
        }

        internal void RemoveInstance(HUD hud)
        {
            if (!instanceByHud.TryGetValue(hud, out GameObject instance)) return;
            instanceByHud.Remove(hud);
            instancesList.Remove(instance);
            onInstanceRemove?.Invoke(this, instance);
            if (instance) UnityEngine.Object.Destroy(instance);
        }

        internal void RemoveAll()
        {
            foreach (HUD hud in new List<HUD>(instanceByHud.Keys)) RemoveInstance(hud);
        }
    }
}
