using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using static PhainonMod.Visuals.ClipData;
using UnityEngine;
using UnityEngine.Rendering;

namespace PhainonMod.Modules
{
    // One materials.json lists the numbers, colours, vectors, textures and generated colour ramps for the mod's materials.
    // File name -> that material; inside, a shader property name, plus two conveniences: a toggle property such as "_FEON"
    // also switches its shader keyword, and "rim" is the fresnel rim laid out as a colour with a start, end and intensity
    // (or false/"off" to turn it off). "defaults" holds values applied to every entry, overridden key by key per entry.
    // Generated ramps are built in code and cached in memory. Missing, malformed or unconverted entries are logged and
    // skipped, the rest apply. Every property is remembered before its first change, so a reload or reset can put it back.
    internal static class MaterialTuning
    {
        internal const string FileName = "materials.json";

        internal const string RimKey = "rim";

        private const int RampWidth = 256;

        /// <summary>
        /// With no plugin directory the path is just the file name, relative to the working
        /// directory.
        /// </summary>
        internal static string FilePath => Path.Combine(Asset.pluginDirectory ?? "", FileName);

        internal static bool Loaded { get; private set; }

        internal static IReadOnlyList<string> Names => entryOrder;

        internal static void ApplyAtStartup()
        {
            try
            {
                if (ReadFile(out string why))  ApplyAll("startup");
                else                           Log.Info("MaterialTuning: " + why + "; materials keep the converter's values");
            }
            catch (Exception error)
            {
                // Every exception is caught here, so a bad file or apply never stops startup.
                Log.Error($"MaterialTuning: startup apply failed: {error}");
            }
        }

        // Reads the file again, puts every tuned property back to its original value and applies the file on top.
        internal static bool Reload(out string note)
        {
            if (!ReadFile(out note))  return false;
            // Restoring before applying matters: a key dropped from the file since the last apply
            // goes back to its original value instead of keeping the old tuned one. Reset also
            // clears the snapshots, so the apply below records the originals again.
            RestoreAll();
            int applied = ApplyAll("reload");
            // This note replaces the one ReadFile wrote.
            note = $"{entryOrder.Count} material entr{(entryOrder.Count == 1 ? "y" : "ies")} read, {applied} applied";
            return true;
        }

        // Puts tuned properties back to the values they had before the first change. With a name, that material only; without, every
        // tuned one. forgetEntry also drops its entry, so a later reload won't reapply it. Returns how many properties were restored.
        internal static int Reset(string name, bool forgetEntry = false)
        {
            // entries ignores case, so the order list is pruned with the same ignore-case rule to
            // keep both in step.
            if (forgetEntry && name != null && entries.Remove(name))
            {
                entryOrder.RemoveAll(existing => string.Equals(existing, name, StringComparison.OrdinalIgnoreCase));
            }

            int restored = 0;
            // ToList copies the snapshot table because entries are removed from it inside the
            // loop, which a live Dictionary enumeration would not allow.
            foreach (KeyValuePair<Material, Dictionary<string, Snapshot>> tuned in snapshots.ToList())
            {
                if (!tuned.Key)  continue;
                // Matched against the material's own name, ignoring case, not against the entry
                // key.
                if (name != null && !string.Equals(tuned.Key.name, name, StringComparison.OrdinalIgnoreCase))  continue;
                foreach (KeyValuePair<string, Snapshot> saved in tuned.Value)
                {
                    Restore(tuned.Key, saved.Key, saved.Value);
                    restored++;
                }
                // Dropping the snapshot means the next change records the value just restored,
                // which is the original.
                snapshots.Remove(tuned.Key);
            }
            return restored;
        }

        // --- the file ------------------------------------------------------------------------------------

