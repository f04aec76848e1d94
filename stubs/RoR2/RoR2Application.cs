// Stand-in for RoR2 (absent here): RoR2Application, the game's application object: load-finished flag and event, shared RNG, coroutine host.
using System;
using UnityEngine;

namespace RoR2
{
    public partial class RoR2Application : MonoBehaviour
    {
        public static RoR2Application instance { get; private set; }
        /// <summary>
        /// In this stub only StandInFinishLoad sets this. In RoR2 the game's own startup loading
        /// sets it once content has loaded.
        /// </summary>
        public static bool loadFinished { get; private set; }
        public static event Action onLoad;
        public static event Action onFixedUpdate;
        public static event Action onUpdate;
        public static readonly Xoroshiro128Plus rng = new Xoroshiro128Plus((ulong)DateTime.UtcNow.Ticks);

        private void Awake() { if (!instance) instance = this; }
        private void OnDestroy() { if (instance == this) instance = null; }
        private void FixedUpdate() => onFixedUpdate?.Invoke();
        private void Update() => onUpdate?.Invoke();

        public static RoR2Application StandInEnsureInstance()
        {
            if (!instance)
            {
                var applicationObject = new GameObject("RoR2Application");
                DontDestroyOnLoad(applicationObject);
                applicationObject.AddComponent<RoR2Application>();
            }
            return instance;
        }

        public static void StandInFinishLoad()
        {
            StandInEnsureInstance();
            if (loadFinished) return;
            loadFinished = true;
            onLoad?.Invoke();
        }
    }
}
