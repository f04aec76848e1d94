// Stand-in for RoR2 (absent here): HurtStateFlyer, the HurtState of a flying body.
namespace EntityStates
{
    public partial class HurtStateFlyer : HurtState { }
}