        // Read materials.json into the defaults, the per-asset entries and the load order. False when there's no file or it won't parse,
        // with `note` saying why.
        private static bool ReadFile(out string note)
        {
            string path = FilePath;
            if (!File.Exists(path))
            {
                note = "no materials.json at " + path;
                return false;
            }

            object document;
            try
            {
                document = MiniJson.Parse(File.ReadAllText(path));
            }
            catch (Exception error)
            {
                note = "materials.json could not be parsed (" + error.GetType().Name + ": " + error.Message + ")";
                Log.Error("MaterialTuning: " + note);
                return false;
            }

            if (!(document is Dictionary<string, object> root) || !root.TryGetValue("materials", out object rawMaterials) || !(rawMaterials is Dictionary<string, object> materials))
            {
                note = "materials.json has no \"materials\" object";
                Log.Error("MaterialTuning: " + note);
                return false;
            }

            // When "defaults" is missing or not an object, the previous defaults are replaced with
            // none rather than kept.
            defaults = root.TryGetValue("defaults", out object rawDefaults) && rawDefaults is Dictionary<string, object> defaultsObject
                ? Fields(defaultsObject) : new List<KeyValuePair<string, object>>();

            // Values set live exist only in these entries, so a reread drops any that the file
            // does not hold.
            entries.Clear();
            entryOrder.Clear();
            foreach (KeyValuePair<string, object> entry in materials)
            {
                if (IsComment(entry.Key))  continue;
                if (!(entry.Value is Dictionary<string, object> fields))
                {
                    Log.Warning("MaterialTuning: \"" + entry.Key + "\" is not an object; skipped");
                    continue;
                }
                entries[entry.Key] = Fields(fields);
                entryOrder.Add(entry.Key);
            }

            Loaded = true;
            note = $"{entryOrder.Count} material entries";
            return true;
        }

        private static List<KeyValuePair<string, object>> Fields(Dictionary<string, object> source) => source.ToList();

        // Used for both "_comment_*" keys and keys beginning with "//".
        internal static bool IsComment(string key) => key.StartsWith("_comment", StringComparison.Ordinal) || key.StartsWith("//", StringComparison.Ordinal);

        // Applies every entry in file order; returns how many materials were found and tuned.
        private static int ApplyAll(string reason)
        {
            int applied = 0;

            foreach (string name in entryOrder)
            {
                Material material = Resolve(name, out string unsolved);
                if (!material)
                {
                    Log.Warning("MaterialTuning: \"" + name + "\": " + unsolved + "; skipped (check the name in materials.json)");
                    continue;
                }

                List<string> applied_fields = new List<string>();
                List<string> missed = new List<string>();
                List<KeyValuePair<string, object>> all_fields = Merged(name);                    // Applying "defaults" first, then the entry.

                foreach (KeyValuePair<string, object> field in all_fields)
                {
                    if (ApplyField(material, field.Key, field.Value, out string rejection))
                    {
                        applied_fields.Add(field.Key);
                    }
                    else
                    {
                        missed.Add(field.Key + ": " + rejection);
                    }
                }

                // Counts materials found, even when none of their fields applied.
                applied++;
                Log.Info($"MaterialTuning: {name}: {applied_fields.Count}/{all_fields.Count} field(s) applied ({reason}) [{string.Join(", ", applied_fields)}]");

                foreach (string message in missed)  { Log.Warning("MaterialTuning: " + name + ": " + message); }
            }
            return applied;
        }

        // Applied order for an entry: the "defaults" keys first, then the entry's own. A key present in both keeps the
        // position it has in "defaults" and takes the entry's value; the entry's other keys follow.
        internal static List<KeyValuePair<string, object>> Merged(string name)
        {
            // Example: defaults {a: 1, b: 2} and entry {b: 5, c: 3} give a: 1, b: 5, c: 3. Keys
            // match with ==, so they are case-sensitive here, while entry names are not.
            var merged = defaults.Where(item => !IsComment(item.Key)).ToList();

            if (entries.TryGetValue(name, out var own))
            {
                foreach (KeyValuePair<string, object> field in own.Where(item => !IsComment(item.Key)))
                {
                    int position = merged.FindIndex(existing => existing.Key == field.Key);
                    if (position >= 0) { merged[position] = field; }
                    else               { merged.Add(field); }
                }
            }

            return merged;
        }

        internal static List<KeyValuePair<string, object>> Own(string name) => entries.TryGetValue(name, out var own) ? own : new List<KeyValuePair<string, object>>();

