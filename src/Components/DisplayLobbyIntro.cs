/*
 * Runs as a phase machine split across Update and LateUpdate. Waiting polls for an initialized
 * Animator for up to ten unscaled seconds and checks the config, the override state and the rate
 * parameter; Arming waits in LateUpdate for Body/IdleCombat to settle and records the baseline hip
 * and shoulder yaw; Starting cross-fades the intro and plays its sound; Playing freezes the rate
 * parameter near the clip's end and Holding keeps it at zero. While facing is on, LateUpdate
 * rewrites the rig's local rotation every frame after animation, and Restore puts it back on
 * finish, disable or Replay.
 */
using PhainonMod.Modules;
using PhainonMod.Visuals;
using System.Collections.Generic;
using UnityEngine;

namespace PhainonMod.Components
{
    // The display token's intro: FullBody, Override's LobbyReady state is cross-faded in, and
    // when the rate parameter exists its last frame is held. The clip turns the token away from
    // the camera, so the turn measured on the hips (optionally blended with the shoulders) is
    // countered on the rig child while the state plays, then faded out and restored.
    public class DisplayLobbyIntro : MonoBehaviour
    {
        private enum Phase { Waiting, Arming, Starting, Playing, Holding, Done }

        /// <summary>
        /// Shared by every instance; this is the part of the turn Excess leaves uncountered, and a
        /// value at or below 0.01 makes the whole turn countered.
        /// </summary>
        internal static float residualDeg = 30f;
        /// <summary>
        /// Shared by every instance; Blend clamps it to 0..1, where 0 measures only the hips and 1
        /// only the shoulders.
        /// </summary>
        internal static float shoulderWeight = 0f;

        internal const string LayerName = "FullBody, Override";
        internal const string StateName = "LobbyReady";
        internal const string ClipName = "PhainonLobbyReady";
        internal const string RateParam = "LobbyReady.playbackRate";
        internal const string SoundEvent = "Play_PhainonHSR_Skill01_Ready";

        internal const float FadeIn = 0.2f;

        private const float GiveUpAfter = 10f; // real seconds before this deadline gives up for good
        internal const float EaseOut = 0.25f;
        /// <summary>
        /// Used twice: as a multiple of one frame's normalized step when deciding to freeze the
        /// clip, and as extra seconds in the hard-stop deadline.
        /// </summary>
        private const float StopMargin = 1.5f;

        private static readonly string[] HipBones = { "Hip_L", "Hip_R" };
        private static readonly string[] ShoulderBones = { "Shoulder_L", "Shoulder_R" };
        /// <summary>
        /// Only part of the hard-stop deadline in LateUpdate.
        /// </summary>
        private const float ExitFade = 0.5f;
        private const float FallbackLength = 3.333f; // used when no clip data is available
        private const float TraceInterval = 0.25f;
        private const string BodyLayerName = "Body";
        private const string IdleStateName = "IdleCombat";
        /// <summary>
        /// Seconds Arming waits for the idle before taking the baseline from whatever pose is
        /// current.
        /// </summary>
        private const float MaxSettle = 1f;

        private static readonly int RateHash = Animator.StringToHash(RateParam);

        /// <summary>
        /// Static, so each warning is logged once per session across all displays.
        /// </summary>
        private static bool missingStateLogged;
        private static bool missingRateLogged;

        private Animator animator;
        private int layer = -1;
        private float waited;
        private Phase phase;
        private int stateShortHash;
        private int stateFullHash;
        private bool canHold;
        private float clipLength = FallbackLength;

