// Stand-in for RoR2 (absent here): proc kinds tracked by ProcChainMask.
namespace RoR2
{
    public enum ProcType { Behemoth, Missile, ChainLightning, Thorns, BounceNearby, HealOnHit, BleedOnHit, Meatball, Rings, LightningStrikeOnHit, Count }
}
