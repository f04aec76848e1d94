// Stand-in for Unity (absent here): UnityEventBase, the listener list behind UnityEvent.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract partial class UnityEventBase
    {
        [NonSerialized] List<Delegate> m_Listeners;

        internal List<Delegate> Listeners => m_Listeners ??= new List<Delegate>();
        internal void AddDelegate(Delegate call) => Listeners.Add(call);
        /// <summary>
        /// Only the last match is removed; Unity removes every match.
        /// </summary>
        internal void RemoveDelegate(Delegate call) { int i = Listeners.LastIndexOf(call); if (i >= 0) Listeners.RemoveAt(i); }
        internal Delegate[] Snapshot() => Listeners.ToArray();
    }
}
