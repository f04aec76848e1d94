// Stand-in for RoR2 (absent here): ImmuneToDebuffBehavior, the item behaviour that blocks incoming debuffs and damage-over-time while it has charges.
using UnityEngine;

namespace RoR2.Items
{
    public partial class ImmuneToDebuffBehavior : BaseItemBodyBehavior
    {
        public int charges = 1;
        public float rechargeSeconds = 5f;
        private float rechargeTimer;

        private void FixedUpdate()
        {
            if (charges >= stack) return;
            rechargeTimer += Time.fixedDeltaTime;
            if (rechargeTimer < rechargeSeconds) return;
            rechargeTimer = 0f;
            charges++;
        }

        /// <summary>
        /// A blocked debuff here only spends a charge; in RoR2, Ben's Raincoat also grants the body
        /// a temporary barrier on each block.
        /// </summary>
        private bool TryBlock()
        {
            if (charges <= 0) return false;
            charges--;
            return true;
        }

        public static bool OverrideDebuff(BuffDef buffDef, CharacterBody body)
            => On.RoR2.Items.ImmuneToDebuffBehavior.Chain_OverrideDebuff_BuffDef_CharacterBody(OverrideDebuffBody)(buffDef, body);

        private static bool OverrideDebuffBody(BuffDef buffDef, CharacterBody body)
        {
            ImmuneToDebuffBehavior behavior = body ? body.GetComponent<ImmuneToDebuffBehavior>() : null;
            return buffDef && buffDef.isDebuff && behavior && behavior.enabled && behavior.TryBlock();
        }

        public static bool OverrideDot(InflictDotInfo inflictDotInfo)
            => On.RoR2.Items.ImmuneToDebuffBehavior.Chain_OverrideDot(OverrideDotBody)(inflictDotInfo);

        private static bool OverrideDotBody(InflictDotInfo inflictDotInfo)
        {
            CharacterBody body = inflictDotInfo.victimObject ? inflictDotInfo.victimObject.GetComponent<CharacterBody>() : null;
            ImmuneToDebuffBehavior behavior = body ? body.GetComponent<ImmuneToDebuffBehavior>() : null;
            return behavior && behavior.enabled && behavior.TryBlock();
        }
    }
}
