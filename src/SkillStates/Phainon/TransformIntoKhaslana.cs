using EntityStates;
using PhainonMod.Components;
using PhainonMod.Content;
using PhainonMod.Core;
using PhainonMod.Modules;
using PhainonMod.SkillStates.Base;
using PhainonMod.SkillStates.Khaslana;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.SkillStates.Phainon
{
    /// <summary>
    /// The Transformation (held Special). The server asks
    /// <see cref="PhainonMasterState.TryTransform"/> to start the aspect; the authority then
    /// holds this state until the Form machine has passed through <see cref="KhaslanaSpawn"/>,
    /// ending as refused if Spawn never shows within <see cref="refusedAfter"/> plus the
    /// owner's round-trip, and at <see cref="maxDuration"/> at the latest.
    /// </summary>
    public class TransformIntoKhaslana : PhainonSkillState, ICinematicState
    {
        /// <summary>The state's hard limit in seconds.</summary>
        public static float maxDuration = 6f;

        /// <summary>
        /// Seconds, plus the owner's round-trip, after which a Form machine that never
        /// reached Spawn counts as a refused transform.
        /// </summary>
        public static float refusedAfter = 1f;

        private PhainonGlowOutline glow;
        private EntityStateMachine formMachine;
        /// <summary>Whether the Form machine has been seen in Spawn.</summary>
        private bool seenSpawn;
        private string outcome;
        /// <summary>State age at which a still-unspawned Form machine counts as refused.</summary>
        private float refuseAt;
        private float rtt;

        /// <summary>The client's round-trip time in seconds; 0 on the server or without a network manager.</summary>
        internal static float OwnerRoundTrip()
        {
            if (NetworkServer.active)
            {
                return 0f;
            }
            NetworkManagerSystem manager = NetworkManagerSystem.singleton;
            if (!manager)
            {
                return 0f;
            }
            // Uses the larger of the raw and filtered round-trip.
            return Mathf.Max(0f, Mathf.Max(manager.clientRttFixed, manager.filteredClientRttFixed));
        }

        public override void OnEnter()
        {
            base.OnEnter();
            DrawSword(flash: false);
            HoldInvincibility();
            PhainonVoice.Skill(gameObject, VoiceCue.Transform);
            if (isAuthority)
            {
                // The cinematic hold is engaged only by the authority.
                CinematicHold.Engage(gameObject, force: true);
            }
            EntityStateMachine form = EntityStateMachine.FindByCustomName(gameObject, "Form");
            // Only the authority checks refuseAt, so other instances need no round-trip. Example:
            // 1 s plus a 0.15 s round-trip refuses at 1.15 s.
            rtt = isAuthority ? OwnerRoundTrip() : 0f;
            refuseAt = refusedAfter + rtt;
            formMachine = form;
            glow = PhainonGlowOutline.ForMoment(characterBody);
            if (glow)
            {
                glow.SetGlowFollowingForm(true, 0.65f);
            }
            // Only the server attempts the transform. A refusal is only logged here; the authority
            // sees it as the Form machine never reaching Spawn.
            if (NetworkServer.active && characterBody)
            {
                CharacterMaster master = characterBody.master;
                if (!PhainonMasterState.TryTransform(master))
                {
                    Log.Warning($"{characterBody.name}: Transformation refused " +
                        $"(Coreflame {PhainonMasterState.GetCoreflame(master)}, " +
                        $"active {PhainonContent.IsKhaslanaActive(master)}, exiting {PhainonMasterState.IsExiting(master)})");
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority)
            {
                return;
            }
            bool spawn = formMachine && formMachine.state is KhaslanaSpawn;
            if (spawn)
            {
                seenSpawn = true;
            }
            // Success needs Spawn to be seen on at least one fixed step, and then left.
            if (seenSpawn && !spawn)
            {
                // The aspect has left Spawn: the transform went through
                End("ok");
                return;
            }
            // Once Spawn has been seen, only maxDuration can end the state early.
            if (!seenSpawn && fixedAge >= refuseAt)
            {
                End("refused");
                return;
            }
            if (fixedAge >= maxDuration)
            {
                End("timeout");
            }
        }

        private void End(string result)
        {
            // The first outcome wins, so the next state is set only once.
            if (outcome != null)
            {
                return;
            }
            outcome = result;
            outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            ReleaseInvincibility(0f);
            // If the Form machine is still in Spawn on exit, the glow stays following the form.
            if (glow && !(formMachine && formMachine.state is KhaslanaSpawn))
            {
                // Not in Spawn on the way out: the glow goes back
                glow.SetGlowFollowingForm(false, 0.65f);
            }
            glow = null;
            if (isAuthority)
            {
                Log.Info($"Transform: {outcome ?? "interrupted"} after {fixedAge:0.##} s " +
                    $"(refusal window {refusedAfter:0.##} + RTT {rtt:0.###} s = {refuseAt:0.###} s)");
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => (InterruptPriority)8;
    }
}
