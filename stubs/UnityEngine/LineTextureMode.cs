// Stand-in for Unity (absent here): LineTextureMode.
namespace UnityEngine
{
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }
}
