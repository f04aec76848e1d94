// Stand-in for RoR2 (absent here): EscapeSequenceController, the timed escape at the end of a run; when time runs out it kills every character.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class EscapeSequenceController : NetworkBehaviour
    {
        public float secondsRemaining;
        public bool escapeActive;

        private void FixedUpdate()
        {
            if (!escapeActive) return;
            secondsRemaining -= Time.fixedDeltaTime;
            if (secondsRemaining > 0f) return;
            escapeActive = false;
            KillAllCharacters();
        }

        public void KillAllCharacters() => On.RoR2.EscapeSequenceController.Chain_KillAllCharacters(s => s.KillAllCharactersBody())(this);

        private void KillAllCharactersBody()
        {
            foreach (CharacterBody body in new List<CharacterBody>(CharacterBody.readOnlyInstancesList))
                if (body && body.healthComponent && body.healthComponent.alive) body.healthComponent.Suicide();
        }
    }
}
