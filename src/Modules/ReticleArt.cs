using MonoMod.RuntimeDetour;
using PhainonMod.Visuals;
using R2API;
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhainonMod.Modules
{
    /// <summary>
    /// The lock-on arrows, recoloured without touching their motion: one clone of the Huntress
    /// tracking indicator per form, whose sprites get the chosen hue as their vertex colour -
    /// full strength on overbright sprites, a darker backing shade on plain ones. The game's
    /// own indicator and its shared material are never written.
    /// </summary>
    internal static class ReticleArt
    {
        /// <summary>
        /// Default hues: Phainon's royal blue and Khaslana's gold.
        /// </summary>
        internal static readonly Color PhainonColour = PhainonEffects.PhainonRoyalBlue;
        internal static readonly Color KhaslanaColour = PhainonEffects.PhainonGold;

        /// <summary>
        /// Gain for overbright sprites, which take the hue at full strength.
        /// </summary>
        internal const float OverbrightCompensation = 1f;
        /// <summary>
        /// Plain sprites get 40% of the hue. A gold of (1, 0.8, 0.2) becomes (0.4, 0.32, 0.08).
        /// </summary>
        internal const float BackingShade = 0.4f;
        /// <summary>
        /// Overbright sprites take a fixed alpha per form: 0.6 for Phainon and 0.4 for Khaslana.
        /// </summary>
        internal const float PhainonOverbrightAlpha = 0.6f;
        internal const float KhaslanaOverbrightAlpha = 0.4f;

        /// <summary>
        /// Set before the try, so a failed build is never retried.
        /// </summary>
        private static bool built;

        /// <summary>
        /// True for a material whose shader name contains "Overbrighten".
        /// </summary>
        internal static bool IsOverbright(Material m)
            => m && m.shader && m.shader.name.IndexOf("Overbrighten", StringComparison.OrdinalIgnoreCase) >= 0;

        internal static GameObject PhainonPrefab { get; private set; }
        internal static GameObject KhaslanaPrefab { get; private set; }
        internal static bool Ready => PhainonPrefab && KhaslanaPrefab;

        /// <summary>One line for Init's log: what got built from what, or why it fell back.</summary>
        internal static string Summary { get; private set; } = "not built";

        /// <summary>
        /// Builds one clone of the Huntress indicator per form, each recoloured to its own hue.
        /// Runs once; any failure leaves both prefabs null.
        /// </summary>
        internal static void Build(GameObject huntress)
        {
            if (built) return;
            built = true;
            try
            {
                // Clones made with registerNetwork false, so they are local copies only.
                PhainonPrefab = PrefabAPI.InstantiateClone(huntress, "PhainonReticle", false);
                KhaslanaPrefab = PrefabAPI.InstantiateClone(huntress, "KhaslanaReticle", false);
                // Uses the live hues, so a SetColour made before Build is kept.
                var phainon = Recolour(PhainonPrefab, LivePhainonColour, false);
                var khaslana = Recolour(KhaslanaPrefab, LiveKhaslanaColour, true);
                // one line for Init's log
                Summary = $"PhainonReticle {Hex(LivePhainonColour)} + KhaslanaReticle {Hex(LiveKhaslanaColour)}";
                Log.Info($"Lock-on: recoloured {huntress.name} -> PhainonReticle [{phainon}], KhaslanaReticle [{khaslana}]");
            }
            catch (Exception e)
            {
                // Both clones are discarded on any failure, so Ready is never true with only one
                // form built.
                if (PhainonPrefab) UnityEngine.Object.Destroy(PhainonPrefab);
                if (KhaslanaPrefab) UnityEngine.Object.Destroy(KhaslanaPrefab);
                PhainonPrefab = null;
                KhaslanaPrefab = null;
                Summary = $"build failed ({e.GetType().Name}): Huntress indicator";
                Log.Warning($"Lock-on: recolouring the Huntress indicator failed, keeping it as it is: {e}");
            }
        }

        /// <summary>
        /// Sets each sprite's own vertex colour - no material assignment, so the game's shared
        /// arrows material is never written. Overbright sprites get the hue at full strength and
        /// the form's overbright alpha; plain sprites get the backing shade and keep their alpha.
        /// </summary>
        internal static string Recolour(GameObject root, Color hue, bool khaslana)
        {
            var found = new List<string>();
            foreach (var sprite in root.GetComponentsInChildren<SpriteRenderer>(true))
            {
                var overbright = IsOverbright(sprite.sharedMaterial);
                var gain = overbright ? OverbrightCompensation : BackingShade;
                // Plain sprites keep their own alpha. Overbright sprites take the form's fixed
                // alpha.
                var alpha = !overbright
                    ? sprite.color.a
                    : (khaslana ? KhaslanaOverbrightAlpha : PhainonOverbrightAlpha);
                sprite.color = new Color(hue.r * gain, hue.g * gain, hue.b * gain, alpha);
                found.Add($"{sprite.name} {(overbright ? "overbright" : "plain")} {sprite.color:F3}");
            }
            // Distinct drops repeated lines from identically named sprites that end up with the
            // same colour.
            return string.Join("; ", found.Distinct());
        }

        internal static Color LivePhainonColour { get; private set; } = PhainonColour;
        internal static Color LiveKhaslanaColour { get; private set; } = KhaslanaColour;

        /// <summary>Sets a form's hue and recolours that form's prefab at once.</summary>
        internal static string SetColour(bool khaslana, Color hue)
        {
            if (khaslana) LiveKhaslanaColour = hue; else LivePhainonColour = hue;
            Summary = $"PhainonReticle {Hex(LivePhainonColour)} + KhaslanaReticle {Hex(LiveKhaslanaColour)}";
            var prefab = khaslana ? KhaslanaPrefab : PhainonPrefab;
            // Before Build, or after a failed build, only the live hue changes, and a later Build
            // picks it up.
            return prefab ? Recolour(prefab, hue, khaslana) : "no prefab";
        }

        /// <summary>
        /// RGB only; alpha is left out.
        /// </summary>
        internal static string Hex(Color c) => "#" + ColorUtility.ToHtmlStringRGB(c);
    }
}
