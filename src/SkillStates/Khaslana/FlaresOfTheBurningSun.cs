/*
 * Vanishes the body, moves it to a point behind a locked target (or along the aim when there is
 * none), then shows it again with effects. The state ends once the dash time plus the arrival
 * animation time has passed. On the authority, OnEnter plans the destination with sphere casts and
 * capsule checks and turns off motor collision solving. FixedUpdate then eases the root there,
 * snaps it, and restores collisions one tick later. Remote copies get the destination foot
 * position and dash duration through serialization and decide when to reappear from nearness or a
 * time cap. The hurtbox-deactivator and invisibility counters are taken on enter and released
 * exactly once, on arrival or exit.
 */
namespace PhainonMod.SkillStates.Khaslana
{
    using System;

    using EntityStates;

    using global::RoR2;
    using global::RoR2.Networking;
    using global::KinematicCharacterController;
    using global::UnityEngine;
    using global::UnityEngine.Networking;

    using PhainonMod.Modules;
    using PhainonMod.Components;
    using PhainonMod.Hooks;
    using PhainonMod.SkillStates.Base;
    using PhainonMod.SkillStates.Phainon;
    using PhainonMod.Visuals;

    public class FlaresOfTheBurningSun : PhainonSkillState
    {
        /// <summary>
        /// Length of the arrival phase when the animation timing has no positive length.
        /// </summary>
        internal const float FallbackArriveDuration = 0.3f;

        /// <summary>
        /// Dash duration is distance over dash speed, clamped into this range; e.g. 30 m at 100 m/s
        /// gives 0.3 s, clamped to 0.2 s, while 4 m gives 0.04 s, raised to 0.1 s.
        /// </summary>
        internal const float MinDashDuration = 0.1f;

        internal const float MaxDashDuration = 0.2f;

        /// <summary>
        /// Distance kept short of a hit along the destination sweep when there is a target; also
        /// added into the hull clearance around the enemy.
        /// </summary>
        private const float ObstacleGap = 0.1f;

        /// <summary>
        /// Larger stop-short distance used for the no-target sweep along the aim.
        /// </summary>
        private const float FallbackWallGap = 0.5f;

        private const float VerticalGap = 0.05f;

        /// <summary>
        /// Sweeps and overlap checks use 90% of the capsule radius; the leftover radius plus
        /// VerticalGap becomes the clearance PlaceCapsule keeps from floors and ceilings.
        /// </summary>
        private const float SweepRadiusScale = 0.9f;

        /// <summary>
        /// Unstick tries lifts of 0, 0.25, … 2.0 m, nine capsule checks in all.
        /// </summary>
        private const float UnstickStep = 0.25f;

        private const float UnstickMax = 2f;

        internal const float ArriveNearDestination = 1.5f;

        /// <summary>
        /// A remote copy must see the body within ArriveNearDestination for this many consecutive
        /// ticks before it counts as arrived.
        /// </summary>
        private const int ArriveNearTicks = 3;

        /// <summary>
        /// Remote catch-up wait used when the body has no CharacterNetworkTransform to derive it
        /// from.
        /// </summary>
        private const float FallbackCatchUp = 0.3f;

        private const float RemoteArriveMargin = 0.1f;

        /// <summary>
        /// The camera turn runs over the dash time plus this tail.
        /// </summary>
        internal const float CameraTurnTail = 0.15f;

        /// <summary>
        /// Destination foot position; written by the authority and read by remotes through
        /// OnSerialize/OnDeserialize.
        /// </summary>
        private Vector3 destFoot;

        private float dashDuration;

        private AnimRef anim;

        private float arriveDuration;

        private float stopwatch;

        private bool arrived;

        /// <summary>
        /// True while this state holds one increment on each counter; ReleaseCounters clears it so
        /// the decrement happens only once.
        /// </summary>
        private bool countersHeld;

        private string arriveNote = "not yet";

        private string nextStateName = "-";

        private string cameraNote = "kept";

        /// <summary>
        /// Seconds a remote copy allows, after the dash time, for network position updates to land
        /// before it reveals the body anyway.
        /// </summary>
        private float catchUpWait = FallbackCatchUp;

        private HurtBoxGroup hurtBoxGroup;

        private CharacterModel characterModel;

        private FlaresTrail trail;

        private HurtBox target;

        /// <summary>
        /// Point the body should face after arriving: the target's position, or the destination
        /// core when there is no target.
        /// </summary>
        private Vector3 anchor;

        private Vector3 startRoot;

        private Vector3 destRoot;

        /// <summary>
        /// Offset from foot position to the transform root, used to convert between foot-based
        /// destinations and root-based motor positions.
        /// </summary>
        private Vector3 rootFromFoot;

        private Vector3 destCore;

        private Vector3 travelFacing;

        private bool hasTravelFacing;

        private Vector3 facing;

        private bool hasFacing;

