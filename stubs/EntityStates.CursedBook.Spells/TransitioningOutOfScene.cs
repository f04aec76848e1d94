// Stand-in for RoR2 (absent here): TransitioningOutOfScene, the state an exit's machine holds while the players leave the stage through the cursed book's ritual.
namespace EntityStates.CursedBook.Spells
{
    public partial class TransitioningOutOfScene : EntityState
    {
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
