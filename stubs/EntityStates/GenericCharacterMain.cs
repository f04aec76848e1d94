// Stand-in for RoR2 (absent here): GenericCharacterMain, the main state that reads input, moves the body, jumps and fires skills.
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace EntityStates
{
    public partial class GenericCharacterMain : BaseCharacterMain
    {
        public Vector3 moveVector;
        public Vector3 aimDirection;
        public bool jumpInputReceived;
        public bool sprintInputReceived;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;
            GatherInputs();
            HandleMovements();
            PerformInputs();
        }

        public virtual void GatherInputs()
        {
            if (!hasInputBank) return;
            moveVector = inputBank.moveVector;
            aimDirection = inputBank.aimDirection;
            jumpInputReceived = inputBank.jump.justPressed;
            sprintInputReceived |= inputBank.sprint.down;
        }

        public virtual void HandleMovements()
        {
            if (hasCharacterMotor) characterMotor.moveDirection = moveVector;
            if (hasCharacterDirection)
            {
                Vector3 flat = moveVector.sqrMagnitude > 0.0001f ? moveVector : new Vector3(aimDirection.x, 0f, aimDirection.z);
                if (flat.sqrMagnitude > 0.0001f) characterDirection.moveVector = flat;
            }
            if (hasCharacterBody)
            {
                bool sprinting = sprintInputReceived && moveVector.sqrMagnitude > 0.0001f;
                if (!sprinting) sprintInputReceived = false;
                characterBody.isSprinting = sprinting;
            }
            ProcessJump();
        }

        public virtual void ProcessJump()
        {
            if (!hasCharacterMotor || !jumpInputReceived) return;
            TryPerformJump(1f, 1f);
            jumpInputReceived = false;
        }

        public virtual bool TryPerformJump(float horizontalBonus, float verticalBonus)
        {
            if (!hasCharacterMotor || !hasCharacterBody) return false;
            if (characterMotor.jumpCount >= characterBody.maxJumpCount) return false;
            Vector3 velocity = characterMotor.velocity;
            if (horizontalBonus != 1f)
            {
                Vector3 push = moveVector * (characterBody.moveSpeed * (horizontalBonus - 1f));
                velocity.x += push.x;
                velocity.z += push.z;
            }
            velocity.y = characterBody.jumpPower * verticalBonus;
            characterMotor.velocity = velocity;
            characterMotor.jumpCount++;
            return true;
        }

        public virtual void PerformInputs()
        {
            if (!hasInputBank || !skillLocator) return;
            HandleSkill(skillLocator.primary, inputBank.skill1);
            HandleSkill(skillLocator.secondary, inputBank.skill2);
            HandleSkill(skillLocator.utility, inputBank.skill3);
            HandleSkill(skillLocator.special, inputBank.skill4);
        }

        private static void HandleSkill(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (!skill || !button.down) return;
            SkillDef def = skill.skillDef;
            if (def && def.mustKeyPress && !button.justPressed) return;
            skill.ExecuteIfReady();
        }
    }
}
