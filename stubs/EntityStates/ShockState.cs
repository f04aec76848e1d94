// Stand-in for RoR2 (absent here): ShockState, a shocked body for a set time, then back to the main state.
namespace EntityStates
{
    public partial class ShockState : BaseState
    {
        public float duration = 1f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Stun;
    }
}