        private bool facing;
        private Transform rig;
        private Transform hipL;
        private Transform hipR;
        private Transform shoulderL;
        private Transform shoulderR;
        private Quaternion restRotation = Quaternion.identity;
        /// <summary>
        /// True only after LateUpdate has written the rig rotation, so Restore never overwrites a
        /// rotation this component did not set.
        /// </summary>
        private bool posed;
        /// <summary>
        /// Both axes are in the rig's own local space, fixed in ResolveFacing from the rest
        /// rotation.
        /// </summary>
        private Vector3 upRig;
        private Vector3 forwardRig;
        private float baseHips;     // hip line yaw at the settled idle
        private float baseShoulders;
        private float yaw;          // accumulated yaw of the weighted blend of the two lines
        /// <summary>
        /// The previous raw wrapped angle, used to unwrap yaw across the ±180 boundary.
        /// </summary>
        private float lastRawYaw;
        private float baseYaw;
        private float applied;
        private float playTime;
        private float nextTrace;
        private float peakDelta;    // extreme turn of the measured blend
        private float peakApplied;
        private float peakShoulders;
        private float armingTime;
        /// <summary>
        /// Play time at which the state was first seen left; negative while still in it.
        /// </summary>
        private float leftStateAt = -1f;
        private string baselineNote = "";

        private void Update()
        {
            // Arming is handled in LateUpdate, and Done needs nothing because Finish disables the
            // component.
            switch (phase)
            {
                case Phase.Waiting:
                    WaitForAnimator();
                    return;

                // Starting is only reached from Arming, once the baseline is recorded, so facing
                // is switched on here and the per-play counters and peaks reset.
                case Phase.Starting:
                    Play("facing the camera (residual " + residualDeg.ToString("0") + " deg, hips"
                        + (shoulderWeight > 0f ? " " + (1f - shoulderWeight).ToString("0.##") + " / shoulders " + shoulderWeight.ToString("0.##") : "")
                        + ", idle baseline " + baselineNote + ")");
                    phase = Phase.Playing;
                    facing = true;
                    playTime = 0f;
                    leftStateAt = -1f;
                    nextTrace = 0f;
                    peakDelta = peakApplied = peakShoulders = 0f;
                    return;

                case Phase.Playing:
                    TryHold();
                    return;

                case Phase.Holding:
                {
                    // With facing on, LateUpdate owns the exit, so Holding only ends here when
                    // facing is off.
                    if (!animator) { Finish(); return; }
                    // Without facing, leaving the state ends the intro.
                    if (!facing && !InState()) { Finish(); return; }
                    // Keep the clip parked on its last frame.
                    if (animator.GetFloat(RateHash) != 0f) animator.SetFloat(RateHash, 0f);
                    return;
                }
            }
        }

        // Stop the clip just before it reaches its end so it holds the last frame instead of
        // wrapping back to frame 0.
        private void TryHold()
        {
            if (!animator) { Finish(); return; }
            // Without the rate parameter the clip cannot be frozen and runs out on its own; during
            // a transition the current state info still describes the source state.
            if (!canHold || animator.IsInTransition(layer)) return;
            AnimatorStateInfo now = animator.GetCurrentAnimatorStateInfo(layer);
            // Both hashes must differ before the state counts as left, since either one may be the
            // hash that matched.
            if (now.shortNameHash != stateShortHash && now.fullPathHash != stateFullHash)
            {
                // The graph already moved past the state.
                if (!facing) Finish();
                return;
            }
            // step is one frame's advance in normalized time. Example: a 3.333 s clip at speed 1
            // and 60 fps gives step ≈ 0.005, so the freeze happens once normalizedTime reaches
            // about 0.9925.
            float effective = now.length > 0f ? Mathf.Min(clipLength, now.length) : clipLength;
            float step = Time.deltaTime * Mathf.Abs(now.speed * now.speedMultiplier) / Mathf.Max(effective, 0.01f);
            if (now.normalizedTime + step * StopMargin < 1f) return;

            animator.SetFloat(RateHash, 0f);
            phase = Phase.Holding;
            Log.Info("Lobby: holding " + StateName + "'s last frame (normalized "
                + now.normalizedTime.ToString("0.000") + ")"
                + (facing ? ", counter-turn " + applied.ToString("+0.0;-0.0;0") + " deg (measured turn peak "
                    + peakDelta.ToString("+0.0;-0.0;0") + " deg, " + "seen " + (peakDelta + peakApplied).ToString("+0.0;-0.0;0") + ")" : ""));
        }

