// Stand-in for RoR2 (absent here): ShakeEmitter, a camera shake source with a radius that ends after its duration (no camera moves here).
using UnityEngine;

namespace RoR2
{
    public partial class ShakeEmitter : MonoBehaviour
    {
        public Wave wave;
        public float duration;
        public float radius;
        public bool amplitudeTimeDecay = true;
        private float age;

        private void FixedUpdate() { age += Time.fixedDeltaTime; }

        public static ShakeEmitter CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool amplitudeTimeDecay)
        {
            var go = new GameObject("ShakeEmitter");
            go.transform.position = position;
            var shake = go.AddComponent<ShakeEmitter>();
            shake.wave = wave;
            shake.duration = duration;
            shake.radius = radius;
            shake.amplitudeTimeDecay = amplitudeTimeDecay;
            go.AddComponent<DestroyOnTimer>().duration = duration;
            return shake;
        }
    }
}
