// Stand-in for RoR2 (absent here): DestroyOnTimer, destroys its object once its age passes the duration.
using UnityEngine;

namespace RoR2
{
    public partial class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        public bool resetAgeOnDisable;
        private float age;

        public float GetAge() => age;
        public void SetDuration(float newDuration) => duration = newDuration;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }

        private void OnDisable() { if (resetAgeOnDisable) age = 0f; }
    }
}
