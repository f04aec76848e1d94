/*
 * Moves a character through a dash during a timed window, either toward a HurtBox or along a fixed
 * direction, by adding displacement to the motor's root motion on each tick. Progress follows the
 * forward (dz) displacement of a ClipMotion profile when one with enough travel is given, and is
 * linear in time otherwise. A caller builds one instance per dash and calls Tick with consecutive
 * previous and current state times; Travelled and the last resolved target point carry over
 * between ticks. Static helpers choose foot or surface targeting, compute stop distances, walk
 * after a target outside a dash, and set and clear fall-damage immunity.
 */
using PhainonMod.Components;
using PhainonMod.Visuals;
using RoR2;
using UnityEngine;

namespace PhainonMod.SkillStates.Base
{
    internal enum DashTargetMode { Foot, LockedHurtbox, Surface }

    internal sealed class DashMotion
    {
        /// <summary>
        /// Gap kept between the mover and its target point; foot and locked-hurtbox modes add the
        /// target body's radius on top of it.
        /// </summary>
        internal const float StopMargin = 2.5f;

        /// <summary>
        /// Also serves as the minimum upward component of a direction that counts as climbing in
        /// Move.
        /// </summary>
        private const float MinFacingLength = 0.05f;
        /// <summary>
        /// A profile whose forward travel over the window is no more than this is treated as flat,
        /// and progress falls back to linear.
        /// </summary>
        private const float MinProfileSpan = 0.01f;
        // a surface point at least this much nearer than the foot point promotes surface mode
        internal const float SurfaceSlack = 3f;

        internal readonly float dashStart;
        internal readonly float dashEnd;

        private readonly ClipMotion profile;
        private readonly float clipRate;
        private readonly float profileStart;
        private readonly float profileSpan;

        private readonly HurtBox target;
        private readonly Vector3 fixedDirection;
        private readonly float stopDistance;
        private readonly DashTargetMode mode;
        private readonly bool chase;

        /// <summary>
        /// Last resolved target point, kept so that a dash whose target is destroyed still finishes
        /// toward where the target was.
        /// </summary>
        private Vector3 lastTargetPosition;

        internal float Distance { get; }
        internal float StartDistance { get; }
        internal float Travelled { get; private set; }
        internal bool HasTarget { get; }
        internal bool UsesProfile => profile != null;
        internal bool InWindow { get; private set; }

        internal DashMotion(ClipMotion profile, float dashStart, float dashEnd, HurtBox target, float distance, Vector3 origin,
                            DashTargetMode mode = DashTargetMode.Foot, bool chase = false, float clipRate = 1f)
            : this(profile, dashStart, dashEnd, distance, clipRate)
        {
            this.target = target;
            this.mode = mode;
            this.chase = chase;

            HasTarget = target;
            // Without a target the anchor is the origin itself, so StartDistance is zero.
            lastTargetPosition = target ? TargetPoint(target, mode, origin) : origin;
            stopDistance = StopDistanceFor(target, mode);

            StartDistance = Vector3.Distance(origin, lastTargetPosition);
        }

        internal DashMotion(ClipMotion profile, float dashStart, float dashEnd, Vector3 direction, float distance, float clipRate = 1f)
            : this(profile, dashStart, dashEnd, distance, clipRate)
        {
            fixedDirection = direction.sqrMagnitude > 0f ? direction.normalized : Vector3.zero;
        }

        private DashMotion(ClipMotion profile, float dashStart, float dashEnd, float distance, float clipRate)
        {
            // A reversed window collapses to zero length at dashStart.
            dashEnd = Mathf.Max(dashStart, dashEnd);

            this.clipRate = clipRate > 0f ? clipRate : 1f;
            // The profile is sampled with the clip-time values, while the stored window is divided
            // into state time: a clip window of 0.2 to 0.6 s at rate 2 becomes 0.1 to 0.3 s.
            this.dashStart = dashStart / this.clipRate;
            this.dashEnd = dashEnd / this.clipRate;
            Distance = Mathf.Max(0f, distance);

            if (profile != null)
            {
                // The dz value at the window start becomes the zero point of progress.
                profileStart = profile.DisplacementAt(dashStart).dz;

                float span = profile.DisplacementAt(dashEnd).dz - profileStart;
                if (span > MinProfileSpan)
                {
                    this.profile = profile;
                    profileSpan = span;
                }
            }
        }

        internal DashTargetMode Mode => mode;

        internal static float StopDistanceFor(HurtBox target, DashTargetMode mode = DashTargetMode.Foot)
        {
            if (mode == DashTargetMode.Surface) return StopMargin;   // surface distance already excludes the body

            // Foot and locked-hurtbox modes stop at the margin plus the body radius: a radius of 1
            // gives 3.5 m, and a hurtbox without a body gives 2.5 m.
            CharacterBody body = target && target.healthComponent ? target.healthComponent.body : null;

            return StopMargin + (body ? body.radius : 0f);
        }