        private bool dashing;

        private bool collisionsOff;

        /// <summary>
        /// Set by the final snap in StepDash and consumed on the next FixedUpdate, so collisions
        /// come back one tick after the body reaches the destination.
        /// </summary>
        private bool restorePending;

        /// <summary>
        /// Layer saved by DisableCollisions; only written while collisions are on, so a second call
        /// cannot overwrite it with the fake layer.
        /// </summary>
        private int originalLayer;

        private bool mapZoneHooked;

        private float finalSnap;

        private bool turnCamera;

        private Vector3 cameraStart;

        /// <summary>
        /// Consecutive remote ticks spent near the destination; reset to 0 by any tick farther
        /// away.
        /// </summary>
        private int nearTicks;

        /// <summary>
        /// Blocking geometry for every sweep and overlap test in this state: world plus hull-only
        /// collision layers.
        /// </summary>
        private static int BlockMask => LayerIndex.world.mask
            | LayerIndex.collideWithCharacterHullOnly.mask;

        public override void OnEnter()
        {
            base.OnEnter();
            HoldInvincibilityIfPlayer();

            var visuals = this.Visuals;
            anim = visuals.flares;
            var timing = visuals.Timing(anim);
            // A clip timing of 0.8 s gives an 0.8 s arrival phase; a missing or zero-length timing
            // falls back to 0.3 s.
            arriveDuration = timing != null && timing.length > 0f
                ? timing.length : FallbackArriveDuration;

            var modelTransform = GetModelTransform();
            hurtBoxGroup = modelTransform ? modelTransform.GetComponent<HurtBoxGroup>() : null;
            characterModel = modelTransform ? modelTransform.GetComponent<CharacterModel>() : null;

            // Every copy, authority or remote, hides the hurtboxes and the model here; Arrive or
            // OnExit gives the increments back.
            if (hurtBoxGroup)
            {
                ++hurtBoxGroup.hurtBoxesDeactivatorCounter;
            }
            if (characterModel)
            {
                ++characterModel.invisibilityCount;
            }
            countersHeld = true;

            foreach (var rigWeight in gameObject.GetComponents<RigClothWeight>())
            {
                rigWeight.SnapOff();
            }

            PhainonSounds.Play("Play_Phainon_FlaresVanish", gameObject);

            trail = FlaresTrail.Spawn(characterBody);

            // Only the authority plans and moves; remotes wait for the serialized destination and
            // duration.
            if (isAuthority)
            {
                PlanAuthority();
            }
            else
            {
                // Interpolation delay plus transmit interval approximates how far the remote view
                // of the position lags; e.g. 0.1 + 0.05 gives a 0.15 s wait.
                var netTransform = GetComponent<CharacterNetworkTransform>();
                if (netTransform)
                {
                    catchUpWait = netTransform.interpolationDelay
                        + netTransform.positionTransmitInterval;
                }
            }

            if (characterBody)
            {
                // Keeps the aim mode on for the whole dash and arrival plus one extra second.
                characterBody.SetAimTimer(dashDuration + arriveDuration + 1f);
            }
        }

        /// <summary>
        /// Picks the destination, times the dash, sets facing and the camera plan, then disables
        /// collisions and starts the dash. With no body or motor it returns early: dashing stays
        /// false and dashDuration 0, so FixedUpdate arrives on the first tick and the state ends
        /// after arriveDuration.
        /// </summary>
        private void PlanAuthority()
        {
            if (!characterBody || !characterMotor)
            {
                Log.Warning("Flares: no " + (characterBody ? "CharacterMotor" : "CharacterBody")
                    + ": no dash");
                return;
            }

            target = LockedTarget();
            destFoot = ComputeDestination(out destCore, out var destinationNote, out anchor);
            rootFromFoot = transform.position - characterBody.footPosition;
            // The motor's transient position is the start point because StepDash interpolates
            // motor positions, not the transform.
            startRoot = characterMotor.Motor
                ? characterMotor.Motor.TransientPosition : transform.position;
            destRoot = destFoot + rootFromFoot;

            var span = Vector3.Distance(startRoot, destRoot);
            // Speed is floored at 1 m/s, so a zero or negative config value cannot divide by zero
            // or give a negative time.
            var speed = Mathf.Max(1f, Config.flaresDashSpeed.Value);
            dashDuration = Mathf.Clamp(span / speed, MinDashDuration, MaxDashDuration);

            var travel = Flatten3(destRoot - startRoot);
            // Travel facing is set only when the horizontal move is non-zero; a purely vertical or
            // zero-length dash keeps the current facing.
            if (travel.sqrMagnitude > 0.0001f)
            {
                travelFacing = travel.normalized;
                hasTravelFacing = true;
                if (characterDirection)
                {
                    characterDirection.forward = travelFacing;
                }
                SetFacingOverride(travelFacing);
            }

            if (target)
            {
                // After arrival the body faces horizontally from its destination core toward the
                // anchor, i.e. back toward the target it passed.
                var faced = Flatten3(anchor - destCore);
                if (faced.sqrMagnitude > 0.0001f)
                {
                    facing = faced.normalized;
                    hasFacing = true;
                }
                turnCamera = Config.flaresTurnCamera.Value;
                cameraNote = turnCamera ? "turning" : "kept (config)";
            }
            // The camera turn eases from the aim direction captured here, before any movement.
            cameraStart = GetAimRay().direction;

            // Collisions go off before dashing is set, so the first StepDash already moves through
            // geometry.
            var collisionNote = DisableCollisions();

            dashing = true;
            // The global teleport event is hooked only after the dash starts; OnExit unhooks it
            // through mapZoneHooked.
            RoR2.MapZone.onBodyTeleportGlobal += OnBodyTeleport;
            mapZoneHooked = true;

            Log.Info($"Flares: dash {span:0.##} m in {dashDuration:0.###} s"
                + $" (at {speed:0.#} m/s, clamped to"
                + $" {MinDashDuration:0.##}-{MaxDashDuration:0.##} s), {destinationNote}, {collisionNote}");
        }

