using EntityStates;
using PhainonMod.SkillStates.Base;
using UnityEngine;

namespace PhainonMod.SkillStates.Phainon
{
    /// <summary>
    /// Main state: jumps are not processed while the motor is flying, and an air jump
    /// cross-fades into Phainon's own BonusJump clip instead of the grounded Jump.
    /// </summary>
    public class PhainonMain : GenericCharacterMain
    {
        public override void ProcessJump()
        {
            // While the motor is flying, jump input is ignored completely.
            if (!characterMotor || !characterMotor.isFlying)
            {
                base.ProcessJump();
            }
        }

        const float GroundJumpFade = 0.02f;

        public override bool TryPerformJump(float horizontalBonus, float verticalBonus)
        {
            // An air jump is one taken after the motor has already jumped.
            bool airJump = base.characterMotor && base.characterMotor.jumpCount > 0;

            if (!base.TryPerformJump(horizontalBonus, verticalBonus))
            {
                return false;
            }

            // Without a Body layer the jump still succeeds; it just plays no clip.
            int bodyLayer = base.modelAnimator ? base.modelAnimator.GetLayerIndex("Body") : -1;

            if (bodyLayer >= 0)
            {
                if (airJump)
                {
                    base.modelAnimator.CrossFadeInFixedTime(
                        "BonusJump", smoothingParameters.intoJumpTransitionTime, bodyLayer);
                }
                else
                {
                    // A ground jump uses a near-instant 0.02 s fade. An air jump uses the
                    // smoothing parameters' jump transition time.
                    base.modelAnimator.CrossFadeInFixedTime("Jump", GroundJumpFade, bodyLayer);
                }
            }

            return true;
        }
    }
}