        private void WaitForAnimator()
        {
            // Unscaled time, so the ten-second deadline still runs out when the game's time scale
            // is zero.
            waited += Time.unscaledDeltaTime;
            if (!animator) animator = GetComponentInChildren<Animator>();
            if (!animator || !animator.runtimeAnimatorController || !animator.isInitialized)
            {
                if (waited > GiveUpAfter)
                {
                    Finish();
                    Log.Debug("Lobby: no initialized display Animator after " + GiveUpAfter + " s; no intro");
                }
                return;
            }

            if (!Config.lobbyIntro.Value) { Finish(); return; }

            layer = animator.GetLayerIndex(LayerName);
            // StateHash also stores both hashes that Play, TryHold and InState compare against; a
            // missing layer counts as a missing state.
            if ((layer < 0 ? 0 : StateHash(layer)) == 0)
            {
                if (!missingStateLogged)
                {
                    missingStateLogged = true;
                    Log.Warning("Lobby: no " + LayerName + "/" + StateName + " in the display's "
                        + animator.runtimeAnimatorController.name + " (bundle older than M9); the display only idles");
                }
                Finish();
                return;
            }

            ClipInfo clip;
            // The clip length feeds the freeze step and the hard stop; FallbackLength covers a
            // missing or zero-length entry.
            clipLength = ClipData.TryGet(ClipName, out clip) && clip.length > 0f ? clip.length : FallbackLength;

            canHold = HasFloat(RateHash);
            if (!canHold && !missingRateLogged)
            {
                missingRateLogged = true;
                Log.Warning("Lobby: no float " + RateParam + " in the display's "
                    + animator.runtimeAnimatorController.name + "; the intro fades back to the idle instead of holding its last frame");
            }

            // The turn is countered in LateUpdate while the clip plays, with an exit fade once
            // the state is left.
            facing = false;
            // Without facing, a holdable intro goes to Playing so TryHold can freeze it; otherwise
            // the cross-fade is fired and the component disables itself at once, leaving the rest
            // to the graph.
            if (!Config.lobbyFaceCamera.Value)
            {
                Play("facing off (config)");
                phase = canHold ? Phase.Playing : Phase.Done;
                enabled = canHold;
                return;
            }

            string missing;
            if (!ResolveFacing(out missing))
            {
                Play("facing off (no " + missing + " under the display rig)");
                phase = canHold ? Phase.Playing : Phase.Done;
                enabled = canHold;
                return;
            }

            // The baseline is the rig's orientation during the settled idle, so arm in
            // LateUpdate until IdleCombat is actually there.
            phase = Phase.Arming;
            armingTime = 0f;
        }

