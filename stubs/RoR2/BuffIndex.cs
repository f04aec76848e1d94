// Stand-in for RoR2 (absent here): the index of a buff in BuffCatalog.
namespace RoR2
{
    public enum BuffIndex { None = -1 }
}
