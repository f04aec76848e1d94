// Stand-in for Unity (absent here): YieldInstruction, the base of what a coroutine yields to wait.
namespace UnityEngine
{
    public partial class YieldInstruction { }
}
