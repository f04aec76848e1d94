// Stand-in for Unity (absent here): LightType.
namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point, Area, Rectangle = 3, Disc }
}
