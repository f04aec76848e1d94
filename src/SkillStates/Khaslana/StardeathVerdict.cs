using System;
using EntityStates;
using PhainonMod.Components;
using PhainonMod.Core;
using PhainonMod.Modules;
using PhainonMod.SkillStates.Base;
using PhainonMod.Survivors;
using PhainonMod.Visuals;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using VoiceCue = PhainonMod.Modules.VoiceCue;

namespace PhainonMod.SkillStates.Khaslana
{
    // Khaslana's Stardeath Verdict: a channel that drops a row of small meteors, each on a random enemy
    // (or around his feet when none is near), then one giant meteor on his locked target, else the nearest
    // enemy, else the ground below him. A cast costs 4 Scourge; with the Scepter and 6 Charge it runs twice.
    // The first hit heals him once; a single cast also gains 1 Charge once.
    public class StardeathVerdict : PhainonSkillState
    {
        internal const int CrowdThreshold = 5;
        internal const float Rate = 2f;
        internal const float GiantImpactDelay = 1.0f;   // the ball's final slam beat
        internal const float TailAfterGiant = 0.25f;    // tiny tail so the slam reads before the end
        internal const float GiantWarningRadius = 12f;
        internal const float NoTargetScatter = 8f;      // 16 m across around his feet when nobody is close
        internal const float MinMiniInterval = 0.02f;   // runtime clamp so several landings never share a beat
        internal const float MiniSpawnGap = 10f;        // metres above a fallback ground point, and the gap kept
                                                        // between a mini's start and the ball
        internal const int MaxLeftOutGroups = 6;        // per-model breakdown in the cast log (logging only)
        internal const float FallbackReadyDuration = 1f;  // no clip authored
        internal const float FallbackSnapTime = 0.6f;
        internal const float FallbackLoopLength = 1f;

        internal const bool SkipProjectiles = true;

        private const bool TargetsNewt = true;

        private const DamageColorIndex TrueDamageColor = (DamageColorIndex)230;

        private int totalMinis;
        private float snapTime;
        private float interval;
        private float impactDelay;
        private float giantLaunchTime;
        private float giantImpactTime;
        private float holdUntil;
        private float duration;
        private AnimRef readyRef;
        private AnimRef loopRef;
        private ClipInfo loopClip;
        private float readyLength;
        private float loopLength;
        private bool loopStarted;
        private EntityStateMachine formMachine;
        private bool giantCuePlayed;
        private bool refused;
        private int miniCrits;
        private CharacterMaster master;
        private int launchedMinis;
        private int miniHits;
        private int miniSkipped;
        private Meteor giant;
        private bool giantLanded;
        private bool giantPointPicked;
        private Vector3 giantPoint;
        private StardeathLayout.Layout giantLayout;
        private bool ballSpawned;
        private float ballSpawnAge;
        private float ballHang;
        private int miniFallsFromBall;
        private int miniFallsStraight;
        private float miniFallMax;
        private bool doneLogged;
        private AttackUtil.DealtTally verdictTally;
        private int picks;
        private HurtBox lockedTarget;
        internal int doublePart;
        private bool chargeGained;
        private bool healedOnHit;
        private float healed;
        private int crowdEnemies;
        private int crowdExtra;
        internal bool freezesTimer;
        private float damageMultiplier = 1f;
        private float crowdMultiplier = 1f;

        public static float miniDamageCoefficient => PhainonMod.Modules.Config.stardeathMiniDamage.Value;
        public static float giantDamageCoefficient => PhainonMod.Modules.Config.stardeathGiantDamage.Value;
        public static int miniCount = 16;

        // Crowd damage: each enemy above the first 5 (counted once, around the caster) adds CrowdShare / 5
        // to the damage factor, which is then spread over the extra minis (see CrowdFactor).
        internal static float CrowdShare => Mathf.Max(0f, PhainonMod.Modules.Config.stardeathCrowdShare.Value);
        // Rate 2: the configured mini spacing and impact delay, halved.
        internal static float MiniInterval => Mathf.Max(MinMiniInterval, PhainonMod.Modules.Config.stardeathMiniInterval.Value / 2f);
        internal static float MiniImpactDelay => Mathf.Max(0f, PhainonMod.Modules.Config.stardeathMiniImpactDelay.Value) / 2f;

