// Stand-in for Unity (absent here): the QueryTriggerInteraction enum.
namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
}
