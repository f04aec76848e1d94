using System;
using MonoMod.Cil;
using PhainonMod.Components;
using PhainonMod.Content;
using PhainonMod.Core;
using PhainonMod.Modules;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Hooks
{
    /// <summary>
    /// Khaslana's Adaptive Armor. While the form is active (eidolon 6 and up) the health component
    /// counts adaptive armor; a hit adds armor in proportion to its share of full combined health,
    /// the configured amount per percent and the count, up to the configured cap, optionally
    /// before the hit lands. Above the configured floor the value drains by a fixed amount and a
    /// fraction per second, never below the floor; at or under the floor it drains by the floor
    /// drain. Both IL edits leave the method unpatched (vanilla rules) when their match fails.
    /// </summary>
    internal static class AdaptiveArmorHooks
    {
        // The hit whose armor PreHit already added, so PostHit does not add it again.
        private static HealthComponent preHitSelf;
        /// <summary>
        /// One pending hit, identified by both component and DamageInfo reference; cleared by the
        /// next PostHit that manages a component.
        /// </summary>
        private static DamageInfo preHitInfo;

        internal static void Init()
        {
            On.RoR2.HealthComponent.OnInventoryChanged += OnInventoryChanged;
            // -1 stays in the log if a manipulator threw or never ran.
            var gainSites = -1;
            var drainSites = -1;
            try
            {
                IL.RoR2.HealthComponent.TakeDamageProcess += il =>
                {
                    try { gainSites = PatchGain(il); }
                    catch (Exception e) { gainSites = -1; Log.Error("AdaptiveArmorHooks: IL patch of HealthComponent.TakeDamageProcess failed, left unpatched: " + e); }
                };
                IL.RoR2.HealthComponent.ServerFixedUpdate += il =>
                {
                    try { drainSites = PatchDrain(il); }
                    catch (Exception e) { drainSites = -1; Log.Error("AdaptiveArmorHooks: IL patch of HealthComponent.ServerFixedUpdate failed, left unpatched: " + e); }
                };
            }
            catch (Exception e) { Log.Error("AdaptiveArmorHooks: could not hook HealthComponent: " + e); return; }
            // The counts are read right after subscribing, relying on the manipulators having run
            // by then; gain needs both sites (2), drain its one.
            Log.Info("AdaptiveArmorHooks: Khaslana Adaptive Armor gain " + (gainSites == 2 ? "patched" : "NOT patched (" + gainSites + ")")
                     + ", drain " + (drainSites == 1 ? "patched" : "NOT patched (" + drainSites + ")") + " (vanilla rules where not patched).");
        }

        /// <summary>
        /// Finds the damage local after the one-shot protection check, then passes the read
        /// adaptive armor value through <see cref="PreHit"/> and the adaptive armor count
        /// through <see cref="PostHit"/>.
        /// </summary>
        private static int PatchGain(ILContext il)
        {
            var c = new ILCursor(il);
            // The damage local is found after the one-shot protection check as the target of
            // damage = Mathf.Min(damage, other).
            if (!c.TryGotoNext(x => x.MatchLdarg(0), x => x.MatchLdfld<HealthComponent>("body"), x => x.MatchCallOrCallvirt<CharacterBody>("get_hasOneShotProtection")))
            {
                return 0;
            }
            var damageIndex = -1;
            if (!c.TryGotoNext(x => x.MatchLdloc(out damageIndex), x => x.MatchLdloc(out _), x => x.MatchCall(typeof(Mathf), "Min"), x => x.MatchStloc(damageIndex)))
            {
                return 0;
            }
            // Loaded at each insertion point, so PreHit and PostHit see the damage as it stands
            // there in TakeDamageProcess.
            var damage = il.Body.Variables[damageIndex];
            var patched = 0;

            // after the first ldarg.0 + ldfld adaptiveArmorValue
            c = new ILCursor(il); // fresh cursor: the Find above advanced the previous one
            // Only the first read is wrapped; the read value stays on the stack as PreHit's first
            // argument, followed by self, damage and DamageInfo.
            if (c.TryGotoNext(MoveType.After, x => x.MatchLdarg(0), x => x.MatchLdfld<HealthComponent>("adaptiveArmorValue")))
            {
                c.Emit(Mono.Cecil.Cil.OpCodes.Ldarg_0);
                c.Emit(Mono.Cecil.Cil.OpCodes.Ldloc, damage);
                c.Emit(Mono.Cecil.Cil.OpCodes.Ldarg_1); // DamageInfo
                c.Emit(Mono.Cecil.Cil.OpCodes.Call, typeof(AdaptiveArmorHooks).GetMethod(nameof(PreHit)));
                patched++;
            }
            // after the first ldfld ItemCounts.adaptiveArmor
            c = new ILCursor(il);
            // The count read here becomes PostHit's return, 0 for a managed body, so the vanilla
            // gain sees no adaptive armor.
            if (c.TryGotoNext(MoveType.After, x => x.MatchLdfld<HealthComponent.ItemCounts>("adaptiveArmor")))
            {
                c.Emit(Mono.Cecil.Cil.OpCodes.Ldarg_0);
                c.Emit(Mono.Cecil.Cil.OpCodes.Ldloc, damage);
                c.Emit(Mono.Cecil.Cil.OpCodes.Ldarg_1);
                c.Emit(Mono.Cecil.Cil.OpCodes.Call, typeof(AdaptiveArmorHooks).GetMethod(nameof(PostHit)));
                patched++;
            }
            return patched;
        }

        /// <summary>
        /// ServerFixedUpdate: the Mathf.Max value stored to adaptiveArmorValue is passed through
        /// <see cref="Drain"/>, which keeps it unless Khaslana's rule applies.
        /// </summary>
        private static int PatchDrain(ILContext il)
        {
            var c = new ILCursor(il);
            if (!c.TryGotoNext(MoveType.After, x => x.MatchCall(typeof(Mathf), "Max"), x => x.MatchStfld<HealthComponent>("adaptiveArmorValue")))
            {
                return 0;
            }
            c.Index--; // before the stfld, so the Mathf.Max value is the first argument
            c.Emit(Mono.Cecil.Cil.OpCodes.Ldarg_0);
            c.Emit(Mono.Cecil.Cil.OpCodes.Ldarg_1); // deltaTime
            c.Emit(Mono.Cecil.Cil.OpCodes.Call, typeof(AdaptiveArmorHooks).GetMethod(nameof(Drain)));
            return 1;
        }

        /// <summary>
        /// A body that counts adaptive armor but is not in the Khaslana form keeps the vanilla
        /// rules.
        /// </summary>
        private static bool Manages(HealthComponent self) =>
            self && self.itemCounts.adaptiveArmor > 0 && PhainonContent.IsKhaslana(self.body);

        /// <summary>
        /// The hit's percentage of full combined health, times the configured armor per percent
        /// and the adaptive armor count.
        /// </summary>
        private static float Gain(HealthComponent self, float damage)
        {
            var fullHealth = self.fullCombinedHealth;
            // Non-positive full health or damage gains nothing, which also avoids dividing by
            // zero.
            if (fullHealth <= 0f || damage <= 0f)
            {
                return 0f;
            }
            // Example: 200 damage on 1000 full health is 20%; at 5 per percent and a count of 1
            // that adds 100 armor.
            return damage / fullHealth * 100f
                   * Mathf.Max(0f, Config.khaslanaAdaptiveArmorPerPercent.Value) * self.itemCounts.adaptiveArmor;
        }

        private static float Add(float value, float gain)
        {
            var cap = Config.khaslanaAdaptiveArmorCap.Value;
            // A cap of zero or less means no cap. Value 350, gain 100, cap 400 gives 400.
            return cap > 0f ? Mathf.Min(value + gain, cap) : value + gain;
        }

        /// <param name="value">The adaptive armor value the hit reads.</param>
        public static float PreHit(float value, HealthComponent self, float damage, DamageInfo damageInfo)
        {
            if (!Config.khaslanaAdaptiveArmorBeforeHit.Value || !Manages(self))
            {
                return value; // the gain is added after the hit instead
            }
            var gain = Gain(self, damage);
            var result = Add(value, gain);
            self.adaptiveArmorValue = result; // so this hit is reduced by it; PostHit skips adding it again
            preHitSelf = self;
            preHitInfo = damageInfo;
            // Only hits of at least 10% of full combined health are traced.
            if (damage >= 0.1f * self.fullCombinedHealth)
            {
                Log.Trace($"AdaptiveArmor: Khaslana hit {damage:F0} before armor ({damage / self.fullCombinedHealth * 100f:0.#}% of "
                          + $"{self.fullCombinedHealth:F0} max health): armor value {value:0.#} -> {result:0.#}, total armor "
                          + $"{self.body.armor + result:0.#} (x{100f / (100f + self.body.armor + result):0.####}).");
            }
            return result;
        }

        public static int PostHit(int count, HealthComponent self, float damage, DamageInfo damageInfo)
        {
            if (count <= 0 || !Manages(self))
            {
                return count;
            }
            // Matching the exact DamageInfo means another hit on the same component still adds its
            // own gain.
            var alreadyAdded = preHitSelf == self && preHitInfo == damageInfo;
            // Cleared on every managed hit so a stale pair can't suppress a later gain.
            preHitSelf = null;
            preHitInfo = null;
            // The gain uses the damage before the brace reduced it.
            var brace = KhaslanaBrace.Find(self.body);
            if (brace && brace.TryGetPreBraceDamage(self, damageInfo, out var preBrace))
            {
                damage = preBrace;
            }
            if (!alreadyAdded)
            {
                self.adaptiveArmorValue = Add(self.adaptiveArmorValue, Gain(self, damage));
            }
            return 0; // the vanilla gain is skipped
        }

        public static float Drain(float vanilla, HealthComponent self, float deltaTime)
        {
            // A non-positive value or an unmanaged body keeps the value vanilla computed.
            if (!self || self.adaptiveArmorValue <= 0f || !Manages(self))
            {
                return vanilla;
            }
            var value = self.adaptiveArmorValue;
            var floor = Mathf.Max(0f, Config.khaslanaAdaptiveArmorFloor.Value);
            // Example with floor 100, drain 40, fraction 0.1, deltaTime 1: 300 becomes 260, then
            // 234. At or below the floor only the floor drain applies, down to 0.
            if (value > floor)
            {
                value -= Mathf.Max(0f, Config.khaslanaAdaptiveArmorDrain.Value) * deltaTime;
                var fraction = Mathf.Clamp01(Config.khaslanaAdaptiveArmorDrainFraction.Value);
                if (fraction > 0f)
                {
                    // Raising to deltaTime makes the fraction per second independent of the step
                    // size.
                    value *= Mathf.Pow(1f - fraction, deltaTime);
                }
                value = Mathf.Max(floor, value); // no step above the floor drains below it
            }
            else
            {
                value -= Mathf.Max(0f, Config.khaslanaAdaptiveArmorFloorDrain.Value) * deltaTime; // the floor drain
            }
            return Mathf.Max(0f, value);
        }

        private static void OnInventoryChanged(On.RoR2.HealthComponent.orig_OnInventoryChanged orig, HealthComponent self)
        {
            orig.Invoke(self);
            // Server only; clients never get the extra count.
            if (!NetworkServer.active || !self || !Config.khaslanaAdaptiveArmor.Value)
            {
                return;
            }
            var body = self.body;
            var master = body ? body.master : null;
            // Requires a Phainon body on a player master with Khaslana active at eidolon 6 or
            // higher.
            if (!PhainonContent.IsPhainonBody(body) || !PhainonMasterState.IsPlayerMaster(master)
                || !PhainonContent.IsKhaslanaActive(master) || PhainonMasterState.GetEidolon(master) < 6)
            {
                return;
            }
            // Added after orig, so the extra count sits on top of whatever orig set.
            self.itemCounts.adaptiveArmor++;
            Log.Trace($"AdaptiveArmor: {body.name} counts {self.itemCounts.adaptiveArmor} (Khaslana), armor value "
                      + $"{self.adaptiveArmorValue:0.#}.");
        }

        /// <summary>
        /// The Khaslana form ending resets the armor value once the body no longer counts
        /// adaptive armor.
        /// </summary>
        internal static void ResetArmor(CharacterBody body)
        {
            var health = body ? body.healthComponent : null;
            // Nothing is reset while the body still counts adaptive armor, so only a body that no
            // longer counts it loses its value.
            if (!NetworkServer.active || !health || health.itemCounts.adaptiveArmor > 0)
            {
                return;
            }
            if (health.adaptiveArmorValue > 0f)
            {
                Log.Info($"AdaptiveArmor: {body.name} form ended, armor value {health.adaptiveArmorValue:0.#} -> 0.");
            }
            health.adaptiveArmorValue = 0f;
        }
    }
}
