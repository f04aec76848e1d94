/*
 * Drives the example host through text commands and checks what the installed hooks do, by reading
 * Play.Run's printed output, the load log and the live bodies and inventories. Each test joins
 * shared command groups into one script: Start begins a run and waits out the entrance, and
 * Transform is the sequence the tests use to become Khaslana. Play keeps its session between
 * calls, so a later Play.Run in the same test continues on the same bodies. Tests that change a
 * setting put it back in a finally block, because the setting outlasts the test.
 */
using RoR2;
using Xunit;

namespace PhainonMod.Tests
{
    /// <summary>The hooks PhainonHooks.Init installs, run through the example's commands.</summary>
    public class HookTests
    {
        // The entrance's hidden invincibility lasts about 4 s; 300 frames clear it.
        static readonly string[] Start = { "run 5", "tick 300" };
        /// <summary>
        /// Eleven Coreflame, the special, then 400 ticks. It is always appended after a run has
        /// started, either by Start or by an earlier run command in the same test, so it never
        /// begins a session itself.
        /// </summary>
        static readonly string[] Transform = { "give PhainonCoreflame 11", "press special 40", "tick 400" };

        /// <summary>
        /// Joins the groups in order into one script and sends it in a single Play.Run call, so the
        /// returned text covers every group. For example, Play_(Start, Transform) runs five
        /// commands.
        /// </summary>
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
            // The two fins stay in the permanent count but read as zero through the effective
            // count. With three Syringes, attack speed must still come out at 1 to three decimals.
            Assert.Equal(0, body.inventory.GetItemCountEffective(fin));
            Assert.Equal(2, body.inventory.GetItemCountPermanent(fin));
            Assert.Equal(1f, body.attackSpeed, 3);
            // 13 base x 1.13 for two greens, then more for the Syringes' attack speed.
            Assert.True(body.damage > 13f * 1.13f + 0.5f, "damage " + body.damage);
            // A slow is measured out of the converted attack speed: four Beetle Juice stacks leave the damage as it was.
            float damage = body.damage;
            // The damage is read again from the same body reference taken before the buff, so the
            // check relies on the buff landing on that body.
            Play.Run("buff bdBeetleJuice 4");
            Assert.Equal(damage, body.damage, 2);
        }

        [Fact]
        public void CastArmorAndBraceTauntChangeStats()
        {
            // The trailing target argument puts Brace Taunt on the target, which is why the
            // attack-speed check reads Play.Host.Target's body rather than the player's.
            string output = Play_(Start, new[] { "buff PhainonCastArmor 1", "buff PhainonBraceTaunt 1 target" });
            Assert.Contains("buff PhainonCastArmor on PhainonBody(Clone): now 1; attack speed 1 armor 100", output);
            Assert.True(Play.Host.Target.GetBody().attackSpeed > 1f);
        }

        [Fact]
        public void HisHitsDealDamageWithoutProcsAndHitsTakenGiveCoreflameOnCooldown()
        {
            string output = Play_(Start, new[] { "hit 10 1 bleed", "hurt 30", "hurt 30" });
            // The hit asked for proc coefficient 1 with bleed. The output must show both stripped,
            // while the health check below shows the damage still landed.
            Assert.Contains("proc coefficient 0, bleed off", output);
            Assert.True(Play.Host.Target.GetBody().healthComponent.health < Play.Host.Target.GetBody().healthComponent.fullHealth);
            Assert.Contains("Coreflame: +1 from damage", output);
            // Two hurts ending at a count of 2 means each one added a single Coreflame.
            Assert.Equal(2, Play.Host.Player.inventory.GetItemCountPermanent(ItemCatalog.FindItemIndex("PhainonCoreflame")));
        }

