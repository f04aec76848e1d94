/*
 * Reads Phainon's gauge inputs each frame, from the live body, its master and the form state
 * machine or from the gauge's preview, and turns them into a display mode, a count of lit nodes
 * out of twelve and a fill fraction. Update always runs Read before Step. Read clears and refills
 * the per-frame fields. Step then uses the fields kept across frames (timer seen, exit latch,
 * previous Khaslana flag, preview version, last timer buff) to ease the shown seconds and to latch
 * the exit look. Step returns true on the frame a new preview version is first seen.
 */
using EntityStates;
using PhainonMod.Content;
using PhainonMod.Core;
using PhainonMod.Modules;
using PhainonMod.SkillStates.Khaslana;
using PhainonMod.SkillStates.Phainon;
using RoR2;
using UnityEngine;

namespace PhainonMod.Components
{
    /// <summary>
    /// What the HUD gauge shows this frame, as plain values. The values are read from the body and its
    /// master, or from the preview. They are then stepped into a display mode, a lit node count and a
    /// fill fraction.
    /// </summary>
    internal sealed class PhainonHudState
    {
        internal const int Nodes = 12;

        /// <summary>What the gauge is showing.</summary>
        internal enum Mode
        {
            Hidden,        //No living Phainon body.
            Phainon,       //Khaslana not active.
            PhainonReady,  //Coreflame full, Khaslana not active.
            Khaslana,      //The timer running down.
            KhaslanaPending,//Active, but no timer seen yet.
            Eternal,       //The permanent form.
            Exiting,       //Final hit, form end, or the timer run out.
        }

        internal bool valid;
        internal string reason = "no target body";

        internal int coreflame;
        internal int scourge;
        internal int eidolon;
        internal bool khaslana;
        internal bool eternal;
        internal bool finalHit;
        internal bool formEnding;

        /// <summary>
        /// Starts at -1 so the first Khaslana frame counts as a change and snaps smoothTime to the
        /// buff count.
        /// </summary>
        private int lastTimeBuff = -1;

        internal int timeBuff;
        internal bool timeHeld;
        internal float duration;
        internal int scepterCharge;
        internal bool scepter;

        internal Mode mode;
        internal int litCount;
        internal float fraction;
        internal float smoothTime;     //The displayed seconds, eased down between timer buff counts.

        //Kept across frames.
        private bool seenTimer;
        private bool exitingLatched;
        private bool wasKhaslana;
        private int seenPreviewVersion;

        internal static bool IsKhaslanaLook(Mode m)
        {
            return m == Mode.Khaslana || m == Mode.KhaslanaPending || m == Mode.Eternal || m == Mode.Exiting;
        }

        internal bool KhaslanaLook { get { return IsKhaslanaLook(mode); } }

        internal bool Update(CharacterBody body, EntityStateMachine formMachine, float scaledDeltaTime)
        {
            Read(body, formMachine);
            return Step(scaledDeltaTime);
        }

        /// <summary>
        /// Forgets the current form's memory. It runs when the preview version changes, when
        /// Khaslana begins, and on every non-Khaslana frame unless the form is ending.
        /// </summary>
        internal void ResetForm()
        {
            seenTimer = false;
            exitingLatched = false;
            lastTimeBuff = -1;
            smoothTime = 0f;
        }

        private void Read(CharacterBody body, EntityStateMachine formMachine)
        {
            // Everything is zeroed first, so an early return leaves no stale values and valid
            // stays false, which Step shows as Hidden.
            valid = false;
            reason = "";
            coreflame = scourge = eidolon = timeBuff = scepterCharge = 0;
            khaslana = eternal = finalHit = formEnding = scepter = timeHeld = false;
            duration = 0f;
            if (!body) { reason = "no target body"; return; }
            if (!PhainonContent.IsPhainonBody(body)) { reason = "not a Phainon body"; return; }
            if (!body.healthComponent || !body.healthComponent.alive) { reason = "dead"; return; }
            valid = true;

            // A preview replaces the live reads entirely. The timer buff is the preview seconds
            // rounded up, so 7.2 s gives 8. Eternal and exiting count only while the preview is in
            // Khaslana. Scepter and timeHeld stay false.
            PhainonHudGauge.Preview preview = PhainonHudGauge.CurrentPreview;
            if (preview != null)
            {
                coreflame = preview.coreflame;
                scourge = preview.scourge;
                eidolon = preview.eidolon;
                khaslana = preview.khaslana;
                eternal = preview.khaslana && preview.eternal;
                finalHit = preview.khaslana && preview.exiting;
                timeBuff = preview.khaslana && !preview.eternal && !preview.exiting
                           ? Mathf.CeilToInt(preview.seconds) : 0;
                duration = PhainonMasterState.KhaslanaDurationFor(preview.eidolon);
                return;
            }

            CharacterMaster m = body.master;
            coreflame = PhainonMasterState.GetCoreflame(m);
            scourge = PhainonMasterState.GetScourge(m);
            eidolon = PhainonMasterState.GetEidolon(m);
            scepterCharge = PhainonMasterState.GetScepterCharge(m);
            scepter = AncientScepterCompat.HasScepter(m);
            khaslana = PhainonContent.IsKhaslanaActive(m);
            eternal = body.GetBuffCount(PhainonBuffs.KhaslanaEternal) > 0;
            timeBuff = body.GetBuffCount(PhainonBuffs.KhaslanaTime);
            timeHeld = body.GetBuffCount(PhainonBuffs.KhaslanaTimeHeld) > 0;
            // A missing form machine makes both flags false.
            finalHit = formMachine && (formMachine.state is KhaslanaFinalHit || formMachine.state is KhaslanaFinalHitWait);
            formEnding = formMachine && formMachine.state is PhainonFormEnd;
            duration = PhainonMasterState.KhaslanaDuration(m);
        }