        /// <summary>
        /// LateUpdate runs after the Animator has posed the bones, so the measured lines reflect
        /// this frame's pose.
        /// </summary>
        private void LateUpdate()
        {
            if (phase == Phase.Arming)
            {
                if (!BonesAlive() || !animator) { Finish(); return; }
                armingTime += Time.deltaTime;
                string settled;
                // Waits until the idle is settled or MaxSettle seconds have passed, whichever
                // comes first; settled stays null on the timeout.
                if (!IdleSettled(out settled) && armingTime < MaxSettle) return;

                baselineNote = (settled ?? "not settled after " + MaxSettle + " s") + " at +" + armingTime.ToString("0.00") + " s";
                MeasureLines(out baseHips, out baseShoulders);
                // yaw and baseYaw start equal, so the measured turn begins at zero.
                lastRawYaw = Blend(baseHips, baseShoulders);
                yaw = lastRawYaw;
                baseYaw = yaw;
                phase = Phase.Starting;
                return;
            }

            if ((phase == Phase.Playing || phase == Phase.Holding) && facing)
            {
                if (!BonesAlive() || !animator) { Finish(); return; }

                float dt = Time.deltaTime;
                playTime += dt;
                MeasureLines(out float hips, out float shoulders);
                float raw = Blend(hips, shoulders);
                // Accumulating DeltaAngle unwraps the angle: raw going from 170 to -175 adds 15,
                // giving 185 instead of a jump of 345.
                yaw += Mathf.DeltaAngle(lastRawYaw, raw);
                lastRawYaw = raw;

                float deltaYaw = yaw - baseYaw;
                float shoulderDeltaYaw = Mathf.DeltaAngle(baseShoulders, shoulders);
                // Example with residualDeg 30: a 90 degree turn gives Excess ≈ 60.2, so the
                // counter-turn is about -60.2 and about 29.9 stays visible; a 10 degree turn is
                // countered by only about 0.4.
                float wanted = -Mathf.Sign(deltaYaw) * Excess(Mathf.Abs(deltaYaw));

                // Once the state is left, the counter-turn eases out.
                bool inState = InState();
                if (!inState && leftStateAt < 0f) leftStateAt = playTime;
                // exit drops linearly from 1 to 0 over EaseOut; 0.1 s after leaving, with EaseOut
                // 0.25, the counter-turn is at 60 percent.
                float exit = leftStateAt < 0f ? 1f : Mathf.Clamp01(1f - (playTime - leftStateAt) / EaseOut);
                applied = wanted * exit;
                if (Mathf.Abs(deltaYaw) > Mathf.Abs(peakDelta)) peakDelta = deltaYaw;
                if (Mathf.Abs(shoulderDeltaYaw) > Mathf.Abs(peakShoulders)) peakShoulders = shoulderDeltaYaw;
                if (Mathf.Abs(applied) > Mathf.Abs(peakApplied)) peakApplied = applied;
                if (playTime >= nextTrace)
                {
                    nextTrace += TraceInterval;
                    Log.Debug("Lobby: facing t " + playTime.ToString("0.00") + " s, " + (inState ? "in state" : "left")
                        + ", hips " + Mathf.DeltaAngle(baseHips, hips).ToString("+0.0;-0.0;0") + " "
                        + "shoulders " + shoulderDeltaYaw.ToString("+0.0;-0.0;0") + " measured " + deltaYaw.ToString("+0.0;-0.0;0") + ", counter-turn "
                        + applied.ToString("+0.0;-0.0;0") + " deg " + "(seen " + (deltaYaw + applied).ToString("+0.0;-0.0;0") + ")");
                }

                // Done once the ease-out after leaving the state is over, or as a hard stop when
                // the clip never left the state.
                bool faded = leftStateAt >= 0f && playTime - leftStateAt >= EaseOut;
                // Only Playing has a hard stop; in Holding the parked clip keeps InState true, so
                // the counter-turn stays applied until the state is left.
                bool hardStop = phase == Phase.Playing && playTime > clipLength + ExitFade + StopMargin;
                if (faded || hardStop)
                {
                    Restore();
                    Log.Info("Lobby: facing done after " + playTime.ToString("0.00") + " s" + (hardStop && !faded ? " (hard stop)" : "") + ": measured turn peak "
                        + peakDelta.ToString("+0.0;-0.0;0") + " deg (shoulders " + peakShoulders.ToString("+0.0;-0.0;0") + "), counter-turn peak "
                        + peakApplied.ToString("+0.0;-0.0;0") + " deg " + "(seen " + (peakDelta + peakApplied).ToString("+0.0;-0.0;0") + "), residual " + residualDeg.ToString("0")
                        + " deg; turn left at the end " + deltaYaw.ToString("+0.0;-0.0;0")
                        + " deg; rig rotation restored " + restRotation.eulerAngles.ToString("F1"));
                    Finish();
                    return;
                }

                // Left-multiplying rotates about the parent's up axis, on top of the rotation
                // captured in ResolveFacing rather than accumulating frame to frame.
                rig.localRotation = Quaternion.AngleAxis(applied, Vector3.up) * restRotation;
                posed = true;
            }
        }

        private void OnDisable()
        {
            // Finish also reaches here by setting enabled to false, so finishing puts the rig
            // back.
            Restore();
        }

        // Put the intro back to its first phase so the next show runs it again.
        internal void Replay()
        {
            // Restore first, so the next run's ResolveFacing captures the rest rotation instead of
            // a countered one.
            Restore();
            phase = Phase.Waiting;
            waited = 0f;
            enabled = true;
        }

