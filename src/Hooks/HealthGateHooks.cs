using System;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using PhainonMod.Components;
using PhainonMod.Content;
using PhainonMod.Modules;
using RoR2;
using Mono.Cecil.Cil;
using static MonoMod.Cil.ILPatternMatchingExt;
using UnityEngine;

namespace PhainonMod.Hooks
{
    // Khaslana's own health gate, run in TakeDamageProcess before One-Shot
    // Protection. A hit above the configured share of his full health has the
    // part beyond that reduced, and while he is guarding the result then goes
    // to his guard (KhaslanaBrace.OnHit).
    public static class HealthGateHooks
    {
        internal static void Init()
        {
            // Result of the IL callback: 1 patched, 0 pattern not found, -1 failed. The failure is
            // already logged inside the callback, so -1 logs nothing more below.
            int sites = -1;
            try
            {
                // After "*" runs this manipulator after all others, so it matches against IL other
                // mods have already changed.
                using (new DetourContext { After = { "*" } })
                {
                    IL.RoR2.HealthComponent.TakeDamageProcess += (il) =>
                    {
                        try
                        {
                            sites = PatchBeforeOneShotProtection(il);
                        }
                        catch (Exception e)
                        {
                            sites = -1;
                            Log.Error($"HealthGateHooks: IL patch of HealthComponent.TakeDamageProcess failed, left unpatched: {e}");
                        }
                    };
                }
            }
            catch (Exception e)
            {
                Log.Error($"HealthGateHooks: could not hook HealthComponent.TakeDamageProcess: {e}");
                return;
            }
            if (sites == 1)
            {
                Log.Info("HealthGateHooks: Khaslana health gate registered (TakeDamageProcess, before One-Shot Protection).");
            }
            else if (sites == 0)
            {
                Log.Error("HealthGateHooks: TakeDamageProcess One-Shot Protection check not found (game update?); no health gate.");
            }
        }

        // Right after the hasOneShotProtection read, stores
        // Gate(damage, this, damageInfo) into the damage local - the one the
        // later Mathf.Min clamp reads and writes back.
        private static int PatchBeforeOneShotProtection(ILContext il)
        {
            var c = new ILCursor(il);
            // MoveType.After places the cursor right after the hasOneShotProtection call. The
            // emitted sequence nets zero on the stack, so the bool is still there for the branch
            // that follows.
            if (!c.TryGotoNext(MoveType.After,
                    x => x.MatchLdarg(0),
                    x => x.MatchLdfld<HealthComponent>("body"),
                    x => x.MatchCallOrCallvirt<CharacterBody>("get_hasOneShotProtection")))
            {
                return 0;
            }
            var damage = -1;
            // The search runs on a clone so the insertion point stays put. The damage local is the
            // one that is both loaded before Mathf.Min and stored after it.
            if (!c.Clone().TryGotoNext(
                    x => x.MatchLdloc(out damage),
                    x => x.MatchLdloc(out _),
                    x => x.MatchCall(typeof(Mathf), "Min"),
                    x => x.MatchStloc(damage)))
            {
                return 0;
            }
            var damageVariable = il.Body.Variables[damage];
            c.Emit(OpCodes.Ldloc, damageVariable);
            c.Emit(OpCodes.Ldarg_0);
            // Ldarg_1 is damageInfo, because argument 0 of an instance method is this.
            c.Emit(OpCodes.Ldarg_1);
            // Found by public name. Gate must stay public static with the signature (float,
            // HealthComponent, DamageInfo).
            c.Emit(OpCodes.Call, typeof(HealthGateHooks).GetMethod(nameof(Gate)));
            c.Emit(OpCodes.Stloc, damageVariable);
            return 1;
        }

        // Khaslana only. A hit above khaslanaHealthGateThreshold of his full
        // combined health has the part beyond that reduced by
        // khaslanaHealthGateExcessReduction; a threshold of 0 turns the gate
        // off. While he is guarding, the result is then offered to his guard.
        public static float Gate(float damage, HealthComponent self, DamageInfo damageInfo)
        {
            if (!self || !PhainonContent.IsKhaslana(self.body))
            {
                return damage;
            }
            var brace = KhaslanaBrace.Find(self.body);
            var guarding = brace && brace.Guarding;
            var gateRatio = Config.khaslanaHealthGateThreshold.Value;
            // With a ratio of 0.25 and 1000 combined health the gate is 250. A hit of 650 at a
            // reduction of 0.6 becomes 250 + 400 × 0.4 = 410.
            var gateMinimum = gateRatio * self.fullCombinedHealth;
            // A ratio of 0 or below turns the gate off. A hit exactly at the gate is not reduced.
            var inGate = gateRatio > 0f && damage > gateMinimum;
            if (!inGate && !guarding)
            {
                return damage;
            }
            // A cost an interactable takes from its activator's health passes
            // through ungated and unguarded.
            var attacker = damageInfo?.attacker;
            if (IsInteractableCost(attacker))
            {
                if (inGate)
                {
                    Log.Trace($"HealthGate: Khaslana hit {damage:F0} from interactable {attacker.name} passed through ungated " +
                              $"(gate {gateMinimum:F0} of {self.fullCombinedHealth:F0} max health).");
                }
                return damage;
            }
            var afterGate = damage;
            if (inGate)
            {
                // Clamped to [0, 1]. A value of 0 leaves the excess whole, and 1 caps the hit at
                // the gate.
                var reduction = Mathf.Clamp01(Config.khaslanaHealthGateExcessReduction.Value);
                afterGate = gateMinimum + (damage - gateMinimum) * (1f - reduction);
                Log.Trace($"HealthGate: Khaslana hit {damage:F0} -> {afterGate:F0} (gate {gateMinimum:F0} of {self.fullCombinedHealth:F0} max " +
                          $"health, from {(attacker ? attacker.name : "no attacker")})");
            }
            if (!guarding)
            {
                return afterGate;
            }
            // The guard's return value replaces the damage.
            return brace.OnHit(afterGate, self, damageInfo);
        }

        // True for an attacker that is an interactable rather than a body.
        internal static bool IsInteractableCost(GameObject attacker)
        {
            // An object that has a CharacterBody never counts, even if it also implements
            // IInteractable.
            return attacker && !attacker.GetComponent<CharacterBody>() && attacker.TryGetComponent<IInteractable>(out _);
        }
    }
}
