/*
 * Three hooks share two checks: Refused decides which buffs are blocked and Immune decides which
 * bodies block them. The DoT override skips the buff check and refuses every damage-over-time
 * effect for an immune body.
 */
using PhainonMod.Components;
using PhainonMod.Content;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Hooks
{
    // Debuff immunity for Phainon as Khaslana or while GodModeHold is active:
    // buffs flagged isDebuff plus Blinded are refused through OverrideDebuff and
    // (server only) SetBuffCount, and damage over time through OverrideDot.
    internal static class ImmunityHooks
    {
        internal static void Init()
        {
            // From these two overrides, a true return reports the debuff or DoT as blocked.
            On.RoR2.Items.ImmuneToDebuffBehavior.OverrideDebuff_BuffDef_CharacterBody += OnOverrideDebuff;
            On.RoR2.Items.ImmuneToDebuffBehavior.OverrideDot += OnOverrideDot;
            On.RoR2.CharacterBody.SetBuffCount += OnSetBuffCount;
            Log.Info("ImmunityHooks: OverrideDebuff, OverrideDot and SetBuffCount registered (immune to all debuffs as Khaslana and through the Final Hit chain's grace).");
        }

        // Phainon's body as Khaslana, or while GodModeHold is active on it.
        private static bool Immune(CharacterBody body)
        {
            return body && PhainonContent.IsPhainonBody(body) && (PhainonContent.IsKhaslana(body) || GodModeHold.IsActive(body));
        }

        internal static bool Refused(BuffDef buffDef)
        {
            // For example, a buff with isDebuff false still passes unless it is Blinded, which is
            // refused even though it is not flagged.
            return buffDef && (buffDef.isDebuff || buffDef == RoR2.DLC1Content.Buffs.Blinded);
        }

        private static bool OnOverrideDebuff(
            On.RoR2.Items.ImmuneToDebuffBehavior.orig_OverrideDebuff_BuffDef_CharacterBody orig,
            BuffDef buffDef,
            CharacterBody body)
        {
            if (Refused(buffDef) && Immune(body))
            {
                return true;
            }
            return orig(buffDef, body);
        }

        private static bool OnOverrideDot(
            On.RoR2.Items.ImmuneToDebuffBehavior.orig_OverrideDot orig,
            InflictDotInfo inflictDotInfo)
        {
            var victim = inflictDotInfo.victimObject;
            // There is no buff check here, so any DoT on an immune body is refused.
            if (Immune(victim ? victim.GetComponent<CharacterBody>() : null))
            {
                return true;
            }
            return orig(inflictDotInfo);
        }

        private static void OnSetBuffCount(On.RoR2.CharacterBody.orig_SetBuffCount orig, CharacterBody self, BuffIndex buffType, int newCount)
        {
            // Only increases are dropped, so an existing stack can still fall while he is immune.
            // For example, 2 to 3 is refused while 2 to 0 goes through, and calls on a client pass
            // straight to the original.
            if (NetworkServer.active && self && newCount > self.GetBuffCount(buffType) && Refused(BuffCatalog.GetBuffDef(buffType)) && Immune(self))
            {
                return;
            }
            orig(self, buffType, newCount);
        }
    }
}