        /// <summary>
        /// Order matters on the authority: a restore queued by last tick's snap runs first, then
        /// the dash steps; after the dash and before arrival, velocity is held at zero. Arrival and
        /// facing run on every copy; only the authority ends the state.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            stopwatch += Time.fixedDeltaTime;

            if (isAuthority)
            {
                if (restorePending)
                {
                    restorePending = false;
                    var layerNote = RestoreCollisions();
                    Log.Info($"Flares: arrived, {(characterBody ? Vector3.Distance(characterBody.footPosition, destFoot) : 0f):0.###} m "
                        + $"from the destination one tick after the last move (its "
                        + $"final snap {finalSnap:0.###} m), {layerNote}, "
                        + $"camera {cameraNote}");
                }

                if (dashing)
                {
                    StepDash();
                }
                else if (characterMotor && !arrived)
                {
                    characterMotor.velocity = Vector3.zero;
                }
            }

            // On the authority this fires on the first tick after dashing turns false, which is
            // the tick after the final snap.
            if (!arrived && ReadyToArrive())
            {
                arrived = true;
                Arrive();
            }

            // Before arrival, or with no target facing, the travel facing is reapplied each tick.
            if (arrived && hasFacing)
            {
                SetFacingOverride(facing);
            }
            else if (hasTravelFacing)
            {
                SetFacingOverride(travelFacing);
            }

            if (isAuthority && stopwatch >= dashDuration + arriveDuration)
            {
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Moves the root along a cubic ease-out: the fraction covered is 1 − (1 − p)³, so at p =
        /// 0.5 the body is already 87.5% of the way. At p ≥ 1 it records how far the last eased
        /// position was from the destination, hard-sets the motor there and queues the collision
        /// restore.
        /// </summary>
        private void StepDash()
        {
            // A zero duration counts as complete at once.
            var progress = dashDuration > 0f
                ? Mathf.Clamp01(stopwatch / dashDuration) : 1f;
            if (characterMotor)
            {
                // Velocity is cleared every step so gravity or leftover speed cannot add to the
                // displacement.
                characterMotor.velocity = Vector3.zero;
                if (progress < 1f)
                {
                    var remaining = 1f - progress;
                    characterMotor.DisplaceTo(Vector3.LerpUnclamped(
                        startRoot, destRoot, 1f - remaining * remaining * remaining));
                }
                else
                {
                    finalSnap = Vector3.Distance(
                        characterMotor.Motor.TransientPosition, destRoot);
                    characterMotor.rootMotion = Vector3.zero;
                    characterMotor.Motor.SetPosition(destRoot, true);
                    restorePending = true;
                }
            }
            // Without a motor the dash still ends here, but no snap or restore is queued.
            if (progress >= 1f)
            {
                dashing = false;
            }
        }

        /// <summary>
        /// Per frame on the authority only, turns the player camera from the starting aim toward
        /// the target over dash time + CameraTurnTail, measured with the state's age. Pitch is
        /// lerped linearly and yaw with LerpAngle, which takes the shorter way round, both on a
        /// SmoothStep ease. The turn stops for good once it completes or cannot be applied.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (!isAuthority || !turnCamera)
            {
                return;
            }

            var span = dashDuration + CameraTurnTail;
            var progress = span > 0f ? Mathf.Clamp01(age / span) : 1f;
            // A live target is tracked as it moves; otherwise the turn aims at the anchor fixed at
            // planning.
            var toward = (PhainonTracker.IsAlive(target) ? target.transform.position : anchor) - destCore;
            if (toward.sqrMagnitude < 0.0001f || cameraStart.sqrMagnitude < 0.0001f)
            {
                turnCamera = false;
                cameraNote = "kept (target on the destination)";
                return;
            }

            ToPitchYaw(cameraStart, out var fromPitch, out var fromYaw);
            ToPitchYaw(toward, out var toPitch, out var toYaw);
            var ease = Mathf.SmoothStep(0f, 1f, progress);
            var look = Quaternion.Euler(Mathf.Lerp(fromPitch, toPitch, ease),
                    Mathf.LerpAngle(fromYaw, toYaw, ease), 0f) * Vector3.forward;
            if (!TurnCamera(look))
            {
                turnCamera = false;
                cameraNote = "kept (no basic player camera)";
                return;
            }
            if (progress >= 1f)
            {
                turnCamera = false;
                cameraNote = "turned";
            }
        }

