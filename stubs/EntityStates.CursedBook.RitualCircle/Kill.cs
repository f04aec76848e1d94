// Stand-in for RoR2 (absent here): the ritual circle's Kill state: the bodies inside its zone are sacrificed (invincible ones skipped); it reports whether the sacrifice went through.
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates.CursedBook.RitualCircle
{
    public partial class Kill : BaseState
    {
        public VerticalTubeZone verticalTubeZone;
        public bool sacrificeSucceeded { get; private set; }

        public override void OnEnter()
        {
            base.OnEnter();
            if (!verticalTubeZone) verticalTubeZone = GetComponent<VerticalTubeZone>();
            if (NetworkServer.active) sacrificeSucceeded = KillAllMarked();
        }

        public bool KillAllMarked() =>
            On.EntityStates.CursedBook.RitualCircle.Kill.Chain_KillAllMarked(s => s.KillAllMarkedBody())(this);

        // Every living body inside the zone dies (an invincible one is skipped); the sacrifice succeeds when at least one did and none survived.
        private bool KillAllMarkedBody()
        {
            if (!verticalTubeZone) return false;
            bool any = false, survivor = false;
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList.ToArray())
            {
                if (!body || !body.healthComponent || !body.healthComponent.alive) continue;
                if (!verticalTubeZone.IsInBounds(body.corePosition) || Util.IsBodyInvincible(body)) continue;
                any = true;
                body.healthComponent.Suicide(gameObject, gameObject, DamageType.Generic);
                if (body.healthComponent.alive) survivor = true;
            }
            return any && !survivor;
        }
    }
}
