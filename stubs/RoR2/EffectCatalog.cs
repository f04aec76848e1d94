// Stand-in for RoR2 (absent here): the catalog of effect prefabs (filled by content packs).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static partial class EffectCatalog
    {
        private static readonly List<EffectDef> defs = new List<EffectDef>();
        public static ResourceAvailability availability;
        public static int effectCount => defs.Count;
        public static EffectDef GetEffectDef(EffectIndex effectIndex) => effectIndex >= 0 && (int)effectIndex < defs.Count ? defs[(int)effectIndex] : null;
        public static EffectIndex FindEffectIndexFromPrefab(GameObject effectPrefab)
        {
            if (!effectPrefab) return EffectIndex.Invalid;
            for (int i = 0; i < defs.Count; i++) if (defs[i].prefab == effectPrefab) return (EffectIndex)i;
            return EffectIndex.Invalid;
        }

        internal static void StandInAdd(IEnumerable<EffectDef> effectDefs)
        {
            // The game's own effects (those built so far) come in with the first content pack.
            if (!availability.available) effectDefs = System.Linq.Enumerable.Concat(StandInPrefabs.StandInGameEffects, effectDefs);
            foreach (var def in effectDefs)
            {
                if (def == null || !def.prefab || defs.Contains(def)) continue;
                def.index = (EffectIndex)defs.Count;
                if (def.prefabEffectComponent) def.prefabEffectComponent.effectIndex = def.index;
                defs.Add(def);
            }
            availability.MakeAvailable();
        }
    }
}