        // The name → material mapping: the mod's bundle first, then the materials already loaded in the game.
        #region Resolve
        internal static Material Resolve(string name, out string why)
        {
            why = null;

            // A remembered hit is used only while it is still alive: a destroyed Unity object compares equal to null.
            if (resolved.TryGetValue(name, out Material known) && known)   return known;

            Material material = Asset.HasBundleAsset(name) ? Asset.LoadBundleAsset<Material>(name) : null;
            // This fallback matches names exactly and case-sensitively, while the resolved cache
            // is case-insensitive.
            if (!material)  { material = Resources.FindObjectsOfTypeAll<Material>().FirstOrDefault(m => m && m.name == name); }

            if (!material)  { why = "no such material in the bundle or loaded"; return null; }

            // A Standard shader is what a not-yet-converted asset looks like; it is refused with a reason in the log.
            if (!material.shader || material.shader.name.StartsWith("Standard", StringComparison.Ordinal))
            {
                why = "still on '" + (material.shader ? material.shader.name : "no shader") + "' (not converted to HGStandard yet)";
                return null;
            }

            // Only accepted materials are cached. A refused Standard material is looked up again
            // next time, so it is picked up once it has been converted.
            resolved[name] = material;
            return material;
        }
        #endregion

        // One field onto one material. Returns whether the material now shows what the file said.
        // A miss is logged by the caller together with the material's name: name the property and its type and the sentence is enough.
        internal static bool ApplyField(Material material, string key, object value, out string error)
        {
            error = null;

            if (key == RimKey)  { return ApplyRim(material, value, out error); }

            var shader = material.shader;
            int index = shader ? shader.FindPropertyIndex(key) : -1;
            // Both checks must pass: the shader must declare the key and the material must report
            // it. "rim" was handled above because it is not a shader property.
            if (index < 0 || !material.HasProperty(key))
            {
                error = "not a property of '" + (shader ? shader.name : "?") + "'";
                return false;
            }

            switch (shader.GetPropertyType(index))
            {
                case ShaderPropertyType.Float:
                case ShaderPropertyType.Range:

                    if (!TryNumber(value, out float number))
                    {
                        error = "expects a number, got " + ToJson(value);
                        return false;
                    }
                    if (shader.GetPropertyType(index) == ShaderPropertyType.Range)  // Verify if Slider number is out of scale of the Range
                    {
                        Vector2 range = shader.GetPropertyRangeLimits(index);
                        // The limits are inclusive and out-of-range values are refused, not
                        // clamped. On a Range(0, 1) slider, 1 is accepted and 1.5 is rejected.
                        if (number < range.x || number > range.y)
                        {
                            error = Fx(number) + " is outside " + Fx(range.x) + ".." + Fx(range.y);
                            return false;
                        }
                    }

                    // Remember runs before the Set call so the snapshot holds the value from
                    // before this change.
                    Remember(material, key);
                    material.SetFloat(key, number);

                    // A toggle property also switches its shader keyword.
                    string toggle = ToggleKeyword(shader, index, key);
                    // Any non-zero value switches the keyword on, so 0.5 on a toggle enables it.
                    if (toggle != null)  { SetKeyword(material, toggle, number != 0f); }
                    return true;

                case ShaderPropertyType.Color:

                    if (!TryColor(value, out Color color))
                    {
                        error = "expects [r, g, b] or [r, g, b, a] or \"#RRGGBB\", got " + ToJson(value);
                        return false;
                    }
                    Remember(material, key);
                    material.SetColor(key, color);
                    return true;

                case ShaderPropertyType.Vector:

                    // Two to four numbers; components not given stay 0, so [1, 2] becomes (1, 2,
                    // 0, 0).
                    if (!(value is List<object> items) || items.Count < 2 || items.Count > 4 || !items.All(item => TryNumber(item, out _)))
                    {
                        error = "expects [x, y(, z, w)], got " + ToJson(value);
                        return false;
                    }
                    Vector4 vector = default;
                    // The values were validated above; this second TryNumber only extracts them.
                    for (int c = 0; c < items.Count; c++)  { TryNumber(items[c], out float component); vector[c] = component; }
                    Remember(material, key);
                    material.SetVector(key, vector);
                    return true;

                case ShaderPropertyType.Texture:

                    // A null texture is a success, and the slot is then set to no texture.
                    if (!TryTexture(value, key, out Texture texture, out error))  return false;     // error is written by TryTexture inside the method.
                    Remember(material, key);
                    material.SetTexture(key, texture);
                    return true;

                default:
                    error = $"type {shader.GetPropertyType(index)} is not supported";
                    return false;
            }
        }

