/*
 * Builds dynamic TextMeshPro font assets from font files on disk for panel text, with a second
 * family to use when the first cannot be built. Get(Weight) asks for the Neue Haas Grotesk asset,
 * and if that attempt is recorded but produced nothing, it asks for Tex Gyre Heros instead.
 * Get(Family, Weight, ...) maps the weight to a file name, locates the file through Candidates and
 * Find, and builds the asset in Create, which borrows the HUD default font's shader and uses that
 * font for missing glyphs. Every attempt, success or failure, is stored in a cache keyed by file
 * name, so once a HUD font exists each file is tried at most once. Summary, Describe and the log
 * lines report what was found and built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore.LowLevel;
using Object = UnityEngine.Object;

namespace PhainonMod.Modules
{
    /// <summary>
    /// Neue Haas Grotesk replaces the HUD's default face on the panels' text. Its Regular file
    /// serves every weight, with SemiBold and Bold synthetic. It is looked for in the Windows
    /// Fonts folder or the per-user one. If it is missing, Tex Gyre Heros is used. That face is
    /// looked for next to the DLL, in <c>fonts</c>, <c>plugins/fonts</c> or the plugin folder.
    /// The first file found wins. If no face can be created, the HUD default stands.
    /// </summary>
    internal static class PanelFonts
    {
        /// <summary>
        /// The font families a file can come from; FileName picks that family's file array.
        /// </summary>
        internal enum Family
        {
            BarlowSemiCondensed,
            TexGyreHeros,
            NeueHaasGrotesk
        }

        /// <summary>
        /// The weight's integer value indexes each family's file array, so the enum order must
        /// match the array order: Regular at 0, SemiBold at 1, Bold at 2.
        /// </summary>
        internal enum Weight
        {
            Regular,
            SemiBold,
            Bold
        }

        /// <summary>
        /// Subfolder name used by Candidates under the plugin directory, both directly and under
        /// "plugins".
        /// </summary>
        internal const string FolderName = "fonts";
        internal const Family Selected = Family.NeueHaasGrotesk;

        /// <summary>
        /// One distinct file per weight, so this family needs three files on disk.
        /// </summary>
        private static readonly string[] BarlowFiles =
        {
            "BarlowSemiCondensed-Regular.ttf",
            "BarlowSemiCondensed-SemiBold.ttf",
            "BarlowSemiCondensed-Bold.ttf"
        };

        /// <summary>
        /// SemiBold and Bold share one file, so they share one cache entry and one asset.
        /// </summary>
        private static readonly string[] HerosFiles =
        {
            "texgyreheros-regular.otf",
            "texgyreheros-bold.otf",
            "texgyreheros-bold.otf"
        };

        /// <summary>
        /// All three weights name the Regular file, so they resolve to a single cache entry and a
        /// single asset; SyntheticBold relies on this sharing.
        /// </summary>
        private static readonly string[] NeueHaasFiles =
        {
            "NHaasGroteskTXPro-Rg.ttf",
            "NHaasGroteskTXPro-Rg.ttf",
            "NHaasGroteskTXPro-Rg.ttf"
        };

        /// <summary>Point size the runtime atlas is rasterized at, and the padding around each glyph.</summary>
        internal const int SamplingPointSize = 72;
        /// <summary>
        /// At 72 points with 7 texels of padding, the padding is about a tenth of the sampling size
        /// on each side of every glyph.
        /// </summary>
        internal const int AtlasPadding = 7;
        /// <summary>
        /// Width and height of the square atlas, in texels.
        /// </summary>
        internal const int AtlasSize = 1024;

        /// <summary>The shader looked up for TMP's mobile SDF reference.</summary>
        private const string MobileSdfShaderName = "TextMeshPro/Mobile/Distance Field";

        /// <summary>
        /// Keyed case-insensitively by file name, not by family and weight, so weights sharing a
        /// file share an entry. Failed attempts are stored too, which stops them from being
        /// retried.
        /// </summary>
        private static readonly Dictionary<string, Entry> cache = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Makes Get(Weight) write its Neue-or-fallback line only once per session.
        /// </summary>
        private static bool fallbackLogged;

        internal static string FileName(Family family, Weight weight)
        {
            // Families not listed here, including Barlow, fall to the default branch.
            switch (family)
            {
                case Family.TexGyreHeros: return HerosFiles[(int)weight];
                case Family.NeueHaasGrotesk: return NeueHaasFiles[(int)weight];
                default: return BarlowFiles[(int)weight];
            }
        }

        private static bool IsSystemFont(Family family)
        {
            // Only Neue is searched for in the system font folders; every other family is searched
            // for beside the plugin.
            return family == Family.NeueHaasGrotesk;
        }

        private static Family? FallbackOf(Family family)
        {
            // Only a system family has a fallback, and that fallback is Tex Gyre Heros; the other
            // families return null.
            return IsSystemFont(family) ? (Family?)Family.TexGyreHeros : null;
        }

        /// <summary>The places a face is looked for; the first that holds the file wins.</summary>
        private static string[] Candidates(Family family)
        {
            // A system family never looks in the plugin folders, and a bundled family never looks
            // in the system folders.
            if (IsSystemFont(family))
            {
                return SystemFontFolders();
            }
            // With no plugin directory, the three candidates become relative paths: "fonts",
            // "plugins/fonts" and the bare file name.
            var directory = Asset.pluginDirectory ?? "";
            return new[] { Path.Combine(directory, FolderName), Path.Combine(directory, "plugins", FolderName), directory };
        }

        private static string[] SystemFontFolders()
        {
            // The result holds zero, one or two folders, in a fixed order: the machine folder
            // first, then the per-user folder. Shown depends on that order.
            var folders = new List<string>();
            var windowsFolder = SpecialFolder(Environment.SpecialFolder.Fonts);
            if (windowsFolder == null)
            {
                // Used only when the special-folder lookup gave nothing or threw.
                var windir = Environment.GetEnvironmentVariable("WINDIR");
                windowsFolder = string.IsNullOrEmpty(windir) ? null : Path.Combine(windir, "Fonts");
            }
            if (windowsFolder != null)
            {
                folders.Add(windowsFolder);
            }
            // The per-user install location is built under local application data, from the
            // environment variable if the special folder is unavailable.
            var perUser = SpecialFolder(Environment.SpecialFolder.LocalApplicationData)
                          ?? Environment.GetEnvironmentVariable("LOCALAPPDATA");
            if (!string.IsNullOrEmpty(perUser))
            {
                folders.Add(Path.Combine(perUser, "Microsoft", "Windows", "Fonts"));
            }
            return folders.ToArray();
        }

        private static string SpecialFolder(Environment.SpecialFolder folder)
        {
            try
            {
                // An empty result is turned into null so that callers test only for null.
                var path = Environment.GetFolderPath(folder);
                return string.IsNullOrEmpty(path) ? null : path;
            }
            catch (Exception exception)
            {
                Log.Trace($"Panel fonts: GetFolderPath({folder}) threw {exception.GetType().Name}: {exception.Message}");
                return null;
            }
        }

        private static string Places(Family family)
        {
            return IsSystemFont(family)
                ? "the Windows Fonts folder or the per-user one"
                : "<plugin>/fonts/, <plugin>/plugins/fonts/ or the plugin folder";
        }

        private static string Shown(string path)
        {
            if (path == null)
            {
                return "none";
            }
            var folders = SystemFontFolders();
            var folder = Path.GetDirectoryName(path);
            var label = folders.Length > 0 && string.Equals(folder, folders[0], StringComparison.OrdinalIgnoreCase)
                ? "Windows Fonts"
                : folders.Length > 1 && string.Equals(folder, folders[1], StringComparison.OrdinalIgnoreCase)
                    ? "per-user Fonts"
                    : null;
            return label == null ? path : label + "/" + Path.GetFileName(path);
        }

        internal static string Find(Family family, string file)
        {
            // Folders are tried in Candidates order, and the first existing file is returned. An
            // exception for one folder, such as one from bad path characters, is traced and the
            // search moves on to the next folder.
            foreach (var folder in Candidates(family))
            {
                try
                {
                    var candidate = Path.Combine(folder, file);
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
                catch (Exception exception)
                {
                    Log.Trace($"Panel fonts: checking {file} in {folder} threw {exception.GetType().Name}: {exception.Message}");
                }
            }
            // Null means no candidate folder holds the file.
            return null;
        }

        /// <summary>One line saying whether and where Neue is installed, and the state of the fallback.</summary>
        internal static string Summary
        {
            get
            {
                // This searches the disk on every read and does not consult the cache, so it can
                // report a file that has not been built yet.
                var fallback = FallbackOf(Family.NeueHaasGrotesk);
                // This branch covers a family with no fallback and reports only that family's
                // files.
                if (fallback == null)
                {
                    return $"panel font {Family.NeueHaasGrotesk}: {FileCheck(Family.NeueHaasGrotesk)}";
                }
                var neue = FileName(Family.NeueHaasGrotesk, Weight.Regular);
                // Only the Regular file is checked for Neue, because every weight maps to it.
                var neuePath = Find(Family.NeueHaasGrotesk, neue);
                return neuePath == null
                    ? $"panel font {Family.NeueHaasGrotesk}: missing ({neue} not in {Places(Family.NeueHaasGrotesk)}); " +
                      $"{fallback.Value} used: {FileCheck(fallback.Value)}"
                    : $"panel font {Family.NeueHaasGrotesk}: found {Shown(neuePath)} (SemiBold and Bold synthetic); " +
                      $"fallback {fallback.Value}: {FileCheck(fallback.Value)}";
            }
        }

        private static string FileCheck(Family family)
        {
            var absent = new List<string>();
            // Missing file names are de-duplicated, so Heros with no bold file reports "missing
            // texgyreheros-bold.otf" once, not twice.
            foreach (Weight weight in Enum.GetValues(typeof(Weight)))
            {
                var file = FileName(family, weight);
                if (Find(family, file) == null && !absent.Contains(file))
                {
                    absent.Add(file);
                }
            }
            return absent.Count == 0 ? "files found" : "missing " + string.Join(", ", absent);
        }

        /// <summary>
        /// The TMP font asset for a weight: Neue, or the fallback family. Returns null if neither
        /// source can produce one, and then the caller keeps the HUD default. Each file is created
        /// once, on the first call that has a HUD font to take as its fallback.
        /// </summary>
        internal static TMP_FontAsset Get(Weight weight)
        {
            // Creation is attempted here, or the cached result is reused. If no HUD font is
            // available, nothing is cached and the result is null.
            var neue = Get(Family.NeueHaasGrotesk, weight);
            // The cache check tells an attempt that failed apart from one that has not been made
            // yet. Without a HUD font the fallback is not tried, and null is returned.
            if (FallbackOf(Family.NeueHaasGrotesk) is Family fallback
                && cache.TryGetValue(FileName(Family.NeueHaasGrotesk, weight), out var entry))
            {
                if (!fallbackLogged)
                {
                    fallbackLogged = true;
                    // The message distinguishes a file that was never found (path null) from one
                    // that was found but could not be built.
                    Log.Info(neue != null
                        ? $"Panel fonts: {Family.NeueHaasGrotesk} from {Shown(entry.path)} (SemiBold and Bold synthetic)."
                        : $"Panel fonts: {Family.NeueHaasGrotesk} not {(entry.path == null ? "found" : "created")} " +
                          $"({entry.error}); {fallback} used.");
                }
                // If Neue was built it is returned for every weight. Otherwise the fallback
                // family's asset is returned, which may also be null.
                return neue != null ? neue : Get(fallback, weight);
            }
            return neue;
        }

        /// <summary>
        /// True when a weight other than Regular is rendered from Neue's Regular file, and so
        /// by TMP's synthetic boldness.
        /// </summary>
        internal static bool SyntheticBold(Weight weight)
        {
            // With the current tables, SemiBold and Bold give the Regular file name and so pass
            // the check below.
            var file = FileName(Family.NeueHaasGrotesk, weight);
            if (weight == Weight.Regular
                || !string.Equals(file, FileName(Family.NeueHaasGrotesk, Weight.Regular), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            // This is true only if the asset actually returned is Neue's cached asset. When the
            // fallback family is used, the answer is false even for SemiBold or Bold.
            var asset = Get(weight);
            return asset && cache.TryGetValue(file, out var entry) && entry.asset == asset;
        }

        internal static TMP_FontAsset Get(Family family, Weight weight, TMP_FontAsset hudFont = null)
        {
            var file = FileName(family, weight);
            // A hit returns the stored result, even a null asset from a failed attempt, so a
            // failure is not retried.
            if (cache.TryGetValue(file, out var cached))
            {
                return cached.asset;
            }
            if (!hudFont)
            {
                // When no HUD font is passed in, the game's default language font is used; its
                // material shader and its glyphs are both needed by Create.
                hudFont = RoR2.UI.HGTextMeshProUGUI.defaultLanguageFont;
            }
            if (!hudFont)
            {
                // Nothing is cached here, so a later call made once the HUD font exists will try
                // again.
                return null;
            }
            var entry = Create(family, file, hudFont);
            // The entry is stored whatever the outcome, so Describe can report the error and path
            // later.
            cache[file] = entry;
            if (!entry.asset)
            {
                // An uninstalled system font is expected, so it is only traced. A bundled file
                // that is missing, or any file that fails to build, is logged as a warning.
                if (entry.path == null && IsSystemFont(family))
                {
                    Log.Trace($"Panel font {file}: not on this machine ({entry.error}).");
                }
                else
                {
                    var next = FallbackOf(family) is Family fallback
                        ? $"{fallback} or the HUD font"
                        : "the HUD font";
                    Log.Warning($"Panel font {file}: not created ({entry.error}); {next} is used instead.");
                }
            }
            return entry.asset;
        }

        /// <summary>A one-line account of one weight: file, face, shader, atlas.</summary>
        internal static string Describe(Family family, Weight weight)
        {
            var file = FileName(family, weight);
            // No entry means Get has never run for this file with a HUD font available.
            if (!cache.TryGetValue(file, out var entry))
            {
                return $"{file}: not tried (no HUD font yet)";
            }
            if (!entry.asset)
            {
                return $"{file}: NOT created ({entry.error}), path {entry.path ?? "none"}";
            }
            var font = entry.asset;
            var texture = font.atlasTexture;
            // Counts the atlas pages; a dynamic atlas can hold more than the first one.
            var pages = font.atlasTextures == null ? 0 : font.atlasTextures.Length;
            return $"{file}: created from {entry.path}; face '{font.faceInfo.familyName}' '{font.faceInfo.styleName}' " +
                   $"(point size {font.faceInfo.pointSize}); shader at creation {entry.createdShader}, now {entry.finalShader}; " +
                   $"atlas {font.atlasWidth}x{font.atlasHeight} configured, texture {(texture ? texture.width + "x" + texture.height : "none")}, " +
                   $"{pages} page(s), {font.characterTable.Count} character(s)";
        }

        /// <summary>
        /// The outcome of one creation attempt. A null asset means failure, and error gives the
        /// reason. A null path means the file was not found.
        /// </summary>
        private sealed class Entry
        {
            internal TMP_FontAsset asset;
            internal string path;
            internal string error;
            /// <summary>
            /// The material's shader name as TMP created it and after it was swapped to the HUD's
            /// shader; Describe prints both.
            /// </summary>
            internal string createdShader;
            internal string finalShader;
        }

        private static Entry Create(Family family, string file, TMP_FontAsset hudFont)
        {
            // Path lookup comes first, so a missing file ends the attempt before any shader or TMP
            // work is done.
            var entry = new Entry { path = Find(family, file) };
            if (entry.path == null)
            {
                entry.error = $"no {file} in {Places(family)}";
                return entry;
            }
            // The HUD font's material shader is applied to the new asset's material below, so a
            // HUD font without one stops creation.
            var shader = hudFont.material ? hudFont.material.shader : null;
            if (!shader)
            {
                entry.error = $"the HUD font {hudFont.name} has no material shader";
                return entry;
            }

            Font font = null;
            try
            {
                // without a mobile SDF shader in the game, TMP's reference is seeded with the HUD's shader
                Shader mobileSdf = null;
                // A throwing lookup is traced and treated as not found, which leads to the seeding
                // branch.
                try { mobileSdf = RoR2.LegacyShaderAPI.Find(MobileSdfShaderName); }
                catch (Exception exception) { Log.Trace($"Panel fonts: LegacyShaderAPI.Find(\"{MobileSdfShaderName}\") threw {exception.GetType().Name}: {exception.Message}"); }
                if (!mobileSdf)
                {
                    // Private static TMP field, reached by reflection. Setting it changes it for
                    // the whole process, not just for this asset, and it has to be in place before
                    // CreateFontAsset runs.
                    var field = typeof(ShaderUtilities).GetField(
                        "k_ShaderRef_MobileSDF", BindingFlags.NonPublic | BindingFlags.Static);
                    if (field == null)
                    {
                        entry.error = $"no '{MobileSdfShaderName}' shader and no ShaderUtilities.k_ShaderRef_MobileSDF to seed";
                        return entry;
                    }
                    field.SetValue(null, shader);
                    Log.Info($"Panel fonts: no '{MobileSdfShaderName}' shader; TMP's mobile SDF reference set to the HUD's {shader.name}.");
                }

                // The Font object is hidden and never saved with a scene. It is destroyed on every
                // failure path below so that it does not linger.
                font = new Font(entry.path)
                {
                    hideFlags = HideFlags.HideAndDontSave
                };

                // The atlas is dynamic, so glyphs are rasterized into it as text asks for them,
                // not all at once here.
                var asset = TMP_FontAsset.CreateFontAsset(
                    font,
                    samplingPointSize: SamplingPointSize,
                    atlasPadding: AtlasPadding,
                    renderMode: GlyphRenderMode.SDFAA,
                    atlasWidth: AtlasSize,
                    atlasHeight: AtlasSize,
                    atlasPopulationMode: AtlasPopulationMode.Dynamic);
                if (!asset)
                {
                    entry.error = "FontEngine.LoadFontFace refused the font";
                    Object.Destroy(font);
                    return entry;
                }
                // The asset is named after the file without its extension; for example,
                // texgyreheros-bold.otf becomes "texgyreheros-bold", and its material becomes
                // "texgyreheros-bold Material".
                asset.name = Path.GetFileNameWithoutExtension(file);

                // the asset's own material takes the HUD's shader
                var material = asset.material;
                // The shader name before the swap is recorded, or "null" if there is no material
                // or shader.
                entry.createdShader = material && material.shader ? material.shader.name : "null";
                if (material)
                {
                    material.shader = shader;
                    material.name = asset.name + " Material";
                    material.hideFlags = HideFlags.HideAndDontSave;
                }
                entry.finalShader = material && material.shader ? material.shader.name : "null";

                asset.hideFlags = HideFlags.HideAndDontSave;
                // the first atlas page gets the same flags as the asset
                if (asset.atlasTextures != null && asset.atlasTextures.Length > 0 && asset.atlasTextures[0])
                {
                    asset.atlasTextures[0].hideFlags = HideFlags.HideAndDontSave;
                }
                // missing glyphs fall back to the HUD's own font
                if (asset.fallbackFontAssetTable == null)
                {
                    asset.fallbackFontAssetTable = new List<TMP_FontAsset>();
                }
                // The HUD font is appended after any fallbacks the asset already has.
                asset.fallbackFontAssetTable.Add(hudFont);
                entry.asset = asset;
            }
            catch (Exception exception)
            {
                // The error holds the exception's type name and message. The Font is destroyed if
                // it was made before the throw.
                entry.error = $"{exception.GetType().Name}: {exception.Message}";
                if (font)
                {
                    Object.Destroy(font);
                }
            }
            return entry;
        }
    }
}
