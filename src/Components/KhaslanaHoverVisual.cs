using UnityEngine;

namespace PhainonMod.Components
{
    /// <summary>
    /// Owns the Khaslana rig's local pose while that rig is shown: a tilt that follows the
    /// body's velocity, a small hover bob and the skill presentation yaw. The rig is reset
    /// to its rest pose whenever another rig is shown or this component is disabled.
    /// </summary>
    public class KhaslanaHoverVisual : MonoBehaviour
    {
        /// <summary>
        /// Tilt in degrees reached at full move speed; the tunables are static, so they apply to
        /// every instance.
        /// </summary>
        public static float maxPitch = 15f;
        public static float maxRoll = 10f;
        public static float bobAmplitude = 0.04f;
        public static float bobHz = 0.5f;
        /// <summary>
        /// Seconds for the tilt filter. Zero or below makes the tilt snap straight to its target.
        /// </summary>
        public static float tiltTimeConstant = 0.15f;

        /// <summary>
        /// The pivot sits this far below the chest child, in rig-local metres.
        /// </summary>
        internal const float PivotBelowChest = 0.3f;
        internal const float FallbackPivotHeight = 1.66f;
        /// <summary>
        /// A measured pivot outside this range is rejected and the fallback height is kept.
        /// </summary>
        private const float MinPivotHeight = 1f;
        private const float MaxPivotHeight = 2.5f;

        public float pitch { get; private set; }
        public float roll { get; private set; }
        public float bob { get; private set; }

        /// <summary>
        /// Whether the rig's local transform currently holds a pose written by this visual.
        /// </summary>
        public bool posed { get; private set; }

        /// <summary><see cref="pivotHeight"/> in metres above the rig origin along its local up
        /// axis; measured once on enable, <see cref="FallbackPivotHeight"/> until then.</summary>
        public float pivotHeight { get; private set; } = FallbackPivotHeight;

        /// <summary>Skill presentation yaw offset in degrees.</summary>
        public float skillYaw { get; private set; }

        /// <summary>Whether the yaw is currently driven toward a held facing.</summary>
        public bool facingHeld { get; private set; }

        private const string ShoulderLPath = "Main/Root_M/Spine1_M/Spine2_M/Chest_M/Scapula_L/Shoulder_L";
        private const string ShoulderRPath = "Main/Root_M/Spine1_M/Spine2_M/Chest_M/Scapula_R/Shoulder_R";
        /// <summary>
        /// Largest per-frame heading change, in degrees, carried forward when predicting the held
        /// facing.
        /// </summary>
        private const float MaxFacingStep = 20f;
        private Transform shoulderL, shoulderR;
        private float facingTarget;
        private int facingSamples;
        /// <summary>
        /// The last two sampled humanoid headings, before the skill yaw is added.
        /// </summary>
        private float poseHeading, posePrevious;

        private RoR2.CharacterBody body;
        private RoR2.CharacterMotor characterMotor;
        private RoR2.ModelLocator modelLocator;
        private KhaslanaSwapController swap;
        private Transform modelTransform, rig;
        private bool rigResolved;
        private Vector3 restPosition;
        private Quaternion restRotation = Quaternion.identity;
        private bool pivotMeasured;

        private void Awake()
        {
            body = GetComponent<RoR2.CharacterBody>();
            characterMotor = GetComponent<RoR2.CharacterMotor>();
            modelLocator = GetComponent<RoR2.ModelLocator>();
            swap = GetComponent<KhaslanaSwapController>();
        }

        private void OnEnable()
        {
            // ResolveRig is attempted only once. If the rig is missing then, this visual stays
            // idle for its lifetime, and the pivot is measured once even across re-enables.
            if (!ResolveRig() || pivotMeasured) return;
            pivotMeasured = true;
            // The pivot is measured from the chest child, falling back to a fixed height.
            string source = "fallback";
            ChildLocator childLocator = modelTransform.GetComponent<ChildLocator>();
            Transform pivotTransform = childLocator ? childLocator.FindChild("KhaslanaChest") : null;
            if (pivotTransform)
            {
                // For example, a chest at rig-local y 1.96 gives 1.66. A chest at 3.0 gives 2.7,
                // which is out of range, so 1.66 is kept.
                float above = rig.InverseTransformPoint(pivotTransform.position).y - PivotBelowChest;
                if (above >= MinPivotHeight && above <= MaxPivotHeight)
                {
                    pivotHeight = above;
                    source = $"KhaslanaChest - {PivotBelowChest}";
                }
                else source = $"fallback (KhaslanaChest gave {above:0.###}, outside {MinPivotHeight}-{MaxPivotHeight})";
            }
            Log.Info($"{(body ? body.name : base.name)}: hover pivot {pivotHeight:0.###} m rig-local ({source}); rig rest "
                     + $"pos {restPosition:F3} rot {restRotation.eulerAngles:F1}");
        }

