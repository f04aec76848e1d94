/*
 * Adjusts stats for the Phainon body and its Khaslana form by hooking RoR2's stat recalculation in
 * three ways. R2API stat coefficients add armor, move speed and base health, plus the health
 * multiplier when the IL patch is absent. An IL hook rewrites CharacterBody.RecalculateStats in
 * three ways: it multiplies Khaslana's health factor in, it routes item-count reads to ItemGate,
 * and it inserts tracker calls around the attack-speed sum and every attack-speed write. An On
 * hook wraps the method and, after it returns, scales damage by proc items, Khaslana and Eidolon
 * stacks, then turns the attack-speed bonus into damage and resets attack speed to base. Per-body
 * trackers in a weak table carry the measured attack speed from the IL calls to the On hook. The
 * flags healthPatched and attackSpeedTracked record which IL patches landed, so each pass can pick
 * its fallback.
 */
using R2API;
using RoR2;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using Mono.Cecil;
using Mono.Cecil.Cil;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using UnityEngine;

namespace PhainonMod.Hooks
{
    internal static class StatHooks
    {
        /// <summary>
        /// True only when PatchKhaslanaHealth placed exactly one site; while false,
        /// OnGetStatCoefficients adds the Khaslana health bonus additively instead.
        /// </summary>
        private static bool healthPatched;
        /// <summary>
        /// True when at least one attack-speed write got a tracker call; while false,
        /// OnRecalculateStats always estimates slows with AttackSpeedPenaltyFactor.
        /// </summary>
        private static bool attackSpeedTracked;

        // Smallest attack speed the tracker reads as a real measurement next to the tracked total.
        private const float AttackSpeedTrackMin = 0.0001f;

        /// <summary>
        /// Interpolates from the zero-Eidolon config value to the full value over 0 to 6 Eidolon
        /// stacks; higher counts clamp to the full value and the result is never negative. For
        /// example, 3 stacks give t 0.5, halfway between the two values.
        /// </summary>
        internal static float KhaslanaHealthMultAdd(int eidolon)
        {
            float t = Mathf.Clamp01(eidolon / 6f);
            return Mathf.Max(0f, Mathf.Lerp(Modules.Config.khaslanaHealthBonusAtZeroEidolon.Value,
                                            Modules.Config.khaslanaHealthBonus.Value, t));
        }

        /// <summary>
        /// Same interpolation as the health bonus; OnRecalculateStats multiplies damage by one plus
        /// this value.
        /// </summary>
        internal static float KhaslanaDamageMultAdd(int eidolon)
        {
            float t = Mathf.Clamp01(eidolon / 6f);
            return Mathf.Max(0f, Mathf.Lerp(Modules.Config.khaslanaDamageBonusAtZeroEidolon.Value,
                                            Modules.Config.khaslanaDamageBonus.Value, t));
        }

        // Replaces the body's base and per-level health with Khaslana's configured base health.
        internal static void AddKhaslanaBaseHealth(CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Target is floored at 1; adding target minus the body's own base cancels that base,
            // so the base total is target plus whatever other hooks add.
            float target = Mathf.Max(1f, Modules.Config.khaslanaBaseHealth.Value);
            args.baseHealthAdd += target - body.baseMaxHealth;
            // Per-level health becomes 30% of the target, rounded, again offset by the body's own
            // value; a target of 500 gives 150 per level.
            args.levelHealthAdd += Mathf.Round(target * 0.3f) - body.levelMaxHealth;
        }

        internal static float KhaslanaArmorAdd => Modules.Config.khaslanaArmorBonus.Value;

        /// <summary>
        /// These properties read the config on every access; the clamps keep move speed bonus and
        /// conversion rate non-negative and the Eidolon damage multiplier at least 1.
        /// </summary>
        internal static float CastArmorAdd => Modules.Config.castArmor.Value;
        internal static float KhaslanaMoveSpeedMultAdd => Mathf.Max(0f, Modules.Config.khaslanaMoveSpeedBonus.Value);
        internal static float EidolonDamageMult => Mathf.Max(1f, Modules.Config.eidolonDamageMultiplier.Value);
        internal static float AttackSpeedConversionRate => Mathf.Max(0f, Modules.Config.attackSpeedConversion.Value);

