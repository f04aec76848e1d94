using UnityEngine;

namespace PhainonMod.Components
{
    // Procedural 2D assets, built once in code and cached for the whole session. Solid shapes are
    // rasterized with 4x4 supersampling. The 9-slice borders are clamped so at least one texel
    // stays in the center.
    internal static class ConversionTableArt
    {
        // Texels per sprite unit used when rasterizing.
        internal const float SharpDensity = 4f;
        internal const float SoftDensity = 2f;
        private const int Supersample = 4;

        // Width-to-height ratio of the chevron sprite.
        internal const float ChevronAspect = 0.92f;

        /// <summary>
        /// Keys keep each parameter to two decimals, so calls that differ only beyond that share
        /// one sprite.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, Sprite> cache = new System.Collections.Generic.Dictionary<string, Sprite>();

        // A rounded square, optionally hollowed out to an outline of the given width.
        internal static Sprite Rounded(float radius, float outline)
        {
            string key = "PhainonConvRounded_" + radius.ToString("0.##") + "_" + outline.ToString("0.##");
            // A destroyed sprite fails Unity's bool check and is rebuilt under the same key.
            if (cache.TryGetValue(key, out Sprite cached) && cached) return cached;
            float density = SharpDensity;
            // One unit of padding on each side around the 2 * radius corners. Example: radius 4
            // gives (8 + 2) * 4 = 40 texels and half = 5 units, so the rounded rectangle fills the
            // whole texture.
            int pixels = Mathf.CeilToInt((radius * 2f + 2f) * density);
            float half = pixels / density * 0.5f;
            // The 9-slice border is the corner radius in texels, so the arcs are never stretched.
            Sprite s = Make(key, pixels, pixels, (x, y) =>
            {
                float d = RoundedDistance(x / density, y / density, half, half, half, radius);
                // A linear ramp about one texel wide around the edge (d = 0): alpha is 0.5 on the
                // edge and 1 half a texel inside.
                float a = Mathf.Clamp01(0.5f - d * density);
                // A second ramp drops alpha to 0 more than outline units inside the edge, which
                // leaves only a ring.
                if (outline > 0f) a *= Mathf.Clamp01(0.5f + (d + outline) * density);
                return a;
            }, radius * density);
            cache[key] = s;
            return s;
        }

        // The rounded rectangle's distance turned into a gaussian falloff; the 3-sigma margin is
        // the part of the blur that falls outside the radius.
        internal static Sprite Soft(float radius, float sigma)
        {
            string key = "PhainonConvSoft_" + radius.ToString("0.##") + "_" + sigma.ToString("0.##");
            if (cache.TryGetValue(key, out Sprite cached) && cached) return cached;
            float density = SoftDensity;
            float margin = SoftMargin(sigma);
            // Example: radius 4 and sigma 2 give span 16, 68 texels at density 2, half 17 and core
            // half 11. The core edge then sits 6 units (3 sigma) inside the texture edge.
            float span = margin + radius + 3f * sigma;
            int pixels = Mathf.CeilToInt((span * 2f + 2f) * density);
            float half = pixels / density * 0.5f;
            float coreHalf = half - margin;
            Sprite s = Make(key, pixels, pixels, (x, y) =>
            {
                float d = RoundedDistance(x / density, y / density, half, coreHalf, coreHalf, radius);
                // This is the gaussian tail beyond the edge. Alpha is 0.5 at d = 0 and about
                // 0.0013 at d = 3 sigma, so the outer texels are almost clear. 1.41421356 is
                // sqrt(2).
                return 0.5f * Erfc(d / (sigma * 1.41421356f));
            }, span * density);
            cache[key] = s;
            return s;
        }

        // The blur's part of the sprite's outer ring, so callers can size their own fills.
        internal static float SoftMargin(float sigma) => 3f * sigma;

        // A square turned 45 degrees, baked into the texture.
        internal static Sprite Diamond() => Shape("PhainonConvDiamond", 64, 64,
            (u, v) => Mathf.Abs(u - 0.5f) + Mathf.Abs(v - 0.5f) <= 0.5f);

        // The upper-right quarter of the diamond.
        internal static Sprite DiamondQuarter() => Shape("PhainonConvDiamondQuarter", 64, 64,
            (u, v) => u >= 0.5f && v >= 0.5f && Mathf.Abs(u - 0.5f) + Mathf.Abs(v - 0.5f) <= 0.5f);

