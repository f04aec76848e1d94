// Stand-in for RoR2 (absent here): SetStateOnHurt, puts a body into its hurt/stun/freeze state on heavy hits.
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public partial class SetStateOnHurt : MonoBehaviour, IOnTakeDamageServerReceiver
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = System.Array.Empty<EntityStateMachine>();
        public SerializableEntityStateType hurtState;
        public float hitThreshold = 0.1f;
        public bool canBeHitStunned = true;
        public bool canBeStunned = true;
        public bool canBeFrozen = true;
        public bool canBeTaunted = true;
        private HealthComponent health;

        private void Start() { health = GetComponent<HealthComponent>(); }

        public void OnTakeDamageServer(DamageReport damageReport)
        {
            if (!targetStateMachine || !health || !health.alive || !canBeHitStunned || hurtState.stateType == null) return;
            // Only hit stun is handled in this stub; unlike RoR2, stun and freeze damage types do
            // nothing here, and neither do canBeStunned or canBeFrozen.
            if (damageReport.damageDealt > health.fullCombinedHealth * hitThreshold)
                SetState(EntityStateCatalog.InstantiateState(hurtState));
        }

        private void SetState(EntityState state)
        {
            targetStateMachine.SetInterruptState(state, InterruptPriority.Pain);
            foreach (var esm in idleStateMachine) if (esm) esm.SetNextStateToMain();
        }
        public void Cleanse() { if (targetStateMachine && !targetStateMachine.IsInMainState()) targetStateMachine.SetNextStateToMain(); }
    }
}
