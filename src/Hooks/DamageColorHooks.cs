using RoR2;
using UnityEngine;

namespace PhainonMod.Hooks
{
    // Damage-number colour for true damage: an extra DamageColorIndex value that
    // DamageColor.FindColor maps to its own colour.

    internal static class DamageColorHooks
    {
        internal const DamageColorIndex TrueDamage = (DamageColorIndex)230;

        internal static Color TrueDamageColor = new Color32(0x98, 0x9a, 0xb6, 0xff);  // true-damage colour

        internal static void Init()
        {
            On.RoR2.DamageColor.FindColor += OnFindColor;
            Log.Info($"DamageColorHooks: true-damage colour #{ColorUtility.ToHtmlStringRGB(TrueDamageColor)} on index {(int)TrueDamage}.");
        }

        private static Color OnFindColor(On.RoR2.DamageColor.orig_FindColor orig, DamageColorIndex colorIndex)
        {
            // Only this exact index is recoloured. Every other index still goes to the game's own
            // lookup.
            return colorIndex == TrueDamage ? TrueDamageColor : orig(colorIndex);
        }
    }
}