        [Fact]
        public void KhaslanaStatsImmunityMinionStashAndSuicideExit()
        {
            string output = Play_(Start, new[] { "minion" }, Transform,
                new[] { "minion", "dot", "buff bdCripple 1", "kill suicide" });
            // The minion summoned before Transform is stored, and the one summoned after it is
            // blocked. Both checks read the same combined output.
            Assert.Contains("transformation stored 1 (LemurianBody)", output);
            Assert.Contains("summon of LemurianMaster blocked (Khaslana)", output);
            Assert.Contains("dot: player bleed off", output);
            Assert.Contains("buff bdCripple on PhainonBody(Clone): now 0", output);
            Assert.Contains("Khaslana exit (suicide)", output);
            Assert.Contains("kill: PhainonBody(Clone) alive", output);
            // +150% move speed and x1.2 damage as Khaslana.
            Assert.Equal(17.5f, Play.Host.Body.moveSpeed, 2);
            // Another 600 ticks let the form run out, and the stored Lemurian must be brought
            // back.
            output = Play.Run("tick 600");
            Assert.Contains("form ended: restored 1 (LemurianBody)", output);
        }

        [Fact]
        public void DeathBackstopRefusesAHitlessDeathAsKhaslanaOnly()
        {
            string output = Play_(Start, Transform, new[] { "kill zero" });
            // As Khaslana a hitless death is refused with health set to 1. The second script has
            // no Transform and must let the same kill through as a plain death.
            Assert.Contains("death refused, health set to 1, Final Hit", output);
            Assert.Contains("kill: PhainonBody(Clone) alive", output);
            output = Play_(Start, new[] { "kill zero" });
            Assert.Contains("died without a hit or death event", output);
            Assert.Contains("kill: PhainonBody(Clone) dead", output);
        }

        [Fact]
        public void KhaslanasTrueDamageHitShowsItsOwnColour()
        {
            try
            {
                // Weak meteors leave the target alive for the Eidolon 6 true-damage hit, the last number shown.
                string output = Play_(Start, new[] { "give PhainonEidolon 6", "setting Damage/Stardeath_Small_Meteor 0.1", "setting Damage/Stardeath_Giant_Meteor 1" },
                    Transform, new[] { "numbers", "press special 3", "tick 400", "numbers" });
                // The pattern needs at least one white number before the last. The last must carry
                // the #989AB6 colour and end the line.
                Assert.Matches(@"damage numbers: ([\d.]+ #FFFFFF, )+[\d.]+ #989AB6\r?\n", output);
            }
            finally { Play.Run("setting Damage/Stardeath_Small_Meteor 10", "setting Damage/Stardeath_Giant_Meteor 100"); }
        }

        [Fact]
        public void HeresysRuinListenerRunsThroughTheGuardOnAnInventoryChange()
        {
            // Ruin's cooldown grows with the second Essence only when its listener recalculates the slot.
            string output = Play_(Start, new[] { "give LunarSpecialReplacement", "press special", "give LunarSpecialReplacement", "status" });
            // Stock 0/1 shows the press spent the charge. The cooldown is read only after the
            // second Essence is given.
            Assert.Contains("skill Special: LunarDetonator stock 0/1 cooldown 15.97", output);
        }

        [Fact]
        public void DronesVendorDronesAndEggLemuriansJoinPhainonButNotKhaslana()
        {
            string output = Play_(Start, new[] { "give Syringe", "summon drone", "summon vendor", "summon egg" });
            // Each summon adds one body-owning minion, so the three lines chain 0 -> 1 -> 2 -> 3.
            Assert.Contains("summon drone: Available to PhainonBody(Clone); minions with a body 0 -> 1", output);
            Assert.Contains("summon vendor: Available to PhainonBody(Clone); minions with a body 1 -> 2", output);
            Assert.Contains("summon egg: Available to PhainonBody(Clone); minions with a body 2 -> 3", output);
            // This continues the same session. After Transform the count reads 0 before and after
            // each summon. Drone and vendor purchases are reported as arriving while he is
            // Khaslana, and the egg is refused with ConditionsNotMet.
            output = Play_(Transform, new[] { "summon drone", "summon vendor", "summon egg" });
            Assert.Contains("drone purchase arrived while he is Khaslana", output);
            Assert.Contains("summon drone: Available to PhainonBody(Clone); minions with a body 0 -> 0", output);
            Assert.Contains("drone vendor drone arrived while he is Khaslana", output);
            Assert.Contains("summon vendor: Available to PhainonBody(Clone); minions with a body 0 -> 0", output);
            Assert.Contains("summon egg: ConditionsNotMet to PhainonBody(Clone); minions with a body 0 -> 0", output);
        }