        // The fresnel rim the way the file writes it: FRESNEL_EMISSION with a generated colour ramp and the optional fresnel settings.
        private static bool ApplyRim(Material material, object value, out string error)
        {
            error = null;
            // && binds tighter than ||, so this reads as null, or false, or "off" in any case;
            // true is not an "off" and falls through to the object check below.
            if (value == null || value is bool keep && !keep || value is string word && word.Equals("off", StringComparison.OrdinalIgnoreCase))
            {
                // Turning the rim off writes only _FEON = 0, which also disables FRESNEL_EMISSION;
                // the ramp, power and boost keep whatever they were last set to.
                return ApplyField(material, "_FEON", 0f, out error);
            }

            if (!(value is Dictionary<string, object> settings))  { error = "expects {\"color\": [r, g, b], ...} or false, got " + ToJson(value); return false; }
            if (!settings.TryGetValue("color", out object colorValue) || !TryColor(colorValue, out Color color))
            {
                error = "rim needs \"color\": [r, g, b]";
                return false;
            }

            float start = Number(settings, "start", 0.45f);
            float end = Number(settings, "end", 1f);
            float intensity = Number(settings, "intensity", 0.6f);
            if (!(end > start))
            {
                error = "rim \"end\" (" + Fx(end) + ") must be greater than \"start\" (" + Fx(start) + ")";
                return false;
            }

            // Example: color [1, 0.5, 0], start 0.45, end 1, intensity 0.6 gives stops 0 and 0.45
            // black and 1 at (0.6, 0.3, 0). Alpha is 1 throughout, because each stop has three
            // colour values. The same settings give the same canonical JSON, so they reuse one
            // cached ramp.
            var stops = new List<object>   // black up to start, then rising to colour times intensity at end
            {
                new List<object> { 0.0, 0.0, 0.0, 0.0 },
                new List<object> { start, 0.0, 0.0, 0.0 },
                new List<object> { end, color.r * intensity, color.g * intensity, color.b * intensity }
            };

            var ramp = new Dictionary<string, object> { { "ramp", stops }, { "smooth", true } };
            // The ramp goes first and the keyword second, so a bad ramp never turns the rim on.
            // Fields already applied before a later failure stay applied.
            if (!ApplyField(material, "_FresnelRamp", ramp, out error) || !ApplyField(material, "_FEON", 1f, out error))
            {
                return false;
            }

            if (settings.TryGetValue("power", out object power) && !ApplyField(material, "_FresnelPower", power, out error))   return false;
            if (settings.TryGetValue("boost", out object boost) && !ApplyField(material, "_FresnelBoost", boost, out error))   return false;

            return true;
        }

        // --- live ----------------------------------------------------------------------------------------

        // One property set on whatever the name resolves to right now. Returns false with `error` when it can't be applied.
        // The value is also written into the entry for that material, so the entry reflects it.
        internal static bool SetLive(string name, string key, object value, out string error)
        {
            Material material = Resolve(name, out error);
            if (!material)  return false;
            if (!ApplyField(material, key, value, out error)) return false;
            // The entry is filed under the material's own name, not the name passed in. Entries
            // are case-insensitive, so a differently cased name finds the same entry.
            if (!entries.TryGetValue(material.name, out List<KeyValuePair<string, object>> own))
            {
                entries[material.name] = own = new List<KeyValuePair<string, object>>();
                entryOrder.Add(material.name);
            }
            int where = own.FindIndex(item => item.Key == key);
            if (where >= 0)  { own[where] = new KeyValuePair<string, object>(key, value); }
            else             { own.Add(new KeyValuePair<string, object>(key, value)); }
            return true;
        }

        // --- remembering and putting back ----------------------------------------------------------------

        // Remember a property's value before its first change, so a reset can put the material back how it shipped.
        private static void Remember(Material material, string key)
        {
            if (!snapshots.TryGetValue(material, out Dictionary<string, Snapshot> saved))
            {
                snapshots[material] = saved = new Dictionary<string, Snapshot>(StringComparer.Ordinal);
            }
            // Only the first change is recorded, so repeated applies keep the shipped value, not
            // an intermediate one.
            if (saved.ContainsKey(key))  return;

            Shader shader = material.shader;
            // Remember is only reached after ApplyField has validated the property, so the index
            // is valid.
            int index = shader.FindPropertyIndex(key);
            var snapshot = new Snapshot { type = shader.GetPropertyType(index) };
            switch (snapshot.type)
            {
                case ShaderPropertyType.Float:
                case ShaderPropertyType.Range:
                    snapshot.number = material.GetFloat(key);
                    snapshot.keyword = ToggleKeyword(shader, index, key);
                    snapshot.keywordOn = snapshot.keyword != null && material.IsKeywordEnabled(snapshot.keyword);
                    break;
                case ShaderPropertyType.Color:
                    snapshot.color = material.GetColor(key);
                    break;
                case ShaderPropertyType.Vector:
                    snapshot.vector = material.GetVector(key);
                    break;
                case ShaderPropertyType.Texture:
                    snapshot.texture = material.GetTexture(key);
                    break;
            }
            saved[key] = snapshot;
        }

