// Stand-in for RoR2 (absent here): CombatDirector, which spends credits on monster cards and spawns them near players (Spawn(SpawnArgs) is hookable).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class CombatDirector : MonoBehaviour
    {
        public partial class SpawnArgs
        {
            public SpawnCard spawnCard;
            public DirectorPlacementRule placementRule;
            public bool preventOverhead;
            public Transform spawnTarget;
        }

        public TeamIndex teamIndex = TeamIndex.Monster;
        public CombatSquad combatSquad;
        public float monsterCredit;
        public float creditMultiplier = 1f;
        public float minSpawnRange;
        public float maxSpawnRange = 60f;
        public bool ignoreTeamSizeLimit;
        public Xoroshiro128Plus rng;
        public readonly List<SpawnCard> standInCards = new List<SpawnCard>();
        public GameObject currentSpawnTarget;
        public event Action<GameObject> onSpawnedServer;
        private float spawnTimer;

        private void Awake() => rng = new Xoroshiro128Plus(Run.instance ? Run.instance.spawnRng.nextUlong : (ulong)DateTime.UtcNow.Ticks);

        private void FixedUpdate()
        {
            if (Run.instance) monsterCredit += creditMultiplier * 0.75f * (1f + 0.4f * Run.instance.compensatedDifficultyCoefficient) * Time.fixedDeltaTime;
            spawnTimer -= Time.fixedDeltaTime;
            if (spawnTimer > 0f || standInCards.Count == 0) return;
            // This stub picks the next card uniformly from standInCards after a fixed 4.5 to 9
            // second wait, while the game's director picks from weighted monster card selections
            // and spawns in waves.
            spawnTimer = rng.RangeFloat(4.5f, 9f);
            SpawnCard card = rng.NextElementUniform(standInCards);
            if (!card || card.directorCreditCost > monsterCredit) return;
            GameObject target = currentSpawnTarget;
            if (!target && PlayerCharacterMasterController.instances.Count > 0)
            {
                CharacterBody body = PlayerCharacterMasterController.instances[rng.RangeInt(0, PlayerCharacterMasterController.instances.Count)].body;
                target = body ? body.gameObject : null;
            }
            if (!target) return;
            var args = new SpawnArgs
            {
                spawnCard = card,
                spawnTarget = target.transform,
                placementRule = new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Approximate, spawnOnTarget = target.transform, minDistance = minSpawnRange, maxDistance = maxSpawnRange }
            };
            if (Spawn(args)) monsterCredit -= card.directorCreditCost;
        }

        public bool Spawn(SpawnArgs spawnArgs) => On.RoR2.CombatDirector.Chain_Spawn_SpawnArgs((s, a) => s.SpawnBody(a))(this, spawnArgs);

        private bool SpawnBody(SpawnArgs spawnArgs)
        {
            if (spawnArgs == null || !spawnArgs.spawnCard) return false;
            var request = new DirectorSpawnRequest(spawnArgs.spawnCard, spawnArgs.placementRule, rng)
            {
                teamIndexOverride = teamIndex,
                ignoreTeamMemberLimit = ignoreTeamSizeLimit
            };
            if (!DirectorCore.TryPlace(request, out Vector3 position)) return false;
            SpawnCard.SpawnResult result = spawnArgs.spawnCard.DoSpawn(position, Quaternion.identity, request);
            if (!result.success || !result.spawnedInstance) return false;
            CharacterMaster master = result.spawnedInstance.GetComponent<CharacterMaster>();
            if (master && combatSquad) combatSquad.AddMember(master);
            onSpawnedServer?.Invoke(result.spawnedInstance);
            return true;
        }
    }
}
