// Stand-in for RoR2 (absent here): BaseAIState, a state on an AI master's machine that drives the master's body.
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace EntityStates.AI
{
    public partial class BaseAIState : EntityState
    {
        public CharacterMaster characterMaster;
        public BaseAI ai;
        public CharacterBody body;
        public Transform bodyTransform;
        public InputBankTest bodyInputBank;
        public CharacterMotor bodyCharacterMotor;
        public SkillLocator bodySkillLocator;

        public override void OnEnter()
        {
            base.OnEnter();
            characterMaster = GetComponent<CharacterMaster>();
            ai = GetComponent<BaseAI>();
            RefreshBody();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            RefreshBody();
        }

        private void RefreshBody()
        {
            CharacterBody current = characterMaster ? characterMaster.GetBody() : null;
            if (current == body && (body || !current)) return;
            body = current;
            bodyTransform = body ? body.transform : null;
            bodyInputBank = body ? body.GetComponent<InputBankTest>() : null;
            bodyCharacterMotor = body ? body.GetComponent<CharacterMotor>() : null;
            bodySkillLocator = body ? body.GetComponent<SkillLocator>() : null;
        }
    }
}
