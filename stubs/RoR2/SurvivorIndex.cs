// Stand-in for RoR2 (absent here): SurvivorIndex, a SurvivorDef's place in the SurvivorCatalog.
namespace RoR2
{
    public enum SurvivorIndex { None = -1 }
}
