// Stand-in for RoR2 (absent here): CharacterBody, a character's stats, buffs, level and links to its parts.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class CharacterBody : NetworkBehaviour
    {
        [Flags]
        public enum BodyFlags : uint
        {
            None = 0, IgnoreFallDamage = 1, Mechanical = 2, Masterless = 4, ImmuneToGoo = 8, SprintAnyDirection = 16, ResistantToAOE = 32,
            HasBackstabPassive = 64, HasBackstabImmunity = 128, OverheatImmune = 256, Void = 512, ImmuneToExecutes = 1024, IgnoreItemUpdates = 2048,
            Devotion = 4096, IgnoreKnockback = 8192, ImmuneToVoidDeath = 16384, ImmuneToLava = 32768, Buddha = 65536
        }

        public struct TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
            public float totalDuration;
        }

        private static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = new ReadOnlyCollection<CharacterBody>(instancesList);
        public static event Action<CharacterBody> onBodyAwakeGlobal;
        public static event Action<CharacterBody> onBodyStartGlobal;
        public static event Action<CharacterBody> onBodyDestroyGlobal;
        public static event Action<CharacterBody> onBodyInventoryChangedGlobal;
        public event Action onInventoryChanged;

        public string baseNameToken;
        public string subtitleNameToken;
        public BodyFlags bodyFlags;
        public BodyIndex bodyIndex = BodyIndex.None;
        public Texture portraitIcon;
        public Color bodyColor = Color.clear;
        public HullClassification hullClassification;
        public GameObject preferredPodPrefab;
        public SerializableEntityStateType preferredInitialStateType;
        public Transform aimOriginTransform;
        public Transform coreTransform;
        public GameObject masterObject;
        public bool isChampion;
        public bool isElite;
        public bool alwaysAim;
        public bool disablingHurtBoxes;
        public bool limitCooldown;
        public float minCooldownCoefficient;
        public int suspendKeyItemInputCount;
        public int suspendEquipmentInputCount;
        public float outOfCombatStopwatch;
        public float outOfDangerStopwatch;
        public int multiKillCount;
        public float multiKillTimer;
        public int killCountServer;
        public float aimTimer;
        public bool statsDirty = true;
        public bool[] bodyHandlingOverrides;

        public float baseMaxHealth = 100f, baseRegen = 1f, baseMaxShield, baseMoveSpeed = 7f, baseAcceleration = 80f, baseJumpPower = 15f,
            baseDamage = 12f, baseAttackSpeed = 1f, baseCrit = 1f, baseArmor, baseVisionDistance = float.PositiveInfinity;
        public int baseJumpCount = 1;
        public float sprintingSpeedMultiplier = 1.45f;
        public float levelMaxHealth = 30f, levelRegen = 0.2f, levelMaxShield, levelMoveSpeed, levelJumpPower, levelDamage = 2.4f,
            levelAttackSpeed, levelCrit, levelArmor;

        public float maxHealth { get; set; }
        public float regen { get; set; }
        public float maxShield { get; set; }
        public float maxBarrier { get; set; }
        public float barrierDecayRate { get; set; }
        public float moveSpeed { get; set; }
        public float acceleration { get; set; }
        public float jumpPower { get; set; }
        public int maxJumpCount { get; set; }
        public float maxJumpHeight { get; set; }
        public float damage { get; set; }
        public float attackSpeed { get; set; }
        public float crit { get; set; }
        public float armor { get; set; }
        public float cursePenalty { get; set; } = 1f;
        public float visionDistance { get; set; }
        public float level { get; private set; } = 1f;
        public float experience { get; private set; }

        private int[] buffs = Array.Empty<int>();
        private readonly List<BuffIndex> activeBuffs = new List<BuffIndex>();
        public readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();
        private bool sprinting;

        public CharacterMaster master => masterObject ? masterObject.GetComponent<CharacterMaster>() : null;
        public Inventory inventory { get { var m = master; return m ? m.inventory : null; } }
        public HealthComponent healthComponent { get; private set; }
        public SkillLocator skillLocator { get; private set; }
        public InputBankTest inputBank { get; private set; }
        public CharacterMotor characterMotor { get; private set; }
        public CharacterDirection characterDirection { get; private set; }
        public ModelLocator modelLocator { get; private set; }
        public TeamComponent teamComponent { get; private set; }
        public NetworkIdentity networkIdentity { get; private set; }
        public EquipmentSlot equipmentSlot { get; private set; }
        public HurtBoxGroup hurtBoxGroup { get; private set; }
        public HurtBox mainHurtBox { get; private set; }
        public BuffIndex[] activeBuffsList => activeBuffs.ToArray();
        public bool isPlayerControlled { get { var m = master; return m && m.playerCharacterMasterController; } }
        public bool hasEffectiveAuthority => Util.HasEffectiveAuthority(gameObject);
        public bool isSprinting { get => sprinting; set { if (sprinting != value) { sprinting = value; statsDirty = true; } } }
        public bool outOfCombat => outOfCombatStopwatch >= 5f;
        public bool outOfDanger => outOfDangerStopwatch >= 7f;
        public bool isBoss => master && master.isBoss;
        public bool isFlying => characterMotor && characterMotor.isFlying;
        public bool isFlier => !characterMotor || characterMotor.isFlying;
        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position;
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : corePosition;
        public Vector3 footPosition { get { var c = GetComponent<CapsuleCollider>(); return transform.position + Vector3.down * (c ? c.height * 0.5f * transform.lossyScale.y : 0f); } }
        public float radius { get { var c = GetComponent<CapsuleCollider>(); return c ? c.radius * transform.lossyScale.x : 1f; } }
        public float invCurrentScale { get { float s = transform.lossyScale.y; return s != 0f ? 1f / s : 1f; } }
        public TeamIndex teamIndex => teamComponent ? teamComponent.teamIndex : TeamIndex.None;
        public string baseName => name;

        private void Awake()
        {
            healthComponent = GetComponent<HealthComponent>();
            skillLocator = GetComponent<SkillLocator>();
            inputBank = GetComponent<InputBankTest>();
            characterMotor = GetComponent<CharacterMotor>();
            characterDirection = GetComponent<CharacterDirection>();
            modelLocator = GetComponent<ModelLocator>();
            teamComponent = GetComponent<TeamComponent>();
            networkIdentity = GetComponent<NetworkIdentity>();
            equipmentSlot = GetComponent<EquipmentSlot>();
            if (modelLocator && modelLocator.modelTransform)
            {
                hurtBoxGroup = modelLocator.modelTransform.GetComponent<HurtBoxGroup>();
                if (hurtBoxGroup) mainHurtBox = hurtBoxGroup.mainHurtBox;
            }
            if (bodyIndex == BodyIndex.None) bodyIndex = BodyCatalog.FindBodyIndex(gameObject);
            onBodyAwakeGlobal?.Invoke(this);
        }

        private void OnEnable() { if (!instancesList.Contains(this)) instancesList.Add(this); }
        private void OnDisable() { instancesList.Remove(this); }

        private void Start()
        {
            GlobalEventManager.EnsureInstance();
            RecalculateStats();
            if (healthComponent) healthComponent.StandInFill();
            var m = master;
            if (m) m.OnBodyStart(this);
            onBodyStartGlobal?.Invoke(this);
        }

        private void OnDestroy()
        {
            instancesList.Remove(this);
            onBodyDestroyGlobal?.Invoke(this);
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            outOfCombatStopwatch += dt;
            outOfDangerStopwatch += dt;
            if (aimTimer > 0f) aimTimer -= dt;
            if (multiKillTimer > 0f && (multiKillTimer -= dt) <= 0f) multiKillCount = 0;
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                var tb = timedBuffs[i];
                tb.timer -= dt;
                if (tb.timer <= 0f) { timedBuffs.RemoveAt(i); RemoveBuff(tb.buffIndex); }
                else timedBuffs[i] = tb;
            }
            float newLevel = StandInLevel();
            if (newLevel != level) statsDirty = true;
            if (statsDirty) RecalculateStats();
        }

        private float StandInLevel()
        {
            return teamComponent && teamComponent.teamIndex >= 0 ? Mathf.Max(1f, TeamManager.instance.GetTeamLevel(teamComponent.teamIndex)) : 1f;
        }

        public void MarkAllStatsDirty() => statsDirty = true;

        public void RecalculateStats() => On.RoR2.CharacterBody.Chain_RecalculateStats(s => s.RecalculateStatsBody())(this);

        private void RecalculateStatsBody()
        {
            statsDirty = false;
            level = StandInLevel();
            experience = teamComponent && teamComponent.teamIndex >= 0 ? TeamManager.instance.GetTeamExperience(teamComponent.teamIndex) : 0f;
            float lv = level - 1f;
            var args = R2API.RecalculateStatsAPI.StandInCollect(this);

            float oldMaxHealth = maxHealth, oldMaxShield = maxShield;
            cursePenalty = 1f + 0.01f * GetBuffCount(RoR2Content.Buffs.PermanentCurse);
            // Besides level and curse, only R2API arguments add health here. RoR2 itself also adds
            // 25 for each Bison Steak held.
            maxHealth = Mathf.Max(1f, (baseMaxHealth + levelMaxHealth * lv + args.baseHealthAdd + args.levelHealthAdd * lv) * (1f + args.healthMultAdd) / cursePenalty);
            maxShield = Mathf.Max(0f, (baseMaxShield + levelMaxShield * lv) / cursePenalty);
            maxBarrier = maxHealth + maxShield;
            barrierDecayRate = maxBarrier / 30f;
            regen = baseRegen + levelRegen * lv;

            float speedReduction = 1f;
            if (HasBuff(RoR2Content.Buffs.Cripple)) speedReduction += 0.5f;
            if (HasBuff(RoR2Content.Buffs.Slow50)) speedReduction += 0.5f;
            speedReduction += 0.05f * GetBuffCount(RoR2Content.Buffs.BeetleJuice);
            // Items change speed here only through R2API arguments. RoR2 also adds 14% for each
            // Paul's Goat Hoof, which this stub leaves out.
            moveSpeed = (baseMoveSpeed + levelMoveSpeed * lv) * (1f + args.moveSpeedMultAdd) / speedReduction;
            if (isSprinting) moveSpeed *= sprintingSpeedMultiplier;
            acceleration = baseMoveSpeed > 0f ? baseAcceleration * moveSpeed / baseMoveSpeed : baseAcceleration;
            jumpPower = baseJumpPower + levelJumpPower * lv;
            // Jump count here is the base value only. RoR2 adds one jump for each Hopoo Feather
            // held.
            maxJumpCount = baseJumpCount;
            maxJumpHeight = jumpPower * jumpPower / (2f * Mathf.Abs(Physics.gravity.y != 0f ? Physics.gravity.y : -30f));

            damage = baseDamage + levelDamage * lv;
            if (HasBuff(RoR2Content.Buffs.Weak)) damage *= 0.6f;
            // The built-in slows multiply, as the plug-in's fallback table of them takes them (the only account of them here):
            // Light Flux Pauldron, Beetle Juice, the DLC3 slow and Tonic Affliction.
            float slows = (1f - 0.05f * GetBuffCount(RoR2Content.Buffs.BeetleJuice)) / (1f + (inventory ? inventory.GetItemCountEffective(DLC1Content.Items.HalfAttackSpeedHalfCooldowns) : 0));
            if (HasBuff(DLC3Content.Buffs.TransferDebuffOnHit)) slows *= 0.7f * Mathf.Pow(0.9f, Mathf.Max((inventory ? inventory.GetItemCountEffective(DLC3Content.Items.TransferDebuffOnHit) : 0) - 1, 0));
            if (!HasBuff(RoR2Content.Buffs.TonicBuff)) slows *= Mathf.Pow(0.95f, inventory ? inventory.GetItemCountEffective(RoR2Content.Items.TonicAffliction) : 0);
            attackSpeed = (baseAttackSpeed + levelAttackSpeed * lv + args.baseAttackSpeedAdd + args.levelAttackSpeedAdd * lv)
                * (1f + args.attackSpeedMultAdd + 0.15f * (inventory ? inventory.GetItemCountEffective(RoR2Content.Items.Syringe) : 0)) * args.attackSpeedTotalMult * slows / (1f + args.attackSpeedReductionMultAdd);
            // Crit here comes from base and level only. RoR2 adds 10 for each Lens-Maker's Glasses
            // held.
            crit = baseCrit + levelCrit * lv;
            armor = baseArmor + levelArmor * lv + args.armorAdd;
            if (HasBuff(RoR2Content.Buffs.Cripple)) armor -= 20f;
            if (HasBuff(RoR2Content.Buffs.Weak)) armor -= 30f;
            if (HasBuff(RoR2Content.Buffs.Pulverized)) armor -= 60f;
            visionDistance = baseVisionDistance;

            if (healthComponent) healthComponent.StandInStatsChanged(oldMaxHealth, oldMaxShield);
        }

        public bool RollCrit() => Util.CheckRoll(crit, master);

        public string GetDisplayName() => Language.GetString(baseNameToken);
        public bool IsGhost() => inventory && inventory.GetItemCountEffective(RoR2Content.Items.Ghost) > 0;
        public void SetAimTimer(float duration) => aimTimer = duration;
        public void OnTakeDamageServer(DamageReport damageReport) { outOfCombatStopwatch = 0f; outOfDangerStopwatch = 0f; }
        public void OnDamageDealt() => outOfCombatStopwatch = 0f;

        public bool CheckHandlingConfig(BodyHandlingOption option, bool defaultOption)
            => bodyHandlingOverrides != null && (int)option < bodyHandlingOverrides.Length ? bodyHandlingOverrides[(int)option] : defaultOption;

        public void AddMultiKill(int kills)
        {
            multiKillTimer = 1f;
            multiKillCount += kills;
        }

        public void OnKilledOtherServer(DamageReport damageReport)
            => On.RoR2.CharacterBody.Chain_OnKilledOtherServer((s, r) => s.OnKilledOtherServerBody(r))(this, damageReport);

        private void OnKilledOtherServerBody(DamageReport damageReport)
        {
            killCountServer++;
            AddMultiKill(1);
        }

        public void OnInventoryChanged() => On.RoR2.CharacterBody.Chain_OnInventoryChanged(s => s.OnInventoryChangedBody())(this);

        private void OnInventoryChangedBody()
        {
            statsDirty = true;
            // Only the special slot is checked here. RoR2 runs the same check for the primary,
            // secondary and utility lunar replacement items too.
            if (skillLocator && skillLocator.special && inventory) ReplaceSkillIfItemPresent(skillLocator.special, RoR2Content.Items.LunarSpecialReplacement.itemIndex, CommonAssets.lunarSpecialReplacementSkillDef);
            RecalculateStats();
            if (healthComponent) healthComponent.OnInventoryChanged();
            onInventoryChanged?.Invoke();
            onBodyInventoryChangedGlobal?.Invoke(this);
        }

        // A lunar replacement item overrides the slot with its skill while it is held (Essence of Heresy: Ruin on the special).
        private void ReplaceSkillIfItemPresent(GenericSkill skill, ItemIndex itemIndex, Skills.SkillDef skillDef)
        {
            if (inventory.GetItemCountEffective(itemIndex) > 0) skill.SetSkillOverride(this, skillDef, GenericSkill.SkillOverridePriority.Replacement);
            else skill.UnsetSkillOverride(this, skillDef, GenericSkill.SkillOverridePriority.Replacement);
        }

        private void EnsureBuffArray()
        {
            if (buffs.Length < BuffCatalog.buffCount) Array.Resize(ref buffs, BuffCatalog.buffCount);
        }

        public int GetBuffCount(BuffIndex buffType)
        {
            EnsureBuffArray();
            return buffType >= 0 && (int)buffType < buffs.Length ? buffs[(int)buffType] : 0;
        }
        public int GetBuffCount(BuffDef buffDef) => buffDef ? GetBuffCount(buffDef.buffIndex) : 0;
        public bool HasBuff(BuffIndex buffType) => GetBuffCount(buffType) > 0;
        public bool HasBuff(BuffDef buffDef) => buffDef && HasBuff(buffDef.buffIndex);

        /// <summary>
        /// In this stub any peer may change buff counts, and timed buffs tick on every peer. In
        /// RoR2 buff changes are server-only, and such a call on a client logs a warning and does
        /// nothing.
        /// </summary>
        public void SetBuffCount(BuffIndex buffType, int newCount)
            => On.RoR2.CharacterBody.Chain_SetBuffCount((s, b, n) => s.SetBuffCountBody(b, n))(this, buffType, newCount);

        private void SetBuffCountBody(BuffIndex buffType, int newCount)
        {
            EnsureBuffArray();
            if (buffType < 0 || (int)buffType >= buffs.Length) return;
            newCount = Mathf.Max(0, newCount);
            int old = buffs[(int)buffType];
            if (old == newCount) return;
            buffs[(int)buffType] = newCount;
            if (old == 0) activeBuffs.Add(buffType);
            else if (newCount == 0) activeBuffs.Remove(buffType);
            statsDirty = true;
        }

        public void AddBuff(BuffIndex buffType)
        {
            var def = BuffCatalog.GetBuffDef(buffType);
            if (!def) return;
            int count = GetBuffCount(buffType);
            if (!def.canStack && count > 0) return;
            SetBuffCount(buffType, count + 1);
        }
        public void AddBuff(BuffDef buffDef) { if (buffDef) AddBuff(buffDef.buffIndex); }
        public void RemoveBuff(BuffIndex buffType) { int c = GetBuffCount(buffType); if (c > 0) SetBuffCount(buffType, c - 1); }
        public void RemoveBuff(BuffDef buffDef) { if (buffDef) RemoveBuff(buffDef.buffIndex); }

        public void AddTimedBuff(BuffDef buffDef, float duration) { if (buffDef) AddTimedBuff(buffDef.buffIndex, duration); }
        public void AddTimedBuff(BuffIndex buffType, float duration)
        {
            var def = BuffCatalog.GetBuffDef(buffType);
            if (!def) return;
            if (def.isDebuff && RoR2.Items.ImmuneToDebuffBehavior.OverrideDebuff(def, this)) return;
            if (!def.canStack)
            {
                for (int i = 0; i < timedBuffs.Count; i++)
                    if (timedBuffs[i].buffIndex == buffType)
                    {
                        var tb = timedBuffs[i];
                        tb.timer = Mathf.Max(tb.timer, duration);
                        tb.totalDuration = Mathf.Max(tb.totalDuration, duration);
                        timedBuffs[i] = tb;
                        return;
                    }
                if (HasBuff(buffType)) return;
            }
            timedBuffs.Add(new TimedBuff { buffIndex = buffType, timer = duration, totalDuration = duration });
            AddBuff(buffType);
        }
        public void AddTimedBuff(BuffDef buffDef, float duration, int maxStacks)
        {
            if (!buffDef) return;
            if (GetBuffCount(buffDef) >= maxStacks) RemoveOldestTimedBuff(buffDef.buffIndex);
            AddTimedBuff(buffDef.buffIndex, duration);
        }

        public void RemoveOldestTimedBuff(BuffIndex buffType)
        {
            int oldest = -1;
            for (int i = 0; i < timedBuffs.Count; i++)
                if (timedBuffs[i].buffIndex == buffType && (oldest < 0 || timedBuffs[i].timer < timedBuffs[oldest].timer)) oldest = i;
            if (oldest < 0) return;
            timedBuffs.RemoveAt(oldest);
            RemoveBuff(buffType);
        }
        public void RemoveOldestTimedBuff(BuffDef buffDef) { if (buffDef) RemoveOldestTimedBuff(buffDef.buffIndex); }

        public void ClearTimedBuffs(BuffIndex buffType)
        {
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
                if (timedBuffs[i].buffIndex == buffType) { timedBuffs.RemoveAt(i); RemoveBuff(buffType); }
        }
        public void ClearTimedBuffs(BuffDef buffDef) { if (buffDef) ClearTimedBuffs(buffDef.buffIndex); }
    }
}