        /// <summary>
        /// Moves the body to the team's fake layer and turns off the motor's movement-collision and
        /// ground solving, then rebuilds the collidable layers so the motor picks up the layer
        /// change. A second call while collisions are off does nothing.
        /// </summary>
        private string DisableCollisions()
        {
            if (!characterMotor || collisionsOff)
            {
                return characterMotor ? "collisions already off" : "no motor";
            }

            originalLayer = gameObject.layer;
            var team = teamComponent ? teamComponent.teamIndex : TeamIndex.Player;
            gameObject.layer = LayerIndex.GetAppropriateFakeLayerForTeam(team).intVal;
            characterMotor.Motor.SetMovementCollisionsSolvingActivation(false);
            characterMotor.Motor.SetGroundSolvingActivation(false);
            characterMotor.Motor.RebuildCollidableLayers();
            collisionsOff = true;
            return "collisions off (layer " + LayerMask.LayerToName(originalLayer)
                + " -> " + LayerMask.LayerToName(gameObject.layer)
                + ", motor movement and ground solving off)";
        }

        /// <summary>
        /// Puts back the saved layer and motor solving. It does nothing if collisions are already
        /// on, and it clears restorePending so a queued restore cannot run again. The layer is
        /// restored even when the motor is gone.
        /// </summary>
        private string RestoreCollisions()
        {
            if (!collisionsOff)
            {
                return "collisions already on";
            }

            collisionsOff = false;
            restorePending = false;
            if (gameObject)
            {
                gameObject.layer = originalLayer;
            }
            if (!characterMotor || !characterMotor.Motor)
            {
                return "layer " + LayerMask.LayerToName(originalLayer) + " restored, no motor";
            }

            characterMotor.Motor.SetMovementCollisionsSolvingActivation(true);
            characterMotor.Motor.SetGroundSolvingActivation(true);
            characterMotor.Motor.RebuildCollidableLayers();
            return "collisions restored (layer " + LayerMask.LayerToName(originalLayer)
                + ", motor solving on)";
        }

        /// <summary>
        /// The global event fires for every body, so only this body's teleport during an authority
        /// dash counts. The dash ends where the zone put the body, and collisions return
        /// immediately; arrival follows on the next tick because dashing is now false.
        /// </summary>
        private void OnBodyTeleport(CharacterBody body)
        {
            if (!isAuthority || !dashing || body != characterBody)
            {
                return;
            }

            dashing = false;
            if (characterMotor)
            {
                characterMotor.rootMotion = Vector3.zero;
            }
            Log.Info($"Flares: a map zone teleported him at {stopwatch:0.###} s of the dash:"
                + " it ends there, " + RestoreCollisions());
        }

