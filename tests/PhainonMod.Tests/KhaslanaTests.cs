/*
 * Exercises the Khaslana form: the paid transformation, its 20-second timer and both exits, each
 * of his four skills, the flight and ambience components, healing on hits, the Scourge floor per
 * stage, and the guard against counters lowered from outside. Most tests build on Transformed,
 * which starts a fresh run, tops Coreflame up past the 12 the form costs and holds the special,
 * then runs further commands on the shared host. Checks read both the printed log and live objects
 * through Play.Host, such as inventory counts via Count, target health and components on the body.
 */
using System;
using System.IO;
using System.Linq;
using PhainonMod.Components;
using PhainonMod.SkillStates.Khaslana;
using RoR2;
using Xunit;

namespace PhainonMod.Tests
{
    public class KhaslanaTests
    {
        // A fresh run with the player already transformed (the hold on the special at 13 Coreflame).
        static string Transformed(string distance = "5", params string[] more)
        {
            // The starting 1 Coreflame plus the 12 given makes 13, matching the '13 -> 1' payment.
            // 40 frames of holding pass the hold time, and 120 ticks let the spawn finish before
            // the extra commands run.
            var commands = new System.Collections.Generic.List<string> { "run " + distance, "tick 90", "give PhainonCoreflame 12", "press special 40", "tick 120" };
            commands.AddRange(more);
            return Play.Run(commands.ToArray());
        }

        /// <summary>
        /// Counts the permanent stacks by item name; the form's counters are checked through it.
        /// </summary>
        static int Count(string item) => Play.Host.Player.inventory.GetItemCountPermanent(ItemCatalog.FindItemIndex(item));
        static HealthComponent TargetHealth => Play.Host.Target.GetBody().healthComponent;

        [Fact]
        public void HoldingTheSpecialAt12CoreflameTransformsIntoKhaslana()
        {
            string output = Transformed("5", "status");
            Assert.Contains("Transformation paid 12 Coreflame (13 -> 1)", output);
            Assert.Contains("Khaslana begins (Scourge 6, Eidolon 0, 20 s)", output);
            Assert.Contains("FormStateNet: PhainonBody(Clone) -> KhaslanaSpawn", output);
            Assert.Contains("swapped to Khaslana", output);
            foreach (string skill in new[] { "KhaslanaBloodthornFerry", "KhaslanaSoulscorchEdict", "KhaslanaFlaresOfTheBurningSun", "KhaslanaStardeathVerdict" })
                Assert.Contains(skill, output);
            Assert.Contains("level 1 health 320/320", output);      // his own base health, full
            Assert.Contains("move 17.5", output);           // +150% move speed
            Assert.Equal(1, Count("PhainonKhaslanaActive"));
            Assert.True(Play.Host.Body.GetComponent<KhaslanaSwapController>().isKhaslana);
        }

        [Fact]
        public void TheFormTimerRunsOutIntoTheFinalHitAndTheRevert()
        {
            // 1300 frames of forward input is about 21.7 s at 60 frames a second, beyond the 20 s
            // timer. The input is needed because the timer only drains while he acts, as the next
            // test shows.
            string output = Transformed("5", "move 0 1", "tick 1300", "move 0 0", "status");
            Assert.Contains("Khaslana exit (timer)", output);
            Assert.Contains("-> KhaslanaFinalHitWait", output);
            Assert.Contains("split over 1 enemies", output);
            Assert.Contains("reverted to Phainon (Coreflame 4, Scourge 6, Eidolon 1)", output);
            Assert.Contains("target dead", output);
            Assert.Equal(0, Count("PhainonKhaslanaActive"));
            Assert.Contains("bdHiddenInvincibility", output);
            Assert.Contains("PhainonSlash", output);
        }

        [Fact]
        public void TheTimerHoldsWhileIdleAndDrainsOnlyWithInput()
        {
            // 300 idle frames (5 s) leave the timer buff at 20 and add the held marker.
            string output = Transformed("5", "tick 300", "status");
            Assert.Contains("PhainonKhaslanaTime x20, PhainonKhaslanaTimeHeld x1", output);
            // 330 frames of movement (5.5 s) bring it down to 15, and the held marker is gone once
            // input drains the timer.
            output = Play.Run("move 1 0", "tick 330", "move 0 0", "status");
            Assert.Contains("PhainonKhaslanaTime x15", output);
            Assert.DoesNotContain("PhainonKhaslanaTimeHeld", output);
        }

        [Fact]
        public void ALethalHitAsKhaslanaBeginsTheExit()
        {
            // Damage far beyond his 320 health takes the lethal path into the same final-hit state
            // the timer uses.
            string output = Transformed("5", "hurt 100000");
            Assert.Contains("Khaslana exit (lethal)", output);
            Assert.Contains("-> KhaslanaFinalHitWait", output);
        }

