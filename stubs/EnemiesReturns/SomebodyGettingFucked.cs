// Stand-in for EnemiesReturns (absent here): Arraign's no-weapon emote, a state that stands still for a while and then returns to the machine's main state.
using EntityStates;

namespace EnemiesReturns.ModdedEntityStates.Judgement.Arraign.Phase1
{
    public partial class SomebodyGettingFucked : EntityState
    {
        public static float duration = 5f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }
    }
}
