// Stand-in for RoR2 (absent here): Indicator, a reticle prefab shown over a target transform while active (instantiated, nothing drawn).
using UnityEngine;

namespace RoR2
{
    public partial class Indicator
    {
        public readonly GameObject owner;
        private Transform _targetTransform;

        public Transform targetTransform
        {
            get => _targetTransform;
            set { _targetTransform = value; UpdateVisualizer(); }
        }
        private GameObject _visualizerPrefab;
        private bool _active;
        public GameObject visualizerInstance { get; private set; }

        public Indicator(GameObject owner, GameObject visualizerPrefab)
        {
            this.owner = owner;
            _visualizerPrefab = visualizerPrefab;
        }

        public GameObject visualizerPrefab
        {
            get => _visualizerPrefab;
            set
            {
                if (_visualizerPrefab == value) return;
                _visualizerPrefab = value;
                if (visualizerInstance) { DestroyVisualizer(); if (_active) InstantiateVisualizer(); }
            }
        }

        public bool active
        {
            get => _active;
            set
            {
                if (_active == value) return;
                _active = value;
                if (value) InstantiateVisualizer();
                else DestroyVisualizer();
            }
        }

        private void InstantiateVisualizer()
        {
            if (_visualizerPrefab && !visualizerInstance) visualizerInstance = Object.Instantiate(_visualizerPrefab);
            UpdateVisualizer();
        }

        private void DestroyVisualizer()
        {
            if (visualizerInstance) Object.Destroy(visualizerInstance);
            visualizerInstance = null;
        }

        public void UpdateVisualizer()
        {
            if (!visualizerInstance) return;
            bool shown = _targetTransform;
            if (visualizerInstance.activeSelf != shown) visualizerInstance.SetActive(shown);
            if (shown) visualizerInstance.transform.position = _targetTransform.position;
        }
    }
}
