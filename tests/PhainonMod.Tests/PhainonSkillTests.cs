/*
 * Drives each of Phainon's four base skills and his supporting parts through Play's commands on
 * the shared host, checking both the printed log and live state read from the body. Helpers reach
 * private members by reflection: config entries on PhainonMod.Modules.Config, the tracker's
 * reticle and the sheath's Sheathed flag, so renaming those members breaks these tests.
 * RunRecordingHits listens to server damage events to measure each hit from player to target.
 * Tests that change a config entry restore it in finally, because later tests on the same host
 * rely on the defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using PhainonMod.Components;
using RoR2;
using Xunit;

namespace PhainonMod.Tests
{
    /// <summary>Phainon's own skills, counters, lock-on, main state, sword and death, driven through the example's commands.</summary>
    public class PhainonSkillTests
    {
        // The entrance's hidden invincibility lasts about 4 s; 300 frames clear it. 90 frames end the fade-in.
        const string Settle = "tick 300";

        /// <summary>
        /// Looks up a private static field by name. A wrong name makes GetField return null, so the
        /// call throws, and T must match the entry's type or the cast fails.
        /// </summary>
        static ConfigEntry<T> Setting<T>(string field) => (ConfigEntry<T>)typeof(PhainonPlugin).Assembly
            .GetType("PhainonMod.Modules.Config").GetField(field, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        static int Coreflame => Play.Host.Player.inventory.GetItemCount(ItemCatalog.FindItemIndex("PhainonCoreflame"));

        /// <summary>
        /// Names the type of the current state on the machine named Weapon; First throws if the
        /// body has no such machine.
        /// </summary>
        static string WeaponState => Play.Host.Body.GetComponents<EntityStateMachine>().First(m => m.customName == "Weapon").state.GetType().Name;

        // Runs the commands while recording each hit the player deals to the target.
        static (string output, List<float> hits) RunRecordingHits(params string[] commands)
        {
            var hits = new List<float>();
            // Keeps only hits from the player's body to the target's body. Both bodies are read
            // each time an event fires, so the bodies of a new run are matched.
            void Record(DamageReport r) { if (r.attackerBody == Play.Host.Body && r.victimBody == Play.Host.Target.GetBody()) hits.Add(r.damageInfo.damage); }
            // Unsubscribing in finally keeps the handler from recording into later tests.
            GlobalEventManager.onServerDamageDealt += Record;
            try { return (Play.Run(commands), hits); }
            finally { GlobalEventManager.onServerDamageDealt -= Record; }
        }

        [Fact]
        public void Slash_TwoSwingComboOnTheWeaponMachine_EachSwingHitsForSlashDamageTimesDamage()
        {
            // The first swing steps him past the target, as the stand-in's bodies don't block each other: he aims back at it.
            var (output, hits) = RunRecordingHits("run 5", "tick 90", "press primary 36", "aim target", "tick 6", "press primary 30");
            Assert.Contains("Slash: step 0", output);
            Assert.Contains("Slash: step 1", output);
            Assert.Equal("Slash", WeaponState);
            Assert.True(hits.Count >= 2, output);
            // Every recorded hit must equal the slash coefficient times the body's damage, to 3
            // decimal places.
            float expected = Setting<float>("slashDamage").Value * Play.Host.Body.damage;
            Assert.All(hits, damage => Assert.Equal(expected, damage, 3));
        }

        [Fact]
        public void LetThereBeLight_WithALockedTarget_GrantsCoreflameHoldsCastArmorDashesAndSweeps()
        {
            Play.Run("run 5", "tick 90");
            BuffIndex castArmor = BuffCatalog.FindBuffIndex("PhainonCastArmor");
            int before = Coreflame;
            // Two frames of the secondary are enough for the state to start, pay its Coreflame and
            // apply the cast armor.
            Play.Run("press secondary 2");
            Assert.Equal("LetThereBeLight", WeaponState);
            Assert.True(Play.Host.Body.HasBuff(castArmor));
            Assert.Equal(before + Setting<int>("letThereBeLightCoreflame").Value, Coreflame);
            // After 40 more frames the sweep has hit and the armor is gone.
            string output = Play.Run("tick 40", "status");
            Assert.Contains("LTBL: target LemurianBody(Clone)", output);
            Assert.Contains("sweep hit 1", output);
            Assert.False(Play.Host.Body.HasBuff(castArmor));
            Assert.True(Play.Host.Target.GetBody().healthComponent.health < 60f, output);
        }

        [Fact]
        public void LetThereBeLight_IsRefusedWithoutALockedTarget()
        {
            // Aimed straight up: no target in the lock-on cone.
            string output = Play.Run("run 5", "tick 90", "aim 0 1 0", "tick 12", "press secondary 10", "tick 30", "status");
            Assert.DoesNotContain("LTBL:", output);
            Assert.Contains("skill Secondary: PhainonLetThereBeLight stock 1/1", output);
            // Refused means the run's starting 1 Coreflame is unchanged, the stock is unspent and
            // the target is untouched.
            Assert.Equal(1, Coreflame);
            Assert.Equal(Play.Host.Target.GetBody().healthComponent.fullHealth, Play.Host.Target.GetBody().healthComponent.health);
        }

        [Fact]
        public void StrideToDeliverance_DashesInvulnerableAlongTheAimOverThePlannedDistance()
        {
            // Settling first removes the entrance invincibility, so the invincibility seen next
            // comes from the dash.
            Play.Run("run 5", Settle, "aim 1 0 0");
            float startX = Play.Host.Body.transform.position.x;
            Play.Run("press utility 5");
            Assert.True(Play.Host.Body.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            string output = Play.Run("tick 40");
            Assert.Contains("Stride: 30 m planned", output);
            // At precision 0, the x distance must round to the planned 30 metres.
            Assert.Equal(30f, Play.Host.Body.transform.position.x - startX, 0);
            Assert.False(Play.Host.Body.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
        }

        [Fact]
        public void BeginningOfTheEnd_TapCostsAStockAndItsBlastExecutesATargetUnderTheThreshold()
        {
            // A 1-frame press is a tap, which casts the skill rather than the transformation.
            string output = Play.Run("run 5", "tick 90", "press special 1", "tick 60", "status");
            Assert.Contains("BotE: centre", output);
            Assert.Contains("1 executed", output);
            Assert.Contains("skill Special: PhainonBeginningOfTheEnd stock 0/1", output);
            Assert.False(Play.Host.Target.GetBody().healthComponent.alive);
        }

        [Fact]
        public void BeginningOfTheEnd_AboveTheThresholdTheBlastHitsInsteadOfExecuting()
        {
            ConfigEntry<float> threshold = Setting<float>("beginningOfTheEndExecuteMaxHealth");
            float old = threshold.Value;
            // A 0 threshold makes no target executable, so the blast deals damage instead; the old
            // value is restored in finally.
            threshold.Value = 0f;
            try
            {
                string output = Play.Run("run 5", "tick 90", "press special 1", "tick 60");
                Assert.Contains("0 executed", output);
                Assert.Contains("1 hit for", output);
            }
            finally { threshold.Value = old; }
        }

        [Fact]
        public void Special_HeldAt12CoreflameTransforms_TappedOrUnder12ItStaysBeginningOfTheEnd()
        {
            // 1 + 10 = 11, under 12, so even a 30-frame hold stays the skill, with no ready
            // message.
            string under = Play.Run("run 5", "tick 90", "give PhainonCoreflame 10", "press special 30", "tick 5");
            Assert.DoesNotContain("Transformation ready", under);
            Assert.DoesNotContain("Special: hold", under);
            Assert.Equal("BeginningOfTheEnd", WeaponState);

            // 1 + 11 = 12: a tap announces that the form is ready, but still casts the skill and
            // keeps all 12.
            string tap = Play.Run("run 5", "tick 90", "give PhainonCoreflame 11", "press special 1", "tick 5");
            Assert.Contains("Transformation ready, hold the special (Coreflame 12)", tap);
            Assert.Contains("-> Beginning of the End", tap);
            Assert.Equal(12, Coreflame);

            // The same 12, held for 30 frames, passes the 0.3 s hold and pays the 12.
            string hold = Play.Run("run 5", "tick 90", "give PhainonCoreflame 11", "press special 30");
            Assert.Contains("Special: hold 0.3 s -> Transformation", hold);
            Assert.Contains("Transformation paid 12 Coreflame", hold);
        }

        [Fact]
        public void Coreflame_ComesFromItemPickupsAndFromDamageTakenWithItsCooldown()
        {
            // Picking up a Hoof takes Coreflame from the starting 1 to 2.
            string output = Play.Run("run 5", Settle, "pickup Hoof");
            Assert.Contains("picked up Hoof (1 items, best 0): Coreflame 2.", output);
            Assert.Equal(2, Coreflame);

            // The second hit falls inside the cooldown.
            output = Play.Run("hurt 10", "hurt 10");
            // Exactly one gain line appears for the two hits, taking Coreflame from 2 to 3.
            Assert.Single(output.Split('\n'), line => line.Contains("Coreflame: +1 from damage"));
            Assert.Equal(3, Coreflame);
        }

        [Fact]
        public void Coreflame_NoneFromPickupsOrDamageAsKhaslana()
        {
            // 400 frames after the hold he is in the form, where neither source adds Coreflame.
            Play.Run("run 5", "tick 90", "give PhainonCoreflame 11", "press special 30", "tick 400");
            int before = Coreflame;
            string output = Play.Run("pickup Hoof", "hurt 10");
            Assert.Contains("no Coreflame (Khaslana)", output);
            Assert.DoesNotContain("from damage", output);
            Assert.Equal(before, Coreflame);
        }

        [Fact]
        public void Tracker_LocksTheTargetInTheAimWithTheReticle_AndDropsItWhenAimedAway()
        {
            Play.Run("run 5", "tick 90");
            var tracker = Play.Host.Body.GetComponent<PhainonTracker>();
            // Aimed forward once the run starts, the tracker locks onto the target's main hurt
            // box.
            Assert.Same(Play.Host.Target.GetBody().mainHurtBox, tracker.GetTrackingTarget());
            // The reticle is read through a private property.
            var reticle = (UnityEngine.GameObject)typeof(PhainonTracker).GetProperty("ReticleInstance", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tracker);
            Assert.StartsWith("PhainonReticle", reticle.name);
            // Aiming straight up for 12 frames leaves nothing in the cone, so the lock drops.
            Play.Run("aim 0 1 0", "tick 12");
            Assert.Null(tracker.GetTrackingTarget());
        }

        [Fact]
        public void PhainonMain_IsTheBodyMainStateAndTakesTheJump()
        {
            string output = Play.Run("run 5", "tick 90", "jump", "tick 5");
            Assert.Equal("PhainonMain", Play.Host.Body.GetComponents<EntityStateMachine>().First(m => m.customName == "Body").state.GetType().Name);
            Assert.Contains("jumps used 1", output);
            // A foot height above 0.5 shows the jump lifted him.
            Assert.True(Play.Host.Body.footPosition.y > 0.5f, output);
        }

        [Fact]
        public void SwordSheath_DrawnForASkill_PutAwayAfterTheConfiguredDelay()
        {
            var sheathed = typeof(SwordSheath).GetProperty("Sheathed", BindingFlags.Instance | BindingFlags.NonPublic);
            Play.Run("run 5", "tick 90");
            var sheath = Play.Host.Body.GetComponent<SwordSheath>();
            Assert.True((bool)sheathed.GetValue(sheath));
            // One frame of primary draws the sword. After 60 frames the Weapon machine is idle
            // again, but the sword stays out.
            Play.Run("press primary 1", "tick 60");
            Assert.Equal("Idle", WeaponState);
            Assert.False((bool)sheathed.GetValue(sheath));
            // The delay is given in seconds. At 60 frames a second, seconds times 60 plus 5 spare
            // frames passes it.
            int delayFrames = (int)(Setting<float>("swordSheatheDelay").Value * 60f);
            Play.Run($"tick {delayFrames + 5}");
            Assert.True((bool)sheathed.GetValue(sheath));
        }

        [Fact]
        public void Death_EntersPhainonDeathAndPlaysTheDeathCueSetOnTheBodysSfxLocator()
        {
            // The load log shows the death sound being put on a body that had no SfxLocator.
            Assert.Contains("SfxLocator.deathSound <no SfxLocator> -> 'Play_Phainon_Death'", Play.LoadLog);
            int before = AkSoundEngine.StandInPosted.Count(p => p.eventName == "Play_Phainon_Death");
            // After Settle the entrance invincibility is gone, so the lethal hit kills.
            string output = Play.Run("run 5", Settle, "hurt 100000", "tick 120");
            Assert.Equal("PhainonDeath", Play.Host.Body.GetComponents<EntityStateMachine>().First(m => m.customName == "Body").state.GetType().Name);
            Assert.Contains("Death: PhainonBody(Clone): no ragdoll, no death clip", output);
            Assert.Equal(before + 1, AkSoundEngine.StandInPosted.Count(p => p.eventName == "Play_Phainon_Death"));
        }
    }
}
