// Stand-in for RoR2 (absent here): GameOverController, the end-of-run object that holds the run's report.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class GameOverController : NetworkBehaviour
    {
        public static GameOverController instance { get; private set; }
        public RunReport runReport;

        private void Awake() => instance = this;
        private void OnDestroy() { if (instance == this) instance = null; }

        public static GameOverController StandInCreate(Run run, GameEndingDef gameEnding)
        {
            var controller = new GameObject("GameOverController").AddComponent<GameOverController>();
            controller.runReport = RunReport.Generate(run, gameEnding);
            return controller;
        }
    }
}