        private void OnDisable() => ResetRig();

        private void Update()
        {
            if (!swap || !swap.HasRig || !ResolveRig()) return;
            if (swap.RigShown != KhaslanaSwapController.Rig.Khaslana)
            {
                ResetRig();
                return;
            }

            float targetPitch = 0f;
            float targetRoll = 0f;
            // While a holder owns the rig, the velocity tilt settles back to zero.
            if (swap.RigHolder == null && characterMotor && modelTransform)
            {
                Vector3 local = modelTransform.InverseTransformDirection(characterMotor.velocity);
                // Velocity is normalised by move speed, so a full-speed run gives full tilt. The
                // floor of 1 avoids dividing by zero or a tiny speed. With moveSpeed 7 and 3.5
                // forward, the target pitch is 0.5 * 15 = 7.5°.
                float speed = Mathf.Max(1f, body ? body.moveSpeed : 1f);
                float forward = Mathf.Clamp(local.z / speed, -1f, 1f);
                float right = Mathf.Clamp(local.x / speed, -1f, 1f);
                targetPitch = forward * maxPitch;
                // Positive pitch leans forward about local x. Negating roll leans the rig toward
                // its sideways motion.
                targetRoll = -right * maxRoll;
            }

            // One-pole filter toward the target with the tilt time constant.
            float dt = Time.deltaTime;
            // Frame-rate independent. At dt 1/60 and 0.15 s, blend is about 0.105, and the tilt
            // covers about 63% of the gap in 0.15 s.
            float blend = tiltTimeConstant > 0f ? 1f - Mathf.Exp(-dt / tiltTimeConstant) : 1f;
            pitch = Mathf.Lerp(pitch, targetPitch, blend);
            roll = Mathf.Lerp(roll, targetRoll, blend);
            // Phase comes from absolute time: ±0.04 m with a 2 s period at 0.5 Hz.
            bob = bobAmplitude * Mathf.Sin(2f * Mathf.PI * bobHz * Time.time);

            // Held facing: steer the yaw so the measured shoulder heading meets the target.
            // Otherwise ease toward the yaw target at the configured rate.
            if (facingHeld && facingSamples > 0)
            {
                // The sample is from the previous LateUpdate, so one more clamped step of its last
                // change predicts this frame's heading.
                float humanoidHeading = poseHeading + Mathf.Clamp(Mathf.DeltaAngle(posePrevious, poseHeading),
                                                                  -MaxFacingStep, MaxFacingStep);
                // Adding DeltaAngle keeps the yaw continuous instead of jumping by 360°. Setting
                // the target too means no ease runs once the facing is released.
                skillYaw = skillYawTarget = skillYaw + Mathf.DeltaAngle(skillYaw, facingTarget - humanoidHeading);
            }
            else if (skillYaw != skillYawTarget)
            {
                skillYaw = Mathf.MoveTowards(skillYaw, skillYawTarget, skillYawRate * dt);
                // Once the ease lands, the unwrapped yaw is folded into -180..180 so continued
                // steering cannot grow it without bound.
                if (skillYaw == skillYawTarget) skillYaw = skillYawTarget = Mathf.Repeat(skillYaw + 180f, 360f) - 180f; // Canonical +-180.
            }

            ApplyPose();
        }

        private void ApplyPose()
        {
            // Rotate about a pivot on the rig's chest rather than its origin.
            Quaternion tilt = Quaternion.Euler(pitch, 0f, roll) * Quaternion.AngleAxis(skillYaw, Vector3.up);
            // The pivot and rest pose are in the rig's parent space. Rotating the rest position
            // about the pivot keeps the chest point fixed while the origin swings.
            Vector3 pivot = restPosition + restRotation * new Vector3(0f, pivotHeight, 0f);
            rig.localRotation = tilt * restRotation;
            // The bob is added after the rotation, along the parent's up axis.
            rig.localPosition = pivot + tilt * (restPosition - pivot) + Vector3.up * bob;
            posed = true;
        }

