// Stand-in for RoR2 (absent here): SkillDef, a skill's data (state, machine, stock, cooldown) and its rules for when it can fire.
using EntityStates;
using UnityEngine;

namespace RoR2.Skills
{
    public partial class SkillDef : ScriptableObject
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite icon;
        public string activationStateMachineName = "Weapon";
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority = InterruptPriority.Skill;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool attackSpeedBuffsRestockSpeed;
        public bool resetCooldownTimerOnUse;
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks;
        public bool beginSkillCooldownOnSkillEnd;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;
        public bool canceledFromSprinting;
        public bool isCombatSkill = true;
        public bool mustKeyPress;

        public int skillIndex { get; set; } = -1;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;

        public virtual void OnUnassigned(GenericSkill skillSlot) { }

        public virtual Sprite GetCurrentIcon(GenericSkill skillSlot) => icon;

        public bool HasRequiredStockAndDelay(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;

        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            if (!IsReady(skillSlot) || !skillSlot.stateMachine) return false;
            if (skillSlot.stateMachine.HasPendingState()) return false;
            return skillSlot.stateMachine.CanInterruptState(interruptPriority);
        }

        public virtual bool IsReady(GenericSkill skillSlot) => HasRequiredStockAndDelay(skillSlot);

        public virtual ref SerializableEntityStateType GetActivationState(GenericSkill skillSlot) => ref activationState;

        protected virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = EntityStateCatalog.InstantiateState(GetActivationState(skillSlot).stateType);
            if (state is ISkillState skillState) skillState.activatorSkillSlot = skillSlot;
            return state;
        }

        public virtual void OnExecute(GenericSkill skillSlot)
        {
            EntityState state = InstantiateNextState(skillSlot);
            if (state != null) skillSlot.stateMachine.SetInterruptState(state, interruptPriority);
            if (cancelSprintingOnActivation && skillSlot.characterBody) skillSlot.characterBody.isSprinting = false;
            skillSlot.stock -= stockToConsume;
            if (resetCooldownTimerOnUse) skillSlot.rechargeStopwatch = 0f;
        }

        /// <summary>
        /// The game's SkillDef does more here. It recharges, and when canceledFromSprinting is set
        /// and the body sprints while the machine is still in this skill's activation state, it
        /// sends the machine back to its main state. This stub only recharges and never reads
        /// canceledFromSprinting.
        /// </summary>
        public virtual void OnFixedUpdate(GenericSkill skillSlot, float deltaTime) => skillSlot.RunRecharge(deltaTime);

        public virtual float GetRechargeInterval(GenericSkill skillSlot) => baseRechargeInterval;

        public virtual int GetRechargeStock(GenericSkill skillSlot) => rechargeStock;

        public virtual int GetMaxStock(GenericSkill skillSlot) => baseMaxStock;
    }
}