        public override void OnEnter()
        {
            base.OnEnter();

            var viz = Visuals;
            readyRef = viz.stardeath;
            loopRef = viz.stardeathLoop;
            var readyClip = viz.Timing(readyRef);
            loopClip = loopRef.IsValid ? viz.Timing(loopRef) : null;
            if (readyClip != null && readyClip.length > 0f)
            {
                readyLength = readyClip.length;
                // The snap is clamped inside the ready clip before halving. A clip without a
                // "snap" mark uses the 0.6 s fallback.
                snapTime = Mathf.Min(readyClip.HitTime("snap", FallbackSnapTime), readyLength);
            }
            else
            {
                readyLength = FallbackReadyDuration;
                snapTime = FallbackSnapTime;
            }
            loopLength = loopClip != null && loopClip.length > 0f ? loopClip.length : FallbackLoopLength;

            // Rate 2: the clips and the whole timeline run at double speed.
            readyLength /= 2f;
            snapTime /= 2f;
            loopLength /= 2f;
            interval = MiniInterval;
            impactDelay = MiniImpactDelay;

            int count = totalMinis = Mathf.Max(0, miniCount);
            // Worked example: a snap of 0.3 s, 16 minis 0.05 s apart and a 0.2 s impact delay give
            // a last mini impact of 0.3 + 15 * 0.05 + 0.2 = 1.25 s. The giant launches at 0.3 + 16
            // * 0.05 = 1.1 s and lands at 2.1 s, and the state ends at 2.35 s. With no minis the
            // giant launches at the snap.
            float lastMiniImpact = count > 0 ? snapTime + (count - 1) * interval + impactDelay : 0f;
            giantLaunchTime = snapTime + count * interval;
            giantImpactTime = giantLaunchTime + GiantImpactDelay;
            holdUntil = Mathf.Max(giantImpactTime, lastMiniImpact);
            duration = holdUntil + TailAfterGiant;

            PlayAnim(readyRef, readyLength, 0.05f);
            HideWeaponIfClipSays(readyClip, "KhaslanaWeaponMesh");

            formMachine = EntityStateMachine.FindByCustomName(gameObject, "Form");
            StartAimMode(duration, true);
            if (characterBody) characterBody.SetAimTimer(duration);

            if (isAuthority)
            {
                lockedTarget = LockedTarget();
                // With the Scepter and 6 Charge, the cast runs twice.
                var casterMaster = characterBody ? characterBody.master : null;
                // The authority only proposes the double cast. The server checks again in
                // EnterServer and may fall back to a normal cast. An authority still holding 1
                // then chains into part 2, and the server refuses that part because no bill is
                // open.
                if (doublePart == 0 && PhainonMod.Modules.AncientScepterCompat.HasScepter(casterMaster)
                        && PhainonMasterState.GetScepterCharge(casterMaster) >= PhainonMasterState.DoubleStardeathCharge) doublePart = 1;
            }    

            if (NetworkServer.active)
            {
                EnterServer(count, lastMiniImpact);
            }

            if (!refused)
            {
                PlayLongCue("Play_Phainon_Stardeath", duration);
                PhainonVoice.Skill(gameObject, VoiceCue.Stardeath);
            }
        }

        private void EnterServer(int count, float lastMiniImpact)
        {
            master = characterBody ? characterBody.master : null;
            int scourgeAtStart = PhainonMasterState.GetScourge(master);
            var data = PhainonMasterState.GetData(master);
            // The second part refuses once the final hit has started or when the first part's bill is not
            // open; the first part refuses while the form is exiting.
            bool secondPart = doublePart == 2;
            // Part 2 is checked against the final hit because it follows part 1 directly. Part 1
            // and a normal cast are checked against the form exiting.
            bool formEnding = secondPart ? PhainonMasterState.IsFinalHitStarted(master)
                                         : PhainonMasterState.IsExiting(master);
            if (!master || !PhainonMasterState.IsKhaslanaActive(master)
                || formEnding || scourgeAtStart < 4
                || (secondPart && (!data || !data.doubleStardeath)))
            {
                refused = true;
                Log.Warning($"Stardeath: refused (Scourge {scourgeAtStart}, active {PhainonMasterState.IsKhaslanaActive(master)}, " +
                            $"exiting {PhainonMasterState.IsExiting(master)}" + (secondPart
                                ? $", double 2/2, first cast's bill {(data && data.doubleStardeath ? "open" : "missing")})" : ")"));
                return;
            }

            // A double cast opens its own Charge bill: an old open one is settled first, and without the
            // Scepter or 6 Charge it falls back to a normal cast.
            int charge = PhainonMasterState.GetScepterCharge(master);
            if (doublePart == 1)
            {
                if (data && data.doubleStardeath)
                {
                    Log.Warning("Stardeath: a double cast's Charge bill was still open; settling it first.");
                    PhainonMasterState.SettleDoubleStardeath(master, "a new double cast began");
                    charge = PhainonMasterState.GetScepterCharge(master);
                }
                if (!data || !PhainonMod.Modules.AncientScepterCompat.HasScepter(master) || charge < 6)
                {
                    Log.Warning($"Stardeath: double cast refused (Charge {charge}, Scepter " +
                                $"{PhainonMod.Modules.AncientScepterCompat.HasScepter(master)}); a normal cast instead.");
                    doublePart = 0;
                }
                else data.doubleStardeath = true;
            }
            // Only part 1 of a double cast skips the cost. A normal cast pays 4 and a double pays
            // 4 once, in part 2, but each part still needs 4 Scourge at its start.
            if (doublePart != 1) PhainonMasterState.AddScourge(master, -4);
            float scepter = doublePart == 0 ? 1f
                : Mathf.Max(0f, PhainonMod.Modules.Config.stardeathScepterDamage.Value);

            CountCrowd(count);
            damageMultiplier = scepter * crowdMultiplier;

            // Eidolon 2: the form's timer is held while he casts.
            freezesTimer = PhainonMasterState.GetEidolon(master) >= PhainonMasterState.StardeathTimeEidolon;
            // Eidolon 6: the cast's dealt damage is tallied for a true-damage hit after the giant lands.
            if (PhainonMasterState.GetEidolon(master) >= 6 && TrueDamageFraction > 0f)
                verdictTally = new AttackUtil.DealtTally();

            string timerState = freezesTimer ? "timer held" : "timer runs below Eidolon 2";
            Log.Info($"Stardeath: start{DoubleTag} (Scourge {scourgeAtStart} -> {PhainonMasterState.GetScourge(master)}, {timerState}, {TimerText}" +
                     (doublePart != 0 ? $", Charge {charge}, damage x{scepter:0.##}" : "") + $"), " +
                     $"{crowdEnemies} enemies" + (crowdExtra > 0 ? $" (crowd: +{crowdExtra} minis, damage x{crowdMultiplier:0.###})" : "") + ", " +
                     $"timeline snap {snapTime:0.##}, {totalMinis} minis x {interval:0.###} s (impact +{impactDelay:0.##} s, last " +
                     $"{lastMiniImpact:0.##}), giant {giantLaunchTime:0.##} -> {giantImpactTime:0.##}, end {duration:0.##} s" +
                     (verdictTally != null ? $", Eidolon 6 true damage {TrueDamageFraction:P0} / {TrueDamageDivisor:0.##} of the total" : ""));
        }

