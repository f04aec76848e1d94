/*
 * Checks that the plugin loaded: the load log's summary with no failure line, the survivor and
 * item catalog entries, and that a run spawns his body with its four skills and main state.
 */
using System.Linq;
using RoR2;
using Xunit;

namespace PhainonMod.Tests
{
    public class LoadTests
    {
        [Fact]
        public void AwakeRegistersEverythingAndLogsTheSummary()
        {
            string log = Play.LoadLog;
            Assert.Contains("PhainonMod 1.3.4 loaded: ", log);
            Assert.DoesNotContain("PhainonMod failed to load", log);
            // Some survivor must have a body prefab named PhainonBody; the prefab's null check
            // comes first.
            Assert.Contains(SurvivorCatalog.allSurvivorDefs, s => s.bodyPrefab && s.bodyPrefab.name == "PhainonBody");
            Assert.NotEqual(ItemIndex.None, ItemCatalog.FindItemIndex("PhainonCoreflame"));
        }

        [Fact]
        public void RunSpawnsPhainonWithHisFourSkills()
        {
            string output = Play.Run("run 8", "tick 90", "status");
            Assert.Contains("body PhainonBody", output);
            foreach (string skill in new[] { "PhainonSlash", "PhainonLetThereBeLight", "PhainonStrideToDeliverance", "PhainonBeginningOfTheEnd" })
                Assert.Contains(skill, output);
            Assert.Contains("machine Body: PhainonMain", output);
        }
    }
}
