using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HG.Reflection;
using PhainonMod.Content;
using PhainonMod.Core;
using PhainonMod.Hooks;
using PhainonMod.Modules;
using PhainonMod.SkillStates.Khaslana;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Components
{
    /// <summary>
    /// Khaslana's Brace. While the guard holds, hits from enemies are reduced and
    /// banked as a share of his max health, which the slam turns into a damage
    /// multiplier. While armed, the server taunts the enemies inside a field around
    /// him and speeds up the enemy projectiles in it, and a tall hurtbox on the body
    /// root is presented. Hits taken while held or during the slam's windup play a
    /// hit sound, and the first one after a short delay plays a voice line.
    /// </summary>
    public class KhaslanaBrace : MonoBehaviour
    {
        internal const bool GuardUntilHit = true;
        internal const bool TauntEndsAtRelease = true;
        // How often the field is scanned while he holds.
        internal const float TauntInterval = 0.25f;
        // How long one scan's taunt buff lasts on each enemy.
        internal const float TauntBuffSeconds = 0.75f;
        internal const bool TauntLeavesFullAttention = true;
        internal const string HurtboxName = "BraceHurtbox";
        internal const float HurtboxHeight = 10000f;
        internal const float HitSoundInterval = 0.1f;
        internal const int MaxHitSounds = 3;
        internal const int HitSoundStealFadeMs = 100;
        private readonly uint[] hitSoundIds = new uint[MaxHitSounds];
        private int hitSoundNext;
        private float nextHitSound;
        private float windupUntil;
        private int hitsSeen;
        private int hitSoundsPlayed;
        private int hitsInsideInterval;
        private int hitsAfterRelease;
        private int dotTicks;
        internal const float HitVoiceAfterArm = 1.75f;
        private bool hitVoiced;
        // The voice line waits until this time after arming.
        private float hitVoiceFrom;
        private float releasedAt;
        private BraceFieldVisual fieldVisual;
        private CharacterBody body;
        private bool guarding;
        private float absorbed;
        private int hits;
        private float expiry;
        private bool selfToggling;       // OnDisable running from our own enabled write
        // The last hit seen by OnHit, read once by TryGetPreBraceDamage.
        private HealthComponent lastSelf;
        private DamageInfo lastInfo;
        private float lastDamage;
        private bool fieldUp;
        private bool fieldLogged;
        private float nextScan;
        private readonly Dictionary<CharacterBody, TauntEntry> taunted =
            new Dictionary<CharacterBody, TauntEntry>();
        private int tauntedNow;
        private int tauntedPeak;
        private bool tauntScourgePaid;
        private int tauntScourge;
        private int scanIndex;           // counts the scans, stamps the entries
        // Which targets the taunted enemies had switched to between scans.
        private readonly Dictionary<string, int> takers = new Dictionary<string, int>();
        private int targetsTaken;
        private int targetsDropped;
        private int aiCaught;            // distinct AIs in the field over the whole thing
        private int lapsedAtCatch;       // ...that had run attention out when they were put on
        private int otherMoveTargets;    // driver samples moving at something other than the current enemy
        private int takenLines;
        internal const int MaxTakenLines = 12;   // how many per-enemy lines get logged
        // Whoever was in the field when it went down, read again when the guard ends.
        private readonly List<KeyValuePair<CharacterBody, BaseAI>> released =
            new List<KeyValuePair<CharacterBody, BaseAI>>();

        // The hitbox (BraceHurtbox, on the body root in CreateHurtbox): active only
        // while the brace is armed.
        private HurtBox braceHurtBox;
        private CapsuleCollider braceCollider;

        public bool Armed { get; private set; }

        internal bool FieldUp => fieldUp;
        // Enemies drawn in right now.
        internal int TauntedNow => tauntedNow;
        internal int TauntedPeak => tauntedPeak;
        internal HurtBox BraceHurtBox => braceHurtBox;
        internal bool HitboxActive => braceCollider && braceCollider.gameObject.activeSelf;
        internal float HitboxWorldRadius => braceCollider ? braceCollider.radius * HorizontalScale(braceCollider.transform) : 0f;
        internal float HitboxWorldHeight => braceCollider ? braceCollider.height * Mathf.Abs(braceCollider.transform.lossyScale.y) : 0f;

        // How many braces are armed right now.
        internal static int ArmedCount { get; private set; }

        // Whether the brace button is held.
        public bool Pressed { get; private set; }

        // Move speed multiplier while armed.
        public float SpeedFactor => Armed ? Mathf.Clamp01(Config.soulscorchBraceMoveSpeed.Value) : 1f;

        public bool Guarding => guarding;

        private static readonly ConditionalWeakTable<CharacterBody, KhaslanaBrace> byBody =
            new ConditionalWeakTable<CharacterBody, KhaslanaBrace>();

        /// <summary>
        /// The cast skips Unity's destroyed-object check, so only a real null returns early. The
        /// weak table does not keep bodies alive.
        /// </summary>
        internal static KhaslanaBrace Find(CharacterBody body) => (object)body == null ? null :
            byBody.TryGetValue(body, out KhaslanaBrace b) ? b : null;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            if (body)
            {
                // ConditionalWeakTable.Add throws on a key that is already present, so any older
                // entry is removed first.
                byBody.Remove(body);
                byBody.Add(body, this);
            }

            var hb = transform.Find(HurtboxName);
            if (hb)
            {
                braceHurtBox = hb.GetComponent<HurtBox>();
                braceCollider = hb.GetComponent<CapsuleCollider>();
            }
            // Subscribed in every role. The hit sounds and voice are client-side, from damage
            // notifications.
            GlobalEventManager.onClientDamageNotified += OnClientDamageNotified;
        }

        // Hit sounds and the voice line for hits on this body while the brace is held
        // or during the slam's windup. Damage over time is only counted.
        private void OnClientDamageNotified(DamageDealtMessage message)
        {
            // Once he lets go, hits still play sounds until the slam's windup ends.
            bool guardHitWindow = !Pressed && Time.time < windupUntil;
            if (!Pressed && !guardHitWindow)
            {
                return;
            }
            if (message == null || message.victim != gameObject)
            {
                return;
            }

            // Damage-over-time ticks are counted but play nothing, and they do not use up the
            // sound interval.
            if ((message.damageType.damageType & DamageType.DoT) != 0)
            {
                dotTicks++;
                return;
            }

            hitsSeen++;
            if (guardHitWindow)
            {
                hitsAfterRelease++;
            }
            float nowTime = Time.time;
            // At most one hit sound every HitSoundInterval; the hits in between are only counted.
            if (nowTime < nextHitSound)
            {
                hitsInsideInterval++;
                return;
            }

            nextHitSound = nowTime + HitSoundInterval;
            // This is a ring of MaxHitSounds slots. The oldest sound is faded out before its slot
            // is reused, so at most three hit sounds overlap.
            PhainonSounds.Stop(hitSoundIds[hitSoundNext], HitSoundStealFadeMs);
            hitSoundIds[hitSoundNext] = PhainonSounds.Play("Play_Phainon_BraceHit", gameObject);
            hitSoundNext = (hitSoundNext + 1) % MaxHitSounds;
            hitSoundsPlayed++;

            // The voice line, once per hold: the first hit after hitVoiceFrom.
            if (Pressed && !hitVoiced && nowTime >= hitVoiceFrom)
            {
                hitVoiced = true;
                PhainonVoice.Skill(gameObject, VoiceCue.BraceHit);
            }
        }

        internal void EndWindup()
        {
            // With no windup pending this does nothing, so one hold's counts are not logged twice.
            if (windupUntil <= 0f)
            {
                return;
            }

            windupUntil = 0f;
            LogHitSounds();
        }
        private void LogHitSounds()
        {
            if (hitsSeen > 0 || dotTicks > 0)
            {
                Log.Info($"Brace: hit sounds: {hitSoundsPlayed} played for {hitsSeen} hits ({hitsInsideInterval} inside " +
                    $"{HitSoundInterval:0.##} s of the last sound; {hitsAfterRelease} of the hits after letting go); " +
                    $"{dotTicks} DoT ticks silent.");
            }
            // The counters restart after each report, so every log line covers a single hold or
            // windup.
            hitsSeen = 0;
            hitSoundsPlayed = 0;
            hitsInsideInterval = 0;
            hitsAfterRelease = 0;
            dotTicks = 0;
        }

        // Adds the inactive brace hurtbox to the body prefab's root.
        internal static string CreateHurtbox(GameObject bodyPrefab)
        {
            var loc = bodyPrefab.GetComponent<ModelLocator>();
            var intoModel = loc ? loc.modelTransform : null;
            var group = intoModel ? intoModel.GetComponent<HurtBoxGroup>() : null;
            if (!group && intoModel)
            {
                group = intoModel.GetComponentInChildren<HurtBoxGroup>(true);
            }

            var go = new GameObject(HurtboxName);
            // Parented to the body root rather than the model, and made inactive before components
            // are added, so the prefab carries it switched off.
            go.transform.SetParent(bodyPrefab.transform, false);
            go.SetActive(false);
            go.layer = LayerIndex.entityPrecise.intVal;
            var capsule = go.AddComponent<CapsuleCollider>();
            capsule.direction = 1;           // along Y
            capsule.center = Vector3.zero;
            capsule.radius = 1f;             // resized when the hitbox is presented
            // The capsule is centred on the root, so it reaches HurtboxHeight / 2 above and below
            // him.
            capsule.height = HurtboxHeight;
            var hb = go.AddComponent<HurtBox>();
            hb.healthComponent = bodyPrefab.GetComponent<HealthComponent>();
            hb.isBullseye = false;
            hb.isSniperTarget = false;
            hb.isIgnoredByFriendlyProjectiles = true;
            hb.damageModifier = HurtBox.DamageModifier.Normal;
            hb.hurtBoxGroup = group;
            // This hurtbox is not entered in the group's hurtbox array.
            hb.indexInGroup = -1;            // single hurtbox, not part of the group's array
            return $"BraceHurtbox on the body root (group {(group ? group.name : "<missing>")})";
        }

        // The press, in every role. The server also starts the guard, which expires
        // a few seconds after the longest hold if nothing ends it.
        internal void BeginPress(float maxSeconds)
        {
            // A new press drops any pending windup from the last slam and logs its counts first.
            windupUntil = 0f;
            LogHitSounds();
            Pressed = true;
            hitVoiced = false;
            hitVoiceFrom = 0f;
            nextHitSound = 0f;
            if (!NetworkServer.active)
            {
                return;
            }

            absorbed = 0f;
            hits = 0;
            tauntScourgePaid = false;
            tauntScourge = 0;
            // Any enemies still waiting for ReportReleased from the last guard are dropped unread.
            released.Clear();
            ClearLastHit();
            // The guard lasts the longest hold plus 3 s; a negative hold counts as 0. With
            // maxSeconds 2, it expires 5 s after the press.
            expiry = Time.fixedTime + Mathf.Max(0f, maxSeconds) + 3f;
            SetGuarding(true);
        }

        internal void Arm()
        {
            bool was = Armed;
            SetArmed(true);
            // Only on the change from unarmed to armed: the one-time projectile speed-up, the
            // voice delay, and a fresh field visual. The old visual is ended first, so only one
            // exists.
            if (!was)
            {
                SpeedUpFieldProjectiles();
                hitVoiceFrom = Time.time + HitVoiceAfterArm;
                EndFieldVisual();
                fieldVisual = BraceFieldVisual.Begin(body, Mathf.Max(0f, Config.soulscorchBraceFieldRadius.Value), float.PositiveInfinity);
            }
            MarkStatsDirty();
            UpdateEnabled();
            UpdateHitbox();

            // The server raises the field once the guard is up.
            if (NetworkServer.active && guarding && !fieldUp)
            {
                fieldUp = true;
                fieldLogged = false;
                tauntedNow = 0;
                tauntedPeak = 0;
                taunted.Clear();
                released.Clear();
                scanIndex = 0;
                targetsTaken = 0;
                targetsDropped = 0;
                aiCaught = 0;
                lapsedAtCatch = 0;
                otherMoveTargets = 0;
                takenLines = 0;
                takers.Clear();
                nextScan = Time.fixedTime + TauntInterval;
                ScanField();
            }
        }

        // Letting go: the hitbox, the field visual and the field come down. Going
        // into an armed slam keeps the guard for the windup; a tap ends it, and a
        // cut ends it and drops what was absorbed.
        internal void Release(bool toSlam, bool slamArmed, float guardSeconds)
        {
            Pressed = false;
            // With an armed slam, hits still sound for guardSeconds + 0.5 s. For example, 1.2 s
            // gives 1.7 s.
            windupUntil = toSlam && slamArmed
                ? Time.time + Mathf.Max(0f, guardSeconds) + 0.5f
                : 0f;
            // Logged now unless a windup is pending; in that case EndWindup logs it later.
            if (windupUntil <= 0f)
            {
                LogHitSounds();
            }
            SetArmed(false);
            EndFieldVisual();
            MarkStatsDirty();
            UpdateHitbox();
            UpdateEnabled();

            if (!NetworkServer.active)
            {
                return;
            }

            if (fieldUp)
            {
                EndField();
            }

            if (toSlam && slamArmed)
            {
                if (guarding)
                {
                    // This replaces the press-time expiry, so the guard now ends guardSeconds +
                    // 0.5 s after release unless the slam ends it sooner.
                    expiry = Time.fixedTime + Mathf.Max(0f, guardSeconds) + 0.5f;
                }
            }
            else if (toSlam)
            {
                StopGuard("tap, kept for the slam");
            }
            else
            {
                StopGuard("cut");
                // Only a cut drops the absorbed share and the taunt's Scourge. A tap keeps both.
                absorbed = 0f;
                tauntScourgePaid = false;
                tauntScourge = 0;
            }
        }

        // The slam's hit: the absorbed share becomes a damage multiplier and the guard ends.
        internal float ConsumeMultiplier(out float absorbedShare)
        {
            absorbedShare = absorbed;
            float scale = Config.soulscorchAbsorbScale.Value;
            float multiplier = 1f;
            if (absorbed > 0f && scale > 0f)
            {
                // Worked example: half his max health absorbed (0.5) with a scale of 0.5 and a
                // strength of 1 gives 1 + ln(2), about 1.69. The log curve keeps growing, but each
                // extra share adds less. Nothing absorbed, or a scale of zero or below, leaves the
                // multiplier at 1.
                multiplier = 1f + Config.soulscorchAbsorbStrength.Value * Mathf.Log(1f + absorbed / scale);
            }
            // StopGuard runs before absorbed is cleared, so its log still shows the share that was
            // spent.
            StopGuard("the slam hit");
            absorbed = 0f;
            return multiplier;
        }

        // One-shot read of the Scourge the taunt paid.
        internal bool ConsumeTauntScourge(out int paid)
        {
            // This returns true only once per payment. Later calls get false and 0 until the next
            // first scan pays again.
            bool fresh = tauntScourgePaid;
            paid = tauntScourge;
            tauntScourgePaid = false;
            tauntScourge = 0;
            return fresh;
        }

        internal void EndGuard()
        {
            StopGuard("the slam ended");
            absorbed = 0f;
            tauntScourgePaid = false;
            tauntScourge = 0;
        }

        // The health hook, server only: hits from enemies add their share of his
        // full combined health to the absorbed total, and every hit is reduced by
        // the configured damage reduction.
        internal float OnHit(float damage, HealthComponent self, DamageInfo info)
        {
            // Outside the guard, damage passes through unchanged.
            if (!guarding || !self)
            {
                return damage;
            }

            bool enemy = IsEnemyHit(info);
            if (enemy)
            {
                float maxCombined = self.fullCombinedHealth;
                if (maxCombined > 0f && damage > 0f)
                {
                    // The share is taken from the damage before the reduction, as a fraction of
                    // full combined health. For example, 120 damage against 600 combined adds 0.2.
                    // Over many hits the total can pass 1.
                    absorbed += damage / maxCombined;
                }
                hits++;
            }

            // Keeps the unreduced damage for TryGetPreBraceDamage, which matches the hit by this
            // exact HealthComponent and DamageInfo instance.
            lastSelf = self;
            lastInfo = info;
            lastDamage = damage;
            // The reduction is clamped to 0..1 and applies to every hit, including ones not
            // counted as enemy hits. A value of 0.4 turns 100 damage into 60.
            float damageAfter = damage * (1f - Mathf.Clamp01(Config.soulscorchBraceDamageReduction.Value));

            Log.Trace($"Brace: Khaslana hit {damage:F0} -> {damageAfter:F0}{(enemy ? "" : " (not counted: no enemy attacker)")}, " +
                $"absorbed {absorbed * 100f:0.#}% of max health ({hits} hits).");
            return damageAfter;
        }

        private bool IsEnemyHit(DamageInfo info)
        {
            var attackerObj = info?.attacker;
            var attacker = attackerObj ? attackerObj.GetComponent<CharacterBody>() : null;
            // A hit with no attacker body, or with no body of his own, is reduced but never
            // banked.
            if (!attacker || !body)
            {
                return false;
            }
            var myTeam = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            var attackerTeam = attacker.teamComponent ? attacker.teamComponent.teamIndex : TeamIndex.None;
            return AttackUtil.IsEnemy(myTeam, attacker, attackerTeam);
        }

        // The damage the last hit had before the brace reduced it, read once by that same hit.
        internal bool TryGetPreBraceDamage(HealthComponent self, DamageInfo info, out float damage)
        {
            // Reference comparisons only. A later hit with another DamageInfo instance, or a
            // second read of the same hit, finds nothing.
            if (lastInfo != null && (object)lastSelf == self && lastInfo == info)
            {
                damage = lastDamage;
                ClearLastHit();
                return true;
            }
            damage = 0f;
            return false;
        }

        private void FixedUpdate()
        {
            if (Armed)
            {
                UpdateHitbox();
            }

            if (!NetworkServer.active || !guarding)
            {
                return;
            }

            // On expiry the absorbed share is kept, unlike on a cut. The guard stops first, then
            // the brace is disarmed in the same order Release uses.
            if (Time.fixedTime > expiry)
            {
                Log.Warning($"Brace: {name}'s guard expired before the hand-over or the slam's hit (a remote owner's message late " +
                    $"or never sent?); kept {absorbed * 100f:0.#}% of max health absorbed for the slam.");
                StopGuard("expired");
                SetArmed(false);
                EndFieldVisual();
                MarkStatsDirty();
                UpdateHitbox();
                UpdateEnabled();
                return;
            }

            if (fieldUp && Time.fixedTime >= nextScan)
            {
                nextScan = Time.fixedTime + TauntInterval;
                ScanField();
            }
        }

        // One pass over the field: every living enemy inside Config.soulscorchBraceFieldRadius
        // gets the taunt buff, and its AI's current enemy, hurtbox and attention are
        // pointed at Khaslana. The first scan pays the Scourge for the enemies the
        // attack counts and logs the result.
        // Server only, while he holds the guard.
        private void ScanField()
        {
            // When he is dead the scan does nothing, and scanIndex does not advance.
            if (!body || !body.healthComponent || !body.healthComponent.alive)
            {
                return;
            }
            scanIndex++;

            var myTeam = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            float radius = Mathf.Max(0f, Config.soulscorchBraceFieldRadius.Value);
            float sqr = radius * radius;
            Vector3 center = body.transform.position;
            GameObject me = body.gameObject;
            HurtBox myHurtBox = body.mainHurtBox;
            int inField = 0;
            bool firstScan = !fieldLogged;
            int counted = 0;
            List<string> notCounted = null;
            foreach (var enemy in CharacterBody.readOnlyInstancesList)
            {
                if (!enemy || (object)enemy == body || !enemy.healthComponent || !enemy.healthComponent.alive)
                {
                    continue;
                }
                var team = enemy.teamComponent ? enemy.teamComponent.teamIndex : TeamIndex.None;
                if (!AttackUtil.IsEnemy(myTeam, enemy, team))
                {
                    continue;
                }
                // Distance is measured horizontally only. An enemy far above or below him is still
                // inside the radius.
                Vector3 offset = enemy.transform.position - center;
                offset.y = 0f;
                if (offset.sqrMagnitude > sqr)
                {
                    continue;
                }
                // The buff lasts three scan intervals, so a scan can run late without the taunt
                // lapsing.
                enemy.AddTimedBuff(PhainonBuffs.BraceTaunt, TauntBuffSeconds);
                bool known = taunted.TryGetValue(enemy, out TauntEntry entry);
                if (!known)
                {
                    // The AI is looked up once, when the enemy is first seen. It stays null for
                    // bodies without a master.
                    entry = new TauntEntry { ai = enemy.master ? enemy.master.GetComponent<BaseAI>() : null };
                    taunted[enemy] = entry;
                }
                var ai = entry.ai;
                // An AI is redirected only when it has a currentEnemy to overwrite.
                if (ai && ai.currentEnemy != null)
                {
                    if (!known)
                    {
                        aiCaught++;
                        if (ai.enemyAttention <= 0f)
                        {
                            lapsedAtCatch++;
                        }
                    }
                    else if (entry.scan == scanIndex - 1 && (object)ai.currentEnemy.gameObject != me)
                    {
                        // Taunted on the last scan, yet somebody else is its target now.
                        NoteTargetTaken(enemy, ai, ai.currentEnemy.gameObject);
                    }
                    ai.currentEnemy.gameObject = me;
                    ai.currentEnemy.bestHurtBox = myHurtBox;
                    // Attention is raised to at least the buff's length or the AI's own attention
                    // span, whichever is longer. It is never lowered.
                    float want = Mathf.Max(TauntBuffSeconds, ai.enemyAttentionDuration);
                    if (ai.enemyAttention < want)
                    {
                        ai.enemyAttention = want;
                    }
                    var driver = ai.skillDriverEvaluation.dominantSkillDriver;
                    if (driver && driver.moveTargetType != AISkillDriver.TargetType.CurrentEnemy)
                    {
                        otherMoveTargets++;
                    }
                }
                entry.scan = scanIndex;
                inField++;
                // Only the first scan after the field rises decides which enemies earn Scourge.
                if (firstScan)
                {
                    string skip = AttackUtil.SkipReason(enemy, skipProjectiles: true);
                    if (skip == null)
                    {
                        counted++;
                    }
                    else
                    {
                        (notCounted ?? (notCounted = new List<string>()))
                            .Add($"{enemy.GetDisplayName()} ({skip})");
                    }
                }
            }
            tauntedNow = inField;
            tauntedPeak = Mathf.Max(tauntedPeak, inField);

            if (!fieldLogged)
            {
                fieldLogged = true;
                var master = body.master;
                int scourgePaid = 0;
                // Scourge is paid at most once per press. tauntScourgePaid is cleared only by a
                // new press, a cut, the slam's end or a reset, so re-arming inside one guard logs
                // the field again but pays nothing.
                if (!tauntScourgePaid)
                {
                    tauntScourgePaid = true;
                    tauntScourge = counted;
                    if (master && counted > 0)
                    {
                        PhainonMasterState.AddScourge(master, counted);
                        scourgePaid = counted;
                        PhainonMasterState.GainScepterCharge(
                            master,
                            "Soulscorch Edict taunt",
                            SoulscorchEdict.ScepterChargeFor(counted));
                    }
                }
                Log.Info($"Brace: field up (radius {radius:0.#} m): {inField} enemies taunted, +{scourgePaid} Scourge " +
                    "(now " + (master ? PhainonMasterState.GetScourge(master).ToString() : "?") + ")" +
                    (notCounted != null ? "; not counted: " + string.Join(", ", notCounted) : ""));
            }
        }

        // Counts a target an enemy switched to between scans, and logs the first few.
        private void NoteTargetTaken(CharacterBody enemy, BaseAI ai, GameObject held)
        {
            try
            {
                string target = TargetLabel(held);
                if (held)
                {
                    targetsTaken++;
                    // A missing key yields 0, so the first count is 1.
                    takers.TryGetValue(target, out int n);
                    takers[target] = n + 1;
                }
                else
                {
                    // A null target means the AI dropped its enemy rather than switching to
                    // another.
                    targetsDropped++;
                }

                // The tallies always count; only the log lines stop after MaxTakenLines.
                if (takenLines >= MaxTakenLines)
                {
                    return;
                }
                takenLines++;
                var driver = ai.skillDriverEvaluation.dominantSkillDriver;
                Log.Trace($"Brace: target taken: {TargetLabel(enemy.gameObject)} -> {target}, attention {ai.enemyAttention:0.00} of " +
                    $"{ai.enemyAttentionDuration:0.##} s, driver {(driver ? $"{driver.customName} ({driver.moveTargetType})" : "none")}.");
            }
            catch (System.Exception e)
            {
                // Diagnostics must never break the taunt; warn once.
                if (takenLines < MaxTakenLines)
                {
                    // Pushing the line count to the cap silences both further lines and further
                    // warnings.
                    takenLines = MaxTakenLines;
                    Log.Warning($"Brace: target count failed (the taunt itself is not affected): {e}");
                }
            }
        }

        // How a target is written on the report lines: its object name, with a
        // player prefix for player-controlled bodies.
        private static string TargetLabel(GameObject target)
        {
            if (!target)
            {
                return "none";
            }
            var body = target.GetComponent<CharacterBody>();
            string name = target.name.Replace("(Clone)", "");
            return body && body.isPlayerControlled ? $"player {name}" : name;
        }

        // The four largest tallies, largest first.
        private static string TopCounts(Dictionary<string, int> counts)
        {
            if (counts.Count == 0)
            {
                return "";
            }
            var ranked = new List<KeyValuePair<string, int>>(counts);
            // List.Sort is not stable, so tied tallies come out in no fixed order.
            ranked.Sort((a, b) => b.Value.CompareTo(a.Value));
            var parts = new List<string>();
            for (int i = 0; i < ranked.Count && i < 4; i++)
            {
                parts.Add($"{ranked[i].Key} x{ranked[i].Value}");
            }
            return $" ({string.Join(", ", parts)})";
        }

        // The field comes down: the taunt buffs are cleared, the enemies taunted on
        // the last scan are kept for ReportReleased, and the tallies are logged.
        private void EndField()
        {
            if (!fieldUp)
            {
                return;
            }

            fieldUp = false;
            // Only enemies refreshed on the final scan are kept for the report. Enemies that left
            // the field earlier are not.
            released.Clear();
            if (NetworkServer.active)
            {
                foreach (var pair in taunted)
                {
                    var enemy = pair.Key;
                    var entry = pair.Value;
                    // Dead or destroyed enemies are skipped, and their buffs are not cleared.
                    if (!enemy || !enemy.healthComponent || !enemy.healthComponent.alive)
                    {
                        continue;
                    }
                    enemy.ClearTimedBuffs(PhainonBuffs.BraceTaunt);
                    if (entry.ai && entry.scan == scanIndex)
                    {
                        released.Add(new KeyValuePair<CharacterBody, BaseAI>(enemy, entry.ai));
                    }
                }
            }
            releasedAt = Time.fixedTime;
            taunted.Clear();
            tauntedNow = 0;
            Log.Info($"Brace: field down: {tauntedPeak} enemies taunted at most. Over {scanIndex} scans: targets taken " +
                $"{targetsTaken}{TopCounts(takers)}, dropped {targetsDropped}; {lapsedAtCatch} of {aiCaught} AIs caught with " +
                $"attention run out; {otherMoveTargets} driver samples moving at another target.");
        }

        // How many of the enemies the field last held still target him, once some
        // time has passed since it came down.
        private void ReportReleased()
        {
            try
            {
                float waited = Time.fixedTime - releasedAt;
                // The field must have been down longer than HitSoundInterval (0.1 s). When
                // StopGuard has just brought the field down itself, no time has passed, so nothing
                // is reported. The finally block clears the list either way, so each field gets at
                // most one reading.
                if (released.Count == 0 || waited <= HitSoundInterval)
                {
                    return;
                }
                var mine = body ? body.gameObject : null;
                int stillHeld = 0;
                int onMe = 0;
                var others = new Dictionary<string, int>();
                foreach (var pair in released)
                {
                    var enemy = pair.Key;
                    var ai = pair.Value;
                    if (!enemy || !ai || ai.currentEnemy == null || !enemy.healthComponent || !enemy.healthComponent.alive)
                    {
                        continue;
                    }
                    stillHeld++;
                    var now = ai.currentEnemy.gameObject;
                    // Compared by reference; a destroyed body of his is not treated as null here.
                    if ((object)now == mine)
                    {
                        onMe++;
                    }
                    else
                    {
                        string label = TargetLabel(now);
                        others.TryGetValue(label, out int n);
                        others[label] = n + 1;
                    }
                }
                Log.Info($"Brace: {waited:0.0} s after the field: {onMe} of {stillHeld} living enemies it held still target him" +
                    (others.Count > 0 ? $"; the others:{TopCounts(others)}" : "") + ".");
            }
            catch (System.Exception e)
            {
                Log.Warning($"Brace: the reading after the field failed (the guard is not affected): {e}");
            }
            finally
            {
                released.Clear();
            }
        }

        private void EndFieldVisual()
        {
            if (fieldVisual)
            {
                fieldVisual.End();
            }
            fieldVisual = null;
        }

        private void SetArmed(bool on)
        {
            if (Armed == on)
            {
                return;
            }

            Armed = on;
            // Shared by all braces, and never lower than zero.
            ArmedCount = on ? ArmedCount + 1 : Mathf.Max(0, ArmedCount - 1);
        }

        // At arming: speeds up the enemy projectiles already inside the field
        // (BraceProjectileHooks handles the ones that arrive later).
        private void SpeedUpFieldProjectiles()
        {
            // The counter restarts at every arming, even when the speed-up is off.
            BraceProjectileHooks.SpedSinceArm = 0;
            float factor = BraceProjectileHooks.Multiplier;
            if (factor <= 0f || !body)
            {
                return;
            }
            var myTeam = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            float limit = Mathf.Max(0f, Config.soulscorchBraceFieldRadius.Value);
            float sqr = limit * limit;
            Vector3 center = body.transform.position;
            int sped = 0;
            var instances = InstanceTracker.GetInstancesList<ProjectileController>();
            for (int i = 0; i < instances.Count; i++)
            {
                var pc = instances[i];
                // Only projectiles with a ProjectileSimple can be sped up; all others are skipped.
                if (!pc || !pc.TryGetComponent(out ProjectileSimple simple))
                {
                    continue;
                }
                Vector3 off = pc.transform.position - center;
                off.y = 0f;
                if (off.sqrMagnitude > sqr)
                {
                    continue;
                }
                var team = pc.teamFilter ? pc.teamFilter.teamIndex : TeamIndex.None;
                var owner = pc.owner ? pc.owner.GetComponent<CharacterBody>() : null;
                if (AttackUtil.IsEnemy(myTeam, owner, team) &&
                    BraceProjectileHooks.SpeedUp(pc, simple, factor, inFlight: true))
                {
                    sped++;
                }
            }
            Log.Info($"Brace: {sped} enemy projectiles in the field sped up x{factor:0.##}");
        }

        // =================================================================
        // The hitbox
        // =================================================================

        // Presented while armed, unless the body's hurtboxes are deactivated.
        private void UpdateHitbox()
        {
            if (!braceCollider)
            {
                return;
            }

            var group = body ? body.hurtBoxGroup : null;
            // While the body's hurtboxes are deactivated, the brace hurtbox stays off even when
            // armed.
            bool presented = Armed && (!group || group.hurtBoxesDeactivatorCounter <= 0);
            var go = braceCollider.gameObject;
            // Sizing and collision ignores run only when the hitbox switches on, not on every
            // FixedUpdate.
            if (go.activeSelf == presented)
            {
                return;
            }
            if (presented)
            {
                // Sized before activation, so it never appears at the old size.
                SizeHitbox(group);
            }
            go.SetActive(presented);
            if (presented)
            {
                // Unity drops collision ignores when a collider is deactivated, so they are set
                // again on each activation.
                IgnoreFriendlyProjectiles();
            }
        }

        // Takes the team and group from the body, and sizes the capsule from the main
        // hurtbox's world radius times soulscorchBraceHitboxScale.
        private void SizeHitbox(HurtBoxGroup group)
        {
            var main = body ? body.mainHurtBox : null;
            if (braceHurtBox)
            {
                if (main)
                {
                    braceHurtBox.teamIndex = main.teamIndex;
                }
                else if (body && body.teamComponent)
                {
                    braceHurtBox.teamIndex = body.teamComponent.teamIndex;
                }
                if (!braceHurtBox.hurtBoxGroup && group)
                {
                    braceHurtBox.hurtBoxGroup = group;
                }
            }

            float worldRadius = MainHurtboxWorldRadius(main) * Mathf.Max(0f, Config.soulscorchBraceHitboxScale.Value);

            var t = braceCollider.transform;
            braceCollider.direction = 1;
            braceCollider.center = Vector3.zero;
            // The local sizes are divided by the lossy scale, floored at 0.0001 to avoid dividing
            // by zero. Example: a 0.6 m main radius with a hitbox scale of 2 gives 1.2 m in the
            // world, which becomes a local radius of 0.8 under a parent scale of 1.5.
            braceCollider.radius = worldRadius / Mathf.Max(0.0001f, HorizontalScale(t));
            // Keeps the world height at HurtboxHeight whatever the vertical scale.
            braceCollider.height = HurtboxHeight / Mathf.Max(0.0001f, Mathf.Abs(t.lossyScale.y));
        }

        // The main hurtbox's radius in world metres: a capsule by its horizontal
        // scale, a sphere by its widest axis, otherwise the body's radius.
        private float MainHurtboxWorldRadius(HurtBox main)
        {
            var col = main ? main.collider : null;
            if (col is CapsuleCollider capsule)
            {
                return capsule.radius * HorizontalScale(capsule.transform);
            }
            if (col is SphereCollider sphere)
            {
                var s = sphere.transform.lossyScale;
                return sphere.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            }
            // Falls back to 1 when there is no body either.
            return body ? body.radius : 1f;
        }

        private static float HorizontalScale(Transform t)
        {
            var s = t.lossyScale;
            return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
        }

        // The projectiles of his own team already in flight pass through the hitbox.
        private void IgnoreFriendlyProjectiles()
        {
            var myTeam = body && body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            var projectiles = InstanceTracker.GetInstancesList<ProjectileController>();
            for (int i = 0; i < projectiles.Count; i++)
            {
                var pc = projectiles[i];
                // Only his own team's projectiles that have colliders. Projectiles fired after
                // activation are not covered here.
                if (!pc || !pc.teamFilter || pc.teamFilter.teamIndex != myTeam || pc.myColliders == null)
                {
                    continue;
                }
                foreach (var col in pc.myColliders)
                {
                    if (col)
                    {
                        Physics.IgnoreCollision(braceCollider, col);
                    }
                }
            }
        }

        // The enable writes in UpdateEnabled are ours; any other disable resets the brace.
        private void OnDisable()
        {
            // Setting enabled = false from UpdateEnabled calls OnDisable straight away. The flag
            // keeps that from wiping the guard and the absorbed share.
            if (!selfToggling)
            {
                ResetAll();
            }
        }

        private void OnDestroy()
        {
            // The event is static and would otherwise keep calling into this destroyed component.
            GlobalEventManager.onClientDamageNotified -= OnClientDamageNotified;
            ResetAll();
        }

        private void ResetAll()
        {
            // EndField runs while the taunted list is still full, so the taunt buffs are cleared.
            // The released list it fills is then discarded unread.
            EndField();
            released.Clear();
            Pressed = false;
            windupUntil = 0f;
            LogHitSounds();
            SetArmed(false);
            EndFieldVisual();
            UpdateHitbox();
            guarding = false;
            absorbed = 0f;
            hits = 0;
            tauntScourgePaid = false;
            tauntScourge = 0;
            ClearLastHit();
        }

        private void StopGuard(string reason)
        {
            // This does nothing when no guard is held, so the end is logged once.
            if (!guarding)
            {
                return;
            }

            Log.Info($"Brace: guard ended ({reason}): {hits} hits, {absorbed * 100f:0.#}% of max health absorbed.");
            // EndField fills the released list just before ReportReleased reads it. If the field
            // was already down, EndField returns early and the earlier list is the one reported.
            EndField();
            ReportReleased();
            SetGuarding(false);
            ClearLastHit();
        }

        private void SetGuarding(bool on)
        {
            guarding = on;
            UpdateEnabled();
        }

        // Updates only need to run while the guard is up or the brace is armed.
        private void UpdateEnabled()
        {
            selfToggling = true;
            try
            {
                // With neither a guard nor an armed brace, FixedUpdate stops, along with the
                // expiry and the scans.
                enabled = guarding || Armed;
            }
            finally
            {
                selfToggling = false;
            }
        }

        private void ClearLastHit()
        {
            lastSelf = null;
            lastInfo = null;
            lastDamage = 0f;
        }

        // =================================================================
        // The brace's effects
        // =================================================================

        // The body's stats pick up the move speed factor on the next recalculation.
        private void MarkStatsDirty()
        {
            if (body)
            {
                body.MarkAllStatsDirty();
            }
        }

        private sealed class TauntEntry
        {
            public BaseAI ai;
            /// <summary>
            /// Compared with scanIndex: equal means the enemy was refreshed on the latest scan, one
            /// less means on the scan before.
            /// </summary>
            public int scan;                 // the scan that refreshed this enemy last
        }
    }
}
