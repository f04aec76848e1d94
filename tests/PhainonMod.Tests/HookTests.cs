using RoR2;
using UnityEngine;
using Xunit;

namespace PhainonMod.Tests
{
    /// <summary>The hooks PhainonHooks.Init installs, run through the example's commands.</summary>
    public class HookTests
    {
        // The entrance's hidden invincibility lasts about 4 s; 300 frames clear it.
        static readonly string[] Start = { "run 5", "tick 300" };
        static readonly string[] Transform = { "give PhainonCoreflame 11", "press special 40", "tick 400" };

        static string Play_(params string[][] parts)
        {
            var all = new System.Collections.Generic.List<string>();
            foreach (var p in parts) all.AddRange(p);
            return Play.Run(all.ToArray());
        }

        [Fact]
        public void ConvertedItemsCountZeroAndTurnWithAttackSpeedIntoDamage()
        {
            Play_(Start, new[] { "give KnockBackHitEnemies 2", "give Syringe 3", "tick 1" });
            CharacterBody body = Play.Host.Body;
            ItemIndex fin = ItemCatalog.FindItemIndex("KnockBackHitEnemies");
            Assert.Equal(0, body.inventory.GetItemCountEffective(fin));
            Assert.Equal(2, body.inventory.GetItemCountPermanent(fin));
            Assert.Equal(1f, body.attackSpeed, 3);
            // 13 base x 1.13 for two greens, then more for the Syringes' attack speed.
            Assert.True(body.damage > 13f * 1.13f + 0.5f, "damage " + body.damage);
        }

        [Fact]
        public void CastArmorAndBraceTauntChangeStats()
        {
            string output = Play_(Start, new[] { "buff PhainonCastArmor 1", "buff PhainonBraceTaunt 1 target" });
            Assert.Contains("buff PhainonCastArmor on PhainonBody(Clone): now 1; attack speed 1 armor 100", output);
            Assert.True(Play.Host.Target.GetBody().attackSpeed > 1f);
        }

        [Fact]
        public void HisHitsDealDamageWithoutProcsAndHitsTakenGiveCoreflameOnCooldown()
        {
            string output = Play_(Start, new[] { "hit 10 1 bleed", "hurt 30", "hurt 30" });
            Assert.Contains("proc coefficient 0, bleed off", output);
            Assert.True(Play.Host.Target.GetBody().healthComponent.health < Play.Host.Target.GetBody().healthComponent.fullHealth);
            Assert.Contains("Coreflame: +1 from damage", output);
            Assert.Equal(2, Play.Host.Player.inventory.GetItemCountPermanent(ItemCatalog.FindItemIndex("PhainonCoreflame")));
        }

        [Fact]
        public void KhaslanaStatsImmunityMinionStashAndSuicideExit()
        {
            string output = Play_(Start, new[] { "minion" }, Transform,
                new[] { "minion", "dot", "buff bdCripple 1", "kill suicide" });
            Assert.Contains("transformation stored 1 (LemurianBody)", output);
            Assert.Contains("summon of LemurianMaster blocked (Khaslana)", output);
            Assert.Contains("dot: player bleed off", output);
            Assert.Contains("buff bdCripple on PhainonBody(Clone): now 0", output);
            Assert.Contains("Khaslana exit (suicide)", output);
            Assert.Contains("kill: PhainonBody(Clone) alive", output);
            // +150% move speed and x1.2 damage as Khaslana.
            Assert.Equal(17.5f, Play.Host.Body.moveSpeed, 2);
            output = Play.Run("tick 600");
            Assert.Contains("form ended: restored 1 (LemurianBody)", output);
        }

        [Fact]
        public void DeathBackstopRefusesAHitlessDeathAsKhaslanaOnly()
        {
            string output = Play_(Start, Transform, new[] { "kill zero" });
            Assert.Contains("death refused, health set to 1, Final Hit", output);
            Assert.Contains("kill: PhainonBody(Clone) alive", output);
            output = Play_(Start, new[] { "kill zero" });
            Assert.Contains("died without a hit or death event", output);
            Assert.Contains("kill: PhainonBody(Clone) dead", output);
        }

        [Fact]
        public void TrueDamageHasItsOwnColour()
        {
            Assert.Equal((Color)new Color32(0x98, 0x9a, 0xb6, 0xff), DamageColor.FindColor((DamageColorIndex)230));
            Assert.NotEqual(DamageColor.FindColor((DamageColorIndex)230), DamageColor.FindColor(DamageColorIndex.Default));
        }

        [Fact]
        public void IlOnlyPatchesReportTheirPatternMissing()
        {
            string log = Play.LoadLog;
            foreach (string line in new[]
            {
                "StatHooks: RecalculateStats health multiplier not found",
                "StatHooks: no Inventory.GetItemCountEffective read found in RecalculateStats",
                "ProcHooks: GlobalEventManager.OnCharacterDeath: no Inventory.GetItemCountEffective call matched",
                "ItemGateParityHooks: item reads retargeted to ItemGate",
                "AchievementParityHooks: no item-count read found",
                "AiTargetHooks: BaseAI isFlying reads retargeted (0 sites)",
                "BraceTauntHooks: forced chase 0",
                "ArmorPenHooks: TakeDamageProcess armor multiplier not found",
                "HealthGateHooks: TakeDamageProcess One-Shot Protection check not found",
                "AdaptiveArmorHooks: Khaslana Adaptive Armor gain NOT patched",
                "AllyDebuffHooks: TakeDamageProcess armor read not found",
                "SoulExtractionHooks: 0/3 handling-config gates patched",
            })
                Assert.Contains(line, log);
            Assert.DoesNotContain("failed; that feature is off this session", log);
        }
    }
}
