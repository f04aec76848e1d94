// Stand-in for Unity (absent here): SpriteMeshType.
namespace UnityEngine
{
    public enum SpriteMeshType { FullRect, Tight }
}
