// Stand-in for Unity (absent here): WaitForFixedUpdate, a coroutine wait until after the next FixedUpdate.
namespace UnityEngine
{
    public sealed partial class WaitForFixedUpdate : YieldInstruction { }
}
