// Stand-in for RoR2 (absent here): MultiBodyTrigger, a zone that tracks the bodies inside it; it can void-kill every player body outside it.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class MultiBodyTrigger : MonoBehaviour
    {
        public float radius = 20f;
        public bool playerControlledOnly = true;
        public readonly List<CharacterBody> cachedEnteredBodies = new List<CharacterBody>();

        private void FixedUpdate()
        {
            cachedEnteredBodies.Clear();
            // A body counts as inside when it is within radius of this object's position, unlike
            // RoR2, which tracks bodies as they enter and leave a trigger collider.
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
                if (body && (!playerControlledOnly || body.isPlayerControlled) && (body.transform.position - transform.position).sqrMagnitude <= radius * radius)
                    cachedEnteredBodies.Add(body);
        }

        public void KillAllOutsideWithVoidDeath() => On.RoR2.MultiBodyTrigger.Chain_KillAllOutsideWithVoidDeath(s => s.KillAllOutsideWithVoidDeathBody())(this);

        private void KillAllOutsideWithVoidDeathBody()
        {
            FixedUpdate();
            foreach (CharacterBody body in new List<CharacterBody>(CharacterBody.readOnlyInstancesList))
                if (body && (!playerControlledOnly || body.isPlayerControlled) && !cachedEnteredBodies.Contains(body) && body.healthComponent && body.healthComponent.alive)
                    body.healthComponent.Suicide();
        }
    }
}
