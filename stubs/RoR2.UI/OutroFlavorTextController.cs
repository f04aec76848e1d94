// Stand-in for RoR2 (absent here): OutroFlavorTextController, the end-of-run line for the player's survivor (win or loss).
using UnityEngine;

namespace RoR2.UI
{
    public partial class OutroFlavorTextController : MonoBehaviour
    {
        public LanguageTextMeshController languageTextMeshController;

        private void Start() => UpdateFlavorText();

        public void UpdateFlavorText() => On.RoR2.UI.OutroFlavorTextController.Chain_UpdateFlavorText(s => s.UpdateFlavorTextBody())(this);

        // The local player's survivor's outro token, or its escape-failure token when the run was not won.
        private void UpdateFlavorTextBody()
        {
            if (!languageTextMeshController) return;
            RunReport report = GameOverController.instance ? GameOverController.instance.runReport : null;
            CharacterMaster master = PlayerCharacterMasterController.instances.Count > 0 ? PlayerCharacterMasterController.instances[0].master : null;
            SurvivorDef survivor = master ? SurvivorCatalog.FindSurvivorDefFromBody(master.bodyPrefab) : null;
            if (!survivor) return;
            bool win = report != null && report.gameEnding && report.gameEnding.isWin;
            languageTextMeshController.token = win ? survivor.outroFlavorToken : survivor.mainEndingEscapeFailureFlavorToken;
        }
    }
}