        private bool Step(float scaledDeltaTime)
        {
            bool armed = false;
            // A new preview version resets the form memory even when the body is invalid, and it
            // is reported to the caller through the return value.
            if (seenPreviewVersion != PhainonHudGauge.PreviewVersion)
            {
                seenPreviewVersion = PhainonHudGauge.PreviewVersion;
                ResetForm();
                armed = true;
            }
            if (!valid) { mode = Mode.Hidden; return armed; }

            // On the frame Khaslana starts, the previous form's latch and timer memory are
            // dropped.
            if (khaslana && !wasKhaslana) ResetForm();
            wasKhaslana = khaslana;

            if (!khaslana)
            {
                // Returns before ResetForm, so the exit latch is kept and litCount and fraction
                // keep their last values while the form ends.
                if (formEnding) { mode = Mode.Exiting; return armed; }
                ResetForm();
                // Coreflame 12 or more shows Ready with all 12 lit. Coreflame 5 lights 5.
                mode = coreflame >= Nodes ? Mode.PhainonReady : Mode.Phainon;
                litCount = Mathf.Clamp(coreflame, 0, Nodes);
                fraction = 0f;
                return armed;
            }

            //Ease the shown seconds down between timer buff counts; a held timer does not drain.
            PhainonHudGauge.Preview preview = PhainonHudGauge.CurrentPreview;
            // A new buff count snaps the shown seconds to it. Otherwise they drain by the scaled
            // delta but stay between count-1 and count. With 5 buffs, the display slides from 5 to
            // 4 and then waits for the buff to drop.
            if (preview != null) smoothTime = timeBuff > 0 ? preview.seconds : 0f;
            else if (timeBuff != lastTimeBuff) smoothTime = timeBuff;
            else if (timeBuff > 0 && !timeHeld) smoothTime = Mathf.Clamp(smoothTime - scaledDeltaTime, timeBuff - 1, timeBuff);
            lastTimeBuff = timeBuff;
            if (timeBuff > 0) seenTimer = true;

            // Exits once the final hit starts, or once a timer seen earlier reaches zero outside
            // the eternal form. The latch holds until ResetForm.
            if (finalHit || (!eternal && seenTimer && timeBuff == 0)) exitingLatched = true;

            // Exiting wins over Eternal, and Eternal wins over Pending. Eternal and Pending both
            // fill all 12 nodes.
            if (exitingLatched) mode = Mode.Exiting;
            else if (eternal) { mode = Mode.Eternal; fraction = 1f; litCount = Nodes; }
            else if (!seenTimer) { mode = Mode.KhaslanaPending; fraction = 1f; litCount = Nodes; }
            else
            {
                mode = Mode.Khaslana;
                // A duration of zero or less shows a full gauge instead of dividing by it.
                fraction = duration > 0f ? Mathf.Clamp01(smoothTime / duration) : 1f;
                // With smoothTime 4.5 and duration 9, the fraction is 0.5 and ceil(6 - 0.0001)
                // lights 6. The small offset stops float noise just above a whole count from
                // lighting an extra node.
                litCount = Mathf.Clamp(Mathf.CeilToInt(Nodes * fraction - 0.0001f), 0, Nodes);
            }
            return armed;
        }

        internal string DataText()
        {
            return "Coreflame " + coreflame.ToString() + " Scourge " + scourge.ToString() +
                   " Eidolon " + eidolon.ToString() + " KhaslanaActive " + khaslana.ToString() +
                   " eternal " + eternal.ToString() + " finalHit " + finalHit.ToString() +
                   " formEnd " + formEnding.ToString() + " " +
                   "timer buff " + timeBuff.ToString() + " held " + timeHeld.ToString() +
                   " t " + smoothTime.ToString("0.00") + " duration " + duration.ToString("0.#") +
                   " fraction " + fraction.ToString("0.###") + " lit " + litCount.ToString();
        }

        /// <summary>
        /// When hidden, the text includes the reason Read recorded.
        /// </summary>
        internal string ModeText() { return mode == Mode.Hidden ? "Hidden (" + reason + ")" : mode.ToString(); }
    }
}
