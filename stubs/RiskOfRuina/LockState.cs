// Stand-in for Risk of Ruina (absent here): LockState, the locked body holds still for its duration, then returns to its main state.
using EntityStates;
using UnityEngine;

namespace RiskOfRuinaMod.Modules.Misc
{
    public partial class LockState : EntityState
    {
        public float duration = 3f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor) characterMotor.velocity = Vector3.zero;
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}
