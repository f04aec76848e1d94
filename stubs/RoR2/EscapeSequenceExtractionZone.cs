// Stand-in for RoR2 (absent here): EscapeSequenceExtractionZone, the escape ship's zone; on leaving it kills the player bodies left outside its radius.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class EscapeSequenceExtractionZone : MonoBehaviour
    {
        public float radius = 30f;

        public bool IsBodyInside(CharacterBody body) => body && (body.transform.position - transform.position).sqrMagnitude <= radius * radius;

        public void KillAllStragglers() => On.RoR2.EscapeSequenceExtractionZone.Chain_KillAllStragglers(s => s.KillAllStragglersBody())(this);

        private void KillAllStragglersBody()
        {
            foreach (CharacterBody body in new List<CharacterBody>(CharacterBody.readOnlyInstancesList))
                if (body && body.teamComponent && body.teamComponent.teamIndex == TeamIndex.Player && !IsBodyInside(body) && body.healthComponent && body.healthComponent.alive)
                    body.healthComponent.Suicide();
        }
    }
}
