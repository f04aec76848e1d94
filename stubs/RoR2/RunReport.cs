// Stand-in for RoR2 (absent here): RunReport, the summary of a finished run (its game mode, ending and players).
using System.Collections.Generic;

namespace RoR2
{
    public partial class RunReport
    {
        public Run gameMode;
        public GameEndingDef gameEnding;
        public int stageClearCount;
        public float runStopwatchValue;
        public readonly List<string> playerNames = new List<string>();

        public static RunReport Generate(Run run, GameEndingDef gameEnding)
        {
            var report = new RunReport { gameMode = run, gameEnding = gameEnding, stageClearCount = run ? run.stageClearCount : 0, runStopwatchValue = run ? run.GetRunStopwatch() : 0f };
            foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
                if (player) report.playerNames.Add(player.GetDisplayName());
            return report;
        }
    }
}