        private void CountCrowd(int count)
        {
            // Enemies are counted once, at the start.
            crowdEnemies = AttackUtil.FindEnemies(characterBody, true, null, true).Count;
            crowdExtra = Mathf.Max(0, crowdEnemies - CrowdThreshold);
            crowdMultiplier = CrowdFactor(count, crowdExtra, miniDamageCoefficient, giantDamageCoefficient, CrowdShare);
            if (crowdExtra == 0) return;
            totalMinis = count + crowdExtra;
            // Shrinking the spacing keeps the last mini's launch and impact where they were
            // planned, so holdUntil and giantLaunchTime, which were set from the base count, stay
            // valid. For example, 16 minis at 0.1 s with 5 extra become 21 minis at 0.1 * 15 / 20
            // = 0.075 s, and the last one still launches 1.5 s after the snap. With a base count
            // of 1 the spacing becomes 0, so every mini shares one launch beat.
            interval = totalMinis > 1 ? interval * Mathf.Max(0, count - 1) / (totalMinis - 1) : 0f; // keeps the total mini wait
        }

        // One cast weights count * miniDamage + giant. Extra enemies change that to
        // (count + extra) * miniDamage + giant, so every share is scaled to the base total times
        // (1 + share * extra / CrowdThreshold).
        internal static float CrowdFactor(int minis, int extra, float mini, float giant, float share)
        {
            float baseline = minis * mini + giant;
            float actual = (minis + extra) * mini + giant;
            if (extra <= 0 || actual <= 0f) return 1f;
            // Worked example: 16 minis at 1, a giant of 8, share 1 and 5 extra give a baseline of
            // 24 and an actual of 29. The factor is 24 * 2 / 29 ≈ 1.655, so the whole cast deals
            // 29 * 1.655 = 48, twice the base total however many minis it is spread over. When
            // both coefficients are zero the factor stays 1.
            return baseline * (1f + share * extra / CrowdThreshold) / actual;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            bool givingWay = formMachine && formMachine.state is KhaslanaFinalHit;
            // The loop never starts once KhaslanaFinalHit has taken the Form machine, even when
            // the ready clip has ended.
            if (!loopStarted && fixedAge >= readyLength && loopRef.IsValid && !givingWay)
            {
                loopStarted = true;
                PlayAnim(loopRef, loopLength, 0.05f);
                HideWeaponIfClipSays(loopClip, "KhaslanaWeaponMesh");
            }

            if (NetworkServer.active && !refused)
            {
                TickServer(fixedAge);
            }

            if (!giantCuePlayed && !refused && fixedAge >= giantImpactTime)
            {
                giantCuePlayed = true;
                PhainonSounds.Play("Play_Phainon_StardeathGiant", gameObject);
            }

            if (isAuthority && (fixedAge >= duration || !IsKhaslana || givingWay || refused))
            {
                // A finished first part of a double cast goes straight into the second part.
                if (doublePart == 1 && fixedAge >= duration && IsKhaslana && !givingWay && !refused)
                    outer.SetNextState(new StardeathVerdict
                    {
                        doublePart = 2,
                        activatorSkillSlot = activatorSkillSlot,
                    });
                else outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // Cut before the timeline finished: ServerCatchUp decides whether the rest runs at once, with
            // the reason given when the form is ending or the next state is neither a skill nor the main state.
            if (NetworkServer.active && !refused && !doneLogged)
            {
                var incoming = IncomingSkillDef;
                // && binds tighter than ||, so this reads (a skill below Death) or the main state.
                bool handled = incoming && incoming.interruptPriority < EntityStates.InterruptPriority.Death || IncomingIsMainState;
                string refusal = !FormOn ? "the form is ending"
                    : handled ? null
                    : "not a skill or the main state";
                // Catch-up runs every remaining launch and landing at once. If that completes the
                // timeline, TickServer sets doneLogged, so the "cut" log below is skipped.
                if (ServerCatchUp("Stardeath" + DoubleTag, holdUntil, refusal))
                    TickServer(float.PositiveInfinity);
            }

            if (NetworkServer.active && !refused && !doneLogged)
            {
                doneLogged = true;
                Log.Info($"Stardeath: cut{DoubleTag} at {fixedAge:0.##} s, {miniHits} mini hits ({miniCrits} crit), {miniSkipped} skipped, " +
                         $"{launchedMinis}/{totalMinis} launched, {MiniFallText}, giant {(giantLanded ? "landed" : "not landed")}, " +
                         $"healed {healed:0}, {TimerText}");
                LogLeftOut();
            }

            // The second part of a double cast closes the Charge bill.
            if (NetworkServer.active && doublePart == 2)
                PhainonMasterState.SettleDoubleStardeath(
                    master ? master : characterBody ? characterBody.master : null,
                    refused ? "the second cast was refused" : "after both casts");

            if (loopStarted)
            {
                ReleaseIfShowing(loopRef, 0.1f);
            }
            ReleaseIfShowing(readyRef, 0.1f);
            RestoreWeaponAfter(ReleaseRevealDelay);
            base.OnExit();
        }

        // Uninterruptible until the meteors are done; the first part of a double cast always runs to its end.
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Before OnEnter has built the timeline, duration is still 0, and the state holds at
            // Death.
            if (duration <= 0f) return InterruptPriority.Death;
            // While part 1 runs it stays at Death even past holdUntil, so nothing can cut in
            // between the two parts. A refused part 1 drops to Skill.
            if (doublePart == 1 && !refused) return InterruptPriority.Death;
            return refused || fixedAge >= holdUntil ? InterruptPriority.Skill : InterruptPriority.Death;
        }

