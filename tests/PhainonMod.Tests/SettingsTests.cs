/*
 * Checks the config file and each optional mod's integration from two sides. The shared in-process
 * host, which Play starts once with no mods listed, shows the mod as absent through its load log
 * or a command's reply. Play.Start or Play.StartWith launches the example as a child process with
 * a --mods list, and the test reads everything it printed. Each child run gets a freshly copied
 * folder that a finally block deletes, so files one test writes never reach another. Every
 * assertion matches a substring of printed text, so changing a message's wording breaks the test
 * that matches it.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PhainonMod.Tests
{
    /// <summary>The config file and the optional mods: with a mod listed (the example started as a child process, in a
    /// folder of its own), and without it (the shared in-process start, which lists no optional mod).</summary>
    public class SettingsTests
    {
        /// <summary>
        /// Both starts use the same folder. The first writes the cfg with its defaults, and the
        /// second reads the edited cfg and the defaults file, so the order of the two starts
        /// matters.
        /// </summary>
        [Fact]
        public void ConfigFile_IsWritten_AndItsChangesAndOldDefaultsTakeEffectAtTheNextStart()
        {
            string folder = Play.NewFolder();
            try
            {
                // No cfg exists yet, so the values asserted here are the defaults the first start
                // wrote, with brace mode showing before any legacy switch is set.
                string first = Play.Start(folder, null, "voice");
                // The cfg sits in the folder's config directory, which NewFolder creates, under
                // the file name the mod gives it.
                string cfg = File.ReadAllText(Path.Combine(folder, "config", "com.Evlelor.PhainonMod.cfg"));
                Assert.Contains("Voice Volume = 100", cfg);
                Assert.Contains("Enable Gauge = true", cfg);
                Assert.Contains("Soulscorch Edict: brace mode", first);
                Assert.Contains("voice volume 100 (config 100)", first);

                // The player edits the cfg; the unsaved defaults file still holds an old default.
                Play.Write(folder, "config/com.Evlelor.PhainonMod.cfg", "\n[Sound]\nVoice Volume = 40\n\n[Skills]\nLegacy Soulscorch Edict = true\n");
                // Play.Write creates the BepInEx/config directory, which NewFolder does not make.
                // The 15 written here is the value the second start reports as an old default and
                // replaces with 9.5.
                Play.Write(folder, "BepInEx/config/PhainonMod.unsaved-defaults.cfg", "[Damage]\nSoulscorch Edict = 15\n");
                // Write appends, so the [Sound] and [Skills] lines follow the written defaults,
                // and this start reports volume 40 and legacy mode from them.
                string second = Play.Start(folder, null, "voice");
                Assert.Contains("Soulscorch Edict: legacy mode", second);
                Assert.Contains("voice volume 40 (config 40)", second);
                Assert.Contains("'Soulscorch Edict' still held the old default 15; updated to the new default 9.5", second);
            }
            finally { Directory.Delete(folder, true); }
        }

        /// <summary>
        /// The same count of 16 appears as the entries the mod adds and as the options the page
        /// lists, so adding or removing a config entry means changing both assertions.
        /// </summary>
        [Fact]
        public void RiskOfOptions_PageGetsTheOptionsAndTheIcon_OnlyWhenInstalled()
        {
            // The in-process host lists no optional mod, so the options command has no page to
            // show.
            Assert.Contains("options: none", Play.Run("options"));
            // StartWith copies a fresh folder, starts with "riskofoptions" listed, and deletes the
            // folder whatever the outcome.
            string output = Play.StartWith("riskofoptions", "options");
            Assert.Contains("RiskOfOptions: 16 entries added", output);
            Assert.Contains("RiskOfOptions: mod icon <- texPhainonModOptionsIcon.png (64x64)", output);
            Assert.Contains("options com.Evlelor.PhainonMod: 16 option(s), icon texPhainonModOptionsIcon", output);
            Assert.Contains("option [Sound] Voice Volume = 100 (StepSliderOption)", output);
        }

        [Fact]
        public void AncientScepter_HoldingItUpgradesTheSpecial_OnlyWhenInstalled()
        {
            // Reading LoadLog first forces the shared host to load if no earlier test has loaded
            // it.
            Assert.Contains("AncientScepter: not installed.", Play.LoadLog);
            // Without the mod the item name is unknown, so give fails, and status shows the plain
            // special.
            Assert.Contains("no item ITEM_ANCIENT_SCEPTER", Play.Run("run", "give ITEM_ANCIENT_SCEPTER"));
            string output = Play.StartWith("scepter", "run", "status", "give ITEM_ANCIENT_SCEPTER", "status");
            Assert.Contains("AncientScepter: Beginning of the End registered for PhainonBody.", output);
            Assert.Contains("AncientScepter: item ITEM_ANCIENT_SCEPTER", output);
            // The output is split on the child's echo of the give command: after[0] holds
            // everything printed before it, and after[1] everything printed after.
            string[] after = output.Split("> give ITEM_ANCIENT_SCEPTER");
            Assert.Contains("skill Special: PhainonBeginningOfTheEnd stock", after[0]);
            Assert.Contains("skill Special: PhainonBeginningOfTheEndScepter stock", after[1]);
        }

        [Fact]
        public void BaseVoiceoverLib_LinesPlayAtTheConfiguredVolume_OnlyWhenInstalled()
        {
            // On the shared host the voice library is absent, so the body has no voiceover
            // component.
            Assert.Contains("Voice: lib not loaded", Play.LoadLog);
            Assert.Contains("voiceovers 0, body voice no", Play.Run("run", "voice"));
            string folder = Play.NewFolder();
            try
            {
                // The cfg is written before the first start, so the mod reads volume 40 instead of
                // writing its default of 100.
                Play.Write(folder, "config/com.Evlelor.PhainonMod.cfg", "[Sound]\nVoice Volume = 40\n");
                // The three lines asserted below come from this sequence, and the closing "voice"
                // prints the volume and the component count.
                string output = Play.Start(folder, "voiceover", "run", "voice lobby", "tick 700", "press secondary", "tick 30", "voice");
                Assert.Contains("Voice: PhainonVoiceoverComponent registered for PhainonBody", output);
                Assert.Contains("voice volume 40 (config 40), voiceovers 1, body voice yes", output);
                Assert.Contains("voice lines: Play_PhainonVO_Lobby, Play_PhainonVO_Spawn, Play_PhainonVO_LetThereBeLight", output);
            }
            finally { Directory.Delete(folder, true); }
        }

        [Fact]
        public void Bazaar_DonationRewardIsSetAndAnOldDefaultMoved_OnlyWhenInstalled()
        {
            // Without the "bazaar" mod listed the load log never names it at all.
            Assert.DoesNotContain("BazaarIsMyHaven", Play.LoadLog);
            string folder = Play.NewFolder();
            try
            {
                // An old reward value is written into the bazaar mod's own cfg, for the start to
                // find and move.
                Play.Write(folder, "config/Def.BazaarIsMyHaven.cfg", "[11 Donate]\nRewardListPhainon = 3xScrapGreen\n");
                // "scepter" is listed as well, as the reward the mod moves to is the
                // ITEM_ANCIENT_SCEPTER item.
                string output = Play.Start(folder, "bazaar,scepter");
                Assert.Contains("BazaarIsMyHaven: Donation Altar reward default for Phainon: ITEM_ANCIENT_SCEPTER.", output);
                Assert.Contains("BazaarIsMyHaven: RewardListPhainon 3xScrapGreen -> ITEM_ANCIENT_SCEPTER.", output);
                // The moved value is written back to the cfg on disk, not only applied in memory.
                Assert.Contains("RewardListPhainon = ITEM_ANCIENT_SCEPTER", File.ReadAllText(Path.Combine(folder, "config", "Def.BazaarIsMyHaven.cfg")));
            }
            finally { Directory.Delete(folder, true); }
        }

        // The commands that transform the player into Khaslana and cast Stardeath Verdict at the target.
        static readonly string[] Stardeath = { "give PhainonCoreflame 12", "press special 40", "tick 120", "press special 3", "tick 400", "status" };

        /// <summary>
        /// The setup is "run 5" and then "tick 90", which VisualsTests shows is long enough for the
        /// stage entrance to end. The emote and the armor buff then go on the target before the
        /// Stardeath sequence runs.
        /// </summary>
        [Fact]
        public void EnemiesReturns_GiantMeteorBreaksArraignsArmorAndTheEmoteIsSkipped_OnlyWhenInstalled()
        {
            Assert.Contains("EnemiesReturnsCompat: EnemiesReturns not installed.", Play.LoadLog);
            // Without the mod the buff name is unknown, so nothing is applied.
            Assert.Contains("no buff ImmuneToAllDamageExceptHammer", Play.Run("run", "buff ImmuneToAllDamageExceptHammer 1 target"));
            string output = Play.StartWith("enemiesreturns", new[] { "run 5", "tick 90", "emote", "buff ImmuneToAllDamageExceptHammer 1 target" }.Concat(Stardeath).ToArray());
            Assert.Contains("EnemiesReturnsCompat: LemurianBody(Clone) would emote", output);
            Assert.Contains("emote: LemurianBody(Clone) state GenericCharacterMain", output);
            // The small meteors bounce off the armor; the giant one carries the boss weapon type and kills.
            Assert.Contains("[Info:EnemiesReturns] LemurianBody(Clone) is armored: a hit of", output);
            // Only the giant meteor's hit carries the boss weapon type, and that hit is what
            // leaves the armored target dead.
            Assert.Contains("Stardeath giant: LemurianBody(Clone) is armored; the hit carries EnemiesReturns' boss weapon type", output);
            Assert.Contains("target dead", output);
        }

        [Fact]
        public void Hunk_ANeutralGVirusHostIsAnEnemy_OnlyWhenInstalled()
        {
            Assert.Contains("HunkCompat: Hunk not installed.", Play.LoadLog);
            // Without the mod, a target on the Neutral team counts as 0 enemies and comes through
            // the whole Stardeath sequence at full health, 110/110.
            string without = Play.Run(new[] { "run 5", "tick 90", "team Neutral" }.Concat(Stardeath).ToArray());
            Assert.Contains("timer 20 s), 0 enemies", without);
            Assert.Contains("target LemurianBody(Clone) health 110/110", without);
            // With "hunk" listed and the infected buff on the Neutral target, the same sequence
            // counts it as 1 enemy and kills it.
            string output = Play.StartWith("hunk", new[] { "run 5", "tick 90", "team Neutral", "buff buffHunkInfected 1 target" }.Concat(Stardeath).ToArray());
            Assert.Contains("G-Virus host (buffHunkInfected found) and its parasite (RobHunkParasiteBody found)", output);
            Assert.Contains("timer 20 s), 1 enemies", output);
            Assert.Contains("target dead", output);
        }

        [Fact]
        public void RiskOfRuina_NoLockChainsWhereTheGuardRefusesLock_OnlyWhenInstalled()
        {
            Assert.Contains("RiskOfRuinaCompat: Risk of Ruina not installed.", Play.LoadLog);
            Assert.Contains("ruina: not loaded", Play.Run("run", "lock"));
            // The player transforms into Khaslana before both "lock" commands, so the refusal
            // applies to the Body machine in that form.
            string output = Play.StartWith("ruina", "run 5", "tick 90", "give PhainonCoreflame 12", "press special 40", "tick 120", "lock player", "lock target");
            Assert.Contains("refused modded state RiskOfRuinaMod.Modules.Misc.LockState from RiskOfRuinaMod on PhainonBody(Clone) (Body machine, Khaslana)", output);
            // This picks the player's own lock line out of the output; First throws if no such
            // line exists, which fails the test.
            string player = output.Split('\n').First(l => l.StartsWith("lock: PhainonBody(Clone)"));
            Assert.Contains("state PhainonMain", player);
            Assert.DoesNotContain("matChains", player);
            // The target, unlike the player, enters LockState and shows the chains overlay.
            Assert.Contains("lock: LemurianBody(Clone) state LockState, overlays: matChains", output);
        }

        [Fact]
        public void ForgottenRelics_NoShrineOfTarOrEssenceOfTarForPhainon_OnlyWhenInstalled()
        {
            Assert.Contains("ForgottenRelicsCompat: Forgotten Relics not installed.", Play.LoadLog);
            Assert.Contains("relics: not loaded", Play.Run("run", "shrine"));
            // "shrine" tries the Shrine of Tar on the player. "tar grant" then gives the essence,
            // and the line at 242 shows the mod removing the controller it brings.
            string output = Play.StartWith("relics", "run 5", "tick 90", "shrine", "tar grant");
            Assert.Contains("shrine: ConditionsNotMet to PhainonBody(Clone); EssenceOfTar x0, TarCorruptionHidden x0, controller no", output);
            Assert.Contains("removed 1 FRCSharp.EssenceOfTarController (1 spawn re-grant(s) unsubscribed), EssenceOfTar x1", output);
            Assert.Contains("tar: EssenceOfTar x0, TarCorruptionHidden x0, controller no", output);
        }

        [Fact]
        public void ForgottenRelics_AShrineOfTarBegunPastItsBlockIsSkippedForPhainon()
        {
            // "shrine begin" enters the shrine past the point where its block applies, so only the
            // later skip reports it.
            string output = Play.StartWith("relics", "run 5", "tick 90", "shrine begin");
            Assert.Contains("ForgottenRelicsCompat: PhainonBody(Clone) reached the Shrine of Tar; skipped (Phainon).", output);
        }

        [Fact]
        public void ForgottenRelics_ATarEssenceOrbDoesNothingOnPhainonButGivesOnTheTarget()
        {
            // The same orb goes to the player first and then to the target; only the target ends
            // with essence, corruption and a controller.
            string output = Play.StartWith("relics", "run 5", "tick 90", "tar", "tar target");
            Assert.Contains("ForgottenRelicsCompat: a Tar Essence orb reached PhainonBody(Clone); skipped", output);
            Assert.Contains("tar: EssenceOfTar x1, TarCorruptionHidden x1, controller yes", output);
        }

        // The wrap is an IL patch of R2API's GetStatMods, whose body the stand-in cannot hold: it reports its pattern
        // missing, and with MSU listed the MSU wrap reports that it depends on it.
        [Fact]
        public void Msu_StatArgSlowHooksReportTheirWraps_AndMsuOnlyWhenInstalled()
        {
            // The shared host reports the pattern check, 0 of 1 expected calls found, at load even
            // though no mod is listed.
            Assert.Contains("StatArgSlowHooks: R2API.RecalculateStats 1.0.0: GetStatMods is not as expected (0 StatHookEventHandler.Invoke calls, 1 expected)", Play.LoadLog);
            Assert.Contains("StatArgSlowHooks: Moonstorm Shared Utils not installed; nothing to wrap.", Play.LoadLog);
            // No commands are given, so the output holds only what the child prints at start-up.
            string output = Play.StartWith("msu");
            Assert.Contains("StatArgSlowHooks: MSU 1.0.0: MSUContentBehaviour.GetStatCoefficients not wrapped, as R2API's stat handlers are not", output);
        }

        [Fact]
        public void BaseVoiceoverLib_BuyingARedChestEmitsTheChestLine_OnlyWhenInstalled()
        {
            // On the shared host no voiceover is loaded, so opening a red chest plays no sound.
            Assert.Contains("sounds: none", Play.Run("run", "tick 700", "chest red"));
            // The chest opens after "tick 700", and the test asserts both the emitted line and the
            // chest's own report of its sound.
            string output = Play.StartWith("voiceover", "run 5", "tick 700", "chest red");
            Assert.Contains("Voice: Play_PhainonVO_ChestRed emitted (chest, legendary inside)", output);
            Assert.Contains("(Tier3), opened True; sounds: Play_PhainonVO_ChestRed", output);
        }
    }
}