        [Fact]
        public void BloodthornFerryHitsTheTargetAndGrantsScourge()
        {
            string output = Transformed("5", "press primary 5", "tick 120");
            Assert.Contains("Bloodthorn: thrust at LemurianBody(Clone)", output);
            Assert.Contains("Bloodthorn: blast", output);
            // The transformation starts Scourge at 6; one Bloodthorn hit adds 1.
            Assert.Equal(7, Count("PhainonScourge"));
            // Passes when the target body is gone or dead.
            Assert.False(Play.Host.Target.GetBody() && TargetHealth.alive);
        }

        [Fact]
        public void TheBraceSlowsTauntsAndHoldsTheTimerThenSlamsOnRelease()
        {
            // From 20 away, holding the secondary for 30 frames keeps the brace state up.
            string output = Transformed("20", "hold secondary", "tick 30", "status");
            Assert.Contains("machine Weapon: SoulscorchBrace", output);
            // Half of the form's 17.5 move speed while bracing.
            Assert.Contains("move 8.75", output);
            Assert.Contains("1 enemies taunted, +1 Scourge (now 7)", output);
            Assert.True(Play.Host.Target.GetBody().HasBuff(BuffCatalog.FindBuffIndex("PhainonBraceTaunt")));
            Assert.Contains("PhainonKhaslanaTimeHeld x1", output);
            // The cooldown begins when the brace ends.
            Assert.Contains("skill Secondary: KhaslanaSoulscorchEdict stock 0/1 cooldown 3", output);
            // Releasing ends the brace into the slam, and the speed returns to 17.5.
            output = Play.Run("release secondary", "tick 120", "status");
            Assert.Contains("-> slam", output);
            Assert.Contains("Soulscorch: line 175x50 m", output);
            Assert.Contains("1 enemies hit", output);
            Assert.Contains("move 17.5", output);
        }

        [Fact]
        public void LegacySoulscorchEdictHitsTheLineAndGrantsScourgePerEnemy()
        {
            Transformed("20");
            CharacterBody body = Play.Host.Body;
            // Puts the single-cast state straight onto the Weapon machine, skipping the brace;
            // activatorSkillSlot hands it the secondary slot as its source.
            EntityStateMachine.FindByCustomName(body.gameObject, "Weapon").SetNextState(new SoulscorchEdict { activatorSkillSlot = body.skillLocator.secondary });
            string output = Play.Run("tick 120");
            Assert.Contains("Soulscorch: line 175x50 m", output);
            Assert.Contains("1 enemies hit", output);
            Assert.Contains("+1 Scourge", output);
            Assert.Equal(7, Count("PhainonScourge"));
            Assert.False(Play.Host.Target.GetBody() && TargetHealth.alive);
        }

        [Fact]
        public void FlaresBlinksBehindTheTargetButNotWhileTheBraceIsHeld()
        {
            // The utility is pressed while the brace is held, so no dash may start and its single
            // stock stays unspent.
            string output = Transformed("20", "hold secondary", "tick 10", "press utility 3", "tick 10", "status");
            Assert.DoesNotContain("Flares: dash", output);
            Assert.Contains("skill Utility: KhaslanaFlaresOfTheBurningSun stock 1/1", output);
            // Then a fresh run at 20 metres transforms again and uses the utility with nothing
            // held.
            output = Play.Run("release secondary", "tick 120", "run 20", "tick 90", "give PhainonCoreflame 12", "press special 40", "tick 120", "press utility 3", "tick 30");
            Assert.Contains("behind it", output);
            Assert.Contains("Flares: arrived", output);
            // Besides the log, the position is checked on the z axis: he must end further along z
            // than the target.
            Assert.True(Play.Host.Body.transform.position.z > Play.Host.Target.GetBody().transform.position.z);
        }

        [Fact]
        public void StardeathCostsFourScourgeHitsTheTargetAndIsRefusedBelowFour()
        {
            // 400 frames give the cast time to finish. Scourge goes from 6 to 2, a cost of 4.
            string output = Transformed("5", "press special 3", "tick 400");
            Assert.Contains("Stardeath: start (Scourge 6 -> 2", output);
            Assert.Contains("Stardeath: done", output);
            Assert.DoesNotContain("Stardeath: done, 0 mini hits", output);
            // Both effect kinds must have been spawned at least once.
            Assert.Matches(@"KhaslanaStardeathBall x\d+, KhaslanaStardeathMini x\d+", Play.Run("effects"));
            Assert.Equal(2, Count("PhainonScourge"));
            // With 2 left, below the cost of 4, pressing again starts nothing and spends nothing.
            output = Play.Run("press special 3", "tick 60");
            Assert.DoesNotContain("Stardeath: start", output);
            Assert.Equal(2, Count("PhainonScourge"));
        }

        [Fact]
        public void WithTheScepterAndSixChargeStardeathCastsTwice()
        {
            // The scepter is an optional mod, so this runs the example itself with it listed.
            string output = Play.StartWith("scepter", "run 5", "tick 90", "give PhainonCoreflame 12", "give ITEM_ANCIENT_SCEPTER", "press special 40",
                "tick 120", "give PhainonScepterCharge 6", "press special 3", "tick 600", "status");
            // Both casts log their index, and Scourge ends at 2, what one cast leaves, while the 6
            // Charge is spent once after both casts.
            Assert.Contains("Stardeath: start (double 1/2)", output);
            Assert.Contains("Stardeath: start (double 2/2)", output);
            Assert.Contains("double Stardeath spent 6 Charge (6 -> 0, after both casts)", output);
            Assert.Contains("PhainonScourge x2", output);
        }

