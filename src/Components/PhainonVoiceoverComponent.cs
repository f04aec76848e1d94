using BaseVoiceoverLib;
using PhainonMod.Content;
using PhainonMod.Core;
using PhainonMod.Modules;
using PhainonMod.SkillStates;
using PhainonMod.SkillStates.Phainon;
using PhainonMod.Survivors;
using RoR2;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Components
{
    /// <summary>
    /// Per-body voice brain. The arrival lines key off the stage and the master,
    /// ability lines come from the skill states, and the health lines from the
    /// life state.
    /// </summary>
    public class PhainonVoiceoverComponent : BaseVoiceoverComponent, IPhainonVoice
    {
        /// <summary>
        /// The line fires only when health crosses from above this fraction to at or below it.
        /// </summary>
        public static float LowHealthFraction = 0.5f;
        public static float LowHealthCooldown = 30f;

        // Khaslana hurt line: random roll, not every hit, and it waits out the brace.
        public static float KhaslanaHurtMinFraction = 0.03f;
        /// <summary>
        /// A chance in percent, rolled only when the cooldown is over.
        /// </summary>
        public static float KhaslanaHurtChance = 40f;
        public static float KhaslanaHurtCooldown = 12f;

        // Chance of a line on a chest that holds no legendary.
        public static float ChestLineChance = 66.7f;

        // Delay before the revive line check.
        public static float ReviveDelay = 0.5f;

        // Delay of the Khaslana stage-start line: after the fade-in, or fixed
        // without the stage entrance.
        public static float KhaslanaStageStartAfterFadeIn = 0.5f;
        public static float KhaslanaStageStartNoEntrance = 3f;

        // How long the arrival waits on a master link before giving up.
        public static float ArrivalWaitLimit = 3f;

        // Fade used when a line cuts the previous one.
        public static int CutFadeMs = 100;

        // Damage flag whose hits never start the hurt line.
        private const uint IgnoredDamageBit = 1u << 26;

        /// <summary>
        /// The last posted line, kept so a forced line or the death line can stop it.
        /// </summary>
        private uint lastLineId;
        private float lowHealthTimer;
        private float khaslanaHurtTimer;
        private bool trackerReady;
        private bool trackedKhaslana;
        private float prevFraction;
        private bool playedDeath;

        private enum Arrival { Unknown, FirstBody, KhaslanaStageStart, LaterBody }
        private Arrival arrival;
        private float arrivalWait;
        private string arrivalNote = "arrival not known yet (no master on this peer)";

        private bool IsKhaslana => body && PhainonContent.IsKhaslana(body);

        /// <summary>
        /// Every line Khaslana may speak must be listed here. Any other cue is dropped silently
        /// while in that form.
        /// </summary>
        private static bool IsKhaslanaLine(string cue)
        {
            return cue == "Play_PhainonVO_Transform"
                || cue == "Play_PhainonVO_KhaslanaHurt"
                || cue == "Play_PhainonVO_Bloodthorn"
                || cue == "Play_PhainonVO_Soulscorch"
                || cue == "Play_PhainonVO_Stardeath"
                || cue == "Play_PhainonVO_FinalHit"
                || cue == "Play_PhainonVO_KhaslanaStageStart"
                || cue == "Play_PhainonVO_BraceTaunt"
                || cue == "Play_PhainonVO_BraceHit";
        }

        public override bool ComponentEnableVoicelines()
        {
            return PhainonVoice.Enabled && body && body.isPlayerControlled;
        }

        protected override void SetSpawnVoicelineDelay()
        {
            base.SetSpawnVoicelineDelay();
            // After the first stage the arrival line goes without delay.
            if (Run.instance && Run.instance.stageClearCount > 0)
            {
                // The cooldown is set to the same value below, so no other line plays before the
                // arrival check.
                spawnVoicelineDelay = 0f;
            }
            else if (Config.stageEntrance.Value)
            {
                // The opener waits out the stage entrance.
                spawnVoicelineDelay = 5.5f;
            }

            voiceCooldown = spawnVoicelineDelay;
        }

        protected override void Start()
        {
            base.Start();
            PhainonVoice.ApplyVolume();
            // Unsubscribed in OnDestroy; the two must stay paired.
            GlobalEventManager.onClientDamageNotified += OnClientDamageNotified;
            // The master may not be linked yet; FixedUpdate retries until the wait limit.
            ClassifyArrival();
            Log.Info($"Voice: component on {name}, voice {(ComponentEnableVoicelines() ? "on" : "off")}, " +
                     $"spawn check in {spawnVoicelineDelay:0.0} s ({arrivalNote})");
        }

        /// <summary>
        /// Decides which arrival line this body gets: the first body of its master
        /// on the stage gets the opener (or the Khaslana stage-start line), any
        /// other body gets the revive line check.
        /// </summary>
        private void ClassifyArrival()
        {
            var master = body ? body.master : null;
            // Classified once: after the first result, or with no master, this does nothing.
            if (arrival != Arrival.Unknown || !master) return;

            if (!PhainonEntrance.IsFirstBodyThisStage(master, gameObject, out var why))
            {
                arrival = Arrival.LaterBody;
                arrivalNote = $"{why}; revive line check in {ReviveDelay:0.0} s";
                SetArrivalDelay(ReviveDelay);
                return;
            }

            // A first body that arrives as Khaslana takes the stage-start line
            // instead of the Phainon one.
            if (PhainonContent.IsKhaslanaActive(master))
            {
                arrival = Arrival.KhaslanaStageStart;
                // A missing setting counts as the entrance being on. The delay is then the fade-in
                // plus 0.5 s.
                var after = Config.stageEntrance == null || Config.stageEntrance.Value
                    ? PhainonStageEntrance.FadeInDuration + KhaslanaStageStartAfterFadeIn
                    : KhaslanaStageStartNoEntrance;
                arrivalNote = $"the stage started with him as Khaslana: stage-start line in {after:0.0} s";
                SetArrivalDelay(after);
                return;
            }

            arrival = Arrival.FirstBody;
            arrivalNote = "first body of this master on this stage";
        }

        private void SetArrivalDelay(float delay)
        {
            spawnVoicelineDelay = delay;
            voiceCooldown = delay;
        }

        protected override void OnDestroy()
        {
            GlobalEventManager.onClientDamageNotified -= OnClientDamageNotified;
            base.OnDestroy();
        }

        /// <summary>
        /// Khaslana's hurt line: not every hit, not during the brace's counter
        /// window, and not too often.
        /// </summary>
        private void OnClientDamageNotified(DamageDealtMessage message)
        {
            if (message == null || message.victim != gameObject || !IsKhaslana) return;
            if (!healthComponent || !healthComponent.alive) return;
            // Hits carrying this damage-type bit never start the line.
            if (((uint)message.damageType.damageType & IgnoredDamageBit) != 0) return;
            var brace = body ? KhaslanaBrace.Find(body) : null;
            if (brace && brace.Pressed) return;

            // For example, 60 damage against 1000 combined health is 0.06, which passes the 0.03
            // minimum. The floor of 1 guards a zero health pool.
            var fraction = message.damage
                           / Mathf.Max(1f, healthComponent.fullCombinedHealth);
            if (fraction < KhaslanaHurtMinFraction) return;
            if (khaslanaHurtTimer > 0f) return;
            if (!Util.CheckRoll(KhaslanaHurtChance)) return;

            if (PlayLine("Play_PhainonVO_KhaslanaHurt", 1.2f, false))
            {
                // The cooldown starts only when the line actually played.
                khaslanaHurtTimer = KhaslanaHurtCooldown;
            }
        }

        /// <summary>
        /// While the master link is still missing, keeps classifying the arrival
        /// and holds the opener back, up to the wait limit.
        /// </summary>
        protected override void FixedUpdate()
        {
            if (arrival == Arrival.Unknown && !playedSpawnVoiceline)
            {
                ClassifyArrival();
                arrivalWait += Time.fixedDeltaTime;
                // While the arrival is unknown, the delay is kept at least two steps ahead so the
                // base countdown never reaches zero. After the limit (3 s, or 150 steps at 50 Hz)
                // the countdown resumes and PlaySpawn takes the Unknown branch.
                if (arrival == Arrival.Unknown && arrivalWait < ArrivalWaitLimit)
                {
                    // The master is still unseen: keep the opener from firing.
                    spawnVoicelineDelay = Mathf.Max(spawnVoicelineDelay,
                        2f * Time.fixedDeltaTime);
                }
            }

            // Runs after the hold above so the held delay applies in this same step.
            base.FixedUpdate();
            // The timers keep going below zero; the checks only test for at most or above zero.
            lowHealthTimer -= Time.fixedDeltaTime;
            khaslanaHurtTimer -= Time.fixedDeltaTime;
        }

        public override void PlaySpawn()
        {
            switch (arrival)
            {
                case Arrival.LaterBody:
                    PlayRevive();
                    return;
                case Arrival.KhaslanaStageStart:
                    PlayKhaslanaStageStart();
                    return;
                case Arrival.Unknown:
                    // No master ever reached this peer: never an arrival line.
                    if (ComponentEnableVoicelines())
                    {
                        Log.Info($"Voice: no master link for {name} on this peer after " +
                                 $"{ArrivalWaitLimit:0.#} s, no arrival line");
                    }
                    return;
            }

            var master = body ? body.master : null;
            // The opener plays only on the first stage. On later stages a first body stays silent,
            // even though its delay is zero.
            if (Run.instance && Run.instance.stageClearCount == 0 && master
                && PhainonEntrance.IsFirstBodyThisStage(master, gameObject, out _))
            {
                PlayLine("Play_PhainonVO_Spawn", 2.5f, true);
            }
        }

        private void PlayRevive()
        {
            if (!ComponentEnableVoicelines()) return;
            if (IsKhaslana)
            {
                Log.Info("Voice: revived as Khaslana, no revive line");
                return;
            }
            // A revive is told apart from other later bodies by its Immune buff.
            if (!body.HasBuff(RoR2Content.Buffs.Immune))
            {
                Log.Info("Voice: later body on this stage without a revive's immunity (respawn, spawn_as), no revive line");
                return;
            }
            PlayLine("Play_PhainonVO_Revive", 3.9f, true);
        }

        private void PlayKhaslanaStageStart()
        {
            if (!ComponentEnableVoicelines()) return;
            if (!IsKhaslana)
            {
                Log.Info("Voice: began the stage as Khaslana, but the form ended before the " +
                         "line, no stage-start line");
                return;
            }
            PlayLine("Play_PhainonVO_KhaslanaStageStart", 2.9f, true);
        }

        protected override void FixedUpdateHealth()
        {
            if (!healthComponent) return;
            if (!healthComponent.alive)
            {
                if (playedDeath) return;
                // Set before the call, so death is handled once per component.
                playedDeath = true;
                PlayDeath();
                return;
            }

            // A form change re-arms the tracking instead of firing the low-health line.
            var khaslana = IsKhaslana;
            var fraction = healthComponent.combinedHealthFraction;
            // The first sample, and the first sample after a form change, only record the
            // fraction.
            if (!trackerReady || khaslana != trackedKhaslana)
            {
                trackerReady = true;
                trackedKhaslana = khaslana;
                prevFraction = fraction;
                return;
            }

            // Edge-triggered. For example, going from 0.55 to 0.48 fires the line, but then going
            // from 0.48 to 0.40 does not.
            if (!khaslana && prevFraction > LowHealthFraction
                          && fraction <= LowHealthFraction
                          && lowHealthTimer <= 0f)
            {
                if (PlayLine("Play_PhainonVO_LowHealth", 1.3f, false))
                {
                    lowHealthTimer = LowHealthCooldown;
                }
            }

            prevFraction = fraction;
        }

        public override void PlayDeath()
        {
            if (!ComponentEnableVoicelines()) return;
            // Khaslana has no death line.
            if (IsKhaslana) return;
            // The death line is a point sound, so it outlives the dead body.
            PhainonSounds.Stop(lastLineId, CutFadeMs);
            // EmitSoundLocal plays on this peer only.
            lastLineId = PointSoundManager.EmitSoundLocal("Play_PhainonVO_Death", transform.position);
            Log.Info("Voice: Play_PhainonVO_Death posted");
        }

        void IPhainonVoice.PlaySkill(VoiceCue cue)
        {
            switch (cue)
            {
                case VoiceCue.LetThereBeLight:
                    PlayLine("Play_PhainonVO_LetThereBeLight", 1.7f, false);
                    break;
                case VoiceCue.BeginningOfTheEnd:
                    PlayLine("Play_PhainonVO_BeginningOfTheEnd", 1.6f, false);
                    break;
                case VoiceCue.Transform:
                    PlayLine("Play_PhainonVO_Transform", 3.5f, true);
                    break;
                case VoiceCue.Bloodthorn:
                    PlayLine("Play_PhainonVO_Bloodthorn", 1.8f, false);
                    break;
                case VoiceCue.Soulscorch:
                    PlayLine("Play_PhainonVO_Soulscorch", 1.8f, false);
                    break;
                case VoiceCue.Stardeath:
                    PlayLine("Play_PhainonVO_Stardeath", 3f, true);
                    break;
                case VoiceCue.FinalHit:
                    PlayLine("Play_PhainonVO_FinalHit", 2.8f, true);
                    break;
                case VoiceCue.BraceTaunt:
                    PlayLine("Play_PhainonVO_BraceTaunt", 1.7f, false);
                    break;
                case VoiceCue.BraceHit:
                    PlayLine("Play_PhainonVO_BraceHit", 1.2f, false);
                    break;
            }
        }

        void IPhainonVoice.OnChestOpenedServer(bool red)
        {
            // Server only: the line is emitted as a network sound so it reaches every peer.
            // A chest with a legendary inside always gets its line; others roll for it.
            if (!NetworkServer.active) return;
            if (!PhainonVoice.LibLoaded || !PhainonVoice.BankLoaded || !body
                || !body.isPlayerControlled) return;
            if (!CanPlayVoiceline()) return;
            if (IsKhaslana)
            {
                Log.Info("Voice: chest opened as Khaslana, no line");
                return;
            }
            if (!red && !Util.CheckRoll(ChestLineChance))
            {
                Log.Info("Voice: chest opened, no line this time");
                return;
            }

            var def = red ? PhainonVoice.chestRedDef : PhainonVoice.chestDef;
            var index = PhainonSounds.IndexOf(def);
            // An unregistered sound gives no line and no cooldown.
            if (index == NetworkSoundEventIndex.Invalid) return;
            EntitySoundManager.EmitSoundServer(index, gameObject);
            SetVoiceCooldown(red ? 1.8f : 2.7f);
            Log.Info($"Voice: {def.eventName} emitted (chest{(red ? ", legendary inside" : "")})");
        }

        /// <summary>
        /// Plays one voice line; <paramref name="force"/> bypasses the non-overlap
        /// cooldown. Khaslana may only speak her own lines. A forced line stops the
        /// previous one first.
        /// </summary>
        private bool PlayLine(string cue, float length, bool force)
        {
            if (!ComponentEnableVoicelines()) return false;
            // A forced line ignores the cooldown but still sets it afterwards.
            if (!force && !CanPlayVoiceline()) return false;
            if (IsKhaslana && !IsKhaslanaLine(cue)) return false;

            // Only forced lines cut the previous line; unforced ones are refused while the
            // cooldown runs.
            if (force) PhainonSounds.Stop(lastLineId, CutFadeMs);
            lastLineId = Util.PlaySound(cue, gameObject);
            SetVoiceCooldown(length);
            Log.Info($"Voice: {cue} posted");
            return true;
        }

    }
}
