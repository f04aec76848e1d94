// Stand-in for Unity (absent here): TextureWrapMode.
namespace UnityEngine
{
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
}
