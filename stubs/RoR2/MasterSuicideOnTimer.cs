// Stand-in for RoR2 (absent here): MasterSuicideOnTimer, which kills its master's body after a set lifetime (temporary summons).
using UnityEngine;

namespace RoR2
{
    public partial class MasterSuicideOnTimer : MonoBehaviour
    {
        public float lifeTimer = 30f;
        public bool timerBegun = true;
        private float age;

        private void FixedUpdate()
        {
            if (!timerBegun) return;
            age += Time.fixedDeltaTime;
            if (age < lifeTimer) return;
            CharacterMaster master = GetComponent<CharacterMaster>();
            CharacterBody body = master ? master.GetBody() : null;
            if (body && body.healthComponent) body.healthComponent.Suicide();
            timerBegun = false;
        }
    }
}