        // Whether the form can still deliver the cast's hits.
        private bool FormOn => master && PhainonMasterState.IsKhaslanaActive(master) && !PhainonMasterState.IsFinalHitStarted(master);

        private void TickServer(float t)
        {
            if (!giantPointPicked && t >= snapTime) PickGiantPoint();
            // Each mini launches at its scheduled time rather than the tick's time. This keeps
            // impact times on the grid when a tick launches several minis, or all of them when t
            // is infinite.
            while (launchedMinis < totalMinis && t >= snapTime + launchedMinis * interval)
            {
                LaunchMini(snapTime + launchedMinis * interval);
                launchedMinis++;
            }

            foreach (var m in minis)
            {
                if (m.landed) continue;
                TickTravel(m, t);
                if (t >= m.impactTime) LandMini(m);
            }

            if (giant == null && t >= giantLaunchTime) LaunchGiant();
            if (giant != null && !giantLanded)
            {
                TickTravel(giant, t);
                if (t >= giant.impactTime) LandGiant();
            }

            if (!doneLogged && giantLanded && launchedMinis >= totalMinis && minis.TrueForAll(m => m.landed))
            {
                doneLogged = true;
                Log.Info($"Stardeath: done{DoubleTag}, {miniHits} mini hits ({miniCrits} crit), {miniSkipped} skipped, {MiniFallText}, " +
                         $"healed {healed:0}, {TimerText}");
                LogLeftOut();
            }
        }

        // Folds the bodies the last pick left out into the per-body record for the log.
        private void NoteLeftOut()
        {
            picks++;
            foreach (var entry in pickLeftOut)
            {
                var body = entry.Item1; if (!body) continue;
                if (!leftOut.TryGetValue(body, out var rec))
                {
                    rec = new LeftOut { name = body.name, reason = entry.Item2, buffs = AttackUtil.DescribeBuffs(body) };
                    leftOut[body] = rec;
                }
                else if (!rec.reason.Contains(entry.Item2)) rec.reason += " / " + entry.Item2;
                rec.picks++;
            }
            pickLeftOut.Clear();
        }

