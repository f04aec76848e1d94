// Stand-in for Unity (absent here): MonoBehaviour with its life-cycle calls (found by reflection), coroutines and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal const int LifecycleAwake = 0, LifecycleOnEnable = 1, LifecycleStart = 2, LifecycleUpdate = 3, LifecycleFixedUpdate = 4, LifecycleLateUpdate = 5, LifecycleOnDisable = 6, LifecycleOnDestroy = 7;
        static readonly string[] s_LifecycleNames = { "Awake", "OnEnable", "Start", "Update", "FixedUpdate", "LateUpdate", "OnDisable", "OnDestroy" };
        static readonly Dictionary<Type, MethodInfo[]> s_LifecycleCache = new Dictionary<Type, MethodInfo[]>();

        internal bool m_Awoken, m_EnabledState, m_Started;
        internal List<Coroutine> m_Coroutines;
        internal List<InvokeTimer> m_Invokes;

        internal sealed class InvokeTimer
        {
            public string methodName;
            public float time;
            public float repeatRate;
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        static MethodInfo[] LifecycleMethods(Type type)
        {
            if (s_LifecycleCache.TryGetValue(type, out var methods)) return methods;
            methods = new MethodInfo[s_LifecycleNames.Length];
            for (int i = 0; i < methods.Length; i++)
            {
                var m = FindMethod(type, s_LifecycleNames[i]);
                if (m != null && m.ContainsGenericParameters) m = null;
                methods[i] = m;
            }
            s_LifecycleCache[type] = methods;
            return methods;
        }

        internal void CallLifecycle(int which)
        {
            var m = LifecycleMethods(GetType())[which];
            if (m == null) return;
            InvokeLogged(m, null);
        }

        internal void InvokeLogged(MethodInfo m, object[] args)
        {
            try
            {
                object result = m.Invoke(this, args);
                if (result is IEnumerator routine && m.Name == "Start" && m_GameObject != null && m_GameObject.activeInHierarchy) StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, this); }
        }

        internal void CallByName(string methodName, object value)
        {
            for (Type t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName || m.ContainsGenericParameters) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0) { InvokeLogged(m, null); return; }
                    if (ps.Length == 1) { InvokeLogged(m, new[] { value }); return; }
                }
        }

        internal void RefreshLifecycle()
        {
            if (m_Destroyed || m_GameObject == null) return;
            bool running = m_GameObject.IsLive && m_GameObject.activeInHierarchy;
            if (running && !m_Awoken)
            {
                m_Awoken = true;
                CallLifecycle(LifecycleAwake);
                if (m_Destroyed) return;
                running = m_GameObject.IsLive && m_GameObject.activeInHierarchy;
            }
            bool shouldBeEnabled = running && m_Enabled;
            if (shouldBeEnabled && !m_EnabledState) { m_EnabledState = true; CallLifecycle(LifecycleOnEnable); }
            else if (!shouldBeEnabled && m_EnabledState) { m_EnabledState = false; CallLifecycle(LifecycleOnDisable); }
            if (!running) StopAllCoroutines();
        }

        internal void ResetRuntimeState()
        {
            m_Awoken = m_EnabledState = m_Started = false;
            if (m_Coroutines != null) foreach (var c in m_Coroutines) c.m_Done = true;
            m_Coroutines = null;
            m_Invokes = null;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_GameObject == null || !m_GameObject.activeInHierarchy || m_Destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            (m_Coroutines ??= new List<Coroutine>()).Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            for (Type t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == methodName && typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
                    {
                        var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
                        var c = StartCoroutine(routine);
                        if (c != null) c.m_MethodName = methodName;
                        return c;
                    }
            Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
            return null;
        }
        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null || m_Coroutines == null) return;
            routine.m_Done = true;
            m_Coroutines.Remove(routine);
        }
        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null || m_Coroutines == null) return;
            foreach (var c in m_Coroutines.ToArray()) if (c.m_Routine == routine) StopCoroutine(c);
        }
        public void StopCoroutine(string methodName)
        {
            if (m_Coroutines == null) return;
            foreach (var c in m_Coroutines.ToArray()) if (c.m_MethodName == methodName) StopCoroutine(c);
        }
        public void StopAllCoroutines()
        {
            if (m_Coroutines == null) return;
            foreach (var c in m_Coroutines) c.m_Done = true;
            m_Coroutines.Clear();
        }

        public void Invoke(string methodName, float time) => AddInvoke(methodName, time, -1f);
        void AddInvoke(string methodName, float time, float repeatRate)
        {
            (m_Invokes ??= new List<InvokeTimer>()).Add(new InvokeTimer { methodName = methodName, time = Time.time + Math.Max(0f, time), repeatRate = repeatRate });
        }
        public void CancelInvoke() => m_Invokes?.Clear();
        public void CancelInvoke(string methodName) => m_Invokes?.RemoveAll(i => i.methodName == methodName);
        public bool IsInvoking() => m_Invokes != null && m_Invokes.Count > 0;
        public bool IsInvoking(string methodName) => m_Invokes != null && m_Invokes.Exists(i => i.methodName == methodName);

        internal void RunInvokes()
        {
            if (m_Invokes == null || m_Invokes.Count == 0) return;
            foreach (var timer in m_Invokes.ToArray())
            {
                if (timer.time > Time.time || m_Invokes == null || !m_Invokes.Contains(timer)) continue;
                if (timer.repeatRate > 0f) timer.time += timer.repeatRate; else m_Invokes.Remove(timer);
                var m = FindMethod(GetType(), timer.methodName);
                if (m != null) InvokeLogged(m, null);
                else Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + timer.methodName + " couldn't be called.");
                if (m_Destroyed) return;
            }
        }

        internal void RunCoroutines(Coroutine.Phase phase)
        {
            if (m_Coroutines == null || m_Coroutines.Count == 0) return;
            foreach (var c in m_Coroutines.ToArray())
            {
                if (m_Coroutines == null) return;
                if (!c.m_Done && c.ReadyAt(phase)) c.Step();
                if (c.m_Done) m_Coroutines?.Remove(c);
            }
        }
    }
}
