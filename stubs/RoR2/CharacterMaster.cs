// Stand-in for RoR2 (absent here): CharacterMaster, the persistent "player or AI" that owns an inventory and spawns bodies.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class CharacterMaster : NetworkBehaviour
    {
        public struct SpawnBodyArgs
        {
            public Vector3 spawnPointPosition;
            public Quaternion spawnPointRotation;
        }

        public struct RespawnArgs
        {
            public SpawnBodyArgs spawnBodyArgs;
            public bool wasRevivedMidStage;
        }

        private static readonly List<CharacterMaster> instancesList = new List<CharacterMaster>();
        public static readonly ReadOnlyCollection<CharacterMaster> readOnlyInstancesList = new ReadOnlyCollection<CharacterMaster>(instancesList);
        public static event Action<CharacterMaster> onStartGlobal;
        public static event Action<CharacterMaster> onCharacterMasterDiscovered;
        public static event Action<CharacterMaster> onCharacterMasterLost;
        public event Action<CharacterBody> onBodyStart;
        public event Action<CharacterBody> onBodyDeath;
        public event Action onBodyDestroyed;

        public GameObject bodyPrefab;
        public bool spawnOnStart;
        public bool destroyOnBodyDeath = true;
        public bool isBoss;
        private bool _godMode;
        public bool godMode
        {
            get => _godMode;
            set { _godMode = value; var b = GetBody(); if (b && b.healthComponent) b.healthComponent.godMode = value; }
        }
        public uint money;
        public float luck;
        public bool lostBodyToDeath;
        private TeamIndex _teamIndex = TeamIndex.Neutral;
        private GameObject bodyInstanceObject;
        public readonly List<DeployableInfo> deployablesList = new List<DeployableInfo>();
        private float deathAndOutOfLivesAge = -1f;

        public TeamIndex teamIndex
        {
            get => _teamIndex;
            set { _teamIndex = value; var b = GetBody(); if (b && b.teamComponent) b.teamComponent.teamIndex = value; }
        }
        public Inventory inventory { get; private set; }
        public MinionOwnership minionOwnership { get; private set; }
        public PlayerCharacterMasterController playerCharacterMasterController { get; private set; }
        public bool hasBody => bodyInstanceObject;
        public CharacterBody GetBody() => bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;
        public GameObject GetBodyObject() => bodyInstanceObject;

        private void Awake()
        {
            inventory = GetComponent<Inventory>();
            minionOwnership = GetComponent<MinionOwnership>();
            playerCharacterMasterController = GetComponent<PlayerCharacterMasterController>();
            onCharacterMasterDiscovered?.Invoke(this);
        }

        private void OnEnable() { if (!instancesList.Contains(this)) instancesList.Add(this); }
        private void OnDisable() { instancesList.Remove(this); }
        private void OnDestroy() { instancesList.Remove(this); onCharacterMasterLost?.Invoke(this); }

        private void Start()
        {
            if (!inventory) inventory = GetComponent<Inventory>();
            if (!playerCharacterMasterController) playerCharacterMasterController = GetComponent<PlayerCharacterMasterController>();
            onStartGlobal?.Invoke(this);
            if (spawnOnStart && !hasBody) SpawnBody(transform.position, transform.rotation);
        }

        private void FixedUpdate()
        {
            if (deathAndOutOfLivesAge >= 0f) deathAndOutOfLivesAge += Time.fixedDeltaTime;
        }

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (!bodyPrefab) return null;
            if (bodyInstanceObject) DestroyBody();
            var bodyObject = UnityEngine.Object.Instantiate(bodyPrefab, position, rotation);
            TransferToBody(bodyObject);
            return bodyObject.GetComponent<CharacterBody>();
        }

        public CharacterBody SpawnBody(SpawnBodyArgs args) => SpawnBody(args.spawnPointPosition, args.spawnPointRotation);

        private void TransferToBody(GameObject bodyObject)
        {
            bodyInstanceObject = bodyObject;
            lostBodyToDeath = false;
            deathAndOutOfLivesAge = -1f;
            var body = bodyObject.GetComponent<CharacterBody>();
            if (body)
            {
                body.masterObject = gameObject;
                if (body.teamComponent) body.teamComponent.teamIndex = _teamIndex;
                else { var tc = bodyObject.GetComponent<TeamComponent>(); if (tc) tc.teamIndex = _teamIndex; }
                body.statsDirty = true;
                if (_godMode && body.healthComponent) body.healthComponent.godMode = true;
            }
        }

        public void OnBodyStart(CharacterBody body)
        {
            if (!inventory) inventory = GetComponent<Inventory>();
            body.OnInventoryChanged();
            onBodyStart?.Invoke(body);
        }

        public CharacterBody Respawn(Vector3 footPosition, Quaternion rotation, bool wasRevivedMidStage = false)
            => On.RoR2.CharacterMaster.Chain_Respawn_Vector3_Quaternion_bool((s, p, r, w) => s.RespawnBody(p, r, w))(this, footPosition, rotation, wasRevivedMidStage);

        public CharacterBody Respawn(ref RespawnArgs args)
            => Respawn(args.spawnBodyArgs.spawnPointPosition, args.spawnBodyArgs.spawnPointRotation, args.wasRevivedMidStage);

        private CharacterBody RespawnBody(Vector3 footPosition, Quaternion rotation, bool wasRevivedMidStage)
        {
            DestroyBody();
            return SpawnBody(footPosition, rotation);
        }

        public void DestroyBody()
        {
            if (!bodyInstanceObject) return;
            UnityEngine.Object.Destroy(bodyInstanceObject);
            bodyInstanceObject = null;
            onBodyDestroyed?.Invoke();
        }

        public void TrueKill() => TrueKill(null, null, DamageTypeCombo.Generic);

        public void TrueKill(GameObject killerOverride, GameObject inflictorOverride = null, DamageTypeCombo damageTypeOverride = default)
            => On.RoR2.CharacterMaster.Chain_TrueKill_GameObject_GameObject_DamageTypeCombo((s, k, i, d) => s.TrueKillBody(k, i, d))(this, killerOverride, inflictorOverride, damageTypeOverride);

        private void TrueKillBody(GameObject killerOverride, GameObject inflictorOverride, DamageTypeCombo damageTypeOverride)
        {
            var body = GetBody();
            if (body && body.healthComponent) body.healthComponent.Suicide(killerOverride, inflictorOverride, damageTypeOverride);
            deathAndOutOfLivesAge = 0f;
            if (destroyOnBodyDeath && !playerCharacterMasterController) UnityEngine.Object.Destroy(gameObject, 1f);
        }

        /// <summary>
        /// This stub never checks the inventory for an extra life before treating the death as
        /// final; in the game, the master can use up such an item at this point and schedule a
        /// respawn.
        /// </summary>
        public void OnBodyDeath(CharacterBody body)
        {
            if (body && body.gameObject != bodyInstanceObject) return;
            lostBodyToDeath = true;
            deathAndOutOfLivesAge = 0f;
            onBodyDeath?.Invoke(body);
            if (destroyOnBodyDeath && !playerCharacterMasterController) UnityEngine.Object.Destroy(gameObject, 1f);
        }

        public void AddDeployable(Deployable deployable, DeployableSlot slot)
        {
            deployable.ownerMaster = this;
            deployablesList.Add(new DeployableInfo { deployable = deployable, slot = slot });
            int limit = GetDeployableSameSlotLimit(slot);
            while (GetDeployableCount(slot) > limit)
            {
                int oldest = deployablesList.FindIndex(d => d.slot == slot);
                var removed = deployablesList[oldest].deployable;
                deployablesList.RemoveAt(oldest);
                if (removed)
                {
                    removed.ownerMaster = null;
                    removed.onUndeploy?.Invoke();
                }
            }
        }

        public void RemoveDeployable(Deployable deployable) => deployablesList.RemoveAll(d => d.deployable == deployable);
        public int GetDeployableCount(DeployableSlot slot) { int n = 0; foreach (var d in deployablesList) if (d.slot == slot) n++; return n; }
        public int GetDeployableSameSlotLimit(DeployableSlot slot)
        {
            switch (slot)
            {
                case DeployableSlot.EngiMine: return 4;
                case DeployableSlot.EngiTurret: return 2;
                case DeployableSlot.DroneWeaponsDrone:
                case DeployableSlot.MinorConstructOnKill: return Math.Max(1, inventory ? inventory.GetItemCountEffective(DLC1Content.Items.DroneWeapons) : 1);
                default: return 1;
            }
        }
        public bool IsDeployableLimited(DeployableSlot slot) => GetDeployableCount(slot) >= GetDeployableSameSlotLimit(slot);
    }
}
