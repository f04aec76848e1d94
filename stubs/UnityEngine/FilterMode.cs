// Stand-in for Unity (absent here): FilterMode.
namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
}
