/*
 * Loads icon PNGs from disk at runtime. Find takes the first GaugeArt candidate folder that holds
 * name.png, and ReadPng decodes it into a clamped texture. Texture caches that texture per name,
 * and Icon wraps it in a centred sprite cached per name and scale. IconOr and TextureOr log which
 * file or fallback was used, along with the note Texture recorded for that name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace PhainonMod.Modules
{
    /// <summary>
    /// The UI icons are PNGs the mod loads at runtime from the ui folder candidates. Textures,
    /// sprites and a load note per name are cached, including misses.
    /// </summary>
    internal static class UiArt
    {
        /// <summary>
        /// Default sprite scale: a 100-pixel-wide icon spans one world unit.
        /// </summary>
        internal const float IconPixelsPerUnit = 100f;

        /// <summary>
        /// The comparer makes lookups case-insensitive, and a null value means the file was looked
        /// for and missed, so the disk is not searched again.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> textures =
            new Dictionary<string, Texture2D>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Sprite> sprites =
            new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Per name, the source label and size, or the reason the load failed; Note reads it back
        /// for the log lines.
        /// </summary>
        private static readonly Dictionary<string, string> notes =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The first candidate folder from GaugeArt that holds the PNG.
        /// </summary>
        internal static string Find(string name, out string where)
        {
            // Candidate order decides which copy wins when a PNG exists in several folders; Item1
            // is the folder and Item2 is the label returned in where.
            foreach (var candidate in GaugeArt.Candidates())
            {
                var path = Path.Combine(candidate.Item1, name + ".png");
                if (File.Exists(path))
                {
                    where = candidate.Item2;
                    return path;
                }
            }
            where = null;
            return null;
        }

        /// <summary>
        /// With a mip chain the texture is filtered trilinearly, so icons shown smaller than
        /// their source don't alias.
        /// </summary>
        internal static Texture2D ReadPng(string path, string name, out string error, bool mipChain = false)
        {
            error = null;
            try
            {
                var data = File.ReadAllBytes(path);
                // LoadImage replaces the initial 2x2 size with the PNG's own dimensions; the last
                // argument false makes the texture sRGB rather than linear.
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, mipChain, false);
                // Passing true marks the texture non-readable after upload, so its pixels can't be
                // read back on the CPU.
                if (!texture.LoadImage(data, true))
                {
                    // The failed texture is destroyed so no unused Unity object is left behind.
                    UnityEngine.Object.Destroy(texture);
                    error = path + " is not a readable PNG";
                    return null;
                }
                texture.name = name;
                // Clamp keeps border samples from wrapping onto the opposite edge of the icon.
                texture.wrapMode = TextureWrapMode.Clamp;
                texture.filterMode = mipChain ? FilterMode.Trilinear : FilterMode.Bilinear;
                return texture;
            }
            catch (Exception e)
            {
                error = "loading " + path + " threw " + e.GetType().Name + ": " + e.Message;
                return null;
            }
        }

        internal static Texture2D Texture(string name)
        {
            if (textures.TryGetValue(name, out var cached))
            {
                return cached;
            }
            var path = Find(name, out var where);
            if (path == null)
            {
                // The empty-string fallback keeps Path.Combine from getting a null plugin
                // directory.
                notes[name] = "not found in " + Path.Combine(Asset.pluginDirectory ?? "", "ui")
                              + ", plugins/ui/ or the plugin folder";
            }
            else
            {
                cached = ReadPng(path, name, out var error);
                notes[name] = cached != null
                    ? where + ", " + cached.width + "x" + cached.height
                    : error;
            }
            // A miss or failed read stores null, so later calls return null at once.
            textures[name] = cached;
            return cached;
        }

        internal static Sprite Icon(string name, float pixelsPerUnit = IconPixelsPerUnit)
        {
            var key = name + "@" + pixelsPerUnit.ToString("0.###", CultureInfo.InvariantCulture);
            if (sprites.TryGetValue(key, out var cached))
            {
                return cached;
            }
            var texture = Texture(name);
            if (texture)
            {
                // The sprite uses the whole texture, with its pivot at the centre.
                cached = Sprite.Create(texture,
                                       new Rect(0f, 0f, texture.width, texture.height),
                                       new Vector2(0.5f, 0.5f), pixelsPerUnit);
                cached.name = name;
            }
            sprites[key] = cached;
            return cached;
        }

        /// <summary>
        /// The file, else <paramref name="fallback"/>. The fallback is a thunk so a path that
        /// doesn't need it never loads it.
        /// </summary>
        internal static Sprite IconOr(string name, Sprite fallback, string what) =>
            IconOr(name, () => fallback, what);

        internal static Sprite IconOr(string name, Func<Sprite> fallback, string what)
        {
            var icon = Icon(name);
            if (icon)
            {
                Log.Info("Icons: " + what + " <- " + name + ".png (" + Note(name) + ")");
                return icon;
            }
            // The fallback thunk runs only on a miss.
            var fell = fallback != null ? fallback() : null;
            Log.Warning("Icons: " + what + ": " + name + ".png " + Note(name)
                        + "; fallback " + (fell ? fell.name : "none"));
            return fell;
        }

        internal static Texture TextureOr(string name, Texture fallback, string what)
        {
            var texture = Texture(name);
            if (texture)
            {
                Log.Info("Icons: " + what + " <- " + name + ".png (" + Note(name) + ")");
                return texture;
            }
            Log.Warning("Icons: " + what + ": " + name + ".png " + Note(name)
                        + "; fallback " + (fallback ? fallback.name : "none"));
            return fallback;
        }

        /// <summary>
        /// "?" appears when Texture has recorded no note for the name.
        /// </summary>
        private static string Note(string name) =>
            notes.TryGetValue(name, out var note) ? note : "?";
    }

}
