// Stand-in for RoR2 (absent here): the Merc's grounded primary swing (GroundLight2) with its configured slash effects.
using UnityEngine;

namespace EntityStates.Merc.Weapon
{
    public partial class GroundLight2 : BaseSkillState
    {
        public static float baseDuration = 0.4f;
        public float damageCoefficient = 1.3f;
        public GameObject swingEffectPrefab;
        public GameObject hitEffectPrefab;
        public string animationStateName = "GroundLight1";
        public float duration;

        /// <summary>
        /// This stub makes no hit; the real swing runs a melee attack.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / Mathf.Max(0.01f, attackSpeedStat);
            PlayCrossfade("Gesture, Override", animationStateName, "GroundLight.playbackRate", duration, 0.05f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
