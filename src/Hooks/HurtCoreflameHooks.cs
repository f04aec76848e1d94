/*
 * Listens to the server's damage reports and turns a damaging hit on a player's Phainon into
 * Coreflame. A per-master cooldown is stored as hurtGainReadyAt in the master's data on the
 * fixedTime clock. The cooldown starts only after a positive gain, so a hit that adds nothing does
 * not block the next one.
 */
using PhainonMod.Components;
using PhainonMod.Content;
using PhainonMod.Core;
using PhainonMod.Modules;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Hooks
{
    // Coreflame from taking damage. A damaging hit on a player's Phainon (not
    // as Khaslana) grants hurtCoreflame through PhainonMasterState.GainCoreflame,
    // then no more is gained for hurtCoreflameCooldown seconds. Each gain is
    // logged with its source, the amount and the new total.
    internal static class HurtCoreflameHooks
    {
        internal static void Init()
        {
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        // Server only; Khaslana gains none.
        private static void OnServerDamageDealt(DamageReport report)
        {
            var body = report?.victimBody;
            if (!PhainonContent.IsPhainonBody(body) || !NetworkServer.active || PhainonContent.IsKhaslana(body))
            {
                return;
            }
            var master = body.master;
            // A zero-damage report, or a victim that is no longer alive after the hit, gains
            // nothing, so a killing blow never feeds Coreflame.
            if (!PhainonMasterState.IsPlayerMaster(master) || report.damageDealt <= 0f || !report.victim || !report.victim.alive)
            {
                return;
            }
            // Read fresh: the config can change at runtime.
            var points = Config.hurtCoreflame.Value;
            if (points <= 0)
            {
                return;
            }
            var data = PhainonMasterState.EnsureData(master);
            // A hit during the cooldown is ignored entirely rather than queued.
            if (!data || Time.fixedTime < data.hurtGainReadyAt)
            {
                return;
            }
            var gained = PhainonMasterState.GainCoreflame(master, points);
            // GainCoreflame can grant less than the configured points, and when it grants nothing
            // the cooldown is not started.
            if (gained <= 0)
            {
                return;
            }
            var total = PhainonMasterState.GetCoreflame(master);
            // Negative settings are clamped to zero. For example, a hit at fixedTime 10.0 with a
            // cooldown of 1.5 allows the next gain at 11.5, while -2 gives 0, so every hit can
            // gain.
            var cooldown = Mathf.Max(0f, Config.hurtCoreflameCooldown.Value);
            data.hurtGainReadyAt = Time.fixedTime + cooldown;
            Log.Info($"{master.name}: Coreflame: +{gained} from damage ({report.damageDealt:0.#} from " +
                     $"{DescribeSource(report)}), now {total}; next gain in {cooldown:0.##} s");
        }

        /// <summary>
        /// Uses the first description available: the attacker body's name with any DoT tag, then
        /// the attacker object, then the inflictor, then a bare DoT tick, then fall damage, and
        /// otherwise the raw damage type.
        /// </summary>
        private static string DescribeSource(DamageReport report)
        {
            var damageInfo = report.damageInfo;
            if (report.attackerBody)
            {
                return report.attackerBody.name + (damageInfo != null && damageInfo.dotIndex != DotController.DotIndex.None
                    ? $" ({damageInfo.dotIndex} tick)" : "");
            }
            if (damageInfo == null)
            {
                return "unknown";
            }
            if (damageInfo.attacker)
            {
                return damageInfo.attacker.name;
            }
            if (damageInfo.inflictor)
            {
                return damageInfo.inflictor.name;
            }
            if (damageInfo.dotIndex != DotController.DotIndex.None)
            {
                return $"{damageInfo.dotIndex} tick";
            }
            return (damageInfo.damageType.damageType & DamageType.FallDamage) != 0
                ? "fall"
                : $"no attacker ({damageInfo.damageType.damageType})";
        }
    }
}