        internal static Vector3 TargetPoint(HurtBox target)
        {
            CharacterBody body = target.healthComponent ? target.healthComponent.body : null;

            // Falls back to the hurtbox's own position when no body is attached.
            return body ? body.footPosition : target.transform.position;
        }

        internal static Vector3 TargetPoint(HurtBox target, DashTargetMode mode, Vector3 from)
        {
            switch (mode)
            {
                case DashTargetMode.LockedHurtbox: return target.transform.position;
                case DashTargetMode.Surface:       return SurfacePoint(target, from);
                default:                           return TargetPoint(target);
            }
        }

        // the nearest surface point to `from`: the hurtbox collider where one is active,
        // the hurtbox centre otherwise
        internal static Vector3 SurfacePoint(HurtBox target, Vector3 from)
        {
            Collider collider = target.collider;
            if (!collider || !collider.enabled || !collider.gameObject.activeInHierarchy) return target.transform.position;

            // MeshCollider.ClosestPoint needs a convex collider; non-convex meshes fall back to their bounds.
            return collider is MeshCollider mesh && !mesh.convex
                ? collider.bounds.ClosestPoint(from)
                : collider.ClosestPoint(from);
        }

        // the decision rule:
        // stop at the body's foot point; if its surface point is nearer by more than the slack, stop there
        // instead, closer in
        internal static DashTargetMode FootOrSurface(HurtBox target, Vector3 foot)
        {
            if (!target) return DashTargetMode.Foot;

            float footGap = PlanDistance(target, foot, DashTargetMode.Foot);
            float surfaceGap = PlanDistance(target, foot, DashTargetMode.Surface);

            // Both gaps already subtract their own stop distance. For example, a foot gap of 10
            // and a surface gap of 6 gives 6 < 7, so Surface is chosen, while a surface gap of 7.5
            // keeps Foot.
            return surfaceGap < footGap - SurfaceSlack ? DashTargetMode.Surface : DashTargetMode.Foot;
        }

        // separation beyond a mode's own stop distance
        internal static float PlanDistance(HurtBox target, Vector3 origin, DashTargetMode mode = DashTargetMode.Foot)
        {
            if (!target) return 0f;

            // Clamped to zero when the origin is already inside the stop distance.
            return Mathf.Max(0f, Vector3.Distance(origin, TargetPoint(target, mode, origin)) - StopDistanceFor(target, mode));
        }

        private float Progress(float t)
        {
            // Takes state time and reads the profile back in clip time by multiplying by clipRate.
            // With profileStart 1, profileSpan 4 and a dz of 3 at t, progress is 0.5.
            if (t <= dashStart) return 0f;
            if (t >= dashEnd) return 1f;

            if (profile != null)
            {
                return Mathf.Clamp01((profile.DisplacementAt(t * clipRate).dz - profileStart) / profileSpan);
            }

            float span = dashEnd - dashStart;
            // Reached only without a profile; a zero-length window reports the dash as finished.
            return span > 0f ? (t - dashStart) / span : 1f;
        }