        internal static void Init()
        {
            // Sets up the proc item table before any hook here can ask it for a damage multiplier.
            Core.ProcItemTable.Init();

            RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;

            // After "*" orders this detour after the others on RecalculateStats, so the code that
            // runs once orig returns sees their results.
            using (new DetourContext { After = { "*" } })
                On.RoR2.CharacterBody.RecalculateStats += OnRecalculateStats;
            Log.Info("StatHooks: GetStatCoefficients (Khaslana armor and speed, cast armor) and " +
                     "RecalculateStats (proc items, Khaslana damage, Eidolon, attack speed -> damage) registered.");

            // Each count stays -1 if its step threw or never ran, is 0 when the pattern was not
            // found, and otherwise counts the patched sites.
            int sites = -1;
            int itemSites = -1;
            int trackSites = -1;
            try
            {
                using (new DetourContext { After = { "*" } })
                    IL.RoR2.CharacterBody.RecalculateStats += il =>
                    {
                        try
                        {
                            // Returns 0 or 1; each patch below has its own try, so one failing
                            // leaves the others to run on the same method body.
                            sites = PatchKhaslanaHealth(il);
                            if (sites == 0)
                                Log.Error("StatHooks: RecalculateStats health multiplier not found " +
                                    "(game update?); Khaslana's health bonus falls back to additive with the " +
                                    "other % bonuses, without Quick Fix.");
                        }
                        catch (System.Exception e)
                        {
                            sites = -1;
                            Log.Error($"StatHooks: IL patch of CharacterBody.RecalculateStats failed, left " +
                                $"unpatched; Khaslana's health bonus falls back to additive with the other % " +
                                $"bonuses, without Quick Fix: {e}");
                        }
                        // Anything other than a single site, including a throw, keeps the additive
                        // fallback in OnGetStatCoefficients.
                        healthPatched = sites == 1;

                        try
                        {
                            // Works on call instructions only and does not depend on where the
                            // health patch left its cursor.
                            itemSites = RetargetItemCounts(il);
                            if (itemSites == 0)
                                Log.Error("StatHooks: no Inventory.GetItemCountEffective read found in " +
                                    "RecalculateStats (game update?); Phainon's converted items lose their " +
                                    "vanilla stat halves.");
                        }
                        catch (System.Exception e)
                        {
                            itemSites = -1;
                            Log.Error($"StatHooks: retarget of the RecalculateStats item reads failed, left as " +
                                $"they are; Phainon's converted items lose their vanilla stat halves: {e}");
                        }

                        try
                        {
                            // trackFail names the step whose pattern was not found, for the log
                            // line below.
                            trackSites = PatchAttackSpeedTracker(il, out string trackFail);
                            if (trackSites == 0)
                                Log.Error("StatHooks: attack-speed tracker not placed in RecalculateStats (" +
                                    trackFail + "; game or R2API update?); attack-speed slows fall back to the built-in list " +
                                    "(Light Flux Pauldron, Beetle Juice, the DLC3 slow, Tonic Affliction), other mods' slows are not ignored.");
                        }
                        catch (System.Exception e)
                        {
                            trackSites = -1;
                            Log.Error($"StatHooks: attack-speed tracker patch of RecalculateStats failed; attack-speed slows fall back to the built-in list " +
                                $"(Light Flux Pauldron, Beetle Juice, the DLC3 slow, Tonic Affliction), other mods' slows are not ignored: {e}");
                        }
                        // Set from the positive count only, so a miss or a throw leaves attack
                        // speed on the built-in slow list.
                        attackSpeedTracked = trackSites > 0;
                    };
            }
            catch (System.Exception e)
            {
                // If registering the IL hook throws, both flags are cleared and the success logs
                // are skipped by returning.
                healthPatched = false;
                attackSpeedTracked = false;
                Log.Error($"StatHooks: could not hook CharacterBody.RecalculateStats; Khaslana's health bonus " +
                    $"falls back to additive with the other % bonuses, without Quick Fix: {e}");
                return;
            }
            // These read the counts the manipulator stored; a count still at -1 logs nothing here.
            if (sites == 1)
                Log.Info("StatHooks: Khaslana's health multiplier registered (RecalculateStats, after every " +
                         "other max-health bonus).");
            if (itemSites > 0)
                Log.Info($"StatHooks: RecalculateStats item reads retargeted to ItemGate ({itemSites} sites; " +
                         "converted items keep their vanilla stat halves on Phainon).");
            if (trackSites > 0)
                Log.Info($"StatHooks: attack-speed tracker registered (RecalculateStats: bonus sum captured, " +
                         $"{trackSites} writes followed); attack-speed slows are ignored by measurement.");
        }

