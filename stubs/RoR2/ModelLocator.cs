// Stand-in for RoR2 (absent here): ModelLocator, points a body at its model (under a "ModelBase" transform) and keeps the model on the body.
using System;
using UnityEngine;

namespace RoR2
{
    public partial class ModelLocator : MonoBehaviour
    {
        [SerializeField] private Transform _modelTransform;
        public Transform modelBaseTransform;
        public Animator forcedAnimatorAtStart;
        public bool autoUpdateModelTransform = true;
        public bool dontDetatchFromParent;
        public event Action<Transform> onModelChanged;
        public Animator modelAnimator { get; private set; }

        public Transform modelTransform
        {
            get => _modelTransform;
            set
            {
                if (_modelTransform == value) return;
                _modelTransform = value;
                modelAnimator = value ? value.GetComponent<Animator>() : null;
                onModelChanged?.Invoke(value);
            }
        }

        private void Awake()
        {
            if (forcedAnimatorAtStart) modelAnimator = forcedAnimatorAtStart;
            else if (_modelTransform) modelAnimator = _modelTransform.GetComponent<Animator>();
        }

        public void SetAnimator(Animator animator) => modelAnimator = animator;

        private void LateUpdate() { if (autoUpdateModelTransform) UpdateModelTransform(Time.deltaTime); }

        public void UpdateModelTransform(float deltaTime)
        {
            if (!_modelTransform || !modelBaseTransform) return;
            if (dontDetatchFromParent) return;
            // Only the position follows the body here, unlike RoR2, which also turns the model
            // base to the body's rotation.
            modelBaseTransform.position = transform.position;
        }
    }
}
