// Stand-in for RoR2 (absent here): BaseAI, a master's plain AI: targets the nearest enemy, picks the first skill driver that fits, and drives the body's input bank.
using System;
using System.Collections.Generic;
using RoR2.Navigation;
using UnityEngine;

namespace RoR2.CharacterAI
{
    public partial class BaseAI : MonoBehaviour
    {
        public partial class Target
        {
            private readonly BaseAI owner;
            private GameObject gameObjectValue;
            public Target(BaseAI owner) { this.owner = owner; }
            public HurtBox bestHurtBox;
            public CharacterBody characterBody { get; private set; }
            public HealthComponent healthComponent { get; private set; }
            public GameObject gameObject
            {
                get => gameObjectValue;
                set
                {
                    gameObjectValue = value;
                    characterBody = value ? value.GetComponent<CharacterBody>() : null;
                    healthComponent = characterBody ? characterBody.healthComponent : null;
                    bestHurtBox = characterBody ? characterBody.mainHurtBox : null;
                }
            }
            public bool GetBullseyePosition(out Vector3 position)
            {
                position = bestHurtBox ? bestHurtBox.transform.position : characterBody ? characterBody.corePosition : gameObjectValue ? gameObjectValue.transform.position : Vector3.zero;
                return gameObjectValue;
            }
            public void Reset() => gameObject = null;
        }

        public partial struct SkillDriverEvaluation
        {
            public AISkillDriver dominantSkillDriver;
            public Target target;
            public Target aimTarget;
            public float separationSqrMagnitude;
        }
        public bool neverRetaliateFriendlies = true;
        public float enemyAttentionDuration = 5f;
        public float enemyAttention;
        public bool ignoreFliers;
        public MapNodeGroup.GraphType desiredSpawnNodeGraphType = MapNodeGroup.GraphType.Ground;
        public float maxAggroDistance = 150f;
        public CharacterMaster master { get; private set; }
        public CharacterBody body { get; private set; }
        public Transform bodyTransform { get; private set; }
        public InputBankTest bodyInputBank { get; private set; }
        public HealthComponent bodyHealthComponent { get; private set; }
        public Target currentEnemy;
        public Target leader;
        public Target customTarget;
        public AISkillDriver[] skillDrivers = Array.Empty<AISkillDriver>();
        public SkillDriverEvaluation skillDriverEvaluation;
        public LocalNavigator localNavigator = new LocalNavigator();
        public Vector3? goalPosition;
        private float skillDriverUpdateTimer;

        private void Awake()
        {
            master = GetComponent<CharacterMaster>();
            skillDrivers = GetComponents<AISkillDriver>();
            currentEnemy = new Target(this);
            leader = new Target(this);
            customTarget = new Target(this);
        }

        public NodeGraph GetDesiredSpawnNodeGraph() => SceneInfo.instance ? SceneInfo.instance.GetNodeGraph(desiredSpawnNodeGraphType) : null;

        public void SetGoalPosition(Vector3 position) => goalPosition = position;
        public void SetGoalPosition(Target target) { if (target.GetBullseyePosition(out Vector3 position)) goalPosition = position; }

        private void UpdateBody()
        {
            CharacterBody current = master ? master.GetBody() : null;
            if (current == body) return;
            body = current;
            bodyTransform = body ? body.transform : null;
            bodyInputBank = body ? body.inputBank : null;
            bodyHealthComponent = body ? body.healthComponent : null;
        }

        private void FixedUpdate()
        {
            UpdateBody();
            if (!body || !bodyHealthComponent || !bodyHealthComponent.alive) return;
            enemyAttention -= Time.fixedDeltaTime;
            if (!currentEnemy.healthComponent || !currentEnemy.healthComponent.alive || enemyAttention <= 0f)
            {
                HurtBox hurtBox = FindEnemyHurtBox(maxAggroDistance, true, false);
                currentEnemy.gameObject = hurtBox && hurtBox.healthComponent ? hurtBox.healthComponent.gameObject : null;
                if (hurtBox) currentEnemy.bestHurtBox = hurtBox;
                enemyAttention = enemyAttentionDuration;
            }
            skillDriverUpdateTimer -= Time.fixedDeltaTime;
            if (skillDriverUpdateTimer <= 0f)
            {
                skillDriverEvaluation = EvaluateSkillDrivers();
                AISkillDriver driver = skillDriverEvaluation.dominantSkillDriver;
                skillDriverUpdateTimer = driver && driver.driverUpdateTimerOverride >= 0f ? driver.driverUpdateTimerOverride : 0.2f;
                if (driver) driver.timesSelected++;
            }
            Drive();
        }

        /// <summary>
        /// In this stub filterByLoS is ignored, so enemies are found through walls; the game's
        /// BaseAI hands it to its enemy search as a line-of-sight filter.
        /// </summary>
        public HurtBox FindEnemyHurtBox(float maxDistance, bool full360Vision, bool filterByLoS)
        {
            TeamIndex myTeam = body && body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            HurtBox best = null;
            float bestSqr = maxDistance * maxDistance;
            foreach (CharacterBody other in CharacterBody.readOnlyInstancesList)
            {
                if (!other || other == body || !other.healthComponent || !other.healthComponent.alive || !other.teamComponent) continue;
                if (other.teamComponent.teamIndex == myTeam || (ignoreFliers && other.isFlying)) continue;
                float sqr = (other.corePosition - body.corePosition).sqrMagnitude;
                if (sqr > bestSqr || !other.mainHurtBox) continue;
                if (!full360Vision && Vector3.Dot(body.inputBank ? body.inputBank.aimDirection : bodyTransform.forward, other.corePosition - body.corePosition) < 0f) continue;
                bestSqr = sqr;
                best = other.mainHurtBox;
            }
            return best;
        }

