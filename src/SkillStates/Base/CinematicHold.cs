/*
 * Holds a character's "Body" state machine in a neutral state while any state machine on the same
 * object runs an ICinematicState. Engage pushes the hold as an interrupt. Without force, this
 * happens only when the body machine is idle in its main state. On the authority, entering stops
 * movement input, turning and sprinting, and suspends equipment, key-item and interaction input.
 * FixedUpdate returns the machine to main once no cinematic state remains, and OnExit reverses the
 * suspensions only where this instance applied them.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace PhainonMod.SkillStates.Base
{
    public class CinematicHold : EntityState
    {
        internal const string BodyMachineName = "Body";

        /// <summary>
        /// Every EntityStateMachine on the object, cached on all peers in OnEnter and scanned on
        /// each authority FixedUpdate.
        /// </summary>
        private EntityStateMachine[] machines;
        private bool suspended;

        private InteractionDriver interactionDriver;

        internal static bool Engage(GameObject bodyObject, bool force)
        {
            EntityStateMachine machine = bodyObject ? EntityStateMachine.FindByCustomName(bodyObject, BodyMachineName) : null;
            if (!machine || machine.destroying) return false;

            // A hold that is already queued or running counts as success, so repeated calls do not
            // stack interrupts.
            if ((machine.nextState ?? machine.state) is CinematicHold) return true;

            // Without force, a skill or any other non-main state on the body machine blocks the
            // hold.
            if (!force && !IsFree(machine)) return false;

            return machine.SetInterruptState(new CinematicHold(), (InterruptPriority)8);
        }

        internal static void StopMomentum(CharacterMotor motor)
        {
            if (motor) motor.velocity = Vector3.zero;
        }

        internal static void FreezeFacing(CharacterDirection direction, string why)
        {
            if (!direction) return;

            float yawVelocity = direction.yRotationVelocity;

            Vector3 flat = Vector3.ProjectOnPlane(direction.moveVector, Vector3.up);
            // Signed yaw in degrees between the current facing and the flattened move vector; a
            // near-zero move vector counts as no pending turn. Both values are read before they
            // are overwritten below, so the log can describe the interrupted turn.
            float driftToTarget = flat.sqrMagnitude > 0.0001f
                ? Vector3.SignedAngle(direction.forward, flat, Vector3.up)
                : 0f;

            direction.moveVector = direction.forward;
            direction.yRotationVelocity = 0f;
            direction.xRotationVelocity = 0f;

            // Logs only a turn that was really underway: more than 5 deg/s, or more than 2 degrees
            // away from its goal.
            if (Mathf.Abs(yawVelocity) > 5f || Mathf.Abs(driftToTarget) > 2f)
            {
                Log.Info($"{direction.name}: turn stopped for {why} at yaw {direction.yaw:0} ({yawVelocity:0} deg/s, " +
                         $"{driftToTarget:0} deg short of its target)");
            }
        }

        internal static bool IsFree(EntityStateMachine machine)
        {
            EntityState state = machine ? machine.nextState ?? machine.state : null;
            // Requires an exact type match, so a subclass of the main state does not count as
            // free.
            return state != null && state.GetType() == machine.mainStateType.stateType;
        }

        internal static bool AnyCinematic(EntityStateMachine[] machines)
        {
            foreach (EntityStateMachine machine in machines)
            {
                if (!machine) continue;

                if (machine.state is ICinematicState || machine.nextState is ICinematicState) return true;
            }

            return false;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            machines = gameObject.GetComponents<EntityStateMachine>();

            // Everything below runs only on the authority, so on other peers OnExit finds
            // suspended false and no driver to restore.
            if (!isAuthority) return;

            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            FreezeFacing(characterDirection, "the cinematic hold");

            if (characterBody)
            {
                characterBody.isSprinting = false;
                // These are counters, so suspensions held by others survive; suspended records
                // that this instance incremented them, so OnExit decrements exactly once.
                characterBody.suspendEquipmentInputCount++;
                characterBody.suspendKeyItemInputCount++;
                suspended = true;
            }

            interactionDriver = GetComponent<InteractionDriver>();
            // A driver is kept only if this state turned it off, so OnExit never re-enables one
            // that something else disabled.
            if (interactionDriver && interactionDriver.enabled) interactionDriver.enabled = false;
            else interactionDriver = null;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority && !AnyCinematic(machines)) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (suspended)
            {
                suspended = false;

                if (characterBody)
                {
                    characterBody.suspendEquipmentInputCount--;
                    characterBody.suspendKeyItemInputCount--;
                }
            }

            if (interactionDriver) interactionDriver.enabled = true;
            interactionDriver = null;

            base.OnExit();
        }

        /// <summary>
        /// Entered with priority 8, but requires 9 to be interrupted, so another request at
        /// Engage's priority cannot replace a running hold.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => (InterruptPriority)9;
    }
}