        internal string Describe()
        {
            // One-line diagnostic summary; reads the rig only when one was resolved.
            return name + ": phase " + phase + ", t " + playTime.ToString("0.00") + " s, counter-turn "
                + applied.ToString("+0.0;-0.0;0") + " deg, rig " + (rig ? rig.localRotation.eulerAngles.ToString("F1") + " (rest " + restRotation.eulerAngles.ToString("F1") + ")" : "none");
        }

        private void Play(string facingNote)
        {
            // The rate is set before the cross-fade so the clip plays from its start.
            if (canHold) animator.SetFloat(RateHash, 1f);
            // Uses the short hash when the layer has it, else the full path; the zero offset
            // starts the state from its beginning.
            animator.CrossFadeInFixedTime(
                stateShortHash != 0 && animator.HasState(layer, stateShortHash) ? stateShortHash : stateFullHash,
                FadeIn, layer, 0f);

            string sound;
            // The sound is skipped when disabled in config or when the bank is not loaded; the
            // text only feeds the log line.
            if (!Config.lobbyIntroSound.Value) sound = "sound off (config)";
            else if (!PhainonSounds.BankLoaded) sound = "no sound (PhainonBank.bnk not loaded)";
            else
            {
                uint id = PhainonSounds.Play(SoundEvent, gameObject);
                sound = "sound " + SoundEvent + " (playing id " + id + ")";
            }

            ClipInfo clip;
            string clipNote = ClipData.TryGet(ClipName, out clip) ? ClipName + " " + clip.length.ToString("0.###") + " s" : ClipName + ", no clip data";
            Log.Info("Lobby: intro " + LayerName + "/" + StateName + " (" + clipNote + "), fade in " + FadeIn + " s, then "
                + (canHold ? "holds its last frame" : "back to IdleCombat") + "; " + sound + "; " + facingNote);
        }

        // Nothing is left to do; Replay turns the component back on.
        private void Finish()
        {
            // Disabling stops both Update and LateUpdate and triggers OnDisable, which restores
            // the rig.
            phase = Phase.Done;
            enabled = false;
        }

        private void Restore()
        {
            applied = 0f;
            if (posed && rig) rig.localRotation = restRotation;
            posed = false;
        }

        private bool HasFloat(int hash)
        {
            foreach (var p in animator.parameters)
                if (p.nameHash == hash && p.type == AnimatorControllerParameterType.Float) return true;
            return false;
        }

        // Tries the short name first, then the full path. Returns 0 when neither exists.
        private int StateHash(int layerIndex)
        {
            // Both hashes are stored whichever one matches, because later checks compare against
            // either.
            stateShortHash = Animator.StringToHash(StateName);
            stateFullHash = Animator.StringToHash(LayerName + "." + StateName);
            if (animator.HasState(layerIndex, stateShortHash)) return stateShortHash;
            return animator.HasState(layerIndex, stateFullHash) ? stateFullHash : 0;
        }

        private bool IdleSettled(out string note)
        {
            note = null;
            int layerIndex = animator.GetLayerIndex(BodyLayerName);
            int shortHash = Animator.StringToHash(IdleStateName);
            int fullPath = Animator.StringToHash(BodyLayerName + "." + IdleStateName);
            // Without a Body layer or IdleCombat state, the current pose is accepted as the
            // baseline at once.
            if (layerIndex < 0 || (!animator.HasState(layerIndex, shortHash) && !animator.HasState(layerIndex, fullPath)))
            {
                note = "current pose (no " + BodyLayerName + "/" + IdleStateName + ")";
                return true;
            }
            AnimatorStateInfo now = animator.GetCurrentAnimatorStateInfo(layerIndex);
            // A transition into or out of the idle does not count as settled.
            if ((now.shortNameHash == shortHash || now.fullPathHash == fullPath) && !animator.IsInTransition(layerIndex))
            {
                note = IdleStateName;
                return true;
            }
            return false;
        }

        private bool InState()
        {
            AnimatorStateInfo now = animator.GetCurrentAnimatorStateInfo(layer);
            if (now.shortNameHash == stateShortHash || now.fullPathHash == stateFullHash) return true;
            // A transition into the state also counts, so the fade-in is not mistaken for leaving
            // it.
            if (!animator.IsInTransition(layer)) return false;
            AnimatorStateInfo next = animator.GetNextAnimatorStateInfo(layer);
            return next.shortNameHash == stateShortHash || next.fullPathHash == stateFullHash;
        }