        public void OnBodyDamaged(DamageReport damageReport)
        {
            if (!damageReport.attackerBody || damageReport.attackerBody == body) return;
            if (neverRetaliateFriendlies && damageReport.attackerBody.teamComponent && body && body.teamComponent && damageReport.attackerBody.teamComponent.teamIndex == body.teamComponent.teamIndex) return;
            if (currentEnemy.gameObject && enemyAttention > 0f) return;
            currentEnemy.gameObject = damageReport.attackerBody.gameObject;
            enemyAttention = enemyAttentionDuration;
        }

        public void OnServerDamageDealt(DamageReport damageReport)
        {
            if (damageReport.victimBody && !currentEnemy.gameObject) currentEnemy.gameObject = damageReport.victimBody.gameObject;
        }

        public bool GameObjectPassesSkillDriverFilters(Target target, AISkillDriver skillDriver, out float separationSqrMagnitude)
        {
            separationSqrMagnitude = 0f;
            if (!target.gameObject) return false;
            if (skillDriver.selectionRequiresTargetNonFlier && target.characterBody && target.characterBody.isFlying) return false;
            if (target.healthComponent)
            {
                float fraction = target.healthComponent.combinedHealthFraction;
                if (fraction < skillDriver.minTargetHealthFraction || fraction > skillDriver.maxTargetHealthFraction) return false;
            }
            target.GetBullseyePosition(out Vector3 position);
            separationSqrMagnitude = (position - body.corePosition).sqrMagnitude;
            return separationSqrMagnitude >= skillDriver.minDistanceSqr && separationSqrMagnitude <= skillDriver.maxDistanceSqr;
        }

        /// <summary>
        /// Selection here never checks selectionRequiresTargetLoS, and NearestFriendlyInSkillRange
        /// falls back to currentEnemy, whereas the game's BaseAI tests line of sight and searches
        /// for a nearby ally.
        /// </summary>
        public SkillDriverEvaluation EvaluateSkillDrivers()
        {
            float ownHealth = bodyHealthComponent.combinedHealthFraction;
            foreach (AISkillDriver driver in skillDrivers)
            {
                if (!driver || !driver.enabled) continue;
                if (driver.maxTimesSelected >= 0 && driver.timesSelected >= driver.maxTimesSelected) continue;
                if (ownHealth < driver.minUserHealthFraction || ownHealth > driver.maxUserHealthFraction) continue;
                if (driver.requireSkillReady && driver.skillSlot != SkillSlot.None)
                {
                    GenericSkill skill = body.skillLocator ? body.skillLocator.GetSkill(driver.skillSlot) : null;
                    if (!skill || !skill.IsReady()) continue;
                }
                Target target = driver.moveTargetType == AISkillDriver.TargetType.CurrentLeader ? leader
                    : driver.moveTargetType == AISkillDriver.TargetType.Custom ? customTarget : currentEnemy;
                if (!GameObjectPassesSkillDriverFilters(target, driver, out float separation)) continue;
                // The aim target is always the move target in this stub; in the game the driver's
                // aimType chooses what the body aims at.
                return new SkillDriverEvaluation { dominantSkillDriver = driver, target = target, aimTarget = target, separationSqrMagnitude = separation };
            }
            return new SkillDriverEvaluation { target = currentEnemy, aimTarget = currentEnemy };
        }

        private void Drive()
        {
            if (!bodyInputBank) return;
            AISkillDriver driver = skillDriverEvaluation.dominantSkillDriver;
            Target target = skillDriverEvaluation.target ?? currentEnemy;
            Vector3 move = Vector3.zero;
            if (target.GetBullseyePosition(out Vector3 targetPosition))
            {
                Vector3 toTarget = targetPosition - body.corePosition;
                AISkillDriver.MovementType movement = driver ? driver.movementType : AISkillDriver.MovementType.ChaseMoveTarget;
                localNavigator.targetPosition = movement == AISkillDriver.MovementType.FleeMoveTarget ? body.corePosition - toTarget : targetPosition;
                localNavigator.Update(body.corePosition);
                move = movement == AISkillDriver.MovementType.Stop ? Vector3.zero
                    : movement == AISkillDriver.MovementType.StrafeMovetarget ? Vector3.Cross(Vector3.up, toTarget).normalized
                    : localNavigator.moveVector;
                if (toTarget.sqrMagnitude > 1e-6f && (!driver || driver.aimType != AISkillDriver.AimType.None)) bodyInputBank.aimDirection = toTarget.normalized;
            }
            else if (goalPosition.HasValue)
            {
                localNavigator.targetPosition = goalPosition.Value;
                localNavigator.Update(body.corePosition);
                move = localNavigator.moveVector;
            }
            bodyInputBank.moveVector = move * (driver ? driver.moveInputScale : 1f);
            // activationRequiresAimConfirmation is never read in this stub, so buttons are pressed
            // before the aim has settled; the game's BaseAI holds the press until aim is
            // confirmed.
            bool press = driver && driver.buttonPressType != AISkillDriver.ButtonPressType.Abstain;
            if (press && driver.buttonPressType == AISkillDriver.ButtonPressType.TapContinuous && Time.frameCount % 2 == 1) press = false;
            bodyInputBank.skill1.PushState(press && driver.skillSlot == SkillSlot.Primary);
            bodyInputBank.skill2.PushState(press && driver.skillSlot == SkillSlot.Secondary);
            bodyInputBank.skill3.PushState(press && driver.skillSlot == SkillSlot.Utility);
            bodyInputBank.skill4.PushState(press && driver.skillSlot == SkillSlot.Special);
            bodyInputBank.sprint.PushState(driver && driver.shouldSprint);
        }
    }
}