        /// <summary>
        /// With a target, it sweeps horizontally from the enemy's axis (at the hurtbox height) in
        /// the direction away from the character, so the point lands beyond the target. Without
        /// one, it sweeps along the aim from the core. The swept point is then set on the ground or
        /// under a ceiling, lifted out of any overlap, and converted back to a foot position;
        /// destinationCore and the look point come back as outputs.
        /// </summary>
        private Vector3 ComputeDestination(out Vector3 destinationCore,
            out string report, out Vector3 lookAt)
        {
            var corePosition = characterBody.corePosition;
            var footPosition = characterBody.footPosition;
            var footFromCore = footPosition - corePosition;

            GetCapsule(footPosition, out var capsuleRadius, out var span, out var bottomFromFoot);
            var radius = capsuleRadius * SweepRadiusScale;

            var enemy = target && target.healthComponent
                ? target.healthComponent.body : null;

            Vector3 sweepOrigin, sweepDir;
            float reach, obstacleGap;
            var hullClearance = 0f;
            var scale = 1f;

            if (target)
            {
                lookAt = target.transform.position;
                var aimPoint = enemy
                    ? new Vector3(enemy.transform.position.x, lookAt.y,
                        enemy.transform.position.z)
                    : lookAt;
                var away = aimPoint - corePosition;
                away.y = 0f;
                sweepDir = away.sqrMagnitude > 0.0001f ? away.normalized
                    : (characterDirection ? Flatten(characterDirection.forward)
                        : Vector3.forward);
                sweepOrigin = aimPoint;
                if (enemy)
                {
                    // The sweep starts no lower than the height the capsule's bottom sphere would
                    // have standing at the enemy's feet.
                    sweepOrigin.y = Mathf.Max(sweepOrigin.y,
                        enemy.footPosition.y + bottomFromFoot.y + VerticalGap);
                    // E.g. enemy radius 1 and capsule radius 0.5 give 1.6 m of clearance; with a
                    // behind distance of 3 the reach stays 3, with 1 it becomes 1.6.
                    hullClearance = enemy.radius + capsuleRadius + ObstacleGap;
                }
                reach = Mathf.Max(0f, Config.flaresBehindDistance.Value, hullClearance);
                obstacleGap = ObstacleGap;
            }
            else
            {
                sweepDir = GetAimRay().direction;
                sweepOrigin = corePosition;
                scale = FallbackSpeedScale();
                // The fallback range scales with move speed; e.g. 10 m at a scale of 1.5 reaches
                // 15 m.
                reach = Mathf.Max(0f, Config.flaresFallbackDistance.Value) * scale;
                obstacleGap = FallbackWallGap;
                lookAt = corePosition;
            }

            var blocked = Physics.SphereCast(sweepOrigin, radius, sweepDir, out var hit,
                reach, BlockMask, QueryTriggerInteraction.Ignore);
            // A hit at 2.0 m with a 0.1 m gap stops at 1.9 m; a gap larger than the hit distance
            // leaves the point at the origin.
            var free = sweepOrigin + sweepDir
                * (blocked ? Mathf.Max(0f, hit.distance - obstacleGap) : reach);
            // With an enemy, the bottom sphere targets the enemy's foot level; otherwise the
            // character's current bottom-to-core height is kept relative to the swept point.
            var wantBottom = enemy
                ? enemy.footPosition.y + bottomFromFoot.y
                : free.y + (footPosition + bottomFromFoot - corePosition).y;
            var bottomY = PlaceCapsule(free, wantBottom, radius, span,
                capsuleRadius - radius + VerticalGap, out var placeNote);
            var lift = Unstick(new Vector3(free.x, bottomY, free.z), radius, span);
            if (lift > 0f)
            {
                bottomY += lift;
            }

            // The bottom sphere centre is converted back to a foot position, then to a core
            // position with the body's current foot-to-core offset.
            var destination = new Vector3(free.x, bottomY, free.z) - bottomFromFoot;
            destinationCore = destination - footFromCore;
            var placement = placeNote + (lift > 0f ? $", unstuck +{lift:0.##} m"
                : lift < 0f ? ", still overlapping" : "");

            if (target)
            {
                var axisNote = enemy
                    ? $" ({Vector3.Distance(Flatten3(free), Flatten3(enemy.transform.position)):0.##} m "
                        + $"from its axis, hull clearance {hullClearance:0.##} m: its radius {enemy.radius:0.##})"
                    : "";
                report = $"target {LetThereBeLight.TargetName(target)} {Vector3.Distance(corePosition, lookAt):0.##} m away -> "
                    + $"{Vector3.Distance(Flatten3(destinationCore), Flatten3(lookAt)):0.##} m behind it{axisNote}, "
                    + "dest " + destination.ToString("F1") + ", obstacle " + (blocked ? "yes" : "no")
                    + ", " + placement;
            }
            else
            {
                lookAt = destinationCore;
                report = $"no target, fallback {Vector3.Distance(corePosition, destinationCore):0.##} m along aim "
                    + sweepDir.ToString("F2") + " "
                    + $"(range {reach:0.##} m = {Config.flaresFallbackDistance.Value:0.##} x{scale:0.###}, move speed "
                    + $"{moveSpeedStat:0.##}), "
                    + "hit " + (blocked ? "yes" : "no") + ", dest " + destination.ToString("F1")
                    + ", " + placement;
            }
            return destination;
        }

        /// <summary>
        /// Divides the StrideToDeliverance speed scale by 1 plus the Khaslana additive move-speed
        /// multiplier.
        /// </summary>
        private float FallbackSpeedScale() => StrideToDeliverance.SpeedScale(
                characterBody, moveSpeedStat) / (1f + StatHooks.KhaslanaMoveSpeedMultAdd);