        // Grouped per name and reason, ranked by how many picks left them out: the worst sorts first.
        private void LogLeftOut()
        {
            if (leftOut.Count == 0) return;
            var groups = new System.Collections.Generic.List<(string key, int count, int picks, string buffs)>();
            foreach (var rec in leftOut.Values)
            {
                string key = rec.name + " (" + rec.reason + ")";
                int g = groups.FindIndex(x => x.key == key);
                // Bodies with the same name and reason merge into one group. Its count is the
                // number of bodies, and its picks is the worst single body's picks.
                if (g < 0) groups.Add((key, 1, rec.picks, rec.buffs));
                else groups[g] = (groups[g].key, groups[g].count + 1, Mathf.Max(groups[g].picks, rec.picks), groups[g].buffs);
            }
            groups.Sort((a, b) => b.picks.CompareTo(a.picks));
            var parts = new System.Collections.Generic.List<string>();
            for (int i = 0; i < groups.Count && i < MaxLeftOutGroups; i++)
            {
                var g = groups[i];
                parts.Add($"{g.key}{(g.count > 1 ? $" x{g.count}" : "")} {g.picks}/{picks} [{g.buffs}]");
            }
            string more = groups.Count > MaxLeftOutGroups ? $"; +{groups.Count - MaxLeftOutGroups} more" : "";
            Log.Info($"Stardeath: left out {leftOut.Count} bod{(leftOut.Count == 1 ? "y" : "ies")} over {picks} picks: " + string.Join("; ", parts) + more);
        }

        private void LaunchMini(float launchTime)
        {
            // FindEnemies fills pickLeftOut, and NoteLeftOut drains it right after. If another
            // pick ran first, their entries would mix.
            var pool = AttackUtil.FindEnemies(characterBody, SkipProjectiles, pickLeftOut, TargetsNewt);
            NoteLeftOut();

            var m = new Meteor { launchTime = launchTime, impactTime = launchTime + impactDelay };
            if (pool.Count > 0)
            {
                // The int overload of Random.Range excludes the upper bound, so every index is
                // valid.
                m.target = pool[UnityEngine.Random.Range(0, pool.Count)];
                m.point = GroundBelow(m.target.corePosition, m.target.footPosition);
            }
            else m.point = RandomGroundNear();
            minis.Add(m);

            Spawn(KhaslanaForm.meteorWarningEffect, "Stardeath warning effect", m.point, KhaslanaForm.meteorRadius);
            // From the ball while it is out, decided before the spawn so the prop starts there.
            Vector3? startAt = MiniStart(m.point);
            if (SpawnProp(PhainonEffects.StardeathMini, "Stardeath mini prop", m.point, impactDelay, PhainonEffects.StardeathMiniScale, startAt))
            {
                if (startAt.HasValue)
                {
                    float dist = Vector3.Distance(startAt.Value, m.point);
                    miniFallsFromBall++;
                    miniFallMin = Mathf.Min(miniFallMin, dist);
                    miniFallMax = Mathf.Max(miniFallMax, dist);
                }
                else miniFallsStraight++;
            }
        }

        // Where a mini starts while the ball is out: just outside the ball's current centre, toward the
        // mini's landing point. Null when no ball was spawned, the ball has landed, or the point is too
        // close to it.
        private Vector3? MiniStart(Vector3 point)
        {
            if (!ballSpawned) return null;
            GameObject ball = PhainonEffects.stardeathBall;
            var meteor = ball ? ball.GetComponent<HangingMeteor>() : null;
            float ownRadius = meteor ? meteor.rockRadius * PhainonEffects.BallScaleFor(giantLayout.radius) : giantLayout.radius;
            float startScale = meteor ? meteor.startScale : 0.15f;
            float fall = Mathf.Max(0f, giantLayout.hangBottom), stop = Mathf.Clamp(giantLayout.stopBottom, 0f, fall);
            float age = Mathf.Max(0f, fixedAge - ballSpawnAge);
            // After the ball has hung for its full time and dropped for GiantImpactDelay, it is on
            // the ground, and minis fall straight down.
            if (age >= ballHang + GiantImpactDelay) return null; // ball already on the ground
            float h = HangingMeteor.Centre(age, ballHang, GiantImpactDelay, fall, stop, ownRadius, startScale, out float shownScale);
            Vector3 ballCenter = giantLayout.point + Vector3.up * h;
            // Minis start one ball radius, at its currently shown scale, plus 10 m from the
            // centre. Any landing point within that distance has no direction to start from.
            float parkApart = ownRadius * shownScale + MiniSpawnGap;
            Vector3 toBall = point - ballCenter;
            if (toBall.sqrMagnitude <= parkApart * parkApart) return null; // ball too close to start beside
            return ballCenter + toBall.normalized * parkApart;
        }

        // The log's reading of how the mini props came down.
        private string MiniFallText
        {
            get
            {
                string from = "from 25 m";
                if (miniFallsFromBall == 0)
                    return miniFallsStraight > 0 ? "minis fell " + from : "no mini props";
                return $"minis fell {miniFallMin:0}-{miniFallMax:0} m from the ball"
                     + (miniFallsStraight > 0 ? $", {miniFallsStraight} {from}" : "");
            }
        }

