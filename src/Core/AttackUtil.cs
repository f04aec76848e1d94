using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using PhainonMod.Hooks;

namespace PhainonMod.Core
{
    // Hitscan enemy search and damage shared by the skills. Targets are living bodies on an enemy team; bodies that
    // refuse damage or have disabled hurtboxes are skipped, and callers may also skip projectile bodies and Mending
    // healing cores.

    internal static class AttackUtil
    {
        // A damage-pipeline exception is logged at most once per context in this window.
        internal const float ReportInterval = 10f;

        /// <summary>
        /// Team indices from Neutral up to, but not including, this value go into allTeams.
        /// </summary>
        private const int TeamCount = 6;

        // Every team index, built once.
        private static readonly TeamMask allTeams = BuildAllTeams();
        /// <summary>
        /// Keyed by context in unscaled time. Entries are never removed.
        /// </summary>
        private static readonly Dictionary<string, float> lastReport = new Dictionary<string, float>();

        private static TeamMask BuildAllTeams()
        {
            TeamMask mask = new TeamMask();
            // Starts at Neutral, so TeamIndex.None is never in the mask.
            for (TeamIndex team = TeamIndex.Neutral; (int)team < TeamCount; team++)
                mask.AddTeam(team);
            return mask;
        }

        internal static TeamMask AllTeamsExcept(TeamIndex team)
        {
            TeamMask mask = allTeams;
            mask.RemoveTeam(team);
            return mask;
        }

        // In free-for-all mode every team is an enemy, otherwise every team but the owner's.
        internal static TeamMask EnemyTeams(TeamIndex team)
        {
            return FriendlyFireManager.friendlyFireMode == FriendlyFireManager.FriendlyFireMode.FreeForAll
                ? allTeams
                : AllTeamsExcept(team);
        }

        // leftOut, when provided, collects the bodies the search passes over, with the reason.
        internal static List<CharacterBody> FindEnemies(CharacterBody attacker,
            bool skipProjectiles = false, List<(CharacterBody, string)> leftOut = null, bool includeNewt = false)
        {
            List<CharacterBody> targets = new List<CharacterBody>();
            // An attacker without a team component searches as team None.
            TeamIndex ourTeam = attacker && attacker.teamComponent ? attacker.teamComponent.teamIndex : TeamIndex.None;
            // Iterates a snapshot, so the instance list may change during the loop without
            // breaking the enumeration.
            foreach (CharacterBody candidate in new List<CharacterBody>(CharacterBody.readOnlyInstancesList))
            {
                if (!candidate || candidate == attacker || !candidate.healthComponent || !candidate.healthComponent.alive)
                    continue;
                TeamIndex candidateTeam = candidate.teamComponent ? candidate.teamComponent.teamIndex : TeamIndex.None;
                // Checked before the team test, so the Reliquary is reported whatever team it is
                // on.
                if (IsArtifactShell(candidate))
                {
                    leftOut?.Add((candidate, "Artifact Reliquary"));
                    continue;
                }
                if (!IsEnemy(ourTeam, candidate, candidateTeam))
                {
                    // The Newt is let through only when the caller asks for it.
                    if (!includeNewt || !IsNewt(candidate))
                    {
                        // Only Neutral or teamless bodies with a master are reported. Allies are
                        // dropped without an entry.
                        if (leftOut != null && (candidateTeam == TeamIndex.Neutral || candidateTeam == TeamIndex.None)
                            && candidate.master)
                            leftOut.Add((candidate, $"team {candidateTeam}"));
                        continue;
                    }
                }

                // A Newt that was let through still passes the damage and intangibility checks.
                string skip = SkipReason(candidate, skipProjectiles);
                if (skip != null) leftOut?.Add((candidate, skip));
                else targets.Add(candidate);
            }
            return targets;
        }

        // Why a body is skipped as a target, or null when it is not.
        internal static string SkipReason(CharacterBody candidate, bool skipProjectiles)
        {
            // Rejection is reported before intangibility, so a body that is both gets the reject
            // reason.
            if (RejectsDamage(candidate)) return RejectReason(candidate);
            if (IsIntangible(candidate)) return IntangibleReason(candidate);

            // Projectiles and Mending cores are skipped only when skipProjectiles is true.
            return skipProjectiles
                ? (IsProjectileBody(candidate) ? "projectile"
                    : (IsMendingCore(candidate)
                        ? "Mending healing core"
                        : null))
                : null;
        }

        internal static string RejectReason(CharacterBody body)
        {
            List<string> parts = new List<string>(2);
            AddIf(parts, body.HasBuff(RoR2Content.Buffs.HiddenInvincibility), "HiddenInvincibility");
            AddIf(parts, body.HasBuff(DLC2Content.Buffs.HiddenRejectAllDamage), "HiddenRejectAllDamage");
            AddIf(parts, body.HasBuff(RoR2Content.Buffs.Immune), "Immune");
            AddIf(parts, body.healthComponent && body.healthComponent.godMode, "godMode");
            // "none" when called on a body that does not reject damage.
            return parts.Count > 0 ? string.Join(" + ", parts) : "none";
        }

