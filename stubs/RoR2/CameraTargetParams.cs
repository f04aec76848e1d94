// Stand-in for RoR2 (absent here): CameraTargetParams, a body's camera values: its base params plus overrides that blend in and out by priority.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class CameraTargetParams : MonoBehaviour
    {
        public enum AimType { Standard, FirstPerson, Aura, Sprinting, OverTheShoulder }

        public partial struct CameraParamsOverrideRequest
        {
            public CharacterCameraParamsData cameraParamsData;
            public float priority;
        }

        public partial class CameraParamsOverride
        {
            public CharacterCameraParamsData cameraParamsData;
            public float priority;
            public float alpha;
            public float enterDuration;
            public float exitDuration;
            public bool exiting;
            public float stopwatch;
        }

        public partial struct CameraParamsOverrideHandle
        {
            public CameraParamsOverride target;
            public bool isValid => target != null;
        }

        public CharacterCameraParams cameraParams;
        public Transform cameraPivotTransform;
        private readonly List<CameraParamsOverride> overrides = new List<CameraParamsOverride>();

        public CameraParamsOverrideHandle AddParamsOverride(CameraParamsOverrideRequest request, float transitionDuration = 0.2f)
        {
            CameraParamsOverride entry = new CameraParamsOverride
            {
                cameraParamsData = request.cameraParamsData,
                priority = request.priority,
                enterDuration = transitionDuration,
                alpha = transitionDuration > 0f ? 0f : 1f
            };
            int index = overrides.FindIndex(o => o.priority > entry.priority);
            if (index < 0) overrides.Add(entry);
            else overrides.Insert(index, entry);
            return new CameraParamsOverrideHandle { target = entry };
        }

        public CameraParamsOverrideHandle RemoveParamsOverride(CameraParamsOverrideHandle handle, float transitionDuration = 0.2f)
        {
            CameraParamsOverride entry = handle.target;
            if (entry == null || !overrides.Contains(entry)) return default;
            if (transitionDuration <= 0f) overrides.Remove(entry);
            else
            {
                entry.exiting = true;
                entry.exitDuration = transitionDuration;
                entry.stopwatch = 0f;
            }
            return default;
        }

        // The base params, then each override blended on top in priority order by its current alpha.
        public void CalcParams(ref CharacterCameraParamsData dest)
        {
            dest = cameraParams ? cameraParams.data : CharacterCameraParamsData.basic;
            foreach (CameraParamsOverride entry in overrides)
                CharacterCameraParamsData.Blend(entry.cameraParamsData, ref dest, entry.alpha);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            for (int i = overrides.Count - 1; i >= 0; i--)
            {
                CameraParamsOverride entry = overrides[i];
                if (entry.exiting)
                {
                    entry.stopwatch += dt;
                    entry.alpha = Mathf.Max(0f, entry.alpha - (entry.exitDuration > 0f ? dt / entry.exitDuration : 1f));
                    if (entry.alpha <= 0f) overrides.RemoveAt(i);
                }
                else if (entry.alpha < 1f)
                    entry.alpha = Mathf.Min(1f, entry.alpha + (entry.enterDuration > 0f ? dt / entry.enterDuration : 1f));
            }
        }
    }
}
