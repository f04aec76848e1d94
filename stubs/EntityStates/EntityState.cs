// Stand-in for RoR2 (absent here): EntityState, the base of every state an EntityStateMachine runs.
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public partial class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;
        public float age;

        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => outer ? outer.transform : null;
        public bool isAuthority => outer && outer.hasAuthority;
        public CharacterBody characterBody => outer ? outer.commonComponents.characterBody : null;
        public HealthComponent healthComponent => outer ? outer.commonComponents.healthComponent : null;
        public SkillLocator skillLocator => outer ? outer.commonComponents.skillLocator : null;
        public InputBankTest inputBank => outer ? outer.commonComponents.inputBank : null;
        public CharacterMotor characterMotor => outer ? outer.commonComponents.characterMotor : null;
        public CharacterDirection characterDirection => outer ? outer.commonComponents.characterDirection : null;
        public ModelLocator modelLocator => outer ? outer.commonComponents.modelLocator : null;
        public Rigidbody rigidbody => outer ? outer.commonComponents.rigidbody : null;
        public TeamComponent teamComponent => outer ? outer.commonComponents.teamComponent : null;
        public CameraTargetParams cameraTargetParams => outer ? outer.commonComponents.cameraTargetParams : null;
        public bool isGrounded => characterMotor && characterMotor.isGrounded;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { }
        public virtual void Update() { }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }
        public virtual void ModifyNextState(EntityState nextState) { }

        public T GetComponent<T>() => outer ? outer.GetComponent<T>() : default;
        public Component GetComponent(System.Type type) => outer ? outer.GetComponent(type) : null;

        public static void Destroy(Object obj) => Object.Destroy(obj);

        public Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;

        public Animator GetModelAnimator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<Animator>() : null;
        }

        public ChildLocator GetModelChildLocator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<ChildLocator>() : null;
        }

        public Transform FindModelChild(string childName)
        {
            ChildLocator locator = GetModelChildLocator();
            return locator ? locator.FindChild(childName) : null;
        }

        public Ray GetAimRay()
        {
            InputBankTest bank = inputBank;
            if (bank) return new Ray(bank.aimOrigin, bank.aimDirection);
            Transform t = transform;
            return new Ray(t.position, t.forward);
        }

        public void StartAimMode(float duration = 2f, bool snap = false) => StartAimMode(GetAimRay(), duration, snap);

        public void StartAimMode(Ray aimRay, float duration = 2f, bool snap = false)
        {
            CharacterDirection direction = characterDirection;
            if (direction && aimRay.direction != Vector3.zero)
            {
                Vector3 flat = new Vector3(aimRay.direction.x, 0f, aimRay.direction.z);
                if (flat.sqrMagnitude > 0f)
                {
                    if (snap) direction.forward = flat.normalized;
                    direction.moveVector = flat.normalized;
                }
            }
            if (characterBody) characterBody.SetAimTimer(duration);
        }

        public void PlayAnimation(string layerName, string animationStateName)
        {
            Animator animator = GetModelAnimator();
            if (animator) PlayAnimationOnAnimator(animator, layerName, animationStateName);
        }

        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transitionDuration = 0f)
        {
            Animator animator = GetModelAnimator();
            if (animator) PlayAnimationOnAnimator(animator, layerName, animationStateName, playbackRateParam, duration, transitionDuration);
        }

        public static void PlayAnimationOnAnimator(Animator modelAnimator, string layerName, string animationStateName)
        {
            int layer = modelAnimator.GetLayerIndex(layerName);
            if (layer < 0) return;
            modelAnimator.Play(animationStateName, layer, 0f);
        }

        public static void PlayAnimationOnAnimator(Animator modelAnimator, string layerName, string animationStateName, string playbackRateParam, float duration, float transitionDuration = 0f)
        {
            int layer = modelAnimator.GetLayerIndex(layerName);
            if (layer < 0) return;
            // This stub sets the rate to 1 / duration, so a 0.5 s duration gives 2 whatever the
            // clip's length. RoR2 instead divides the played clip's length by the duration, so the
            // clip spans the duration exactly.
            if (!string.IsNullOrEmpty(playbackRateParam)) modelAnimator.SetFloat(playbackRateParam, duration > 0f ? 1f / duration : 1f);
            if (transitionDuration > 0f) modelAnimator.CrossFadeInFixedTime(animationStateName, transitionDuration, layer);
            else modelAnimator.Play(animationStateName, layer, 0f);
        }

        public void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
            Animator animator = GetModelAnimator();
            if (!animator) return;
            int layer = animator.GetLayerIndex(layerName);
            if (layer >= 0) animator.CrossFadeInFixedTime(animationStateName, crossfadeDuration, layer);
        }

        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            Animator animator = GetModelAnimator();
            if (!animator) return;
            int layer = animator.GetLayerIndex(layerName);
            if (layer < 0) return;
            // Here too the rate is 1 / duration; for example, GroundLight2's 0.4 s at attack speed
            // 1 gives 2.5. RoR2 reads the length of the state being faded to and sets length /
            // duration.
            if (!string.IsNullOrEmpty(playbackRateParam)) animator.SetFloat(playbackRateParam, duration > 0f ? 1f / duration : 1f);
            animator.CrossFadeInFixedTime(animationStateName, crossfadeDuration, layer);
        }

        public TeamIndex GetTeam() => teamComponent ? teamComponent.teamIndex : TeamIndex.None;
    }
}
