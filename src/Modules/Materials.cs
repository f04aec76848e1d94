using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhainonMod.Modules
{
    // Moves the bundle's materials from Unity's Standard shader onto the game's HGStandard, carrying the
    // main colour and texture, normal map, emission and smoothness across. The bundle ships on Standard
    // (what the editor exports); the game's deferred renderer lights only HGStandard. MaterialTuning
    // then applies materials.json on top of the converted values, and refuses a material still on Standard.
    internal static class Materials
    {
        internal const string HGStandardKey = "RoR2/Base/Shaders/HGStandard.shader";
        internal const string HGStandardLegacyPath = "Shaders/Deferred/HGStandard";

        private static Shader hgStandard;
        private static bool looked;

        /// <summary>
        /// The game's HGStandard shader, loaded once on first use; null when it could not be loaded.
        /// </summary>
        internal static Shader HGStandard
        {
            get
            {
                if (!hgStandard && !looked)
                {
                    // Looked up once: a miss is logged by Asset.Load and not retried.
                    looked = true;
                    hgStandard = Asset.Load<Shader>(HGStandardKey, HGStandardLegacyPath);
                }
                return hgStandard;
            }
        }

        /// <summary>
        /// Converts every Standard material on the renderers under root (inactive ones included) in
        /// place; a material shared by several renderers is converted once. Returns how many
        /// materials were converted; 0 when HGStandard is missing.
        /// </summary>
        internal static int ConvertAll(GameObject root)
        {
            if (!root) return 0;
            Shader shader = HGStandard;
            if (!shader)
            {
                Log.Warning("Materials: no HGStandard shader; " + root.name + " keeps its Standard materials");
                return 0;
            }
            var done = new HashSet<Material>();
            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                if (!renderer) continue;
                foreach (Material material in renderer.sharedMaterials)
                {
                    if (!material || done.Contains(material) || !IsStandard(material)) continue;
                    done.Add(material);
                    Convert(material, shader);
                }
            }
            if (done.Count > 0) Log.Debug("Materials: " + root.name + ": converted " + string.Join(", ", ListNames(done)));
            return done.Count;
        }

        // "Standard" and "Standard (Specular setup)" are both the editor's export shaders.
        private static bool IsStandard(Material material) =>
            material.shader && material.shader.name.StartsWith("Standard", StringComparison.Ordinal);

        private static IEnumerable<string> ListNames(IEnumerable<Material> materials)
        {
            foreach (Material material in materials) yield return material.name;
        }

        private static void Convert(Material material, Shader shader)
        {
            // Everything is read before the swap: afterwards the Standard names are gone.
            Color color = Read(material, "_Color", Color.white);
            Texture mainTex = material.HasProperty("_MainTex") ? material.GetTexture("_MainTex") : null;
            Vector2 mainScale = material.HasProperty("_MainTex") ? material.GetTextureScale("_MainTex") : Vector2.one;
            Vector2 mainOffset = material.HasProperty("_MainTex") ? material.GetTextureOffset("_MainTex") : Vector2.zero;
            Texture normal = material.HasProperty("_BumpMap") ? material.GetTexture("_BumpMap") : null;
            float normalStrength = material.HasProperty("_BumpScale") ? material.GetFloat("_BumpScale") : 1f;
            // Standard only emits with its keyword on; otherwise the emission colour is ignored.
            bool emits = material.IsKeywordEnabled("_EMISSION");
            Color emission = emits ? Read(material, "_EmissionColor", Color.black) : Color.black;
            Texture emissionTex = emits && material.HasProperty("_EmissionMap") ? material.GetTexture("_EmissionMap") : null;
            float smoothness = material.HasProperty("_Glossiness") ? material.GetFloat("_Glossiness") : 0.5f;
            bool cutout = material.IsKeywordEnabled("_ALPHATEST_ON");
            float cutoff = material.HasProperty("_Cutoff") ? material.GetFloat("_Cutoff") : 0.5f;

            material.shader = shader;

            Write(material, "_Color", color);
            if (material.HasProperty("_MainTex"))
            {
                material.SetTexture("_MainTex", mainTex);
                material.SetTextureScale("_MainTex", mainScale);
                material.SetTextureOffset("_MainTex", mainOffset);
            }
            if (normal && material.HasProperty("_NormalTex"))
            {
                material.SetTexture("_NormalTex", normal);
                Write(material, "_NormalStrength", normalStrength);
            }
            if (emits)
            {
                // HGStandard has no emission keyword: a black colour is "off". A coloured emission
                // without its own map emits over the whole surface, as on Standard.
                Write(material, "_EmColor", emission);
                if (material.HasProperty("_EmTex")) material.SetTexture("_EmTex", emissionTex ? emissionTex : Texture2D.whiteTexture);
                Write(material, "_EmPower", 1f);
            }
            else Write(material, "_EmColor", Color.black);
            Write(material, "_Smoothness", smoothness);
            if (cutout)
            {
                Write(material, "_EnableCutout", 1f);
                Write(material, "_Cutoff", cutoff);
                material.EnableKeyword("CUTOUT");
            }
        }

        private static Color Read(Material material, string property, Color fallback) =>
            material.HasProperty(property) ? material.GetColor(property) : fallback;

        private static void Write(Material material, string property, Color value)
        {
            if (material.HasProperty(property)) material.SetColor(property, value);
        }

        private static void Write(Material material, string property, float value)
        {
            if (material.HasProperty(property)) material.SetFloat(property, value);
        }
    }
}
