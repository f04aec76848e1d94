// Stand-in for Unity (absent here): Coroutine, a running IEnumerator stepped by the stand-in frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, FixedUpdate, EndOfFrame }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal string m_MethodName;
        internal bool m_Done;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        int m_WaitFrame;
        float m_ResumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Stack.Push(routine);
        }

        internal bool ReadyAt(Phase phase)
        {
            switch (m_Wait)
            {
                case WaitForFixedUpdate _: return phase == Phase.FixedUpdate;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                default:
                    if (phase != Phase.Update || Time.frameCount <= m_WaitFrame) return false;
                    switch (m_Wait)
                    {
                        case WaitForSeconds _: return Time.time >= m_ResumeTime;
                        case CustomYieldInstruction custom: return !custom.keepWaiting;
                        case Coroutine inner: return inner.m_Done;
                        default: return true;
                    }
            }
        }

        internal void Step()
        {
            while (!m_Done)
            {
                if (m_Stack.Count == 0) { m_Done = true; return; }
                var top = m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, m_Owner);
                    m_Done = true;
                    return;
                }
                if (m_Done) return;
                if (!moved) { m_Stack.Pop(); continue; }
                object current = top.Current;
                m_WaitFrame = Time.frameCount;
                switch (current)
                {
                    case CustomYieldInstruction custom:
                        if (!custom.keepWaiting) continue;
                        m_Wait = custom;
                        return;
                    case IEnumerator nested:
                        m_Stack.Push(nested);
                        continue;
                    case Coroutine inner:
                        if (inner.m_Done) continue;
                        m_Wait = inner;
                        return;
                    case WaitForSeconds seconds:
                        m_Wait = seconds;
                        m_ResumeTime = Time.time + seconds.m_Seconds;
                        return;
                    default:
                        m_Wait = current;
                        return;
                }
            }
        }
    }
}