        // Redirects the instance item-count reads (by ItemDef or ItemIndex) to ItemGate, so
        // converted items keep their vanilla stat halves. legacyName also matches GetItemCount.
        internal static int RetargetItemCounts(ILContext il, bool legacyName = false)
        {
            // Both targets are static, so each rewritten call takes the inventory reference and
            // the argument already on the stack as its two arguments.
            MethodReference byDef = il.Import(typeof(Core.ItemGate).GetMethod(
                nameof(Core.ItemGate.StatItemCountByDef)));
            MethodReference byIndex = il.Import(typeof(Core.ItemGate).GetMethod(
                nameof(Core.ItemGate.StatItemCountByIndex)));
            var sites = new List<KeyValuePair<Instruction, MethodReference>>();
            // Only instance methods with exactly one parameter match; any other overload is left
            // as it is.
            foreach (var inst in il.Instrs)
            {
                var m = IlCalls.Target(il, inst);
                if (!(IlCalls.Is(m, "RoR2.Inventory", "GetItemCountEffective")
                      || (legacyName && IlCalls.Is(m, "RoR2.Inventory", "GetItemCount")))
                    || !m.HasThis || m.Parameters.Count != 1)
                    continue;
                // Parameter types are compared by full name; a single-parameter overload of any
                // other type is skipped.
                string paramType = m.Parameters[0].ParameterType.FullName;
                if (paramType == "RoR2.ItemDef")
                    sites.Add(new KeyValuePair<Instruction, MethodReference>(inst, byDef));
                else if (paramType == "RoR2.ItemIndex")
                    sites.Add(new KeyValuePair<Instruction, MethodReference>(inst, byIndex));
            }
            // The opcode becomes Call, since a callvirt cannot target the static ItemGate methods.
            foreach (var s in sites)
            {
                s.Key.OpCode = OpCodes.Call;
                s.Key.Operand = s.Value;
            }
            // The count is the number of rewritten calls; 0 means the method had no matching read.
            return sites.Count;
        }

