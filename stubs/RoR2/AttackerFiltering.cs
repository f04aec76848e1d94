// Stand-in for RoR2 (absent here): AttackerFiltering, whether an area attack may hit its own attacker.
namespace RoR2
{
    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }
}
