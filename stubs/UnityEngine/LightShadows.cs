// Stand-in for Unity (absent here): LightShadows.
namespace UnityEngine
{
    public enum LightShadows { None, Hard, Soft }
}
