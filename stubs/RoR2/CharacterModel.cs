// Stand-in for RoR2 (absent here): CharacterModel, a model's renderers, lights, hurt boxes, item displays, visibility and temporary overlays (nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public partial class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
            public bool hideOnDeath;
        }

        [Serializable]
        public struct LightInfo
        {
            public Light light;
            public Color defaultColor;
            public LightInfo(Light light) { this.light = light; defaultColor = light ? light.color : Color.white; }
        }

        public struct HurtBoxInfo
        {
            public Transform transform;
            public float estimatedRadius;
            public HurtBoxInfo(HurtBox hurtBox)
            {
                transform = hurtBox.transform;
                var c = hurtBox.collider;
                estimatedRadius = c ? c.bounds.extents.magnitude : 0.5f;
            }
        }

        public enum VisibilityLevel { Invisible, Cloaked, Revealed, Visible }

        public CharacterBody body;
        public ItemDisplayRuleSet itemDisplayRuleSet;
        public RendererInfo[] baseRendererInfos = Array.Empty<RendererInfo>();
        public LightInfo[] baseLightInfos = Array.Empty<LightInfo>();
        public HurtBoxInfo[] hurtBoxInfos = Array.Empty<HurtBoxInfo>();
        public bool autoPopulateLightInfos = true;
        public int invisibilityCount;
        public float distanceFade = 1f;
        public float fade = 1f;
        public VisibilityLevel visibility = VisibilityLevel.Visible;
        public readonly List<TemporaryOverlayInstance> temporaryOverlays = new List<TemporaryOverlayInstance>();
        public Material[] currentOverlays = Array.Empty<Material>();

        private void Awake()
        {
            if (autoPopulateLightInfos && baseLightInfos.Length == 0)
            {
                var lights = GetComponentsInChildren<Light>();
                baseLightInfos = new LightInfo[lights.Length];
                for (int i = 0; i < lights.Length; i++) baseLightInfos[i] = new LightInfo(lights[i]);
            }
        }

        private void Start()
        {
            var group = GetComponent<HurtBoxGroup>();
            if (group)
            {
                var infos = new List<HurtBoxInfo>();
                foreach (var hb in group.hurtBoxes) if (hb) infos.Add(new HurtBoxInfo(hb));
                hurtBoxInfos = infos.ToArray();
            }
        }

        private void OnEnable() => InstanceTracker.Add(this);
        private void OnDisable() => InstanceTracker.Remove(this);

        /// <summary>
        /// Visibility here follows only invisibilityCount, and the overlay materials are collected
        /// but put on no renderer; in the game, the model also shows a cloaked level for cloaked
        /// bodies and draws its overlays.
        /// </summary>
        private void LateUpdate()
        {
            visibility = invisibilityCount > 0 ? VisibilityLevel.Invisible : VisibilityLevel.Visible;
            for (int i = temporaryOverlays.Count - 1; i >= 0; i--)
                if (temporaryOverlays[i] == null || temporaryOverlays[i].isFinished) temporaryOverlays.RemoveAt(i);
            var overlays = new List<Material>();
            foreach (var overlay in temporaryOverlays) if (overlay.materialInstance) overlays.Add(overlay.materialInstance);
            currentOverlays = overlays.ToArray();
        }

        public static void RefreshObstructorsForCamera(CameraRigController cameraRigController)
            => On.RoR2.CharacterModel.Chain_RefreshObstructorsForCamera(RefreshObstructorsForCameraBody)(cameraRigController);

        private static void RefreshObstructorsForCameraBody(CameraRigController cameraRigController)
        {
            foreach (var model in InstanceTracker.GetInstancesList<CharacterModel>()) model.distanceFade = 1f;
        }
    }
}