        // The rig is the Animator's transform, which must be a child of the display root.
        private bool ResolveFacing(out string missing)
        {
            rig = animator.transform;
            missing = null;
            // The counter-turn is written to the Animator's transform, so it has to be a separate
            // child rather than this root.
            if (rig == transform) { missing = "rig child (the Animator is on the display root)"; return false; }
            var bones = FindBones(rig, HipBones[0], HipBones[1], ShoulderBones[0], ShoulderBones[1]);
            bones.TryGetValue(HipBones[0], out hipL);
            bones.TryGetValue(HipBones[1], out hipR);
            bones.TryGetValue(ShoulderBones[0], out shoulderL);
            bones.TryGetValue(ShoulderBones[1], out shoulderR);
            if (!hipL || !hipR) { missing = "Hip_L/Hip_R"; return false; }
            // Without shoulder bones both shoulder lines reuse the hips, so Blend returns the hip
            // yaw whatever the weight.
            if (!shoulderL || !shoulderR) { shoulderL = hipL; shoulderR = hipR; }
            restRotation = rig.localRotation;
            posed = false;
            // upRig is the parent's up axis expressed in the rig's rest axes. Bone positions are
            // measured in rig space, so the counter-turn on the rig does not feed back into the
            // measurement.
            Quaternion toParent = Quaternion.Inverse(restRotation);
            upRig = (toParent * Vector3.up).normalized;
            forwardRig = Vector3.ProjectOnPlane(toParent * Vector3.forward, upRig);
            // If forward is parallel to up, project right instead.
            if (forwardRig.sqrMagnitude < 1e-6f) forwardRig = Vector3.ProjectOnPlane(toParent * Vector3.right, upRig);
            forwardRig.Normalize();
            return true;
        }

        private bool BonesAlive()
        {
            // Unity's null check, so a destroyed bone or rig ends the intro.
            return rig && hipL && hipR && shoulderL && shoulderR;
        }

        private void MeasureLines(out float hips, out float shoulders)
        {
            hips = LineYaw(hipL, hipR);
            shoulders = LineYaw(shoulderL, shoulderR);
        }

        // Signed azimuth of the vector from the left joint to the right joint in the rig's
        // horizontal plane.
        private float LineYaw(Transform left, Transform right)
        {
            Vector3 line = Vector3.ProjectOnPlane(rig.InverseTransformPoint(right.position) - rig.InverseTransformPoint(left.position), upRig);
            // Coincident or vertically aligned joints give no direction, read as 0 degrees.
            if (line.sqrMagnitude < 1e-10f) return 0f;
            return Vector3.SignedAngle(forwardRig, line, upRig);
        }

        private static float Blend(float hips, float shoulders)
        {
            // Interpolates along the shortest arc: hips 10, shoulders 30 and weight 0.25 give 15.
            return hips + Mathf.Clamp01(shoulderWeight) * Mathf.DeltaAngle(hips, shoulders);
        }

        // Cancel the measured turn except a residual that grows towards residualDeg at large angles.
        private static float Excess(float turn)
        {
            float residual = residualDeg;
            // A residual at or below 0.01 degrees cancels the whole turn.
            if (residual <= 0.01f) return turn;
            return Mathf.Max(0f, turn - residual * (float)System.Math.Tanh(turn / residual));
        }

        private static Dictionary<string, Transform> FindBones(Transform root, params string[] names)
        {
            var wanted = new HashSet<string>(names);
            var found = new Dictionary<string, Transform>();
            var queue = new Queue<Transform>();
            queue.Enqueue(root);
            // Breadth-first, stopping once every name is found; with duplicate names the first one
            // in breadth order, the shallowest, is kept.
            while (queue.Count > 0 && found.Count < wanted.Count)
            {
                Transform t = queue.Dequeue();
                if (wanted.Contains(t.name) && !found.ContainsKey(t.name)) found[t.name] = t;
                foreach (Transform child in t) queue.Enqueue(child);
            }
            return found;
        }
    }
}