        /// <summary>
        /// Reads the capsule as a radius (the largest horizontal scale), a span between the bottom
        /// and top sphere centres, and the bottom centre's offset from the foot. E.g. radius 0.5,
        /// height 2, scale 1 and a centre 1 m above the foot give a half height of 1, a span of 1,
        /// and a bottom centre 0.5 m above the foot. Without a CapsuleCollider it derives the same
        /// values from the body radius and core height.
        /// </summary>
        private void GetCapsule(Vector3 foot, out float radius, out float span,
            out Vector3 bottomFromFoot)
        {
            var capsule = GetComponent<CapsuleCollider>();
            if (capsule)
            {
                var capsuleTransform = capsule.transform;
                radius = capsule.radius * Mathf.Max(capsuleTransform.lossyScale.x,
                    capsuleTransform.lossyScale.z);
                var height = Mathf.Max(radius, capsule.height
                    * capsuleTransform.lossyScale.y * 0.5f);
                span = 2f * (height - radius);
                bottomFromFoot = capsuleTransform.TransformPoint(capsule.center)
                    - Vector3.up * (height - radius) - foot;
                return;
            }

            radius = characterBody.radius;
            span = Mathf.Max(0f, 2f * (characterBody.corePosition.y - foot.y) - 2f
                * radius);
            bottomFromFoot = Vector3.up * radius;
        }

        /// <summary>
        /// Returns the bottom-sphere height for the capsule at the swept point. A downward cast
        /// finds the lowest allowed height (the floor plus the clearance), and an upward cast finds
        /// the highest allowed top-sphere height (the ceiling minus the clearance); a missed cast
        /// becomes ±infinity. The wanted height is raised onto the floor; if the top would then
        /// pass the roof, the capsule is lowered under it, but never below the floor.
        /// </summary>
        private static float PlaceCapsule(Vector3 free, float wantBottom,
            float sweepRadius, float span, float clearance, out string note)
        {
            // Long enough to reach below the wanted bottom even when the swept point sits high on
            // the capsule.
            var distance = Mathf.Max(0f, free.y - wantBottom) + span + clearance;

            float ground;
            if (Physics.SphereCast(free, sweepRadius, Vector3.down, out var below,
                    distance, BlockMask, QueryTriggerInteraction.Ignore))
            {
                ground = free.y - Mathf.Max(0f, below.distance - clearance);
            }
            else
            {
                ground = float.NegativeInfinity;
            }

            var ceilingGap = Mathf.Max(0f, wantBottom + span - free.y) + clearance;
            float roof;
            if (Physics.SphereCast(free, sweepRadius, Vector3.up, out var above,
                    ceilingGap, BlockMask, QueryTriggerInteraction.Ignore))
            {
                roof = free.y + Mathf.Max(0f, above.distance - clearance);
            }
            else
            {
                roof = float.PositiveInfinity;
            }

            var bottom = Mathf.Max(wantBottom, ground);
            var squeeze = bottom + span > roof;
            if (squeeze)
            {
                // E.g. wanted bottom 10, span 1, roof 10.6 and ground 9 give 9.6: 0.4 m lower to
                // fit.
                bottom = Mathf.Max(ground, roof - span);
            }

            note = bottom > wantBottom + 0.01f
                ? $"ground raised {bottom - wantBottom:0.##} m"
                : squeeze
                    ? $"under a ceiling ({wantBottom - bottom:0.##} m lower)"
                    : "ground raised no";
            return bottom;
        }

        /// <summary>
        /// Returns the first lift that leaves the capsule clear; the 0.001 tolerance keeps the 2 m
        /// step inside the loop. Returns −1 when every step up to 2 m still overlaps.
        /// </summary>
        private static float Unstick(Vector3 bottomCentre, float sweepRadius, float span)
        {
            for (var lift = 0f; lift <= UnstickMax + 0.001f; lift += UnstickStep)
            {
                var point = bottomCentre + Vector3.up * lift;
                if (!Physics.CheckCapsule(point, point + Vector3.up * span,
                        sweepRadius, BlockMask, QueryTriggerInteraction.Ignore))
                {
                    return lift;
                }
            }
            return -1f;
        }

        /// <summary>
        /// True when the capsule, at the motor's current position (or the body's foot), overlaps
        /// blocking geometry; OnExit uses this to decide whether an interrupted dash is snapped to
        /// its destination.
        /// </summary>
        private bool CapsuleInWorld()
        {
            if (!characterBody)
            {
                return false;
            }
            var foot = characterMotor && characterMotor.Motor
                ? characterMotor.Motor.TransientPosition - rootFromFoot
                : characterBody.footPosition;
            GetCapsule(foot, out var radius, out var span, out var bottomFromFoot);
            var point = foot + bottomFromFoot;
            return Physics.CheckCapsule(point, point + Vector3.up * span,
                radius * SweepRadiusScale, BlockMask, QueryTriggerInteraction.Ignore);
        }