        [Fact]
        public void EveryRunEndingKillGoesThroughToKhaslana()
        {
            foreach (string kill in new[] { "zone", "void", "champ" })
            {
                // Each of the three kills gets its own Start and Transform, so the previous kind's
                // death does not carry into the next check.
                string output = Play_(Start, Transform, new[] { "escape " + kill });
                Assert.Contains("run-ending suicide allowed through", output);
                Assert.Contains("escape: PhainonBody(Clone) dead", output);
            }
        }

        [Fact]
        public void IlOnlyPatchesReportTheirPatternMissing()
        {
            // Each expected line is matched as a substring of the whole load log, so their order
            // is not checked. Most report an IL pattern that this host lacks, while the ItemGate
            // and AI lines report what was patched.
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
            // This wording marks a hook that turned its feature off, so its absence means every
            // patch above only reported and none was disabled.
            Assert.DoesNotContain("failed; that feature is off this session", log);
        }

        // How many times an effect has played in this process, from the `effects` line.
        static int Played(string output, string effect)
        {
            // The \b stops a name from matching as the tail of a longer effect name. No match
            // gives 0, so an effect not yet played counts as 0. For example,
            // "OmniExplosionVFXQuick x3" gives 3.
            var match = System.Text.RegularExpressions.Regex.Match(output, @"\b" + effect + @" x(\d+)");
            return match.Success ? int.Parse(match.Groups[1].Value) : 0;
        }

        [Fact]
        public void BehemothBlastsAroundHisSkillHitsAndBanishedKillsPlayTheBanishPuff()
        {
            // Counts are per process and other tests may play the same effects, so each check
            // compares against this snapshot plus one instead of an absolute number.
            string before = Play_(Start, new[] { "effects" });
            string output = Play.Run("give Behemoth 1", "press primary 20", "tick 60", "effects");
            Assert.Equal(Played(before, "OmniExplosionVFXQuick") + 1, Played(output, "OmniExplosionVFXQuick"));
            // The slash alone leaves the target at 84.1 of 110; the blast takes more.
            Assert.True(Play.Host.Target.GetBody().healthComponent.health < 80f, "target health " + Play.Host.Target.GetBody().healthComponent.health);
            output = Play.Run("press special 60", "tick 60", "effects");
            // After the special and 60 ticks, one execution and exactly one more
            // PhainonBanishDeath than the snapshot show the banish puff played once.
            Assert.Contains("1 executed", output);
            Assert.Equal(Played(before, "PhainonBanishDeath") + 1, Played(output, "PhainonBanishDeath"));
        }

        [Fact]
        public void ConvertedStacksShowDimmedOnTheHudItemBarAndCountInTheirTier()
        {
            string output = Play_(Start, new[] { "give KnockBackHitEnemies 2", "give Syringe 3", "items" });
            // A converted stack shows its count, a disabled state, the converted overlay and
            // half-grey colour. An ordinary stack keeps full white and no overlay.
            Assert.Contains("icon KnockBackHitEnemies x2 disabled, overlay texPhainonItemConverted, image colour RGBA(0.500, 0.500, 0.500, 1.000)", output);
            Assert.Contains("icon Syringe x3, overlay none, image colour RGBA(1.000, 1.000, 1.000, 1.000)", output);
            // The two converted fins still count in Tier2 even though their effective count is
            // zero.
            Assert.Contains("tier counts: Tier1 3, Tier2 2, Tier3 0", output);
            // The hidden counter items get no icon.
            Assert.DoesNotContain("icon PhainonCoreflame", output);
            Assert.DoesNotContain("icon PhainonScourge", output);
        }