        private static void AddIf(List<string> list, bool condition, string name)
        {
            if (condition) list.Add(name);
        }

        // A body's full buff list: "Weak x2, ThreeEyedGaze, ..." (empty form "no buffs").
        internal static string DescribeBuffs(CharacterBody body)
        {
            List<string> parts = new List<string>();
            // Walks every buff index. A def without a name source shows as "#index".
            for (int index = 0; index < BuffCatalog.buffCount; index++)
            {
                int count = body.GetBuffCount((BuffIndex)index);
                if (count <= 0) continue;
                BuffDef buffDef = BuffCatalog.GetBuffDef((BuffIndex)index);
                string name = buffDef ? buffDef.name : $"#{index}";
                parts.Add(count > 1 ? $"{name} x{count}" : name);
            }
            return parts.Count > 0 ? string.Join(", ", parts) : "no buffs";
        }

        // Never the Artifact Reliquary's shell; a Neutral or teamless body only when it is a virus enemy; otherwise
        // the vanilla team rule.
        internal static bool IsEnemy(TeamIndex ourTeam, CharacterBody body, TeamIndex team)
        {
            if (IsArtifactShell(body)) return false;

            // Neutral and teamless bodies never reach TeamManager, so they count as enemies only
            // through the virus check.
            return team == TeamIndex.Neutral || team == TeamIndex.None
                ? HunkCompat.IsVirusEnemy(body)
                : TeamManager.IsTeamEnemy(ourTeam, team);
        }

        internal static bool IsArtifactShell(CharacterBody body)
        {
            CharacterBody shell = RoR2Content.BodyPrefabs.ArtifactShellBody;
            // False when the shell prefab is not loaded.
            return body && shell && body.bodyIndex == shell.bodyIndex;
        }

        // The Newt (the shopkeeper body).
        internal static bool IsNewt(CharacterBody body)
        {
            CharacterBody shopkeeper = RoR2Content.BodyPrefabs.ShopkeeperBody;
            return body && shopkeeper && body.bodyIndex == shopkeeper.bodyIndex;
        }

        internal static bool IsMendingCore(CharacterBody body)
        {
            CharacterBody core = DLC1Content.BodyPrefabs.AffixEarthHealerBody;
            return body && core && body.bodyIndex == core.bodyIndex;
        }

        // Bodies whose damage is refused outright: the invincibility and reject-all-damage buffs, Immune, and godMode.
        internal static bool RejectsDamage(CharacterBody body)
        {
            return body.HasBuff(DLC2Content.Buffs.HiddenRejectAllDamage)
                || body.HasBuff(RoR2Content.Buffs.HiddenInvincibility)
                || body.HasBuff(RoR2Content.Buffs.Immune)
                || (body.healthComponent && body.healthComponent.godMode);
        }

        // Bodies with disabled hurtboxes.
        internal static bool IsIntangible(CharacterBody body)
        {
            return body.disablingHurtBoxes;
        }

        internal static string IntangibleReason(CharacterBody body)
        {
            return body.IsGhost() ? "ghost" : "intangible";
        }

        internal static bool IsProjectileBody(CharacterBody body)
        {
            return body.TryGetComponent<ProjectileController>(out _);
        }

        // Damage from the attacker to every valid enemy, one shared crit roll for the hits: splitEvenly divides
        // totalDamage among the targets, otherwise every target takes totalDamage. modify runs on every damage info
        // before use.
        internal static int HitscanAll(CharacterBody attacker, float totalDamage, bool splitEvenly, DamageSource damageSource,
            Action<CharacterBody, DamageInfo> modify = null, bool skipProjectiles = false, List<(CharacterBody, string)> leftOut = null,
            bool includeNewt = false)
        {
            if (!NetworkServer.active || !attacker) return 0;
            List<CharacterBody> targets = FindEnemies(attacker, skipProjectiles, leftOut, includeNewt);
            if (targets.Count == 0) return 0;

            // One roll for the whole volley: either every target crits or none does.
            bool crit = attacker.RollCrit();
            // For example, 300 split over 3 targets is 100 each, and unsplit it is 300 each.
            // Targets that Hit later refuses still count in the divisor and in the return value.
            float perTarget = splitEvenly ? totalDamage / targets.Count : totalDamage;
            foreach (CharacterBody target in targets)
                Hit(attacker, target, perTarget, crit, damageSource, modify);
            return targets.Count;
        }

        // A single strike at a target body.
        internal static bool HitscanOne(CharacterBody attacker, CharacterBody target, float damage, bool crit, DamageSource damageSource,
            Action<CharacterBody, DamageInfo> modify = null)
        {
            return NetworkServer.active && attacker && Hit(attacker, target, damage, crit, damageSource, modify);
        }

