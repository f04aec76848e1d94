/*
 * Palette holds three colours and lazily builds a 256x1 gradient texture from primary and
 * secondary, caching it on first read of Ramp. Luminance orders the two hues, so the ramp always
 * runs from the darker to the brighter one. TintReport is a mutable tally filled during a
 * recolouring pass, and Summary renders it as one line. Summary leaves out the optional parts
 * whose counts are zero.
 */
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;

namespace PhainonMod.Visuals
{
    // One target look. `name` keys the asset (Ramp appends it: texPhainonRamp<name>).
    //
    // Luminance picks which hue runs dark->light; on a tie primary is the darker one.
    // The final 30% blends into white.
    internal sealed class Palette
    {
        internal readonly string name;
        internal readonly Color primary;
        internal readonly Color secondary;
        internal readonly Color accent;
        /// <summary>
        /// Null until Ramp is first read; BuildRamp fills it.
        /// </summary>
        private Texture2D ramp;

        internal Palette(string name, Color primary, Color secondary, Color accent)
        {
            this.name = name;
            this.primary = primary;
            this.secondary = secondary;
            this.accent = accent;
        }

        /// <summary>
        /// Unity's bool test also rebuilds the texture if the cached one was destroyed.
        /// </summary>
        internal Texture2D Ramp { get { if (!ramp) ramp = BuildRamp(); return ramp; } }

        private Texture2D BuildRamp()
        {
            // For example primary red (1,0,0) has luminance 0.2126 and secondary green 0.7152, so
            // red becomes the low hue.
            var primaryIsLow = Luminance(primary) <= Luminance(secondary);
            var lowHue = primaryIsLow ? primary : secondary;
            var highHue = primaryIsLow ? secondary : primary;
            var tex = new Texture2D(256, 1, TextureFormat.RGBA32, false)
            {
                name = "texPhainonRamp" + name,
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                hideFlags = HideFlags.DontSave
            };
            var pixels = new Color[256];
            for (var i = 0; i < 256; i++)
            {
                // With t = i/255, pixels 0-89 fall in the fade band, 90-178 in the hue blend, and
                // 179-255 in the white blend.
                var t = i / 255f;
                Color c;
                if (t < 0.35f)
                {
                    // Fades in from transparent black to the opaque low hue.
                    var low = new Color(lowHue.r, lowHue.g, lowHue.b, 1f);
                    // The lerp includes alpha, so pixel 0 is fully transparent whatever alpha the
                    // low hue has.
                    c = Color.Lerp(new Color(0f, 0f, 0f, 0f), low, t / 0.35f);
                }
                else if (t < 0.7f)
                {
                    c = Color.Lerp(lowHue, highHue, (t - 0.35f) / 0.35f);
                    // Alpha is forced to 1 so a palette colour with alpha below 1 cannot make the
                    // middle band translucent.
                    c.a = 1f;
                }
                else
                {
                    // At pixel 255, t is 1, so the last pixel is pure white.
                    c = Color.Lerp(highHue, Color.white, (t - 0.7f) / 0.3f);
                    c.a = 1f;
                }

                pixels[i] = c;
            }

            tex.SetPixels(pixels);
            // No mipmaps are updated, and the texture stays readable on the CPU.
            tex.Apply(false, false);
            return tex;
        }

        internal static float Luminance(Color c)
        {
            // Rec.709.
            return 0.2126f * c.r + 0.7152f * c.g + 0.0722f * c.b;
        }
    }

    // Counts what a recolouring pass changed, for the summary line.
    internal sealed class TintReport
    {
        internal int materialInstances;
        internal int distortionSkipped;
        internal int untouched;
        internal int particleSystems, colourOverLifetime, colourBySpeed, particleTrails, lights, trails;
        internal int blendedRampsKept;
        internal readonly List<Material> created = new();
        /// <summary>
        /// Ordinal sorting fixes the order in which Summary lists property names.
        /// </summary>
        internal readonly SortedDictionary<string, int> properties = new(StringComparer.Ordinal);
        internal readonly List<string> details = new();

        /// <summary>
        /// TryGetValue leaves count at 0 for an unseen property, so its first call stores 1.
        /// </summary>
        internal void Took(string property)
        {
            properties.TryGetValue(property, out var count);
            properties[property] = count + 1;
        }

        /// <summary>
        /// For example, 2 instances with property A taken twice, 1 particle system, no retints, 0
        /// lights and 0 trails give "2 material instance(s) [A x2], 1 particle system(s), 0
        /// light(s), 0 trail(s)".
        /// </summary>
        internal string Summary =>
            $"{materialInstances} material instance(s) [{string.Join(", ", properties.Select(p => $"{p.Key} x{p.Value}"))}]" +
            (distortionSkipped > 0 ? $", {distortionSkipped} distortion material(s) skipped" : "") +
            (untouched > 0 ? $", {untouched} material(s) without a tint property" : "") +
            (blendedRampsKept > 0 ? $", {blendedRampsKept} alpha-blended/opaque Remap material(s) kept their own ramp" : "") +
            $", {particleSystems} particle system(s)" +
            (colourOverLifetime + colourBySpeed + particleTrails > 0
                ? $" (retinted: {colourOverLifetime} colour over lifetime, {colourBySpeed} colour by speed, {particleTrails} particle trail module(s))"
                : "") +
            $", {lights} light(s), {trails} trail(s)";
    }
}
