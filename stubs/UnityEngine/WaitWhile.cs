// Stand-in for Unity (absent here): WaitWhile, a coroutine wait while a predicate holds.
using System;

namespace UnityEngine
{
    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }
}
