// Stand-in for Unity (absent here): the Space enum.
namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }
}
