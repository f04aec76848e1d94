// Stand-in for RoR2 (absent here): the index of a body prefab in BodyCatalog.
namespace RoR2
{
    public enum BodyIndex { None = -1 }
}