        // A chevron pointing along the X axis.
        internal static Sprite Chevron() => Shape("PhainonConvChevron", Mathf.RoundToInt(64f * ChevronAspect), 64,
            (u, v) =>
            {
                // Scaling u by the aspect measures x in heights, the same unit as v, so both arms
                // run at 45 degrees. The width rounds to 59 texels.
                float x = u * ChevronAspect;
                float d = 0.5f - Mathf.Abs(v - 0.5f);
                // The band is 0.42 heights wide. It starts at the left edge on the top and bottom
                // rows and at 0.5 on the middle row, so the tip points to +X.
                return x >= d && x <= d + 0.42f;
            });

        // A horizontal alpha ramp from opaque on the left to clear on the right.
        internal static Sprite Fade()
        {
            if (cache.TryGetValue("PhainonConvFade", out Sprite cached) && cached) return cached;
            // Sampling at texel centers gives alpha from 1 - 0.5/64 (byte 253) down to 0.5/64
            // (byte 2). A border of 0 means no slicing.
            Sprite s = Make("PhainonConvFade", 64, 4, (x, y) => 1f - x / 64f, 0f);
            cache["PhainonConvFade"] = s;
            return s;
        }

        private static Sprite Shape(string name, int width, int height, System.Func<float, float, bool> inside)
        {
            if (cache.TryGetValue(name, out Sprite cached) && cached) return cached;
            // u and v run 0..1 across the texture, with the sub-texel sample offsets included.
            Sprite s = Make(name, width, height, (x, y) => inside(x / width, y / height) ? 1f : 0f, 0f, true);
            cache[name] = s;
            return s;
        }

        // Sampled shapes use 4x4 stratified samples per texel.
        private static Sprite Make(string name, int width, int height,
            System.Func<float, float, float> alpha, float borderPx, bool sampled = false)
        {
            // Clamp stops edge texels from blending with the opposite side. Mipmaps are what
            // trilinear filtering samples.
            var tex = new Texture2D(width, height, TextureFormat.RGBA32, true) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Trilinear, name = name };
            var px = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    float a;
                    if (sampled)
                    {
                        a = 0f;
                        for (int j = 0; j < Supersample; j++)
                            for (int i = 0; i < Supersample; i++)
                                a += alpha(x + (i + 0.5f) / Supersample, y + (j + 0.5f) / Supersample);
                        a /= Supersample * Supersample;
                    }
                    else
                    {
                        a = alpha(x + 0.5f, y + 0.5f);
                    }
                    px[y * width + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(255f * Mathf.Clamp01(a)));
                }
            }
            tex.SetPixels32(px);
            // This also releases the CPU copy, so the pixels can't be read or rewritten
            // afterwards.
            tex.Apply(true, true);
            tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
            Object.DontDestroyOnLoad(tex);
            // Each border is capped at half the smaller side minus half a texel, so opposite
            // slices never overlap.
            float b = Mathf.Min(borderPx, (Mathf.Min(width, height) - 1) * 0.5f);
            var sprite = Sprite.Create(tex, new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(b, b, b, b));
            sprite.name = name;
            sprite.hideFlags = HideFlags.DontUnloadUnusedAsset;
            Object.DontDestroyOnLoad(sprite);
            return sprite;
        }

        // Signed distance to a rectangle of half size (hx, hy) centered at (c, c) with rounded
        // corners of the given radius.
        private static float RoundedDistance(float x, float y, float c, float hx, float hy, float radius)
        {
            float dx = Mathf.Abs(x - c) - (hx - radius);
            float dy = Mathf.Abs(y - c) - (hy - radius);
            float ax = Mathf.Max(dx, 0f);
            float ay = Mathf.Max(dy, 0f);
            // The result is negative inside, 0 on the edge and positive outside. radius must not
            // exceed hx or hy.
            return Mathf.Sqrt(ax * ax + ay * ay) + Mathf.Min(Mathf.Max(dx, dy), 0f) - radius;
        }

        private static float Erfc(float x)
        {
            // The polynomial covers x >= 0. Negative x uses erfc(-x) = 2 - erfc(x).
            float a = Mathf.Abs(x);
            float t = 1f / (1f + 0.3275911f * a);
            float y = t * (0.254829592f + t * (-0.284496736f + t * (1.421413741f + t * (-1.453152027f + t * 1.061405429f)))) * Mathf.Exp(-a * a);
            return x >= 0f ? y : 2f - y;
        }
    }
}
