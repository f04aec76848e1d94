// Stand-in for RoR2 (absent here): BaseCharacterMain, the base of a body's main (locomotion) state.
using UnityEngine;

namespace EntityStates
{
    public partial class BaseCharacterMain : BaseState
    {
        public partial struct AnimationSmoothingParameters
        {
            public float walkMagnitudeSmoothDamp;
            public float walkAngleSmoothDamp;
            public float forwardSpeedSmoothDamp;
            public float rightSpeedSmoothDamp;
            public float intoJumpTransitionTime;
            public float turnAngleSmoothDamp;
        }

        public static readonly AnimationSmoothingParameters defaultSmoothingParameters = new AnimationSmoothingParameters
        {
            walkMagnitudeSmoothDamp = 0.2f, walkAngleSmoothDamp = 0.2f, forwardSpeedSmoothDamp = 0.1f,
            rightSpeedSmoothDamp = 0.1f, intoJumpTransitionTime = 0.05f, turnAngleSmoothDamp = 0.2f
        };

        public Animator modelAnimator;
        public AnimationSmoothingParameters smoothingParameters = defaultSmoothingParameters;
        public bool hasCharacterMotor;
        public bool hasCharacterDirection;
        public bool hasCharacterBody;
        public bool hasInputBank;
        public bool hasModelAnimator;

        public override void OnEnter()
        {
            base.OnEnter();
            modelAnimator = GetModelAnimator();
            hasCharacterMotor = characterMotor;
            hasCharacterDirection = characterDirection;
            hasCharacterBody = characterBody;
            hasInputBank = inputBank;
            hasModelAnimator = modelAnimator;
        }

        public override void Update()
        {
            base.Update();
            if (!hasModelAnimator || !modelAnimator) return;
            bool grounded = !hasCharacterMotor || characterMotor.isGrounded;
            bool moving = hasInputBank && inputBank.moveVector.sqrMagnitude > 0.0001f;
            modelAnimator.SetBool("isGrounded", grounded);
            modelAnimator.SetBool("isMoving", moving);
            modelAnimator.SetBool("isSprinting", hasCharacterBody && characterBody.isSprinting);
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }
}
