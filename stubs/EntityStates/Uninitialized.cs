// Stand-in for RoR2 (absent here): Uninitialized, the placeholder state of a machine before its initial state.
namespace EntityStates
{
    public partial class Uninitialized : EntityState { }
}
