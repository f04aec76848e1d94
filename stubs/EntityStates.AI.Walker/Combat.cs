// Stand-in for RoR2 (absent here): the walking AI's Combat state: each tick it steers the body at its enemy and fires its primary in range.
using RoR2;
using UnityEngine;

namespace EntityStates.AI.Walker
{
    public partial class Combat : BaseAIState
    {
        public static float attackRange = 20f;
        public HurtBox currentTarget { get; private set; }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            UpdateAI(Time.fixedDeltaTime);
        }

        /// <summary>
        /// This stub steers straight at the target and presses only the primary within a fixed
        /// range. RoR2's Combat state instead follows the AI's chosen skill driver and pathfinds
        /// over the node graph.
        /// </summary>
        public void UpdateAI(float deltaTime)
        {
            if (!body || !bodyInputBank) return;
            currentTarget = FindTarget();
            if (!currentTarget)
            {
                bodyInputBank.moveVector = Vector3.zero;
                bodyInputBank.skill1.PushState(false);
                return;
            }
            Vector3 toTarget = currentTarget.transform.position - body.corePosition;
            bodyInputBank.aimDirection = toTarget;
            Vector3 flat = new Vector3(toTarget.x, 0f, toTarget.z);
            bool inRange = toTarget.sqrMagnitude <= attackRange * attackRange;
            bodyInputBank.moveVector = !inRange && flat.sqrMagnitude > 0.0001f ? flat.normalized : Vector3.zero;
            bodyInputBank.skill1.PushState(inRange);
        }

        // The AI's chosen enemy when it has one, else the nearest living body of another team.
        private HurtBox FindTarget()
        {
            if (ai && ai.currentEnemy != null && ai.currentEnemy.bestHurtBox && ai.currentEnemy.healthComponent && ai.currentEnemy.healthComponent.alive)
                return ai.currentEnemy.bestHurtBox;
            TeamIndex team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            HurtBox best = null;
            float bestSqr = float.PositiveInfinity;
            foreach (CharacterBody other in CharacterBody.readOnlyInstancesList)
            {
                if (!other || other == body || !other.healthComponent || !other.healthComponent.alive || !other.mainHurtBox) continue;
                if (other.teamComponent && other.teamComponent.teamIndex == team) continue;
                float sqr = (other.corePosition - body.corePosition).sqrMagnitude;
                if (sqr < bestSqr) { bestSqr = sqr; best = other.mainHurtBox; }
            }
            return best;
        }
    }
}
