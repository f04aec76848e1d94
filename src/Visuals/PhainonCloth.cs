/*
 * When the config option is on, AddTo finds Root_M under the rig, has ClothShared build leg
 * capsules, then walks every chain root name listed in Chains beneath Root_M. Each root found is
 * recorded in the static groupOf map and given a chain, with the leg capsules passed only to skirt
 * and non-back ribbon chains. Apply then picks tuning by looking up the bone's m_Root name in
 * groupOf, so a root must be registered before its bone is tuned. AddTo returns a one-line status
 * string with per-group counts and any missing bone names.
 */
using RoR2;
using RoR2.ContentManagement;
using System.Collections.Generic;
using UnityEngine;
using static PhainonMod.Modules.Prefabs;

namespace PhainonMod.Visuals
{
    // Spring-bone setup for the body's skirt, ribbon, cloak and hair chains.
    internal static class PhainonCloth
    {
        /// <summary>
        /// Selects the tuning set for a chain; TuningOf maps every value other than Cloak, Ribbon
        /// and Skirt to Hair.
        /// </summary>
        internal enum Group
        {
            Skirt,
            Ribbon,
            Cloak,
            Hair
        }

        /// <summary>
        /// Every chain root is searched beneath this bone, not the whole rig, so a chain outside it
        /// is reported as missing.
        /// </summary>
        internal const string RootBoneName = "Root_M";

        internal static readonly ClothShared.Tuning Skirt = new()
        {
            damping = 0.35f,
            elasticity = 0.1f,
            stiffness = 0.5f,
            inert = 0.3f,
            endLength = 1.0f,
            radius = 0.03f
        };
        internal static readonly ClothShared.Tuning Ribbon = new()
        {
            damping = 0.3f,
            elasticity = 0.08f,
            stiffness = 0.4f,
            inert = 0.25f,
            endLength = 1.0f,
            radius = 0.02f
        };
        /// <summary>
        /// Cloak and Hair have radius 0 and never receive leg capsules from AddTo.
        /// </summary>
        internal static readonly ClothShared.Tuning Cloak = new()
        {
            damping = 0.45f,
            elasticity = 0.12f,
            stiffness = 0.75f,
            inert = 0.5f,
            endLength = 1.0f,
            radius = 0f
        };
        internal static readonly ClothShared.Tuning Hair = new()
        {
            damping = 0.5f,
            elasticity = 0.15f,
            stiffness = 0.8f,
            inert = 0.5f,
            endLength = 1.0f,
            radius = 0f
        };

        /// <summary>
        /// Keyed by name in groupOf, so a root listed under two groups would end up tuned as the
        /// later one.
        /// </summary>
        internal static readonly (Group group, string[] roots)[] Chains =
        {
            (Group.Skirt, new[]
            {
                "skirtBL_a_01_JNT", "skirtBL_b_01_JNT", "skirtBR_a_01_JNT", "skirtBR_b_01_JNT",
                "skirtL_01_JNT", "skirtR_01_JNT", "SkirtFL_a_00_JNT", "SkirtFL_b_00_JNT",
                "SkirtFR_a_00_JNT", "SkirtFR_b_00_JNT"
            }),
            (Group.Ribbon, new[]
            {
                "RibbonL_a_00_JNT", "RibbonL_b_00_JNT", "RibbonL_c_00_JNT", "RibbonR_a_00_JNT",
                "RibbonR_b_00_JNT", "RibbonR_c_00_JNT", "RibbonBL_a_00_JNT", "RibbonBL_b_00_JNT"
            }),
            (Group.Cloak, new[] { "ClothL_a_00_JNT" }),
            (Group.Hair, new[]
            {
                "HairBL_00_JNT", "HairBM_00_JNT", "HairBR_00_JNT", "HairFM_00_JNT",
                "HairL_a_00_JNT", "HairL_b_00_JNT", "HairR_a_00_JNT", "HairR_b_00_JNT",
                "HairU_a_00_JNT", "HairU_b_00_JNT"
            })
        };

        // Leg segments as (start bone, end bone, radius).
        private static readonly (string owner, string end, float radius)[] LegCapsules =
        {
            ("Hip_L", "Knee_L", 0.055f),
            ("Knee_L", "Ankle_L", 0.05f),
            ("Ankle_L", "Toes_L", 0.045f),
            ("Hip_R", "Knee_R", 0.055f),
            ("Knee_R", "Ankle_R", 0.05f),
            ("Ankle_R", "Toes_R", 0.045f)
        };

        // Filled as each chain's root is added.
        private static readonly Dictionary<string, Group> groupOf = new();

        // Skirt chains and all ribbons except the back ones collide with the leg capsules.
        private static bool CollidesWithLegs(Group group, string chainRootName)
        {
            // For example RibbonBL_a_00_JNT gives false and RibbonL_a_00_JNT gives true; Cloak and
            // Hair always give false.
            return group == Group.Skirt || (group == Group.Ribbon && !chainRootName.StartsWith("RibbonBL"));
        }

        internal static ClothShared.Tuning TuningOf(Group group)
        {
            return group switch
            {
                Group.Cloak => Cloak, Group.Ribbon => Ribbon, Group.Skirt => Skirt, _ => Hair
            };
        }

        internal static string AddTo(Transform rig)
        {
            // Nothing is added when the option is off; the caller only gets a status string back.
            if (!PhainonMod.Modules.Config.phainonAirClothPhysics.Value) return "air cloth physics off (config)";
            var root = FindDeep(rig, RootBoneName);
            // Unity's bool test on the Transform fails for both null and destroyed objects.
            if (!root) return "air cloth physics: no Root_M under " + rig.name + ", none added";
            var missing = new List<string>();
            // One capsule set is built and shared by every leg-colliding chain; the missing list
            // is passed in so the summary can show whatever it records.
            var legs = ClothShared.AddLegCapsules(rig, root, LegCapsules, missing);
            var summary = new List<string>();
            foreach (var (group, roots) in Chains)
            {
                var added = 0;
                foreach (var rootName in roots)
                {
                    var bone = FindDeep(root, rootName);
                    if (!bone) { missing.Add(rootName); continue; }
                    // Recorded before Apply runs, since Apply reads groupOf to choose the tuning.
                    groupOf[rootName] = group;
                    // Chains that do not collide with legs get null instead of the capsule set.
                    Apply(ClothShared.AddChain(rig.gameObject, bone,
                        CollidesWithLegs(group, rootName) ? legs : null));
                    added++;
                }
                // For example "skirt 8/10" when two of the ten skirt roots were not found.
                summary.Add($"{group.ToString().ToLowerInvariant()} {added}/{roots.Length}");
            }
            return $"air cloth physics: {string.Join(", ", summary)} chains, {legs.Count} leg capsules" +
                   (missing.Count > 0 ? ", missing [" + string.Join(", ", missing) + "]" : "");
        }

        internal static Group GroupOf(DynamicBone bone)
        {
            var root = bone.m_Root;
            // A null m_Root or an unregistered name falls back to Skirt tuning.
            return root && groupOf.TryGetValue(root.name, out var group) ? group : Group.Skirt;
        }

        internal static void Apply(DynamicBone bone)
        {
            var tuning = TuningOf(GroupOf(bone));
            ClothShared.Write(bone, tuning, tuning.radius);
        }
    }
}
