// Stand-in for RoR2 (absent here): BaseState, a state that reads the body's combat stats on entry.
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public partial class BaseState : EntityState
    {
        public float damageStat;
        public float attackSpeedStat;
        public float critStat;
        public float moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody body = characterBody;
            if (!body) return;
            damageStat = body.damage;
            attackSpeedStat = body.attackSpeed;
            critStat = body.crit;
            moveSpeedStat = body.moveSpeed;
        }

        /// <summary>
        /// This stub rolls Random.Range against critStat alone, while RoR2 rolls through
        /// Util.CheckRoll with the body's master, so luck counts there and not here.
        /// </summary>
        public bool RollCrit() => critStat > 0f && Random.Range(0f, 100f) < critStat;

        public static void SmallHop(CharacterMotor motor, float verticalSpeed)
        {
            // Unlike RoR2, this stub never forces the motor to unground before it raises the
            // vertical speed.
            if (!motor) return;
            Vector3 velocity = motor.velocity;
            velocity.y = Mathf.Max(velocity.y, verticalSpeed);
            motor.velocity = velocity;
        }

        public HitBoxGroup FindHitBoxGroup(string groupName)
        {
            Transform model = GetModelTransform();
            if (!model) return null;
            foreach (HitBoxGroup group in model.GetComponents<HitBoxGroup>())
                if (group.groupName == groupName) return group;
            return null;
        }

        public partial struct HitStopCachedState
        {
            public Vector3 characterVelocity;
            public string playbackName;
            public float playbackRate;
        }

        public HitStopCachedState CreateHitStopCachedState(CharacterMotor motor, Animator animator, string playbackRateAnimationParameter)
        {
            HitStopCachedState cached = new HitStopCachedState { playbackName = playbackRateAnimationParameter };
            if (motor)
            {
                cached.characterVelocity = motor.velocity;
                motor.velocity = Vector3.zero;
            }
            if (animator && !string.IsNullOrEmpty(playbackRateAnimationParameter))
            {
                cached.playbackRate = animator.GetFloat(playbackRateAnimationParameter);
                animator.SetFloat(playbackRateAnimationParameter, 0f);
            }
            return cached;
        }

        public void ConsumeHitStopCachedState(HitStopCachedState hitStopCachedState, CharacterMotor motor, Animator animator)
        {
            if (motor) motor.velocity = hitStopCachedState.characterVelocity;
            if (animator && !string.IsNullOrEmpty(hitStopCachedState.playbackName))
                animator.SetFloat(hitStopCachedState.playbackName, hitStopCachedState.playbackRate);
        }
    }
}