        /// <summary>
        /// Zero the hover tilt immediately and, unless a facing is held, snap an unfinished
        /// yaw ease to its canonical target.
        /// </summary>
        internal void SettleTilt()
        {
            pitch = 0f;
            roll = 0f;
            if (!facingHeld && skillYaw != skillYawTarget) skillYaw = skillYawTarget = Mathf.Repeat(skillYawTarget + 180f, 360f) - 180f;
            // A pose is rewritten only when this visual already owns one, so a settle while
            // another rig shows leaves the transform alone.
            if (posed && rig) ApplyPose();
        }

        /// <summary>Samples the projected shoulder heading after animation for the held facing.</summary>
        private void LateUpdate()
        {
            // Sampling needs a posed rig, because the heading is derived by subtracting the yaw
            // this visual applied.
            if (!facingHeld || !posed || !modelTransform || !shoulderL || !shoulderR) return;
            Vector3 heading = Vector3.ProjectOnPlane(modelTransform.forward, Vector3.up);
            Vector3 shoulders = Vector3.ProjectOnPlane(shoulderR.position - shoulderL.position, Vector3.up);
            // A near-vertical forward or shoulder line has no usable horizontal direction, so the
            // sample is skipped.
            if (heading.sqrMagnitude < 0.000001f || shoulders.sqrMagnitude < 0.000001f) return;
            // Heading of the normal to the shoulder line, measured from the model's forward around
            // world up.
            float projected = Vector3.SignedAngle(heading, Vector3.Cross(shoulders, Vector3.up), Vector3.up);
            float humanoid = projected - skillYaw;
            // On the first sample, previous equals current, so the prediction starts with zero
            // step.
            posePrevious = facingSamples > 0 ? poseHeading : humanoid;
            poseHeading = humanoid;
            facingSamples++;
        }

        internal bool HoldFacing(float target)
        {
            if (!ResolveRig()) return false;
            // Shoulders are looked up once and cached. Without both, the hold fails and no state
            // changes.
            shoulderL = shoulderL ? shoulderL : rig.Find(ShoulderLPath);
            shoulderR = shoulderR ? shoulderR : rig.Find(ShoulderRPath);
            if (!shoulderL || !shoulderR) return false;
            facingHeld = true;
            facingTarget = target;
            // Earlier samples are dropped, so the new target is only steered by fresh ones.
            facingSamples = 0;
            skillYawTarget = skillYaw;
            return true;
        }

        internal void ReleaseFacing(float seconds)
        {
            if (!facingHeld) return;
            facingHeld = false;
            // Eases to the zero equivalent nearest the current yaw: from 350° the target is 360°,
            // not a 350° swing back.
            EaseSkillYaw(skillYaw + Mathf.DeltaAngle(skillYaw, 0f), seconds);
        }

        /// <summary>Set the skill yaw and its target at once, without easing.</summary>
        internal void SetSkillYaw(float yaw) => skillYaw = skillYawTarget = yaw;

        internal void EaseSkillYaw(float target, float seconds)
        {
            skillYawTarget = target;
            // Constant rate so the ease ends in the given time: 90° over 0.5 s gives 180°/s. A
            // non-positive duration snaps.
            skillYawRate = seconds > 0f ? Mathf.Abs(target - skillYaw) / seconds : float.PositiveInfinity;
            if (seconds <= 0f) skillYaw = target;
        }

        private float skillYawTarget, skillYawRate;

        private bool ResolveRig()
        {
            // The cached result; the rig is null when the single attempt failed.
            if (rigResolved) return rig;
            rigResolved = true;
            modelTransform = modelLocator ? modelLocator.modelTransform : null;
            if (!modelTransform || !PhainonMod.Survivors.PhainonModel.HasKhaslanaRig) return false;
            rig = modelTransform.Find("KhaslanaRig");
            if (rig)
            {
                // The rest pose is captured on this first resolve, so the rig must be unposed at
                // that moment.
                restPosition = rig.localPosition;
                restRotation = rig.localRotation;
            }
            return rig;
        }

        private void ResetRig()
        {
            pitch = 0f;
            roll = 0f;
            bob = 0f;
            // Both yaw fields: the hover would otherwise resume mid-ease, or re-ease away
            // from a stale target, the next time Khaslana shows.
            skillYaw = skillYawTarget = 0f;
            facingHeld = false;
            // The transform is restored only when this visual wrote a pose, so an unposed rig is
            // not overwritten.
            if (!posed) return;
            posed = false;
            if (rig)
            {
                rig.localPosition = restPosition;
                rig.localRotation = restRotation;
            }
        }
    }
}
