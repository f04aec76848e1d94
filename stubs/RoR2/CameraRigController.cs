// Stand-in for RoR2 (absent here): CameraRigController, a player's camera rig: it follows a target through a camera mode (or an override provider) and owns the player's HUD.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RoR2.CameraModes;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace RoR2
{
    public partial class CameraRigController : MonoBehaviour
    {
        private static readonly List<CameraRigController> instancesList = new List<CameraRigController>();
        public static readonly ReadOnlyCollection<CameraRigController> readOnlyInstancesList = instancesList.AsReadOnly();

        public Camera sceneCam;
        public bool createHud = true;
        public bool enableFading;
        public float baseFov = 60f;
        public HUD hud;
        public LocalUser localUserViewer;
        public CameraModeBase cameraMode = CameraModePlayerBasic.playerBasic;
        public CameraState currentCameraState;
        private GameObject _target;
        private ICameraStateProvider overrideCamProvider;
        private float overrideLerpDuration;
        private float overrideLerpStopwatch;
        private CameraState overrideBlendFrom;
        private PostProcessVolume exclusiveVolume;

        public GameObject target
        {
            get => _target;
            set
            {
                if (_target == value) return;
                _target = value;
                targetBody = value ? value.GetComponent<CharacterBody>() : null;
                if (cameraMode != null) cameraMode.OnTargetChanged(this);
            }
        }

        public CharacterBody targetBody { get; private set; }
        public float fieldOfView => currentCameraState.fov;
        public bool hasOverride => overrideCamProvider != null;
        public ICameraStateProvider overrideCam => overrideCamProvider;

        public bool isHudAllowed => overrideCamProvider == null || overrideCamProvider.IsHudAllowed(this);

        private void Awake()
        {
            if (!sceneCam) sceneCam = GetComponentInChildren<Camera>();
            if (!sceneCam)
            {
                GameObject camObject = new GameObject("Scene Camera");
                camObject.transform.SetParent(transform, false);
                sceneCam = camObject.AddComponent<Camera>();
            }
            currentCameraState = new CameraState { position = transform.position, rotation = transform.rotation, fov = baseFov };
        }

        private void Start()
        {
            if (createHud && !hud)
            {
                hud = HUD.StandInCreate(this);
                hud.localUserViewer = localUserViewer;
            }
        }

        private void OnEnable() => instancesList.Add(this);

        private void OnDisable() => instancesList.Remove(this);

        private void OnDestroy()
        {
            if (hud) Destroy(hud.gameObject);
        }

        public void SetOverrideCam(ICameraStateProvider newOverrideCam, float lerpDuration = 1f)
        {
            if (newOverrideCam == overrideCamProvider) return;
            overrideBlendFrom = currentCameraState;
            overrideCamProvider = newOverrideCam;
            overrideLerpDuration = lerpDuration;
            overrideLerpStopwatch = 0f;
        }

        public bool IsOverrideCam(ICameraStateProvider testOverrideCam) => overrideCamProvider == testOverrideCam;

        public void SetPostProcessVolumeExclusive(PostProcessVolume volume) => exclusiveVolume = volume;

        // The camera mode (or the override) gives the wanted state; a change of provider blends over its lerp time.
        private void LateUpdate()
        {
            CameraState wanted = currentCameraState;
            if (overrideCamProvider != null) overrideCamProvider.GetCameraState(this, ref wanted);
            else if (cameraMode != null && _target) cameraMode.Update(this, ref wanted);
            if (overrideLerpDuration > 0f && overrideLerpStopwatch < overrideLerpDuration)
            {
                overrideLerpStopwatch += Time.deltaTime;
                float t = Mathf.Clamp01(overrideLerpStopwatch / overrideLerpDuration);
                wanted = CameraState.Lerp(ref overrideBlendFrom, ref wanted, t);
            }
            currentCameraState = wanted;
            transform.position = wanted.position;
            transform.rotation = wanted.rotation;
            if (sceneCam) sceneCam.fieldOfView = wanted.fov > 0f ? wanted.fov : baseFov;
        }
    }
}
