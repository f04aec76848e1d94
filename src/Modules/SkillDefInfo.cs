/*
 * A plain set of skill settings with defaults, filled in by callers to describe one skill.
 */
namespace PhainonMod.Modules
{
    class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public UnityEngine.Sprite skillIcon;

        public EntityStates.SerializableEntityStateType activationState;
        /// <summary>
        /// By default a skill runs on the "Weapon" state machine at Skill interrupt priority and
        /// holds one stock. It recharges one, requires one and consumes one per use.
        /// </summary>
        public string activationStateMachineName = "Weapon";
        public EntityStates.InterruptPriority interruptPriority = EntityStates.InterruptPriority.Skill;

        public float baseRechargeInterval;
        public int baseMaxStock = 1;

        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;

        public bool resetCooldownTimerOnUse = false;
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks = false;
        public bool beginSkillCooldownOnSkillEnd = false;

        /// <summary>
        /// The flag defaults leave sprinting allowed but cancelled on activation, count the skill
        /// as combat, and refill stock when it is assigned.
        /// </summary>
        public bool canceledFromSprinting = false;
        public bool forceSprintDuringState = false;
        public bool isCombatSkill = true;
        public bool cancelSprintingOnActivation = true;
        public string[] keywordTokens = new string[] { };

        public bool mustKeyPress = false;
    }
}
