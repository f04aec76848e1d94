/*
 * Runs a line-attack skill state. On entry it takes the swing, hit and release beats from the
 * clip's timing, or from fixed fallbacks, shows a sword prop and holds his facing. Each fixed tick
 * follows the aim until the hit. At the hit every instance draws the line effect, and only the
 * server damages the enemies inside a tall box laid ahead of him. Update drives the sword's swell,
 * melt and pose from the same beats. OnExit can still land the hit through a server catch-up, ends
 * the brace's guard and puts the visuals back.
 */
using EntityStates;
using PhainonMod.Components;
using PhainonMod.Core;
using PhainonMod.Modules;
using PhainonMod.SkillStates.Base;
using PhainonMod.Visuals;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.SkillStates.Khaslana
{
    // Soulscorch Edict -- the line attack. Every enemy inside a box laid out along his flat facing
    // is hit once. The damage splits a shared part evenly between the enemies struck; each struck
    // enemy adds Scourge and the cast grants Scepter charges. The same state also serves as the
    // brace's counter-cast (fromBrace), which takes the brace's damage multiplier.

    public class SoulscorchEdict : PhainonSkillState
    {
        /// <summary>
        /// ScepterChargeFor gives CrowdCharge charges at this many enemies or more, and one charge
        /// below it.
        /// </summary>
        internal const int CrowdChargeEnemies = 3;
        internal const int CrowdCharge = 2;
        /// <summary>
        /// The fallback beats are used when the clip has no timing or a zero length: a 1.2 s cast
        /// that swings at 0.4 s and hits at 0.6 s.
        /// </summary>
        internal const float FallbackDuration = 1.2f;
        internal const float FallbackHitTime = 0.6f;
        internal const float FallbackSwingTime = 0.4f;
        // Half height of the hit box, so enemies above or below him on the line are still caught.
        internal const float ColumnHalfHeight = 5000f;
        // The line effect spawns on the ground under his feet when there is ground within this reach.
        internal const float LineGroundRay = 8f;

        /// <summary>
        /// Heading handed to the hover's HoldFacing; if that call returns false the hover is
        /// dropped, and OnExit then never calls ReleaseFacing on it.
        /// </summary>
        internal const float IdleShoulderHeading = -31.2f;
        /// <summary>
        /// Fade time handed to PlayAnim at entry.
        /// </summary>
        internal const float EntryFade = 0.15f;
        internal const float SwordPoseIn = 0.15f;
        internal const float FacingReleaseSeconds = 0.15f;
        // The sword prop is authored at this blade length, so length / PropBladeLength is the whole scale.
        internal const float PropBladeLength = 5f;
        /// <summary>
        /// Blade length at zero swell: the prop scale is swordBaseScale * 1.72 / 5, about 0.34 of
        /// the base, while giantBladeLength 19 gives 3.8 times the base.
        /// </summary>
        internal const float NormalBladeLength = 1.72f;

        // Minimum interrupt priority of the brace counter-cast before the hit lands.
        internal const InterruptPriority BraceCounterPriority = (InterruptPriority)8;
        internal const DamageType LineDamageType = (DamageType)131072;

        /// <summary>
        /// When false, OnEnter never fetches the hover, so the facing is never held through it.
        /// </summary>
        internal static bool holdFacing = true;
        /// <summary>
        /// SwingPitch starts at 90 and eases to each of these pitch targets in turn at the swing,
        /// the hit and the release.
        /// </summary>
        internal static float raisedPitch = 100f;
        internal static float dragEndPitch = 345f;
        internal static float liftPitch = 400f;
        internal static float giantBladeLength = 19f;

        /// <summary>
        /// The full 3D aim, normalized. It orients the slash effect and appears in the log, while
        /// flatDirection is its horizontal part and lays out the line, the hit box and the facing.
        /// </summary>
        public Vector3 direction;
        /// <summary>
        /// Sent after the base state's data in OnSerialize so the receiving side gets the same
        /// higher pre-hit interrupt priority.
        /// </summary>
        public bool fromBrace;  // the brace counter-cast

        private AnimRef anim;
        private float duration;
        private float hitTime;
        private float swingTime;
        private bool hasHit;
        private bool hasSwung;
        private Vector3 flatDirection;

        private Transform swordProp;
        private Vector3 swordBaseScale;
        private MaterialPropertyBlock meltBlock;
        private float releaseTime;  // clip-relative; the sword and the facing both ease off at it
        private bool released;
        private KhaslanaHoverVisual hover;
        private SoulscorchSwordPose swordPose;

        /// <summary>
        /// These coefficients are read from config on every access, so a config change takes effect
        /// on the next cast.
        /// </summary>
        public static float damageCoefficient => Modules.Config.soulscorchDamage.Value;
        public static float sharedDamageCoefficient => Modules.Config.soulscorchSharedDamage.Value;
        public static float sharedBonusPerEnemy => Modules.Config.soulscorchSharedBonusPerEnemy.Value;

        // The shared part splits evenly between the enemies hit.
        internal static float DamagePerEnemy(int enemies)
        {
            // With no enemies only the base part is returned. Otherwise the shared part, raised by
            // the per-enemy bonus, is divided among them. With base 2, shared 6 and bonus 0.5, one
            // enemy takes 2 + 6*1.5 = 11, and three take 2 + 6*2.5/3 = 7 each, 21 in total.
            if (enemies <= 0)
                return damageCoefficient;
            return damageCoefficient + sharedDamageCoefficient * (1f + sharedBonusPerEnemy * enemies) / enemies;
        }

        internal static int ScepterChargeFor(int enemies)
        {
            if (enemies <= 0)
                return 0;
            // Zero enemies give 0 charges, one or two give 1, and three or more give 2.
            return enemies >= CrowdChargeEnemies ? CrowdCharge : 1;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(fromBrace);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            // The reads must match the write order in OnSerialize: the base data first, then the
            // flag.
            fromBrace = reader.ReadBoolean();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            FormVisuals configured = this.Visuals;
            anim = configured.soulscorch;

            // Timing with a positive length sets every beat, clamped so that swing <= hit <=
            // duration and release lies in [hit, duration].
            var timing = configured.Timing(anim);
            if (timing != null && timing.length > 0f)
            {
                duration = timing.length;
                hitTime = Mathf.Min(timing.HitTime("hit", FallbackHitTime), duration);
                swingTime = Mathf.Min(timing.HitTime("swing_start", hitTime), hitTime);
                // swing_end is the clip's last pose beat: the sword and the facing both ease off there.
                releaseTime = Mathf.Clamp(timing.HitTime("swing_end", duration), hitTime, duration);
            }
            else
            {
                duration = FallbackDuration;
                hitTime = FallbackHitTime;
                swingTime = FallbackSwingTime;
                // With releaseTime equal to duration there is no release beat: Update never
                // releases early, and the sword and pose never ease off.
                releaseTime = duration;
            }

            PlayAnim(anim, duration, EntryFade);
            PlayLongCue("Play_Phainon_Soulscorch", duration);
            PhainonVoice.Skill(gameObject, VoiceCue.Soulscorch);
            HideWeaponIfClipSays(timing, "KhaslanaWeaponMesh");

            // The base scale is captured before UpdateSword rescales the prop, and OnExit puts it
            // back.
            swordProp = SetModelChildActive("KhaslanaSoulscorchSword", true);
            if (swordProp)
            {
                swordBaseScale = swordProp.localScale;
                swordPose = swordProp.GetComponent<SoulscorchSwordPose>();
            }

            // The facing is held only when the clip has timing and holdFacing is on.
            hover = timing != null && holdFacing ? GetComponent<KhaslanaHoverVisual>() : null;
            if (hover == null || !hover.isActiveAndEnabled || !hover.HoldFacing(IdleShoulderHeading))
                hover = null;

            // The direction is picked before UpdateSword so the pose gets a valid line. At t = 0
            // the sword stands at its normal length.
            PickDirection();
            UpdateSword(0f);

            if (characterBody)
            {
                // The aim mode and the aim timer cover the whole cast along the flat line.
                StartAimMode(new Ray(characterBody.corePosition, flatDirection), duration, true);
                characterBody.SetAimTimer(duration);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The heading follows the aim until the hit, then stays on the line drawn there.
            if (!hasHit)
                PickDirection();
            // The facing override is reapplied every tick, because after the hit flatDirection
            // stops changing.
            SetFacingOverride(flatDirection);

            // The swing beat fires once. Its fallback sound plays only when the sound bank isn't
            // loaded.
            if (!hasSwung && fixedAge >= swingTime)
            {
                hasSwung = true;
                if (!PhainonSounds.BankLoaded)
                    Util.PlaySound(Visuals.slashSwingSound, gameObject);
                if (characterBody)
                {
                    PhainonEffects.SpawnLocal(
                        PhainonEffects.soulscorchSlash, "Soulscorch slash effect",
                        characterBody.corePosition, Util.QuaternionSafeLookRotation(direction), 3f);
                }
            }

            // Every instance plays the impact and draws the line, but only the server applies
            // damage, Scourge and charges.
            if (!hasHit && fixedAge >= hitTime)
            {
                hasHit = true;
                EndBraceWindup();
                PhainonSounds.Play("Play_Phainon_SoulscorchImpact", gameObject);
                SpawnLine();
                if (NetworkServer.active)
                    FireServer();
            }

            // Only the authority ends the state.
            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        public override void Update()
        {
            base.Update();

            // The release beat fires once and only when it falls before the end. The animation is
            // given the remaining time (duration - releaseTime) to ease off.
            if (!released && age >= releaseTime && releaseTime < duration)
            {
                released = true;
                ReleaseIfShowing(anim, duration - releaseTime);
            }
            // The sword is driven by frame age, so it animates smoothly between fixed ticks.
            UpdateSword(age);
        }

        public override void OnExit()
        {
            // An exit before the hit still lands the line when the server allows the catch-up.
            bool nextFollowsHit = IncomingSkillDef && (int)IncomingSkillDef.interruptPriority
                < (int)(fromBrace ? BraceCounterPriority : InterruptPriority.PrioritySkill);
            if (!hasHit && ServerCatchUp("Soulscorch", hitTime,
                nextFollowsHit ? null : "not a skill that can only follow the hit"))
            {
                // The catch-up repeats the hit beat's sound, line and damage. EndBraceWindup
                // follows on both paths.
                hasHit = true;
                PhainonSounds.Play("Play_Phainon_SoulscorchImpact", gameObject);
                SpawnLine();
                FireServer();
            }
            EndBraceWindup();
            // An interrupted cast must not leave the brace armed for the next one.
            if (NetworkServer.active)
            {
                // The server also ends the brace's guard, whether or not the hit landed.
                var brace = characterBody ? KhaslanaBrace.Find(characterBody) : null;
                if (brace)
                    brace.EndGuard();
            }
            if (hover)
                hover.ReleaseFacing(SwordPoseIn);
            if (swordProp)
            {
                // The scale is reset before the prop is hidden, so the next cast captures the
                // authored scale as its base.
                swordProp.localScale = swordBaseScale;
                swordProp.gameObject.SetActive(false);
            }
            // After the release beat the weapon returns at once; otherwise it waits SwordPoseIn.
            RestoreWeaponAfter(released ? 0f : SwordPoseIn);
            if (!released)
                ReleaseIfShowing(anim, 0.1f);  // interrupted before the release beat
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Before the hit a brace cast needs BraceCounterPriority to be interrupted and a
            // normal cast needs PrioritySkill; after the hit any Skill interrupts.
            return hasHit ? InterruptPriority.Skill : (fromBrace ? BraceCounterPriority : InterruptPriority.PrioritySkill);
        }

        private void EndBraceWindup()
        {
            var brace = characterBody ? KhaslanaBrace.Find(characterBody) : null;
            if (brace)
                brace.EndWindup();
        }

        // The sword prop swells from its normal length to the giant blade by the swing, shrinks back
        // after the release beat, and melts out over the second half of the swell.
        private void UpdateSword(float t)
        {
            if (!swordProp)
                return;
            // The swell reaches 1 at the swing beat, or at once when swingTime is 0.
            float swell = Mathf.SmoothStep(0f, 1f, swingTime > 0f ? t / swingTime : 1f);
            if (releaseTime < duration && t > releaseTime)
                swell *= 1f - Mathf.SmoothStep(0f, 1f, (t - releaseTime) / (duration - releaseTime));
            float len = Mathf.Lerp(NormalBladeLength, giantBladeLength, swell);
            // At swell 0.5 the length is 1.72 + 0.5 * 17.28 = 10.36, so the scale is base * 2.072.
            swordProp.localScale = swordBaseScale * (len / PropBladeLength);

            meltBlock = meltBlock ?? new MaterialPropertyBlock();
            // swell * 2 - 1 is negative below swell 0.5, and SmoothStep clamps it to 0 there. At
            // swell 0.75 the input is 0.5 and the fade is 0.5.
            SoulscorchSwordMelt.SetFade(swordProp,
                Mathf.SmoothStep(0f, 1f, swell * 2f - 1f), meltBlock);

            if (swordPose)
            {
                // The pose eases in over SwordPoseIn and eases out again after the release beat.
                float weight = Mathf.SmoothStep(0f, 1f, t / SwordPoseIn);
                if (releaseTime < duration && t > releaseTime)
                    weight *= 1f - Mathf.SmoothStep(0f, 1f, (t - releaseTime) / (duration - releaseTime));
                swordPose.weight = weight;
                swordPose.line = flatDirection;
                swordPose.pitch = SwingPitch(t);
            }
        }

        // Three beats: raise until the swing, drag until the hit, lift until the release.
        private float SwingPitch(float t)
        {
            if (t < swingTime)
                return Mathf.Lerp(90f, raisedPitch, Mathf.SmoothStep(0f, 1f, swingTime > 0f ? t / swingTime : 1f));
            if (t < hitTime)
                return Mathf.Lerp(raisedPitch, dragEndPitch, Mathf.SmoothStep(0f, 1f, (t - swingTime) / Mathf.Max(hitTime - swingTime, 0.01f)));
            return Mathf.Lerp(dragEndPitch, liftPitch, Mathf.SmoothStep(0f, 1f, (t - hitTime) / Mathf.Max(releaseTime - hitTime, 0.01f)));
        }

        private void PickDirection()
        {
            Vector3 aim = GetAimRay().direction;
            Vector3 fallback = characterDirection ? characterDirection.forward : Vector3.forward;
            // A zero aim falls back to his forward, and so does an aim straight up or down once it
            // is flattened.
            direction = aim.sqrMagnitude > 0.0001f ? aim.normalized : fallback;
            Vector3 flat = new Vector3(direction.x, 0f, direction.z);
            flatDirection = flat.sqrMagnitude > 0.0001f ? flat.normalized : fallback;
        }

        private void SpawnLine()
        {
            if (!characterBody)
                return;
            Vector3 anchor = characterBody.corePosition;

            // The line stands on the ground under him when there is ground close enough.
            Vector3 origin = anchor;
            // An 8 m ray downward from his core on the world layer; with no hit the line stays at
            // core height.
            if (Physics.Raycast(anchor, Vector3.down, out var groundHit, LineGroundRay, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                origin = groundHit.point;

            // Length and width are floored at 0.1 m, the same as in FireServer, so the drawn line
            // matches the hit box.
            SoulscorchLine.Spawn(
                PhainonEffects.soulscorchLine, origin, Util.QuaternionSafeLookRotation(flatDirection),
                Mathf.Max(0.1f, Config.soulscorchLength.Value), Mathf.Max(0.1f, Config.soulscorchWidth.Value));
        }

        private void FireServer()
        {
            if (!characterBody)
                return;
            float length = Mathf.Max(0.1f, Config.soulscorchLength.Value);
            float width = Mathf.Max(0.1f, Config.soulscorchWidth.Value);
            Vector3 anchor = characterBody.corePosition;
            // The box is centred half a length ahead, so it runs from his core to the full length
            // forward.
            Vector3 origin = anchor + flatDirection * (length * 0.5f);
            Quaternion rotation = Quaternion.LookRotation(flatDirection);
            TeamIndex team = GetTeam();
            GameObject hitEffect = EffectCheck.RegisteredOrNull(
                PhainonEffects.khaslanaHit ? PhainonEffects.khaslanaHit : Visuals.slashHitEffect,
                "SoulscorchEdict hit effect");

            var toShock = new List<HurtBox>();
            var unique = new HashSet<HealthComponent>();
            Vector3 halfExtents = new Vector3(width * 0.5f, ColumnHalfHeight, length * 0.5f);
            // The collider array comes from HGPhysics and is handed back by ReturnResults after
            // the loop.
            int count = HGPhysics.OverlapBox(out Collider[] colliders,
                origin, halfExtents, rotation, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.UseGlobal);
            for (int i = 0; i < count; i++)
            {
                Collider collider = colliders[i];
                HurtBox box = collider ? collider.GetComponent<HurtBox>() : null;
                HealthComponent health = box ? box.healthComponent : null;
                CharacterBody body = health ? health.body : null;
                // Dead bodies, himself, and further hurtboxes of a health already taken are
                // skipped, so each enemy is struck once.
                if (!body || !health.alive || body == characterBody || unique.Contains(health))
                    continue;
                // When the body has no team component the hurtbox's team is used.
                TeamIndex enemyTeam = body.teamComponent ? body.teamComponent.teamIndex : box.teamIndex;
                if (!Core.AttackUtil.IsEnemy(team, body, enemyTeam))
                    continue;
                unique.Add(health);
                toShock.Add(box);
            }
            HGPhysics.ReturnResults(colliders);

            // One crit roll covers every enemy in the line.
            bool crit = RollCrit();

            // The brace may have paid the Scourge through its taunt, and its multiplier applies to this cast.
            KhaslanaBrace brace = characterBody ? KhaslanaBrace.Find(characterBody) : null;
            int tauntScourge = 0;
            // A taunt that already paid Scourge stops this cast from adding Scourge or Scepter
            // charges.
            bool tauntConsumed = brace && brace.ConsumeTauntScourge(out tauntScourge);
            float trigger = 0f;
            // Without a brace the multiplier is 1 and trigger stays 0.
            float multiplier = brace ? brace.ConsumeMultiplier(out trigger) : 1f;

            // The per-enemy damage is fixed from the count taken before the loop, even if an enemy
            // dies before its turn.
            float perEnemy = DamagePerEnemy(toShock.Count) * EidolonSkillFactor * damageStat * multiplier;
            DamageTypeCombo damageType = LineDamageType;
            damageType.damageSource = GetSkillDamageSource();

            foreach (HurtBox box in toShock)
            {
                HealthComponent health = box ? box.healthComponent : null;
                // Earlier hits in this loop can kill, so each health is checked again.
                if (health == null || !health.alive)
                    continue;
                Vector3 point = box.transform.position;
                Core.AttackUtil.TryTakeDamage(health, new DamageInfo
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    damage = perEnemy,
                    crit = crit,
                    position = point,
                    force = Vector3.zero,
                    procCoefficient = 0.0f,
                    damageColorIndex = DamageColorIndex.Default,
                    inflictedHurtbox = box,
                    damageType = damageType
                }, "SoulscorchEdict", true);
                if (hitEffect)
                    EffectManager.SpawnEffect(hitEffect, new EffectData { origin = point, rotation = rotation }, true);
            }

            CharacterMaster master = characterBody.master;
            float healed = 0f;
            // Healing, Scourge and charges apply only when at least one enemy was hit.
            if (toShock.Count > 0)
            {
                // he heals whenever he connects; Scourge stacks per enemy hit
                healed = KhaslanaBodyBehaviour.HealOnHit(characterBody);
                if (!tauntConsumed)
                    PhainonMasterState.AddScourge(master, toShock.Count);
                if (!tauntConsumed)
                    PhainonMasterState.GainScepterCharge(master, "Soulscorch Edict", ScepterChargeFor(toShock.Count));
            }

            // The base part alone, logged against perEnemy so that the difference shows the shared
            // share.
            float aoe = damageCoefficient * EidolonSkillFactor * damageStat * multiplier;
            // The brace tag is logged for a counter-cast or whenever a multiplier above 1 applied.
            string tag = multiplier > 1f || fromBrace
                ? string.Format(", brace x{0:0.00} ({1:0.#}% of max health absorbed)", multiplier, trigger * 100f) : "";
            string scourgeNote = tauntConsumed
                ? string.Format("+0 Scourge (the brace's taunt paid +{0}; now {1})", tauntScourge, PhainonMasterState.GetScourge(master))
                : string.Format("+{0} Scourge (now {1})", toShock.Count, PhainonMasterState.GetScourge(master));
            Log.Info($"Soulscorch: line {length:0.#}x{width:0.#} m along {direction.ToString("F2")}, {toShock.Count} enemies hit for "
                + $"{perEnemy:0} each ({aoe:0} AoE + {perEnemy - aoe:0} shared){(crit ? " (crit)" : "")}, " +
                $"{scourgeNote}, healed {healed:0}{tag}");
        }
    }
}
