/*
 * Rewrites IL so that selected buff checks, the armor read and the Breaching Fin modifier call
 * made during damage handling go through public static filters here, which also receive the hit's
 * DamageInfo. Init patches HealthComponent.TakeDamageProcess and hooks the older
 * KnockbackFinUtil.ModifyDamageInfo at once. It then defers the plugin-specific patching and
 * lookups to SetupCompat on RoR2Application.onLoad. Each filter first computes the normal value
 * and returns it unchanged unless the config toggle is on and the attacker's body is Phainon's;
 * only then does it mask a bonus or add back known armor loss. Static state (the sonic* buff
 * indices, the Scorpion per-stack value, the infernoLoopArmor entries and flag) is filled in by
 * the setup methods and read by the filters on every hit.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using EntityStates.Enforcer;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using Mono.Cecil;
using Mono.Cecil.Cil;
using RoR2;
using UnityEngine;

namespace PhainonMod.Hooks
{
    // "Ignore Ally Debuffs": on a hit by Phainon (projectiles owned by him included), the Death
    // Mark, Lunar Ruin and Breaching Fin bonuses and the known armor debuffs other survivors put
    // on monsters are not counted, nor is Sonic's Cyloop multiplier. Reads are retargeted in
    // HealthComponent.TakeDamageProcess and in the known mods that repeat them.
    public static class AllyDebuffHooks
    {
        // Expected read counts in TakeDamageProcess, checked after patching.
        private const int ExpectedBuffReads = 2; // Death Mark, Lunar Ruin
        /// <summary>
        /// Init compares the patch results with these: a zero result is logged as an error, and any
        /// other mismatch of buff reads or Fin calls as a warning. ExpectedArmorReads only appears
        /// in the summary line, since RetargetArmorRead rewrites at most one site.
        /// </summary>
        private const int ExpectedArmorReads = 1; // armor
        private const int ExpectedFinCalls = 1; // Breaching Fin
        /// <summary>
        /// Keys use Cecil full names, with '/' between an outer and a nested type, then '::' and
        /// the field name; IsMaskedField builds the same string from a field-load operand. A call
        /// is retargeted only when one of these three loads feeds it.
        /// </summary>
        private static readonly HashSet<string> BuffFields = new HashSet<string>
        {
            "RoR2.RoR2Content/Buffs::DeathMark",
            "RoR2.DLC2Content/Buffs::lunarruin",
            "RoR2.DLC2Content/Buffs::KnockUpHitEnemiesJuggleCount",
        };
        // Mod methods that read the masked buffs again; each takes the DamageInfo as its second parameter.
        private static readonly (string guid, string assemblyName, string effect, (string full, string method)[] methods)[]
            CompatTargets =
        {
            ("com.Moffein.RiskyFixes", "RiskyFixes", "Lunar Ruin, Breaching Fin", new[]
            {
                ("RiskyFixes.Fixes.Survivors.FalseSon.LunarRuinReproc", "ModifyFinalDamage"),
                ("RiskyFixes.Fixes.Survivors.FalseSon.LunarRuinReproc", "ModifyFinalDamage_Additive"),
                ("RiskyFixes.Fixes.Items.FinReproc", "ModifyFinalDamage"),
                ("RiskyFixes.Fixes.Items.FinReproc", "ModifyFinalDamage_Additive"),
            }),
            ("com.RiskyLives.LinearDamage", "LinearDamage", "Death Mark", new[]
            {
                ("LinearDamage.Tweaks.Items.DeathMark", "ModifyFinalDamage"),
            }),
        };

        /// <summary>
        /// Holds the hooks that SetupCompat and SetupSonicCyloop create on other plugins' methods;
        /// nothing removes or disposes them, so they stay for the rest of the session.
        /// </summary>
        private static readonly List<ILHook> compatHooks = new List<ILHook>();

        // Buff kinds already reported as ignored, one line per kind per session.
        private static readonly HashSet<string> noted = new HashSet<string>();

        /// <summary>
        /// Full type names that call targets are compared against when matching call sites in IL.
        /// </summary>
        private const string BuffDefType = "RoR2.BuffDef";
        private const string CharacterBodyType = "RoR2.CharacterBody";
        private const string KnockbackFinUtilType = "RoR2.KnockbackFinUtil";

        /// <summary>
        /// Plugin GUIDs looked up in Chainloader.PluginInfos; when a plugin is absent, its setup
        /// step is skipped and only logged.
        /// </summary>
        private const string SonicGuid = "com.ds_gaming.SonicTheHedgehog";
        private const string RiskyModGuid = "com.RiskyLives.RiskyMod";
        private const string InfernoGuid = "HIFU.Inferno";

        // Symbiotic Scorpion armor per stack; RiskyMod's rework halves it.
        private static float scorpionArmorPerStack = 2f;

        /// <summary>
        /// Resolved by name from BuffCatalog in SetupArmorCompat. They stay None until then and
        /// when no buff has that name, and KnownArmorShred skips any index that is None.
        /// </summary>
        private static BuffIndex sonicSuperParry = BuffIndex.None;
        private static BuffIndex sonicSonicBoom = BuffIndex.None;
        private static BuffIndex sonicCrossSlash = BuffIndex.None;

        // Inferno's per-loop monster armor, counted in the base armor on Inferno runs.
        private static ConfigEntry<float> infernoLoopArmor;
        /// <summary>
        /// Filled only when SetupInfernoArmor finds all three members. infernoLoopArmorActive is
        /// recomputed at each run start and cleared when the run is destroyed, so Armor adds loop
        /// armor only during a run the resolved IsInferno check accepted while EnableStats was on.
        /// </summary>
        private static ConfigEntry<bool> infernoEnableStats;
        private static Func<DifficultyIndex, bool> infernoIsInferno;
        private static bool infernoLoopArmorActive;

        /// <summary>
        /// The TakeDamageProcess manipulator runs as the hook is attached, so the three counts are
        /// already set when the checks below read them. Work that needs other plugins waits for
        /// onLoad.
        /// </summary>
        internal static void Init()
        {
            // -1 means the rewrite threw or never ran, 0 that its pattern was not found, and a
            // positive value is the number of sites rewritten. Only 0 and unexpected positives are
            // reported below, since a throw is already logged in its own catch.
            int buffReads = -1;
            int armorReads = -1;
            int finCalls = -1;
            try
            {
                // After "*" asks MonoMod to order hooks made inside this context after every other
                // hook, so this manipulator works on the IL as other hooks leave it.
                using (DetourContext context = new DetourContext())
                {
                    context.After.Add("*");
                    IL.RoR2.HealthComponent.TakeDamageProcess += il =>
                    {
                        // Each rewrite has its own try, so a failure in one still lets the other
                        // two run; the failing one reports -1.
                        try
                        {
                            buffReads = RetargetBuffReads(il, OpCodes.Ldarg_1);
                        }
                        catch (Exception ex)
                        {
                            buffReads = -1;
                            Log.Error($"AllyDebuffHooks: IL patch of TakeDamageProcess's Death Mark / Lunar Ruin reads failed, left unpatched: {ex}");
                        }
                        try
                        {
                            armorReads = RetargetArmorRead(il);
                        }
                        catch (Exception ex)
                        {
                            armorReads = -1;
                            Log.Error($"AllyDebuffHooks: IL patch of TakeDamageProcess's armor read failed, left unpatched: {ex}");
                        }
                        try
                        {
                            finCalls = RetargetFinModifier(il);
                        }
                        catch (Exception ex)
                        {
                            finCalls = -1;
                            Log.Error($"AllyDebuffHooks: IL patch of TakeDamageProcess's Breaching Fin modifier call failed, left unpatched: {ex}");
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                Log.Error($"AllyDebuffHooks: could not hook HealthComponent.TakeDamageProcess: {ex}");
            }

            if (buffReads == 0)
            {
                Log.Error("AllyDebuffHooks: TakeDamageProcess Death Mark / Lunar Ruin reads not found (game update?); Ignore Ally Debuffs does not cover them.");
            }
            else if (buffReads > 0 && buffReads != ExpectedBuffReads)
            {
                Log.Warning($"AllyDebuffHooks: TakeDamageProcess: {buffReads} Death Mark / Lunar Ruin reads retargeted, expected {ExpectedBuffReads} (game update?).");
            }
            // RetargetArmorRead only ever returns 0 or 1, so a missing site is the only armor case
            // to report.
            if (armorReads == 0)
            {
                Log.Error("AllyDebuffHooks: TakeDamageProcess armor read not found (game update?); Ignore Ally Debuffs does not cover armor debuffs.");
            }
            if (finCalls == 0)
            {
                Log.Error("AllyDebuffHooks: TakeDamageProcess Breaching Fin modifier call not found (game update?); Ignore Ally Debuffs does not cover Breaching Fin's juggle bonus.");
            }
            else if (finCalls > 0 && finCalls != ExpectedFinCalls)
            {
                Log.Warning($"AllyDebuffHooks: TakeDamageProcess: {finCalls} Breaching Fin modifier calls retargeted, expected {ExpectedFinCalls} (game update?).");
            }

            // Hooked as well so that a caller still using this entry point is covered. A failure
            // here is logged and does not stop the rest of Init.
            bool legacyHooked = false;
            try
            {
                On.RoR2.KnockbackFinUtil.ModifyDamageInfo += OnModifyDamageInfo;
                legacyHooked = true;
            }
            catch (Exception ex)
            {
                Log.Error("AllyDebuffHooks: could not hook KnockbackFinUtil.ModifyDamageInfo (unused by the game since 1.5.1); " +
                    $"Breaching Fin's juggle bonus is not covered where another mod still calls it: {ex}");
            }

            // Deferred to onLoad so that the Chainloader lookups and BuffCatalog lookups in
            // SetupCompat run after plugins have been constructed.
            RoR2Application.onLoad += SetupCompat;

            // Math.Max shows a failed step (-1) as 0 in this summary.
            Log.Info($"AllyDebuffHooks: registered (TakeDamageProcess buff reads {Math.Max(buffReads, 0)}/{ExpectedBuffReads}, armor " +
                $"read {Math.Max(armorReads, 0)}/{ExpectedArmorReads}, Breaching Fin modifier {Math.Max(finCalls, 0)}/{ExpectedFinCalls}, " +
                "legacy ModifyDamageInfo hook " + (legacyHooked ? "on" : "MISSING") + "); Ignore Ally Debuffs is " +
                (PhainonMod.Modules.Config.ignoreAllyDebuffs.Value ? "on" : "off") + ".");
        }

        /// <summary>
        /// The attacker is a GameObject, so Unity's truthiness test also turns away a destroyed
        /// attacker before GetComponent runs. Only the attacker decides; the victim is not
        /// inspected.
        /// </summary>
        private static bool IsOurs(DamageInfo damageInfo)
        {
            return damageInfo != null && damageInfo.attacker && PhainonMod.Content.PhainonContent.IsPhainonBody(damageInfo.attacker.GetComponent<CharacterBody>());
        }

        /// <summary>
        /// Compares by reference against the three content buffs. Any other def, or null, yields
        /// null, which the filters read as not masked. The label returned is also the key Note uses
        /// to log once per kind.
        /// </summary>
        private static string MaskedKind(BuffDef def)
        {
            if (def is null)
            {
                return null;
            }
            if (ReferenceEquals(def, RoR2Content.Buffs.DeathMark))
            {
                return "Death Mark";
            }
            if (ReferenceEquals(def, DLC2Content.Buffs.lunarruin))
            {
                return "Lunar Ruin";
            }
            if (ReferenceEquals(def, DLC2Content.Buffs.KnockUpHitEnemiesJuggleCount))
            {
                return "Breaching Fin";
            }
            return null;
        }

        /// <summary>
        /// Takes the place of CharacterBody.HasBuff(BuffDef) at rewritten sites, using the body and
        /// def already on the stack plus the DamageInfo. The real lookup runs first, so an absent
        /// or unmasked buff, another attacker or the toggle being off all give the game's own
        /// answer. Example: Death Mark present, a hit by Phainon and the toggle on returns false.
        /// </summary>
        public static bool HasBuff(CharacterBody body, BuffDef def, DamageInfo damageInfo)
        {
            bool has = body.HasBuff(def);
            if (!has || !PhainonMod.Modules.Config.ignoreAllyDebuffs.Value)
            {
                return has;
            }
            string kind = MaskedKind(def);
            if (kind == null || !IsOurs(damageInfo))
            {
                return has;
            }
            Note(kind);
            return false;
        }

        /// <summary>
        /// Follows the same rule for GetBuffCount. A count of zero returns before any other check,
        /// and a masked buff on Phainon's hit reads as 0 whatever its stacks; 3 stacks of Lunar
        /// Ruin become 0.
        /// </summary>
        public static int GetBuffCount(CharacterBody body, BuffDef def, DamageInfo damageInfo)
        {
            int count = body.GetBuffCount(def);
            if (count <= 0 || !PhainonMod.Modules.Config.ignoreAllyDebuffs.Value)
            {
                return count;
            }
            string kind = MaskedKind(def);
            if (kind == null || !IsOurs(damageInfo))
            {
                return count;
            }
            Note(kind);
            return 0;
        }

        /// <summary>
        /// Replaces the body.armor getter in TakeDamageProcess. The result is never below the
        /// game's value and gives back only armor lost to known debuffs, or armor below base.
        /// Example: base 20, Cripple present and current armor 0 give shred 20, so the result is
        /// max(0 + 20, 20) = 20.
        /// </summary>
        public static float Armor(CharacterBody body, DamageInfo damageInfo)
        {
            float armor = body.armor;
            if (!PhainonMod.Modules.Config.ignoreAllyDebuffs.Value)
            {
                return armor;
            }
            // At level 1 no per-level armor is added; at level 3 two steps of levelArmor are.
            float baseArmor = body.baseArmor + body.levelArmor * (body.level - 1f);
            float loopArmor = 0f;
            // Loop armor goes only to monster-team bodies while a run exists. At 10 per loop,
            // after 2 loop clears, the base rises by 20.
            if (infernoLoopArmorActive)
            {
                TeamComponent team = body.teamComponent;
                Run run = Run.instance;
                if (team && team.teamIndex == TeamIndex.Monster && run)
                {
                    loopArmor = infernoLoopArmor.Value * run.loopClearCount;
                    baseArmor += loopArmor;
                }
            }
            float shred = KnownArmorShred(body);
            // With no known debuff present and armor not below base there is nothing to give back.
            // Returning here also skips the attacker lookup on such hits.
            if (shred <= 0f && armor >= baseArmor)
            {
                return armor;
            }
            if (!IsOurs(damageInfo))
            {
                return armor;
            }
            // Armor above base keeps its extra and gets the known shred back, while armor below
            // base is raised at least to base. Examples: base 20 and Pulverized bring armor to
            // -40, giving max(-40 + 60, 20) = 20; current armor 50 with Cripple gives max(70, 50)
            // = 70; armor 5 with no known debuff gives max(5, 20) = 20.
            float counted = Math.Max(armor + shred, armor < baseArmor ? baseArmor : armor);
            if (counted <= armor)
            {
                return armor;
            }
            // Logged once per session under the key "armor", which shares the set that Note uses.
            if (noted.Add("armor"))
            {
                string loopNote = loopArmor != 0f ? $" incl. Inferno loop armor {loopArmor:0.##}" : "";
                Log.Info($"AllyDebuffHooks: armor debuffs ignored on a hit by Phainon (armor {armor:0.##} counted as {counted:0.##}: " +
                    $"known debuffs +{shred:0.##}, base {baseArmor:0.##}{loopNote}; " + "first time this session).");
            }
            return counted;
        }

        /// <summary>
        /// Sums fixed amounts for each known debuff on the body; Armor adds this total back.
        /// Cripple, Pulverized, Weak/Retribution, the transfer debuff and the super-parry debuff
        /// count once whatever their stacks. Scorpion, tear gas and the other two sonic debuffs
        /// scale with stacks.
        /// </summary>
        internal static float KnownArmorShred(CharacterBody body)
        {
            float shred = 0f;
            if (Count(body, RoR2Content.Buffs.Cripple) > 0)
            {
                shred += 20f;
            }
            if (Count(body, RoR2Content.Buffs.Pulverized) > 0)
            {
                shred += 60f;
            }
            // Scales with stacks: 4 stacks give 8 at the default 2 per stack, or 4 once
            // SetupArmorCompat has set it to 1.
            shred += Count(body, DLC1Content.Buffs.PermanentDebuff) * scorpionArmorPerStack;
            int tearGas = Count(body, DLC4Content.Buffs.TearGasBerserk);
            if (tearGas > 0)
            {
                shred += tearGas * FireTearGasGrenade.berserkBuffArmorReduction;
            }
            // Weak and Retribution share a single 30, so having both still adds only 30.
            if (Count(body, RoR2Content.Buffs.Weak) > 0 || Count(body, DLC4Content.Buffs.Retribution) > 0)
            {
                shred += 30f;
            }
            // The growth per item reads this body's own inventory: none or 1 item gives 35, and 3
            // items give 35 + 15 * 2 = 65.
            if (Count(body, DLC3Content.Buffs.TransferDebuffOnHit) > 0)
            {
                int items = body.inventory && !(DLC3Content.Items.TransferDebuffOnHit is null)
                    ? body.inventory.GetItemCountEffective(DLC3Content.Items.TransferDebuffOnHit)
                    : 0;
                shred += 35f + 15f * Math.Max(items - 1, 0);
            }
            // Unresolved sonic indices stay None, so these three checks then add nothing.
            if (sonicSuperParry != BuffIndex.None && body.GetBuffCount(sonicSuperParry) > 0)
            {
                shred += 50f;
            }
            if (sonicSonicBoom != BuffIndex.None)
            {
                shred += 5f * body.GetBuffCount(sonicSonicBoom);
            }
            if (sonicCrossSlash != BuffIndex.None)
            {
                shred += 10f * body.GetBuffCount(sonicCrossSlash);
            }
            return shred;
        }

        /// <summary>
        /// A null def or a def whose buffIndex is None yields 0 without querying the body.
        /// </summary>
        private static int Count(CharacterBody body, BuffDef def)
        {
            if (def is null || def.buffIndex == BuffIndex.None)
            {
                return 0;
            }
            return body.GetBuffCount(def.buffIndex);
        }

        /// <summary>
        /// Runs right after the plugin's HasCyloopDebuff call, taking that bool and the DamageInfo
        /// and returning the bool used in its place. It returns false only for Phainon's hit with
        /// the toggle on; a false input passes through before any attacker lookup.
        /// </summary>
        public static bool Cyloop(bool has, DamageInfo damageInfo)
        {
            if (!has || !PhainonMod.Modules.Config.ignoreAllyDebuffs.Value || !IsOurs(damageInfo))
            {
                return has;
            }
            Note("Sonic's Cyloop");
            return false;
        }

        /// <summary>
        /// Replaces KnockbackFinUtil.CalculatePostDamageModifer(victim), with the DamageInfo
        /// appended as an argument. On Phainon's hit against a victim holding the juggle buff it
        /// returns 1 instead of the game's value. Otherwise it calls the game method with the same
        /// victim.
        /// </summary>
        public static float FinModifier(CharacterBody victim, DamageInfo damageInfo)
        {
            // The stack-count test keeps Note from logging on hits where the victim has no juggle
            // stacks.
            if (PhainonMod.Modules.Config.ignoreAllyDebuffs.Value && victim && DLC2Content.Buffs.KnockUpHitEnemiesJuggleCount &&
                victim.GetBuffCount(DLC2Content.Buffs.KnockUpHitEnemiesJuggleCount) > 0 && IsOurs(damageInfo))
            {
                Note("Breaching Fin");
                return 1f;
            }
            return KnockbackFinUtil.CalculatePostDamageModifer(victim);
        }

        /// <summary>
        /// The shared noted set makes each label log at most once per session, however many hits
        /// follow.
        /// </summary>
        private static void Note(string kind)
        {
            if (noted.Add(kind))
            {
                Log.Info("AllyDebuffHooks: " + kind + " ignored on a hit by Phainon (first time this session).");
            }
        }

        /// <summary>
        /// On-hook for the older entry point. When masking applies it returns without calling orig,
        /// so damageInfo is left as it came in. It checks the attacker body passed in, not the
        /// DamageInfo's attacker.
        /// </summary>
        private static void OnModifyDamageInfo(On.RoR2.KnockbackFinUtil.orig_ModifyDamageInfo orig, ref DamageInfo damageInfo, CharacterBody attacker, CharacterBody victim)
        {
            if (PhainonMod.Modules.Config.ignoreAllyDebuffs.Value && victim && DLC2Content.Buffs.KnockUpHitEnemiesJuggleCount &&
                victim.GetBuffCount(DLC2Content.Buffs.KnockUpHitEnemiesJuggleCount) > 0 && PhainonMod.Content.PhainonContent.IsPhainonBody(attacker))
            {
                Note("Breaching Fin");
                return;
            }
            orig(ref damageInfo, attacker, victim);
        }

        // Replaces CharacterBody.HasBuff / GetBuffCount calls on a masked buff with the filters above,
        // passing the DamageInfo loaded by loadDamageInfo.
        internal static int RetargetBuffReads(ILContext il, OpCode loadDamageInfo)
        {
            // Imported references let emitted calls point at this class's filters. A missing
            // filter throws here, and every caller catches the exception and reports a failed
            // patch.
            MethodReference hasBuff = il.Import(typeof(AllyDebuffHooks).GetMethod(nameof(HasBuff), BindingFlags.Public | BindingFlags.Static)
                ?? throw new MissingMethodException(nameof(AllyDebuffHooks), nameof(HasBuff)));
            MethodReference getBuffCount = il.Import(typeof(AllyDebuffHooks).GetMethod(nameof(GetBuffCount), BindingFlags.Public | BindingFlags.Static)
                ?? throw new MissingMethodException(nameof(AllyDebuffHooks), nameof(GetBuffCount)));
            // Sites are gathered first and rewritten in a second pass, so emitting never disturbs
            // the walk over il.Instrs. The seen set keeps any call from being recorded twice.
            var sites = new List<(Instruction call, MethodReference replacement)>();
            var seen = new HashSet<Instruction>();
            foreach (Instruction instr in il.Instrs)
            {
                if (instr.OpCode != OpCodes.Ldsfld || !IsMaskedField(instr.Operand))
                {
                    continue;
                }
                Instruction next = instr.Next;
                // Scans at most six instructions past the field load and stops at another static
                // field load or at any branch, return or throw, so a call is tied only to the
                // nearest masked load in straight-line code. A call whose single parameter is not
                // a BuffDef is passed over, which leaves the BuffIndex overloads untouched.
                for (int i = 0; i < 6 && next != null; i++, next = next.Next)
                {
                    if (next.OpCode == OpCodes.Ldsfld || IsBranch(next))
                    {
                        break;
                    }
                    MethodReference target = IlCalls.Target(il, next);
                    if (target == null || target.Parameters.Count != 1 || target.Parameters[0].ParameterType.FullName != BuffDefType)
                    {
                        continue;
                    }
                    MethodReference replacement = IlCalls.Is(target, CharacterBodyType, "HasBuff") ? hasBuff
                        : IlCalls.Is(target, CharacterBodyType, "GetBuffCount") ? getBuffCount
                        : null;
                    if (replacement == null)
                    {
                        continue;
                    }
                    if (seen.Add(next))
                    {
                        sites.Add((next, replacement));
                    }
                    // The first matching call ends the scan for this field load.
                    break;
                }
            }
            ILCursor cursor = new ILCursor(il);
            foreach (var (call, replacement) in sites)
            {
                // AfterLabel moves any labels on the call to the new load, so a branch landing on
                // the call still pushes the DamageInfo. Body, def and DamageInfo then match the
                // filter's three parameters, and the opcode becomes call because the filter is
                // static.
                cursor.Goto(call, MoveType.AfterLabel);
                cursor.Emit(loadDamageInfo);
                call.OpCode = OpCodes.Call;
                call.Operand = replacement;
            }
            return sites.Count;
        }

        /// <summary>
        /// Rewrites only the first ldarg.0, ldfld body, get_armor sequence and returns 1, or 0 when
        /// none is found. The cursor stops before ldarg.0, so three Next steps reach the getter.
        /// ldarg.1 is TakeDamageProcess's DamageInfo, and Armor(body, damageInfo) takes the body
        /// the ldfld already pushed.
        /// </summary>
        private static int RetargetArmorRead(ILContext il)
        {
            MethodReference armor = il.Import(typeof(AllyDebuffHooks).GetMethod(nameof(Armor), BindingFlags.Public | BindingFlags.Static)
                ?? throw new MissingMethodException(nameof(AllyDebuffHooks), nameof(Armor)));
            ILCursor cursor = new ILCursor(il);
            if (!cursor.TryGotoNext(MoveType.Before,
                x => x.MatchLdarg(0),
                x => x.MatchLdfld<HealthComponent>("body"),
                x => IlCalls.Is(IlCalls.Target(il, x), CharacterBodyType, "get_armor")))
            {
                return 0;
            }
            Instruction armorCall = cursor.Next.Next.Next;
            cursor.Goto(armorCall, MoveType.AfterLabel);
            cursor.Emit(OpCodes.Ldarg_1);
            armorCall.OpCode = OpCodes.Call;
            armorCall.Operand = armor;
            return 1;
        }

        /// <summary>
        /// Unlike the armor patch, every CalculatePostDamageModifer call in the method is
        /// rewritten. The victim stays on the stack and ldarg.1 appends the DamageInfo for
        /// FinModifier.
        /// </summary>
        private static int RetargetFinModifier(ILContext il)
        {
            MethodReference finModifier = il.Import(typeof(AllyDebuffHooks).GetMethod(nameof(FinModifier), BindingFlags.Public | BindingFlags.Static)
                ?? throw new MissingMethodException(nameof(AllyDebuffHooks), nameof(FinModifier)));
            var calls = new List<Instruction>();
            foreach (Instruction instr in il.Instrs)
            {
                if (IlCalls.Is(IlCalls.Target(il, instr), KnockbackFinUtilType, "CalculatePostDamageModifer"))
                {
                    calls.Add(instr);
                }
            }
            ILCursor cursor = new ILCursor(il);
            foreach (Instruction call in calls)
            {
                cursor.Goto(call, MoveType.AfterLabel);
                cursor.Emit(OpCodes.Ldarg_1);
                call.OpCode = OpCodes.Call;
                call.Operand = finModifier;
            }
            return calls.Count;
        }

        /// <summary>
        /// Marks the instructions that leave straight-line flow, which end the scan in
        /// RetargetBuffReads; calls and other instructions do not end it.
        /// </summary>
        private static bool IsBranch(Instruction instr)
        {
            switch (instr.OpCode.FlowControl)
            {
                case FlowControl.Branch:
                case FlowControl.Cond_Branch:
                case FlowControl.Return:
                case FlowControl.Throw:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Accepts both kinds of field operand: Cecil references, whose nested types already use
        /// '/', and reflection FieldInfo, whose '+' separator is changed to '/'. Both then produce
        /// keys in the BuffFields format.
        /// </summary>
        private static bool IsMaskedField(object operand)
        {
            if (operand is FieldReference fieldReference)
            {
                return fieldReference.DeclaringType != null &&
                    BuffFields.Contains(fieldReference.DeclaringType.FullName + "::" + fieldReference.Name);
            }
            if (operand is FieldInfo fieldInfo)
            {
                return fieldInfo.DeclaringType != null &&
                    BuffFields.Contains(fieldInfo.DeclaringType.FullName?.Replace('+', '/') + "::" + fieldInfo.Name);
            }
            return false;
        }

        /// <summary>
        /// For each CompatTargets entry, finds the plugin's assembly through its instance, hooks
        /// each listed method and sums the sites rewritten. A method that is missing, has another
        /// shape, matches nothing or throws is added to one warning for that plugin without
        /// stopping the rest. The armor, Cyloop and Inferno setups follow, each in its own try so
        /// one failure leaves the others to run.
        /// </summary>
        private static void SetupCompat()
        {
            foreach (var (guid, assemblyName, effect, methods) in CompatTargets)
            {
                // Instance is tested with Unity's truthiness, so an entry without a live instance
                // counts as not installed.
                if (!Chainloader.PluginInfos.TryGetValue(guid, out PluginInfo plugin) || !plugin.Instance)
                {
                    Log.Info("AllyDebuffHooks: " + assemblyName + " not installed; nothing of it to retarget.");
                    continue;
                }
                Assembly assembly = plugin.Instance.GetType().Assembly;
                int retargeted = 0;
                var problems = new List<string>();
                foreach (var (full, method) in methods)
                {
                    string site = full + "." + method;
                    try
                    {
                        Type type = assembly.GetType(full, false);
                        if (type == null)
                        {
                            problems.Add(full + " missing");
                            continue;
                        }
                        MethodInfo target = type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
                        if (target == null)
                        {
                            problems.Add(site + " missing");
                            continue;
                        }
                        // Only instance methods whose second parameter is a DamageInfo qualify,
                        // because the rewrite loads it with ldarg.2 (argument 0 is the instance).
                        ParameterInfo[] parameters = target.GetParameters();
                        if (target.IsStatic || parameters.Length < 2 || parameters[1].ParameterType.FullName != "RoR2.DamageInfo")
                        {
                            problems.Add(site + " has another signature");
                            continue;
                        }
                        // The manipulator runs while the ILHook is constructed, so count is set
                        // before it is checked below: -1 marks a throw, 0 that no masked read was
                        // found.
                        int count = -1;
                        ILHook hook = new ILHook(target, il =>
                        {
                            try
                            {
                                count = RetargetBuffReads(il, OpCodes.Ldarg_2);
                            }
                            catch (Exception ex)
                            {
                                count = -1;
                                Log.Error($"AllyDebuffHooks: IL patch of {assemblyName} {site} failed, left unpatched: {ex}");
                            }
                        }, HookOrder.LastConfig);
                        // Kept even when nothing matched; the hook then leaves the method's IL as
                        // it was.
                        compatHooks.Add(hook);
                        if (count <= 0)
                        {
                            problems.Add($"{site} matched {Math.Max(count, 0)}");
                        }
                        else
                        {
                            retargeted += count;
                        }
                    }
                    catch (Exception ex)
                    {
                        problems.Add(site + " failed (" + ex.GetType().Name + ": " + ex.Message + ")");
                    }
                }
                if (problems.Count == 0)
                {
                    Log.Info($"AllyDebuffHooks: {assemblyName}: {retargeted} of {methods.Length} buff reads retargeted ({effect}).");
                }
                else
                {
                    Log.Warning($"AllyDebuffHooks: {assemblyName} {plugin.Metadata.Version}: {retargeted} of {methods.Length} buff reads retargeted " +
                        "(" + effect + "); " + string.Join("; ", problems) + " (mod updated?). Ignore Ally Debuffs may not cover its bonuses.");
                }
            }
            try
            {
                SetupArmorCompat();
            }
            catch (Exception ex)
            {
                Log.Warning("AllyDebuffHooks: modded armor debuffs not resolved (" + ex.GetType().Name + ": " + ex.Message + "); only the vanilla ones are counted back.");
            }
            try
            {
                SetupSonicCyloop();
            }
            catch (Exception ex)
            {
                Log.Warning("AllyDebuffHooks: SonicTheHedgehog: Cyloop multiplier not retargeted (" + ex.GetType().Name + ": " + ex.Message + ").");
            }
            try
            {
                SetupInfernoArmor();
            }
            catch (Exception ex)
            {
                Log.Warning("AllyDebuffHooks: Inferno: loop armor not resolved (" + ex.GetType().Name + ": " + ex.Message + "); armor loss on Inferno runs may eat its loop armor before the base armor stops it.");
            }
        }

        /// <summary>
        /// Reflects three static members of the plugin's Inferno.Main type. Only when all three are
        /// found does it store them and subscribe to run start and destroy. Otherwise
        /// infernoLoopArmorActive stays false and Armor never adds loop armor.
        /// </summary>
        private static void SetupInfernoArmor()
        {
            if (!Chainloader.PluginInfos.TryGetValue(InfernoGuid, out PluginInfo plugin) || !plugin.Instance)
            {
                Log.Info("AllyDebuffHooks: Inferno not installed; no loop armor to count.");
                return;
            }
            string version = plugin.Metadata.Version.ToString();
            BindingFlags anyStatic = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;
            Type main = plugin.Instance.GetType().Assembly.GetType("Inferno.Main", false);
            // A null at any step leaves the local null, and the list below names exactly which
            // members were not found.
            ConfigEntry<float> loopArmor = main?.GetProperty("LoopArmor", anyStatic)?.GetValue(null) as ConfigEntry<float>;
            ConfigEntry<bool> enableStats = main?.GetProperty("EnableStats", anyStatic)?.GetValue(null) as ConfigEntry<bool>;
            // The explicit parameter list selects the IsInferno overload that takes a
            // DifficultyIndex; its bool return type is checked before the delegate is built.
            MethodInfo isInferno = main?.GetMethod("IsInferno", anyStatic, null, new[] { typeof(DifficultyIndex) }, null);
            var missing = new List<string>();
            if (main == null)
            {
                missing.Add("Main");
            }
            else
            {
                if (loopArmor == null)
                {
                    missing.Add("Main.LoopArmor");
                }
                if (enableStats == null)
                {
                    missing.Add("Main.EnableStats");
                }
                if (isInferno == null || isInferno.ReturnType != typeof(bool))
                {
                    missing.Add("Main.IsInferno(DifficultyIndex)");
                }
            }
            if (missing.Count > 0)
            {
                Log.Warning("AllyDebuffHooks: Inferno " + version + ": " + string.Join(", ", missing) + " not found (mod updated?); its loop armor is not counted in the base armor.");
                return;
            }
            infernoLoopArmor = loopArmor;
            infernoEnableStats = enableStats;
            // A typed delegate lets each run start call the check directly instead of through
            // reflection.
            infernoIsInferno = (Func<DifficultyIndex, bool>)Delegate.CreateDelegate(typeof(Func<DifficultyIndex, bool>), isInferno);
            Run.onRunStartGlobal += OnRunStartInferno;
            // Cleared when a run ends, so a later run stays inactive until its own start handler
            // decides.
            Run.onRunDestroyGlobal += _ => infernoLoopArmorActive = false;
            Log.Info("AllyDebuffHooks: Inferno " + version + ": loop armor resolved; counted in the base armor on Inferno runs.");
        }

        /// <summary>
        /// Active only when the run's selected difficulty passes the resolved check and the
        /// EnableStats entry is on; an exception leaves it off for this run.
        /// </summary>
        private static void OnRunStartInferno(Run run)
        {
            try
            {
                infernoLoopArmorActive = infernoIsInferno(run.selectedDifficulty) && infernoEnableStats.Value;
            }
            catch (Exception ex)
            {
                infernoLoopArmorActive = false;
                Log.Warning("AllyDebuffHooks: Inferno: run difficulty check failed (" + ex.GetType().Name + ": " + ex.Message + "); its loop armor is not counted this run.");
                return;
            }
            if (infernoLoopArmorActive)
            {
                Log.Info($"AllyDebuffHooks: Inferno run: monsters' loop armor ({infernoLoopArmor.Value:0.##} per loop) counted in " + "the base armor.");
            }
        }

        /// <summary>
        /// Sets the per-stack Scorpion value and the sonic buff indices that KnownArmorShred reads.
        /// A true static bool Scorpion.enabled in the assembly of the plugin under RiskyModGuid
        /// lowers the value to 1; a missing or non-bool field keeps 2 and warns. The vanilla tally
        /// counts Weak and Retribution as one entry, so it runs 0 to 6 and is only logged.
        /// </summary>
        private static void SetupArmorCompat()
        {
            if (Chainloader.PluginInfos.TryGetValue(RiskyModGuid, out PluginInfo riskyMod) && riskyMod.Instance)
            {
                FieldInfo scorpionEnabled = riskyMod.Instance.GetType().Assembly.GetType("RiskyMod.Items.DLC1.Legendary.Scorpion", false)
                    ?.GetField("enabled", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
                if (scorpionEnabled == null || scorpionEnabled.FieldType != typeof(bool))
                {
                    Log.Warning($"AllyDebuffHooks: RiskyMod {riskyMod.Metadata.Version}: Scorpion.enabled not found (mod updated?); " + "Symbiotic Scorpion counted at 2 armor per stack.");
                }
                else if ((bool)scorpionEnabled.GetValue(null))
                {
                    scorpionArmorPerStack = 1f;
                }
            }
            // A name not found in the catalog gives BuffIndex.None, which switches that debuff off
            // in KnownArmorShred.
            sonicSuperParry = BuffCatalog.FindBuffIndex("bdSonicSuperParryDebuff");
            sonicSonicBoom = BuffCatalog.FindBuffIndex("bdSonicSonicBoomDebuff");
            sonicCrossSlash = BuffCatalog.FindBuffIndex("bdSonicCrossSlashDebuff");
            int sonicKnown = (sonicSuperParry != BuffIndex.None ? 1 : 0) + (sonicSonicBoom != BuffIndex.None ? 1 : 0) + (sonicCrossSlash != BuffIndex.None ? 1 : 0);
            int vanillaKnown = (RoR2Content.Buffs.Cripple is null ? 0 : 1)
                + (RoR2Content.Buffs.Pulverized is null ? 0 : 1)
                + (DLC1Content.Buffs.PermanentDebuff is null ? 0 : 1)
                + (DLC4Content.Buffs.TearGasBerserk is null ? 0 : 1)
                + (RoR2Content.Buffs.Weak is null && DLC4Content.Buffs.Retribution is null ? 0 : 1)
                + (DLC3Content.Buffs.TransferDebuffOnHit is null ? 0 : 1);
            string riskyNote = scorpionArmorPerStack < 2f ? " (RiskyMod halves it)" : "";
            Log.Info($"AllyDebuffHooks: armor debuffs known: vanilla {vanillaKnown}, Sonic {sonicKnown} of 3; Symbiotic Scorpion " +
                $"{scorpionArmorPerStack:0} armor per stack{riskyNote}.");
        }

        /// <summary>
        /// Looks for the plugin's instance TakeDamage with exactly three parameters, the third a
        /// DamageInfo, which the patch loads with ldarg.3.
        /// </summary>
        private static void SetupSonicCyloop()
        {
            if (!Chainloader.PluginInfos.TryGetValue(SonicGuid, out PluginInfo plugin) || !plugin.Instance)
            {
                Log.Info("AllyDebuffHooks: SonicTheHedgehog not installed; nothing of it to retarget.");
                return;
            }
            string version = plugin.Metadata.Version.ToString();
            MethodInfo takeDamage = plugin.Instance.GetType().Assembly.GetType("SonicTheHedgehog.SonicTheHedgehogPlugin", false)
                ?.GetMethod("TakeDamage", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (takeDamage == null)
            {
                Log.Warning("AllyDebuffHooks: SonicTheHedgehog " + version + ": SonicTheHedgehogPlugin.TakeDamage missing (mod updated?); Ignore Ally Debuffs does not cover Cyloop.");
                return;
            }
            ParameterInfo[] parameters = takeDamage.GetParameters();
            if (takeDamage.IsStatic || parameters.Length != 3 || parameters[2].ParameterType.FullName != "RoR2.DamageInfo")
            {
                Log.Warning("AllyDebuffHooks: SonicTheHedgehog " + version + ": SonicTheHedgehogPlugin.TakeDamage has another signature (mod updated?); Ignore Ally Debuffs does not cover Cyloop.");
                return;
            }
            MethodInfo filter = typeof(AllyDebuffHooks).GetMethod(nameof(Cyloop), BindingFlags.Public | BindingFlags.Static)
                ?? throw new MissingMethodException(nameof(AllyDebuffHooks), nameof(Cyloop));
            bool patched = false;
            ILHook hook = new ILHook(takeDamage, il =>
            {
                try
                {
                    Instruction site = null;
                    // The site is the first call named HasCyloopDebuff that is followed within ten
                    // instructions by a float constant 1.5. Only that one call is wrapped; with no
                    // match the method is left as it was and patched stays false.
                    foreach (Instruction instr in il.Instrs)
                    {
                        MethodReference target = IlCalls.Target(il, instr);
                        if (target == null || target.Name != "HasCyloopDebuff")
                        {
                            continue;
                        }
                        Instruction next = instr.Next;
                        for (int i = 0; i < 10 && next != null; i++, next = next.Next)
                        {
                            if (next.OpCode == OpCodes.Ldc_R4 && next.Operand is float value && value == 1.5f)
                            {
                                site = instr;
                                break;
                            }
                        }
                        if (site != null)
                        {
                            break;
                        }
                    }
                    if (site == null)
                    {
                        return;
                    }
                    ILCursor cursor = new ILCursor(il);
                    // After the call its bool is on the stack. ldarg.3 adds the DamageInfo, and
                    // Cyloop consumes both, leaving the possibly cleared bool for the code that
                    // used the original.
                    cursor.Goto(site, MoveType.After);
                    cursor.Emit(OpCodes.Ldarg_3);
                    cursor.Emit(OpCodes.Call, il.Import(filter));
                    patched = true;
                }
                catch (Exception ex)
                {
                    patched = false;
                    Log.Error($"AllyDebuffHooks: IL patch of SonicTheHedgehog's TakeDamage failed, left unpatched: {ex}");
                }
            }, HookOrder.LastConfig);
            compatHooks.Add(hook);
            // patched was set inside the manipulator, which ran as the hook was built.
            if (patched)
            {
                Log.Info("AllyDebuffHooks: SonicTheHedgehog: Cyloop multiplier retargeted.");
                return;
            }
            Log.Warning("AllyDebuffHooks: SonicTheHedgehog " + version + ": Cyloop multiplier site not found (mod updated?); Ignore Ally Debuffs does not cover Cyloop.");
        }
    }
}
