/*
 * Resolves one buff index and one body index by catalog name once at game load into static fields,
 * and IsVirusEnemy compares a body against them. Either index may stay None, in which case only
 * the other test is used.
 */
using System;
using BepInEx.Bootstrap;
using RoR2;
using UnityEngine;

namespace PhainonMod.Hooks
{
    /// <summary>
    /// Soft compatibility with the Hunk mod (com.rob.Hunk): bodies infected with
    /// its G-Virus (by buff) and its parasite body count as virus enemies.
    /// Detection is by catalog names; nothing is referenced by type.
    /// </summary>
    internal static class HunkCompat
    {
        /// <summary>
        /// If this plugin is absent, both indices stay None and IsVirusEnemy always returns false.
        /// </summary>
        internal const string PluginGuid = "com.rob.Hunk";

        private const string InfectedBuffName = "buffHunkInfected";
        private const string ParasiteBodyName = "RobHunkParasiteBody";

        /// <summary>
        /// The value is None until Setup finds the buff, and None turns that test off.
        /// </summary>
        private static BuffIndex infectedBuff = BuffIndex.None;
        private static BodyIndex parasiteBody = BodyIndex.None;

        internal static void Init()
        {
            RoR2Application.onLoad += SafeSetup;
        }

        private static void SafeSetup()
        {
            try
            {
                Hooks.HunkCompat.Setup();
            }
            catch (Exception e)
            {
                // Both indices are reset so a failure partway through Setup leaves neither test
                // half-enabled.
                infectedBuff = BuffIndex.None;
                parasiteBody = BodyIndex.None;
                Log.Warning("HunkCompat: Hunk changed (" + e.GetType().Name + ": " + e.Message + "); off.");
            }
        }

        /// <summary>
        /// Setup is kept out of line so failures while it runs arrive as exceptions that SafeSetup
        /// catches.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void Setup()
        {
            if (!Chainloader.PluginInfos.TryGetValue(PluginGuid, out var info) || !info.Instance)
            {
                Log.Info("HunkCompat: Hunk not installed.");
                return;
            }
            infectedBuff = BuffCatalog.FindBuffIndex(InfectedBuffName);
            parasiteBody = BodyCatalog.FindBodyIndex(ParasiteBodyName);
            // Either name being found is enough to turn detection on; only both missing turns it
            // off.
            if (infectedBuff == BuffIndex.None && parasiteBody == BodyIndex.None)
            {
                Log.Warning("HunkCompat: Hunk " + info.Metadata.Version + " has neither " + InfectedBuffName + " nor " + ParasiteBodyName + "; off.");
                return;
            }
            Log.Info("HunkCompat: Hunk " + info.Metadata.Version + ": G-Virus host (" + InfectedBuffName + " "
                     + (infectedBuff != BuffIndex.None ? "found" : "missing") + ") and its parasite (RobHunkParasiteBody "
                     + (parasiteBody != BodyIndex.None ? "found" : "missing") + ") stay targets when Neutral.");
        }

        internal static bool IsVirusEnemy(CharacterBody body)
        {
            // For example, if only the buff was found, a parasite body without the buff returns
            // false, because the body-index test is skipped while parasiteBody is None.
            return body
                   && ((infectedBuff != BuffIndex.None && body.HasBuff(infectedBuff))
                       || (parasiteBody != BodyIndex.None && body.bodyIndex == parasiteBody));
        }
    }
}