        [Fact]
        public void TheFormFliesAndEnablesItsComponentsUntilTheRevert()
        {
            string output = Transformed("5");
            CharacterBody body = Play.Host.Body;
            Assert.Contains("flight on", output);
            Assert.True(body.characterMotor.isFlying);
            // All three form components are switched on while he is transformed.
            Assert.True(body.GetComponent<KhaslanaFlight>().enabled && body.GetComponent<KhaslanaHoverVisual>().enabled && body.GetComponent<KhaslanaAmbience>().enabled);
            output = Play.Run("move 0 1", "tick 1300", "move 0 0");
            Assert.Contains("flight off", output);
            // After the timed revert, flight is off and the hover and ambience components are
            // disabled.
            Assert.False(body.characterMotor.isFlying);
            Assert.False(body.GetComponent<KhaslanaHoverVisual>().enabled || body.GetComponent<KhaslanaAmbience>().enabled);
        }

        [Fact]
        public void WithTheAmbienceSettingOnTheLoopPlaysWhileTheFormLasts()
        {
            // The setting is changed on the shared host and put back in finally, so later tests
            // see it off, as the next test requires.
            var ambience = Play.Host.Setting("Sound/Khaslana Ambience");
            object old = ambience.BoxedValue;
            ambience.BoxedValue = true;
            try
            {
                string output = Transformed("5");
                // The playing id is taken from the log and then used as a key into the sound
                // engine's table of playing sounds.
                var on = System.Text.RegularExpressions.Regex.Match(output, @"Khaslana ambience on \(playing id (\d+)\)");
                Assert.True(on.Success, output);
                uint id = uint.Parse(on.Groups[1].Value);
                Assert.Equal("Play_Phainon_Ambience", AkSoundEngine.StandInPlaying[id]);
                output = Play.Run("move 0 1", "tick 1300", "move 0 0");
                // The revert must stop that same id with a 1000 ms fade and drop it from the
                // table.
                Assert.Contains($"Khaslana ambience off (playing id {id}, 1000 ms fade)", output);
                Assert.Contains("reverted to Phainon", output);
                Assert.False(AkSoundEngine.StandInPlaying.ContainsKey(id));
            }
            finally { ambience.BoxedValue = old; }
        }

        [Fact]
        public void WithTheAmbienceSettingOffByDefaultNoLoopPlays()
        {
            Assert.Equal(false, Play.Host.Setting("Sound/Khaslana Ambience").BoxedValue);
            // Counts the earlier posts, so that only posts made by this transformation are
            // compared.
            int before = AkSoundEngine.StandInPosted.Count(p => p.eventName == "Play_Phainon_Ambience");
            Assert.DoesNotContain("Khaslana ambience on", Transformed("5"));
            Assert.Equal(before, AkSoundEngine.StandInPosted.Count(p => p.eventName == "Play_Phainon_Ambience"));
        }

        [Fact]
        public void ASkillsFirstHitHealsKhaslana()
        {
            Transformed("5", "hurt 100");
            float hurt = Play.Host.Body.healthComponent.health;
            Play.Run("press primary 5", "tick 120");
            // The healing must be at least 20% of his 320 health, which is 64, less 1 for float
            // slack.
            Assert.True(Play.Host.Body.healthComponent.health >= hurt + 0.2f * 320f - 1f);
        }

        [Fact]
        public void EachStageRaisesScourgeToItsFloorOrByFourAsKhaslana()
        {
            Play.Run("run 5", "tick 90");
            Assert.Equal(2, Count("PhainonScourge"));   // the run's first stage raised 0 to the floor
            // Stardeath drops Scourge to 2 before the next stage; starting that stage as Khaslana
            // lifts 2 to 6, four more.
            string output = Transformed("5", "press special 3", "tick 400", "stage", "tick 5");
            Assert.Contains("stage starts as Khaslana, Scourge 2 -> 6", output);
            Assert.Equal(6, Count("PhainonScourge"));
        }

        [Fact]
        public void TheCounterGuardRestoresCountersLoweredFromOutside()
        {
            Transformed("5");
            var log = new StringWriter();
            // The guard reports through the console, so the output is captured in a StringWriter
            // and the old writer is restored in finally.
            TextWriter console = Console.Out;
            Console.SetOut(log);
            // Removing 3 of the 6 stacks directly on the inventory is the outside change the guard
            // must undo.
            try { Play.Host.Player.inventory.RemoveItemPermanent(ItemCatalog.FindItemIndex("PhainonScourge"), 3); }
            finally { Console.SetOut(console); }
            Assert.Equal(6, Count("PhainonScourge"));
            Assert.Contains("counters lowered outside the mod; restored PhainonScourge 3 -> 6", log.ToString());
        }
    }
}
