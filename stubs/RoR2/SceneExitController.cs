// Stand-in for RoR2 (absent here): SceneExitController, the stage exit: once begun it turns leftover gold into experience, then leaves for the next stage.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class SceneExitController : MonoBehaviour
    {
        public enum ExitState { Idle, Paid, ExtractExp, TeleportOut, Finished }

        public ExitState exitState { get; private set; }
        public GameObject experienceCollector;
        public SceneDef destinationScene;
        public bool useRunNextStageScene = true;
        public float teleportOutDuration = 2f;
        public float extractExpDuration = 2f;
        private float stateAge;

        public void Begin() { if (exitState == ExitState.Idle) SetState(ExitState.Paid); }

        public void SetState(ExitState newState) => On.RoR2.SceneExitController.Chain_SetState((s, n) => s.SetStateBody(n))(this, newState);

        private void SetStateBody(ExitState newState)
        {
            if (newState == exitState) return;
            exitState = newState;
            stateAge = 0f;
            switch (newState)
            {
                case ExitState.ExtractExp:
                    // In this stub the collector is an empty object, and ExtractStep drains the
                    // gold over extractExpDuration; RoR2 instead adds a
                    // ConvertPlayerMoneyToExperience component, which removes itself when done.
                    experienceCollector = new GameObject("ExperienceCollector");
                    experienceCollector.transform.position = transform.position;
                    break;
                case ExitState.TeleportOut:
                    if (experienceCollector) Destroy(experienceCollector);
                    break;
                case ExitState.Finished:
                    if (Run.instance)
                    {
                        if (!useRunNextStageScene && destinationScene) Run.instance.nextStageScene = destinationScene;
                        Run.instance.StandInNextStage();
                    }
                    break;
            }
        }

        private void FixedUpdate()
        {
            stateAge += Time.fixedDeltaTime;
            switch (exitState)
            {
                case ExitState.Paid:
                    SetState(ExitState.ExtractExp);
                    break;
                case ExitState.ExtractExp:
                    if (!experienceCollector) { SetState(ExitState.TeleportOut); break; }
                    ExtractStep();
                    if (stateAge >= extractExpDuration) SetState(ExitState.TeleportOut);
                    break;
                case ExitState.TeleportOut:
                    if (stateAge >= teleportOutDuration) SetState(ExitState.Finished);
                    break;
            }
        }

        private void ExtractStep()
        {
            foreach (PlayerCharacterMasterController player in new List<PlayerCharacterMasterController>(PlayerCharacterMasterController.instances))
            {
                CharacterMaster master = player ? player.master : null;
                if (!master || master.money == 0u) continue;
                uint taken = (uint)Mathf.Max(1, Mathf.CeilToInt(master.money * Time.fixedDeltaTime / Mathf.Max(0.01f, extractExpDuration - stateAge + Time.fixedDeltaTime)));
                taken = System.Math.Min(taken, master.money);
                master.money -= taken;
                CharacterBody body = master.GetBody();
                if (body) ExperienceManager.instance.AwardExperience(transform.position, body, taken);
                else TeamManager.instance.GiveTeamExperience(master.teamIndex, taken);
            }
        }
    }
}