        // The factor is multiplied into the health total right before it is stored; the helper
        // also reads the Quick Fix multiplier, which starts at 1.
        private static int PatchKhaslanaHealth(ILContext il)
        {
            // Each step must match in order, and any miss returns 0 without emitting. The steps
            // are: the BonusHealthBoost count stored in statsVar; the base plus level health sum
            // and its local sumVar; a local set to 1 right before statsVar is loaded, taken as the
            // Quick Fix multiplier; then sumVar times another local, followed directly by a store
            // back to sumVar.
            var c = new ILCursor(il);
            int statsVar = -1, sumVar = -1, quickFixVar = -1, mult = -1;
            if (!c.TryGotoNext(
                    x => x.MatchLdsfld(typeof(RoR2.DLC3Content.Items), nameof(RoR2.DLC3Content.Items.BonusHealthBoost)),
                    x => x.MatchCallOrCallvirt<Inventory>("GetItemCountEffective"),
                    x => x.MatchStloc(out statsVar))
                || !c.TryGotoNext(
                    x => x.MatchLdfld<CharacterBody>(nameof(CharacterBody.baseMaxHealth)),
                    x => x.MatchLdarg(0),
                    x => x.MatchLdfld<CharacterBody>(nameof(CharacterBody.levelMaxHealth)))
                || !c.TryGotoNext(x => x.MatchStloc(out sumVar))
                || !c.TryGotoNext(
                    x => x.MatchLdcR4(1f),
                    x => x.MatchStloc(out quickFixVar),
                    x => x.MatchLdloc(statsVar))
                || !c.TryGotoNext(
                    MoveType.After,
                    x => x.MatchLdloc(sumVar),
                    x => x.MatchLdloc(out mult),
                    x => x.MatchMul())
                || mult == quickFixVar || mult == sumVar
                || !c.Next.MatchStloc(sumVar))
                return 0;
            // The cursor sits between the multiply and its store, so the product on the stack is
            // multiplied by the factor before sumVar receives it.
            c.Emit(OpCodes.Ldarg_0);
            c.Emit(OpCodes.Ldloc, il.Body.Variables[quickFixVar]);
            c.Emit(OpCodes.Call, typeof(StatHooks).GetMethod(nameof(KhaslanaHealthFactor)));
            c.Emit(OpCodes.Mul);
            return 1;
        }

        /// <summary>
        /// Public because the patched IL calls it. Non-Khaslana bodies get 1, which leaves health
        /// unchanged. Quick Fix below 1 counts as 1; with a bonus of 0.5 and Quick Fix 2, the
        /// factor is 1 + 0.5 × 2 = 2.
        /// </summary>
        public static float KhaslanaHealthFactor(CharacterBody body, float quickFix)
        {
            if (!Content.PhainonContent.IsKhaslana(body))
                return 1f;
            return 1f + KhaslanaHealthMultAdd(body.GetBuffCount(Content.PhainonBuffs.EidolonMirror))
                       * Mathf.Max(1f, quickFix);
        }

        /// <summary>
        /// Flags the body's tracker so the next OnRecalculateStats reports the slow as ignored; a
        /// body without a tracker is left alone.
        /// </summary>
        internal static void NoteArgSlowUndone(CharacterBody body, float multAdd, float baseAdd, float levelAdd,
            float totalMult, float reduction)
        {
            if (!attackSpeedTracks.TryGetValue(body, out var track))
                return;
            track.argSlowUndone = true;
        }

