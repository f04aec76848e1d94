// Stand-in for RoR2 (absent here): CharacterDeathBehavior, puts the body's death state machine into its death state and idles the others.
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public partial class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState;
        public EntityStateMachine[] idleStateMachine = System.Array.Empty<EntityStateMachine>();

        public void OnDeath()
        {
            if (deathStateMachine && deathState.stateType != null)
                deathStateMachine.SetNextState(EntityStateCatalog.InstantiateState(deathState));
            foreach (var esm in idleStateMachine)
                if (esm) esm.SetNextState(new Idle());
        }
    }
}
