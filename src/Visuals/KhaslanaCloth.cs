using System;
using System.Collections.Generic;
using UnityEngine;
using static PhainonMod.Modules.Prefabs;

namespace PhainonMod.Visuals
{
    // Spring-bone setup for Khaslana's coat tails and wings, the KhaslanaRig counterpart of PhainonCloth.
    // The chain roots are found by name: the first joint of each coat or wing chain ("..._01_JNT" whose
    // name carries the group's word and whose parent does not).
    internal static class KhaslanaCloth
    {
        internal enum Group
        {
            Coat,
            Wings
        }

        /// <summary>
        /// The coat swings freely and collides with the legs; the wings are stiffer and never collide.
        /// </summary>
        internal static readonly ClothShared.Tuning Coat = new()
        {
            damping = 0.3f,
            elasticity = 0.08f,
            stiffness = 0.45f,
            inert = 0.3f,
            endLength = 1.0f,
            radius = 0.04f
        };
        internal static readonly ClothShared.Tuning Wings = new()
        {
            damping = 0.5f,
            elasticity = 0.15f,
            stiffness = 0.8f,
            inert = 0.55f,
            endLength = 1.0f,
            radius = 0f
        };

        /// <summary>The words that mark a joint as part of a group's chain, matched ignoring case.</summary>
        private static readonly (Group group, string[] words)[] GroupWords =
        {
            (Group.Coat, new[] { "Coat", "Tail", "Cloth", "Cape", "Skirt" }),
            (Group.Wings, new[] { "Wing" }),
        };

        // Khaslana's legs, as (start bone, end bone, radius in metres).
        private static readonly (string owner, string end, float radius)[] LegCapsules =
        {
            ("Hip_L", "Knee_L", 0.06f),
            ("Knee_L", "Ankle_L", 0.055f),
            ("Ankle_L", "Toes_L", 0.05f),
            ("Hip_R", "Knee_R", 0.06f),
            ("Knee_R", "Ankle_R", 0.055f),
            ("Ankle_R", "Toes_R", 0.05f)
        };

        internal static ClothShared.Tuning TuningOf(Group group) => group == Group.Wings ? Wings : Coat;

        /// <summary>
        /// Never throws for missing bones: it returns one status line naming what was added and what
        /// was missing.
        /// </summary>
        internal static string AddTo(Transform khaslanaRig)
        {
            if (!PhainonMod.Modules.Config.khaslanaClothPhysics.Value) return "Khaslana cloth physics off (config)";
            if (!khaslanaRig) return "Khaslana cloth physics: no KhaslanaRig, none added";
            var root = FindDeep(khaslanaRig, PhainonCloth.RootBoneName);
            if (!root) return "Khaslana cloth physics: no " + PhainonCloth.RootBoneName + " under " + khaslanaRig.name + ", none added";
            var missing = new List<string>();
            var legs = ClothShared.AddLegCapsules(khaslanaRig, root, LegCapsules, missing);
            var summary = new List<string>();
            foreach (var (group, words) in GroupWords)
            {
                var roots = ChainRoots(khaslanaRig, words);
                var tuning = TuningOf(group);
                foreach (var chainRoot in roots)
                {
                    // Only a chain with a radius collides; the wings ride above the legs.
                    var bone = ClothShared.AddChain(khaslanaRig.gameObject, chainRoot, tuning.radius > 0f ? legs : null);
                    ClothShared.Write(bone, tuning, tuning.radius);
                }
                summary.Add($"{group.ToString().ToLowerInvariant()} {roots.Count}" +
                            (roots.Count > 0 ? " [" + string.Join(", ", roots.ConvertAll(r => r.name)) + "]" : ""));
            }
            return $"Khaslana cloth physics: {string.Join(", ", summary)} chains, {legs.Count} leg capsules" +
                   (missing.Count > 0 ? ", missing [" + string.Join(", ", missing) + "]" : "");
        }

        /// <summary>
        /// The first joint of every chain whose name carries one of the words: "_01_JNT" joints whose
        /// parent is not a joint carrying the word (a chain hanging off another chain of the same group
        /// is part of it).
        /// </summary>
        private static List<Transform> ChainRoots(Transform rig, string[] words)
        {
            var roots = new List<Transform>();
            foreach (var t in rig.GetComponentsInChildren<Transform>(true))
            {
                if (!t.name.EndsWith("_01_JNT", StringComparison.Ordinal) || !HasWord(t.name, words)) continue;
                if (t.parent && t.parent.name.EndsWith("_JNT", StringComparison.Ordinal) && HasWord(t.parent.name, words)) continue;
                roots.Add(t);
            }
            return roots;
        }

        private static bool HasWord(string name, string[] words)
        {
            foreach (var word in words)
                if (name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return false;
        }
    }
}