        private void LandMini(Meteor mini)
        {
            mini.landed = true;
            Spawn(KhaslanaForm.meteorImpactEffect, "Stardeath impact effect", mini.point, 1f);
            // A mini that fell on open ground, lost its target, or landed after the form ended
            // counts as skipped. It neither heals nor gains Charge.
            if (mini.target && FormOn && characterBody && HitMini(mini.target))
            {
                miniHits++;
                GainChargeOnce();
                HealOnce();
            }
            else miniSkipped++;
        }

        // Charge is gained once per cast, and never by either part of a double cast.
        private void GainChargeOnce()
        {
            // Part 1 and part 2 both skip this, so a double cast never gains Charge.
            if (chargeGained || doublePart != 0) return;
            chargeGained = true;
            PhainonMasterState.GainScepterCharge(master, "Stardeath Verdict" + DoubleTag, 1);
        }

        private void HealOnce()
        {
            if (healedOnHit) return;
            healedOnHit = true;
            healed = KhaslanaBodyBehaviour.HealOnHit(characterBody);
        }

        private string DoubleTag => doublePart == 0 ? "" : $" (double {doublePart}/2)";

        private string TimerText
        {
            get
            {
                var data = PhainonMasterState.GetData(master);
                return data
                    ? (data.permanent ? "no timer" : $"timer {data.khaslanaTimeLeft:0.##} s")
                    : "no data";
            }
        }

        private bool HitMini(CharacterBody target)
        {
            float damage = miniDamageCoefficient * EidolonSkillFactor * damageStat * damageMultiplier;
            bool crit = RollCrit();
            bool hit = verdictTally == null
                ? AttackUtil.HitscanOne(characterBody, target, damage, crit, DamageSource.Special, null)
                : verdictTally.Run(() => AttackUtil.HitscanOne(characterBody, target, damage, crit, DamageSource.Special, verdictTally.Track));
            if (hit && crit) miniCrits++;
            return hit;
        }

        // Picks the giant's landing point and its layout, and spawns the hanging ball there when the
        // prefab is registered.
        private void PickGiantPoint()
        {
            giantPointPicked = true;
            var from = characterBody ? characterBody.corePosition : transform.position;
            var target = PickGiantTarget(characterBody, lockedTarget, from, out string pick);
            giantPoint = target ? GroundBelow(target.corePosition, target.footPosition) : GroundBelow(from, FootPosition);
            giantLayout = PhainonMod.Core.StardeathLayout.Compute(giantPoint, characterBody, target,
                target ? pick + " " + target.name : pick);

            // The ball hangs until the giant launches, then drops over GiantImpactDelay.
            var ball = PhainonEffects.stardeathBall;
            if (ball && EffectCheck.IsRegistered(ball, "Stardeath giant ball"))
            {
                // Floored at 0.01 s, so a pick made at or after the giant's launch still gives the
                // ball a positive hang.
                float hold = Mathf.Max(0.01f, giantLaunchTime - fixedAge);
                EffectManager.SpawnEffect(ball, BallData(giantLayout, hold, GiantImpactDelay, gameObject), true);
                ballSpawned = true;
                ballSpawnAge = fixedAge;
                ballHang = hold;
                Log.Info($"Stardeath: giant ball (hang {hold:0.##} s, drop {GiantImpactDelay:0.##} s, scale " +
                         $"{PhainonEffects.BallScaleFor(giantLayout.radius):0.##}): {giantLayout.summary}");
            }
            else Log.Info("Stardeath: giant layout (no ball prefab): " + giantLayout.summary);
        }

        // The ball's spawn payload: origin = the point, the rock's scale, start = (hang bottom, stop bottom),
        // hang seconds in genericFloat, drop milliseconds in genericUInt, and the caster as the reference.
        internal static EffectData BallData(PhainonMod.Core.StardeathLayout.Layout layout, float hang, float drop, GameObject owner)
        {
            var data = new EffectData
            {
                origin = layout.point,
                scale = PhainonEffects.BallScaleFor(layout.radius),
                start = new Vector3(layout.hangBottom, layout.stopBottom, 0f),
                genericBool = true,
                genericFloat = hang,
                genericUInt = (uint)Mathf.RoundToInt(drop * 1000f),
            };
            if (owner) data.SetNetworkedObjectReference(owner);
            return data;
        }

