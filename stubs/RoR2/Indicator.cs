// Stand-in for RoR2 (absent here): Indicator, a reticle prefab shown over a target transform while active (instantiated, nothing drawn).
using UnityEngine;

namespace RoR2
{
    public partial class Indicator
    {
        public readonly GameObject owner;
        public Transform targetTransform;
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

        public bool hasVisualizer => visualizerInstance;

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
            bool shown = targetTransform;
            if (visualizerInstance.activeSelf != shown) visualizerInstance.SetActive(shown);
            if (shown) visualizerInstance.transform.position = targetTransform.position;
        }

        public void SetVisualizerInstantiated(bool newVisualizerInstantiated)
        {
            if (newVisualizerInstantiated) InstantiateVisualizer();
            else DestroyVisualizer();
        }
    }
}