        [Fact]
        public void AsPhainonForcedStunsAndReapsLandAndShadowCopiesKeepOnlyGameItems()
        {
            string output = Play_(Start, new[] { "give Syringe 3", "stun", "reap", "umbra" });
            Assert.Contains("stun: Body machine StunState", output);
            Assert.True(Play.Host.Body.healthComponent.health < 160f);
            // The shadow copy drops the mod's counter items. The next line checks that the three
            // Syringes are all it keeps.
            Assert.Matches(@"copy of PlayerMaster .*: dropped PhainonCoreflame \d+, PhainonScourge 2 \(base kit only\)", output);
            // The trailing newline makes sure nothing follows Syringe x3 on that line.
            Assert.Contains("umbra copy items: Syringe x3" + System.Environment.NewLine, output);
        }

        [Fact]
        public void KhaslanaRefusesForcedStunReapAndStoredDevotionEvolutionButNotTheRunEndKill()
        {
            string output = Play_(Start, new[] { "minion", "devotion" }, Transform, new[] { "devotion", "stun", "reap", "umbra", "escape" });
            // The minion stored by Transform is skipped for Devotion evolution, and the devotion
            // command then finds it without a body.
            Assert.Contains("Devotion evolution skipped while stored (owner PlayerMaster)", output);
            Assert.Contains("devotion: LemurianMaster(Clone) evolution level 1 (no body)", output);
            Assert.Contains("refused crowd control EntityStates.StunState from PhainonExample", output);
            // The stun was refused, so his body machine stays in PhainonMain, not StunState as in
            // the Phainon test above.
            Assert.Contains("stun: Body machine PhainonMain", output);
            Assert.Contains("hunt Harvester Reap soul rip refused (Khaslana)", output);
            // Full 320/320 health shows the reap did no damage.
            Assert.Contains("reap: player health 320/320", output);
            Assert.Contains("PhainonKhaslanaActive 1 (base kit only)", output);
            Assert.Contains("umbra copy items: none", output);
            // Even after refusing the stun, reap and shadow items, the run-ending kill still goes
            // through.
            Assert.Contains("run-ending suicide allowed through", output);
            Assert.Contains("escape: PhainonBody(Clone) dead", output);
        }

        [Fact]
        public void TheBraceSpeedsUpTauntedProjectilesAndKhaslanaLandsOutOfHisFallGrace()
        {
            string output = Play_(new[] { "run 20", "tick 300", "fire" }, Transform, new[] { "hold secondary", "tick 30", "fire", "release secondary", "tick 120" });
            // The first fire comes before the brace and gives the base speed 20. With secondary
            // held, the taunted Lemurian's projectile must reach 40.
            Assert.Contains("fire: LemurianBody(Clone)'s projectile speed 20", output);
            Assert.Contains("fire: LemurianBody(Clone)'s projectile speed 40", output);
            // The suicide exit leaves him airborne with the fall-grace buff. 600 ticks give him
            // time to land, which must clear it.
            output = Play.Run("kill suicide", "tick 600");
            Assert.Contains("airborne: fall grace bdIgnoreFallDamage", output);
            Assert.Contains("fall grace cleared (landed", output);
            Assert.False(Play.Host.Body.HasBuff(JunkContent.Buffs.IgnoreFallDamage));
        }

        [Fact]
        public void BeginningOfTheEndHoldsHisFacingThroughTheWindUp()
        {
            Play_(Start, new[] { "move 1 0", "press special 5", "tick 10" });
            try
            {
                // Ten ticks into the wind-up he still faces +z despite moving along +x. After 60
                // more ticks he must have turned to face the movement.
                Assert.True(Play.Host.Body.characterDirection.forward.z > 0.9f, "facing " + Play.Host.Body.characterDirection.forward);
                Play.Run("tick 60");
                Assert.True(Play.Host.Body.characterDirection.forward.x > 0.9f, "facing " + Play.Host.Body.characterDirection.forward);
            }
            finally { Play.Run("move 0 0"); }
        }

