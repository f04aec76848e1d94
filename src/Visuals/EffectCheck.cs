using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace PhainonMod.Visuals
{
    /// <summary>
    /// Guards every EffectManager spawn: an effect prefab can only be spawned once the EffectCatalog
    /// knows it. A missing or unregistered prefab is reported once per use and then skipped quietly.
    /// </summary>
    internal static class EffectCheck
    {
        private static readonly HashSet<string> warned = new HashSet<string>(System.StringComparer.Ordinal);

        internal static bool IsRegistered(GameObject prefab, string what)
        {
            if (!prefab)
            {
                WarnOnce(what, "no prefab");
                return false;
            }
            if (!EffectCatalog.availability.available)
            {
                // Before the catalog is built nothing can be spawned; the mod's own defs are
                // named so the log tells them from vanilla ones.
                WarnOnce(what, prefab.name + ": the EffectCatalog is not built yet" +
                               (IsOwn(prefab) ? " (a PhainonMod EffectDef)" : ""));
                return false;
            }
            if (EffectCatalog.FindEffectIndexFromPrefab(prefab) == EffectIndex.Invalid)
            {
                WarnOnce(what, prefab.name + " is not in the EffectCatalog" +
                               (IsOwn(prefab) ? " (its EffectDef was added after the content pack was handed over)" : " (no EffectDef registered for it)"));
                return false;
            }
            return true;
        }

        /// <summary>The prefab when it is registered, else null (real null, so ?? works).</summary>
        internal static GameObject RegisteredOrNull(GameObject prefab, string what)
        {
            return IsRegistered(prefab, what) ? prefab : null;
        }

        private static bool IsOwn(GameObject prefab)
        {
            foreach (EffectDef def in PhainonMod.Modules.Asset.effectDefs)
                if (def != null && def.prefab == prefab) return true;
            return false;
        }

        private static void WarnOnce(string what, string why)
        {
            string key = (what ?? "effect") + "|" + why;
            if (warned.Add(key)) Log.Warning($"Effects: {what ?? "effect"} not spawned: {why}.");
        }
    }
}
