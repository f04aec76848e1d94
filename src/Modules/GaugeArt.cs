using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PhainonMod.Modules
{
    /// <summary>
    /// The HUD art (gauge, Khaslana card, conversion table): PNGs looked up beside the plug-in, in
    /// ui/, plugins/ui/ or the plug-in folder itself (see Candidates). A missing PNG gives a null
    /// sprite, and the image that wanted it stays disabled. The core art is the twelve star nodes
    /// in their three looks; without all of it the gauge and the card are not built.
    /// </summary>
    internal static class GaugeArt
    {
        internal const string FolderName = "ui";

        /// <summary>The star nodes around the gauge's ring.</summary>
        internal const int Stars = 12;

        internal static readonly string[] StarKinds = { "Glow", "Empty", "Active" };

        /// <summary>
        /// The art is exported at 1.5 pixels per layout unit: a 239 px tall crown is 159.3 units.
        /// </summary>
        internal const float PixelsPerUnit = 1.5f;

        internal static bool CoreAvailable { get; private set; }

        /// <summary>A short account of the core art for the log: how many star images, where from, which are missing.</summary>
        internal static string Summary { get; private set; } = "not loaded";

        /// <summary>The folders tried in order, each with the label the load notes report.</summary>
        internal static IEnumerable<(string folder, string label)> Candidates()
        {
            // With no plug-in directory the folders are relative to the working directory.
            string directory = Asset.pluginDirectory ?? "";
            yield return (Path.Combine(directory, FolderName), FolderName + "/");
            yield return (Path.Combine(directory, "plugins", FolderName), "plugins/" + FolderName + "/");
            yield return (directory, "plugin folder");
        }

        /// <summary>The file name of one star node: number 1-12, kind Glow, Empty or Active.</summary>
        internal static string StarName(int number, string kind)
        {
            return $"SpecialSpStar1408_{number:00}_{kind}";
        }

        /// <summary>Loads every star image once and records whether the core art is complete.</summary>
        internal static void Init()
        {
            int found = 0, total = 0;
            var missing = new List<string>();
            var sources = new HashSet<string>();
            for (int number = 1; number <= Stars; number++)
            {
                foreach (string kind in StarKinds)
                {
                    string name = StarName(number, kind);
                    total++;
                    if (Get(name))
                    {
                        found++;
                        UiArt.Find(name, out string where);
                        if (where != null) sources.Add(where);
                    }
                    else
                    {
                        missing.Add(name);
                    }
                }
            }
            CoreAvailable = found == total;
            Summary = $"{found} of {total} star images"
                + (sources.Count > 0 ? " from " + string.Join(", ", sources) : "")
                + (missing.Count > 0
                    ? $"; missing {string.Join(", ", missing.GetRange(0, Mathf.Min(3, missing.Count)))}"
                      + (missing.Count > 3 ? $" and {missing.Count - 3} more" : "")
                      + $" (looked in {Path.Combine(Asset.pluginDirectory ?? "", FolderName)}, plugins/{FolderName}/ and the plugin folder)"
                    : "");
        }

        /// <summary>The sprite of one PNG, or null when the file is missing or unreadable (cached either way).</summary>
        internal static Sprite Get(string spriteName)
        {
            return string.IsNullOrEmpty(spriteName) ? null : UiArt.Icon(spriteName);
        }

        /// <summary>The sprite's size in layout units, or the fallback when there is no sprite.</summary>
        internal static Vector2 Size(Sprite sprite, Vector2 fallbackSize)
        {
            if (!sprite)
            {
                return fallbackSize;
            }
            Rect rect = sprite.rect;
            return new Vector2(rect.width, rect.height) / PixelsPerUnit;
        }
    }
}