        // moves the body along the dash between previousTime and time; false outside the dash window
        internal bool Tick(CharacterMotor motor, CharacterDirection direction, Vector3 position, float previousTime, float time)
        {
            // A tick counts when time has advanced and the interval from previousTime to time
            // touches the window. A zero-length window is accepted even on a repeated time, so an
            // instant dash still fires.
            bool inWindow = time >= dashStart && previousTime <= dashEnd && (time > previousTime || dashEnd <= dashStart);

            // InWindow is cleared only once time passes the end, so a tick before the start leaves
            // it unchanged.
            if (!inWindow || !motor) { if (time > dashEnd) InWindow = false; return false; }
            InWindow = true;

            Vector3 dir;
            float available;

            if (HasTarget)
            {
                // When the target is destroyed, lastTargetPosition keeps its last resolved point
                // and the dash keeps heading there.
                if (target) lastTargetPosition = TargetPoint(target, mode, position);

                Vector3 toTarget = lastTargetPosition - position;
                dir = toTarget.sqrMagnitude > 0.0001f ? toTarget.normalized : Vector3.zero;
                // Room left before the stop distance; zero when already inside it.
                available = Mathf.Max(0f, toTarget.magnitude - stopDistance);
            }
            else
            {
                dir = fixedDirection;
                // Fixed dashes are capped by the distance not yet travelled.
                available = Mathf.Max(0f, Distance - Travelled);
            }

            float step;

            if (chase && HasTarget)
            {
                // what is left of the covered chase, spread over what is left of the clip
                float done = Progress(previousTime);
                // Fraction of the remaining progress that this tick covers. With done 0.5 and
                // Progress(time) 0.75 the share is 0.5, so with 6 m available and 4 m of budget
                // left the step is 2 m. A finished or zero-length window takes the whole
                // remainder.
                float share = dashEnd <= dashStart || done >= 1f ? 1f : (Progress(time) - done) / (1f - done);

                step = share * Mathf.Min(available, Mathf.Max(0f, Distance - Travelled));
            }
            else
            {
                // Non-chase steps follow the progress curve over the full Distance; an instant
                // window moves the whole distance in one tick.
                step = (Progress(time) - Progress(previousTime)) * Distance;
                if (dashEnd <= dashStart) step = Distance;
            }

            // Never moves past the stop distance or the remaining fixed distance, and never
            // backwards, even if a profile's dz dips.
            step = Mathf.Clamp(step, 0f, available);

            // Velocity is zeroed so that only the root-motion step moves the body this tick.
            motor.velocity = Vector3.zero;
            Move(motor, dir, step);

            // Counts only steps that Move actually applied; this total is the remaining budget for
            // chase and fixed dashes.
            Travelled += step > 0f && dir != Vector3.zero ? step : 0f;

            Vector3 looking = new Vector3(dir.x, 0f, dir.z);
            // Turns only when the horizontal part of the direction is long enough, so a
            // near-vertical dash keeps the current facing.
            if (direction && looking.magnitude > MinFacingLength)
            {
                looking.Normalize();
                direction.forward = looking;
                PhainonMod.Core.FacingOverride.Set(direction, looking);
            }

            return true;
        }

        // adds the step to the motor's root motion, ungrounding first when the step climbs
        private static void Move(CharacterMotor motor, Vector3 dir, float step)
        {
            if (step <= 0f || dir == Vector3.zero) return;

            // When climbing while grounded, the motor is forced to unground for 0.1 s, so it does
            // not snap back to the ground against the upward step.
            if (motor.isGrounded && dir.y > MinFacingLength)
            {
                motor.Motor.ForceUnground(0.1f);
            }

            motor.rootMotion += dir * step;
        }

        // walk after `target`'s current point, up to `maxStep` metres, stopping where a `mode`
        // dash would: on the foot point, or on the surface
        internal static float Follow(CharacterMotor motor, HurtBox target, Vector3 origin, DashTargetMode mode, float maxStep)
        {
            if (!motor || !PhainonTracker.IsAlive(target) || maxStep <= 0f) return 0f;

            Vector3 toTarget = TargetPoint(target, mode, origin) - origin;
            // Stops at the mode's stop distance; a target already within it gives a negative value
            // and no move.
            float available = Mathf.Min(maxStep, toTarget.magnitude - StopDistanceFor(target, mode));
            if (available <= 0f) return 0f;

            motor.velocity = Vector3.zero;
            Move(motor, toTarget.normalized, available);

            return available;
        }

        internal Vector3 DirectionFrom(Vector3 position)
        {
            if (!HasTarget) return fixedDirection;

            Vector3 anchor = target ? TargetPoint(target, mode, position) : lastTargetPosition;
            Vector3 toTarget = anchor - position;

            // zero when the position is already on the anchor
            return toTarget.sqrMagnitude > 0.0001f ? toTarget.normalized : Vector3.zero;
        }

        internal float DistanceToTarget(Vector3 position)
        {
            // NaN marks a fixed-direction dash; otherwise the distance is to the anchor itself,
            // without subtracting the stop distance.
            if (!HasTarget) return float.NaN;

            Vector3 anchor = target ? TargetPoint(target, mode, position) : lastTargetPosition;

            return Vector3.Distance(position, anchor);
        }

        // sets IgnoreFallDamage unless it is already set; true when this call set it
        internal static bool BeginFallImmunity(CharacterBody body)
        {
            // Returns false when the flag was already set, so the matching EndFallImmunity leaves
            // another owner's flag in place.
            if (!body || (body.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0) return false;

            body.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            return true;
        }

        internal static void EndFallImmunity(CharacterBody body, bool weSetIt)
        {
            if (weSetIt && body) body.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
        }

        /// <summary>
        /// Diagnostic summary; the window is shown in state time, after division by the clip rate.
        /// </summary>
        public override string ToString()
            => (HasTarget ? $"target {mode}{(chase ? " chase" : "")}" : "fixed")
               + $" D {Distance:0.##} m over {dashStart:0.###}-{dashEnd:0.###} s "
               + $"({(UsesProfile ? $"profile {profileSpan:0.##} m" : "linear")}{(clipRate != 1f ? $", clip x{clipRate:0.##}" : "")})";
    }
}