        // First a live, hittable lock, else the nearest enemy, else nobody; pick tells the log which and
        // why a lock was passed over.
        internal static CharacterBody PickGiantTarget(CharacterBody caster, HurtBox lockTarget, Vector3 from, out string pick)
        {
            var body = lockTarget && lockTarget.healthComponent ? lockTarget.healthComponent.body : null;
            string lockReject = !body ? null
                : AttackUtil.RejectsDamage(body) ? "immune (" + AttackUtil.RejectReason(body) + ")"
                : AttackUtil.IsProjectileBody(body) ? "a projectile"
                : AttackUtil.IsMendingCore(body) ? "a Mending healing core"
                : AttackUtil.IsIntangible(body) ? (body.IsGhost() ? "a ghost" : "intangible") : null;
            // A lock is used only when it resolves to a living body that takes damage and is not a
            // projectile, Mending core or intangible body. Otherwise the nearest enemy from "from"
            // is used.
            if (body && body.healthComponent.alive && lockReject == null) { pick = "lock"; return body; }
            CharacterBody best = null;
            float bestSqr = float.PositiveInfinity;
            foreach (var enemy in AttackUtil.FindEnemies(caster, true, null, true))
            {
                float sqr = (enemy.corePosition - from).sqrMagnitude;
                if (sqr < bestSqr) { bestSqr = sqr; best = enemy; }
            }
            // The lock is reported as "gone" when its hurt box no longer resolves to a body.
            string lockName = body ? body.name : "gone";
            pick = best ? (lockReject != null ? "nearest (lock " + lockName + " is " + lockReject + ")"
                   : lockTarget ? "nearest (lock " + lockName + " dead)" : "nearest")
                 : lockReject != null ? "none, below him (lock " + lockName + " is " + lockReject + ")" : "none, below him";
            return best;
        }

        private void LaunchGiant()
        {
            // If the point was never picked, the giant falls on the ground below him.
            if (!giantPointPicked) { giantPoint = GroundBelow(characterBody ? characterBody.corePosition : transform.position, FootPosition); giantPointPicked = true; }
            giant = new Meteor { launchTime = giantLaunchTime, impactTime = giantImpactTime, point = giantPoint };
            Spawn(KhaslanaForm.meteorWarningEffect, "Stardeath warning effect", giant.point, GiantWarningRadius);
        }

        // The giant's landing: the slam effect sized to the layout, then its damage split over all enemies.
        private void LandGiant()
        {
            giantLanded = true;
            giant.landed = true;
            float landingFactor = PhainonEffects.StardeathLandingFactor(giantLayout.radius);
            if (PhainonEffects.finalHit)
                Spawn(PhainonEffects.finalHit, "Stardeath giant slam", giant.point, 8f * landingFactor);
            else
                Spawn(KhaslanaForm.giantImpactEffect, "Stardeath giant impact effect", giant.point, KhaslanaForm.giantImpactScale);
            if (!FormOn || !characterBody)
            {
                Log.Info("Stardeath giant: skipped (the form ended)");
                return;
            }
            float total = giantDamageCoefficient * EidolonSkillFactor * damageStat * damageMultiplier;
            Action<CharacterBody, DamageInfo> modify = PhainonMod.Hooks.EnemiesReturnsCompat.TagArmorBreak;
            int hit = verdictTally == null
                ? AttackUtil.HitscanAll(characterBody, total, true, DamageSource.Special, modify, true, pickLeftOut, true)
                : verdictTally.Run(() => AttackUtil.HitscanAll(characterBody, total, true, DamageSource.Special, modify + verdictTally.Track, true, pickLeftOut, true));
            NoteLeftOut();
            // The giant heals and gains Charge only when it hit at least one enemy, and only if no
            // mini did so first.
            if (hit > 0) { GainChargeOnce(); HealOnce(); }
            Log.Info($"Stardeath giant{DoubleTag}: {total:0} damage split over {hit} enemies ({(hit > 0 ? total / hit : 0f):0} each)");
            // The true-damage hit comes only after a giant that landed while the form was on. The
            // early return above skips it.
            if (verdictTally != null) VerdictTrueDamage();
        }

        // Eidolon 6: a share of the cast's dealt damage, divided by the crowd divisor, comes back as one
        // armor-ignoring hit on the enemy with the most health left.
        private static float TrueDamageFraction =>
            Mathf.Max(0f, PhainonMod.Modules.Config.stardeathTrueDamageFraction.Value);

        /// <summary>
        /// This uses the same crowd term as CrowdFactor, so the true-damage hit does not grow with
        /// the crowd boost. For example, with share 1 and 5 extra the divisor is 2. With 1000 dealt
        /// and a fraction of 20%, the hit is 1000 * 0.2 / 2 = 100.
        /// </summary>
        private float TrueDamageDivisor => 1f + CrowdShare * crowdExtra / CrowdThreshold;

