// Stand-in for RoR2 (absent here): the index of a key item in KeyItemCatalog.
namespace RoR2
{
    public enum KeyItemIndex { None = -1 }
}