        private static bool Hit(CharacterBody attacker, CharacterBody target, float damage, bool crit, DamageSource damageSource,
            Action<CharacterBody, DamageInfo> modify = null)
        {
            // Rechecked because a target may have died or gained protection since it was found.
            if (!target || !target.healthComponent || !target.healthComponent.alive || RejectsDamage(target))
                return false;

            // procCoefficient 0 and zero force: the hit triggers no on-hit procs and applies no
            // knockback.
            DamageInfo damageInfo = new DamageInfo
            {
                attacker = attacker.gameObject,
                inflictor = attacker.gameObject,
                damage = damage,
                crit = crit,
                position = target.corePosition,
                force = Vector3.zero,
                procCoefficient = 0f,
                procChainMask = default,
                damageColorIndex = DamageColorIndex.Default,
                inflictedHurtbox = target.mainHurtBox ? target.mainHurtBox : (target.hurtBoxGroup ? target.hurtBoxGroup.mainHurtBox : null),
                damageType = DamageTypeCombo.Generic
            };
            // damageSource is set on the combo after construction, so Generic keeps its other
            // fields.
            damageInfo.damageType.damageSource = damageSource;
            // modify runs last, so it can override any field, including damage and crit.
            modify?.Invoke(target, damageInfo);
            // Hit returns true even when TakeDamage threw. It reports that a hit was attempted.
            TryTakeDamage(target.healthComponent, damageInfo, nameof(AttackUtil));
            return true;
        }

        // TakeDamage with exceptions from the damage pipeline contained and reported, so the other targets are still
        // hit; then, unless behemoth is false, BehemothHooks.OnHit with its own containment. Returns false when
        // TakeDamage threw.
        internal static bool TryTakeDamage(HealthComponent health, DamageInfo damageInfo, string context,
            bool behemoth = true)
        {
            bool tookDamage = true;
            try
            {
                health.TakeDamage(damageInfo);
            }
            catch (Exception ex)
            {
                ReportDamageException(ex, context, health ? health.body : null);
                tookDamage = false;
            }
            // The Behemoth hook runs even when TakeDamage threw.
            if (behemoth)
            {
                try
                {
                    BehemothHooks.OnHit(damageInfo);
                }
                catch (Exception ex)
                {
                    ReportDamageException(ex, context + " Behemoth", health ? health.body : null);
                }
            }
            return tookDamage;
        }

        // Repeats are logged at most every ReportInterval seconds per context.
        internal static void ReportDamageException(Exception ex, string context, CharacterBody victim = null)
        {
            float now = Time.unscaledTime;
            // The throttle is per context, so "X" and "X Behemoth" are limited separately.
            if (lastReport.TryGetValue(context, out float last) && now - last < ReportInterval) return;
            lastReport[context] = now;
            string frames = FirstFrames(ex, 3);
            Log.Warning($"{context}: a hook in the damage pipeline threw {ex.GetType().Name} on {(victim ? victim.name : "an unknown body")} ({ex.Message}); the other targets are still hit. Thrown in: {frames} (repeats are logged at most every {ReportInterval:0} s)");
        }

        // The first count frames of a stack trace, compact ("Type.Method", argument lists dropped); dynamic-method
        // wrapper frames are skipped.
        private static string FirstFrames(Exception ex, int count)
        {
            List<string> frames = new List<string>();
            // A null stack trace yields "no frames".
            string[] lines = (ex.StackTrace ?? string.Empty).Split('\n');
            foreach (string raw in lines)
            {
                string frame = raw.Trim();
                if (frame.Length == 0 || frame.Contains("(wrapper dynamic-method)") || frame.Contains("DynamicMethodDefinition")) continue;

                // For example, "at Foo.Bar (System.Int32 x) [0x0001]" becomes "Foo.Bar". A frame
                // with no " (" is kept whole.
                int start = frame.StartsWith("at ") ? 3 : 0;
                int args = frame.IndexOf(" (", start);
                frames.Add(args > start ? frame.Substring(start, args - start) : frame);
                if (frames.Count >= count) break;
            }
            return frames.Count > 0 ? string.Join(" <- ", frames) : "no frames";
        }

        // Tally of the damage actually dealt for a tracked damage info: Run subscribes to onServerDamageDealt while
        // the hit runs, and a report for the tracked info adds its dealt damage and one hit.
        internal sealed class DealtTally
        {
            private DamageInfo current;
            internal float total;
            internal int hits;

            internal void Track(CharacterBody target, DamageInfo damageInfo)
            {
                // Only the damage info reference is kept. The target is not used.
                current = damageInfo;
            }

            // Runs hit, returns what it returned.
            internal T Run<T>(Func<T> hit)
            {
                // Subscribed only while hit runs, so reports from other damage are not seen.
                GlobalEventManager.onServerDamageDealt += OnDealt;
                try
                {
                    return hit();
                }
                finally
                {
                    GlobalEventManager.onServerDamageDealt -= OnDealt;
                    // Cleared so a later report for the same info is not counted.
                    current = null;
                }
            }

            private void OnDealt(DamageReport report)
            {
                // Matched by reference. Clearing current limits each Track to at most one counted
                // hit.
                if (current != null && report != null && report.damageInfo == current)
                {
                    total += report.damageDealt;
                    hits++;
                    current = null;
                }
            }
        }
    }
}
