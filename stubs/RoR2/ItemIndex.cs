// Stand-in for RoR2 (absent here): the index of an item in ItemCatalog.
namespace RoR2
{
    public enum ItemIndex { None = -1 }
}