        /// <summary>
        /// Only the first camera rig following this body is considered, and only a basic player
        /// camera mode can be turned. Any other mode, missing instance data or a zero look vector
        /// returns false, which makes Update give up on the turn.
        /// </summary>
        private bool TurnCamera(Vector3 lookVector)
        {
            if (lookVector.sqrMagnitude < 0.0001f)
            {
                return false;
            }
            foreach (var rig in CameraRigController.readOnlyInstancesList)
            {
                if (!rig || rig.target != gameObject)
                {
                    continue;
                }

                if (!(rig.cameraMode is RoR2.CameraModes.CameraModePlayerBasic basic))
                {
                    return false;
                }

                var instance = basic.DebugGetInstanceData(rig)
                    as RoR2.CameraModes.CameraModePlayerBasic.InstanceData;
                if (instance == null)
                {
                    return false;
                }

                instance.SetPitchYawFromLookVector(lookVector.normalized);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The authority arrives once its dash ends. A remote needs three consecutive ticks within
        /// 1.5 m of the destination, and that check applies only after a positive duration has been
        /// received. Otherwise it reveals at the cap; e.g. 0.15 + 0.3 + 0.1 gives 0.55 s.
        /// </summary>
        private bool ReadyToArrive()
        {
            if (isAuthority)
            {
                if (dashing)
                {
                    return false;
                }
                arriveNote = "authority";
                return true;
            }

            var remaining = ((characterBody
                ? characterBody.footPosition
                : transform.position) - destFoot).magnitude;
            if (dashDuration > 0f)
            {
                nearTicks = remaining <= ArriveNearDestination ? nearTicks + 1 : 0;
                if (nearTicks >= ArriveNearTicks)
                {
                    arriveNote = $"remote, at the destination at {stopwatch:0.###} s"
                        + $" ({remaining:0.##} m off, {nearTicks} ticks; dash"
                        + $" {dashDuration:0.###} s)";
                    return true;
                }
            }

            var cap = dashDuration + catchUpWait + RemoteArriveMargin;
            if (stopwatch >= cap)
            {
                arriveNote = $"remote, at the {cap:0.###} s cap"
                    + $" ({remaining:0.##} m from the destination; dash"
                    + $" {dashDuration:0.###} s)";
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reveals the body by releasing the counters, then plays the blink effect, sound and flash
        /// overlays; the arrival animation plays only when flourish is true.
        /// </summary>
        private void Arrive(bool flourish = true, Vector3? effectAt = null)
        {
            ReleaseCounters();
            SpawnBlinkEffect(effectAt);
            PhainonSounds.Play("Play_Phainon_FlaresArrive", gameObject);
            AddFlashOverlays();
            if (flourish)
            {
                PlayAnim(anim, arriveDuration, 0.05f);
            }
        }

        private void ReleaseCounters()
        {
            if (!countersHeld)
            {
                return;
            }
            countersHeld = false;
            if (hurtBoxGroup)
            {
                hurtBoxGroup.hurtBoxesDeactivatorCounter--;
            }
            if (characterModel)
            {
                characterModel.invisibilityCount--;
            }
        }

        private void SpawnBlinkEffect(Vector3? origin = null)
        {
            if (!PhainonMod.Visuals.EffectCheck.IsRegistered(
                    PhainonMod.Survivors.KhaslanaForm.flaresBlinkEffect, "Flares blink effect"))
            {
                return;
            }

            var forward = characterDirection ? characterDirection.forward : Vector3.forward;
            // The final false leaves the effect unnetworked: each copy spawns its own when it
            // arrives.
            EffectManager.SpawnEffect(
                PhainonMod.Survivors.KhaslanaForm.flaresBlinkEffect,
                new EffectData
                {
                    origin = origin ?? (characterBody ? characterBody.corePosition : transform.position),
                    rotation = RoR2.Util.QuaternionSafeLookRotation(forward),
                },
                false);
        }

        /// <summary>
        /// Layers two fading flashes, 0.6 s and 0.7 s, whose alpha eases from 1 to 0; each overlay
        /// component is removed when it ends.
        /// </summary>
        private void AddFlashOverlays()
        {
            var modelTransform = GetModelTransform();
            var charModel = modelTransform ? modelTransform.GetComponent<CharacterModel>() : null;
            if (!charModel)
            {
                return;
            }

            AddOverlay(modelTransform, charModel,
                PhainonMod.Survivors.KhaslanaForm.flashBrightMaterial, 0.6f);
            AddOverlay(modelTransform, charModel,
                PhainonMod.Survivors.KhaslanaForm.flashExpandedMaterial, 0.7f);
        }

        private static void AddOverlay(Transform modelTransform, CharacterModel model,
            Material material, float duration)
        {
            if (!material)
            {
                return;
            }

            var overlay = TemporaryOverlayManager.AddOverlay(modelTransform.gameObject);
            overlay.duration = duration;
            overlay.animateShaderAlpha = true;
            overlay.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
            overlay.destroyComponentOnEnd = true;
            overlay.originalMaterial = material;
            overlay.AddToCharacterModel(model);
        }

        /// <summary>
        /// An authority dash cut short while alive is snapped to its destination only if the
        /// capsule is stuck in geometry. Collisions come back on any authority exit that left them
        /// off. A remote that passed the dash time without arriving shows the effect at the
        /// destination, without the animation. Counters, invincibility, trail and velocity are
        /// released on every path, whether or not arrival happened.
        /// </summary>
        public override void OnExit()
        {
            // A dying or destroyed body skips the snap and the remote arrival effects.
            var alive = !outer.destroying
                && healthComponent && healthComponent.alive;

            if (isAuthority)
            {
                // An interrupted dash leaves collisions off and the body possibly inside geometry,
                // which this branch resolves.
                if (dashing && alive && characterMotor)
                {
                    characterMotor.rootMotion = Vector3.zero;
                    var inWorld = CapsuleInWorld();
                    if (inWorld)
                    {
                        characterMotor.Motor.SetPosition(destRoot, true);
                    }
                    Log.Info($"Flares: interrupted at {stopwatch:0.###} s of the"
                        + $" {dashDuration:0.###} s dash (next state {nextStateName}): "
                        + (inWorld
                            ? "his capsule was in the world, moved to the destination"
                            : "left where he was (capsule clear)")
                        + ", " + RestoreCollisions());
                }
                else if (collisionsOff)
                {
                    var layerNote = RestoreCollisions();
                    if (alive)
                    {
                        Log.Info($"Flares: left at {stopwatch:0.###} s"
                            + $" (next state {nextStateName}), {layerNote}");
                    }
                }
                dashing = false;
                if (mapZoneHooked)
                {
                    RoR2.MapZone.onBodyTeleportGlobal -= OnBodyTeleport;
                    mapZoneHooked = false;
                }
            }
            else if (!arrived && alive && dashDuration > 0f && stopwatch >= dashDuration)
            {
                arrived = true;
                // The remote copy places the effect at the destination core, using the body's
                // current foot-to-core offset, rather than where its lagging position shows the
                // body.
                var coreOffset = characterBody
                    ? characterBody.corePosition - characterBody.footPosition
                    : Vector3.zero;
                var at = characterBody ? characterBody.footPosition : transform.position;
                arriveNote = $"remote, at the exit {stopwatch:0.###} s (body"
                    + $" {(at - destFoot).magnitude:0.##} m from the "
                    + "destination): effect at the destination";
                Arrive(flourish: false, effectAt: destFoot + coreOffset);
            }
            if (!arrived && alive && !isAuthority)
            {
                arriveNote = $"never (left at {stopwatch:0.###} s of the {dashDuration:0.###} s"
                    + " dash: the authority was interrupted, next state " + nextStateName + ")";
            }
            if (!isAuthority && arriveNote != "not yet")
            {
                Log.Info("Flares (remote): arrived " + arriveNote);
            }

            if (trail)
            {
                trail.Stop();
                trail = null;
            }

            // A no-op after arrival; otherwise it returns the increments taken in OnEnter.
            ReleaseCounters();
            ReleaseInvincibility(0f);

            if (isAuthority && characterMotor)
            {
                characterMotor.velocity = Vector3.zero;
                characterMotor.disableAirControlUntilCollision = false;
            }

            ReleaseIfShowing(anim, 0.1f);
            base.OnExit();
        }

        /// <summary>
        /// Sends only the destination foot and the dash duration; the read order in OnDeserialize
        /// must match this write order.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(destFoot);
            writer.Write(dashDuration);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            destFoot = reader.ReadVector3();
            dashDuration = reader.ReadSingle();
        }

        /// <summary>
        /// Records the next state's type name for the exit logs.
        /// </summary>
        public override void ModifyNextState(EntityState nextState)
        {
            base.ModifyNextState(nextState);
            nextStateName = nextState != null ? nextState.GetType().Name : "-";
        }

        /// <summary>
        /// Lower-priority states cannot interrupt this one.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        /// <summary>
        /// Unlike Flatten3, normalizes the result and falls back to world forward when the
        /// horizontal part is almost zero.
        /// </summary>
        private static Vector3 Flatten(Vector3 v)
        {
            v.y = 0f;
            return v.sqrMagnitude > 0.0001f ? v.normalized : Vector3.forward;
        }

        private static Vector3 Flatten3(Vector3 v) => new Vector3(v.x, 0f, v.z);

        /// <summary>
        /// Yaw is measured from +z toward +x, so (1, 0, 0) gives 90°. Pitch is negated so an upward
        /// look gives a negative angle, matching Quaternion.Euler in Update, where a positive x
        /// rotation tips forward downward.
        /// </summary>
        private static void ToPitchYaw(Vector3 look, out float pitch, out float yaw)
        {
            look.Normalize();
            yaw = Mathf.Atan2(look.x, look.z) * Mathf.Rad2Deg;
            pitch = -Mathf.Asin(Mathf.Clamp(look.y, -1f, 1f)) * Mathf.Rad2Deg;
        }
    }
}
