using System.Collections.Generic;
using EntityStates;
using PhainonMod.Content;
using PhainonMod.Core;
using PhainonMod.Modules;
using PhainonMod.SkillStates.Base;
using PhainonMod.SkillStates.Khaslana;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Components
{
    /// <summary>
    /// Per-master Khaslana state. The countdown below runs only on the server, and only for player
    /// masters.
    /// </summary>
    public class PhainonMasterData : UnityEngine.MonoBehaviour
    {
        public const float ExitWatchdogSeconds = 2.0f;

        public float khaslanaTimeLeft = 0;
        //Consecutive idle fixed steps, counted on the server.
        private int idleTicks;
        //Idle fixed steps before the idle pause holds the timer.
        private const int IdleHeldFlagTicks = 5;
        //Move input shorter than this counts as idle.
        internal const float IdleMoveThreshold = 0.05f;

        public bool exiting = false;
        public float exitingSince = 0f;
        public float exitDeadline = 0f;
        public bool finalHitEntered = false;
        public bool initialized = false;
        public int itemHighWater = 0;
        public bool doubleStardeath = false;

        public float hurtGainReadyAt = float.NegativeInfinity;
        public float guardWarnedAt = float.NegativeInfinity;
        /// <summary>
        /// One slot per entry of PhainonItems.All.
        /// </summary>
        public int[] expectedCounts = new int[PhainonItems.All.Count];
        //Minions stored away while the form runs, returned once it has ended.
        public readonly List<CharacterMaster> stashedMinions = new List<CharacterMaster>();
        public readonly List<CharacterMaster> lateSummons = new List<CharacterMaster>();

        private CharacterMaster master;
        //From Eidolon 6 on, Khaslana has no timer.
        public bool permanent => PhainonMasterState.GetEidolon(master) >= 6;

        private void Awake() => master = GetComponent<CharacterMaster>();

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !master || !PhainonMasterState.IsPlayerMaster(master)) return;

            if (lateSummons.Count > 0)
                MinionStash.StoreLateSummons(master, this);

            // Outside the form the hold flag is cleared and the idle count restarts.
            if (!PhainonContent.IsKhaslanaActive(master))
            {
                PhainonMasterState.SetTimerHeld(master.GetBody(), false);
                idleTicks = 0;
                //An exit flag left over from a form that has already ended is cleared.
                if (exiting) PhainonMasterState.ClearStaleExit(master, this);
                if (stashedMinions.Count > 0) MinionStash.Restore(master, "stored minions returned after the form ended");
                return;
            }

            CharacterBody body = master.GetBody();

            // While exiting, the timer never drains. If the Form machine has not reached the final
            // hit by exitDeadline, the form is reverted here instead.
            if (exiting)
            {
                //The Form machine did not reach the final hit in time: revert directly.
                if (!finalHitEntered && Time.fixedTime > exitDeadline)
                {
                    Log.Warning(master.name + ": the Form machine did not enter KhaslanaFinalHit within " +
                                (Time.fixedTime - exitingSince).ToString("0.#") + " s of the exit; reverting directly.");
                    PhainonMasterState.Revert(master);
                }
                return;
            }

            //A permanent form, or a body that is gone or dead, does not drain.
            if (permanent || !body || !body.healthComponent || !body.healthComponent.alive)
            {
                PhainonMasterState.SetTimerHeld(body, false);
                return;
            }

            //A cinematic hold freezes the timer at its current value.
            if (InCinematicHold(body))
            {
                PhainonMasterState.SetTimerHeld(body, true);
                return;
            }
            //A Stardeath strike freezes the timer while it says so.
            if (InStardeathHold(body))
            {
                PhainonMasterState.SetTimerHeld(body, true);
                return;
            }
            //A charged brace freezes the timer until it releases.
            if (InBraceHold(body))
            {
                PhainonMasterState.SetTimerHeld(body, true);
                return;
            }
            //Idle pause: after a few idle steps the timer is held.
            if (Config.khaslanaIdlePause.Value && IsIdle(body))
            {
                // Idle steps never drain. The held flag only goes up from the fifth idle step in a
                // row, so brief stops between actions do not flag the timer as held.
                if (++idleTicks >= IdleHeldFlagTicks) PhainonMasterState.SetTimerHeld(body, true);
                return;
            }

            // Only a step that reaches the drain resets idleTicks. The holds above return first
            // and leave it as it is.
            idleTicks = 0;
            PhainonMasterState.SetTimerHeld(body, false);
            khaslanaTimeLeft -= Time.fixedDeltaTime;
            // The timer is clamped at zero and the exit begins. The buffs are not refreshed on
            // that step.
            if (khaslanaTimeLeft <= 0f) { khaslanaTimeLeft = 0f; PhainonMasterState.BeginExit(master, "timer"); return; }
            PhainonMasterState.RefreshTimerBuffs(master, body);
        }

        //True while a CinematicHold owns, or is about to own, the body's Body machine.
        private static bool InCinematicHold(CharacterBody body)
        {
            EntityStateMachine deathMachine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            // A queued hold counts too, so the timer stops on the same step the hold is set.
            return deathMachine && (deathMachine.state is CinematicHold || deathMachine.nextState is CinematicHold);
        }

        //True with no move input, the Weapon machine in its main state with nothing queued,
        //and the Body machine neither in nor entering a skill state.
        internal static bool IsIdle(CharacterBody body)
        {
            InputBankTest input = body.inputBank;
            // Squared lengths are compared: an input length of 0.05 is 0.0025 squared.
            if (input && input.moveVector.sqrMagnitude > IdleMoveThreshold * IdleMoveThreshold) return false;
            EntityStateMachine weaponMachine = EntityStateMachine.FindByCustomName(body.gameObject, "Weapon");
            if (weaponMachine)
            {
                // Any queued weapon state, or any state other than the main one, counts as acting.
                if (weaponMachine.nextState != null ||
                    (weaponMachine.state != null && weaponMachine.state.GetType() != weaponMachine.mainStateType.stateType)) return false;
            }
            EntityStateMachine bodyMachine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            if (bodyMachine && (bodyMachine.state is BaseSkillState || bodyMachine.nextState is BaseSkillState)) return false;
            return true;
        }

        //Whether a Stardeath strike in the Weapon machine currently freezes the timer.
        private static bool InStardeathHold(CharacterBody body)
        {
            EntityStateMachine weaponMachine = EntityStateMachine.FindByCustomName(body.gameObject, "Weapon");
            if (weaponMachine)
            {
                StardeathVerdict verdict = weaponMachine.state as StardeathVerdict;
                // The strike itself decides. Any other weapon state does not hold.
                if (verdict != null) return verdict.freezesTimer;
            }
            return false;
        }

        //True while a Soulscorch brace holds its charge.
        private static bool InBraceHold(CharacterBody body)
        {
            EntityStateMachine weaponMachine = EntityStateMachine.FindByCustomName(body.gameObject, "Weapon");
            if (!weaponMachine || !(weaponMachine.state is SoulscorchBrace)) return false;
            KhaslanaBrace brace = KhaslanaBrace.Find(body);
            // Being in the brace state is not enough; the brace must also be armed.
            return brace && brace.Armed;
        }
    }
}
