// Stand-in for RoR2 (absent here): GenericSkill, one skill slot on a body: its current def, stock and cooldown.
using System;
using System.Collections.Generic;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public partial class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Loadout, Upgrade, Replacement, Contextual, Network }

        public partial struct SkillOverride
        {
            public object source;
            public SkillDef skillDef;
            public SkillOverridePriority priority;
        }

        public string skillName;
        public SkillFamily _skillFamily;
        public bool hideInCharacterSelect;
        public bool hideInLoadoutSelect;
        public SkillOverride[] skillOverrides = new SkillOverride[0];
        public int stock;
        public float rechargeStopwatch;
        private float _cooldownScale = 1f;
        private float _flatCooldownReduction;
        public float cooldownScale { get => _cooldownScale; set { _cooldownScale = value; RecalculateFinalRechargeInterval(); } }
        public float flatCooldownReduction { get => _flatCooldownReduction; set { _flatCooldownReduction = value; RecalculateFinalRechargeInterval(); } }

        public SkillFamily skillFamily => _skillFamily;
        public SkillDef defaultSkillDef => _skillFamily ? _skillFamily.defaultSkillDef : null;
        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }
        public int maxStock { get; private set; } = 1;
        public float baseRechargeInterval => skillDef ? skillDef.GetRechargeInterval(this) : 0f;
        public int rechargeStock => skillDef ? skillDef.GetRechargeStock(this) : 1;
        // Kept until the values are recalculated (RecalculateValues, a new skill, a new cooldown scale or reduction).
        public float finalRechargeInterval { get; private set; }
        public float cooldownRemaining => stock >= maxStock ? 0f : Mathf.Max(0f, finalRechargeInterval - rechargeStopwatch);
        public BaseSkillInstanceData skillInstanceData { get; set; }
        public CharacterBody characterBody { get; private set; }
        private EntityStateMachine _stateMachine;
        public EntityStateMachine stateMachine
        {
            get
            {
                if (!_stateMachine && skillDef) _stateMachine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
                return _stateMachine;
            }
        }
        public Sprite icon => skillDef ? skillDef.GetCurrentIcon(this) : null;

        public event Action<GenericSkill> onSkillChanged;

        private void Awake()
        {
            characterBody = GetComponent<CharacterBody>();
            if (!baseSkill && defaultSkillDef) SetBaseSkill(defaultSkillDef);
        }

        private void Start()
        {
            if (!baseSkill && defaultSkillDef) SetBaseSkill(defaultSkillDef);
            RecalculateMaxStock();
            if (skillDef && skillDef.fullRestockOnAssign) stock = maxStock;
        }

        private void OnDestroy() => SetSkillInternal(null);

        public void SetBaseSkill(SkillDef newSkillDef)
        {
            baseSkill = newSkillDef;
            UpdateSkillDef();
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            foreach (SkillOverride existing in skillOverrides)
                if (existing.source == source && existing.skillDef == skillDef && existing.priority == priority) return;
            List<SkillOverride> list = new List<SkillOverride>(skillOverrides)
                { new SkillOverride { source = source, skillDef = skillDef, priority = priority } };
            list.Sort((a, b) => a.priority.CompareTo(b.priority));
            skillOverrides = list.ToArray();
            UpdateSkillDef();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            List<SkillOverride> list = new List<SkillOverride>(skillOverrides);
            int index = list.FindIndex(o => o.source == source && o.skillDef == skillDef && o.priority == priority);
            if (index < 0) return;
            list.RemoveAt(index);
            skillOverrides = list.ToArray();
            UpdateSkillDef();
        }

        // The highest-priority override wins (the last one added among equals); without overrides the base skill.
        private void UpdateSkillDef()
        {
            SkillDef wanted = skillOverrides.Length > 0 ? skillOverrides[skillOverrides.Length - 1].skillDef : baseSkill;
            if (wanted != skillDef) SetSkillInternal(wanted);
        }

        private void SetSkillInternal(SkillDef newSkillDef)
        {
            if (skillDef) skillDef.OnUnassigned(this);
            skillInstanceData = null;
            skillDef = newSkillDef;
            if (!characterBody) characterBody = GetComponent<CharacterBody>();
            _stateMachine = skillDef ? EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName) : null;
            if (skillDef) skillInstanceData = skillDef.OnAssigned(this);
            RecalculateMaxStock();
            RecalculateFinalRechargeInterval();
            if (skillDef && skillDef.fullRestockOnAssign) { stock = maxStock; rechargeStopwatch = 0f; }
            else if (skillDef && skillDef.dontAllowPastMaxStocks) stock = Mathf.Min(stock, maxStock);
            onSkillChanged?.Invoke(this);
        }

        public void RecalculateMaxStock()
        {
            maxStock = skillDef ? skillDef.GetMaxStock(this) : 1;
        }

        private void RecalculateFinalRechargeInterval()
            => finalRechargeInterval = Mathf.Min(baseRechargeInterval, Mathf.Max(0.5f, baseRechargeInterval * cooldownScale - flatCooldownReduction));

        public void RecalculateValues()
        {
            RecalculateMaxStock();
            RecalculateFinalRechargeInterval();
            if (skillDef && skillDef.dontAllowPastMaxStocks) stock = Mathf.Min(stock, maxStock);
        }

        public bool IsReady() => skillDef && skillDef.IsReady(this);

        public bool CanExecute() => skillDef && skillDef.CanExecute(this);

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            OnExecute();
            return true;
        }

        public void OnExecute() => skillDef.OnExecute(this);

        public void DeductStock(int count) => stock = Mathf.Max(0, stock - count);

        public void Reset()
        {
            RecalculateMaxStock();
            stock = maxStock;
            rechargeStopwatch = 0f;
        }

        public void RunRecharge(float dt)
        {
            if (stock >= maxStock) { rechargeStopwatch = 0f; return; }
            // A skill that begins its cooldown on its end holds it while its machine runs its activation state.
            if (!skillDef.beginSkillCooldownOnSkillEnd || stateMachine.state?.GetType() != skillDef.activationState.stateType) rechargeStopwatch += dt;
            float interval = finalRechargeInterval;
            while (rechargeStopwatch >= interval && stock < maxStock)
            {
                rechargeStopwatch -= interval;
                stock = Mathf.Min(maxStock, stock + Mathf.Max(1, rechargeStock));
            }
            if (stock >= maxStock) rechargeStopwatch = 0f;
        }

        private void FixedUpdate()
        {
            if (skillDef) skillDef.OnFixedUpdate(this, Time.fixedDeltaTime);
        }
    }
}
