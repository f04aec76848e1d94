// Stand-in for RoR2 (absent here): SpawnTeleporterState, the arrival of a player body by teleporter (its sound, then the main state).
using RoR2;

namespace EntityStates
{
    public partial class SpawnTeleporterState : BaseState
    {
        public static string soundString = "Play_UI_teleporter_event_complete";
        public static float duration = 4f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (!string.IsNullOrEmpty(soundString)) Util.PlaySound(soundString, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
