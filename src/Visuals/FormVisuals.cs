using PhainonMod.Survivors;
using UnityEngine;

namespace PhainonMod.Visuals
{
    /// <summary>
    /// One form's visuals table: the animator states each skill plays, the hitbox group names, the
    /// slash muzzles, effects and sounds. <see cref="BundleVisuals"/> fills it for the bundle rigs and
    /// <see cref="PlaceholderVisuals"/> for the stock Merc model; states a rig lacks stay <c>default</c>
    /// (off).
    /// </summary>
    internal sealed class FormVisuals
    {
        /* energy form */
        internal AnimRef slash1, slash2, slash1Chain, sweep, dash, execute, transformStart, formEnd, stageEntrance;
        /* Khaslana */
        internal AnimRef transformReveal, bloodthorn1, bloodthorn2, soulscorch, flares, stardeath, stardeathLoop, finalHit, braceReady, braceLoop;

        internal string slashHitbox, sweepHitbox, bloodthornHitbox, soulscorchHitbox;
        internal string slash1Muzzle, slash2Muzzle;
        internal string slashSwingSound, slashHitSound;
        internal GameObject slashSwingEffect, slashHitEffect;
        /// <summary>The swings draw the blade ribbon instead of the swing effect.</summary>
        internal bool slashRibbon;

        /// <summary>
        /// Phainon's table: the animPhainon table once the bundle model applied, else the Merc
        /// placeholders.
        /// </summary>
        internal static FormVisuals Phainon => PhainonModel.Applied ? BundleVisuals.Table : PlaceholderVisuals.Table;

        /// <summary>
        /// Khaslana's table: the animKhaslana table when the union has a KhaslanaRig, else Phainon's
        /// (the form then plays on Phainon's rig).
        /// </summary>
        internal static FormVisuals Khaslana => PhainonModel.HasKhaslanaRig ? BundleVisuals.KhaslanaTable : Phainon;

        internal static FormVisuals ForRig(bool khaslana) => khaslana ? Khaslana : Phainon;

        /// <summary>
        /// The clip sidecar behind a state: null when the reference is off, names no clip, the clip
        /// data has no entry for it, or the entry has no length. Callers then use their fallback
        /// timings.
        /// </summary>
        internal ClipInfo Timing(AnimRef anim)
        {
            if (!anim.IsValid || string.IsNullOrEmpty(anim.clip)) return null;
            return ClipData.TryGet(anim.clip, out ClipInfo clip) && clip.length > 0f ? clip : null;
        }
    }
}
