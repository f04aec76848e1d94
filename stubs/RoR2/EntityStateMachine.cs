// Stand-in for RoR2 (absent here): EntityStateMachine, the component that runs one EntityState at a time on an object.
using System;
using System.Collections.Generic;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class EntityStateMachine : MonoBehaviour
    {
        public partial struct CommonComponentCache
        {
            public Transform transform;
            public CharacterBody characterBody;
            public CharacterMotor characterMotor;
            public CharacterDirection characterDirection;
            public Rigidbody rigidbody;
            public ModelLocator modelLocator;
            public InputBankTest inputBank;
            public TeamComponent teamComponent;
            public HealthComponent healthComponent;
            public SkillLocator skillLocator;
            public CameraTargetParams cameraTargetParams;

            public CommonComponentCache(GameObject gameObject)
            {
                transform = gameObject.transform;
                characterBody = gameObject.GetComponent<CharacterBody>();
                characterMotor = gameObject.GetComponent<CharacterMotor>();
                characterDirection = gameObject.GetComponent<CharacterDirection>();
                rigidbody = gameObject.GetComponent<Rigidbody>();
                modelLocator = gameObject.GetComponent<ModelLocator>();
                inputBank = gameObject.GetComponent<InputBankTest>();
                teamComponent = gameObject.GetComponent<TeamComponent>();
                healthComponent = gameObject.GetComponent<HealthComponent>();
                skillLocator = gameObject.GetComponent<SkillLocator>();
                cameraTargetParams = gameObject.GetComponent<CameraTargetParams>();
            }
        }

        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;
        public EntityState state { get; private set; }
        public EntityState nextState;
        public bool destroying;
        public int networkIndex = -1;
        public NetworkStateMachine networker;
        public CommonComponentCache commonComponents;

        public bool hasAuthority => Util.HasEffectiveAuthority(gameObject);

        private void Awake()
        {
            commonComponents = new CommonComponentCache(gameObject);
            state = new Uninitialized { outer = this };
            state.OnEnter();
        }

        private void Start()
        {
            if (nextState != null || !(state is Uninitialized)) return;
            Type type = initialStateType.stateType;
            if (type != null && type != typeof(Uninitialized)) SetState(EntityStateCatalog.InstantiateState(type));
        }

        public void SetNextState(EntityState newNextState) =>
            On.RoR2.EntityStateMachine.Chain_SetNextState((self, s) => self.SetNextStateBody(s))(this, newNextState);

        private void SetNextStateBody(EntityState newNextState)
        {
            if (newNextState == null) return;
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetState(EntityState newState) =>
            On.RoR2.EntityStateMachine.Chain_SetState((self, s) => self.SetStateBody(s))(this, newState);

        /// <summary>
        /// A null state is ignored, and the change is never sent through networker; the game's
        /// SetState hands it to the NetworkStateMachine when networkIndex is set, so other peers
        /// enter the state too.
        /// </summary>
        private void SetStateBody(EntityState newState)
        {
            if (newState == null) return;
            if (nextState == newState) nextState = null;
            newState.outer = this;
            EntityState old = state;
            if (old != null)
            {
                old.ModifyNextState(newState);
                old.OnExit();
            }
            state = newState;
            newState.OnEnter();
        }

        public void SetNextStateToMain()
        {
            Type type = mainStateType.stateType;
            SetNextState(type != null ? EntityStateCatalog.InstantiateState(type) : new Idle());
        }

        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            EntityState current = nextState ?? state;
            return current == null || current.GetMinimumInterruptPriority() <= interruptPriority;
        }

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        public bool IsInMainState() => state != null && state.GetType() == mainStateType.stateType;

        public bool HasPendingState() => nextState != null;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            foreach (EntityStateMachine machine in gameObject.GetComponents<EntityStateMachine>())
                if (string.Equals(machine.customName, customName, StringComparison.Ordinal)) return machine;
            return null;
        }

        // The server's copy of the state that the owner's client entered on this machine, relayed with its payload as the
        // game's NetworkStateMachine relays it (one object here, so it runs beside the owner's copy): it enters, runs and
        // leaves on the server, leaving when the owner's copy does.
        EntityState serverCopy, ownersCopy;

        public void StandInRelay()
        {
            var payload = new NetworkWriter();
            state.OnSerialize(payload);
            ownersCopy = state;
            serverCopy = EntityStateCatalog.InstantiateState(state.GetType());
            serverCopy.outer = this;
            serverCopy.OnDeserialize(new NetworkReader(payload));
            NetworkServer.StandInAs(null, serverCopy.OnEnter);
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            if (serverCopy != null) NetworkServer.StandInAs(null, RunServerCopy);
            EntityState current = state;
            if (current == null) return;
            current.fixedAge += Time.fixedDeltaTime;
            current.FixedUpdate();
        }

        private void RunServerCopy()
        {
            if (state == ownersCopy)
            {
                serverCopy.fixedAge += Time.fixedDeltaTime;
                serverCopy.FixedUpdate();
                return;
            }
            serverCopy.ModifyNextState(state);
            serverCopy.OnExit();
            serverCopy = null;
        }

        private void Update()
        {
            EntityState current = state;
            if (current == null) return;
            current.age += Time.deltaTime;
            current.Update();
        }

        private void OnDestroy()
        {
            destroying = true;
            EntityState current = state;
            if (current == null) return;
            current.OnExit();
            state = null;
        }
    }
}
