// Stand-in for RoR2 (absent here): TemporaryOverlayInstance, an overlay material on a character model for a time (ticked by TemporaryOverlayManager).
using UnityEngine;

namespace RoR2
{
    public partial class TemporaryOverlayInstance
    {
        public GameObject gameObject;
        public float duration = 1f;
        public bool animateShaderAlpha;
        public AnimationCurve alphaCurve;
        public bool destroyComponentOnEnd;
        public bool destroyObjectOnEnd;
        public GameObject destroyEffectPrefab;
        public string destroyEffectChildString;
        public bool transmit = true;
        public Material originalMaterial;
        public Material materialInstance;
        public CharacterModel assignedCharacterModel;
        public float stopwatch;
        public bool isFinished { get; private set; }
        public Transform transform => gameObject ? gameObject.transform : null;

        public TemporaryOverlayInstance(GameObject gameObject) { this.gameObject = gameObject; }

        public void AddToCharacterModel(CharacterModel characterModel)
            => On.RoR2.TemporaryOverlayInstance.Chain_AddToCharacterModel((s, m) => s.AddToCharacterModelBody(m))(this, characterModel);

        private void AddToCharacterModelBody(CharacterModel characterModel)
        {
            if (!characterModel) return;
            materialInstance = originalMaterial ? new Material(originalMaterial) : null;
            assignedCharacterModel = characterModel;
            if (!characterModel.temporaryOverlays.Contains(this)) characterModel.temporaryOverlays.Add(this);
        }

        public void RemoveFromCharacterModel()
        {
            if (assignedCharacterModel) assignedCharacterModel.temporaryOverlays.Remove(this);
            assignedCharacterModel = null;
        }

        internal void Tick(float deltaTime)
        {
            if (isFinished) return;
            stopwatch += deltaTime;
            if (animateShaderAlpha && alphaCurve != null && materialInstance && duration > 0f)
                materialInstance.SetFloat("_ExternalAlpha", alphaCurve.Evaluate(stopwatch / duration));
            if (stopwatch >= duration) End();
        }

        private void End()
        {
            if (destroyEffectPrefab && gameObject)
            {
                var locator = gameObject.GetComponent<ChildLocator>();
                var child = locator ? locator.FindChild(destroyEffectChildString) : null;
                EffectManager.SpawnEffect(destroyEffectPrefab, new EffectData { origin = child ? child.position : gameObject.transform.position }, transmit);
            }
            if (destroyObjectOnEnd && gameObject) Object.Destroy(gameObject);
            Destroy();
        }

        public void Destroy()
        {
            isFinished = true;
            RemoveFromCharacterModel();
            TemporaryOverlayManager.Remove(this);
        }
    }
}
