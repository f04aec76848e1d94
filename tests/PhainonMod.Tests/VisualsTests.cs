/*
 * Drives the visual systems through the shared in-process host and checks both the printed replies
 * and live Unity objects on the host's body, such as its state machines, components and registered
 * effect prefabs. Every test runs on the same host, so counts of spawned effects are compared with
 * a value read before the commands, and WithSetting puts a changed setting back. Only the
 * bundle-model setting is read at start-up, so that test alone launches a child process in a
 * folder of its own.
 */
using System;
using System.IO;
using System.Linq;
using PhainonMod.Components;
using RoR2;
using UnityEngine;
using Xunit;

namespace PhainonMod.Tests
{
    /// <summary>The stage entrance, the cinematics, the glow, the cloth weights, the visual tables, the model and the
    /// recoloured effects, played from the start with the art absent (the code's placeholder paths).</summary>
    public class VisualsTests
    {
        /// <summary>
        /// Returns how many times the prefab has been spawned, or 0 if it never has. The tally
        /// grows across every test on the shared host.
        /// </summary>
        static int Shown(string prefab) => EffectManager.StandInSpawnedByPrefab.TryGetValue(prefab, out int n) ? n : 0;

        /// <summary>Runs the commands with a setting changed, and puts it back after.</summary>
        static string WithSetting(string path, string value, params string[] commands)
        {
            // The old value is read first and restored in the finally block once the commands have
            // run, even if one throws. The caller's assertions run later, on the returned text.
            string old = Play.Host.Setting(path).GetSerializedValue();
            try { return Play.Run(new[] { $"setting {path} {value}" }.Concat(commands).ToArray()); }
            finally { Play.Run($"setting {path} {old}"); }
        }

        [Fact]
        public void StageStart_PlaysTheEntranceOnTheFormMachine_ThenFreesTheBody()
        {
            string start = Play.Run("run 5", "status");
            Assert.Contains("Entrance: PhainonBody(Clone) (host, authority): FadeIn: first body of this master on this stage", start);
            Assert.Contains("machine Form: PhainonStageEntrance", start);
            // A null pod prefab means the body arrives through the entrance rather than in a drop
            // pod.
            Assert.Null(Play.Host.Body.GetComponent<CharacterBody>().preferredPodPrefab);

            string after = Play.Run("tick 90", "status");
            // "tick 90" carries the entrance past its end, which the regex checks lands just over
            // 1.0 s and ends normally.
            Assert.Matches(@"FadeIn ended at 1\.0\d+ s \(normal\)", after);
            Assert.Contains("machine Form: FormIdle", after);
            Assert.Contains("machine Body: PhainonMain", after);
        }

        [Fact]
        public void StageEntranceOff_GivesTheGamesOwnArrival()
        {
            string output = WithSetting("Stage_Entrance/Enabled", "false", "run 5", "tick 30", "status");
            Assert.Contains("Stage Entrance off: vanilla arrival", output);
            Assert.DoesNotContain("FadeIn", output);
            Assert.Contains("machine Form: FormIdle", output);
        }

        [Fact]
        public void Transformation_HoldsTheBodyInItsCinematic_AndShowsTheBursts()
        {
            // Both tallies are read before the commands, as earlier tests may already have spawned
            // these effects.
            int flashes = Shown("PhainonTransformFlash"), novas = Shown("KhaslanaFinalHitNova");
            string during = Play.Run("run 5", "tick 90", "give PhainonCoreflame 12", "press special 30", "status");
            Assert.Contains("machine Body: CinematicHold", during);
            Assert.Contains("machine Form: KhaslanaSpawn", during);

            string after = Play.Run("tick 60", "status");
            Assert.Contains("bursts PhainonTransformFlash x6, KhaslanaFinalHitNova x8", after);
            Assert.Contains("sphere spawned", after);
            Assert.Contains("chest flare 0.4-0.65 s on HandR", after);
            Assert.Contains("machine Body: PhainonMain", after);
            Assert.True(Shown("PhainonTransformFlash") > flashes);
            // The nova tally grows by exactly one, while the flash tally only has to grow.
            Assert.Equal(novas + 1, Shown("KhaslanaFinalHitNova"));
        }

        [Fact]
        public void CinematicEffectsOff_SkipsTheChestFlare()
        {
            string output = WithSetting("Camera/Cinematic_Effects", "false",
                "run 5", "tick 90", "give PhainonCoreflame 12", "press special 30", "tick 60");
            Assert.Contains("chest flare off (Cinematic Effects)", output);
        }

        [Fact]
        public void FormEnd_RunsTheFinalHitAndTheLandingUnderTheHold()
        {
            // This transforms the player and leaves them moving, so the form later ends
            // mid-motion.
            Play.Run("run 5", "tick 90", "give PhainonCoreflame 12", "press special 30", "tick 60", "move 1 0");
            int flashes = Shown("PhainonTransformFlash");
            // "tick 1500" lets the form run out; "move 0 0" then stops the player before the last
            // status.
            string output = Play.Run("tick 1500", "move 0 0", "tick 30", "status");
            Assert.Contains("Final Hit begins", output);
            Assert.Contains("back to Phainon", output);
            // The form end's landing flash.
            Assert.True(Shown("PhainonTransformFlash") > flashes);
            Assert.Contains("machine Body: PhainonMain", output);
        }

