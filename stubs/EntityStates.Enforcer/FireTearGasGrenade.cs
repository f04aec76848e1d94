// Stand-in for RoR2 (absent here): the Enforcer's tear gas throw; its berserk debuff takes armor per stack.
namespace EntityStates.Enforcer
{
    public partial class FireTearGasGrenade : BaseSkillState
    {
        public static float baseDuration = 0.5f;
        public static float berserkBuffArmorReduction = 10f;
        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / UnityEngine.Mathf.Max(0.01f, attackSpeedStat);
            StartAimMode(duration + 1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
