/*
 * Checks the mod's in-run HUD, scoreboard panel and lobby skill pages by running text commands
 * through Play and searching the printed output for the lines each feature logs. Most tests share
 * one host through Play.Run. The lobby-fitting test and the config test start a separate process,
 * so load-time logging and config reading happen afresh. Where one run prints several HUD or lobby
 * dumps, the output is split on the echoed command so that each assertion sees only the dump it is
 * about.
 */
using System.IO;
using Xunit;

namespace PhainonMod.Tests
{
    public class HudTests
    {
        [Fact]
        public void GaugeSitsOnTheSpecialIconAndShowsCoreflameAndTheHoldHint()
        {
            // The load log must report the gauge as on, with every one of the 36 star images
            // found.
            Assert.Contains("HUD gauge: on (36 of 36 star images", Play.LoadLog);
            // A run starts with 1 Coreflame, so giving 11 makes 12, the count the 12/12 line below
            // expects.
            string output = Play.Run("run 5", "tick 90", "give PhainonCoreflame 11", "press special 1", "tick 120", "press special 1", "hud");
            Assert.Contains("gauge under Skill4Root: alpha 1, Coreflame stars lit 12/12", output);
            Assert.Contains("Label 'Hold' #FFFFFFFF", output);
        }

        [Fact]
        public void KhaslanaCardReplacesTheHealthBarAndTheHudHidesDuringTheTransformation()
        {
            string output = Play.Run("run 5", "tick 90", "give PhainonCoreflame 11", "press special 30", "hud", "tick 60", "hud");
            // Split on the echoed command: huds[0] is what came before the first hud, huds[1] is
            // the dump taken during the 30-frame hold's transformation, and huds[2] is the one
            // taken 60 frames later in the form.
            string[] huds = output.Split("> hud");
            Assert.Contains("HUD HUDSimple(Clone): hidden", huds[1]);
            Assert.Contains("health bar alpha 0", huds[2]);
            Assert.Contains("Khaslana card under BottomLeftCluster: alpha 1, content shown, portrait AvatarIconTeam_1408B_02 alpha 1", huds[2]);
            Assert.Contains("Countdown '20'", huds[2]);
            // Only the shape of the text is checked, since the current health depends on the run.
            Assert.Matches(@"HpText '\d+' ", huds[2]);
            Assert.Contains("Scourge emblem alpha 1 pieces lit 6/7", huds[2]);
        }

        [Fact]
        public void ScoreboardShowsTheConversionTableOfHisItemsAndAttackSpeed()
        {
            string output = Play.Run("run 5", "tick 30", "give Missile 2", "give Syringe 3", "scoreboard");
            Assert.Contains("conversion table under ScoreboardPanel: shown, alpha 1", output);
            Assert.Contains("TierGreen/Rate '2 × 7.8%'", output);
            Assert.Contains("AttackSpeed/Bonus '+45%'", output);
            Assert.Contains("Total/Value '×1.68'", output);
        }

        [Fact]
        public void LobbySplitsHisSkillRowsIntoPhainonAndKhaslanaPages()
        {
            string output = Play.Run("lobby phainon", "lobby khaslana", "lobby phainon");
            // pages[1] follows the first 'lobby phainon' and pages[2] follows 'lobby khaslana'.
            // The trailing 'lobby phainon' switches back without being asserted.
            string[] pages = output.Split("> lobby");
            Assert.Contains("page button KhaslanaPageButton: ButtonText 'Khaslana' #808080FF, clickable", pages[1]);
            Assert.Contains("row 2: Slash shown", pages[1]);
            Assert.Contains("row 8: Creation: Bloodthorn Ferry hidden", pages[1]);
            Assert.Contains("row 2: Slash hidden", pages[2]);
            Assert.Contains("row 8: Creation: Bloodthorn Ferry shown", pages[2]);
            Assert.Contains("KhaslanaPageButton: ButtonText 'Khaslana' #FFFFFFFF, current page", pages[2]);
        }

        [Fact]
        public void LobbyFitsBothPagesAndGivesItsRowsBackForAnotherSurvivor()
        {
            // A fresh process: the page's size is logged once per lobby.
            string output = Play.StartWith(null, "lobby", "lobby khaslana", "lobby merc");
            Assert.Contains("Lobby skill pages: Phainon page adaptive, description size 16.5", output);
            Assert.Contains("Lobby skill pages: Khaslana page adaptive, description size 16.5", output);
            // Only text from the merc command onward is searched, so page buttons printed for
            // Phainon earlier don't count.
            string merc = output.Substring(output.IndexOf("> lobby merc"));
            Assert.Contains("lobby: MercBody picked", merc);
            Assert.Contains("no page buttons", merc);
        }

        [Fact]
        public void EnableGaugeOff_ShowsTheCountersAsBuffIconsInsteadOfTheGauge()
        {
            // Read once at load: the example starts as a child process whose config has the gauge off.
            string folder = Play.NewFolder();
            try
            {
                // The child process reads this file at load, so the gauge stays off for its whole
                // life. The folder is removed in finally even if an assertion fails.
                Play.Write(folder, "config/com.Evlelor.PhainonMod.cfg", "[HUD]\nEnable Gauge = false\n");
                string output = Play.Start(folder, null, "run 5", "tick 90", "give PhainonCoreflame 3", "tick 1", "hud");
                Assert.Contains("HUD gauge: off (config HUD / Enable Gauge); counter buffs shown.", output);
                Assert.DoesNotContain("gauge under", output);
                Assert.Matches(@"buff icons: .*PhainonCoreflameMirror x\d+", output);
            }
            finally { Directory.Delete(folder, true); }
            // Back on the shared host, where the gauge keeps its default, the mirror buff must not
            // appear.
            Assert.DoesNotContain("CoreflameMirror", Play.Run("run 5", "tick 90", "give PhainonCoreflame 3", "tick 1", "hud"));
        }
    }
}