        [Fact]
        public void OutroLinesCarryTheWinCountAndIgnoreAllyDebuffsDropsBreachingFin()
        {
            string output = Play_(Start, new[] { "outro win 3", "outro win 12", "outro win 0", "outro loss 12", "fin" });
            Assert.Contains("outro: PHAINON_BODY_OUTRO_FLAVOR (3)", output);
            // Twelve wins pick the ENDURED line, which carries both 12 and 11.
            Assert.Contains("outro: PHAINON_BODY_OUTRO_FLAVOR_ENDURED (12, 11)", output);
            // The win this outro speaks for counts before the tally has it.
            Assert.Contains("outro: PHAINON_BODY_OUTRO_FLAVOR (1)", output);
            Assert.Contains("outro: PHAINON_BODY_OUTRO_FAILURE (12)", output);
            // With the setting off, the fin's hit rises from 100 to 130.
            Assert.Contains("fin: damage 100 -> 130", output);
            try
            {
                output = Play.Run("setting Balance/Ignore_Ally_Debuffs true", "fin");
                // With Ignore_Ally_Debuffs on, the same hit stays at 100. The finally turns it
                // back off for later tests.
                Assert.Contains("fin: damage 100 -> 100", output);
            }
            finally { Play.Run("setting Balance/Ignore_Ally_Debuffs false"); }
        }

        [Fact]
        public void HooksWithoutAStandInPathReportThemselvesInstalled()
        {
            string log = Play.LoadLog;
            // A listing of zero masters still shows that the AI hook installed itself, even with
            // nothing to patch here.
            Assert.Contains("AiTargetHooks: masters with ignoreFliers (0): none", log);
        }

        [Fact]
        public void AnInvincibleKeyHolderTravelsAliveThroughTheRitualAndHisGoldToXpIsCapped()
        {
            // 40 m keeps the target out of the circle.
            string output = Play.Run("run 40", "tick 300", "buff bdHiddenInvincibility 1", "ritual");
            Assert.Contains("ritual: sacrifice went through, PhainonBody(Clone) alive", output);
            Assert.Contains("700 leftover gold converted", output);
            // The invincible holder's exit takes 5.0 s for 650 XP. The second run, where he dies,
            // takes 30.0 s for 1000 XP, and gold ends at 0 both times.
            Assert.Contains("ritual exit: gold-to-XP ran 5.0 s, gold left 0, team XP +650", output);
            output = Play.Run("run 40", "tick 300", "ritual");
            Assert.Contains("ritual: sacrifice went through, PhainonBody(Clone) dead", output);
            Assert.Contains("ritual exit: gold-to-XP ran 30.0 s, gold left 0, team XP +1000", output);
        }

        [Fact]
        public void FailedSpawnsNearAnAirborneKhaslanaAreRetriedOnTheGroundBelowOrTheNearestAirNode()
        {
            string output = Play.Run("run 40", "tick 300", "spawn ground");
            // Before Transform, the ground spawn near him at height 49 fails.
            Assert.Contains("spawn (Ground) near PhainonBody(Clone) at height 49 (airborne): failed", output);
            output = Play_(Transform, new[] { "spawn ground", "spawn air" });
            // As Khaslana the same ground spawn is retried on the ground below, at y 0, and the
            // air spawn lands at y 10.
            Assert.Contains("spawn (Ground) near PhainonBody(Clone) at height 49 (airborne): LemurianBody(Clone) at y 0", output);
            Assert.Contains("spawn (Air) near PhainonBody(Clone) at height 49 (airborne): LemurianBody(Clone) at y 10", output);
        }

        [Fact]
        public void AStoredDroneIsListedAtTheDroneScrapperAndScrapped()
        {
            string output = Play_(Start, new[] { "minion Drone1Body" }, Transform, new[] { "scrap" });
            Assert.Contains("transformation stored 1 (Drone1Body)", output);
            Assert.Contains("scrap option: Drone1Master(Clone), drone 0, upgrades 0", output);
            Assert.Contains("scrapped stored Drone1Body at the drone scrapper (Tier1, upgrades 0: 1 scrap); 0 still stored.", output);
            // The drone stored by Transform is offered as a scrap option, scrapped for one Tier1
            // scrap, and drops the minion count from 1 to 0.
            Assert.Contains("scrap: 1 option(s); scrapped Tier1 x1; minions 1 -> 0", output);
        }
    }
}