        private static void Restore(Material material, string key, Snapshot snapshot)
        {
            switch (snapshot.type)
            {
                case ShaderPropertyType.Float:
                case ShaderPropertyType.Range:
                    material.SetFloat(key, snapshot.number);
                    if (snapshot.keyword != null)  { SetKeyword(material, snapshot.keyword, snapshot.keywordOn); }
                    break;
                case ShaderPropertyType.Color:
                    material.SetColor(key, snapshot.color);
                    break;
                case ShaderPropertyType.Vector:
                    material.SetVector(key, snapshot.vector);
                    break;
                case ShaderPropertyType.Texture:
                    material.SetTexture(key, snapshot.texture);
                    break;
            }
        }

        private static void RestoreAll() => Reset(null, false);

        // --- shader fields, addressed however the file spells them ---

        // The keyword a toggle property switches: from its [Toggle(KEYWORD)] attribute, else from the known HGStandard toggles.
        internal static string ToggleKeyword(Shader shader, int index, string key)
        {
            try
            {
                foreach (string attribute in shader.GetPropertyAttributes(index) ?? new string[0])
                {
                    if (attribute.StartsWith("Toggle(", StringComparison.Ordinal) && attribute.EndsWith(")", StringComparison.Ordinal))
                    {
                        // "Toggle(" is 7 characters, and the 8th removed is the closing
                        // parenthesis. "Toggle(DITHER)" (14 characters) gives Substring(7, 6) =
                        // "DITHER".
                        return attribute.Substring(7, attribute.Length - 8).Trim();
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached when the shader has no Toggle attribute for the property or reading
            // attributes threw. Lookup is case-sensitive.
            return KnownToggles.TryGetValue(key, out string keyword) ? keyword : null;
        }

        private static void SetKeyword(Material material, string keyword, bool on)
        {
            if (on)  material.EnableKeyword(keyword);
            else     material.DisableKeyword(keyword);
        }

        private static readonly Dictionary<string, string> KnownToggles = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "_EnableCutout", "CUTOUT" },
            { "_ForceSpecOn", "FORCE_SPEC" },
            { "_DitherOn", "DITHER" },
            { "_FEON", "FRESNEL_EMISSION" },
            { "_DoubleColorsOn", "USE_VERTEX_COLORS_FOR_FRESNEL_EMISSION_AND_FLOWMAP" },
            { "_PrintOn", "PRINT_CUTOFF" },
            { "_SplatmapOn", "SPLATMAP" },
            { "_ColorsOn", "USE_VERTEX_COLORS" },
            { "_FlowmapOn", "FLOWMAP" },
            { "_LimbRemovalOn", "LIMBREMOVAL" }
        };

        private static readonly string[] RimProperties = new string[] { "_FEON", "_FresnelRamp", "_FresnelPower", "_FresnelBoost" };

        // --- values ---

        internal static bool TryNumber(object value, out float number)
        {
            switch (value)
            {
                // JSON numbers arrive as double and are narrowed to float, so precision beyond
                // float is lost.
                case double d:   number = (float)d; return true;
                case float f:   number = f; return true;
                case int i:   number = i; return true;
                // Booleans count as numbers, so "_FEON": true is the same as 1.
                case bool b:   number = b ? 1f : 0f; return true;
                default:   number = 0f; return false;
            }
        }

        // [r, g, b] or [r, g, b, a] with channels in 0..1, or a "#RRGGBB" string.
        internal static bool TryColor(object value, out Color color)
        {
            color = Color.white;
            // A hex string without "#" gets one prepended, so "FF8000" and "#FF8000" read alike.
            if (value is string hex)   return ColorUtility.TryParseHtmlString(hex.StartsWith("#", StringComparison.Ordinal) ? hex : "#" + hex, out color);

            if (!(value is List<object> items) || items.Count < 3 || items.Count > 4)   return false;
            // Alpha defaults to 1 when only three channels are given. Any non-number channel fails
            // the whole colour.
            float[] channel = { 0, 0, 0, 1 };
            for (int i = 0; i < items.Count; i++)  { if (!TryNumber(items[i], out channel[i])) return false; }
            color = new Color(channel[0], channel[1], channel[2], channel[3]);
            return true;
        }

        // A texture reference (by name, resolved the way materials are) or a generated one ({"ramp": [[t, r, g, b], ...]}), cached under its canonical JSON.
        private static bool TryTexture(object value, string key, out Texture texture, out string error)
        {
            texture = null;
            error = null;
            if (value == null)   return true;                      // null on a texture means none

            // Material converts to bool, so a failed build returns null and false, with error set
            // by BuildRamp.
            if (value is Dictionary<string, object> spec)  { texture = BuildRamp(spec, key, out error); return texture; }

            if (!(value is string name))  { error = "expects a texture name, \"none\" or {\"ramp\": [...]}, got " + ToJson(value); return false; }
            
            // These words are matched case-insensitively before any lookup, so a real texture with
            // one of these names cannot be referenced by name. "none", "null" and "default" clear
            // the slot.
            switch (name.ToLowerInvariant())
            {
                case "none":
                case "null":
                case "default":  return true;
                case "white":    texture = Texture2D.whiteTexture;  return true;
                case "black":    texture = Texture2D.blackTexture;  return true;
                case "gray":
                case "grey":     texture = Texture2D.grayTexture;   return true;
            }

            if (ramps.TryGetValue(name, out Texture2D cached) && cached)  { texture = cached;  return true; }
            texture = Asset.HasBundleAsset(name) ? Asset.LoadBundleAsset<Texture>(name) : null;
            if (!texture)  { texture = Resources.FindObjectsOfTypeAll<Texture>().FirstOrDefault(t => t && t.name == name); }
            if (!texture)  { error = "no texture '" + name + "' in the bundle or loaded"; return false; }
            return true;
        }

        // A 256x1 colour ramp along t in 0..1, linear or smoothstepped between the 'ramp' stops.
        private static Texture2D BuildRamp(Dictionary<string, object> spec, string key, out string error)
        {
            error = null;
            string canonical = ToJson(spec);
            // The cache key is the whole spec as JSON, including "smooth" and key order. The same
            // spec used on two properties shares one texture, named after the first property.
            if (ramps.TryGetValue(canonical, out Texture2D existing) && existing)  return existing;

            if (!spec.TryGetValue("ramp", out object raw) || !(raw is List<object> stopList) || stopList.Count == 0)
            {
                error = "a generated texture needs \"ramp\": [[t, r, g, b], ...]";
                return null;
            }
            bool smooth = spec.TryGetValue("smooth", out object flag) && flag is bool s && s;

            var stops = new List<KeyValuePair<float, Color>>();
            foreach (object item in stopList)
            {
                // A stop is t followed by 3 or 4 colour values. Skip(1) hands those values to
                // TryColor as a list.
                if (!(item is List<object> stop) || stop.Count < 4 || stop.Count > 5 || !TryNumber(stop[0], out float position) || !TryColor(stop.Skip(1).ToList(), out Color color))
                {
                    error = "bad ramp stop " + ToJson(item) + " (expects [t, r, g, b] or [t, r, g, b, a])";
                    return null;
                }
                // Positions are clamped, so a stop at 1.2 lands at 1.
                stops.Add(new KeyValuePair<float, Color>(Mathf.Clamp01(position), color));
            }
            // Sorting lets stops appear in any order in the file.
            stops.Sort((a, b) => a.Key.CompareTo(b.Key));

            var texture = new Texture2D(RampWidth, 1, TextureFormat.RGBA32, false) { name = $"texPhainonTuningRamp{ramps.Count}{key}" };
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;
            // HideAndDontSave keeps the generated texture out of the hierarchy and out of scene
            // unloads. It lives for the session in the ramps cache.
            texture.hideFlags = HideFlags.HideAndDontSave;

            var pixels = new Color[RampWidth];
            for (int i = 0; i < RampWidth; i++)
            {
                // Dividing by 255 rather than 256 puts t = 0 on the first pixel and t = 1 on the
                // last.
                float t = i / 255f;
                pixels[i] = Sample(stops, t, smooth);
            }
            texture.SetPixels(pixels);
            texture.Apply(updateMipmaps: false, makeNoLongerReadable: false);
            ramps[canonical] = texture;
            return texture;
        }

        private static Color Sample(List<KeyValuePair<float, Color>> stops, float t, bool smooth)   // clamped to the ends: t below the first stop is the first colour
        {
            if (t <= stops[0].Key) return stops[0].Value;
            for (int i = 1; i < stops.Count; i++)
            {
                if (t <= stops[i].Key)
                {
                    float span = stops[i].Key - stops[i - 1].Key;
                    // Two stops at the same t give a zero span. f = 1 then takes the later stop's
                    // colour, a hard edge.
                    float f = span > 0f ? (t - stops[i - 1].Key) / span : 1f;
                    // Example: stops black at 0 and white at 1, t = 0.25 gives 0.25 grey linear
                    // and 0.15625 smoothstepped.
                    return Color.Lerp(stops[i - 1].Value, stops[i].Value, smooth ? Mathf.SmoothStep(0f, 1f, f) : f);
                }
            }
            return stops[stops.Count - 1].Value;
        }

        private static float Number(Dictionary<string, object> obj, string key, float fallback) => obj.TryGetValue(key, out object raw) && TryNumber(raw, out float v) ? v : fallback;

        // --- the file back -------------------------------------------------------------------------------

        internal static string EntryJson(string name) => "\"" + name + "\": " + ToJson(Own(name).ToDictionary(item => item.Key, item => item.Value)) + ",";

        // A JSON value the reader can read back: strings, numbers, true/false, lists, objects. No locale: 0.75, not 0,75.
        internal static string ToJson(object value)
        {
            var sb = new System.Text.StringBuilder();
            Write(sb, value);
            return sb.ToString();
        }

        private static void Write(System.Text.StringBuilder sb, object value)
        {
            switch (value)
            {
                case null:
                    sb.Append("null");
                    break;
                case bool b:
                    sb.Append(b ? "true" : "false");
                    break;
                case double d:
                    // Doubles go through float and four decimals, so 0.123456 is written as
                    // 0.1235.
                    sb.Append(Fx((float)d));
                    break;
                case float f:
                    sb.Append(Fx(f));
                    break;
                case int i:
                    sb.Append(i.ToString(CultureInfo.InvariantCulture));
                    break;
                case string s:
                    // Only backslash and double quote are escaped.
                    sb.Append('"').Append(s.Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"');
                    break;
                case List<object> items:
                    sb.Append('[');
                    for (int i = 0; i < items.Count; i++) { if (i > 0)  { sb.Append(", "); } Write(sb, items[i]); }
                    sb.Append(']');
                    break;
                case Dictionary<string, object> obj:
                    sb.Append('{');
                    bool first = true;
                    foreach (KeyValuePair<string, object> pair in obj.ToList())
                    {
                        if (!first)  { sb.Append(", "); } first = false;
                        Write(sb, pair.Key); sb.Append(": "); Write(sb, pair.Value);
                    }
                    sb.Append('}');
                    break;
                default:
                    sb.Append('"').Append(value).Append('"');
                    break;
            }
        }

        // Decimal point, up to four decimals, invariant culture.
        internal static string Fx(float v) => v.ToString("0.####", CultureInfo.InvariantCulture);

        private static List<KeyValuePair<string, object>> defaults = new List<KeyValuePair<string, object>>();

        private static readonly Dictionary<string, List<KeyValuePair<string, object>>> entries = new Dictionary<string, List<KeyValuePair<string, object>>>(StringComparer.OrdinalIgnoreCase);

        private static readonly List<string> entryOrder = new List<string>();

        private static readonly Dictionary<string, Material> resolved = new Dictionary<string, Material>(StringComparer.OrdinalIgnoreCase);

        private static readonly Dictionary<Material, Dictionary<string, Snapshot>> snapshots = new Dictionary<Material, Dictionary<string, Snapshot>>();

        private static readonly Dictionary<string, Texture2D> ramps = new Dictionary<string, Texture2D>(StringComparer.Ordinal);

        /// <summary>
        /// Only the fields that match type are filled. keyword is null when the property has no
        /// toggle.
        /// </summary>
        private struct Snapshot
        {
            public ShaderPropertyType type;
            public float number;
            public Color color;
            public Vector4 vector;
            public Texture texture;
            public string keyword;
            public bool keywordOn;
        }
    }
}