        /// <summary>
        /// Finds the local b holding base plus level attack speed and the local m that multiplies
        /// into it. It then backs up to the 0.1 floor on m and inserts TrackAttackSpeedSum after
        /// m's store, where b is still unmultiplied. Every set_attackSpeed call then gets a
        /// trailing tracker call. The reason string names the first step that failed.
        /// </summary>
        private static int PatchAttackSpeedTracker(ILContext il, out string reason)
        {
            reason = null;
            var sum = typeof(StatHooks).GetMethod(nameof(TrackAttackSpeedSum));
            var first = typeof(StatHooks).GetMethod(nameof(TrackAttackSpeedFirstWrite));
            var follow = typeof(StatHooks).GetMethod(nameof(TrackAttackSpeedWrite));
            // These are looked up by name because their MethodInfo is emitted into the patched
            // method.
            if (sum == null || first == null || follow == null)
            {
                reason = "Track methods not found";
                return 0;
            }

            var c = new ILCursor(il);
            int b = -1, m = -1;
            if (!c.TryGotoNext(
                x => x.MatchLdfld<CharacterBody>(nameof(CharacterBody.baseAttackSpeed)),
                x => x.MatchLdarg(0),
                x => x.MatchLdfld<CharacterBody>(nameof(CharacterBody.levelAttackSpeed))))
            {
                reason = "no 'ldfld baseAttackSpeed; ldarg.0; ldfld levelAttackSpeed'";
                return 0;
            }
            if (!c.TryGotoNext(x => x.MatchStloc(out b)))
            {
                reason = "no stloc after the base attack speed sum";
                return 0;
            }
            if (!c.TryGotoNext(
                x => x.MatchLdloc(b),
                x => x.MatchLdloc(out m),
                x => x.MatchMul(),
                x => x.MatchStloc(b)))
            {
                reason = $"no 'ldloc b; ldloc m; mul; stloc b' after stloc V_{b}";
                return 0;
            }
            // Multiplying b by itself would mean the match is not the multiplier step.
            if (m == b)
            {
                reason = $"m == b ({b})";
                return 0;
            }

            // The floor Max(0.1, m) takes the multiplier the publish line below keeps using.
            int mulEnd = c.Index;
            if (!c.TryGotoPrev(MoveType.After,
                x => x.MatchLdcR4(0.1f),
                x => IlCalls.Is(IlCalls.Target(il, x), "UnityEngine.Mathf", "Max")))
            {
                reason = $"no 'ldc.r4 0.1; call Mathf.Max' before the multiply (b {b}, m {m})";
                return 0;
            }
            int floorEnd = -1;
            // The floor's store must fall between the Mathf.Max call and the multiply; the first
            // store to m in that range is used.
            for (int i = c.Index; i < mulEnd; i++)
            {
                if (il.Instrs[i].MatchStloc(m))
                {
                    floorEnd = i;
                    break;
                }
            }
            if (floorEnd < 0)
            {
                reason = $"no stloc m between the 0.1 floor and the multiply (b {b}, m {m})";
                return 0;
            }

            // The sum is captured right after the floored multiplier is stored.
            c.Goto(il.Instrs[floorEnd], MoveType.After);
            int floorIdx = c.Index - 1;
            var setters = new List<Instruction>();
            int firstSet = -1;
            // Setters are kept as Instruction objects, so the instructions emitted at the floor do
            // not shift them.
            for (int i = 0; i < il.Instrs.Count; i++)
            {
                if (!IlCalls.Is(IlCalls.Target(il, il.Instrs[i]), "RoR2.CharacterBody", "set_attackSpeed"))
                    continue;
                if (setters.Count == 0)
                    firstSet = i;
                setters.Add(il.Instrs[i]);
            }
            if (setters.Count == 0)
            {
                reason = "no set_attackSpeed call";
                return 0;
            }
            // The first write must come after the sum is captured; otherwise FirstWrite would run
            // before TrackAttackSpeedSum in the same pass.
            if (firstSet <= floorIdx)
            {
                reason = $"first set_attackSpeed (instr #{firstSet}) is before the floor (instr #{floorIdx})";
                return 0;
            }
            c.Emit(OpCodes.Ldarg_0);
            c.Emit(OpCodes.Ldloc, il.Body.Variables[b]);
            c.Emit(OpCodes.Ldloc, il.Body.Variables[m]);
            c.Emit(OpCodes.Call, sum);

            // The first write of the chain starts the measurement; later writes compare against
            // the chain's last so other hooks' increases accrue instead of being taken for slows.
            for (int k = 0; k < setters.Count; k++)
            {
                c.Goto(setters[k], MoveType.After);
                c.Emit(OpCodes.Ldarg_0);
                c.Emit(OpCodes.Call, k == 0 ? first : follow);
            }
            // The count of followed writes becomes trackSites, and any positive value sets
            // attackSpeedTracked.
            return setters.Count;
        }

        /// <summary>
        /// Runs only for Phainon bodies that OnRecalculateStats gave a tracker. It stores the
        /// unslowed sum as base times the floored multiplier and marks it captured for the first
        /// write. It clears fresh because a new pass has begun.
        /// </summary>
        public static void TrackAttackSpeedSum(CharacterBody body, float baseSpeed, float multiplier)
        {
            if (!Content.PhainonContent.IsPhainonBody(body) || !attackSpeedTracks.TryGetValue(body, out var track))
                return;
            track.sum = baseSpeed * multiplier;
            track.haveSum = true;
            track.fresh = false;
        }

