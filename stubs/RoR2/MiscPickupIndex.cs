// Stand-in for RoR2 (absent here): the index of a misc pickup in MiscPickupCatalog.
namespace RoR2
{
    public enum MiscPickupIndex { None = -1 }
}
