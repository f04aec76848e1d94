// Stand-in for RoR2 (absent here): SoulLockChannel, the Champ Rush Harvester's channel that locks souls with sigils (held for its duration).
namespace EntityStates.ChampRushReaper
{
    public partial class SoulLockChannel : BaseState
    {
        public static float duration = 3f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }
    }
}