        /// <summary>
        /// Starts the chain from the value just written. Fresh becomes true only when this pass
        /// captured a sum, and that sum is consumed, so a later first write without a new capture
        /// is not trusted.
        /// </summary>
        public static void TrackAttackSpeedFirstWrite(CharacterBody body)
        {
            if (!Content.PhainonContent.IsPhainonBody(body) || !attackSpeedTracks.TryGetValue(body, out var track))
                return;
            track.first = track.last = body.attackSpeed;
            track.gain = 1f;
            track.fresh = track.haveSum;
            track.haveSum = false;
        }

        /// <summary>
        /// Only rises multiply the gain; a drop just lowers last. For example, with last 2, a write
        /// of 2.4 multiplies gain by 1.2, and a following write of 1.8 leaves the gain alone and
        /// sets last to 1.8.
        /// </summary>
        public static void TrackAttackSpeedWrite(CharacterBody body)
        {
            if (!Content.PhainonContent.IsPhainonBody(body) || !attackSpeedTracks.TryGetValue(body, out var track))
                return;
            float v = body.attackSpeed;
            // a value other hooks raised since the last write is credited immediately
            if (track.last > AttackSpeedTrackMin && v > track.last)
                track.gain *= v / track.last;
            track.last = v;
        }

        /// <summary>
        /// At level 1 this is the base value; with base damage 12, 2.4 per level and level 3, it
        /// gives 16.8.
        /// </summary>
        internal static float BaseDamageAtLevel(CharacterBody body)
        {
            return body.baseDamage + body.levelDamage * (body.level - 1f);
        }

        internal static float BaseAttackSpeedAtLevel(CharacterBody body)
        {
            return body.baseAttackSpeed + body.levelAttackSpeed * (body.level - 1f);
        }

        /// <summary>
        /// sum is the unslowed attack speed at capture and first the value at the first write. last
        /// is the latest written value and gain the product of rises after the first write. haveSum
        /// spans the capture to the first write, and fresh marks a complete measurement that
        /// OnRecalculateStats consumes once.
        /// </summary>
        private sealed class AttackSpeedTrack
        {
            public float sum;
            public float first;
            public float last;
            public bool haveSum;
            public bool fresh;
            public float gain = 1f;
            // Set by NoteArgSlowUndone; read and cleared by OnRecalculateStats.
            public bool argSlowUndone;
        }

        /// <summary>
        /// Weak keys let a destroyed body's tracker be collected with it.
        /// </summary>
        private static readonly ConditionalWeakTable<CharacterBody, AttackSpeedTrack> attackSpeedTracks
            = new ConditionalWeakTable<CharacterBody, AttackSpeedTrack>();
        // bodies inside a recalc; a nested recalc runs the vanilla chain only
        private static readonly HashSet<CharacterBody> recalculating = new HashSet<CharacterBody>();

        /// <summary>
        /// BraceTaunt bonuses apply to any body with the buff and are added before the Phainon
        /// check; cast armor is only reached by Phainon bodies.
        /// </summary>
        private static void OnGetStatCoefficients(CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (body.HasBuff(Content.PhainonBuffs.BraceTaunt))
            {
                args.attackSpeedMultAdd += Modules.Config.soulscorchTauntAttackSpeed.Value;
                args.moveSpeedMultAdd += Modules.Config.soulscorchTauntMoveSpeed.Value;
            }

            if (!Content.PhainonContent.IsPhainonBody(body))
                return;

            if (Content.PhainonContent.IsKhaslana(body))
            {
                int eidolon = body.GetBuffCount(Content.PhainonBuffs.EidolonMirror);
                // without the IL patch the health bonus falls back to additive with the other % bonuses
                if (!healthPatched)
                    args.healthMultAdd += KhaslanaHealthMultAdd(eidolon);
                AddKhaslanaBaseHealth(body, args);
                args.armorAdd += KhaslanaArmorAdd;
                args.moveSpeedMultAdd += KhaslanaMoveSpeedMultAdd;
            }

            if (body.HasBuff(Content.PhainonBuffs.CastArmor))
                args.armorAdd += CastArmorAdd;
        }

