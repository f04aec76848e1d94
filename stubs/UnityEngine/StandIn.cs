// Stand-in for Unity (absent here): StandIn, the frame loop (Tick), asset marks and reset that drive the stand-in engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class StandIn
    {
        struct PendingDestroy { public Object target; public float time; }
        static readonly List<PendingDestroy> s_PendingDestroy = new List<PendingDestroy>();

        internal static void ScheduleDestroy(Object obj, float time) => s_PendingDestroy.Add(new PendingDestroy { target = obj, time = time });

        static List<MonoBehaviour> Running(bool enabledOnly)
        {
            var result = new List<MonoBehaviour>();
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy || go.IsAsset) continue;
                foreach (var c in go.m_Components)
                    if (c is MonoBehaviour mb && !mb.m_Destroyed && (!enabledOnly || mb.m_EnabledState)) result.Add(mb);
            }
            return result;
        }

        static bool StillEnabled(MonoBehaviour mb) => !mb.m_Destroyed && mb.m_EnabledState;

        // Runs at the start of each frame, before Start and FixedUpdate (the network stand-in delivers what was sent).
        internal static event System.Action FrameStart;

        public static void Tick(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            FrameStart?.Invoke();
            foreach (var mb in Running(true))
                if (StillEnabled(mb) && !mb.m_Started) { mb.m_Started = true; mb.CallLifecycle(MonoBehaviour.LifecycleStart); }

            // Exactly one fixed step runs per Tick here, unlike Unity, which runs as many
            // FixedUpdate steps as the accumulated fixed time allows, possibly none or several in
            // one frame.
            Time.AdvanceFixed();
            Time.s_InFixedStep = true;
            try
            {
                foreach (var mb in Running(true))
                    if (StillEnabled(mb) && mb.m_Started) mb.CallLifecycle(MonoBehaviour.LifecycleFixedUpdate);
                foreach (var mb in Running(false)) if (!mb.m_Destroyed) mb.RunCoroutines(Coroutine.Phase.FixedUpdate);
            }
            finally { Time.s_InFixedStep = false; }

            foreach (var mb in Running(true))
                if (StillEnabled(mb) && mb.m_Started) mb.CallLifecycle(MonoBehaviour.LifecycleUpdate);
            foreach (var mb in Running(false)) if (!mb.m_Destroyed) mb.RunCoroutines(Coroutine.Phase.Update);
            foreach (var mb in Running(false)) if (!mb.m_Destroyed) mb.RunInvokes();
            foreach (var mb in Running(true))
                if (StillEnabled(mb) && mb.m_Started) mb.CallLifecycle(MonoBehaviour.LifecycleLateUpdate);
            foreach (var mb in Running(false)) if (!mb.m_Destroyed) mb.RunCoroutines(Coroutine.Phase.EndOfFrame);
            ProcessDestroys();
        }

        static void ProcessDestroys()
        {
            var due = new List<Object>();
            s_PendingDestroy.RemoveAll(p =>
            {
                if (p.time > Time.time && !Object.IsNull(p.target)) return false;
                due.Add(p.target);
                return true;
            });
            foreach (var obj in due) Object.DestroyNow(obj);
        }

        public static void MarkAsset(GameObject gameObject) => gameObject.m_AssetMark = true;

        public static bool IsAsset(GameObject gameObject) => gameObject.IsAsset;

        public static void Reset()
        {
            s_PendingDestroy.Clear();
            foreach (var go in GameObject.s_All.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !go.IsAsset) Object.DestroyNow(go);
        }
    }
}
