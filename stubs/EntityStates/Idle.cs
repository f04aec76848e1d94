// Stand-in for RoR2 (absent here): Idle, a state that does nothing.
namespace EntityStates
{
    public partial class Idle : EntityState { }
}