        /// <summary>
        /// Runs after orig returns, so these scales are the last this recalculation writes.
        /// </summary>
        private static void ApplyTauntNoCooldowns(CharacterBody body)
        {
            SkillLocator sl = body.skillLocator;
            if (!sl)
                return;

            // Clamp(0, min, 1) yields the minimum cooldown coefficient when it lies between 0 and
            // 1, so a cooldown limit keeps that floor; with no limit the scale is 0.
            float scale = body.limitCooldown ? Mathf.Clamp(0f, body.minCooldownCoefficient, 1f) : 0f;
            if (sl.primary)
                sl.primary.cooldownScale = scale;
            if (sl.secondaryBonusStockSkill)
                sl.secondaryBonusStockSkill.cooldownScale = scale;
            if (sl.utilityBonusStockSkill)
                sl.utilityBonusStockSkill.cooldownScale = 0f;

            if (sl.specialBonusStockSkill)
            {
                // Brother bodies keep 0.75, and EquipmentMagazineVoid lowers that to about 0.5025;
                // for other bodies the factor acts on 0 and changes nothing.
                float specialScale = BrotherKarmaUtils.IsBrotherStrict(body) ? 0.75f : 0f;
                if ((body.inventory ? body.inventory.GetItemCountEffective(DLC1Content.Items.EquipmentMagazineVoid) : 0) > 0)
                    specialScale *= 0.67f;

                sl.specialBonusStockSkill.cooldownScale = specialScale;
            }
        }

        /// <summary>
        /// Creating the tracker before orig runs lets the IL tracker calls inside orig find it.
        /// </summary>
        private static void OnRecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            // a Phainon body gets its tracker before the vanilla chain runs
            if (Content.PhainonContent.IsPhainonBody(self))
                attackSpeedTracks.GetOrCreateValue(self);
            // The finally below removes the body even if orig throws, so a later recalculation is
            // not taken as nested.
            if (!recalculating.Add(self))
            {
                orig(self);
                return;
            }
            try { orig(self); }
            finally
            {
                recalculating.Remove(self);
            }

            if (self.HasBuff(Content.PhainonBuffs.BraceTaunt))
                ApplyTauntNoCooldowns(self);
            if (!Content.PhainonContent.IsPhainonBody(self))
                return;

            // Starts from neutral values and is published to the body behaviour at the end of the
            // pass.
            var report = new Components.PhainonBodyBehaviour.ConversionSnapshot
            {
                valid = true,
                itemMultiplier = 1f,
                attackSpeedRate = AttackSpeedConversionRate,
                attackSpeedMultiplier = 1f,
                attackSpeedPenalty = 1f
            };
            if (self.inventory)
            {
                // Damage is scaled here, after the vanilla chain has set it.
                report.itemMultiplier = Core.ProcItemTable.DamageMultiplier(self.inventory);
                self.damage *= report.itemMultiplier;
            }

            int eidolon = self.GetBuffCount(Content.PhainonBuffs.EidolonMirror);
            if (Content.PhainonContent.IsKhaslana(self))
                self.damage *= 1f + KhaslanaDamageMultAdd(eidolon);

            // Stacks compound; a multiplier of 1.1 with 3 stacks gives 1.331.
            if (eidolon > 0)
                self.damage *= Mathf.Pow(EidolonDamageMult, eidolon);

