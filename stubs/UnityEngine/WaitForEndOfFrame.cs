// Stand-in for Unity (absent here): WaitForEndOfFrame, a coroutine wait until after LateUpdate.
namespace UnityEngine
{
    public sealed partial class WaitForEndOfFrame : YieldInstruction { }
}