        private void VerdictTrueDamage()
        {
            float divisor = TrueDamageDivisor;
            float amount = verdictTally.total * TrueDamageFraction / divisor;

            CharacterBody target = null;
            float best = 0f;
            foreach (var enemy in AttackUtil.FindEnemies(characterBody, true, null, true))
            {
                float hp = enemy.healthComponent.combinedHealth;
                // best starts at 0, so only enemies with positive combined health are chosen. Ties
                // keep the first one found.
                if (hp > best) { best = hp; target = enemy; }
            }
            if (amount <= 0f || !target)
            {
                Log.Info($"Stardeath true damage: none ({verdictTally.total:0} dealt over {verdictTally.hits} hits, " +
                         (target ? "nothing to deal" : "no enemy left") + ")");
                return;
            }

            bool took = AttackUtil.HitscanOne(characterBody, target, amount, false, DamageSource.Special, (body, info) =>
            {
                // BypassOneShotProtection lets this single hit exceed the one-shot cap on a target
                // that has one.
                info.damageType |= DamageType.BypassArmor | DamageType.BypassOneShotProtection;
                info.damageType.damageTypeExtended |= DamageTypeExtended.ApplyAlwaysIgnoreArmor;
                info.damageColorIndex = TrueDamageColor;
            });
            Log.Info($"Stardeath true damage: {verdictTally.total:0} dealt over {verdictTally.hits} hits x {TrueDamageFraction:P0} / " +
                     $"{divisor:0.##} ({crowdEnemies} enemies) = " +
                     $"{amount:0} to {target.name} ({best:0} health{(took ? "" : ", not dealt: it rejects damage")})");
        }

        private static float TravelLead => Mathf.Abs(KhaslanaForm.meteorTravelDuration);

        // Shows the travel effect once, when the impact is within the travel lead.
        private static void TickTravel(Meteor meteor, float t)
        {
            if (meteor.travelDone) return;
            // The travel effect never shows before launch. The lead uses its absolute value, so a
            // negative configured travel time still counts as a lead.
            float detectStart = Mathf.Max(meteor.launchTime, meteor.impactTime - TravelLead);
            if (t < detectStart) return;
            meteor.travelDone = true;
            Spawn(KhaslanaForm.meteorTravelEffect, "Stardeath travel effect", meteor.point, 1f);
        }

        private Vector3 RandomGroundNear()
        {
            var feet = FootPosition;
            Vector2 ring = UnityEngine.Random.insideUnitCircle * NoTargetScatter;
            // The ray starts 10 m above a point up to 8 m from his feet. That start can itself be
            // inside geometry above him.
            return GroundBelow(feet + new Vector3(ring.x, MiniSpawnGap, ring.y), feet);
        }

        internal static Vector3 GroundBelow(Vector3 from, Vector3 fallback)
        {
            // The ray is infinite and hits only the world layer, ignoring triggers. With nothing
            // below, the fallback point is used as given.
            return Physics.Raycast(from, Vector3.down, out var hit, Mathf.Infinity, RoR2.LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                ? hit.point : fallback;
        }

        private static bool SpawnProp(GameObject prefab, string what, Vector3 point, float fall, float scale, Vector3? start = null)
        {
            // A zero or negative fall time means the prop would have no flight, so nothing is
            // spawned and the mini counts as neither kind of fall.
            if (!prefab || fall <= 0f || !EffectCheck.IsRegistered(prefab, what)) return false;
            var data = new EffectData { origin = point, scale = scale, genericFloat = fall };
            // genericBool marks that start holds a real start point. Without it the prop uses its
            // own default.
            if (start.HasValue) { data.start = start.Value; data.genericBool = true; }
            EffectManager.SpawnEffect(prefab, data, true);
            return true;
        }

        private static void Spawn(GameObject prefab, string what, Vector3 point, float scale)
        {
            if (!EffectCheck.IsRegistered(prefab, what)) return;
            EffectManager.SpawnEffect(prefab, new EffectData { origin = point, scale = scale }, true);
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(HurtBoxReference.FromHurtBox(lockedTarget));
            // doublePart is only 0, 1 or 2, so it fits in a byte.
            writer.Write((byte)doublePart);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            // The server takes the authority's lock from this reference. It resolves to null if
            // the hurt box no longer exists.
            lockedTarget = reader.ReadHurtBoxReference().ResolveHurtBox();
            doublePart = reader.ReadByte();
        }

        private readonly System.Collections.Generic.List<Meteor> minis = new System.Collections.Generic.List<Meteor>();
        private float miniFallMin = float.PositiveInfinity; // logging only: how far down the floated minis appeared

        private class Meteor
        {
            public CharacterBody target;
            public Vector3 point;
            public float launchTime;
            public float impactTime;
            public bool travelDone;
            public bool landed;
        }

        // Logging only: a body left out of the picks, why, and how many picks left it out.
        private class LeftOut
        {
            public string name, reason, buffs; public int picks;
        }

        private readonly System.Collections.Generic.Dictionary<CharacterBody, LeftOut> leftOut = new System.Collections.Generic.Dictionary<CharacterBody, LeftOut>();
        private readonly System.Collections.Generic.List<(CharacterBody body, string reason)> pickLeftOut = new System.Collections.Generic.List<(CharacterBody body, string reason)>();
    }
}