            float baseSpeed = BaseAttackSpeedAtLevel(self);
            // A base speed of zero or less skips the conversion, which would otherwise divide by
            // it.
            if (baseSpeed > 0f)
            {
                float real = self.attackSpeed;
                float sum = 0f;
                bool trusted = false;
                if (attackSpeedTracks.TryGetValue(self, out var track))
                {
                    // The slow-undone flag is reported and cleared on every pass that has a
                    // tracker, whether or not the measurement is used.
                    report.attackSpeedSlowIgnored = track.argSlowUndone;
                    track.argSlowUndone = false;
                }
                if (attackSpeedTracked && track != null && track.fresh)
                {
                    // the tracked sum, raised by what later hooks added, so slows are measured out
                    float gain = track.gain;
                    // Credits increases made after the last tracked write the same way. For
                    // example, last 2 and real 3 multiplies gain by 1.5.
                    if (track.last > AttackSpeedTrackMin && real > track.last)
                        gain *= real / track.last;
                    // The larger of the captured sum and the first written value, raised by every
                    // tracked rise, stands for attack speed without slows.
                    sum = Mathf.Max(track.sum, track.first) * gain;

                    track.fresh = false;
                    // A NaN or infinite sum is not trusted and sends the pass to the fallback.
                    trusted = float.IsNaN(sum) == false && float.IsInfinity(sum) == false;
                }
                if (!trusted)
                {
                    // nothing fresh to read: strip the built-in list of slows instead
                    sum = real / AttackSpeedPenaltyFactor(self);
                }

                // Share of the unslowed attack speed left after slows.
                report.attackSpeedPenalty = sum > 0f ? Mathf.Min(1f, real / sum) : 1f;

                // Base 1, sum 2 and rate 0.5 give a bonus of 1 and a multiplier of 1.5. A sum
                // below base would make the bonus negative, but the multiplier is floored at 1, so
                // damage never drops.
                float bonus = sum / baseSpeed - 1f;
                float multiplier = Mathf.Max(1f, 1f + bonus * AttackSpeedConversionRate);
                report.attackSpeedBonus = bonus;
                report.attackSpeedMultiplier = multiplier;
                self.damage *= multiplier;
                // Attack speed is set back to base, which also drops any slow; the slow appears
                // only as attackSpeedPenalty in the report.
                self.attackSpeed = baseSpeed;
            }

            var behaviour = self.GetComponent<Components.PhainonBodyBehaviour>();
            // Without the behaviour component, the snapshot is discarded.
            if (behaviour)
                behaviour.conversion = report;

            // Brace's move speed factor applies on top of the recalculated speed.
            var brace = Components.KhaslanaBrace.Find(self);
            if (brace && brace.Armed)
                self.moveSpeed *= brace.SpeedFactor;
        }

        // Fallback estimate of the built-in attack-speed slows (Light Flux Pauldron, Beetle Juice,
        // the DLC3 slow, Tonic Affliction).
        private static float AttackSpeedPenaltyFactor(CharacterBody body)
        {
            float s = 1f;
            Inventory inv = body.inventory;
            if (inv)
                s /= inv.GetItemCountEffective(DLC1Content.Items.HalfAttackSpeedHalfCooldowns) + 1;
            int beetleJuiceCount = body.GetBuffCount(RoR2Content.Buffs.BeetleJuice);
            if (beetleJuiceCount > 0)
                s *= 1f - 0.05f * beetleJuiceCount;
            if (body.HasBuff(DLC3Content.Buffs.TransferDebuffOnHit))
            {
                int stacks = Mathf.Max((inv ? inv.GetItemCountEffective(DLC3Content.Items.TransferDebuffOnHit) : 0) - 1, 0);
                s *= 0.7f * Mathf.Pow(0.9f, stacks);
            }
            int tonic = inv ? inv.GetItemCountEffective(RoR2Content.Items.TonicAffliction) : 0;
            if (tonic > 0 && !body.HasBuff(RoR2Content.Buffs.TonicBuff))
                s *= Mathf.Pow(0.95f, tonic);
            // A product at or below 0.01, such as with 20 or more Beetle Juice stacks, returns 1,
            // so callers never divide by zero or by a tiny value.
            return s > 0.01f ? s : 1f;
        }
    }
}