        [Fact]
        public void GlowOutlineOn_PulsesGoldAtTheEntrance()
        {
            // With the default setting the glow stays off, and the reply says so.
            Assert.Contains("glow off (Glow Outline config)", Play.Run("run 5", "tick 90"));
            string output = WithSetting("Effects/Glow_Outline", "true", "run 5", "tick 90");
            Assert.Contains("glow pulse gold 1.3 s", output);
            Assert.NotNull(Play.Host.Body.GetComponent<PhainonGlowOutline>());
        }

        [Fact]
        public void ClothWeight_FadesInWhileAirborne_AndOutWhileASkillRuns()
        {
            Play.Run("run 5", "tick 90");
            CharacterBody body = Play.Host.Body;
            // The Merc placeholder carries no cloth rig, so the model adds no weights; a rig with chains is given here.
            Assert.Empty(body.GetComponents<RigClothWeight>());
            // The rig is parented under the model transform, with the weight component added only
            // after the chain exists on it.
            var rig = new GameObject("PhainonRig");
            rig.transform.SetParent(body.modelLocator.modelTransform, false);
            DynamicBone chain = rig.AddComponent<DynamicBone>();
            PhainonClothWeight cloth = body.gameObject.AddComponent<PhainonClothWeight>();

            Play.Run("tick 10");
            // Grounded and idle, the chain's weight stays at 0.
            Assert.Equal(0f, chain.GetWeight());
            // An upward velocity of 20 lifts the body off the ground, and after ten ticks the
            // weight has reached its full 1.
            body.characterMotor.velocity = new Vector3(0f, 20f, 0f);
            Play.Run("tick 10");
            Assert.True(cloth.airborne);
            Assert.Equal(1f, chain.GetWeight());
            Play.Run("press utility 3");
            Assert.True(cloth.busy);
            // Pressing a skill marks the cloth as busy and the weight begins to fall below 1.
            Assert.True(chain.GetWeight() < 1f);
        }

        [Fact]
        public void Slash_PlaysThePlaceholderTable_WithItsRecolouredSwingAndHit()
        {
            Play.Run("run 3", "tick 90");
            int swings = Shown("PhainonSlashSwing"), hits = Shown("PhainonSlashHit");
            // One primary press spawns exactly one swing and one hit, measured against the tallies
            // read before.
            string output = Play.Run("press primary 20", "tick 30", "effects");
            Assert.Contains("Slash: step 0 FullBody, Override/GroundLight1", output);
            Assert.Equal(swings + 1, Shown("PhainonSlashSwing"));
            Assert.Equal(hits + 1, Shown("PhainonSlashHit"));
        }

        [Fact]
        public void WithoutTheBundle_HeKeepsTheMercPlaceholderModel()
        {
            // No bundle is loaded, so the model lookup fails and the Merc model stays.
            Assert.Contains("Model: mdlPhainonUnion not in phainon.bundle (no bundle); keeping the Merc placeholder model", Play.LoadLog);
            Play.Run("run 5");
            Assert.Equal("mdlMerc", Play.Host.Body.modelLocator.modelTransform.name);
        }

        [Fact]
        public void UseBundleModelOff_KeepsTheMercPlaceholderModel()
        {
            // The setting is read at startup: the example starts as a child process in a folder whose BepInEx config has it off.
            string folder = Play.NewFolder();
            try
            {
                // Writing the defaults file before the start turns the setting off, since it is
                // read only at start-up.
                Play.Write(folder, "BepInEx/config/PhainonMod.unsaved-defaults.cfg", "[Phainon]\nUse Bundle Model = false\n");
                string output = Play.Start(folder, null, "run 5", "status");
                Assert.Contains("Model: 'Use Bundle Model' is off; keeping the Merc placeholder model", output);
                // The body is still PhainonBody; only its model stays the Merc one.
                Assert.Contains("body PhainonBody(Clone)", output);
            }
            finally { Directory.Delete(folder, true); }
        }

        [Fact]
        public void RecolouredEffects_AreBuiltFromTheGamesEffects_InTheirPalette_AndRegistered()
        {
            // All 25 effects are built, but only 21 are registered as EffectDefs.
            Assert.Matches(@"Effects: 25 of 25 built, 21 EffectDef\(s\)", Play.LoadLog);
            Assert.Contains("PhainonSlashSwing from RoR2/Base/Merc/MercSwordSlash.prefab: 1 material instance(s) [_RemapTex x1, _TintColor x1], 1 particle system(s)", Play.LoadLog);
            Assert.Contains("[4 arcs on, core on", Play.LoadLog);
            Assert.Contains("Stardeath visuals: warning KhaslanaMeteorWarning, travel KhaslanaMeteorTravel", Play.LoadLog);
            // Lists the prefab of every effect registered in EffectCatalog, in index order.
            var prefabs = Enumerable.Range(0, EffectCatalog.effectCount).Select(i => EffectCatalog.GetEffectDef((EffectIndex)i).prefab).ToList();
            foreach (string effect in new[] { "PhainonTransformFlash", "KhaslanaFinalHit", "KhaslanaMeteorImpact", "KhaslanaStardeathBall", "KhaslanaStardeathMini" })
                Assert.Contains(effect, prefabs.Select(p => p.name));
            // Reads the name of the _RemapTex texture on the first particle renderer's shared
            // material, which tells Phainon's gold palette from Khaslana's ice palette.
            string Ramp(string effect) => prefabs.First(p => p.name == effect).GetComponentInChildren<ParticleSystemRenderer>().sharedMaterial.GetTexture("_RemapTex").name;
            Assert.Equal("texPhainonRampPhainonGold", Ramp("PhainonSlashSwing"));
            Assert.Equal("texPhainonRampKhaslanaIce", Ramp("KhaslanaSlashSwing"));
        }
    }
}
