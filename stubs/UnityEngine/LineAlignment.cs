// Stand-in for Unity (absent here): LineAlignment.
namespace UnityEngine
{
    public enum LineAlignment { View, TransformZ, Local = 1 }
}
